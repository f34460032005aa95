// A stand-in for SQL Server, for development and tests only.
//
// The service reads and writes the ERP's SQL Server databases through System.Data.SqlClient, and
// no package registry reachable here serves SQL Server. This program speaks enough of TDS (SQL
// Server's wire protocol, Tds.cs) for the managed SqlClient inside Mono's System.Data, keeps each
// database (Initial Catalog) in its own SQLite file in a data folder, and translates the T-SQL that
// the service sends into SQLite (TSql.cs, Functions.cs). A catalog's file is created on first use
// from the *.sql scripts of its schema group: UFDATA for catalogs named UFDATA_*, else the
// catalog's own name (UFSystem, the service's own database).
//
// Usage: dotnet SqlServerStandIn.dll --port 14330 --data <folder> --schema <root> [--schema <root> ...]
// Prints "listening on 127.0.0.1:<port>" when ready.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Program
{
    static void Main(string[] args)
    {
        int port = 14330;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--data") Catalogs.DataFolder = Path.GetFullPath(args[i + 1]);
            else if (args[i] == "--schema") Catalogs.SchemaRoots.Add(Path.GetFullPath(args[i + 1]));
            else throw new ArgumentException("unknown option " + args[i]);
        }
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Directory.CreateDirectory(Catalogs.DataFolder);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + port);
        Console.Out.Flush();
        int spid = 50;
        while (true)
        {
            var client = listener.AcceptTcpClient();
            var session = new Session(client, ++spid);
            new Thread(session.Run) { IsBackground = true }.Start();
        }
    }
}

/// <summary>The catalogs: one SQLite file each in the data folder, made from the schema scripts on first use.</summary>
static class Catalogs
{
    public static string DataFolder = "data";
    public static readonly List<string> SchemaRoots = new List<string>();
    static readonly HashSet<string> ready = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public static string FileOf(string catalog) => Path.Combine(DataFolder, catalog.ToUpperInvariant() + ".db");

    public static SqliteConnection Open(string catalog) =>
        new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = FileOf(catalog),
            Pooling = false,
            DefaultTimeout = 30
        }.ToString());

    /// <summary>Creates the catalog's file from its schema scripts unless it is there already.</summary>
    public static void Ensure(string catalog)
    {
        lock (ready)
        {
            if (ready.Contains(catalog)) return;
            string file = FileOf(catalog);
            if (!File.Exists(file))
            {
                try { Create(catalog); }
                catch { foreach (var f in new[] { file, file + "-wal", file + "-shm" }) File.Delete(f); throw; }
            }
            ready.Add(catalog);
        }
    }

    static void Create(string catalog)
    {
        string group = catalog.StartsWith("UFDATA_", StringComparison.OrdinalIgnoreCase) ? "UFDATA" : catalog;
        using var db = Open(catalog);
        db.Open();
        using (var cmd = db.CreateCommand())
        {
            cmd.CommandText = "PRAGMA journal_mode=WAL;" +
                "CREATE TABLE __procs(name TEXT PRIMARY KEY COLLATE NOCASE, text TEXT);" +
                "CREATE TABLE __identity(tbl TEXT PRIMARY KEY COLLATE NOCASE, col TEXT);";
            cmd.ExecuteNonQuery();
        }
        var engine = new Engine(db, catalog, null);
        var files = SchemaRoots
            .Select((root, order) => (root, order))
            .Where(r => Directory.Exists(Path.Combine(r.root, group)))
            .SelectMany(r => Directory.GetFiles(Path.Combine(r.root, group), "*.sql").Select(f => (f, r.order)))
            .OrderBy(x => Path.GetFileName(x.f), StringComparer.Ordinal).ThenBy(x => x.order);
        foreach (var (file, _) in files)
        {
            var batch = new StringBuilder();
            foreach (var line in File.ReadAllLines(file).Append("GO"))
            {
                if (!line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) { batch.AppendLine(line); continue; }
                try { if (batch.ToString().Trim().Length > 0) engine.RunBatch(batch.ToString(), null); }
                catch (SqlError e) { throw new SqlError("schema " + file + ": " + e.Message); }
                batch.Clear();
            }
        }
    }
}
