// A plain stand-in for SQL Server: on 127.0.0.1:1433 it speaks just enough TDS to answer one
// clear-text login a connection for one user, whose password may have expired. No queries.
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
	public class SqlServer
	{
		public string User, Password;
		public bool Expired;

		static void Main(string[] args)
		{
			new SqlServer { User = args[0], Password = args[1], Expired = args.Length > 2 && args[2] == "expired" }.Start();
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start()
		{
			var listener = new TcpListener(IPAddress.Loopback, 1433);
			listener.Start();
			new Thread(() =>
			{
				// Connections are served one at a time, and each is closed after the login reply,
				// unlike SQL Server, which serves clients concurrently and keeps the session open
				// for queries.
				while (true)
					using (var client = listener.AcceptTcpClient())
						try { Answer(client.GetStream()); } catch (IOException) { }
			}) { IsBackground = true }.Start();
		}

		void Answer(Stream s)
		{
			Read(s);
			Write(s, new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
			var login = Read(s);
			string user = Field(login, 40, false), error = "Login failed for user '" + user + "'.", change = Field(login, 86, true);
			int number = 18456;
			if (user == User && Field(login, 44, true) == Password)
			{
				if (change != "") { Password = change; Expired = false; }
				number = Expired ? 18487 : 0;
				error += " Reason: The password of the account has expired.";
			}
			var m = new MemoryStream();
			var w = new BinaryWriter(m);
			if (number == 0)
				w.Write(new byte[] { 0xAD, 10, 0, 1, 0x74, 0, 0, 4, 0, 16, 0, 0, 0 });
			else
			{
				w.Write((byte)0xAA);
				w.Write((short)(14 + error.Length * 2));
				w.Write(number);
				w.Write((short)(14 << 8 | 1));
				w.Write((short)error.Length);
				w.Write(Encoding.Unicode.GetBytes(error));
				w.Write(0);
				w.Write((short)0);
			}
			w.Write((byte)0xFD);
			w.Write((short)(number == 0 ? 0 : 2));
			w.Write((short)0);
			w.Write(0L);
			Write(s, m.ToArray());
		}

		static byte[] Read(Stream s)
		{
			var header = new byte[8];
			s.ReadExactly(header);
			var body = new byte[(header[2] << 8 | header[3]) - 8];
			s.ReadExactly(body);
			return body;
		}

		static void Write(Stream s, byte[] body)
		{
			s.Write(new byte[] { 4, 1, (byte)((body.Length + 8) >> 8), (byte)(body.Length + 8), 0, 0, 0, 0 });
			s.Write(body);
		}

		static string Field(byte[] login, int at, bool obscured)
		{
			int start = login[at] | login[at + 1] << 8, end = start + (login[at + 2] | login[at + 3] << 8) * 2;
			for (int i = start; obscured && i < end; i++)
				login[i] = (byte)((login[i] ^ 0xA5) >> 4 | (login[i] ^ 0xA5) << 4);
			return Encoding.Unicode.GetString(login, start, end - start);
		}
	}
}
