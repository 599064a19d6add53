/*
 * Uses the PDSSample control as a form would: it logs on, creates projects, adds tasks, resources
 * and outline codes, then reads the lists back and checks the database directly. Each call returns
 * a status string, with 0 for success and other codes for failures. Names carry the Run suffix, so
 * repeated runs against the same store do not collide.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using InfoPath.Samples;
using Xunit;

namespace ProjectLanteRiaSAP.Tests
{
	public class InfoPathControlTests
	{
		/// <summary>
		/// Holds the first eight hex characters of a new GUID, fixed for the test run and appended
		/// to every name created here.
		/// </summary>
		static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 8);

		static PDSSample LoggedOn()
		{
			StandIn.UseSettings();
			PDSSample control = new PDSSample();
			Assert.Equal("0", control.PDSLogin(StandIn.Url));
			return control;
		}

		[Fact]
		public void FormCreatesAProjectWithTasksAndResourcesThatTheListsShow()
		{
			XmlDocument added = new XmlDocument();
			// The resource is added through the server rather than the control, and its UID is
			// taken from the reply, so AddResources can refer to an existing resource.
			added.LoadXml(StandIn.Send("<Request><ResourcesAdd><Resources><Resource><Name>IP " + Run + "</Name></Resource></Resources></ResourcesAdd></Request>"));
			string resource = added.SelectSingleNode("//ResourceUID").InnerText;
			PDSSample control = LoggedOn();
			// ProjectType 1 makes a template, which the template list shows below. The name's
			// escaped ampersand must reach that list.
			Assert.Equal("0", control.CreateProj("<Project><ProjectName>IP R&amp;D template " + Run + "</ProjectName><ProjectType>1</ProjectType></Project>"));
			// A bare ProjectName is also accepted, and this project is the one the following
			// AddTasks and AddResources calls fill.
			Assert.Equal("0", control.CreateProj("<ProjectName>IP project " + Run + "</ProjectName>"));
			Assert.Equal("0", control.AddTasks("<Task><Name>Plan</Name><Duration>30d</Duration></Task><Task><Name>Build</Name></Task>"));
			Assert.Equal("0", control.AddResources("<Resource><ResourceUID>" + resource + "</ResourceUID><ResourceName>IP " + Run + "</ResourceName></Resource>"));

			Assert.Contains("<Name>IP R&amp;D template " + Run + "</Name>", control.GetTemplateNames());
			Assert.DoesNotContain("IP project " + Run, control.GetTemplateNames());
			// Each resource entry ends with an empty element whose name is K followed by the UID.
			Assert.Contains("<UID>" + resource + "</UID><Name>IP " + Run + "</Name><K" + resource + "/>", control.GetResources());
			object projID = ProjectServerStandIn.Store.Scalar("SELECT PROJ_ID FROM MSP_PROJECTS WHERE PROJ_NAME = @p0", "IP project " + Run);
			// Rows with TASK_ID 0 are left out, so the count matches exactly the two added tasks.
			Assert.Equal(2L, ProjectServerStandIn.Store.Scalar("SELECT COUNT(*) FROM MSP_TASKS WHERE PROJ_ID = @p0 AND TASK_ID > 0", projID));
			// The project must be checked in again once the tasks and resources are saved.
			Assert.Equal(0L, ProjectServerStandIn.Store.Scalar("SELECT PROJ_CHECKEDOUT FROM MSP_PROJECTS WHERE PROJ_ID = @p0", projID));
			Assert.Equal("abc -> Is what you typed!", control.GetText("abc"));
			control.SetSite(null);
		}

		[Fact]
		public void OutlineValueNamesAreBuiltWithEachLevelsMask()
		{
			string code = "IP" + Run;
			// Defines a three-level outline code directly on the server, with a different
			// separator in each level's mask.
			StandIn.Send("<Request><EnterpriseOutlineCodeUpdate><OutlineCode><UID>" + code + "</UID><Nodes>" +
				"<Node><Description>a</Description><Value>A</Value><Nodes><Node><Value>B</Value><Nodes><Node><Value>C</Value></Node></Nodes></Node></Nodes></Node>" +
				"<Node><Value>D</Value></Node></Nodes><Masks><Mask><Level>1</Level><Type>3</Type><Separator>.</Separator></Mask>" +
				"<Mask><Level>2</Level><Type>3</Type><Separator>-</Separator></Mask><Mask><Level>3</Level><Type>3</Type><Separator>/</Separator></Mask></Masks>" +
				"</OutlineCode></EnterpriseOutlineCodeUpdate></Request>");
			PDSSample control = LoggedOn();
			Assert.Contains("<UID>" + code + "</UID><Name>Outline Code " + code + "</Name>", control.GetOutlineCodeNames());
			XmlDocument values = new XmlDocument();
			values.LoadXml(control.GetOutlineCodeValues(code));
			string names = "";
			foreach (XmlNode name in values.SelectNodes("//Name"))
				names += name.InnerText + " ";
			// Each name joins the values from the top level down, putting a level's separator
			// before that level's value. B at level 2 gets '-', C at level 3 gets '/', and the
			// top-level values A and D stand alone.
			Assert.Equal("A A-B A-B/C D", names.Trim());

			Assert.Equal("0", control.CreateProj("<ProjectName>IP codes " + Run + "</ProjectName>"));
			string valueUID = values.SelectSingleNode("//OutlineCodeValue[Name = 'A-B']/UID").InnerText;
			// A value UID taken from the list is accepted with 0, and an unknown UID gives 1.
			Assert.Equal("0", control.SetOutlineCodes("<OutlineCode><GUID value=\"" + code + "\"/><Value value=\"" + valueUID + "\"/></OutlineCode>"));
			Assert.Equal("1", control.SetOutlineCodes("<OutlineCode><GUID value=\"" + code + "\"/><Value value=\"999999\"/></OutlineCode>"));
		}

		[Fact]
		public void LogonAndCheckoutFailuresHaveTheirCodes()
		{
			// A refused connection makes PDSLogin return -2.
			Assert.Equal("-2", new PDSSample().PDSLogin("http://127.0.0.1:9/ProjectServer"));

			HttpListener shortCookie = new HttpListener();
			int port = StandIn.FreePort();
			shortCookie.Prefixes.Add("http://127.0.0.1:" + port + "/");
			shortCookie.Start();
			// The thread serves one request with a cookie of "short" and then closes the response.
			// PDSLogin reports that reply as -1.
			new Thread(() =>
			{
				HttpListenerContext c = shortCookie.GetContext();
				byte[] body = Encoding.UTF8.GetBytes("<Reply><Cookie>short</Cookie></Reply>");
				c.Response.OutputStream.Write(body, 0, body.Length);
				c.Response.Close();
			}).Start();
			Assert.Equal("-1", new PDSSample().PDSLogin("http://127.0.0.1:" + port + "/ProjectServer"));
			shortCookie.Stop();

			// After a fresh logon no project exists yet, so AddTasks fails with -6.
			Assert.Equal("-6", LoggedOn().AddTasks("<Task><Name>No project</Name></Task>"));
		}

	}
}
