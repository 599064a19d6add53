/*
 * A request handler derived from Extender that answers two commands: one returns a single task
 * text-field value, the other gathers actuals for a period and totals them per SAP CO number,
 * resource SAP ID and day. XMLRequestEx checks the request through the base class and dispatches
 * on Command, and each handler reads its inputs with RequestProperty and answers through Reply or
 * ReplyError. The actuals path configures GetActualsSAP from request properties and Configuration,
 * tags each returned row with a SAP task ID found by walking up the task outline, groups and sums
 * the rows into XML, and can also run that XML through an XSL stylesheet into a file. Config and
 * EventLog are set on each SumActuals call, so the lookup helpers that read Config depend on that
 * handler running first.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Collections;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Diagnostics;

using Project.LanteRia.SAP.FI;
using Project.LanteRia.SAP.CO;

namespace Project.LanteRia.SAP.FI
{
	/*
	 * Notes:
	 * 1. If an actual has no SAP CO number associated, then it is ignored.
	 * 
	 */

	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual),
	System.Runtime.InteropServices.ComVisible(true),
	System.Runtime.InteropServices.Guid("7045110b-459a-4262-9e79-3d4f8a906860")]
	public class SAPFIPDSExtender : Extender
	{
		/// <summary>
		/// Doubles as the command name that selects SumActuals and as the prefix put on error
		/// messages; handlers test for this prefix so a message is not prefixed twice.
		/// </summary>
		private const string className = "GetActualsSAP";
		/// <summary>
		/// Created anew on each SumActuals call; GetSAPTaskID reads custom field IDs from it, so it
		/// stays null until SumActuals has run.
		/// </summary>
		private Configuration Config = null;
		/// <summary>
		/// Also set in SumActuals; error handlers check it for null because it is assigned only
		/// after the Configuration has been built.
		/// </summary>
		private EventLogging EventLog = null;

		public SAPFIPDSExtender()
		{
		}

		[System.Runtime.InteropServices.ComVisible(true)]
		public string XMLRequestEx(string sXML, string sPDSInfoEx, ref short nHandled)
		{
			// An invalid request is answered with an error reply before Command is looked at.
			if (IsRequestError(sXML, sPDSInfoEx, ref nHandled))
				return ReplyInvalidRequestError();

			switch (Command)
			{
				case className:
					return SumActuals(PDSConnect);
				case "GetEnterpriseTaskFieldValue":
					return GetEnterpriseTaskFieldValue(PDSConnect);
				default:
					// Any other command gets the unknown-request reply, which also receives
					// nHandled by reference.
					return ReplyUnknownRequestError(ref nHandled);
			}
		}

		/// <summary>
		/// Reads one text field of a task; the join ties the field row to a task in the same
		/// project, and only rows with text category 0 are read. The integer arguments go straight
		/// into the SQL, so no quoting is needed. No row gives an empty string, and any failure is
		/// rethrown with the className and method prefix.
		/// </summary>
		private string GetEnterpriseTaskFieldValue(ref Database Data, int ProjID, int TaskUID,int FieldID)
		{
			string sSQL;
			object oData;

			try
			{
				sSQL = string.Format	("SELECT MSP_TEXT_FIELDS.TEXT_VALUE " +
										 "FROM MSP_TEXT_FIELDS INNER JOIN " +
										 "MSP_TASKS ON MSP_TEXT_FIELDS.TEXT_REF_UID = MSP_TASKS.TASK_UID AND MSP_TEXT_FIELDS.PROJ_ID = MSP_TASKS.PROJ_ID " +
										 "WHERE (MSP_TEXT_FIELDS.TEXT_CATEGORY = 0) AND (MSP_TEXT_FIELDS.TEXT_FIELD_ID = {0}) AND (MSP_TASKS.PROJ_ID={1}) AND (MSP_TASKS.TASK_UID={2})",
										 FieldID.ToString(),
										 ProjID.ToString(),
										 TaskUID.ToString());
				
				oData = Data.ExecuteScalarQuery(sSQL);

				if (oData == null)
					return string.Empty;
				else
					return oData.ToString();
			}
			catch(Exception DataException)
			{
				throw new Exception(className + ".GetEnterpriseTaskFieldValue: " + DataException.Message, DataException.InnerException);
			}
		}

		/// <summary>
		/// All three properties must be set and must parse as integers, otherwise an
		/// ApplicationException becomes an error reply with its plain message. Example: ProjID 4,
		/// TaskUID 12, FieldID 7 and stored text X reply with
		/// &lt;ProjID&gt;4&lt;/ProjID&gt;&lt;TaskUID&gt;12&lt;/TaskUID&gt;&lt;FieldID&gt;7&lt;/FieldID&gt;&lt;Value&gt;X&lt;/Value&gt;.
		/// </summary>
		private string GetEnterpriseTaskFieldValue(string Connect)
		{
			int ProjID, FieldID;
			int TaskUID = 0;

			try
			{
				if ((RequestProperty("ProjID") == null) || (RequestProperty("ProjID").Equals(string.Empty)))
					throw new ApplicationException("Request property \"ProjID\" must be set.");

				if ((RequestProperty("FieldID") == null) || (RequestProperty("FieldID").Equals(string.Empty)))
					throw new ApplicationException("Request property \"FieldID\" must be set.");

				if ((RequestProperty("TaskUID") == null) || (RequestProperty("TaskUID").Equals(string.Empty)))
					throw new ApplicationException("Request property \"TaskUID\" must be set.");

				try
				{
					ProjID = int.Parse(RequestProperty("ProjID"));
					FieldID = int.Parse(RequestProperty("FieldID"));
					TaskUID = int.Parse(RequestProperty("TaskUID"));
				}
				catch(Exception)
				{
					// Any parse failure, such as text or a number beyond int range, gives one
					// message that does not say which property failed.
					throw new ApplicationException("Invalid input value(s) detected.");
				}

				Database Data = new Database(Connect);
				string Value;
				try
				{
					Value = GetEnterpriseTaskFieldValue(ref Data, ProjID,TaskUID,FieldID);
				}
				finally
				{
					// Closed in finally so the connection is released even when the query throws.
					Data.CloseConnection();
				}

				return Reply(string.Format	("<ProjID>{0}</ProjID><TaskUID>{1}</TaskUID><FieldID>{2}</FieldID><Value>{3}</Value>", 
											ProjID.ToString(), 
											TaskUID.ToString(), 
											FieldID.ToString(),
											Value));
			}
			catch(ApplicationException AppException)
			{
				return ReplyError(1, AppException.Message);
			}
			catch(Exception GeneralException)
			{
				// Messages from the query helper already carry the className prefix and pass
				// through unchanged; others get it added.
				if (GeneralException.Message.StartsWith(className) == true)
					return ReplyError(1, GeneralException.Message);
				else
					return ReplyError(1, className + ".GetEnterpriseTaskFieldValue: " + GeneralException.Message);
			}
		}


		/// <summary>
		/// Reads one text field of a resource by its UID, with project ID 1 and text category 1
		/// fixed in the filter; no row gives an empty string, and errors get the same kind of
		/// prefix as the task lookup.
		/// </summary>
		private string GetEnterpriseResourceFieldValue(ref Database Data, int ResEUID, int FieldID)
		{
			string sSQL;
			object oData;

			try
			{
				sSQL = string.Format	("SELECT TEXT_VALUE FROM MSP_TEXT_FIELDS " +
										 "WHERE (PROJ_ID = 1) AND (TEXT_FIELD_ID = {0}) AND (TEXT_REF_UID = {1}) AND (TEXT_CATEGORY = 1)",
										 FieldID.ToString(),
										 ResEUID.ToString());
				
				oData = Data.ExecuteScalarQuery(sSQL);

				if (oData == null)
					return string.Empty;
				else
					return oData.ToString();
			}
			catch(Exception DataException)
			{
				throw new Exception(className + ".GetEnterpriseResourceFieldValue: " + DataException.Message, DataException.InnerException);
			}
		}

		/// <summary>
		/// Finds the SAP task ID for one actuals row: first the task's own custom field, then each
		/// outline ancestor in turn, then the task with UID 0 of the same project. The field ID
		/// comes from Config, so Config must already be loaded.
		/// </summary>
		private string GetSAPTaskID(ref Database Data, DataRow Row)
		{
			string SAPTaskID = string.Empty;
			string SAPID = string.Empty;

			object oData;
			int ProjectID, TaskUID, DotIndex = 0;

			try
			{
				ProjectID = (int)Row["ProjectID"];
				TaskUID = (int)Row["TaskUID"];

				SAPTaskID = GetEnterpriseTaskFieldValue(ref Data, ProjectID, TaskUID, int.Parse(Config.GetFITaskSAPIDCustomField()));
				

				// Walks up the outline by cutting off the last dotted segment. Example: for
				// outline 3.2.1 task 3.2 is read, and if its field is empty then task 3; after 3
				// no dot remains and the loop ends.
				if (SAPTaskID.Equals(""))
				{
					oData = Data.ExecuteScalarQuery(string.Format	("SELECT TASK_OUTLINE_NUM FROM MSP_TASKS " +
															         "WHERE (PROJ_ID = {0}) AND (TASK_UID = {1})",
														             ProjectID,
															         TaskUID));
					if (oData != null)
					{
						SAPID = (string)oData;
						DotIndex = SAPID.LastIndexOf(".");

						while ((DotIndex != -1) && (SAPTaskID.Equals("")))
						{
							SAPID = SAPID.Substring(0, DotIndex);

							oData = Data.ExecuteScalarQuery(string.Format	("SELECT TASK_UID FROM MSP_TASKS " +
																			 "WHERE (PROJ_ID = {0}) AND (TASK_OUTLINE_NUM = '{1}')",
																			 ProjectID,
																			 SAPID.Replace("'", "''")));
							// If no task has the shortened outline number the walk stops; DotIndex
							// is recomputed only after a successful lookup.
							if (oData != null)
							{
								TaskUID = (int)oData;
								SAPTaskID = GetEnterpriseTaskFieldValue(ref Data, ProjectID, TaskUID, int.Parse(Config.GetFITaskSAPIDCustomField()));
								DotIndex = SAPID.LastIndexOf(".");
							}
							else
								break;
						}
					}
				}

				// The last fallback reads the field for task UID 0 in the same project.
				if (SAPTaskID.Equals(""))
					SAPTaskID = GetEnterpriseTaskFieldValue(ref Data, ProjectID, 0, int.Parse(Config.GetFITaskSAPIDCustomField()));

				if (SAPTaskID == null) 
					return string.Empty;
				else
					return SAPTaskID;
			}
			catch(Exception DataException)
			{
				// Only the message is kept, so a className prefix set by the helpers survives for
				// SumActuals to detect.
				throw new Exception(DataException.Message);
			}
		}


		/// <summary>
		/// Whatever fails, the caller gets an error reply rather than an exception, thanks to the
		/// two layers of catch.
		/// </summary>
		private string SumActuals(string Connect)
		{
			try
			{
				Database Data = null;
				ActualsDataTable Actuals = null;

				try
				{
					string SAPID, ResID;
					string OutputPath = string.Empty;
					string Location = string.Empty;
					DataRow[] Rows = null;
					ArrayList SAPIDs = new ArrayList();
					ArrayList DateLines = new ArrayList();
					Hashtable Ress = new Hashtable();
					double Sum = 0;

					// Config and EventLog are built on every call, and the logging name is read
					// before Config.Reload.
					Config = new Configuration();
					EventLog = new EventLogging(Config.GetConfigFILoggingName());
					Config.Reload();

					if ((RequestProperty("PeriodStart") == null) || (RequestProperty("PeriodStart").Equals(string.Empty)))
						throw new ApplicationException("Request property \"PeriodStart\" must be set.");

					if ((RequestProperty("PeriodFinish") == null) || (RequestProperty("PeriodFinish").Equals(string.Empty)))
						throw new ApplicationException("Request property \"PeriodFinish\" must be set.");

					if ((RequestProperty("ActualsUnit") == null) || (RequestProperty("ActualsUnit").Equals(string.Empty)))
						throw new ApplicationException("Request property \"ActualsUnit\" must be set.");

					// The unit is compared ignoring case, so Days or HOURS are accepted and
					// anything else is rejected.
					if ((RequestProperty("ActualsUnit").ToLower().Equals("days") == false) & (RequestProperty("ActualsUnit").ToLower().Equals("hours") == false))
						throw new ApplicationException("Invalid value for property \"ActualsUnit\".");

					GetActualsSAP GetActuals = new GetActualsSAP();
					Actuals = new ActualsDataTable();

					GetActuals.MSProjectServerCookie = SOAPRequestCookie;

					Location = Config.GetConfigProjectServerURL();
					// A slash is added only when missing, so a server URL given with or without
					// one yields the same PDS.wsdl address.
					if (!Location.EndsWith("/"))
						Location = Location + "/";
					GetActuals.MSProjectServerURL = Location + "PDS.wsdl";

					GetActuals.StartDateAsString = RequestProperty("PeriodStart");
					GetActuals.EndDateAsString = RequestProperty("PeriodFinish");
					GetActuals.Unit = 	RequestProperty("ActualsUnit").ToLower()=="days" ?
										GetActualsSAP.UnitValues.Days : GetActualsSAP.UnitValues.Hours;

					try
					{
						// Both kinds of exception from CalculateActuals become
						// ApplicationException, so the handler below replies with the message and
						// no className prefix.
						Actuals = GetActuals.CalculateActuals();
						EventLog.WriteLogEntry("SAPFIPDSExtender: Actuals calculated successfully.", EventLogEntryType.Information);
					}
					catch(ApplicationException appException)
					{
						throw new ApplicationException("Error while trying to get actuals. Error message: " + appException.Message);
					}
					catch(Exception exception)
					{
						throw new ApplicationException("Error while trying to get actuals. Error message: " + exception.Message );
					}

					Data = new Database(Connect);

					// One pass collects the distinct Day texts in first-seen order, looks up each
					// resource's SAP ID once and caches it in Ress by ResourceEUID, and tags each
					// row whose task yields a SAP ID; rows left without one are never matched by
					// the Select below.
					foreach(DataRow Row in Actuals.Rows)
					{
						if (!DateLines.Contains(Row["Day"].ToString()))
							DateLines.Add(Row["Day"].ToString());

						if (!Ress.ContainsKey((int)Row["ResourceEUID"]))
						{
							ResID = GetEnterpriseResourceFieldValue(ref Data, (int)Row["ResourceEUID"], int.Parse(Config.GetFIRessourceSAPIDCustomField()));
							Ress.Add((int)Row["ResourceEUID"], ResID);
						}

						SAPID = GetSAPTaskID(ref Data, Row);
						if (!SAPID.Equals(""))
						{
							if (!SAPIDs.Contains(SAPID))
								SAPIDs.Add(SAPID);

							Row["SAPID"] = SAPID;
						}
					}

					// Closed here on success; after a general exception the catch below closes it
					// instead.
					Data.CloseConnection();
					EventLog.WriteLogEntry("SAPFIPDSExtender: SAP IDs applied successfully.", EventLogEntryType.Information);

					StringWriter XmlStream = new StringWriter();
					XmlTextWriter XmlWriter = new XmlTextWriter(XmlStream);

					XmlWriter.WriteStartElement("Actuals");

					// Holds the enum name of the chosen unit.
					XmlWriter.WriteElementString("ActualsUnit", GetActuals.Unit.ToString());

					// Every combination of SAP ID, resource and day is tried; Ress is a Hashtable,
					// so resources come out in no set order. Example: two rows for one SAP ID,
					// resource and day with values 2 and 3.5 give one Actual whose ActualValue is
					// 5.5, with that day as both PeriodStart and PeriodFinish.
					foreach(string SAPCoNumber in SAPIDs)
					{
						foreach(DictionaryEntry Res in Ress)
						{
							foreach(string DateLine in DateLines)
							{
								// Built by string concatenation; a quote in the SAP ID is doubled as the
								// filter syntax asks. The Day text must match the form DataRow.ToString
								// produced when DateLines was filled.
								Rows = Actuals.Select("SAPID='" + SAPCoNumber.Replace("'", "''") + "' AND ResourceEUID='" + Res.Key.ToString() + "' AND Day='" + DateLine + "'");
								if ((Rows != null) && (Rows.Length > 0))
								{
									Sum = 0;

									foreach (DataRow Row in Rows)
										Sum = Sum + (double)Row["Value"];

									XmlWriter.WriteStartElement("Actual");

									XmlWriter.WriteElementString("PeriodStart", DateLine);
									XmlWriter.WriteElementString("PeriodFinish", DateLine);
									XmlWriter.WriteElementString("SAPCONumber", SAPCoNumber);
									XmlWriter.WriteElementString("ResourceSAPID", Res.Value.ToString());
									XmlWriter.WriteElementString("ActualValue", Sum.ToString());

									XmlWriter.WriteEndElement();
								}
							}
						}
					}

					XmlWriter.WriteEndElement();
					XmlStream.Flush();

					EventLog.WriteLogEntry("SAPFIPDSExtender: XML output stream generated successfully.", EventLogEntryType.Information);

					Location = Config.GetConfigFIStyleSheetPath();
					OutputPath = Config.GetConfigOutputFilePath();
					// The flat file is written only when both the stylesheet path and the output
					// path are configured; a failure there is only logged as a warning.
					if ((Location != string.Empty) & (OutputPath != string.Empty))
					{
						StreamWriter XslStream = null;
						try
						{
							XmlDocument Xml = new XmlDocument();
							Xml.LoadXml(XmlStream.ToString());

							XslTransform XSL = new XslTransform();
							// The output file is overwritten, not appended to.
							XslStream = new StreamWriter(OutputPath, false);

							XSL.Load(Location);
							XSL.Transform(Xml, null, XslStream, null);
							XslStream.Flush();
							XslStream.Close();

							EventLog.WriteLogEntry("SAPFIPDSExtender: SAP flat file generated successfully.", EventLogEntryType.Information);
						}
						catch(Exception e)
						{
							if (XslStream != null)
								XslStream.Close();
							EventLog.WriteLogEntry("SAPFIPDSExtender: Error while transfering xml output to flat file: " + e.Message, EventLogEntryType.Warning);
						}
					}

					// The reply carries the untransformed XML, whether or not a flat file was
					// written.
					return Reply(XmlStream.ToString());
				}
				catch(ApplicationException appException)
				{
					// Validation and actuals errors arrive here and are answered with their plain
					// message.
					if (EventLog != null)
						EventLog.WriteLogEntry("SAPFIPDSExtender.GetActualsSAP.SumActuals:" + appException.Message, EventLogEntryType.Error);
				
					return ReplyError(1, appException.Message);

				}
				catch(Exception exception)
				{
					if (EventLog != null)
						EventLog.WriteLogEntry("SAPFIPDSExtender.GetActualsSAP.SumActuals:" + exception.Message, EventLogEntryType.Error);

					// Closed here because a failure inside the row loop skips the close above.
					if (Data != null)
						Data.CloseConnection();

					if (exception.Message.StartsWith(className) == true)
						return ReplyError(1, exception.Message);
					else
						return ReplyError(1, className + ".SumActuals: " + exception.Message);
				}
			}
			catch(Exception generalException)
			{
				// Catches anything thrown by the handlers above, such as a failing log write.
				return ReplyError(1, className + ".GeneralException: " + generalException.Message);
			}
		}
	}
}
