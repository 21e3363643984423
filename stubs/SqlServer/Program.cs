// Stand-in for Microsoft SQL Server (for this project's tests and local runs), not the real server.
// Usage: SqlServer <port> <sqlite-db-file> <schema.sql>. Listens on 127.0.0.1 only; a new database
// file gets the schema script (T-SQL batches split on GO lines) applied first.
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SqlServerStandIn;

if (args.Length < 3) { Console.Error.WriteLine("usage: SqlServer <port> <sqlite-db-file> <schema.sql>"); return 2; }
int port = int.Parse(args[0]);
string dbFile = Path.GetFullPath(args[1]);
bool fresh = !File.Exists(dbFile);
using (var s = new Session(dbFile))
{
    using (var c = s.Db.CreateCommand())
    {
        c.CommandText = "PRAGMA journal_mode=WAL; CREATE TABLE IF NOT EXISTS __tsql_objects(name TEXT PRIMARY KEY COLLATE NOCASE, text TEXT)";
        c.ExecuteNonQuery();
        c.CommandText = "SELECT text FROM __tsql_objects";
        using var r = c.ExecuteReader();
        while (r.Read()) Catalog.Define(s.Db, r.GetString(0), false);
    }
    Catalog.Load(s.Db);
    if (fresh)
    {
        int failed = 0;
        foreach (var batch in Regex.Split(File.ReadAllText(args[2]), @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            if (string.IsNullOrWhiteSpace(batch)) continue;
            try { s.Batch(batch, new(), null); }
            catch (Exception e) { failed++; Console.Error.WriteLine($"schema batch failed ({e.Message}): {batch.Trim().Split('\n')[0]}"); }
        }
        Console.Error.WriteLine($"schema applied from {args[2]} ({failed} failed batches)");
    }
}
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, database {dbFile}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    client.NoDelay = true;
    _ = Task.Run(() => Tds.Serve(client, dbFile));
}
