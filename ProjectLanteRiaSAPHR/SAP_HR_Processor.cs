/*
 * Imports HR data from an XML payload into the resource store reached through pds, and records
 * every run in an XML log. ProcessHRData is the entry point: it builds the log skeleton, loads
 * settings with DoConfiguration, parses the payload, then runs up to three phases in a fixed order
 * (human resources, organization structure, resource mappings). Each phase writes Success, Failed,
 * Skipped or Error nodes under its own section of xmlLog. SessionCookie must be set before the
 * first run, because it creates the pds instance every phase calls. The log is saved to a
 * timestamped file and to the event log whether or not processing threw.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Diagnostics;
using System.Text;
using System.Security;

using Project.LanteRia.SAP.HR.Data;
using Project.LanteRia.SAP.HR.Xml;

using Microsoft.Win32;

namespace Project.LanteRia.SAP.HR
{
	/// <summary>
	/// Holds per-run state in fields: xmlLog, the two formulas and the configured field IDs are
	/// rebuilt or overwritten at the start of each ProcessHRData call and then read by the private
	/// phase methods.
	/// </summary>
	public class SAP_HR_Processor
	{
		#region private variables

		/// <summary>
		/// Recreated on every run; after Parse it exposes the Resources, Mappings and
		/// OrganizationStructure that decide which phases run.
		/// </summary>
		private Project.LanteRia.SAP.HR.Xml.HRDataRequestParser xmlParser = null;
		private string sessionCookie = null;
		/// <summary>
		/// This flag and activateResources are overwritten from configuration in DoConfiguration,
		/// so values set through the properties before ProcessHRData do not survive into the run.
		/// </summary>
		private bool deactivateResources = true;
		private bool activateResources = true;
		/// <summary>
		/// When true, completeHRData fills windowsAccount from accountFormula, and the flag is
		/// passed to CreateResource and UpdateResource.
		/// </summary>
		private bool includeNTAccount = false;
		/// <summary>
		/// Null until SessionCookie is assigned; every phase and GetMyManagedResources dereference
		/// it without a check.
		/// </summary>
		private PDSInterface pds = null;
		private EventLogging log = new EventLogging();
		private XmlDocument xmlLog = null;
		/// <summary>
		/// DoConfiguration replaces both rates on every run, using configured values or the
		/// fallbacks "50" and "60", so these initial values are not what a run uses.
		/// </summary>
		private string defaultStandardRate = "100";
		private string defaultOvertimeRate = "120";

		/// <summary>
		/// Custom field IDs used for the organization outline code, the stored employee ID and the
		/// manager flag. DoConfiguration replaces each one only when configuration returns a
		/// non-null value, so otherwise the value already held stays in use.
		/// </summary>
		private string EROC_ORGANIZATION = "205521540";
		private string EROC_SAPID = "205521542";
		private string EROC_ISMANAGER = "205521543";

		private EmailFormula emailFormula = null;
		private WindowsAccountFormula accountFormula = null;

		/// <summary>
		/// Folder for the XML log files; replaced by the configured path when one is returned.
		/// </summary>
		private string xmlLogFilePath = @"c:\temp\";
		/// <summary>
		/// Read from the registry in DoConfiguration; when true, obsolete resources are deleted
		/// instead of deactivated.
		/// </summary>
		private bool forceResourceDelete = false;

		/// <summary>
		/// Passed to GetEnterpriseOutlineCodeValues in ProcessMappings to select the resource
		/// outline code table.
		/// </summary>
		public const int CODETYPE_RESOURCE = 1;
		public const string EVENTLOG_NAME = "SAPHRIMPORT";

		#endregion

		#region defaults

		/// <summary>
		/// Write-only: every assignment creates a new PDSInterface bound to the given cookie, which
		/// all later calls go through.
		/// </summary>
		public string SessionCookie
		{
			set{ sessionCookie = value;
				pds = new PDSInterface(sessionCookie);		}
		}

		public string DefaultStandardRate
		{
			get{ return defaultStandardRate; }
			set{ defaultStandardRate = value;  }
		}

		public string DefaultOvertimeRate
		{
			get{ return defaultOvertimeRate;  }
			set{ defaultOvertimeRate = value;  }
		}

		public bool ActivateResources
		{
			get{ return activateResources; }
			set{ activateResources= value; }
		}

		public bool DeactivateResources
		{
			get{ return deactivateResources; }
			set{ deactivateResources= value; }
		}

		/// <summary>
		/// Any formula assigned here is replaced by a new EmailFormula inside DoConfiguration
		/// before it is used.
		/// </summary>
		public EmailFormula EmailFormula
		{
			set{ emailFormula = value; }
		}

		#endregion

		/// <summary>
		/// Does nothing; the instance is usable only after SessionCookie is set.
		/// </summary>
		public SAP_HR_Processor()
		{


		}

		/// <summary>
		/// process the SAP HR Xml data
		/// </summary>
		/// <param name="xmlData">PI response Xml data</param>
		public void ProcessHRData(string xmlData)
		{
			// Thrown before the try block, so a null payload produces neither a log file nor an
			// event log entry.
			if(xmlData == null)
				throw new ArgumentNullException("xmlData");

			try
			{
				// Information is the lowest level used, so every entry written during the run
				// reaches the event log.
				log.EventLogName = EVENTLOG_NAME;
				log.EventLogLevel = "Information";	//write everything in the log

				xmlParser = new Project.LanteRia.SAP.HR.Xml.HRDataRequestParser();

				xmlLog = new XmlDocument(); //logging
				// The later SelectSingleNode calls in this class depend on these exact element
				// names; renaming one here makes the matching lookup return null.
				xmlLog.LoadXml("<?xml version='1.0' encoding='UTF-8'?><ProcessHR><StartTime></StartTime><Settings></Settings><HumanResources></HumanResources><OrganizationStructure></OrganizationStructure><ResourceMapping></ResourceMapping><EndTime></EndTime><Error></Error></ProcessHR>");
				XmlNode startime = xmlLog.SelectSingleNode("/ProcessHR/StartTime");
				startime.InnerText = DateTime.Now.ToString();

				// Must come after xmlLog is created, since DoConfiguration writes the effective
				// settings as attributes of the Settings node.
				DoConfiguration();
			
				// Any of the three parsed sections may be null, and its phase is then skipped.
				xmlParser.Parse(xmlData);

				Hashtable resourceMappings = xmlParser.Mappings;
				Hashtable resources = xmlParser.Resources;
				Project.LanteRia.SAP.HR.Data.OrganizationUnit orgRoot = xmlParser.OrganizationStructure;

				Project.LanteRia.SAP.HR.Data.HumanResource[] managedResources = null;

				//process the HumanResources Part 
				if(resources != null)
				{
					// Skipped resources found while loading are logged under the HumanResources
					// section.
					managedResources = GetMyManagedResources(xmlLog.SelectSingleNode("/ProcessHR/HumanResources"));
					ProcessHumanResources(resources,managedResources);
				}
				//process de orgstructure
				if(orgRoot != null)
					ProcessOrgStructure(orgRoot);

				//process de resource mapping
				if(resourceMappings !=null)
				{
					// Loaded again rather than reused, so resources created in the first phase,
					// whose employee IDs were just written, are included. Skipped entries now go
					// under ResourceMapping.
					managedResources = GetMyManagedResources(xmlLog.SelectSingleNode("/ProcessHR/ResourceMapping"));
					ProcessMappings(resourceMappings,managedResources);
				}
			}
			catch(Exception e)
			{
				// The error text is recorded and the exception rethrown with its stack intact; the
				// finally block still writes the log.
				XmlNode err = xmlLog.SelectSingleNode("/ProcessHR/Error");
				err.InnerText = e.ToString() + e.Source + e.StackTrace;
				throw;
			}
			finally
			{
				// Runs on success and on failure, so every run that gets past the null check
				// leaves a log file.
				XmlNode endtime = xmlLog.SelectSingleNode("/ProcessHR/EndTime");
				if(endtime != null)
					endtime.InnerText = DateTime.Now.ToString();


				// Write xml log file
				string year = DateTime.Now.Year.ToString();
				// Single-digit parts are zero-padded below, so month 3 becomes "03" and minute 5
				// becomes "05". The name stops at minutes, so two runs in the same minute produce
				// the same file name and the later log replaces the earlier one.
				string month = DateTime.Now.Month.ToString();
				string day = DateTime.Now.Day.ToString();
				string hour = DateTime.Now.Hour.ToString();
				string minute = DateTime.Now.Minute.ToString();

				if(month.Length==1) 
					month = "0"+month;
				if(day.Length==1)	
					day = "0"+day;
				if(hour.Length==1)	
					hour = "0"+hour;
				if(minute.Length==1)	
					minute = "0"+minute;
				
				string filename = "hrmodule_log." + month +"-"+day+"-"+year+"."+hour+"-"+minute + ".xml";

				if(!File.Exists(xmlLogFilePath))
					Directory.CreateDirectory(xmlLogFilePath);

				// The parameterless UTF8Encoding writes no byte order mark, and the text matches
				// the UTF-8 declaration loaded into xmlLog.
				XmlTextWriter textWriter = new XmlTextWriter(Path.Combine(xmlLogFilePath,filename),new UTF8Encoding());
				xmlLog.WriteTo(textWriter);
				textWriter.Close();
				
				//Write event log entry
				log.WriteLogEntry(xmlLog.OuterXml,System.Diagnostics.EventLogEntryType.Information);
			}
		}

		#region private methods

		/// <summary>
		/// Get all default configuration values from the plugin configurator.dll 
		/// or set to defaults
		/// </summary>
		private void DoConfiguration ()
		{
			// A fresh Configuration is created and reloaded on every run, so configuration changes
			// apply from the next call to ProcessHRData.
			Configuration config = new Configuration();
			if(config != null)
				config.Reload();
			else
				log.WriteLogEntry("No config", EventLogEntryType.Warning);
			
			// Uses the property setters, which overwrite anything a caller set before the run.
			ActivateResources = config.GetHRActivateResources();
			DeactivateResources = config.GetHRDeactivateResources();
			includeNTAccount = config.GetHRIncludeNTAccount();
			
			// Without a configured value the rates fall back to "50" and "60", not to the field
			// initializers.
			string STDrate = config.GetHRStandardRate();
			if (STDrate != null)
				DefaultStandardRate = STDrate;
			else
				DefaultStandardRate = "50";
			
			string OVTrate = config.GetHROvertimeRate();
			if (OVTrate != null)
				DefaultOvertimeRate = OVTrate;
			else
				DefaultOvertimeRate = "60";
			
			
			// Each missing email part gets its own fallback, so a partial configuration mixes
			// configured and default parts.
			String domain = config.GetHREmailFormulaDomain();
			String nameBegin = config.GetHREmailFormulaNameBegin();
			String nameEnd = config.GetHREmailFormulaNameEnd();
			String separator = config.GetHREmailFormulaSeparator();
			
			// A new instance on each run discards any formula assigned through the EmailFormula
			// property.
			emailFormula = new EmailFormula();
			
			if (domain != null)
				emailFormula.Domain = domain;
			else
				emailFormula.Domain = "testdomain.com";
			if (nameBegin != null)
				emailFormula.NameBegin = nameBegin;
			else
				emailFormula.NameBegin = "EmployeeFirstname";
			if (nameEnd != null)
				emailFormula.NameEnd = nameEnd;
			else
				emailFormula.NameEnd = "EmployeeLastname";
			if (separator != null)
				emailFormula.Separator = separator;
			else
				emailFormula.Separator = ".";
			
			
			// The account formula follows the same pattern; its fallbacks place the last name
			// first with an empty separator, the reverse of the email defaults.
			String accDomain = config.GetHRNTAccountFormulaDomain();
			String accNameBegin = config.GetHRNTAccountFormulaNameBegin();
			String accNameEnd = config.GetHRNTAccountFormulaNameEnd();
			String accSeparator = config.GetHRNTAccountFormulaSeparator();
			String accFormulaNameEnd = config.GetHRNTAccountFormulaNameEndFunction();
			String accFormulaNameBegin = config.GetHRNTAccountFormulaNameBeginFunction();
			
			accountFormula = new WindowsAccountFormula();
			
			if (accDomain != null)
				accountFormula.Domain = accDomain;
			else
				accountFormula.Domain = "workgroup";
			if (accNameBegin != null)
				accountFormula.NameBegin = accNameBegin;
			else
				accountFormula.NameBegin = "EmployeeLastname";
			if (accSeparator != null)
				accountFormula.Separator = accSeparator;
			else
				accountFormula.Separator = "";
			if (accNameEnd != null)
				accountFormula.NameEnd = accNameEnd;
			else
				accountFormula.NameEnd = "EmployeeFirstname";
			if (accFormulaNameEnd != null)
				accountFormula.FormulaForNameEnd = accFormulaNameEnd;
			else
				accountFormula.FormulaForNameEnd = "full";
			if (accFormulaNameBegin != null)
				accountFormula.FormulaForNameBegin = accFormulaNameBegin;
			else
				accountFormula.FormulaForNameBegin = "full";
			
			
			// Unlike the rates, a null here keeps the current field ID instead of substituting a
			// literal.
			String orgUnitField = config.GetHROrganisationUnitFieldID();
			String sapIDField = config.GetHRSAPIDFieldID();
			String isManagerField = config.GetHRIsManagerFieldID();
			
			if(orgUnitField != null)
				EROC_ORGANIZATION = orgUnitField;
			if(sapIDField != null)
				EROC_SAPID = sapIDField;
			if(isManagerField != null)
				EROC_ISMANAGER = isManagerField;
			
			string xmlLogPath = config.GetHRXMLLogPath();
			if (xmlLogPath != null)
				xmlLogFilePath = xmlLogPath;
			
			
			//Logging
			XmlNode lognode = xmlLog.SelectSingleNode("/ProcessHR/Settings");
			// Recording every effective setting in the Settings node makes each log file show the
			// configuration that run used. Each run builds a new xmlLog, so attribute names never
			// repeat.
			XmlAttribute att = null;
			
			att = xmlLog.CreateAttribute("activateRes");
			att.Value = ActivateResources.ToString();
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("deactivateRes");
			att.Value = DeactivateResources.ToString();
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("includeNTAccount");
			att.Value = includeNTAccount.ToString();
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("orgUnitField");
			att.Value = EROC_ORGANIZATION;
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("sapIDField");
			att.Value = EROC_SAPID;
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("managerField");
			att.Value = EROC_ISMANAGER;
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("logPath");
			att.Value = xmlLogFilePath;
			lognode.Attributes.Append(att);
			
			
			att = xmlLog.CreateAttribute("defaultStdRate");
			att.Value = DefaultStandardRate;
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("defaultOvtRate");
			att.Value = DefaultOvertimeRate;
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("EmailNameBegin");
			att.Value = emailFormula.NameBegin;
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("EmailNameEnd");
			att.Value = emailFormula.NameEnd;
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("EmailSeparator");
			att.Value = emailFormula.Separator;
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("EmailDomain");
			att.Value = emailFormula.Domain;
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("NTAccNameBegin");
			att.Value = accountFormula.NameBegin;
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("NTAccNameEnd");
			att.Value = accountFormula.NameEnd;
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("NTAccNameBeginFunction");
			att.Value = accountFormula.FormulaForNameBegin;
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("NTAccNameEndFunction");
			att.Value = accountFormula.FormulaForNameEnd;
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("NTAccSeparator");
			att.Value = accountFormula.Separator;
			lognode.Attributes.Append(att);
			
			att = xmlLog.CreateAttribute("NTAccDomain");
			att.Value = accountFormula.Domain;
			lognode.Attributes.Append(att);
			
			
			// Read-only lookup under HKEY_LOCAL_MACHINE; a missing key, a missing value or any
			// text other than exactly lower-case "true" (for example "True" or "1") leaves forced
			// deletion off.
			RegistryKey registrykey = Registry.LocalMachine.OpenSubKey(
				"Software\\Microsoft\\Project\\LanteRia\\SAP");
			if(registrykey!=null)
			{
				object forceDelete = registrykey.GetValue("forceDeleteResources");
				if(forceDelete != null)
				{
					if(forceDelete.ToString().Equals("true"))
						forceResourceDelete = true;
					else
						forceResourceDelete = false;
				}
				else
					forceResourceDelete = false;
				// Closed only on the path where the key was opened.
				registrykey.Close();
			}
			else
				forceResourceDelete = false;
		}

		/// <summary>
		/// process all resources
		/// </summary>
		/// <param name="sapResources"> Resource from SAP Resources</param>
		/// <param name="managedResources">	Resource in the system that are managed by SAP
		///	(SAPid matches a resourceValue in the MatrixValue) </param>
		private void ProcessHumanResources(Hashtable sapResources, Project.LanteRia.SAP.HR.Data.HumanResource[] managedResources)
		{
			//3 cases:
			//	1. Create new resources
			//	2. Update/Activate exisiting resources
			//	3. Deactivate obsolte resources
			ArrayList toCreate = new ArrayList();
			// Every incoming resource goes into toCreate or toUpdate or neither; inactive matches
			// may also go into toActivate.
			ArrayList toUpdate = new ArrayList();
			ArrayList toDeActivate = new ArrayList();
			ArrayList toActivate = new ArrayList();


			//Logging
			XmlNode humanResourcesLogNode = xmlLog.SelectSingleNode("/ProcessHR/HumanResources");
			// incount is the number of incoming resources before any were sorted into the lists.
			XmlAttribute attr = xmlLog.CreateAttribute("incount");
			attr.Value = sapResources.Count.ToString();
			humanResourcesLogNode.Attributes.Append(attr);

			// trennen in create und update arrayLists
			IDictionaryEnumerator enumerator = sapResources.GetEnumerator();
			// Each incoming key is matched by a linear scan over managedResources, so the cost
			// grows with incoming count times managed count.
			while(enumerator.MoveNext())
			{
				string theKey = (string)enumerator.Key;
				bool found = false;
				int foundPos = 0;
				if(managedResources != null)		// gibt es evtl nicht
				{
					int tCounts = managedResources.Length;
					for(int i=0;i < tCounts;i++)
					{
						if(managedResources[i] != null)		//safety
						{
							// Exact, case-sensitive comparison. Only the first managed resource
							// with a given ID is matched; a second one with the same ID keeps its
							// deleteFlag and can end up in toDeActivate. SAPEmployeeID is
							// non-empty here because GetMyManagedResources returns only such
							// resources.
							if(managedResources[i].SAPEmployeeID.Equals(theKey))	// auf gleich prüfen
							{
								managedResources[i].deleteFlag = false;	// kann sonst nicht zu deactivate hinzugefügt werden.
								found = true;
								foundPos = i;
								break;
							}
						}
					}
				}

				// A match that is checked out or not writeable is neither updated nor created, so
				// it is left unchanged in this run.
				if(found)
				{
					if(managedResources[foundPos].isWriteable && !(managedResources[foundPos].checkedOut))		// nur activate oder update wenn die ressource nicht ausgecheckt ist
					{
						// The incoming object is what gets written, so it takes the store's UID
						// and current flags from the matched resource.
						Project.LanteRia.SAP.HR.Data.HumanResource res = (Project.LanteRia.SAP.HR.Data.HumanResource)enumerator.Value;
						res.projResourceUID = managedResources[foundPos].projResourceUID;		// get the resource UID
						res.checkedOut = managedResources[foundPos].checkedOut;					// get updated checkOut flag
						res.isWriteable = managedResources[foundPos].isWriteable;				// get the updated rights

						toUpdate.Add(res);
						// An inactive match lands in both toActivate and toUpdate. With activation
						// disabled it is taken back out of toUpdate, so inactive resources are not
						// modified at all.
						if(!managedResources[foundPos].isActive)
						{
							if(activateResources)				// soll man die überhaupt activieren ?
								toActivate.Add(res);
							else
								toUpdate.Remove(res);			// nicht bearbeiten (known bug -> enterprise fields are disabled but editable by ui)
						}

					}
				}
				else
				{
					// Also covers employees whose store record has no EROC_SAPID value, since such
					// records are never in managedResources.
					Project.LanteRia.SAP.HR.Data.HumanResource resourceToCreate = (Project.LanteRia.SAP.HR.Data.HumanResource)enumerator.Value;
					toCreate.Add(resourceToCreate);
				}
			}

			// Only resources whose deleteFlag survived matching, meaning they were writeable,
			// checked in and absent from the incoming data, and that are still active are queued.
			if(deactivateResources && managedResources != null)
			{
				int _count = managedResources.Length;
				for(int i=0; i < _count; i++)
				{
					if(managedResources[i] != null)		// safety
					{
						if(managedResources[i].deleteFlag)
						{
							if(managedResources[i].isActive)	// only deactivate active resources !
								toDeActivate.Add(managedResources[i]);
						}
					}
				}
			}

			try
			{
				// One global checkout spans all four batches; the outer finally checks it in even
				// if a batch throws outside its per-item handling.
				pds.CheckOutResourceGlobal();

				// process activations first
				if(toActivate != null && toActivate.Count > 0)
				{
					XmlNode theRoot = xmlLog.SelectSingleNode("/ProcessHR/HumanResources");		// activate zweig erstellen
					XmlNode activateTree = xmlLog.CreateElement("Activate");
					theRoot.AppendChild(activateTree);

					int tCount = toActivate.Count;
					for(int i = 0 ; i < tCount; i++)
					{
						Project.LanteRia.SAP.HR.Data.HumanResource theResource = (Project.LanteRia.SAP.HR.Data.HumanResource)toActivate[i];
						string resUID = theResource.projResourceUID;
						try
						{
							// A failure is logged as Failed with the exception text, and the loop
							// goes on to the next resource.
							pds.ActivateResource(resUID);

							XmlNode success = xmlLog.CreateElement("Success");
							success.AppendChild(xmlLog.ImportNode(theResource.ToXml(),true));
							activateTree.AppendChild(success);
						}
						catch(Exception e)
						{
							XmlNode failed = xmlLog.CreateElement("Failed");
							XmlNode reason = xmlLog.CreateElement("Reason");

							failed.AppendChild(xmlLog.ImportNode(theResource.ToXml(),true));
							reason.InnerText = e.ToString();
							failed.AppendChild(reason);

							activateTree.AppendChild(failed);
						}
					}
				}

				// then process updates
				if(toUpdate != null && toUpdate.Count > 0)
				{
					XmlNode theRoot = xmlLog.SelectSingleNode("/ProcessHR/HumanResources");
					XmlNode updateTree = xmlLog.CreateElement("Update");
					theRoot.AppendChild(updateTree);

					int tCount = toUpdate.Count;
					for(int i=0; i< tCount ; i++)
					{
						Project.LanteRia.SAP.HR.Data.HumanResource theResource = (Project.LanteRia.SAP.HR.Data.HumanResource)toUpdate[i];
						string resUID = theResource.projResourceUID;
						// Tracks whether the checkout succeeded, so check-in runs only for a
						// resource this loop actually checked out.
						bool checkedOut = false;
						try
						{
							// A failed checkout is logged for this resource alone; the checkout is
							// released in the finally block even when completing or updating fails.
							try
							{
								pds.CheckOutResource(resUID);
								checkedOut = true;
								// Empty rates, email and optionally account are filled before the
								// data is written.
								completeHRData(theResource);
								pds.UpdateResource(theResource,includeNTAccount);

								XmlNode success = xmlLog.CreateElement("Success");

								success.AppendChild(xmlLog.ImportNode(theResource.ToXml(),true));
								updateTree.AppendChild(success);
							}
							catch(Exception e)
							{
								XmlNode failed = xmlLog.CreateElement("Failed");
								XmlNode reason = xmlLog.CreateElement("Reason");

								failed.AppendChild(xmlLog.ImportNode(theResource.ToXml(),true));
								reason.InnerText = e.ToString();
								failed.AppendChild(reason);

								updateTree.AppendChild(failed);
							}

						}
						finally
						{
							if (checkedOut)
								pds.CheckInResource(resUID);
						}
					}
				}

				// then create new resources
				if(toCreate != null && toCreate.Count > 0)
				{
					XmlNode theRoot = xmlLog.SelectSingleNode("/ProcessHR/HumanResources");
					XmlNode createTree = xmlLog.CreateElement("Create");
					theRoot.AppendChild(createTree);

					int tCount = toCreate.Count;
					for(int i = 0 ; i < tCount ; i++)
					{
						Project.LanteRia.SAP.HR.Data.HumanResource theResource = (Project.LanteRia.SAP.HR.Data.HumanResource)toCreate[i];
						string projUID = null;

						try
						{

							// Defaults are filled before creation, so the new resource is created
							// with complete data.
							completeHRData(theResource);

							projUID = pds.CreateResource(theResource,includeNTAccount);
							theResource.projResourceUID = projUID;

							// write the SAP ID into the EROC_SAPID (needed for later identification)
							pds.CheckOutResource(projUID);
							// Storing the employee ID in EROC_SAPID lets the next run's
							// GetMyManagedResources find this resource and match it, instead of
							// creating it again.
							pds.UpdateResourceCodeValueCustomField(projUID,EROC_SAPID,theResource.SAPEmployeeID);

							// Write log
							XmlNode success = xmlLog.CreateElement("Success");
							success.AppendChild(xmlLog.ImportNode(theResource.ToXml(),true));
							createTree.AppendChild(success);
						}
						catch(Exception e)
						{
							XmlNode failed = xmlLog.CreateElement("Failed");
							XmlNode reason = xmlLog.CreateElement("Reason");

							failed.AppendChild(xmlLog.ImportNode(theResource.ToXml(),true));
							reason.InnerText = e.ToString();
							failed.AppendChild(reason);

							createTree.AppendChild(failed);
						}
						finally
						{
							// Check-in is attempted whenever CreateResource returned a UID,
							// including when the checkout or field update after it failed.
							if (projUID != null)
								pds.CheckInResource(projUID);
						}			
					}
				}

				// then deactivate removed resources
				if(toDeActivate != null && toDeActivate.Count > 0)
				{
					XmlNode theRoot = xmlLog.SelectSingleNode("/ProcessHR/HumanResources");
					XmlNode deActivateTree = xmlLog.CreateElement("Deactivate");
					theRoot.AppendChild(deActivateTree);

					int tCount = toDeActivate.Count;
					for(int i = 0 ; i < tCount; i++)
					{
						Project.LanteRia.SAP.HR.Data.HumanResource theResource = (Project.LanteRia.SAP.HR.Data.HumanResource)toDeActivate[i];
						string resUID = theResource.projResourceUID;
						try
						{
							// With forced deletion on, obsolete resources are removed via
							// DeleteResource instead of being deactivated.
							if(forceResourceDelete)
								pds.DeleteResource(resUID,"Forced");
							else
								pds.DeactivateResource(resUID);

							XmlNode success = xmlLog.CreateElement("Success");

							success.AppendChild(xmlLog.ImportNode(theResource.ToXml(),true));
							deActivateTree.AppendChild(success);
						}
						catch(Exception e)
						{
							XmlNode failed = xmlLog.CreateElement("Failed");
							XmlNode reason = xmlLog.CreateElement("Reason");

							failed.AppendChild(xmlLog.ImportNode(theResource.ToXml(),true));
							reason.InnerText = e.ToString();
							failed.AppendChild(reason);

							deActivateTree.AppendChild(failed);
						}
					}
				}
			}
			finally
			{
				pds.CheckInResourceGlobal();
			}
		}
		
		/// <summary>
		/// process all resourcemappings
		/// </summary>
		/// <param name="mappings">Hashtable of ResourceMapping</param>
		/// <param name="managedResources">Array of Resources</param>
		private void ProcessMappings(Hashtable mappings,Project.LanteRia.SAP.HR.Data.HumanResource[] managedResources)
		{
			// Returns without writing anything to the ResourceMapping log section.
			if(mappings == null || mappings.Count <= 0) 
				return;

			if(managedResources == null) 
				return;

			XmlNode mappingsEntry = xmlLog.SelectSingleNode("/ProcessHR/ResourceMapping");

			try
			{
				pds.CheckOutResourceGlobal();

				// The result is keyed by field ID; the entry for EROC_ORGANIZATION is itself a
				// table from code value to its text.
				Hashtable resourceCodeValues = pds.GetEnterpriseOutlineCodeValues(CODETYPE_RESOURCE);

				//no resource code values
				if(resourceCodeValues == null)
				{
					// These early returns sit outside the inner try/finally, so each releases the
					// global checkout itself.
					pds.CheckInResourceGlobal();
					return;
				}

				Hashtable outline = (Hashtable)resourceCodeValues[EROC_ORGANIZATION];
				//organizational EROC does not exist
				if(outline == null)
				{
					pds.CheckInResourceGlobal();
					return;
				}

				try
				{
					int count = managedResources.Length;
					for(int i=0;i<count;i++)
					{
						// Iterates managed resources rather than mappings, so a mapping whose
						// employee ID has no managed resource is ignored.
						Project.LanteRia.SAP.HR.Data.HumanResource res = managedResources[i];

						//Resource is checked in and writeable
						if(res != null && res.isWriteable && !(res.checkedOut))  
						{
							// A resource without a mapping entry is left unchanged and not logged.
							Project.LanteRia.SAP.HR.Data.ResourceMapping resMapping = (Project.LanteRia.SAP.HR.Data.ResourceMapping)mappings[res.SAPEmployeeID];

							string orgUnitCodeValue = null;

							// Find orgUnitID
							if(resMapping != null)
							{
								// iterate trough the outline and find the corresponding orgunit ValueName/ValueID
								IDictionaryEnumerator tenum = outline.GetEnumerator();
								while(tenum.MoveNext())
								{
									// Prefix match against the outline text, taking the first hit
									// in Hashtable order, which is unspecified. With orgUnitID
									// "10" and entries whose text starts with "10" and with "100",
									// either one may be chosen.
									if(tenum.Value.ToString().StartsWith(resMapping.orgUnitID))
									{
										orgUnitCodeValue = (string)tenum.Key;
										break;
									}
								}

								if(orgUnitCodeValue != null)
								{
									try
									{
										// The finally block checks the resource in even when this
										// checkout fails.
										pds.CheckOutResource(res.projResourceUID);

										// Write EROC Node
										pds.UpdateEnterpriseResourceOutlineCodeValue(res.projResourceUID,
											EROC_ORGANIZATION,
											orgUnitCodeValue);

										// Write EROC IsManager field
										pds.UpdateResourceCodeValueCustomField(res.projResourceUID,
											EROC_ISMANAGER,
											resMapping.isManager.ToString());

										// Write log entry
										XmlNode success = xmlLog.CreateElement("Success");
										success.AppendChild(xmlLog.ImportNode(resMapping.ToXml(),true));
										mappingsEntry.AppendChild(success);
									}
									catch(Exception e)
									{
										XmlNode failed = xmlLog.CreateElement("Failed");
										XmlNode reason = xmlLog.CreateElement("Reason");

										failed.AppendChild(xmlLog.ImportNode(resMapping.ToXml(),true));
										reason.InnerText = e.ToString();
										failed.AppendChild(reason);

										mappingsEntry.AppendChild(failed);
									}
									finally
									{
										pds.CheckInResource (res.projResourceUID);
									}

								}
								else
								{
									// A mapping whose unit is not found in the outline is logged
									// as Failed and no field is written.
									XmlNode failed = xmlLog.CreateElement("Failed");
									XmlNode reason = xmlLog.CreateElement("Reason");

									failed.AppendChild(xmlLog.ImportNode(resMapping.ToXml(),true));
									reason.InnerText = "The organisation unit can't be retrieved !";
									failed.AppendChild(reason);

									mappingsEntry.AppendChild(failed);
								} // orgUnitCodeValue != null
							} // resMapping != null
						} // res != null
					} // for-loop
				} // try
				finally
				{
					pds.CheckInResourceGlobal();
				}
			}
			catch(Exception e)
			{
				// Failures of the global checkout or of reading code values are logged and
				// swallowed, so the run carries on to the log-writing step instead of rethrowing.
				XmlNode error = xmlLog.CreateElement("Error");
				error.InnerText = e.ToString();

				mappingsEntry.AppendChild(error);
			}
		}

		/// <summary>
		/// process the OrganizationStructure
		/// </summary>
		/// <param name="orgRoot">The organization root unit</param>
		private void ProcessOrgStructure(OrganizationUnit orgRoot)
		{
			// Runs before ProcessMappings in ProcessHRData, so the mapping phase reads the outline
			// this method has just written.
			if(orgRoot == null) 
				return;

			XmlNode orgStructureEntry = xmlLog.SelectSingleNode("/ProcessHR/OrganizationStructure");

			string structureAsXML = null;
			try
			{
				// The inner finally releases the global checkout; the outer catch logs failures of
				// the checkout or check-in calls themselves.
				pds.CheckOutGlobal();
				try
				{
					// The whole tree is sent in one UpdateEnterpriseOutlineCodeValues call, so it
					// succeeds or fails as a unit and is logged once.
					structureAsXML = GetNodeStructureAsXML(orgRoot);

					pds.UpdateEnterpriseOutlineCodeValues(EROC_ORGANIZATION,structureAsXML);

					XmlNode success = xmlLog.CreateElement("Success");
					success.AppendChild(xmlLog.ImportNode(orgRoot.ToXml(),true));
					orgStructureEntry.AppendChild(success);
				}
				catch(Exception e)
				{
					XmlNode failed = xmlLog.CreateElement("Failed");
					XmlNode reason = xmlLog.CreateElement("Reason");

					failed.AppendChild(xmlLog.ImportNode(orgRoot.ToXml(),true));
					reason.InnerText = e.ToString();
					failed.AppendChild(reason);

					orgStructureEntry.AppendChild(failed);
				}
				finally
				{
					pds.CheckInGlobal();
				}
			}
			catch(Exception e)
			{
				XmlNode error = xmlLog.CreateElement("Error");
				error.InnerText = e.ToString();

				orgStructureEntry.AppendChild(error);
			}
		}
       
		/// <summary>
		/// Recursive depth-first serialization with text escaped via SecurityElement.Escape. A root
		/// with ID "1", text "A&amp;B" and one child with ID "2", text "C" gives
		/// &lt;Node&gt;&lt;Description&gt;A&amp;amp;B&lt;/Description&gt;&lt;Value&gt;1&lt;/Value&gt;&lt;Nodes&gt;&lt;Node&gt;&lt;Description&gt;C&lt;/Description&gt;&lt;Value&gt;2&lt;/Value&gt;&lt;/Node&gt;&lt;/Nodes&gt;&lt;/Node&gt;.
		/// A null child adds nothing, and a unit without children has no Nodes element.
		/// </summary>
		public string GetNodeStructureAsXML(OrganizationUnit unit)
     		{
			if(unit == null)
				return "";

			StringBuilder str= new StringBuilder();
			str.Append("<Node>");
			str.Append("<Description>" + SecurityElement.Escape(unit.orgUnitText) + "</Description>");
			str.Append("<Value>" + SecurityElement.Escape(unit.orgUnitID) + "</Value>");

			OrganizationUnit[] childs = unit.GetChilds();

			if(childs != null && childs.Length > 0)
			{
				str.Append("<Nodes>");
				int count = childs.Length;
				for(int i=0;i < count; i++)
				{
					str.Append(GetNodeStructureAsXML(childs[i]));
				}
				str.Append("</Nodes>");
			}
			str.Append("</Node>");
			return str.ToString();
		}

		/// <summary>
		/// Get all managed ressource from the project server
		/// </summary>
		/// <param name="logNode">Xml Node to write the log</param>
		/// <returns>ResourceInfo array</returns>
		private Project.LanteRia.SAP.HR.Data.HumanResource[] GetMyManagedResources(XmlNode logNode)
		{
			// Each fetched resource gets its SAPEmployeeID from its EROC_SAPID field value, which
			// replaces the returned ID only when it is non-empty.
			Project.LanteRia.SAP.HR.Data.HumanResource[] resources = pds.GetResources();
			// Starting at -1 keeps the filtering loop from running when GetResources returned
			// null.
			int tCount = -1;

			if(resources != null)
			{
				tCount = resources.Length;
				for ( int i = 0 ; i < tCount ; i++)
				{	
					// Try SAPUID
					string prUID = resources[i].projResourceUID;			// get the resouce project unique ID
					if (prUID != null)
					{
						Hashtable resCodeValues = pds.GetResourceCodeValues(prUID);		// get matrix values
						if(resCodeValues != null)
						{
							string _SAPID = (string)resCodeValues[EROC_SAPID];
							if( _SAPID != null && _SAPID.Length > 0)
								resources[i].SAPEmployeeID = _SAPID;				// try to get the SAPEmployeeID from the matrix Values
						}
					}
				}
			}

			ArrayList returnList = new ArrayList();
			// Resources without an employee ID are logged as Skipped and dropped. Those with an ID
			// are always returned, but only writeable, checked-in ones get deleteFlag set; the
			// rest are logged as Skipped yet still returned, so ProcessHumanResources matches them
			// and does not create duplicates.
			for( int i = 0 ; i < tCount ; i++)
				if(resources[i] != null)
					if(resources[i].SAPEmployeeID !=null && resources[i].SAPEmployeeID.Length >0)	// has e valid SAPEmployeeID
					{
						if(resources[i].isWriteable && !(resources[i].checkedOut))      // Resource may be edited and not checked out
							resources[i].deleteFlag = true;								// Activate deactivation
						else
						{
							//Log	
							XmlNode itemSkipped = xmlLog.CreateElement("Skipped");
							itemSkipped.AppendChild(xmlLog.ImportNode(resources[i].ToXml(),true));
							XmlNode Reason = xmlLog.CreateElement("Reason");
							Reason.InnerText = "Resource is checked out or not writeable !";
							itemSkipped.AppendChild(Reason);
							if(logNode!=null)
								logNode.AppendChild(itemSkipped);
						} 
						returnList.Add(resources[i]);				// Add to read SAP IDs
					}
					else
					{
						//Log	
						XmlNode itemSkipped= xmlLog.CreateElement("Skipped");
						itemSkipped.AppendChild(xmlLog.ImportNode(resources[i].ToXml(),true));
						XmlNode Reason = xmlLog.CreateElement("Reason");
						Reason.InnerText = "Resource has no valid SAP ID !";
						itemSkipped.AppendChild(Reason);
						if(logNode!=null)
							logNode.AppendChild(itemSkipped);
					}

			// Null instead of an empty array; both callers and ProcessMappings treat null as
			// having no managed resources.
			if(returnList.Count == 0)
				return null;

			return (Project.LanteRia.SAP.HR.Data.HumanResource[])returnList.ToArray(typeof(Project.LanteRia.SAP.HR.Data.HumanResource));
		}

		/// <summary>
		/// Complete unset values
		/// </summary>
		/// <param name="hr">the HumanResource to complete</param>
		private void completeHRData(Project.LanteRia.SAP.HR.Data.HumanResource hr)
		{
			// Fills only empty values, so data from the payload is never overwritten. A null or
			// empty StandardRate, for example, takes defaultStandardRate, which is "50" when no
			// rate is configured.
			if(hr == null)
				throw new ArgumentNullException("hr");

			if(hr.StandardRate == null || hr.StandardRate.Length == 0)
				hr.StandardRate = defaultStandardRate;
			if(hr.OvertimeRate == null || hr.OvertimeRate.Length == 0)
				hr.OvertimeRate = defaultOvertimeRate;
			// Email and account are derived from the resource's own data by the formulas
			// DoConfiguration built for this run.
			if(hr.email == null || hr.email.Length == 0)
				hr.email = emailFormula.getEmail(hr);
			if(includeNTAccount)
				if(hr.windowsAccount == null || hr.windowsAccount.Length == 0)
					hr.windowsAccount = accountFormula.getNTAccount(hr);
		}


		#endregion
	}
}
