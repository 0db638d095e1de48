// Stand-in for SQL Server, which cannot be had here. It listens on 127.0.0.1 only, speaks the TDS 7.4
// protocol as System.Data.SqlClient does (pre-login, login, SQL batches, sp_executesql calls and
// transaction requests, without TLS) and hands every statement to SQLite, so that all results are
// computed by a real database.
//
//     dotnet run --project stubs/SqlServer -- <port> <database file> <schema file>
//
// The database file is created from the schema file when it does not exist.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Program
{
	static int Main(string[] args)
	{
		if (args.Length != 3)
		{
			Console.Error.WriteLine("usage: SqlServer <port> <database file> <schema file>");
			return 2;
		}
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		// Default Timeout is how long a statement waits while another connection holds the database busy.
		string connectionString = new SqliteConnectionStringBuilder { DataSource = args[1], DefaultTimeout = 30 }.ToString();
		if (!File.Exists(args[1]))
		{
			using SqliteConnection connection = new SqliteConnection(connectionString);
			connection.Open();
			using SqliteCommand command = connection.CreateCommand();
			command.CommandText = File.ReadAllText(args[2]);
			command.ExecuteNonQuery();
		}

		TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
		listener.Start();
		Console.WriteLine("Listening on " + listener.LocalEndpoint);
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() => new Session(client, connectionString).Run()) { IsBackground = true }.Start();
		}
	}
}
