// Stand-in for Project Server: serves the PDS SOAP method and the logon page on 127.0.0.1, and is
// also the small client (stand-in for SAP) that sends a request file to it.
//   ProjectServer.exe PORT DBFILE [SQLPORT]   serve
//   ProjectServer.exe send URL FILE           send FILE's request through the PDS proxy, print the reply
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace ProjectServerStandIn
{
	public static class Program
	{
		const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
		const string MessageNs = "http://tempuri.org/message/";

		public static int Main(string[] args)
		{
			if (args.Length == 3 && args[0] == "send")
			{
				Project.LanteRia.SAP.CO.PDSService.PDS pds = new Project.LanteRia.SAP.CO.PDSService.PDS();
				pds.Url = args[1].TrimEnd('/') + "/PDS.wsdl";
				pds.Timeout = 600000;
				Console.WriteLine(pds.SoapXMLRequest("SAPSENDER0001", File.ReadAllText(args[2])));
				return 0;
			}
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: ProjectServer.exe PORT DBFILE [SQLPORT] | send URL FILE");
				return 2;
			}
			Serve(int.Parse(args[0]), args[1], args.Length > 2 ? int.Parse(args[2]) : int.Parse(args[0]) + 1);
			return 0;
		}

		public static void Serve(int port, string dbFile, int sqlPort)
		{
			Store.Open(dbFile);
			Pds.SqlDataSource = "127.0.0.1," + sqlPort;
			TdsServer.Start(sqlPort);
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Project Server stand-in on http://127.0.0.1:" + port + "/ProjectServer/ with " + dbFile + ", SQL Server stand-in on 127.0.0.1," + sqlPort);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				ThreadPool.QueueUserWorkItem(delegate { Handle(context); });
			}
		}

		static void Handle(HttpListenerContext context)
		{
			try
			{
				string path = context.Request.Url.AbsolutePath.ToLowerInvariant();
				// Any request to the logon page gets a fresh random cookie without any check of
				// who is calling, unlike Project Server's logon, which authenticates the user
				// first. The path is matched only by its ending, so any prefix before
				// /projectserver/ is served too.
				if (path.EndsWith("/projectserver/lgnintau.asp"))
					Answer(context, 200, "text/xml", "<Reply><Cookie>" + Guid.NewGuid().ToString("N") + "</Cookie></Reply>");
				else if (path.EndsWith("/projectserver/pds.wsdl") && context.Request.HttpMethod == "POST")
					Answer(context, 200, "text/xml; charset=utf-8", Soap(context.Request));
				else
					Answer(context, 404, "text/plain", "not found");
			}
			catch (Exception e)
			{
				try { Answer(context, 500, "text/plain", e.ToString()); } catch (Exception) { }
			}
		}

		/// <summary>Reads the RPC call SoapXMLRequest(sCookie, sXML) and answers with its Result.</summary>
		static string Soap(HttpListenerRequest request)
		{
			XmlDocument envelope = new XmlDocument();
			envelope.XmlResolver = null;
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
				envelope.LoadXml(reader.ReadToEnd());
			XmlNamespaceManager ns = new XmlNamespaceManager(envelope.NameTable);
			ns.AddNamespace("soap", SoapNs);
			XmlNode call = envelope.SelectSingleNode("/soap:Envelope/soap:Body/*", ns);
			string cookie = call.SelectSingleNode("*[local-name() = 'sCookie']").InnerText;
			string xml = call.SelectSingleNode("*[local-name() = 'sXML']").InnerText;
			string result = Pds.Request(cookie, xml);
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
				"<soap:Envelope xmlns:soap=\"" + SoapNs + "\" xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
				"<soap:Body soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" +
				"<m:SoapXMLRequestResponse xmlns:m=\"" + MessageNs + "\"><Result xsi:type=\"xsd:string\">" + System.Security.SecurityElement.Escape(result) +
				"</Result></m:SoapXMLRequestResponse></soap:Body></soap:Envelope>";
		}

		static void Answer(HttpListenerContext context, int status, string type, string body)
		{
			byte[] data = Encoding.UTF8.GetBytes(body);
			context.Response.StatusCode = status;
			context.Response.ContentType = type;
			context.Response.ContentLength64 = data.Length;
			context.Response.OutputStream.Write(data, 0, data.Length);
			context.Response.Close();
		}
	}
}
