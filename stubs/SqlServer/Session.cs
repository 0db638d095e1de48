/*
 * Serves one client connection. Run reads each TDS message and dispatches it by type to pre-login,
 * login, SQL batch, sp_executesql or transaction handling. The SQL runs on the session's own
 * SQLite connection, the tokens written meanwhile go back in packets of up to 4096 bytes, and any
 * failure becomes an ERROR token.
 */
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// One client connection: reads its TDS messages, runs them on its own SQLite connection and
/// answers with tabular result packets.
/// </summary>
sealed class Session
{
	const int PacketSize = 4096;
	const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
	const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
	internal static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
	static readonly DateTime BaseDate = new DateTime(1900, 1, 1);
	const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

	readonly TcpClient m_Client;
	readonly SqliteConnection m_Database;
	NetworkStream m_Stream;
	long m_TransactionId;

	public Session(TcpClient client, string connectionString)
	{
		m_Client = client;
		m_Database = new SqliteConnection(connectionString);
	}

	public void Run()
	{
		using (m_Client)
		using (m_Database)
		{
			try
			{
				m_Stream = m_Client.GetStream();
				m_Database.Open();
				byte type;
				byte[] message;
				while (ReadMessage(out type, out message))
				{
					TokenWriter response = new TokenWriter();
					try
					{
						switch (type)
						{
							case 0x12: PreLogin(response); break;
							// The login message is never read, so any user and password is
							// accepted, unlike SQL Server, which authenticates them.
							case 0x10: Login(response); break;
							case 0x01: Batch(response, new TdsReader(message)); break;
							case 0x03: Rpc(response, new TdsReader(message)); break;
							case 0x0E: TransactionManager(response, new TdsReader(message)); break;
							default: throw new NotSupportedException("Message type 0x" + type.ToString("X2") + " is not supported.");
						}
					}
					catch (Exception e)
					{
						// A failed statement or request becomes an ERROR token, so that SqlClient throws SqlException.
						response.Reset();
						// The error number is SQLite's result code, or 0, not a SQL Server error
						// number, and Error gives every failure class 16 and state 1.
						response.Error(e is SqliteException sqliteError ? sqliteError.SqliteErrorCode : 0, e.Message);
						response.Done(type == 0x03 ? DoneProc : Done, DoneError, 0, 0);
					}
					Send(response.ToArray());
				}
			}
			catch (IOException)
			{
				// The client went away.
			}
		}
	}

	// A message is the data of its packets up to the one whose status ends it; the
	// reset-connection bit of pooled connections is ignored.
	bool ReadMessage(out byte type, out byte[] message)
	{
		MemoryStream data = new MemoryStream();
		byte[] header = new byte[8];
		type = 0;
		do
		{
			int read = m_Stream.ReadAtLeast(header, header.Length, false);
			if (read == 0 && data.Length == 0)
			{
				message = null;
				return false;
			}
			if (read < header.Length)
				throw new IOException("The connection ended inside a packet.");
			type = header[0];
			byte[] body = new byte[((header[2] << 8) | header[3]) - header.Length];
			m_Stream.ReadExactly(body);
			data.Write(body);
		}
		while ((header[1] & 0x01) == 0);
		message = data.ToArray();
		return true;
	}

	void Send(byte[] payload)
	{
		int offset = 0;
		byte packetId = 1;
		do
		{
			int length = Math.Min(PacketSize - 8, payload.Length - offset);
			bool last = offset + length == payload.Length;
			byte[] packet = new byte[length + 8];
			packet[0] = 0x04;
			packet[1] = (byte)(last ? 0x01 : 0x00);
			packet[2] = (byte)(packet.Length >> 8);
			packet[3] = (byte)packet.Length;
			packet[6] = packetId++;
			Buffer.BlockCopy(payload, offset, packet, 8, length);
			m_Stream.Write(packet);
			offset += length;
		}
		while (offset < payload.Length);
	}

	// Options: version, encryption not supported (no TLS at all), instance, thread id, MARS off.
	static void PreLogin(TokenWriter response)
	{
		byte[][] options =
		{
			new byte[] { 16, 0, 0, 0, 0, 0 },
			new byte[] { 0x02 },
			new byte[] { 0x00 },
			BitConverter.GetBytes(Environment.CurrentManagedThreadId),
			new byte[] { 0x00 },
		};
		int offset = options.Length * 5 + 1;
		for (int i = 0; i < options.Length; i++)
		{
			response.Byte((byte)i);
			response.Byte((byte)(offset >> 8));
			response.Byte((byte)offset);
			response.Byte(0);
			response.Byte((byte)options[i].Length);
			offset += options[i].Length;
		}
		response.Byte(0xFF);
		foreach (byte[] option in options)
			response.Bytes(option);
	}

	static void Login(TokenWriter response)
	{
		response.EnvChange(1, TokenWriter.Chars("UAMS"), TokenWriter.Chars("master"));
		response.EnvChange(7, Collation, Array.Empty<byte>());
		TokenWriter ack = new TokenWriter();
		ack.Byte(1);
		ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
		ack.BVarChar("SqlServerStandIn");
		ack.Bytes(new byte[] { 16, 0, 0, 0 });
		response.Token(0xAD, ack.ToArray());
		response.EnvChange(4, TokenWriter.Chars(PacketSize.ToString()), TokenWriter.Chars(PacketSize.ToString()));
		response.Done(Done, 0, 0, 0);
	}

	void Batch(TokenWriter response, TdsReader request)
	{
		request.SkipAllHeaders();
		// The batch text goes to SQLite unchanged, so it must be in SQLite's dialect, where SQL
		// Server would run it as T-SQL.
		Execute(response, request.Unicode(request.Remaining), new List<SqliteParameter>(), false);
	}

	// sp_executesql: the statement, the declarations, then the named parameters.
	void Rpc(TokenWriter response, TdsReader request)
	{
		request.SkipAllHeaders();
		int nameLength = request.UShort();
		string procedure = nameLength == 0xFFFF ? (request.UShort() == 10 ? "sp_executesql" : "") : request.Unicode(nameLength * 2);
		if (!string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase))
			throw new NotSupportedException("Only sp_executesql can be called.");
		request.UShort();
		List<object> values = new List<object>();
		List<SqliteParameter> parameters = new List<SqliteParameter>();
		while (request.Remaining > 0 && request.Peek() < 0xFE)
		{
			string name = request.Unicode(request.Byte() * 2);
			request.Byte();
			object value = request.Value();
			if (values.Count < 2)
				values.Add(value);
			else
				parameters.Add(new SqliteParameter(name, value));
		}
		Execute(response, (string)values[0], parameters, true);
	}

	// Begin, commit and rollback, each answered with the transaction descriptor it starts or ends.
	void TransactionManager(TokenWriter response, TdsReader request)
	{
		request.SkipAllHeaders();
		// Only the request kind is read; the rest of the request, such as the isolation level of a
		// begin, is ignored, where SQL Server applies it.
		int kind = request.UShort();
		string command = kind == 5 ? "BEGIN IMMEDIATE" : kind == 7 ? "COMMIT" : kind == 8 ? "ROLLBACK" : null;
		if (command == null)
			throw new NotSupportedException("Transaction request " + kind + " is not supported.");
		using (SqliteCommand sqlite = m_Database.CreateCommand())
		{
			sqlite.CommandText = command;
			sqlite.ExecuteNonQuery();
		}
		byte[] descriptor = BitConverter.GetBytes(kind == 5 ? ++m_TransactionId : m_TransactionId);
		if (kind == 5)
			response.EnvChange(8, descriptor, Array.Empty<byte>());
		else
			response.EnvChange((byte)(kind == 7 ? 9 : 10), Array.Empty<byte>(), descriptor);
		response.Done(Done, 0, 0, 0);
	}

	// Runs the statements and answers their result sets.
	void Execute(TokenWriter response, string statement, List<SqliteParameter> parameters, bool rpc)
	{
		byte done = rpc ? DoneInProc : Done;
		using (SqliteCommand command = m_Database.CreateCommand())
		{
			command.CommandText = statement;
			command.Parameters.AddRange(parameters);
			using SqliteDataReader reader = command.ExecuteReader();
			do
			{
				if (reader.FieldCount > 0)
					ResultSet(response, reader, done);
			}
			while (reader.NextResult());
			int affected = reader.RecordsAffected;
			response.Done(done, affected >= 0 ? DoneCount : (ushort)0, 0, Math.Max(affected, 0));
		}
		if (rpc)
		{
			response.Byte(0x79);
			response.Int(0);
			response.Done(DoneProc, 0, 0, 0);
		}
	}

	static void ResultSet(TokenWriter response, SqliteDataReader reader, byte done)
	{
		int count = reader.FieldCount;
		List<object[]> rows = new List<object[]>();
		char[] kinds = null;
		while (reader.Read())
		{
			kinds ??= Kinds(reader);
			object[] row = new object[count];
			reader.GetValues(row);
			rows.Add(row);
		}
		kinds ??= Kinds(reader);
		for (int i = 0; i < count; i++)
		{
			if (kinds[i] == '?')
				kinds[i] = rows.Select(row => row[i]).FirstOrDefault(value => value != DBNull.Value) switch
				{
					string => 's',
					double => 'f',
					_ => 'i',
				};
		}

		response.Byte(0x81);
		response.UShort((ushort)count);
		for (int i = 0; i < count; i++)
		{
			response.Int(0);
			response.UShort(0x0001);
			switch (kinds[i])
			{
				case 'i': response.Byte(0x26); response.Byte(4); break;
				case 'b': response.Byte(0x68); response.Byte(1); break;
				case 'd': response.Byte(0x6F); response.Byte(8); break;
				case 'f': response.Byte(0x6D); response.Byte(8); break;
				default: response.Byte(0xE7); response.UShort(8000); response.Bytes(Collation); break;
			}
			response.BVarChar(reader.GetName(i));
		}
		foreach (object[] row in rows)
		{
			response.Byte(0xD1);
			for (int i = 0; i < count; i++)
				Column(response, kinds[i], row[i]);
		}
		response.Done(done, DoneMore | DoneCount, 0xC1, rows.Count);
	}

	// The TDS type of each column from its declared SQLite type; '?' where only the values can tell.
	static char[] Kinds(SqliteDataReader reader)
	{
		char[] kinds = new char[reader.FieldCount];
		for (int i = 0; i < kinds.Length; i++)
		{
			string type = reader.GetDataTypeName(i).ToUpperInvariant();
			kinds[i] = type.Contains("CHAR") || type.Contains("TEXT") ? 's'
				: type.Contains("BIT") ? 'b'
				: type.Contains("DATE") ? 'd'
				: type.Contains("INT") ? 'i'
				: type.Contains("REAL") || type.Contains("FLOA") || type.Contains("DOUB") ? 'f'
				: '?';
		}
		return kinds;
	}

	static void Column(TokenWriter response, char kind, object value)
	{
		if (value == DBNull.Value)
		{
			if (kind == 's')
				response.UShort(0xFFFF);
			else
				response.Byte(0);
			return;
		}
		switch (kind)
		{
			case 'i':
				response.Byte(4);
				response.Int(Convert.ToInt32(value));
				break;
			case 'b':
				response.Byte(1);
				response.Byte((byte)(Convert.ToInt64(value) != 0 ? 1 : 0));
				break;
			case 'd':
				DateTime date = DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);
				response.Byte(8);
				response.Int((date.Date - BaseDate).Days);
				response.Int((int)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
				break;
			case 'f':
				response.Byte(8);
				response.Bytes(BitConverter.GetBytes(Convert.ToDouble(value)));
				break;
			default:
				byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
				response.UShort((ushort)text.Length);
				response.Bytes(text);
				break;
		}
	}

	internal static string DateText(int days, uint ticks)
	{
		return BaseDate.AddDays(days).AddTicks((long)Math.Round(ticks * (TimeSpan.TicksPerSecond / 300.0))).ToString(DateFormat, CultureInfo.InvariantCulture);
	}
}
