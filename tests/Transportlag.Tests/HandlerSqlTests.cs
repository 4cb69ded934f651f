/*
 * Runs Handler's database methods against the SQL Server named by the SqlStandIn fixture. It
 * checks the rows they leave, reading them back through Handler's own select methods or the
 * fixture's Select and Run helpers. xUnit shares one fixture across the class, so tests that write
 * rows key them by fresh GUID tracking ids to keep them apart. Handler reports success with an
 * empty string and failure with a string starting "Error. TSHandler.Handler." plus the method name
 * and a trace, which the assertions match.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using talrenix.dk.Transportlag.TSHandler;
using Xunit;

namespace Transportlag.Tests
{
    // The SQL handlers against the SQL Server stand-in.
    public class HandlerSqlTests : IClassFixture<SqlStandIn>
    {
        private readonly Handler handler = new Handler();
        private readonly SqlStandIn sql;
        /// <summary>
        /// Server name taken once from the fixture; every Handler call gets it first, with
        /// "Logging" as the database.
        /// </summary>
        private readonly string server;

        public HandlerSqlTests(SqlStandIn sql)
        {
            this.sql = sql;
            server = sql.ServerName;
        }

        [Fact]
        public void InsertDocument_LogsTheDocumentAndSelectDocumentReadsItBack()
        {
            string l_id = Guid.NewGuid().ToString();
            // The ID text holds an apostrophe, so the round trip shows the quote survives the
            // insert and the select.
            XmlDocument l_invoice = TestData.Xml("<Invoice xmlns='urn:oasis:names:specification:ubl:schema:xsd:Invoice-2'><ID>It's 1</ID></Invoice>");

            // The two empty strings go where later tests pass a referenced tracking id and an
            // error text; here the document refers to nothing and has no error.
            Assert.Equal("", handler.SQLHandler_InsertDocument(server, "Logging", l_id, "5798000000001", "5798000000002", "Invoice", "", "", l_invoice));

            string l_error, l_type;
            XmlDocument l_document;
            Assert.Equal("", handler.SQLHandler_SelectDocument(server, "Logging", l_id, out l_error, out l_type, out l_document));
            Assert.Equal("", l_error);
            Assert.Equal("Invoice", l_type);
            // OuterXml is compared exactly: the single-quoted namespace comes back double-quoted,
            // as XmlDocument writes attributes.
            Assert.Equal("<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\"><ID>It's 1</ID></Invoice>", l_document.OuterXml);
            // The extra argument is bound as @p0 and values come back as strings, hence "1" for
            // StateId and the parse of ReceivedDate.
            DataRow l_row = sql.Select("SELECT OriginalFrom, OriginalTo, StateId, ReceivedDate FROM tblDocument WHERE TrackingId = @p0", l_id).Rows[0];
            Assert.Equal(new object[] { "5798000000001", "5798000000002", "1" }, new[] { l_row[0], l_row[1], l_row[2] });
            // Only the date part is compared, so the time of the insert does not matter.
            Assert.Equal(DateTime.Today, DateTime.Parse((string)l_row[3]).Date);
        }

        [Fact]
        public void InsertDocument_IgnoresARepeatedTrackingIdAndStoresTheErrorMessage()
        {
            string l_id = Guid.NewGuid().ToString();
            Assert.Equal("", handler.SQLHandler_InsertDocument(server, "Logging", l_id, "1", "2", "Invoice", "", "", TestData.Xml("<First />")));
            // Same tracking id again: the call still returns "", the first document stays, and the
            // new error text is stored with its quotes dropped and < turned into &lt;.
            Assert.Equal("", handler.SQLHandler_InsertDocument(server, "Logging", l_id, "1", "2", "Invoice", "", "Schema 'x' < y", TestData.Xml("<Second />")));

            string l_error, l_type;
            XmlDocument l_document;
            Assert.Equal("", handler.SQLHandler_SelectDocument(server, "Logging", l_id, out l_error, out l_type, out l_document));
            Assert.Equal("<First />", l_document.OuterXml);
            Assert.Equal("Schema x &lt; y", l_error);
        }

        [Fact]
        public void SelectDocumentAndExchange_GiveErrorWhenNoRowMatches()
        {
            string l_error, l_type;
            XmlDocument l_document;
            // An unknown tracking id yields the error with the DataRow trace step and a null
            // document.
            Assert.StartsWith("Error. TSHandler.Handler.SQLHandler_SelectDocument: TraceIt=DataRow ", handler.SQLHandler_SelectDocument(server, "Logging", "no-such-id", out l_error, out l_type, out l_document));
            Assert.Null(l_document);
            // An exchange number with no row likewise gives an error and a null document.
            Assert.StartsWith("Error. TSHandler.Handler.SQLHandler_SelectExchange: ", handler.SQLHandler_SelectExchange(server, "Logging", "CRONUS", "999999", out l_document));
            Assert.Null(l_document);
        }

        [Fact]
        public void SelectIntegrationDocTypesAndRefDocuments_ReadTheSetup()
        {
            // Ticks with the five leading, slowly changing digits dropped: an 18-digit count
            // leaves 13 digits, the EAN length, with a value new on each run.
            string l_ean = DateTime.Now.Ticks.ToString().Substring(5);
            string l_id = Guid.NewGuid().ToString();
            // Setup columns are positional: EAN, company, logging database, logging server, which
            // SelectIntegration returns under its own column names.
            sql.Run("INSERT INTO [NS TS Integration Setup] VALUES ('" + l_ean + "', 'CRONUS', 'Logging', 'localhost')");
            // The company name prefixes the document type table; its columns hold the namespace,
            // the type, the stylesheet file and the image XPath.
            sql.Run("INSERT INTO [CRONUS$NS TS Document Type] VALUES ('urn:test:" + l_id + "', 'Invoice', 'Invoice.xslt', '//cbc:EmbeddedDocumentBinaryObject')");
            // The seventh argument links this response to l_id, which SelectRefDocuments then
            // finds; the return value is not checked.
            handler.SQLHandler_InsertDocument(server, "Logging", l_id + "-r", "2", "1", "ApplicationResponse", l_id, "", TestData.Xml("<ApplicationResponse />"));

            DataTable l_table;
            Assert.Equal("", handler.SQLHandler_SelectIntegration(server, "Logging", l_ean, out l_table));
            Assert.Equal(new object[] { "CRONUS", "Logging", "localhost" }, new[] { l_table.Rows[0]["COMPANY NAME"], l_table.Rows[0]["LoggingDbName"], l_table.Rows[0]["LoggingDB SqlServer"] });
            Assert.Equal("", handler.SQLHandler_SelectDocTypes(server, "Logging", "urn:test:" + l_id, "Invoice", "CRONUS", out l_table));
            Assert.Equal("Invoice.xslt", l_table.Rows[0]["StylesheetFile"]);
            Assert.Equal("//cbc:EmbeddedDocumentBinaryObject", l_table.Rows[0]["ImageElement"]);
            Assert.Equal("", handler.SQLHandler_SelectRefDocuments(server, "Logging", l_id, out l_table));
            // Single() fails unless exactly one document refers to l_id.
            Assert.Equal(l_id + "-r", l_table.Rows.Cast<DataRow>().Single()["TrackingId"]);
            Assert.Equal("<ApplicationResponse />", l_table.Rows[0]["XmlDocument"]);
        }

        [Fact]
        public void SelectViaStoredProcedure_RunsTheProcedureWithAndWithoutParameters()
        {
            string l_id = Guid.NewGuid().ToString();
            handler.SQLHandler_InsertDocument(server, "Logging", l_id, "5790000000077", "2", "Order", "", "", TestData.Xml("<Order />"));
            // One procedure takes a parameter and one takes none, covering both
            // SelectViaStoredProcedure overloads.
            sql.Run("CREATE PROCEDURE DocumentsFrom @From varchar(13) AS SELECT TrackingId FROM tblDocument WHERE OriginalFrom = @From");
            sql.Run("CREATE PROCEDURE OrderCount AS SELECT count(*) AS Orders FROM tblDocument WHERE [Document Type] = 'Order'");

            DataTable l_table;
            // Parameter names and values are parallel arrays matched by position.
            Assert.Equal("", handler.SQLHandler_SelectViaStoredProcedure(server, "Logging", "DocumentsFrom", new[] { "@From" }, new[] { "5790000000077" }, out l_table));
            Assert.Equal(l_id, l_table.Rows.Cast<DataRow>().Single()["TrackingId"]);
            Assert.Equal("", handler.SQLHandler_SelectViaStoredProcedure(server, "Logging", "OrderCount", out l_table));
            // At least one, not an exact count, because tblDocument may hold orders from other
            // tests.
            Assert.True(int.Parse((string)l_table.Rows[0]["Orders"]) >= 1);
            // A missing procedure is reported at the DataTable trace step.
            Assert.StartsWith("Error. TSHandler.Handler.SelectViaStoredProcedure: TraceIt=DataTable ", handler.SQLHandler_SelectViaStoredProcedure(server, "Logging", "NoSuchProcedure", out l_table));
        }

        [Fact]
        public void InsertExchangeAndWfsLogs_WriteTheirRows()
        {
            string l_id = Guid.NewGuid().ToString();
            Assert.Equal("", handler.SQLHandler_InsertExchange(server, "Logging", "CRONUS", "5798000000002", "5798000000001", l_id, "navuser", "Fejl's tekst", "OK", "CN=Test", "urn:x", "Invoice", "36", "1001", "EAN", "GLN", "Sendt"));
            DataRow l_exchange = sql.Select("SELECT [User ID], [Validation Error], [Error Message], [Date], [Time], TS_TableId, [Receiver Party Identifier Type] FROM [CRONUS$NS TS Exchange] WHERE [Tracking ID] = @p0", l_id).Rows[0];
            // User ID comes back upper-cased, the apostrophe in the error text becomes an acute
            // accent, Date holds today as yyyy-MM-dd, and Validation Error reads "1" for this
            // input.
            Assert.Equal(new object[] { "NAVUSER", "1", "Fejl´s tekst", DateTime.Now.ToString("yyyy-MM-dd"), "36", "GLN" }, new[] { l_exchange[0], l_exchange[1], l_exchange[2], l_exchange[3], l_exchange[5], l_exchange[6] });
            // Time keeps a fixed date part and only the clock time varies, so a pattern is matched
            // instead of a value.
            Assert.Matches(@"^1754-01-01 \d\d:\d\d:\d\d$", (string)l_exchange[4]);

            Assert.Equal("", handler.SQLHandler_InsertWFSDataLog(server, "Logging", "CRONUS", l_id, "navuser", "Import", "", "OK", "38", "Purchase Header", "3"));
            DataRow l_data = sql.Select("SELECT [Table Name], [No_ of Records], [Program Name] FROM [CRONUS$WFS Data Log] WHERE [Tracking ID] = @p0", l_id).Rows[0];
            Assert.Equal(new object[] { "Purchase Header", "3", "Import" }, l_data.ItemArray);

            Assert.Equal("", handler.SQLHandler_InsertWFSTransactionLog(server, "Logging", "CRONUS", "25", "7", "V1", "Invoice", l_id, "EXT1", "Open", "2026-12-10 10:00:00"));
            // Same key arguments as the insert; only payment status and time change.
            Assert.Equal("", handler.SQLHandler_UpdateWFSTransactionLog(server, "Logging", "CRONUS", "25", "7", "V1", "Invoice", l_id, "EXT1", "Paid", "2026-12-11 09:00:00"));
            // Single() shows the update changed the inserted row rather than adding a second one.
            DataRow l_transaction = sql.Select("SELECT [Payment Status], [Date Time] FROM [CRONUS$WFS Transaction Log] WHERE [Document No_] = @p0", l_id).Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "Paid", "2026-12-11 09:00:00" }, l_transaction.ItemArray);
        }

        [Fact]
        public void SqlHandler_GivesErrorWhenTheServerDoesNotAnswer()
        {
            DataTable l_table;
            // The call goes to port 1 on the loopback address, where no connection is expected;
            // the error names the server.
            Assert.StartsWith("Error. TSHandler.Handler.SQLHandler_SelectIntegration: serverName=127.0.0.1,1 ", handler.SQLHandler_SelectIntegration("127.0.0.1,1", "Logging", "5798000000001", out l_table));
            // Insert failures put the "Insert document" trace step before the server name.
            Assert.StartsWith("Error. TSHandler.Handler.SQLHandler_InsertDocument: TraceIt=Insert document serverName=127.0.0.1,1 ", handler.SQLHandler_InsertDocument("127.0.0.1,1", "Logging", "x", "1", "2", "Invoice", "", "", TestData.Xml("<x />")));
        }
    }
}
