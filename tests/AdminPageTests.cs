/*
 * Starts WebHost.exe under mono to serve the admin page from the SAPConnectorAdmin folder on a
 * free port, then drives that page over HTTP the way a browser would. Each test instance resets
 * the settings file before the host starts and again after it is killed, so every test begins from
 * the same configuration. Get waits until the host answers. Post rebuilds the whole form from the
 * markup it is given, so each post must start from the page returned by the previous request.
 * Alert extracts the message the page shows in its textarea, and the tests compare that text with
 * the expected outcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;
using Xunit;

namespace ProjectLanteRiaSAP.Tests
{
	/// <summary>Serves the admin page with the web host stand-in and uses it through form posts.</summary>
	public class AdminPageTests : IDisposable
	{
		/// <summary>
		/// One host process per test instance; Dispose kills it.
		/// </summary>
		readonly Process host;
		readonly string url;

		public AdminPageTests()
		{
			// The reset must come before the host starts, because the first page load is expected
			// to show the default settings asserted in the first test.
			TestEnv.ResetSettings();
			int port = StandIn.FreePort();
			url = "http://127.0.0.1:" + port + "/Admin_SAP_Connector.aspx";
			// Both paths are quoted, so spaces in the base directory or root still reach
			// WebHost.exe as single arguments. The arguments are, in order, the executable, the
			// site folder and the port.
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebHost.exe") + "\" \"" +
				Path.Combine(TestEnv.Root, "SAPConnectorAdmin") + "\" " + port);
			start.UseShellExecute = false;
			// MONO_IOMAP=all lets mono resolve file paths regardless of case and slash direction.
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			host = Process.Start(start);
		}

		public void Dispose()
		{
			// The host is killed first and the settings are restored after that, so a test that
			// saved changes still leaves the defaults for the next one.
			host.Kill();
			TestEnv.ResetSettings();
		}

		string Get()
		{
			// Retries while the host is not yet listening. Each WebException with i up to 99 waits
			// 200 ms, about 20 seconds in all. At i = 100 the filter is false and the exception
			// propagates, failing the test.
			for (int i = 0; ; i++)
			{
				try
				{
					using (WebClient client = new WebClient())
						return client.DownloadString(url);
				}
				catch (WebException) when (i < 100)
				{
					Thread.Sleep(200);
				}
			}
		}

		/// <summary>Posts the form as a browser does: every field with its current value, the changes, and the button.</summary>
		string Post(string page, Dictionary<string, string> changes)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			// Submit inputs are skipped so that only the button named in changes is posted.
			// Unchecked checkboxes are skipped because a browser leaves them out.
			foreach (Match input in Regex.Matches(page, "<input[^>]*>"))
			{
				string type = Regex.Match(input.Value, "type=\"([^\"]*)\"").Groups[1].Value;
				Match name = Regex.Match(input.Value, "name=\"([^\"]*)\"");
				if (!name.Success || type == "submit" || (type == "checkbox" && !input.Value.Contains("checked")))
					continue;
				Match value = Regex.Match(input.Value, "value=\"([^\"]*)\"");
				// Attribute values are HTML-decoded before posting. A checked checkbox with no
				// value posts "on", and any other input with no value posts an empty string.
				fields[name.Groups[1].Value] = value.Success ? HttpUtility.HtmlDecode(value.Groups[1].Value) : type == "checkbox" ? "on" : "";
			}
			// Singleline lets .*? span the option lines. The posted value is the one right after
			// selected="selected". When no option is selected, Groups[1].Value is empty and the
			// field posts an empty string.
			foreach (Match select in Regex.Matches(page, "<select name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
				fields[select.Groups[1].Value] = Regex.Match(select.Groups[2].Value, "selected=\"selected\" value=\"([^\"]*)\"").Groups[1].Value;
			// A null change drops the field, which is how a checkbox is unchecked. Any other
			// change overwrites the field or adds it, as with the button name.
			foreach (KeyValuePair<string, string> change in changes)
				if (change.Value == null)
					fields.Remove(change.Key);
				else
					fields[change.Key] = change.Value;
			// Keys and values are URL-encoded, so a drop-folder path with slashes or spaces
			// arrives intact.
			string body = string.Join("&", fields.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value)).ToArray());
			using (WebClient client = new WebClient())
			{
				client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
				return client.UploadString(url, body);
			}
		}

		static string Alert(string page)
		{
			// Takes the text of the first textarea up to the next '<', decodes it and trims it. It
			// returns an empty string when the page has no textarea.
			return HttpUtility.HtmlDecode(Regex.Match(page, "<textarea[^>]*>([^<]*)").Groups[1].Value).Trim();
		}

		[Fact]
		public void PageShowsSavesAndExportsTheSettings()
		{
			string page = Get();
			Assert.Contains("value=\"http://127.0.0.1:8080/ProjectServer/\"", page);
			Assert.Contains("selected=\"selected\" value=\"information\"", page);
			Assert.Contains("value=\"2026-12-31\"", page);

			// Leaving CB_ActivateRes out (null) unchecks it, and the saved file then holds 0 for
			// ActivateResources.
			string saved = Post(page, new Dictionary<string, string> {
				{ "T_ProjectServerAdress", "http://127.0.0.1:9999/ProjectServer/" }, { "D_LogLevel", "warning" }, { "TB_StandardRate", "95" },
				{ "CB_ActivateRes", null }, { "D_ResourcenSAPID", "205521546" }, { "B_WriteXML", "Save configuration" } });
			Assert.Equal("Configuration saved successfully. Remember, resource enterprise field values for Finance WBS and HR modules should not differ from each other.", Alert(saved));
			XmlDocument settings = new XmlDocument();
			settings.Load(TestEnv.SettingsFile);
			Assert.Equal("http://127.0.0.1:9999/ProjectServer/", settings.SelectSingleNode("//System/ProjectServerAddress").InnerText);
			Assert.Equal("warning", settings.SelectSingleNode("//System/Logging/Level").InnerText);
			Assert.Equal("95", settings.SelectSingleNode("//HRModul/Defaults/StandardRate").InnerText);
			Assert.Equal("0", settings.SelectSingleNode("//HRModul/Control/ActivateResources").InnerText);
			Assert.Equal("205521546", settings.SelectSingleNode("//FIModul/ResourceSAPIDCustomField").InnerText);
			// This setting is not on the form, yet it is expected to keep its value through the
			// save.
			Assert.Equal(".Published", settings.SelectSingleNode("//COModul/Project/TagConversion/Tag[TagName = 'DESCRIPTION']/Reformat/PostValue").InnerText);

			string drop = Path.Combine(TestEnv.Dir, "drop");
			Directory.CreateDirectory(drop);
			// The post starts from the saved page, so its other fields carry the values just
			// saved. PeriodStart is the entered start date written as yyyyMMddHHmmss. PeriodFinish
			// comes from the end-date field shown on the page, which this post does not change.
			string exported = Post(saved, new Dictionary<string, string> { { "T_DropFolder", drop }, { "T_StartDateExport", "2027-01-01" }, { "D_Unit", "Days" }, { "B_StartExport", "Start export" } });
			Assert.Equal("Export actuals request was sent successfully to the specified drop down folder.", Alert(exported));
			XmlDocument request = new XmlDocument();
			request.Load(Path.Combine(drop, "RequestActuals.xml"));
			Assert.Equal("20270101000000", request.SelectSingleNode("/Request/GetActualsSAP/PeriodStart").InnerText);
			Assert.Equal("20261231000000", request.SelectSingleNode("/Request/GetActualsSAP/PeriodFinish").InnerText);
			Assert.Equal("Days", request.SelectSingleNode("/Request/GetActualsSAP/ActualsUnit").InnerText);
		}

		[Fact]
		public void ExportWithoutDropFolderAsksForTheRequiredFields()
		{
			// With the drop folder blanked, the export is refused with a message instead of
			// writing a request file.
			string page = Post(Get(), new Dictionary<string, string> { { "T_DropFolder", "" }, { "B_StartExport", "Start export" } });
			Assert.Equal("Required fields start/end date and dropdown folder must be specified.", Alert(page));
		}
	}
}
