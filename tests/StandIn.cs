using System;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace BrilaTro.Tests
{
    /// <summary>
    /// The SQL Server stand-in (stubs/SqlServerStandIn, built by scripts/test) started for the test
    /// run on the port of the tests' Web.config copy (14331 unless TestPort is set) with a fresh data folder, and stopped at the end. Every test class in
    /// collection "StandIn" shares it; the data layer reaches it through the tests' copy of
    /// Web.config.
    /// </summary>
    public class StandIn : IDisposable
    {
        /// <summary>The port of the tests' copy of Web.config (TestPort at build time).</summary>
        public static readonly int Port = int.Parse(Regex.Match(ConfigurationManager.AppSettings["ERPConnStr"], @"127\.0\.0\.1,(\d+)").Groups[1].Value);

        private readonly Process process;
        private readonly string data;

        public StandIn()
        {
            // Against the started service (Api.Url set), the stand-in that scripts/start runs is used.
            if (Api.Url != null) return;
            // tests/bin/ -> the repository root.
            string bin = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            string root = Path.GetFullPath(Path.Combine(bin, "..", ".."));
            data = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet", string.Format("\"{0}\" --port {1} --data \"{2}\" --schema \"{3}\" --schema \"{4}\"",
                Path.Combine(root, "stubs", "SqlServerStandIn", "bin", "SqlServerStandIn.dll"), Port, data,
                Path.Combine(root, "stubs", "SqlServerStandIn", "schema"), Path.Combine(root, "BrilaTro.DataProject", "sql")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            process = Process.Start(start);
            var line = process.StandardOutput.ReadLineAsync();
            if (!line.Wait(TimeSpan.FromSeconds(60)) || line.Result == null || !line.Result.StartsWith("listening"))
            {
                Dispose();
                throw new InvalidOperationException("The SQL Server stand-in did not start: " + (line.IsCompleted ? line.Result : "no answer"));
            }
        }

        /// <summary>A connection string for a catalog (an Initial Catalog) of the stand-in.</summary>
        public static string ConnectionString(string catalog)
        {
            return "Data Source=127.0.0.1," + Port + ";Initial Catalog=" + catalog + ";User ID=sa;Password=x";
        }

        /// <summary>Runs setup T-SQL (made-up rows for a test) on a catalog.</summary>
        public static void Execute(string catalog, string sql)
        {
            using (var conn = new SqlConnection(ConnectionString(catalog)))
            using (var cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            if (process == null) return;
            try
            {
                if (!process.HasExited) process.Kill();
                process.WaitForExit(10000);
                Directory.Delete(data, true);
            }
            catch (Exception)
            {
                // A data folder left in the temp folder does no harm.
            }
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }
}
