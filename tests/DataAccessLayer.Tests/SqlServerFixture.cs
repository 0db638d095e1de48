/*
 * Runs a separate database server process for the tests, listening on a free loopback port and
 * holding its database file in a new temporary folder, built from the repository's UAMS.sql schema
 * script. The constructor treats the first line the server writes to standard output as the sign
 * that it is ready. Factory then gives out DataManagerFactory instances connected to that port.
 * Dispose stops the process and deletes the folder. Through SqlServerCollection, one instance is
 * shared by every test in the "SqlServer" collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Quariza.UAMS.DataAccess.Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in on a free loopback port with a fresh database made from
	/// src/Database/UAMS.sql, and stops it afterwards.
	/// </summary>
	public class SqlServerFixture : IDisposable
	{
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly Process m_Server;
		private readonly int m_Port;

		public SqlServerFixture()
		{
			Directory.CreateDirectory(m_Folder);
			// Binding to port 0 lets the system choose an unused port. The probe is stopped before
			// the server starts so that the server can bind that port itself.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			m_Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			string schema = Path.Combine(TestFiles.Metadata("RepositoryRoot"), "src", "Database", "UAMS.sql");
			ProcessStartInfo start = new ProcessStartInfo("dotnet", string.Format("\"{0}\" {1} \"{2}\" \"{3}\"",
				TestFiles.Metadata("SqlServerStandIn"), m_Port, Path.Combine(m_Folder, "UAMS.db"), schema));
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			m_Server = Process.Start(start);
			Task<string> listening = m_Server.StandardOutput.ReadLineAsync();
			// A null line means the server closed its output without printing anything. Dispose is
			// called here because a constructor that throws returns no object, so nobody could
			// dispose it later.
			if (!listening.Wait(TimeSpan.FromMinutes(1)) || listening.Result == null)
			{
				Dispose();
				throw new InvalidOperationException("The SQL Server stand-in did not start.");
			}
		}

		/// <summary>
		/// Each call builds a new factory, which the caller owns. shareConnection becomes the 'yes'
		/// or 'no' attribute value.
		/// </summary>
		public DataManagerFactory Factory(bool shareConnection)
		{
			return new DataManagerFactory(new TestConfiguration(string.Format(
				"<GeneralSettings source='External' databaseType='SqlServer' connectionString='Data Source=127.0.0.1,{0};User ID=uams;Password=uams' shareConnection='{1}' />",
				m_Port, shareConnection ? "yes" : "no")));
		}

		public void Dispose()
		{
			if (!m_Server.HasExited)
			{
				// Waiting for exit means the process no longer holds files in the folder when the
				// folder is deleted.
				m_Server.Kill();
				m_Server.WaitForExit();
			}
			Directory.Delete(m_Folder, true);
		}
	}

	[CollectionDefinition("SqlServer")]
	public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
	{
	}
}
