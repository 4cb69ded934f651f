/*
 * Calls Handler's app-settings lookup, file writer and error builders directly, with no web app,
 * and checks what they return. The cases are an empty string after a successful write, null versus
 * an empty string for a missing setting, and escaped text in the error messages. A further check
 * is that an event log entry is written, which Mono stores in a temporary folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using talrenix.dk.Transportlag.TSHandler;
using Xunit;

namespace Transportlag.Tests
{
    // The config, file and error handlers.
    public class HandlerConfigFileErrorTests
    {
        private readonly Handler handler = new Handler();

        [Fact]
        public void ConfigHandler_ReadsAppSettings()
        {
            // SqlServerName must be set to localhost in the test configuration; for a missing key
            // the plain lookup gives null, while the OrEmptyString variant gives "".
            Assert.Equal("localhost", handler.CONFIGHandler_GetKeyValue("SqlServerName"));
            Assert.Equal("localhost", handler.CONFIGHandler_GetKeyValueOrEmptyString("SqlServerName"));
            Assert.Null(handler.CONFIGHandler_GetKeyValue("NoSuchKey"));
            Assert.Equal("", handler.CONFIGHandler_GetKeyValueOrEmptyString("NoSuchKey"));
        }

        [Fact]
        public void FileHandler_WritesUtf8AndReplacesTheFile()
        {
            // A GUID in the name keeps parallel or repeated runs off each other's files.
            string l_file = Path.Combine(Path.GetTempPath(), "transportlag-" + Guid.NewGuid() + ".xml");
            try
            {
                // Writing twice and then reading shows that the second write replaces the file
                // rather than appending; reading it back as UTF-8 checks that Æ and ø survive.
                Assert.Equal("", handler.FILEHandler_Write("first version", l_file));
                Assert.Equal("", handler.FILEHandler_Write("<a>Æblegrød</a>", l_file));
                Assert.Equal("<a>Æblegrød</a>", File.ReadAllText(l_file, Encoding.UTF8));
            }
            finally
            {
                File.Delete(l_file);
            }
        }

        [Fact]
        public void ErrorHandler_BuildsMessagesAndWritesTheEventLog()
        {
            string l_logFolder = Path.Combine(Path.GetTempPath(), "transportlag-eventlog-" + Guid.NewGuid());
            // With MONO_EVENTLOG_TYPE set to local:<folder>, Mono's EventLog keeps its entries as
            // files in that folder. It must be set before the handler call so the entry lands
            // there, and it is cleared again in finally.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + l_logFolder);
            try
            {
                // The returned text escapes < as &lt;, while the event log message below keeps the
                // raw "a < b" and uses different wording.
                Assert.Equal("TSTest.Run - TraceIt=Start/Load - Exception=a &lt; b", handler.ERRORHandler_ErrorMessage("TSTest", "Run", "Start/Load", "a < b"));
                EventLogEntry l_entry = null;
                // Keeps the last entry read, which is taken to be the one just written, since the
                // folder is new.
                foreach (EventLogEntry l_logged in new EventLog("Application").Entries)
                {
                    l_entry = l_logged;
                }
                Assert.Equal("TSTest", l_entry.Source);
                Assert.Equal(EventLogEntryType.Error, l_entry.EntryType);
                Assert.Equal("TSTest.Run failed at TraceIt: Start/Load" + Environment.NewLine + "Exception: a < b", l_entry.Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                if (Directory.Exists(l_logFolder)) Directory.Delete(l_logFolder, true);
            }

            // The fourth argument becomes the Time element, and & in the message comes out as
            // &amp;.
            Assert.Equal("<TSRoot><Status>ERROR</Status><Message>TSTest.Run. TraceIt=Start. Message=x &amp; y</Message><Time>3</Time></TSRoot>",
                handler.ERRORHandler_BuildErrorMessage("TSTest", "Run", "Start", "3", "x & y"));
            // With a 2000-character message, exactly 1024 'a's stand between "Message=" and
            // </Message>, so the message is cut to 1024 characters; an empty time gives an empty
            // Time element.
            Assert.EndsWith("Message=" + new string('a', 1024) + "</Message><Time></Time></TSRoot>", handler.ERRORHandler_BuildErrorMessage("TSTest", "Run", "Start", "", new string('a', 2000)));
        }
    }
}
