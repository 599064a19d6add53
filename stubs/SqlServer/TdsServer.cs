// Stand-in for SQL Server (the Project Server database): speaks just enough TDS on 127.0.0.1 for
// Mono's SqlClient with integrated security and runs the statements on the Project Server
// stand-in's SQLite file. It checks no credentials.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace ProjectServerStandIn
{
	public class TdsServer
	{
		const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Login7 = 0x10, Sspi = 0x11, PreLogin = 0x12;
		static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		static readonly byte[] NtlmOid = { 0x06, 0x0A, 0x2B, 0x06, 0x01, 0x04, 0x01, 0x82, 0x37, 0x02, 0x02, 0x0A };

		public static void Start(int port)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Thread accept = new Thread(() =>
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					new Thread(() => Serve(client)) { IsBackground = true }.Start();
				}
			});
			accept.IsBackground = true;
			accept.Start();
		}

		static void Serve(TcpClient client)
		{
			using (client)
			using (NetworkStream stream = client.GetStream())
			{
				try
				{
					byte type;
					byte[] message;
					while ((message = ReadMessage(stream, out type)) != null)
					{
						switch (type)
						{
							case PreLogin: Send(stream, PreLoginReply()); break;
							case Login7: Send(stream, Token(0xED, Challenge(message))); break;
							case Sspi: Send(stream, LoginAck()); break;
							case SqlBatch: Send(stream, Batch(message)); break;
							case Rpc: Send(stream, RpcCall(message)); break;
							default: Send(stream, Done(0xFD, 0, 0)); break;
						}
					}
				}
				catch (IOException) { }
			}
		}

		static byte[] ReadMessage(Stream stream, out byte type)
		{
			MemoryStream message = new MemoryStream();
			type = 0;
			while (true)
			{
				byte[] header = ReadExactly(stream, 8);
				if (header == null)
					return null;
				type = header[0];
				int length = (header[2] << 8) | header[3];
				message.Write(ReadExactly(stream, length - 8), 0, length - 8);
				if ((header[1] & 0x01) != 0)
					return message.ToArray();
			}
		}

		static byte[] ReadExactly(Stream stream, int count)
		{
			byte[] data = new byte[count];
			for (int read = 0; read < count; )
			{
				int n = stream.Read(data, read, count - read);
				if (n <= 0)
					return null;
				read += n;
			}
			return data;
		}

		static void Send(Stream stream, byte[] data)
		{
			const int size = 4096 - 8;
			for (int offset = 0, id = 1; offset < data.Length || offset == 0; offset += size, id++)
			{
				int n = Math.Min(size, data.Length - offset);
				bool last = offset + n >= data.Length;
				byte[] header = { Reply, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id, 0 };
				stream.Write(header, 0, 8);
				stream.Write(data, offset, n);
				if (last)
					break;
			}
			stream.Flush();
		}

		static byte[] PreLoginReply()
		{
			// VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS, terminator.
			return new byte[] {
				0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
				12, 0, 0x07, 0xD0, 0, 0, 0x02, 0, 0 };
		}

		/// <summary>An SPNEGO NegTokenResp (accept-incomplete, NTLMSSP) around an NTLM CHALLENGE.</summary>
		static byte[] Challenge(byte[] login)
		{
			int ibSspi = BitConverter.ToUInt16(login, 78), cbSspi = BitConverter.ToUInt16(login, 80);
			byte[] token = new byte[cbSspi];
			Array.Copy(login, ibSspi, token, 0, cbSspi);
			int ntlm = IndexOf(token, Encoding.ASCII.GetBytes("NTLMSSP\0"));
			uint flags = ntlm >= 0 ? BitConverter.ToUInt32(token, ntlm + 12) : 0xE2088297;
			flags = (flags & ~0x2u) | 0x1u | 0x00810000u;

			byte[] target = Encoding.Unicode.GetBytes("WORKGROUP");
			MemoryStream info = new MemoryStream();
			AvPair(info, 2, target);
			AvPair(info, 1, Encoding.Unicode.GetBytes("SQLSERVER"));
			AvPair(info, 4, Encoding.Unicode.GetBytes("localdomain"));
			AvPair(info, 3, Encoding.Unicode.GetBytes("localhost"));
			AvPair(info, 7, BitConverter.GetBytes(DateTime.UtcNow.ToFileTimeUtc()));
			AvPair(info, 0, new byte[0]);
			byte[] targetInfo = info.ToArray();

			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			w.Write(Encoding.ASCII.GetBytes("NTLMSSP\0"));
			w.Write(2);
			w.Write((ushort)target.Length); w.Write((ushort)target.Length); w.Write(56);
			w.Write(flags);
			byte[] challenge = new byte[8];
			new Random().NextBytes(challenge);
			w.Write(challenge);
			w.Write(0L);
			w.Write((ushort)targetInfo.Length); w.Write((ushort)targetInfo.Length); w.Write(56 + target.Length);
			w.Write(new byte[] { 6, 1, 0xB1, 0x1D, 0, 0, 0, 0x0F });
			w.Write(target);
			w.Write(targetInfo);
			w.Flush();

			byte[] negState = { 0xA0, 0x03, 0x0A, 0x01, 0x01 };
			byte[] mech = Der(0xA1, NtlmOid);
			byte[] response = Der(0xA2, Der(0x04, m.ToArray()));
			return Der(0xA1, Der(0x30, Concat(negState, mech, response)));
		}

		static void AvPair(Stream s, ushort id, byte[] value)
		{
			s.Write(BitConverter.GetBytes(id), 0, 2);
			s.Write(BitConverter.GetBytes((ushort)value.Length), 0, 2);
			s.Write(value, 0, value.Length);
		}

		static byte[] Der(byte tag, byte[] content)
		{
			byte[] length = content.Length < 0x80 ? new[] { (byte)content.Length }
				: content.Length < 0x100 ? new byte[] { 0x81, (byte)content.Length }
				: new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length };
			return Concat(new[] { tag }, length, content);
		}

		static byte[] Concat(params byte[][] parts)
		{
			MemoryStream m = new MemoryStream();
			foreach (byte[] p in parts)
				m.Write(p, 0, p.Length);
			return m.ToArray();
		}

		static int IndexOf(byte[] data, byte[] pattern)
		{
			for (int i = 0; i + pattern.Length <= data.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j]) j++;
				if (j == pattern.Length)
					return i;
			}
			return -1;
		}

		static byte[] Token(byte type, byte[] data)
		{
			return Concat(new[] { type }, BitConverter.GetBytes((ushort)data.Length), data);
		}

		static byte[] BVarChar(string s)
		{
			return Concat(new[] { (byte)s.Length }, Encoding.Unicode.GetBytes(s));
		}

		static byte[] EnvChange(byte type, string value, string old)
		{
			return Token(0xE3, Concat(new[] { type }, BVarChar(value), BVarChar(old)));
		}

		static byte[] LoginAck()
		{
			byte[] ack = Token(0xAD, Concat(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 }, BVarChar("Microsoft SQL Server"), new byte[] { 12, 0, 0x07, 0xD0 }));
			byte[] collation = Token(0xE3, Concat(new byte[] { 7, 5 }, Collation, new byte[] { 0 }));
			// The session always reports the database as ProjectServer and a packet size of 4096,
			// whatever the login asked for. SQL Server switches to the requested database and
			// agrees a packet size.
			return Concat(EnvChange(1, "ProjectServer", "master"), collation, ack, EnvChange(4, "4096", "4096"), Done(0xFD, 0, 0));
		}

		static byte[] Done(byte token, ushort status, long count)
		{
			return Concat(new[] { token }, BitConverter.GetBytes(status), new byte[2], BitConverter.GetBytes(count));
		}

		static byte[] Batch(byte[] message)
		{
			int headers = BitConverter.ToInt32(message, 0);
			string sql = Encoding.Unicode.GetString(message, headers, message.Length - headers);
			return Execute(sql, new Dictionary<string, object>(), 0xFD);
		}

		/// <summary>sp_executesql with its statement, its parameter list and the parameters.</summary>
		static byte[] RpcCall(byte[] message)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(message));
			r.ReadBytes(r.ReadInt32() - 4);
			ushort nameLength = r.ReadUInt16();
			if (nameLength == 0xFFFF)
				r.ReadUInt16();
			else
				r.ReadBytes(nameLength * 2);
			r.ReadUInt16();
			List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();
			while (r.BaseStream.Position < r.BaseStream.Length)
			{
				string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
				r.ReadByte();
				values.Add(new KeyValuePair<string, object>(name, ReadValue(r)));
			}
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			for (int i = 2; i < values.Count; i++)
				parameters[values[i].Key] = values[i].Value;
			// Every RPC is run as if it were sp_executesql, whatever procedure it names. The first
			// parameter is taken as the statement, the second (the parameter list) is skipped, and
			// the rest are bound by name. SQL Server instead runs the named procedure.
			byte[] result = Execute((string)values[0].Value, parameters, 0xFF);
			return Concat(result, new byte[] { 0x79, 0, 0, 0, 0 }, Done(0xFE, 0, 0));
		}

		static object ReadValue(BinaryReader r)
		{
			byte type = r.ReadByte();
			switch (type)
			{
				case 0x26: case 0x6D:
					r.ReadByte();
					int n = r.ReadByte();
					if (n == 0) return null;
					byte[] b = r.ReadBytes(n);
					if (type == 0x6D) return n == 4 ? (object)BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
					return n == 1 ? b[0] : n == 2 ? BitConverter.ToInt16(b, 0) : n == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
				case 0xE7: case 0xEF: case 0xA7: case 0xAF:
					ushort max = r.ReadUInt16();
					r.ReadBytes(5);
					Encoding enc = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.Default;
					if (max != 0xFFFF)
					{
						ushort len = r.ReadUInt16();
						return len == 0xFFFF ? null : enc.GetString(r.ReadBytes(len));
					}
					if (r.ReadUInt64() == 0xFFFFFFFFFFFFFFFF) return null;
					MemoryStream plp = new MemoryStream();
					for (int chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32())
						plp.Write(r.ReadBytes(chunk), 0, chunk);
					return enc.GetString(plp.ToArray());
				default:
					// Only the integer, float and character parameter types above are read here;
					// any other type fails the call. SQL Server accepts every TDS type.
					throw new NotSupportedException("TDS type 0x" + type.ToString("X2"));
			}
		}

		static readonly Regex IfElse = new Regex(@"^\s*IF\s*\((?<cond>.*)\)\s*>\s*0\s*BEGIN(?<then>.*)\bEND\s+ELSE(?<else>.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);

		/// <summary>Runs one statement (a T-SQL IF … BEGIN … END ELSE … runs its condition, then one branch).</summary>
		static byte[] Execute(string sql, Dictionary<string, object> parameters, byte doneToken)
		{
			try
			{
				lock (Store.Lock)
				{
					// Statements run in SQLite's dialect, not T-SQL. Only this one IF (…) > 0
					// BEGIN … END ELSE … shape is rewritten; any other T-SQL reaches SQLite
					// unchanged.
					Match m = IfElse.Match(sql);
					if (m.Success)
						sql = Convert.ToInt64(Run("SELECT (" + m.Groups["cond"].Value + ") > 0", parameters).Rows[0][0]) != 0 ? m.Groups["then"].Value : m.Groups["else"].Value;
					if (Regex.IsMatch(sql, @"^\s*SELECT\b", RegexOptions.IgnoreCase))
						return Rows(Run(sql, parameters), doneToken);
					using (SqliteCommand cmd = Store.Command(sql, parameters))
						return Done(doneToken, 0x10, cmd.ExecuteNonQuery());
				}
			}
			catch (Exception e)
			{
				byte[] text = Encoding.Unicode.GetBytes(e.Message);
				// Every failure is reported with the same fixed error number and severity, with
				// SQLite's message as its text. SQL Server gives each error its own number and
				// severity.
				byte[] error = Concat(BitConverter.GetBytes(50000), new byte[] { 1, 16 }, BitConverter.GetBytes((ushort)e.Message.Length), text,
					BVarChar("SQLSERVER"), BVarChar(""), BitConverter.GetBytes(1));
				return Concat(Token(0xAA, error), Done(doneToken, 0x02, 0));
			}
		}

		static DataTable Run(string sql, Dictionary<string, object> parameters)
		{
			using (SqliteCommand cmd = Store.Command(sql, parameters))
			using (IDataReader reader = cmd.ExecuteReader())
			{
				DataTable table = new DataTable();
				table.Load(reader);
				return table;
			}
		}

		/// <summary>COLMETADATA, ROWs and DONE: whole numbers as INTN, reals as FLTN, the rest as NVARCHAR.</summary>
		static byte[] Rows(DataTable table, byte doneToken)
		{
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			w.Write((byte)0x81);
			w.Write((ushort)table.Columns.Count);
			char[] kinds = new char[table.Columns.Count];
			for (int c = 0; c < table.Columns.Count; c++)
			{
				// Column types come from the values actually returned, not from declared types as
				// SQL Server sends them. An empty or all-null column goes out as NVARCHAR. Whole
				// numbers become INT only while every value fits in 32 bits, and BIGINT otherwise.
				kinds[c] = Kind(table, c);
				w.Write(0); w.Write((ushort)0x0001 /* nullable */);
				if (kinds[c] == 'i' || kinds[c] == 'l') { w.Write((byte)0x26); w.Write((byte)(kinds[c] == 'i' ? 4 : 8)); }
				else if (kinds[c] == 'f') { w.Write((byte)0x6D); w.Write((byte)8); }
				else { w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); }
				w.Write(BVarChar(table.Columns[c].ColumnName));
			}
			foreach (DataRow row in table.Rows)
			{
				w.Write((byte)0xD1);
				for (int c = 0; c < table.Columns.Count; c++)
				{
					object v = row[c];
					if (kinds[c] == 'i') { if (v == DBNull.Value) w.Write((byte)0); else { w.Write((byte)4); w.Write(Convert.ToInt32(v)); } }
					else if (kinds[c] == 'l') { if (v == DBNull.Value) w.Write((byte)0); else { w.Write((byte)8); w.Write(Convert.ToInt64(v)); } }
					else if (kinds[c] == 'f') { if (v == DBNull.Value) w.Write((byte)0); else { w.Write((byte)8); w.Write(Convert.ToDouble(v)); } }
					else if (v == DBNull.Value) w.Write((ushort)0xFFFF);
					else { byte[] s = Encoding.Unicode.GetBytes(Convert.ToString(v)); w.Write((ushort)s.Length); w.Write(s); }
				}
			}
			w.Write(Done(doneToken, 0x10, table.Rows.Count));
			w.Flush();
			return m.ToArray();
		}

		static char Kind(DataTable table, int c)
		{
			char kind = 's';
			foreach (DataRow row in table.Rows)
			{
				object v = row[c];
				if (v == DBNull.Value) continue;
				if (v is long || v is int)
				{
					long l = Convert.ToInt64(v);
					if (kind == 's' || kind == 'i') kind = l >= int.MinValue && l <= int.MaxValue ? 'i' : 'l';
				}
				else if (v is double) kind = 'f';
				else return 's';
			}
			return kind;
		}
	}
}
