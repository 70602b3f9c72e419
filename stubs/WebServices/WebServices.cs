// Stands in for two web services that the code calls and that can't be had here:
// - the server directory ("svnetwork", RegistrationConstants.ApiHost) that ServerCore.RegistrationQueue registers
//   virtual servers with: GET /register/<url-encoded query> and GET /unregister/<url-encoded query> answer "ok"
//   (a request without port, or a register without name, answers "invalid request"); GET /list gives the
//   registered servers, one query a line. The server's config element <svnetworkhost> points at it.
// - the EVE Online character-sheet web API that the AuthEve plugin posts userid, apiKey and characterID to (its
//   "url" setting): a POST answers the sheet of the matching character in characters.xml, else an <error>.
// Start: mono out/stubs/WebServices.exe [port, default 8081] [characters file, default characters.xml beside it]
// It listens on 127.0.0.1 and keeps the list in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

namespace Quaravel.Stubs
{
	public sealed class WebServices : IDisposable
	{
		readonly TcpListener listener;
		readonly string charactersFile;
		// "ip:port" -> the query the server registered with
		readonly Dictionary<string, string> servers = new Dictionary<string, string>();

		public static void Main(string[] args)
		{
			new WebServices(args.Length > 0 ? int.Parse(args[0]) : 8081, args.Length > 1 ? args[1] : null);
			Thread.Sleep(Timeout.Infinite);
		}

		public WebServices(int port, string characters = null)
		{
			charactersFile = characters ?? Path.Combine(Path.GetDirectoryName(typeof(WebServices).Assembly.Location), "characters.xml");
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(Run) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			listener.Stop();
		}

		void Run()
		{
			while (true)
			{
				TcpClient client;
				try { client = listener.AcceptTcpClient(); }
				catch (Exception) { return; }
				try { Handle(client); }
				catch (Exception e) { Console.Error.WriteLine(e.Message); }
				finally { client.Close(); }
			}
		}

		void Handle(TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			stream.ReadTimeout = 10000;
			StringBuilder head = new StringBuilder();
			while (!head.ToString().EndsWith("\r\n\r\n"))
			{
				int b = stream.ReadByte();
				if (b < 0) return;
				head.Append((char)b);
			}
			string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None);
			string[] request = lines[0].Split(' ');
			int length = 0;
			foreach (string line in lines)
			{
				if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15).Trim());
				if (line.StartsWith("Expect:", StringComparison.OrdinalIgnoreCase)) Send(stream, "HTTP/1.1 100 Continue\r\n\r\n");
			}
			byte[] body = new byte[length];
			for (int read = 0; read < length; )
			{
				int n = stream.Read(body, read, length - read);
				if (n <= 0) return;
				read += n;
			}
			string status = "200 OK";
			string answer = Answer(request[0], request[1], Encoding.UTF8.GetString(body), ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString(), ref status);
			// one write: the directory's caller reads the answer with a single Read
			Send(stream, "HTTP/1.1 " + status + "\r\nContent-Type: text/" + (answer.StartsWith("<") ? "xml" : "plain") + "; charset=utf-8\r\nContent-Length: "
				+ Encoding.UTF8.GetByteCount(answer) + "\r\nConnection: close\r\n\r\n" + answer);
		}

		static void Send(NetworkStream stream, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}

		string Answer(string method, string target, string form, string remote, ref string status)
		{
			bool register = target.StartsWith("/register/");
			if (register || target.StartsWith("/unregister/"))
			{
				// the caller url-encodes its whole query once more
				string query = HttpUtility.UrlDecode(target.Substring(target.IndexOf('/', 1) + 1));
				var values = HttpUtility.ParseQueryString(query);
				if (values["port"] == null || (register && values["name"] == null))
				{
					status = "400 Bad Request";
					return "invalid request";
				}
				string key = (values["ip"] ?? remote) + ":" + values["port"];
				lock (servers)
				{
					if (register) servers[key] = query;
					else servers.Remove(key);
				}
				return "ok";
			}
			if (method == "GET" && target == "/list")
				lock (servers) return servers.Count == 0 ? "" : string.Join("\n", servers.Values) + "\n";
			if (method == "POST")
				return CharacterSheet(HttpUtility.ParseQueryString(form));
			status = "404 Not Found";
			return "not found";
		}

		string CharacterSheet(System.Collections.Specialized.NameValueCollection form)
		{
			string sheet = "<?xml version='1.0' encoding='UTF-8'?>\n<eveapi version=\"2\">\n  <currentTime>" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + "</currentTime>\n";
			XmlDocument doc = new XmlDocument();
			doc.Load(charactersFile);
			foreach (XmlElement c in doc.SelectNodes("/characters/character"))
			{
				if (c.GetAttribute("userID") != form["userid"] || c.GetAttribute("apiKey") != form["apiKey"] || c.GetAttribute("characterID") != form["characterID"])
					continue;
				sheet += "  <result>\n";
				foreach (XmlAttribute a in c.Attributes)
					if (a.Name != "userID" && a.Name != "apiKey")
						sheet += "    <" + a.Name + ">" + SecurityElement.Escape(a.Value) + "</" + a.Name + ">\n";
				return sheet + "  </result>\n</eveapi>\n";
			}
			return sheet + "  <error code=\"203\">Authentication failure.</error>\n</eveapi>\n";
		}
	}
}
