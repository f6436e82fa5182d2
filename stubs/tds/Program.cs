// stubs/tds: a stand-in for SQL Server, which can't be had on this machine. It speaks the part of
// TDS 7.4 that System.Data.SqlClient uses for EventLogCop (login, RPC calls of stored procedures,
// transactions) and runs each call as the MariaDB stored procedure of the same name, one MariaDB
// connection for each client connection. Settings: TDS_PORT (1433) and TDS_MARIADB (a MySqlConnector
// connection string).
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

var port = int.Parse(Environment.GetEnvironmentVariable("TDS_PORT") ?? "1433");
var mariadb = Environment.GetEnvironmentVariable("TDS_MARIADB") ??
	"Server=127.0.0.1;Database=EventLogCop;User ID=eventlogcop;Password=eventlogcop;IgnoreCommandTransaction=true";
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
while (true)
{
	var client = await listener.AcceptTcpClientAsync();
	_ = Task.Run(() => new Session(client, mariadb).Run());
}

// A TDS type as this stand-in writes it: INTN of 1, 2, 4 or 8 bytes, BITN, DATETIMN, or nvarchar(max).
record TdsType(byte Code, int Length)
{
	public static readonly TdsType Bit = new(0x68, 1), DateTime = new(0x6F, 8), Text = new(0xE7, 0xFFFF);

	/// <summary>
	/// Column types other than bool, the integers and DateTime, such as decimal or double, go out
	/// as nvarchar(max) text here, where SQL Server sends each in its own TDS type.
	/// </summary>
	public static TdsType Of(Type type) =>
		type == typeof(bool) ? Bit :
		type == typeof(short) || type == typeof(sbyte) || type == typeof(byte) ? new(0x26, 2) :
		type == typeof(int) ? new(0x26, 4) :
		type == typeof(long) ? new(0x26, 8) :
		type == typeof(System.DateTime) ? DateTime : Text;
}

record Parameter(string Name, bool Output, TdsType Type, object Value);

class Session
{
	static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
	static readonly System.DateTime Epoch = new(1900, 1, 1);
	static long transactions;

	readonly TcpClient _client;
	readonly NetworkStream _stream;
	readonly MySqlConnection _db;
	int _packetSize = 4096;
	long _transaction;

	public Session(TcpClient client, string mariadb)
	{
		_client = client;
		_stream = client.GetStream();
		_db = new MySqlConnection(mariadb);
	}

	public void Run()
	{
		try
		{
			while (true)
			{
				var (type, message) = ReadMessage();
				var r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
				var w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
				switch (type)
				{
					case 0x12: PreLogin(w); break;
					case 0x10: Login(message, w); break;
					case 0x03: Rpc(r, w); break;
					case 0x0E: Transaction(r, w); break;
					case 0x06: Done(w, 0xFD, 0x0020, 0); break;
					// SQL batches (type 0x01) and other messages get an error here, whereas SQL
					// Server runs batches of T-SQL.
					default: Error(w, 0xFD, "stubs/tds serves stored procedure calls only"); break;
				}
				Send(((MemoryStream)w.BaseStream).ToArray());
			}
		}
		catch (EndOfStreamException) { }
		catch (IOException) { }
		finally
		{
			_db.Dispose();
			_client.Dispose();
		}
	}

	(byte, byte[]) ReadMessage()
	{
		var message = new MemoryStream();
		var header = new byte[8];
		while (true)
		{
			_stream.ReadExactly(header);
			var body = new byte[(header[2] << 8 | header[3]) - 8];
			_stream.ReadExactly(body);
			message.Write(body);
			if ((header[1] & 0x01) != 0)
			{
				return (header[0], message.ToArray());
			}
		}
	}

	void Send(byte[] data)
	{
		var max = _packetSize - 8;
		byte id = 1;
		for (var offset = 0; offset == 0 || offset < data.Length; offset += max, id++)
		{
			var length = Math.Min(max, data.Length - offset);
			var last = offset + length >= data.Length;
			_stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id, 0 });
			_stream.Write(data, offset, length);
		}
	}

	static void PreLogin(BinaryWriter w)
	{
		// VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; then their data.
		byte[] options = { 0, 6, 1, 1, 2, 1, 3, 0, 4, 1 };
		var offset = options.Length / 2 * 5 + 1;
		for (var i = 0; i < options.Length; i += 2)
		{
			w.Write(options[i]);
			w.Write(new[] { (byte)(offset >> 8), (byte)offset, (byte)0, options[i + 1] });
			offset += options[i + 1];
		}
		w.Write((byte)0xFF);
		w.Write(new byte[] { 12, 0, 0, 0, 0, 0, 2, 0, 0 });
	}

	/// <summary>
	/// Any login is accepted without checking its user name or password, and only the requested
	/// packet size is read from the LOGIN7 record, whereas SQL Server authenticates the login.
	/// </summary>
	void Login(byte[] message, BinaryWriter w)
	{
		_packetSize = BitConverter.ToInt32(message, 8);
		_db.Open();
		EnvChange(w, 1, BVarChar(_db.Database), BVarChar("master"));
		EnvChange(w, 7, [5, .. Collation], [0]);
		EnvChange(w, 4, BVarChar(_packetSize.ToString()), BVarChar("4096"));
		var name = BVarChar("stubs/tds");
		w.Write((byte)0xAD);
		w.Write((ushort)(1 + 4 + name.Length + 4));
		w.Write((byte)1);
		w.Write(new byte[] { 0x74, 0, 0, 4 });
		w.Write(name);
		w.Write(new byte[] { 12, 0, 0, 0 });
		Done(w, 0xFD, 0, 0);
	}

	void Rpc(BinaryReader r, BinaryWriter w)
	{
		SkipHeaders(r);
		var procedure = new string(r.ReadChars(r.ReadUInt16()));
		r.ReadUInt16();
		var parameters = new List<Parameter>();
		while (r.BaseStream.Position < r.BaseStream.Length)
		{
			var name = new string(r.ReadChars(r.ReadByte()));
			var output = (r.ReadByte() & 0x01) != 0;
			var (type, value) = ReadTypeAndValue(r);
			parameters.Add(new Parameter(name, output, type, value));
		}
		try
		{
			using var cmd = new MySqlCommand(procedure, _db) { CommandType = CommandType.StoredProcedure };
			foreach (var p in parameters)
			{
				cmd.Parameters.AddWithValue(p.Name.TrimStart('@'), p.Value ?? DBNull.Value);
			}
			using (var reader = cmd.ExecuteReader())
			{
				do
				{
					if (reader.FieldCount > 0)
					{
						WriteResult(reader, w);
					}
				} while (reader.NextResult());
			}
			for (var i = 0; i < parameters.Count; i++)
			{
				var p = parameters[i];
				if (!p.Output)
				{
					continue;
				}
				w.Write((byte)0xAC);
				w.Write((ushort)i);
				w.Write(BVarChar(p.Name));
				w.Write((byte)0x01);
				w.Write(0);
				w.Write((ushort)0);
				WriteTypeInfo(w, p.Type);
				WriteValue(w, p.Type, cmd.Parameters[i].Value);
			}
			// RETURNSTATUS is always 0 here, whatever the procedure returns, whereas SQL Server
			// sends the value of its RETURN.
			w.Write((byte)0x79);
			w.Write(0);
			Done(w, 0xFE, 0, 0);
		}
		catch (Exception e)
		{
			Error(w, 0xFE, e.Message);
		}
	}

	void WriteResult(MySqlDataReader reader, BinaryWriter w)
	{
		var types = new TdsType[reader.FieldCount];
		w.Write((byte)0x81);
		w.Write((ushort)types.Length);
		for (var i = 0; i < types.Length; i++)
		{
			types[i] = TdsType.Of(reader.GetFieldType(i));
			w.Write(0);
			w.Write((ushort)0x0001);
			WriteTypeInfo(w, types[i]);
			w.Write(BVarChar(reader.GetName(i)));
		}
		var rows = 0;
		while (reader.Read())
		{
			w.Write((byte)0xD1);
			for (var i = 0; i < types.Length; i++)
			{
				WriteValue(w, types[i], reader.GetValue(i));
			}
			rows++;
		}
		Done(w, 0xFF, 0x0010, rows);
	}

	void Transaction(BinaryReader r, BinaryWriter w)
	{
		SkipHeaders(r);
		var request = r.ReadUInt16();
		string sql;
		if (request == 5)
		{
			// TDS level 5 is snapshot isolation, which this stub runs as REPEATABLE READ.
			string[] levels = { "", "READ UNCOMMITTED", "READ COMMITTED", "REPEATABLE READ", "SERIALIZABLE", "REPEATABLE READ" };
			var level = r.ReadByte();
			sql = (level > 0 ? "SET TRANSACTION ISOLATION LEVEL " + levels[level] + "; " : "") + "START TRANSACTION";
		}
		else
		{
			// Every request other than begin (5) and commit (7), a save request (9) included, runs
			// ROLLBACK here, unlike SQL Server.
			sql = request == 7 ? "COMMIT" : "ROLLBACK";
		}
		try
		{
			using (var cmd = new MySqlCommand(sql, _db))
			{
				cmd.ExecuteNonQuery();
			}
			byte[] none = [0];
			byte[] descriptor = [8, .. BitConverter.GetBytes(request == 5 ? _transaction = Interlocked.Increment(ref transactions) : _transaction)];
			if (request == 5)
			{
				EnvChange(w, 8, descriptor, none);
			}
			else
			{
				EnvChange(w, (byte)(request == 7 ? 9 : 10), none, descriptor);
			}
			Done(w, 0xFD, 0, 0);
		}
		catch (Exception e)
		{
			Error(w, 0xFD, e.Message);
		}
	}

	static void SkipHeaders(BinaryReader r)
	{
		var length = r.ReadInt32();
		r.BaseStream.Position += length - 4;
	}

	static (TdsType, object) ReadTypeAndValue(BinaryReader r)
	{
		var code = r.ReadByte();
		switch (code)
		{
			case 0x26:
			case 0x68:
			case 0x6F:
			{
				var type = new TdsType(code, r.ReadByte());
				var length = r.ReadByte();
				if (length == 0)
				{
					return (type, null);
				}
				var bytes = r.ReadBytes(length);
				if (code == 0x6F)
				{
					return (type, Epoch.AddDays(BitConverter.ToInt32(bytes, 0)).AddMilliseconds(BitConverter.ToUInt32(bytes, 4) * 10 / 3.0));
				}
				long number = length == 1 ? bytes[0] : length == 2 ? BitConverter.ToInt16(bytes) :
					length == 4 ? BitConverter.ToInt32(bytes) : BitConverter.ToInt64(bytes);
				return (type, code == 0x68 ? number != 0 : number);
			}
			case 0xE7:
			case 0xA7:
			case 0x63:
			case 0x23:
			{
				var encoding = code == 0xE7 || code == 0x63 ? Encoding.Unicode : Encoding.Latin1;
				var max = code == 0x63 || code == 0x23 ? r.ReadInt32() : r.ReadUInt16();
				r.ReadBytes(5);
				byte[] bytes;
				if (max == 0xFFFF)
				{
					if (r.ReadUInt64() == ulong.MaxValue)
					{
						return (TdsType.Text, null);
					}
					var text = new MemoryStream();
					for (var chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32())
					{
						text.Write(r.ReadBytes(chunk));
					}
					bytes = text.ToArray();
				}
				else
				{
					var length = code == 0x63 || code == 0x23 ? r.ReadInt32() : r.ReadUInt16();
					if (length == 0xFFFF || length == -1)
					{
						return (TdsType.Text, null);
					}
					bytes = r.ReadBytes(length);
				}
				return (TdsType.Text, encoding.GetString(bytes));
			}
			default:
				// Any other parameter type throws out of Run, so the connection closes, whereas
				// SQL Server accepts all its types.
				throw new InvalidDataException($"TDS type 0x{code:X2} is not served");
		}
	}

	static void WriteTypeInfo(BinaryWriter w, TdsType type)
	{
		w.Write(type.Code);
		if (type.Code == 0xE7)
		{
			w.Write((ushort)type.Length);
			w.Write(Collation);
		}
		else
		{
			w.Write((byte)type.Length);
		}
	}

	static void WriteValue(BinaryWriter w, TdsType type, object value)
	{
		if (value == null || value == DBNull.Value)
		{
			if (type.Code == 0xE7)
			{
				w.Write(ulong.MaxValue);
			}
			else
			{
				w.Write((byte)0);
			}
			return;
		}
		switch (type.Code)
		{
			case 0x68:
				w.Write((byte)1);
				w.Write(Convert.ToBoolean(value) ? (byte)1 : (byte)0);
				break;
			case 0x6F:
				var time = Convert.ToDateTime(value);
				w.Write((byte)8);
				w.Write((time.Date - Epoch).Days);
				w.Write((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 3 / 10));
				break;
			case 0x26:
				w.Write((byte)type.Length);
				w.Write(BitConverter.GetBytes(Convert.ToInt64(value)), 0, type.Length);
				break;
			default:
				var bytes = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
				w.Write((ulong)bytes.Length);
				if (bytes.Length > 0)
				{
					w.Write(bytes.Length);
					w.Write(bytes);
				}
				w.Write(0);
				break;
		}
	}

	static byte[] BVarChar(string s) => [(byte)s.Length, .. Encoding.Unicode.GetBytes(s)];

	static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
	{
		w.Write((byte)0xE3);
		w.Write((ushort)(1 + newValue.Length + oldValue.Length));
		w.Write(type);
		w.Write(newValue);
		w.Write(oldValue);
	}

	static void Done(BinaryWriter w, byte token, ushort status, long rows)
	{
		w.Write(token);
		w.Write(status);
		w.Write((ushort)0xC1);
		w.Write(rows);
	}

	/// <summary>
	/// Every failure is reported as error number 50000, state 1, class 16, where SQL Server sends
	/// the number and class of the actual error.
	/// </summary>
	static void Error(BinaryWriter w, byte done, string message)
	{
		var text = Encoding.Unicode.GetBytes(message);
		var server = BVarChar("stubs/tds");
		w.Write((byte)0xAA);
		w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + server.Length + 1 + 4));
		w.Write(50000);
		w.Write((byte)1);
		w.Write((byte)16);
		w.Write((ushort)message.Length);
		w.Write(text);
		w.Write(server);
		w.Write((byte)0);
		w.Write(0);
		Done(w, done, 0x0002, 0);
	}
}
