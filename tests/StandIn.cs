using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ProjectServerStandIn;

namespace ProjectLanteRiaSAP.Tests
{
	/// <summary>
	/// Runs the Project Server stand-in inside the test process, on a free port with a database of
	/// its own, and points the registered settings at it.
	/// </summary>
	public static class StandIn
	{
		public static readonly int Port = FreePort();
		public static readonly int SqlPort = FreePort();
		public static readonly string Url = "http://127.0.0.1:" + Port + "/ProjectServer";
		public static readonly string DbFile = Path.Combine(TestEnv.Dir, "projectserver.db");

		static StandIn()
		{
			Thread server = new Thread(() => Program.Serve(Port, DbFile, SqlPort));
			server.IsBackground = true;
			server.Start();
			for (int i = 0; i < 100 && !Answers(); i++)
				Thread.Sleep(100);
		}

		/// <summary>Resets the settings and points ProjectServerAddress at the stand-in.</summary>
		public static void UseSettings()
		{
			TestEnv.ResetSettings();
			Project.LanteRia.SAP.Configuration config = new Project.LanteRia.SAP.Configuration();
			config.SetConfigsYProjectServerAddress(Url + "/");
			config.writeConfigData();
		}

		public static string Send(string xml)
		{
			Project.LanteRia.SAP.CO.PDSService.PDS pds = new Project.LanteRia.SAP.CO.PDSService.PDS();
			pds.Url = Url + "/PDS.wsdl";
			return pds.SoapXMLRequest("TESTCOOKIE01", xml);
		}

		static bool Answers()
		{
			try
			{
				using (WebResponse r = WebRequest.Create(Url + "/LgnIntAu.asp").GetResponse())
					return true;
			}
			catch (WebException)
			{
				return false;
			}
		}

		public static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}
	}
}
