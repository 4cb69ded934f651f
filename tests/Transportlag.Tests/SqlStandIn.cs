/*
 * Runs the repository's SqlServer.dll as a child process on its own port and temporary data
 * folder, with Transportlag.sql loaded into Logging, and runs SQL against it; the constructor
 * waits until it listens, and Dispose stops it and deletes its data.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;

namespace Transportlag.Tests
{
    // Starts the SQL Server stand-in (stubs/SqlServer) on a free port with the Transportlag schema in Logging.
    public sealed class SqlStandIn : IDisposable
    {
        private readonly Process server;
        /// <summary>
        /// A new folder per instance, so servers started by different instances keep separate data
        /// files.
        /// </summary>
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "transportlag-sql-" + Guid.NewGuid());

        public SqlStandIn()
        {
            string l_root = TestData.RepositoryRoot();
            // Set before starting the process, so the child inherits it.
            TestData.UseNtlmUserFile();
            int l_port = TestData.FreePort();
            // Takes the first match found in any build folder under bin.
            string l_server = Directory.GetFiles(Path.Combine(l_root, "stubs", "SqlServer", "bin"), "SqlServer.dll", SearchOption.AllDirectories)[0];
            server = Process.Start(new ProcessStartInfo("dotnet", "\"" + l_server + "\" " + l_port + " \"" + dataFolder + "\" --load Logging=\"" +
                Path.Combine(l_root, "src", "DLL", "TSHandler", "Transportlag.sql") + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints a line containing listening, so no query is sent
            // before it accepts connections.
            while (!server.StandardOutput.ReadLine().Contains("listening")) { }
            ServerName = "127.0.0.1," + l_port;
        }

        public string ServerName { get; private set; }

        public void Run(string sql)
        {
            Query(ServerName, sql);
        }

        public DataTable Select(string sql, params string[] values)
        {
            return Query(ServerName, sql, values);
        }

        // Runs a statement in the Logging database with its values as @p0, @p1, ...
        public static DataTable Query(string server, string sql, params string[] values)
        {
            DataTable l_table = new DataTable();
            SqlCommand l_command = new SqlCommand(sql, new SqlConnection("Data Source=" + server + ";Initial Catalog=Logging;Integrated Security=SSPI"));
            // Values bind in order, e.g. values {"a","b"} become @p0 = a and @p1 = b.
            for (int i = 0; i < values.Length; i++) l_command.Parameters.AddWithValue("@p" + i, values[i]);
            // Fill opens the closed connection itself and closes it again.
            new SqlDataAdapter(l_command).Fill(l_table);
            return l_table;
        }

        public void Dispose()
        {
            server.Kill();
            // Waiting for exit lets the process release its files before the folder is deleted.
            server.WaitForExit();
            Directory.Delete(dataFolder, true);
        }
    }
}
