/*
 * Reads the fields of client TDS messages and writes the token stream of the answers, both
 * little-endian, for Session.
 */
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Reads the little-endian fields of a client's TDS message.
/// </summary>
sealed class TdsReader
{
	readonly byte[] m_Data;
	int m_Position;

	public TdsReader(byte[] data)
	{
		m_Data = data;
	}

	public int Remaining => m_Data.Length - m_Position;

	public byte Peek() => m_Data[m_Position];

	public byte Byte() => m_Data[m_Position++];

	public int UShort() => BitConverter.ToUInt16(Bytes(2));

	public byte[] Bytes(int count)
	{
		if (count < 0 || count > Remaining)
			throw new ArgumentException("The message ends before its fields do.");
		byte[] result = new byte[count];
		Buffer.BlockCopy(m_Data, m_Position, result, 0, count);
		m_Position += count;
		return result;
	}

	public string Unicode(int byteCount) => Encoding.Unicode.GetString(Bytes(byteCount));

	public void SkipAllHeaders() => Bytes(BitConverter.ToInt32(m_Data, m_Position));

	// A parameter's TYPE_INFO and value, as the SQLite value to bind.
	public object Value()
	{
		byte type = Byte();
		switch (type)
		{
			case 0x26:
			case 0x68:
			case 0x6F:
			case 0x6D:
				Byte();
				int length = Byte();
				if (length == 0)
					return DBNull.Value;
				byte[] data = Bytes(length);
				switch (type)
				{
					case 0x26:
						return length == 1 ? data[0] : length == 2 ? BitConverter.ToInt16(data) : length == 4 ? BitConverter.ToInt32(data) : BitConverter.ToInt64(data);
					case 0x68:
						return data[0] != 0 ? 1 : 0;
					case 0x6F:
						if (length != 8)
							throw new NotSupportedException("Only 8-byte DATETIME values are supported.");
						return Session.DateText(BitConverter.ToInt32(data), BitConverter.ToUInt32(data, 4));
					default:
						return length == 4 ? BitConverter.ToSingle(data) : BitConverter.ToDouble(data);
				}
			case 0xA7:
			case 0xE7:
				int maxLength = UShort();
				Bytes(5);
				byte[] text = maxLength == 0xFFFF ? Plp() : ShortBytes();
				if (text == null)
					return DBNull.Value;
				return type == 0xE7 ? Encoding.Unicode.GetString(text) : Encoding.GetEncoding(1252).GetString(text);
			// Only these six parameter types are read, where SQL Server accepts every TDS type,
			// and the five collation bytes are skipped, so single-byte text is always decoded as
			// code page 1252.
			default:
				throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
		}
	}

	byte[] ShortBytes()
	{
		int length = UShort();
		return length == 0xFFFF ? null : Bytes(length);
	}

	// A partially length-prefixed value: its total length, then chunks up to an empty one.
	byte[] Plp()
	{
		if (BitConverter.ToUInt64(Bytes(8)) == ulong.MaxValue)
			return null;
		MemoryStream data = new MemoryStream();
		for (int chunk = BitConverter.ToInt32(Bytes(4)); chunk != 0; chunk = BitConverter.ToInt32(Bytes(4)))
			data.Write(Bytes(chunk));
		return data.ToArray();
	}
}

/// <summary>
/// Writes the tokens of a tabular result, little-endian.
/// </summary>
sealed class TokenWriter
{
	readonly MemoryStream m_Data = new MemoryStream();

	public byte[] ToArray() => m_Data.ToArray();

	public void Reset() => m_Data.SetLength(0);

	public void Byte(byte value) => m_Data.WriteByte(value);

	public void Bytes(byte[] value) => m_Data.Write(value);

	public void UShort(ushort value) => Bytes(BitConverter.GetBytes(value));

	public void Int(int value) => Bytes(BitConverter.GetBytes(value));

	public static byte[] Chars(string value) => Encoding.Unicode.GetBytes(value);

	public void BVarChar(string value)
	{
		Byte((byte)value.Length);
		Bytes(Chars(value));
	}

	// A token whose data is preceded by its 2-byte length.
	public void Token(byte token, byte[] data)
	{
		Byte(token);
		UShort((ushort)data.Length);
		Bytes(data);
	}

	// Character values (database, packet size) count their length in characters, the others in bytes.
	public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
	{
		int unit = type == 1 || type == 4 ? 2 : 1;
		TokenWriter change = new TokenWriter();
		change.Byte(type);
		change.Byte((byte)(newValue.Length / unit));
		change.Bytes(newValue);
		change.Byte((byte)(oldValue.Length / unit));
		change.Bytes(oldValue);
		Token(0xE3, change.ToArray());
	}

	public void Error(int number, string message)
	{
		TokenWriter error = new TokenWriter();
		error.Int(number);
		error.Byte(1);
		error.Byte(16);
		error.UShort((ushort)message.Length);
		error.Bytes(Chars(message));
		error.BVarChar("SqlServerStandIn");
		error.BVarChar("");
		error.Int(1);
		Token(0xAA, error.ToArray());
	}

	public void Done(byte token, ushort status, ushort command, long rowCount)
	{
		Byte(token);
		UShort(status);
		UShort(command);
		Bytes(BitConverter.GetBytes(rowCount));
	}
}
