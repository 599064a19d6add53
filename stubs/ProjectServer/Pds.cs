// Stand-in for Project Server's PDS: answers the PDS methods that the project's code sends, storing
// what it is given in the Store, and hands every other command to the extenders, as the real host does.
using System;
using System.Collections.Generic;
using System.Data;
using System.Security;
using System.Xml;
using Project.LanteRia.SAP.CO;
using Project.LanteRia.SAP.HR;

namespace ProjectServerStandIn
{
	public delegate string XmlRequestEx(string sXML, string sPDSInfoEx, ref short nHandled);

	public static partial class Pds
	{
		/// <summary>The SQL Server stand-in's address, handed to the extenders in PDSConnect.</summary>
		public static string SqlDataSource = "127.0.0.1";

		/// <summary>The extenders registered with the host; each request gets fresh instances.</summary>
		static IEnumerable<XmlRequestEx> Extenders()
		{
			yield return new Project.LanteRia.SAP.CO.SAPCOPDSExtender().XMLRequestEx;
			yield return new EnterpriseCustomFieldPDSExtender().XMLRequestEx;
			yield return new SAP_HR_PDSExtension().XMLRequestEx;
			yield return new Project.LanteRia.SAP.FI.SAPFIPDSExtender().XMLRequestEx;
		}

		/// <summary>
		/// In this stub the cookie is never checked and only reaches the extenders. The real PDS
		/// refuses a request whose cookie does not come from a valid logon.
		/// </summary>
		public static string Request(string cookie, string xml)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement command;
			try
			{
				doc.LoadXml(xml);
				command = doc.DocumentElement.Name == "Request" ? doc.DocumentElement.FirstChild as XmlElement : null;
			}
			catch (XmlException e)
			{
				return Fail(1, "Invalid request: " + e.Message);
			}
			if (command == null)
				return Fail(1, "Request not specified");
			try
			{
				lock (Store.Lock)
				{
					switch (command.Name)
					{
						case "ProjectCreate": return ProjectCreate(command);
						case "ProjectsCheckout": return ProjectsCheck(command, 1);
						case "ProjectsCheckin": return ProjectsCheck(command, 0);
						// Replies with a fixed version text, not a server's real version.
						case "PDSInfo": return Ok("<PDSInfo><Version>stand-in</Version><Database>" + E(Store.File) + "</Database></PDSInfo>");
						case "ProjectTasksCreate": return ProjectPartsCreate(command, "Task", AddTasks);
						case "ProjectResourcesCreate": return ProjectPartsCreate(command, "Resource", AddResources);
						case "ProjectCodeValuesUpdate": return ProjectCodeValuesUpdate(command);
						case "EnterpriseOutlineCodesHierarchical": return EnterpriseOutlineCodesHierarchical();
						case "ProjectsStatus": return ProjectsStatus(command);
						case "ProjectData": return ProjectData(command);
						case "ResourcesStatus": return ResourcesStatus();
						case "ResourcesAdd": return ResourcesAdd(command);
						case "ResourcesUpdate": return ResourcesUpdate(command);
						case "ResourceActivate": return ResourceSet(command, "RES_IS_ACTIVE", 1);
						case "ResourceDeactivate": return ResourceSet(command, "RES_IS_ACTIVE", 0);
						case "ResourcesCheckout": return ResourceSet(command, "RES_CHECKEDOUT", 1);
						case "ResourcesCheckin": return ResourceSet(command, "RES_CHECKEDOUT", 0);
						case "ResourcesDelete": return ResourcesDelete(command);
						case "ResourceCodeValues": return ResourceCodeValues(command);
						case "ResourceCodeValuesUpdate": return ResourceCodeValuesUpdate(command);
						case "EnterpriseOutlineCodes": return EnterpriseOutlineCodes(command);
						case "EnterpriseOutlineCodeUpdate": return EnterpriseOutlineCodeUpdate(command);
					}
				}
			}
			catch (Exception e)
			{
				return Fail(1, e.Message);
			}
			return CallExtenders(cookie, xml);
		}

		static string CallExtenders(string cookie, string xml)
		{
			// The user fields are fixed to Administrator with ID 1 whatever the cookie. The real
			// host passes the details of the user who sent the request.
			string info = "<PDSInfoEx><UserName>Administrator</UserName><UserID>1</UserID><UserGUID>{00000000-0000-0000-0000-000000000001}</UserGUID>" +
				"<PDSConnect>" + SecurityElement.Escape("Provider=SQLOLEDB;Data Source=" + SqlDataSource + ";Initial Catalog=ProjectServer;User ID=MSProjectServerUser") + "</PDSConnect>" +
				"<BasePath>" + SecurityElement.Escape(AppDomain.CurrentDomain.BaseDirectory) + "</BasePath><DBType>1</DBType>" +
				"<SOAPRequestCookie>" + SecurityElement.Escape(cookie) + "</SOAPRequestCookie></PDSInfoEx>";
			string error = "No extender handles this request";
			foreach (XmlRequestEx extender in Extenders())
			{
				try
				{
					short handled = 0;
					string reply = extender(xml, info, ref handled);
					if (handled == 1)
						return reply;
				}
				catch (Exception e)
				{
					error = e.Message;
				}
			}
			return Fail(10001, error);
		}

		public static string Ok(string body)
		{
			return "<Reply><HRESULT>0</HRESULT><STATUS>0</STATUS>" + body + "</Reply>";
		}

		public static string Fail(int status, string message)
		{
			return "<Reply><HRESULT>0</HRESULT><STATUS>" + status + "</STATUS><Error>" + SecurityElement.Escape(message) + "</Error></Reply>";
		}

		internal static string Text(XmlNode node, string path)
		{
			XmlNode n = node.SelectSingleNode(path);
			return n == null ? null : n.InnerText;
		}

		internal static string E(object value)
		{
			return SecurityElement.Escape(Convert.ToString(value));
		}

		/// <summary>Stores the project, a summary task (ID and UID 0) and its tasks.</summary>
		static string ProjectCreate(XmlElement command)
		{
			// The project's fields stand in a Project element or, as PDSAccess.CreateProject may send them, right in the command.
			XmlNode project = command.SelectSingleNode("Project") ?? command;
			string name = Text(project, "ProjectName") ?? Text(project, "Name");
			if (string.IsNullOrEmpty(name))
				return Fail(1, "ProjectName missing");
			long projID = Store.NextID("MSP_PROJECTS", "PROJ_ID", "");
			Store.Execute("INSERT INTO MSP_PROJECTS (PROJ_ID, PROJ_NAME, PROJ_TYPE, PROJ_START_DATE) VALUES (@p0, @p1, @p2, @p3)",
				projID, name, Convert.ToInt32(Text(project, "ProjectType") ?? "0"), Text(project, "StartDate"));
			Store.Execute("INSERT INTO MSP_TASKS (PROJ_ID, TASK_ID, TASK_UID, TASK_NAME, TASK_OUTLINE_NUM, TASK_OUTLINE_LEVEL) VALUES (@p0, 0, 0, @p1, '0', 0)", projID, name);
			AddTasks(projID, project.SelectNodes("Tasks/Task | Task"));
			AddResources(projID, project.SelectNodes("Resources/Resource | Resource"));
			AddAssignments(projID, project.SelectNodes("Assignments/Assignment"));
			return Ok("<Project><ProjectID>" + projID + "</ProjectID></Project>");
		}

		/// <summary>A task keeps its given ID (else the next one); its UID is its UID element, else its ID.</summary>
		static void AddTasks(long projID, XmlNodeList tasks)
		{
			foreach (XmlNode task in tasks)
			{
				long id = Text(task, "ID") != null ? Convert.ToInt64(Text(task, "ID")) : Store.NextID("MSP_TASKS", "TASK_ID", "WHERE PROJ_ID = @p0", projID);
				long uid = Text(task, "UID") != null ? Convert.ToInt64(Text(task, "UID")) : id;
				string outline = Text(task, "WBS") ?? Text(task, "OutlineNumber") ?? Convert.ToString(id);
				string level = Text(task, "OutlineLevel") ?? Convert.ToString(outline.Split('.').Length);
				Store.Execute("INSERT INTO MSP_TASKS (PROJ_ID, TASK_ID, TASK_UID, TASK_NAME, TASK_OUTLINE_NUM, TASK_OUTLINE_LEVEL) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
					projID, id, uid, Text(task, "Name"), outline, Convert.ToInt32(level));
			}
		}

		/// <summary>Checks projects out (1) or in (0), by ProjectID or, for the globals, by ProjectType.</summary>
		static string ProjectsCheck(XmlElement command, int state)
		{
			foreach (XmlNode project in command.SelectNodes("Project"))
			{
				int changed = Text(project, "ProjectID") != null
					? Store.Execute("UPDATE MSP_PROJECTS SET PROJ_CHECKEDOUT = @p0 WHERE PROJ_ID = @p1", state, Text(project, "ProjectID"))
					: Store.Execute("UPDATE MSP_PROJECTS SET PROJ_CHECKEDOUT = @p0 WHERE PROJ_TYPE = @p1", state, Text(project, "ProjectType"));
				if (changed == 0)
					return Fail(1, "Project not found: " + project.InnerXml);
			}
			return Ok("");
		}
	}
}
