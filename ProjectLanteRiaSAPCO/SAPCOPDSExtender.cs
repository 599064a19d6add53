/*
 * Answers COM XML requests from Project Server and, for the ProjectCreateSAP command, turns an SAP
 * request into project data calls. XMLRequestEx screens the request through the Extender base and
 * dispatches by Command. ProjectCreateSAP then loads the configuration, builds the logger, parses
 * the XML, converts it with ConvertToMSP, sends it through PDSCall and returns either the PDS
 * Result XML or an error reply with a numeric code. The configuration and log fields are shared by
 * every private method and are set per request. InitConfiguration must run before the logger is
 * built, and ShutDownConfiguration runs last.
 */
namespace Project.LanteRia.SAP.CO
{
	using System;
	using System.Xml;
	using System.Runtime.InteropServices;

	/// <summary>
	/// A fixed GUID keeps the COM registration stable; AutoDual exposes the public methods to late
	/// and early-bound COM clients.
	/// </summary>
	[Guid("a9a01606-c2ee-4ad7-9cb2-3ca1086703e4")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public class SAPCOPDSExtender: Extender
	{
		private const string className = "SAPCOPDSExtender.";
		private Configuration configuration;
		/// <summary>
		/// This field stays null until ProjectCreateSAP builds the logger. ConvertToMSP, pdsCall,
		/// ShutDownConfiguration and saveXmlNode all write to it, so they rely on that step having
		/// run.
		/// </summary>
		private EventLogging log = null;

		public SAPCOPDSExtender()
		{
			
		}
		//COM-Methode 
		[ComVisible(true)]
		public string XMLRequestEx(string sXML, string sPDSInfoEx, ref short nHandled)
		{

			//Request
			try 
			{
				// An exception thrown while screening the request is not reported as an error
				// status. It becomes an Error element passed to Reply.
				if(IsRequestError(sXML, sPDSInfoEx, ref nHandled))
				{
					return ReplyInvalidRequestError();
				}
			} 
			catch(System.Exception projectServerException)
			{
				return Reply("<Error> SAPCOPDSExtender..XMLRequestEx: " + projectServerException.Message + " </Error>");
			}

			try
			{
				// Only one command name is handled. Any other command falls through to
				// ReplyUnknownRequestError, which receives nHandled by reference.
				switch(Command)
				{
					case "ProjectCreateSAP":
						return ProjectCreateSAP(sXML, PDSConnect);
				}
				return ReplyUnknownRequestError(ref nHandled);
			}
			catch(System.ApplicationException appEx)
			{
				// For an ApplicationException the first code is STATUS_UNKNOWN_REQUEST and the
				// last is STATUS_INVALID_REQUEST. Any other exception uses STATUS_UNKNOWN_REQUEST
				// in both places.
				return ReplyError(STATUS_UNKNOWN_REQUEST, "SAPCOPDSExtender..XMLRequestEx: Application exception " + appEx.Message, STATUS_INVALID_REQUEST);
			}
			catch(Exception ex)
			{
				return ReplyError(STATUS_UNKNOWN_REQUEST, "SAPCOPDSExtender..XMLRequestEx: " + ex.Message, STATUS_UNKNOWN_REQUEST);
			}
		}

		/// <summary>
		/// Error codes: 10800 config, 10900 event log, 10100 conversion, 10200 PDS call, 10000
		/// other. On success the raw Result XML is returned, not wrapped in a Reply.
		/// </summary>
		public string ProjectCreateSAP(string sXML, string sConnect)
		{
			XmlNode xMSP = null;
			XmlNode resultNode = null;
			//Initialize Configuration and Logger

			try
			{
				// Configuration is loaded on each request and unloaded in the finally block.
				InitConfiguration();
			}
			catch(Exception ex)
			{
				// Returning here skips ShutDownConfiguration, because the finally block belongs
				// only to the later try block. The same holds for the 10900 return below.
				return ReplyError(10800, "Configuration can not be initialized!!!!! " + ex.Message, 10800);//Initconfiguration
			}

			try
			{
				log = new EventLogging();
				log.EventLogName = configuration.GetConfigCOLoggingName();
			}
			catch(Exception ex)
			{
				return ReplyError(10900, "Eventlog can not be initialized!!!!! " + ex.Message, 10900);
			}

			// Transform XMLData
			try
			{
				XmlDocument docSAP = new System.Xml.XmlDocument();
				// With no resolver, external DTDs and entities named in the request are not
				// fetched while it loads.
				docSAP.XmlResolver = null;
				docSAP.LoadXml(sXML);
					
				// The root name comparison is case-sensitive, so a root named "request" takes the
				// 10000 branch.
				if(docSAP.DocumentElement.Name.Equals("Request"))
				{

					xMSP = docSAP.DocumentElement;
					try
					{
						xMSP = ConvertToMSP(xMSP);
					}
					catch(Exception ex)
					{
						log.WriteLogEntry ("SAPCOPDSExtender.SAPCOPDSExtender..projectCreateSAP: " + xMSP.OuterXml, System.Diagnostics.EventLogEntryType.Error);
						return ReplyError(10100, "Error in conversion SAP-Xml to MSP-Xml " + ex.Message, 10100); //Convert
					}

					try
					{				
						resultNode = pdsCall(xMSP, SOAPRequestCookie);
					}
					catch(Exception ex)
					{
						log.WriteLogEntry ("SAPCOPDSExtender.SAPCOPDSExtender..projectCreateSAP: " + xMSP.OuterXml, System.Diagnostics.EventLogEntryType.Error);
						// The stack trace of the failure is included in the reply text as well as
						// the message.
						return ReplyError(10200, "Error in PDSCall " + ex.Message + ", " + ex.StackTrace, 10200);
					}
							
					return resultNode.OuterXml;
						
				}
				else
				{
					log.WriteLogEntry ("SAPCOPDSExtender.SAPCOPDSExtender..projectCreateSAP: Root Tag is not a request tag.", System.Diagnostics.EventLogEntryType.Warning);
					xMSP = null;
					return ReplyError(10000, "Error in processing Data Root Tag is not a request tag.", 10000);
				}
			}
			catch(System.ApplicationException appEx)
			{
				// An ApplicationException is rethrown here, to be caught in XMLRequestEx.
				// ShutDownConfiguration still runs first.
				throw appEx;
			}
			catch(Exception ex)
			{
				// xMSP is still null if LoadXml failed; the request text is logged then.
				log.WriteLogEntry ("SAPCOPDSExtender.SAPCOPDSExtender..projectCreateSAP: " + (xMSP == null ? sXML : xMSP.OuterXml), System.Diagnostics.EventLogEntryType.Error);
				return ReplyError(10000, "Error in processing Data " + ex.Message, 10000); 
			}
			finally
			{
				ShutDownConfiguration();
			}
		}

		/// <summary>
		/// A schema path is required: an empty path fails with an ApplicationException and no
		/// conversion takes place.
		/// </summary>
		private XmlNode ConvertToMSP(XmlNode xNode)
		{
			ConverterFactory cFactory;
			Converter converter;
			try
			{
				XmlConversion myValidator = new XmlConversion();

				// If this returns null, Equals throws a NullReferenceException. The catch below
				// turns that into the Converter Error ApplicationException.
				string sapSchemaPath = configuration.GetConfigSAPSchemaFilePath();

				//check whether schema is defined in config.xml 
				if(!sapSchemaPath.Equals(""))
				{
					if(!myValidator.validateXmlToSchema(xNode, sapSchemaPath)) //Validation: false, wenn die Schema-Validierung auf Grund des Request scheitert
					{
						log.WriteLogEntry("SAPCOPDSExtender.SAPCOPDSExtender.ConvertToMSP: Validation failed! Request is not schema conform", System.Diagnostics.EventLogEntryType.Error);			
						throw new System.ApplicationException("SAPCOPDSExtender.ConvertToMSP: SAPXml Validation failed");
					}

					// The project element check only warns. A present but childless element still
					// converts, and a missing element gives no warning at all.
					string sapProjectTagName = configuration.GetSAPProjectTagName();

					//Check whether Project is provided
					if((xNode.SelectSingleNode("descendant::" + sapProjectTagName) != null) && (!xNode.SelectSingleNode("descendant::" + sapProjectTagName).HasChildNodes))
						log.WriteLogEntry("SAPCOPDSExtender.SAPCOPDSExtender.ConvertToMSP: No project defined!! PROJECT_DEFINITION_DATA is empty! An empty project is created!", System.Diagnostics.EventLogEntryType.Warning);
					//Produce CO or PS Request
					cFactory = new SAPConverterFactory();
					// The factory picks the converter from the request node. Only the Request
					// direction is used, and its output becomes the node that pdsCall sends.
					converter = cFactory.CreateProjectCreateConverter(xNode);
					xNode=converter.Request(xNode);
											
					return xNode;
				}
				
				log.WriteLogEntry("SAPCOPDSExtender.SAPCOPDSExtender..ConvertToMSP: Can't validate request. SAP schema file missing or not definied", System.Diagnostics.EventLogEntryType.Error);		
				throw new System.ApplicationException("SAPCOPDSExtender..ConvertToMSP: Can't validate request. SAP schema file missing or not definied");
			}
			catch(System.ApplicationException appEx)
			{
				// The schema-path and validation failures above pass through unchanged. Every
				// other exception is logged and wrapped under the Converter Error prefix.
				throw appEx;
			}
			catch(Exception ex)
			{
				log.WriteLogEntry ("SAPCOPDSExtender.SAPCOPDSExtender..convertToMSP: Converter Error: " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
				throw new System.ApplicationException("SAPCOPDSExtender.SAPCOPDSExtender..convertToMSP: Converter Error: " + ex.Message);
			}
			finally
			{
				cFactory = null;
				converter = null;
			}
		}

		private void InitConfiguration()
		{
			try
			{
				configuration = new Configuration();
				configuration.Reload();
			}
			catch(System.ApplicationException appEx)
			{
				throw appEx;
			}
			catch(Exception ex)
			{
				// The new exception carries ex.InnerException, not ex itself, so only ex.Message
				// is kept from ex.
				throw new System.ApplicationException("SAPCOPDSExtender..initConfiguration: " + ex.Message, ex.InnerException);
			}
		}

		private void ShutDownConfiguration()
		{
			try
			{
				// Uses log as well, so this assumes the logger was built; a failed log
				// initialisation can make it throw.
				configuration.Unload();
				// The unload is logged at Information level. Failures other than
				// ApplicationException are only logged, so they never replace the reply already
				// chosen by ProjectCreateSAP.
				log.WriteLogEntry("SAPCOPDSExtender.SAPCOPDSExtender..shutDownConfiguration: Configuration unload", System.Diagnostics.EventLogEntryType.Information);
			}
			catch(System.ApplicationException appEx)
			{
				throw appEx;
			}
			catch(Exception ex)
			{
				log.WriteLogEntry("SAPCOPDSExtender.SAPCOPDSExtender..shutDownConfiguration: Error " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
			}
		}

		private XmlNode pdsCall(XmlNode xNode, string sCookie)
		{
			try
			{
				PDSCall pdsCall = new PDSCall();
				
				// The request is logged here in full because PdsCall moves its ProjectCreate and
				// field-update elements out of the source tree.
				log.WriteLogEntry("SAPCOPDSExtender.SAPCOPDSExtender..pdsCall: PDS call with: " + xNode.OuterXml, System.Diagnostics.EventLogEntryType.Information);
				
				// After this call xNode is the Result element holding one reply per PDS call, not
				// the request.
				xNode = pdsCall.PdsCall(xNode, sCookie, configuration.GetConfigProjectServerURL());
				
				log.WriteLogEntry("SAPCOPDSExtender.SAPCOPDSExtender..pdsCall: PDS call result: " + xNode.OuterXml , System.Diagnostics.EventLogEntryType.Information);				
				return xNode;
			}
			catch(System.ApplicationException appEx)
			{
				throw appEx;
			}
			catch(Exception ex)
			{
				log.WriteLogEntry("SAPCOPDSExtender.SAPCOPDSExtender..pdsCall: Error", System.Diagnostics.EventLogEntryType.Error);
				// As in InitConfiguration, only the message and the inner exception of ex are
				// carried into the ApplicationException.
				throw new System.ApplicationException("SAPCOPDSExtender..pdsCall: " + ex.Message, ex.InnerException);
			}
		}

		/// <summary>
		/// Writes the node's OuterXml to sPath, overwriting any existing file, and then logs the
		/// node name and the path.
		/// </summary>
		private void saveXmlNode(XmlNode xSave, string sPath)
		{
			try
			{
				System.IO.StreamWriter sw = new System.IO.StreamWriter(sPath);
				sw.Write(xSave.OuterXml);
				sw.Flush();
				sw.Close();
				log.WriteLogEntry("SAPCOPDSExtender.SAPCOPDSExtender..saveXmlNode: XmlNode saved: " + xSave.Name + " to: " + sPath, System.Diagnostics.EventLogEntryType.Information);
			}
			
			catch(System.ApplicationException appEx)
			{
				throw appEx;
			}
			catch(Exception ex)
			{
				log.WriteLogEntry("SAPCOPDSExtender.SAPCOPDSExtender..saveXmlNode: Error " + ex.Message , System.Diagnostics.EventLogEntryType.Warning);
				// This rethrows a plain Exception, not an ApplicationException, with the stack
				// trace appended to the message.
				throw new Exception("SAPCOPDSExtender..saveXmlNode: " + ex.Message + " / " + ex.StackTrace, ex.InnerException);
			}
		}

	}
}
