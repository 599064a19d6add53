using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace ProjectLanteRiaSAP.Tests
{
	/// <summary>
	/// Gives each test run a private Mono registry and event log, and registers a private copy of
	/// the shipped settings file, as the README's registration step does.
	/// </summary>
	public static class TestEnv
	{
		public static readonly string Root = FindRoot();
		public static readonly string Dir = Path.Combine(Path.GetTempPath(), "lanteria-tests-" + Guid.NewGuid().ToString("N"));
		public static readonly string EventLogDir = Path.Combine(Dir, "eventlog");
		public static string SettingsFile { get { return Path.Combine(Dir, "SAPConnector.xml"); } }

		static TestEnv()
		{
			Directory.CreateDirectory(Dir);
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Dir, "registry"));
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogDir);
			Environment.SetEnvironmentVariable("NTLM_USER_FILE", Path.Combine(Root, "stubs/SqlServer/ntlm_user_file"));
			Directory.SetCurrentDirectory(Root);
			ResetSettings();
		}

		/// <summary>Copies the shipped settings over the private copy and registers it.</summary>
		public static void ResetSettings()
		{
			File.Copy(Path.Combine(Root, "ProjectLanteRiaSAP/config/SAPConnector.xml"), SettingsFile, true);
			Register(SettingsFile);
		}

		public static void Register(string path)
		{
			Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Project\\LanteRia\\SAP").SetValue("CONFIGFILEPATH", path);
		}

		public static XmlDocument Load(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc;
		}

		/// <summary>The text of a file in examples/.</summary>
		public static string Example(string name)
		{
			return File.ReadAllText(Path.Combine(Root, "examples", name));
		}

		static string FindRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "Directory.Build.props")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			return dir;
		}
	}
}
