/*
 * Sends the ProjectCreate and EnterpriseCustomFieldValueUpdate elements found in an XML node, one
 * at a time, to a PDS web service and gathers the replies under a Result element. PdsCall sets up
 * the service proxy and stores the cookie, CallPDS loops over the elements, and SoapCallMSP makes
 * each call with that cookie. Exceptions other than ApplicationException are logged and rethrown
 * wrapped in an ApplicationException.
 */
namespace Project.LanteRia.SAP.CO
{
	using System;
	using System.Xml;

	public class PDSCall
	{
		private const string className = "PDSCall";
		private global::SAPCOPDSExtender.PDSService.PDS myMSP;
		private string sCookie ="";

		private EventLogging log = new Project.LanteRia.SAP.EventLogging();
		private Configuration config = new Project.LanteRia.SAP.Configuration();

		public PDSCall()
		{
			log.EventLogName = config.GetConfigCOLoggingName();
		}

		public XmlNode PdsCall(XmlNode xNode, string requestCookie, string projectServerURL)
		{
			try
			{
				myMSP = new global::SAPCOPDSExtender.PDSService.PDS();
				sCookie = requestCookie;
				myMSP.Timeout = 600000;
				// Adds a missing trailing slash, so a base ending in "server" or "server/" both
				// yield "server/pds.wsdl".
				if(!projectServerURL.EndsWith("/"))
					projectServerURL += "/";
				myMSP.Url = projectServerURL + "pds.wsdl";
				myMSP.Credentials =	System.Net.CredentialCache.DefaultCredentials;
				xNode = CallPDS(xNode);
				return xNode;
			}
			catch(System.ApplicationException appEx)
			{
				throw appEx;
			}
			catch(Exception ex)
			{
				log.WriteLogEntry("SAPCOPDSExtender.PDSCallCallPDS:" + ex.Message, System.Diagnostics.EventLogEntryType.Error);
				throw new System.ApplicationException("SAPCOPDSExtender.PDSCallPdsCall:" + ex.Message);
			}
			finally
			{
			}
		}

		private XmlNode CallPDS(XmlNode xNode)
		{
			try
			{
				string strRequest = "";
				string strReply = "";
				// The wrapper lives in the input's own document, so AppendChild below moves each
				// found element out of xNode into it; the input is changed by the call.
				XmlNode xRequestNode = xNode.OwnerDocument.CreateNode(XmlNodeType.Element, "Request", "");
				XmlNodeList nodeList;
				XmlDocument resultDoc = new XmlDocument();
				XmlNode resultElement = resultDoc.CreateNode(XmlNodeType.Element, "Result", "");

				// All ProjectCreate elements are sent before any EnterpriseCustomFieldValueUpdate;
				// e.g. one of the first and two of the second make three calls, and Result holds
				// the three reply roots in that order.
				string[] PDSCalls = {"ProjectCreate", "EnterpriseCustomFieldValueUpdate"};
				foreach(string name in PDSCalls)
				{
					nodeList = xNode.SelectNodes("descendant::*[name(.) = '" + name + "']");
					foreach(XmlNode xChildNode in nodeList)
					{
						// Clears the previous element so each request carries exactly one command.
						xRequestNode.RemoveAll();
						xRequestNode.AppendChild(xChildNode);
			
						strRequest = xRequestNode.OuterXml;
						strReply = SoapCallMSP(strRequest);
						resultDoc.Load(new System.IO.StringReader(strReply));

						// A ProjectCreate reply whose STATUS is not "0" is logged and returned at
						// once, so no later call runs; a reply without STATUS throws and ends in
						// the general catch.
						if(name.Equals("ProjectCreate") && !resultDoc.SelectSingleNode("descendant::STATUS").InnerXml.Equals("0"))
						{
							log.WriteLogEntry ( "SAPCOPDSExtender.PDSCall.CallPDS: Error from PDS " + resultDoc.OuterXml, System.Diagnostics.EventLogEntryType.Error );
							resultElement.AppendChild(resultDoc.DocumentElement.CloneNode(true));
							return resultElement;
						}
						resultElement.AppendChild(resultDoc.DocumentElement.CloneNode(true));
					}
					xRequestNode.RemoveAll();
					strRequest = "";
				}

				return resultElement;
			}
			catch(System.ApplicationException appEx)
			{
				throw appEx;
			}
			catch(Exception ex)
			{
				log.WriteLogEntry("SAPCOPDSExtender.PDSCallCallPDS:" + ex.Message, System.Diagnostics.EventLogEntryType.Error);
				throw new System.ApplicationException("SAPCOPDSExtender.PDSCallCallPDS:" + ex.Message);
			}
			finally
			{
			}
		}

		private string SoapCallMSP(string myRequest)
		{
			string result = "";
			try
			{
				result = myMSP.SoapXMLRequest(sCookie, myRequest);
				return result;
			}
			catch(System.ApplicationException appEx)
			{
				throw appEx;
			}
			catch(Exception ex)
			{
				log.WriteLogEntry ("SAPCOPDSExtender.PDSCallSoapCallMSP:Soap Call failed " + ex.Message , System.Diagnostics.EventLogEntryType.Error);
				throw new System.ApplicationException("SAPCOPDSExtender.PDSCallSoapCallMSP:Soap Call failed Result: " +result + "; " + ex.Message);
			}
			finally
			{
			}
		}
	}
}
