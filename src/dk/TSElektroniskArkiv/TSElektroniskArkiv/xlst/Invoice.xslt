<?xml version="1.0" encoding="utf-8"?>
<!-- OIOUBL invoice: a few header fields and the lines as a table. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:inv="urn:oasis:names:specification:ubl:schema:xsd:Invoice-2"
    xmlns:cbc="urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2"
    xmlns:cac="urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2" exclude-result-prefixes="inv cbc cac">
  <xsl:output method="html" omit-xml-declaration="yes" />
  <xsl:template match="/inv:Invoice">
    <xsl:text disable-output-escaping="yes">&lt;%@ Control LinePragmas="false" %&gt;</xsl:text>
    <div class="invoice">
      <h2>Faktura <xsl:value-of select="cbc:ID" /></h2>
      <p>Dato: <xsl:value-of select="cbc:IssueDate" /></p>
      <p>Leverandør: <xsl:value-of select="cac:AccountingSupplierParty/cac:Party/cac:PartyName/cbc:Name" /></p>
      <p>Kunde: <xsl:value-of select="cac:AccountingCustomerParty/cac:Party/cac:PartyName/cbc:Name" /></p>
      <table border="1">
        <tr><th>Linje</th><th>Vare</th><th>Antal</th><th>Beløb</th></tr>
        <xsl:for-each select="cac:InvoiceLine">
          <tr>
            <td><xsl:value-of select="cbc:ID" /></td>
            <td><xsl:value-of select="cac:Item/cbc:Name" /></td>
            <td><xsl:value-of select="cbc:InvoicedQuantity" /></td>
            <td><xsl:value-of select="cbc:LineExtensionAmount" /></td>
          </tr>
        </xsl:for-each>
      </table>
      <p>I alt: <xsl:value-of select="cac:LegalMonetaryTotal/cbc:PayableAmount" /></p>
    </div>
  </xsl:template>
</xsl:stylesheet>
