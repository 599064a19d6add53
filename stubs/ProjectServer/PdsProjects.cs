// Stand-in for Project Server's PDS: project lists and project data (tasks, resources, assignments
// with their timephased data, in the element names of Project's XML format).
using System;
using System.Data;
using System.Text;
using System.Xml;

namespace ProjectServerStandIn
{
	public static partial class Pds
	{
		/// <summary>A project resource that names an enterprise resource keeps its EnterpriseUniqueID.</summary>
		static void AddResources(long projID, XmlNodeList resources)
		{
			foreach (XmlNode res in resources)
			{
				string euid = Text(res, "EnterpriseUniqueID") ?? Text(res, "ResourceUID");
				string name = Text(res, "Name") ?? Text(res, "ResourceName") ?? (euid == null ? null : (string)Store.Scalar("SELECT RES_NAME FROM MSP_RESOURCES WHERE RES_EUID = @p0", euid));
				long uid = Text(res, "UID") != null ? Convert.ToInt64(Text(res, "UID")) : Store.NextID("MSP_PROJECT_RESOURCES", "RES_UID", "WHERE PROJ_ID = @p0", projID);
				Store.Execute("INSERT INTO MSP_PROJECT_RESOURCES (PROJ_ID, RES_UID, RES_NAME, RES_EUID) VALUES (@p0, @p1, @p2, @p3)", projID, uid, name, euid);
			}
		}

		static void AddAssignments(long projID, XmlNodeList assignments)
		{
			foreach (XmlNode assn in assignments)
			{
				long uid = Text(assn, "UID") != null ? Convert.ToInt64(Text(assn, "UID")) : Store.NextID("MSP_ASSIGNMENTS", "ASSN_UID", "WHERE PROJ_ID = @p0", projID);
				Store.Execute("INSERT INTO MSP_ASSIGNMENTS (PROJ_ID, ASSN_UID, TASK_UID, RES_UID) VALUES (@p0, @p1, @p2, @p3)", projID, uid, Text(assn, "TaskUID"), Text(assn, "ResourceUID"));
				foreach (XmlNode td in assn.SelectNodes("TimephasedData"))
					Store.Execute("INSERT INTO MSP_TIMEPHASED_DATA (PROJ_ID, ASSN_UID, TD_TYPE, TD_START, TD_FINISH, TD_UNIT, TD_VALUE) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
						projID, uid, Text(td, "Type"), Text(td, "Start"), Text(td, "Finish"), Text(td, "Unit"), Text(td, "Value"));
			}
		}

		/// <summary>Adds tasks or resources (given directly or in their list element) to an existing project.</summary>
		static string ProjectPartsCreate(XmlElement command, string part, Action<long, XmlNodeList> add)
		{
			string projID = Text(command, "ProjectID");
			if (Store.Scalar("SELECT PROJ_ID FROM MSP_PROJECTS WHERE PROJ_ID = @p0", projID) == null)
				return Fail(1, "Project not found: " + projID);
			add(Convert.ToInt64(projID), command.SelectNodes(part + "s/" + part + " | " + part));
			return Ok("");
		}

		/// <summary>Sets outline code values of a project: OutlineCode elements with GUID and Value in their value attributes.</summary>
		static string ProjectCodeValuesUpdate(XmlElement command)
		{
			string projID = Text(command, "ProjectID");
			if (Store.Scalar("SELECT PROJ_ID FROM MSP_PROJECTS WHERE PROJ_ID = @p0", projID) == null)
				return Fail(1, "Project not found: " + projID);
			foreach (XmlNode code in command.SelectNodes("OutlineCode"))
			{
				string codeUID = Text(code, "GUID/@value"), valueUID = Text(code, "Value/@value");
				if (Store.Scalar("SELECT VALUE_UID FROM MSP_OUTLINE_CODE_VALUES WHERE CODE_UID = @p0 AND VALUE_UID = @p1", codeUID, valueUID) == null)
					return Fail(1, "Outline code value not found: " + codeUID + " " + valueUID);
				Store.Execute("DELETE FROM MSP_PROJECT_CODE_VALUES WHERE PROJ_ID = @p0 AND CODE_UID = @p1", projID, codeUID);
				Store.Execute("INSERT INTO MSP_PROJECT_CODE_VALUES (PROJ_ID, CODE_UID, VALUE_UID) VALUES (@p0, @p1, @p2)", projID, codeUID, valueUID);
			}
			if (Text(command, "AutoCheckin") == "1")
				Store.Execute("UPDATE MSP_PROJECTS SET PROJ_CHECKEDOUT = 0 WHERE PROJ_ID = @p0", projID);
			return Ok("");
		}

		/// <summary>Projects of the given type (0 when none is given): ID first, name second.</summary>
		static string ProjectsStatus(XmlElement command)
		{
			StringBuilder s = new StringBuilder("<ProjectsStatus>");
			foreach (DataRow p in Store.Query("SELECT * FROM MSP_PROJECTS WHERE PROJ_TYPE = @p0 ORDER BY PROJ_ID", Text(command, "ProjectType") ?? "0").Rows)
				s.Append("<Project><ProjectID>" + p["PROJ_ID"] + "</ProjectID><ProjectName>" + E(p["PROJ_NAME"]) + "</ProjectName><ProjectType>" + p["PROJ_TYPE"] +
					"</ProjectType><ProjectCheckedOut>" + p["PROJ_CHECKEDOUT"] + "</ProjectCheckedOut></Project>");
			return Ok(s.Append("</ProjectsStatus>").ToString());
		}

		static string ProjectData(XmlElement command)
		{
			string projID = Text(command, "ProjectID");
			DataTable project = Store.Query("SELECT * FROM MSP_PROJECTS WHERE PROJ_ID = @p0", projID);
			if (project.Rows.Count == 0)
				return Fail(1, "Project not found: " + projID);
			// The project, its tasks, resources and assignments are written with only these few
			// fields each, while Project's XML format defines many more, such as a task's Start,
			// Finish and Duration.
			StringBuilder s = new StringBuilder("<Project><ProjectID>" + E(projID) + "</ProjectID><Name>" + E(project.Rows[0]["PROJ_NAME"]) + "</Name><StartDate>" + E(project.Rows[0]["PROJ_START_DATE"]) + "</StartDate><Tasks>");
			foreach (DataRow t in Store.Query("SELECT * FROM MSP_TASKS WHERE PROJ_ID = @p0 ORDER BY TASK_ID", projID).Rows)
				s.Append("<Task><UID>" + t["TASK_UID"] + "</UID><ID>" + t["TASK_ID"] + "</ID><Name>" + E(t["TASK_NAME"]) + "</Name><OutlineNumber>" + E(t["TASK_OUTLINE_NUM"]) + "</OutlineNumber><OutlineLevel>" + t["TASK_OUTLINE_LEVEL"] + "</OutlineLevel></Task>");
			s.Append("</Tasks><Resources>");
			foreach (DataRow r in Store.Query("SELECT * FROM MSP_PROJECT_RESOURCES WHERE PROJ_ID = @p0 ORDER BY RES_UID", projID).Rows)
				s.Append("<Resource><UID>" + r["RES_UID"] + "</UID><Name>" + E(r["RES_NAME"]) + "</Name><EnterpriseUniqueID>" + E(r["RES_EUID"]) + "</EnterpriseUniqueID></Resource>");
			s.Append("</Resources><Assignments>");
			foreach (DataRow a in Store.Query("SELECT * FROM MSP_ASSIGNMENTS WHERE PROJ_ID = @p0 ORDER BY ASSN_UID", projID).Rows)
			{
				s.Append("<Assignment><UID>" + a["ASSN_UID"] + "</UID><TaskUID>" + a["TASK_UID"] + "</TaskUID><ResourceUID>" + a["RES_UID"] + "</ResourceUID>");
				foreach (DataRow td in Store.Query("SELECT * FROM MSP_TIMEPHASED_DATA WHERE PROJ_ID = @p0 AND ASSN_UID = @p1", projID, a["ASSN_UID"]).Rows)
					s.Append("<TimephasedData><Type>" + td["TD_TYPE"] + "</Type><UID>" + a["ASSN_UID"] + "</UID><Start>" + E(td["TD_START"]) + "</Start><Finish>" + E(td["TD_FINISH"]) +
						"</Finish><Unit>" + td["TD_UNIT"] + "</Unit><Value>" + E(td["TD_VALUE"]) + "</Value></TimephasedData>");
				s.Append("</Assignment>");
			}
			return Ok(s.Append("</Assignments></Project>").ToString());
		}
	}
}
