/*
 * Stand-in for SQL Server: listens for TDS clients on 127.0.0.1 and answers their logins, SQL
 * batches, sp_executesql calls, transactions and attentions from one SQLite file. A new file is
 * first loaded with ferox-seed.sql, a small company database.
 *   usage: sqlserver-standin DATABASE-FILE PORT
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public static class Program
{
    public static void Main(string[] args)
    {
        string file = Path.GetFullPath(args[0]);
        int port = int.Parse(args[1]);
        string connection = new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString();
        bool isNew = !File.Exists(file);
        using (var db = new SqliteConnection(connection))
        {
            db.Open();
            using var wal = db.CreateCommand();
            wal.CommandText = "PRAGMA journal_mode=WAL;";
            wal.ExecuteNonQuery();
            if (isNew)
            {
                using var seed = db.CreateCommand();
                seed.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ferox-seed.sql"));
                seed.ExecuteNonQuery();
            }
        }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port + ", data in " + file);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new TdsSession(client, connection).Run()) { IsBackground = true }.Start();
        }
    }
}
