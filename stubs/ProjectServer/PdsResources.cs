// Stand-in for Project Server's PDS: the enterprise resource and outline code methods, stored in
// MSP_RESOURCES, MSP_OUTLINE_CODES and MSP_OUTLINE_CODE_VALUES; resource text fields live in
// MSP_TEXT_FIELDS with PROJ_ID 1 (the enterprise resource global) and TEXT_CATEGORY 1.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;

namespace ProjectServerStandIn
{
	public static partial class Pds
	{
		/// <summary>Children in this order: PDSAccess reads them by position (child 4 is the generic flag).</summary>
		static string ResourcesStatus()
		{
			StringBuilder s = new StringBuilder("<ResourcesStatus>");
			foreach (DataRow r in Store.Query("SELECT * FROM MSP_RESOURCES ORDER BY RES_EUID").Rows)
				s.Append("<ResourceStatus><ResourceUID>" + r["RES_EUID"] + "</ResourceUID><ResourceName>" + E(r["RES_NAME"]) + "</ResourceName>" +
					"<ResourceCheckedOut>" + r["RES_CHECKEDOUT"] + "</ResourceCheckedOut><ResourceUserWrite>1</ResourceUserWrite>" +
					"<IsGeneric>" + r["RES_IS_GENERIC"] + "</IsGeneric><IsActive>" + r["RES_IS_ACTIVE"] + "</IsActive></ResourceStatus>");
			return Ok(s.Append("</ResourcesStatus>").ToString());
		}

		static string ResourcesAdd(XmlElement command)
		{
			StringBuilder s = new StringBuilder("<Resources>");
			foreach (XmlNode res in command.SelectNodes("Resources/Resource"))
			{
				long uid = Store.NextID("MSP_RESOURCES", "RES_EUID", "");
				Store.Execute("INSERT INTO MSP_RESOURCES (RES_EUID, RES_NAME, RES_EMAIL, RES_NT_ACCOUNT, RES_STD_RATE, RES_OVT_RATE, RES_IS_GENERIC) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
					uid, Text(res, "Name"), Text(res, "EmailAddress"), Text(res, "NTAccount"), Text(res, "StandardRate"), Text(res, "OvertimeRate"), Text(res, "IsGeneric") == "1" ? 1 : 0);
				s.Append("<Resource><ResourceUID>" + uid + "</ResourceUID></Resource>");
			}
			return Ok(s.Append("</Resources>").ToString());
		}

		/// <summary>Changes only the fields the request names.</summary>
		static string ResourcesUpdate(XmlElement command)
		{
			string[,] fields = { { "Name", "RES_NAME" }, { "EmailAddress", "RES_EMAIL" }, { "NTAccount", "RES_NT_ACCOUNT" }, { "StandardRate", "RES_STD_RATE" }, { "OvertimeRate", "RES_OVT_RATE" } };
			foreach (XmlNode res in command.SelectNodes("Resources/Resource"))
			{
				string uid = Text(res, "ResourceUID");
				if (Store.Scalar("SELECT RES_EUID FROM MSP_RESOURCES WHERE RES_EUID = @p0", uid) == null)
					return Fail(1, "Resource not found: " + uid);
				for (int i = 0; i < fields.GetLength(0); i++)
					if (Text(res, fields[i, 0]) != null)
						Store.Execute("UPDATE MSP_RESOURCES SET " + fields[i, 1] + " = @p0 WHERE RES_EUID = @p1", Text(res, fields[i, 0]), uid);
			}
			return Ok("");
		}

		/// <summary>Sets a flag of the resources named by ResourceUID, directly or under Resource elements.</summary>
		static string ResourceSet(XmlElement command, string column, int value)
		{
			foreach (XmlNode uid in command.SelectNodes("descendant::ResourceUID"))
				if (Store.Execute("UPDATE MSP_RESOURCES SET " + column + " = @p0 WHERE RES_EUID = @p1", value, uid.InnerText) == 0)
					return Fail(1, "Resource not found: " + uid.InnerText);
			return Ok("");
		}

		static string ResourcesDelete(XmlElement command)
		{
			foreach (XmlNode uid in command.SelectNodes("Resource/ResourceUID"))
			{
				if (Store.Execute("DELETE FROM MSP_RESOURCES WHERE RES_EUID = @p0", uid.InnerText) == 0)
					return Fail(1, "Resource not found: " + uid.InnerText);
				Store.Execute("DELETE FROM MSP_TEXT_FIELDS WHERE PROJ_ID = 1 AND TEXT_CATEGORY = 1 AND TEXT_REF_UID = @p0", uid.InnerText);
			}
			return Ok("");
		}

		static string ResourceCodeValues(XmlElement command)
		{
			string uid = Text(command, "ResourceUID");
			object name = Store.Scalar("SELECT RES_NAME FROM MSP_RESOURCES WHERE RES_EUID = @p0", uid);
			if (name == null)
				return Fail(1, "Resource not found: " + uid);
			StringBuilder s = new StringBuilder("<Users><User><ResourceUID>" + E(uid) + "</ResourceUID><FullName>" + E(name) + "</FullName><Columns>");
			foreach (DataRow r in Store.Query("SELECT TEXT_FIELD_ID, TEXT_VALUE FROM MSP_TEXT_FIELDS WHERE PROJ_ID = 1 AND TEXT_CATEGORY = 1 AND TEXT_REF_UID = @p0 ORDER BY TEXT_FIELD_ID", uid).Rows)
				s.Append("<Column><Name>Field " + r[0] + "</Name><UID>" + r[0] + "</UID><Value>" + E(r[1]) + "</Value></Column>");
			return Ok(s.Append("</Columns></User></Users>").ToString());
		}

		/// <summary>A column gives a Value, or the ValueUID of an outline code value whose text is stored.</summary>
		static string ResourceCodeValuesUpdate(XmlElement command)
		{
			string uid = Text(command, "ResourceUID");
			if (Store.Scalar("SELECT RES_EUID FROM MSP_RESOURCES WHERE RES_EUID = @p0", uid) == null)
				return Fail(1, "Resource not found: " + uid);
			foreach (XmlNode column in command.SelectNodes("Columns/Column"))
			{
				string value = Text(column, "Value");
				if (Text(column, "ValueUID") != null)
				{
					value = (string)Store.Scalar("SELECT VALUE FROM MSP_OUTLINE_CODE_VALUES WHERE VALUE_UID = @p0 AND CODE_UID = @p1", Text(column, "ValueUID"), Text(column, "UID"));
					if (value == null)
						return Fail(1, "Outline code value not found: " + Text(column, "ValueUID"));
				}
				if (Store.Execute("UPDATE MSP_TEXT_FIELDS SET TEXT_VALUE = @p0 WHERE PROJ_ID = 1 AND TEXT_CATEGORY = 1 AND TEXT_REF_UID = @p1 AND TEXT_FIELD_ID = @p2", value, uid, Text(column, "UID")) == 0)
					Store.Execute("INSERT INTO MSP_TEXT_FIELDS (PROJ_ID, TEXT_CATEGORY, TEXT_REF_UID, TEXT_FIELD_ID, TEXT_VALUE) VALUES (1, 1, @p0, @p1, @p2)", uid, Text(column, "UID"), value);
			}
			return Ok("");
		}

		/// <summary>Every code (or those of the given CodeType) with its values, each with its own value text.</summary>
		static string EnterpriseOutlineCodes(XmlElement command)
		{
			string type = Text(command, "CodeType");
			StringBuilder s = new StringBuilder("<OutlineCodes>");
			foreach (DataRow code in Store.Query("SELECT * FROM MSP_OUTLINE_CODES WHERE @p0 IS NULL OR CODE_TYPE = @p0 ORDER BY CODE_UID", type).Rows)
			{
				s.Append("<OutlineCode><UID>" + E(code["CODE_UID"]) + "</UID><Name>" + E(code["CODE_NAME"]) + "</Name><Values>");
				foreach (DataRow v in Store.Query("SELECT VALUE_UID, VALUE FROM MSP_OUTLINE_CODE_VALUES WHERE CODE_UID = @p0 ORDER BY VALUE_UID", code["CODE_UID"]).Rows)
					s.Append("<Value><UID>" + v[0] + "</UID><Value>" + E(v[1]) + "</Value></Value>");
				s.Append("</Values></OutlineCode>");
			}
			return Ok(s.Append("</OutlineCodes>").ToString());
		}

		/// <summary>
		/// Read by position in PDSAccess: the list is Reply's fourth child and its first child is the
		/// count, so code i is list child i + 1; a code's values are its child 5 (nested Nodes, each
		/// with its value as child 2) and its masks child 6 (each with its separator as child 3).
		/// </summary>
		static string EnterpriseOutlineCodesHierarchical()
		{
			DataTable codes = Store.Query("SELECT * FROM MSP_OUTLINE_CODES ORDER BY CODE_UID");
			// OnlyLeaves is always 0 in this stub, whatever the code was set up with, while
			// Project Server reports each code's own setting.
			StringBuilder s = new StringBuilder("<Hierarchical>1</Hierarchical><OutlineCodes><Count>" + codes.Rows.Count + "</Count>");
			foreach (DataRow code in codes.Rows)
				s.Append("<OutlineCode><UID>" + E(code["CODE_UID"]) + "</UID><Name>" + E(code["CODE_NAME"]) + "</Name><CodeType>" + code["CODE_TYPE"] + "</CodeType><OnlyLeaves>0</OnlyLeaves>" +
					"<ValueCount>" + Store.Scalar("SELECT COUNT(*) FROM MSP_OUTLINE_CODE_VALUES WHERE CODE_UID = @p0", code["CODE_UID"]) + "</ValueCount>" +
					OutlineNodes(code["CODE_UID"], null) + "<Masks>" + code["CODE_MASKS"] + "</Masks></OutlineCode>");
			return Ok(s.Append("</OutlineCodes>").ToString());
		}

		static string OutlineNodes(object code, object parent)
		{
			StringBuilder s = new StringBuilder("<Nodes>");
			foreach (DataRow v in Store.Query("SELECT * FROM MSP_OUTLINE_CODE_VALUES WHERE CODE_UID = @p0 AND PARENT_UID IS @p1 ORDER BY VALUE_UID", code, parent).Rows)
				s.Append("<Node><UID>" + v["VALUE_UID"] + "</UID><ParentUID>" + v["PARENT_UID"] + "</ParentUID><Value>" + E(v["VALUE"]) + "</Value><Description>" + E(v["DESCRIPTION"]) + "</Description>" +
					OutlineNodes(code, v["VALUE_UID"]) + "</Node>");
			return s.Append("</Nodes>").ToString();
		}

		/// <summary>Replaces the values of the code (made when missing, as a resource code) by the given nodes, and its masks.</summary>
		static string EnterpriseOutlineCodeUpdate(XmlElement command)
		{
			foreach (XmlNode code in command.SelectNodes("OutlineCode"))
			{
				string uid = Text(code, "UID");
				StringBuilder masks = new StringBuilder();
				foreach (XmlNode mask in code.SelectNodes("Masks/Mask"))
					masks.Append("<Mask><Level>" + E(Text(mask, "Level")) + "</Level><Type>" + E(Text(mask, "Type")) + "</Type><Length>" + E(Text(mask, "Length") ?? "0") + "</Length><Separator>" + E(Text(mask, "Separator")) + "</Separator></Mask>");
				Store.Execute("INSERT OR IGNORE INTO MSP_OUTLINE_CODES (CODE_UID, CODE_NAME, CODE_TYPE) VALUES (@p0, @p1, @p2)", uid, Text(code, "Name") ?? "Outline Code " + uid, Text(code, "CodeType") ?? "1");
				Store.Execute("UPDATE MSP_OUTLINE_CODES SET CODE_MASKS = @p0 WHERE CODE_UID = @p1", masks.ToString(), uid);
				List<long> kept = new List<long>();
				AddOutlineValues(uid, null, code.SelectNodes("Nodes/Node"), kept);
				Store.Execute("DELETE FROM MSP_OUTLINE_CODE_VALUES WHERE CODE_UID = @p0 AND VALUE_UID NOT IN (" + string.Join(",", kept) + ")", uid);
			}
			return Ok("");
		}

		/// <summary>A value that stands again under the same parent keeps its UID.</summary>
		static void AddOutlineValues(string code, object parent, XmlNodeList nodes, List<long> kept)
		{
			foreach (XmlNode node in nodes)
			{
				object existing = Store.Scalar("SELECT VALUE_UID FROM MSP_OUTLINE_CODE_VALUES WHERE CODE_UID = @p0 AND PARENT_UID IS @p1 AND VALUE = @p2", code, parent, Text(node, "Value"));
				long uid = existing != null ? Convert.ToInt64(existing) : Store.NextID("MSP_OUTLINE_CODE_VALUES", "VALUE_UID", "");
				if (existing != null)
					Store.Execute("UPDATE MSP_OUTLINE_CODE_VALUES SET DESCRIPTION = @p0 WHERE VALUE_UID = @p1", Text(node, "Description"), uid);
				else
					Store.Execute("INSERT INTO MSP_OUTLINE_CODE_VALUES (VALUE_UID, CODE_UID, PARENT_UID, VALUE, DESCRIPTION) VALUES (@p0, @p1, @p2, @p3, @p4)",
						uid, code, parent, Text(node, "Value"), Text(node, "Description"));
				kept.Add(uid);
				AddOutlineValues(code, uid, node.SelectNodes("Nodes/Node"), kept);
			}
		}
	}
}
