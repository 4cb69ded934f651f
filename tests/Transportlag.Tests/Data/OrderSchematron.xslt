<?xml version="1.0" encoding="utf-8"?>
<!-- A compiled schematron in the shape Handler reads: a root whose <error> children are the findings. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:t="urn:transportlag:test">
  <xsl:template match="/">
    <Schematron>
      <xsl:if test="not(t:Order/t:Quantity &gt; 0)"><error>Quantity must be positive</error></xsl:if>
      <xsl:if test="string-length(t:Order/t:ID) &lt; 3"><error>ID is too short</error></xsl:if>
      <xsl:if test="not(t:Order/t:Note)"><error>WARNING: no Note</error></xsl:if>
    </Schematron>
  </xsl:template>
</xsl:stylesheet>
