-- The archive's setup rows: the integration for company EAN 5798000000001 (CRONUS, logging database
-- Logging on localhost) and the OIOUBL invoice's stylesheet, its attachments found by ImageElement.
INSERT INTO [NS TS Integration Setup] VALUES ('5798000000001', 'CRONUS', 'Logging', 'localhost');
INSERT INTO [CRONUS$NS TS Document Type] VALUES ('urn:oasis:names:specification:ubl:schema:xsd:Invoice-2', 'Invoice', 'Invoice.xslt', '//*[local-name()=''EmbeddedDocumentBinaryObject'']');
