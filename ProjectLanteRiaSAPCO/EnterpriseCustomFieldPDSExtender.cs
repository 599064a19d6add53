/*
 * Handles an XML request that sets enterprise text custom field values on tasks. XMLRequestEx
 * validates the request through the base class and dispatches on its command. The update path
 * resolves the project ID, looking it up by name if needed. Then, for each CustomField entry, it
 * looks up the task's TASK_UID and, for field type 5, inserts or updates the row in
 * MSP_TEXT_FIELDS and flags the project as externally edited. All statements share one
 * non-transactional Database connection, which a finally block closes, and the reply lists each
 * written field with its affected-row count.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

[assembly: AssemblyVersion("1.0.0.0")]

namespace Project.LanteRia.SAP.CO
{
	/// <summary>
	/// Extender class to add enterprise custom fields to tasks
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("F8357554-7D9B-4fdc-8DE7-C4793B75685C")]
	public class EnterpriseCustomFieldPDSExtender : Extender
	{
		/// <summary>
		/// SOAP Method
		/// </summary>
		[ComVisible(true)]
		public string XMLRequestEx(string sXML, string sPDSInfoEx, ref short nHandled)
		{
			// IsRequestError must run first: it parses the request and the PDS info block and sets
			// Command, PDSConnect and the property root node that every RequestProperty call below
			// reads.
			if (this.IsRequestError(sXML, sPDSInfoEx, ref nHandled))
				return ReplyInvalidRequestError();

			switch (this.Command)
			{
				case "EnterpriseCustomFieldValueUpdate":
					return EnterpriseCustomFieldValueUpdate(sXML, this.PDSConnect);
				case "Test":
					return this.Reply("Test");
				default:
					return ReplyUnknownRequestError(ref nHandled);
			}
		}
		#region Internal Functions
		/// <summary>
		/// Any exception ends in the catch below as a status 1 error reply naming the step held in
		/// sCurrentStep. This includes the NullReferenceException from a lookup that finds no row.
		/// </summary>
		String EnterpriseCustomFieldValueUpdate(String sXML, String Connect)
		{
			String sCurrentStep = "";
			String Return = "<CustomFields>";
			Database data = null;
			try
			{
				// Database(Connect) keeps only Data Source, Initial Catalog and User ID from the
				// string and, with no password, uses integrated security. It is not transactional,
				// so each statement commits on its own.
				data = new Database(Connect);
				data.ParameterClear();

				String destinationID;
				String fieldID;
				String fieldValue;
				String sqlstatement;

				String category = "0";
				String projectID = "";
				String projectName = "";

				sCurrentStep = "Error read ProjectID or ProjectName from request";
				if (this.IsRequestProperty("descendant::*[name(.) = 'ProjectID']")) projectID = this.RequestProperty("descendant::*[name(.) = 'ProjectID']");
				if (this.IsRequestProperty("descendant::*[name(.) = 'ProjectName']")) projectName = this.RequestProperty("descendant::*[name(.) = 'ProjectName']");

				sCurrentStep = "Error read project Id from database";
				if (projectID.Equals(""))
				{
					// Returns an error reply with status 1016 when both the ID and the name are
					// missing; the connection is closed in the finally block.
					if (projectName.Equals("")) return this.ReplyError(1016, "ProjectID and ProjectName are missing");
					sqlstatement = "SELECT PROJ_ID FROM MSP_PROJECTS WHERE (PROJ_NAME = @ProjectName)";
					data.ParameterClear();
					data.Parameter("@ProjectName", SqlDbType.NVarChar, projectName);
					// ExecuteScalarQuery gives null when no project has this name, and ToString
					// then throws into the catch.
					projectID = data.ExecuteScalarQuery(sqlstatement).ToString();
				}

				XmlNode Node;
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				// Indexes are 1-based, as RequestProperty expects; the count is evaluated again on
				// each pass.
				for (int nCount = 1; nCount <= this.RequestPropertyCount("descendant::*[name(.) = 'CustomField']"); nCount++)
				{
					sCurrentStep = "Error read custom fields from request";
					// RequestProperty returns the entry's inner XML, so it is wrapped again in a
					// CustomField element to give the document a single root for the searches
					// below.
					doc.LoadXml("<CustomField>" + this.RequestProperty("descendant::*[name(.) = 'CustomField']", nCount) + "</CustomField>");
					Node = doc.DocumentElement;
					// A missing element makes this return an error reply with status 1016; fields
					// already written stay written.
					if (Node.SelectSingleNode("descendant::*[name(.) = 'DestinationID']") != null) destinationID = Node.SelectSingleNode("descendant::*[name(.) = 'DestinationID']").InnerText; else return this.ReplyError(1016, "DestinationID missing");
					if (Node.SelectSingleNode("descendant::*[name(.) = 'FieldID']") != null) fieldID = Node.SelectSingleNode("descendant::*[name(.) = 'FieldID']").InnerText; else return this.ReplyError(1016, "FieldID missing");
					// The value is stored as it is; it goes to the database as a parameter.
					if (Node.SelectSingleNode("descendant::*[name(.) = 'Value']") != null) fieldValue = Node.SelectSingleNode("descendant::*[name(.) = 'Value']").InnerText; else return this.ReplyError(1016, "Value missing");

					data.ParameterClear();
					// The DestinationID is the task's TASK_ID within the project.
					data.Parameter("@TaskID", SqlDbType.NVarChar, destinationID);
					data.Parameter("@ProjectID", SqlDbType.NVarChar, projectID);
					String taskUID = data.ExecuteScalarQuery("SELECT TASK_UID FROM MSP_TASKS WHERE (TASK_ID = @TaskID)AND (PROJ_ID = @ProjectID)").ToString();

					// Types 1 to 4 are accepted but write nothing and add no entry to the reply;
					// only type 5 is written, as a text field. A missing FieldType element throws
					// into the catch.
					switch (Node.SelectSingleNode("descendant::*[name(.) = 'FieldType']").InnerText)
					{
						case "1":
							break;
						case "2":
							break;
						case "3":
							break;
						case "4":
							break;
						case "5":
							sCurrentStep = "Error in write custom field to database";
							Return = Return + 
								"<CustomField><DestinationID>" + 
								destinationID + "</DestinationID><result>" +
								EnterpriseCustomTextFieldValueUpdate(data, taskUID, fieldID, projectID, fieldValue, category)
								+ "</result></CustomField>";
							break;
						default:
							// The status is 1000 + 8000 = 9000.
							return this.ReplyError(1000 + 8000, Node.SelectSingleNode("FieldType").InnerText + " is not a valid field type!");
					}
				}
				sCurrentStep = "Error close Connection";
				// With no transaction this only closes the connection; the finally block closes it
				// again.
				data.CloseConnection();
				return this.Reply(Return + "</CustomFields>");
			}
			catch (Exception e)
			{
				// Return carries the entries built so far, which shows the fields written before
				// the failure.
				return this.ReplyError(1, sCurrentStep + " / " + Return + " / " + e.Message);
			}
			finally
			{
				// Every return and the catch above leave through here; closing again after the
				// close on success changes nothing.
				if (data != null)
					data.CloseConnection();
			}
		}
		/// <summary>
		/// The first batch updates the MSP_TEXT_FIELDS row matching task, field and project if one
		/// exists, and inserts it otherwise. The category is placed in the SQL text rather than
		/// passed as a parameter. The method returns that batch's affected-row count as a string.
		/// </summary>
		private String EnterpriseCustomTextFieldValueUpdate(Database data, String destinationUID, String fieldID, String projectID, String fieldValue, String category)
		{
			String result = "";
			String sqlstatement;
			// Parameters persist in Database across executions and are copied into the command
			// each time, so the list is cleared before each statement.
			data.ParameterClear();
			data.Parameter("@DestinationUID", SqlDbType.NVarChar, destinationUID);
			data.Parameter("@FieldID", SqlDbType.NVarChar, fieldID);
			data.Parameter("@ProjectID", SqlDbType.NVarChar, projectID);
			data.Parameter("@FieldValue", SqlDbType.NVarChar, fieldValue);
			sqlstatement = "IF (SELECT COUNT(Text_ref_uid)";
			sqlstatement = sqlstatement + "FROM msp_text_fields ";
			sqlstatement = sqlstatement + "WHERE (TEXT_REF_UID = @DestinationUID) AND (TEXT_FIELD_ID = @FieldID) AND (PROJ_ID = @ProjectID)) > 0 BEGIN ";
			sqlstatement = sqlstatement + "UPDATE MSP_TEXT_FIELDS SET TEXT_VALUE = @FieldValue ";
			sqlstatement = sqlstatement + "WHERE (TEXT_REF_UID = @DestinationUID) AND (TEXT_FIELD_ID = @FieldID) AND (PROJ_ID = @ProjectID) ";
			sqlstatement = sqlstatement + "END ELSE ";
			sqlstatement = sqlstatement + "insert into MSP_TEXT_FIELDS (PROJ_ID, TEXT_CATEGORY, TEXT_REF_UID, TEXT_FIELD_ID, TEXT_VALUE)";
			sqlstatement = sqlstatement + "VALUES(@ProjectID, "+category+", @DestinationUID, @FieldID, @FieldValue)";
			result += data.ExecuteCommandQuery(sqlstatement);

			sqlstatement = "UPDATE    MSP_PROJECTS ";
			sqlstatement = sqlstatement + "SET PROJ_EXT_EDITED = 1, PROJ_EXT_EDITED_TEXT = 1 ";
			sqlstatement = sqlstatement + "WHERE     (PROJ_ID = @ProjectID) ";
			data.ParameterClear();
			data.Parameter("@ProjectID", SqlDbType.NVarChar, projectID);
			// The row count of this update is not part of the result.
			data.ExecuteCommandQuery(sqlstatement);

			return result;
		}
		#endregion Internal Functions
	}
}
