/*
 * Sends XML request strings to a PDS web service through SoapXMLRequest and turns the replies into
 * status codes or small XML lists. ServerLogon must run first, because it creates the proxy and
 * reads the security cookie that every later request carries. CreateProject stores the new
 * project's ID in a field. AddTasks, AddResources and SetOutlineCodes then change that project,
 * each one wrapped in a check-out and a check-in. The list methods rebuild the server reply into
 * their own elements, each holding a UID, an escaped Name and an empty element named K followed by
 * the UID.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;

namespace PDSInterface
{
	public class PDSAccess
	{
		/// <summary>
		/// Read from the body of the logon reply by ServerLogon and passed as the first argument of
		/// every SOAP request.
		/// </summary>
		private string secCookie;
		/// <summary>
		/// Created only in ServerLogon, so calling any request method before a logon fails with a
		/// NullReferenceException.
		/// </summary>
		private PDSInterface.PDSService.PDS pdsConnect;
		/// <summary>
		/// Set by CreateProject only when the server answers STATUS 0. The check-out, task,
		/// resource and outline-code methods all act on this project, so a CreateProject call must
		/// succeed before them.
		/// </summary>
		private string projectID;

		public PDSAccess()
		{
		}

		/**
		 * ServerLogon
		 * Logs on to a server 
		 * returns -1 for logon error, -2 for disallowed connection error
		 */
		public string ServerLogon(string strURL)
		{
			// A new proxy is made on each logon and pointed at the base URL plus PDS.WSDL. The
			// base must not end in a slash, or the path gets a double slash.
			pdsConnect = new PDSInterface.PDSService.PDS();
			pdsConnect.Url = strURL + "/PDS.WSDL";
			strURL = strURL + "/LgnIntAu.asp";
			
			// Create a new HttpWebRequest object for the specified resource.
			HttpWebRequest pdsLogonRequest = (HttpWebRequest)WebRequest.Create(strURL);

			// Gives the request a place to keep any cookies the logon page sets. The container is
			// dropped when the method returns, and later calls rely on the cookie text in the
			// reply body instead.
			CookieContainer cookies = new CookieContainer();
			pdsLogonRequest.CookieContainer = cookies;

			// Log on with the default credentials of this application.
			pdsLogonRequest.Credentials = CredentialCache.DefaultCredentials;
      
			try 
			{
				// Send the request and get a response.
				HttpWebResponse webResponse = (HttpWebResponse)pdsLogonRequest.GetResponse();
          
				// Load the server response into an XmlDocument.
				XmlDocument xDoc = new XmlDocument();
				// The logon page must answer with XML. A reply that does not parse throws an
				// XmlException, and only WebException is caught below.
				xDoc.Load(webResponse.GetResponseStream());
				// Close the response.
				webResponse.Close();
          
				// Get the 'Security Cookie' from the reponse server.
				XmlNode cookieNode = xDoc.SelectSingleNode("Reply/Cookie");
				// If the reply has no Reply/Cookie node, cookieNode is null and the exception from
				// reading InnerText reaches the caller.
				secCookie = cookieNode.InnerText;
              
				Console.WriteLine(secCookie);
				// A cookie shorter than 10 characters, including an empty one, counts as a refused
				// logon and gives -1. The proxy's credentials are then never set.
				if (secCookie.Length < 10)
				{
					return "-1";
				}
			}
			catch (System.Net.WebException)
			{
				// Any failure of the HTTP logon request, such as a refused or unauthorised
				// connection, becomes -2.
				return "-2";
			}

			// Set connection authentication.
			pdsConnect.Credentials = CredentialCache.DefaultCredentials;			
			// Both secCookie and pdsConnect are now ready for the request methods.
			return "0";
		}

		public string PDSDiag()
		{
			string requestResult;
			// Returns the raw PDSInfo reply unchanged, with no parsing and no status check.
			string diagRequest = "<Request><PDSInfo/></Request>";

			requestResult = pdsConnect.SoapXMLRequest(secCookie, diagRequest);
			return requestResult;
		}

		public string ProjData()
		{
			string requestResult;
			// Always asks for ProjectID 1; the projectID field plays no part here. The reply goes
			// through PrettyPrint, so the Reply wrapper is dropped and its children come back
			// indented.
			string projDataRequest = "<Request><ProjectData><ProjectID>1</ProjectID></ProjectData></Request>";

			requestResult = pdsConnect.SoapXMLRequest(secCookie, projDataRequest);
			return PrettyPrint(requestResult);
		}

		/**
		 * GetTemplateNames
		 * Gets the template names from the server
		 */
		public string GetTemplateNames()
		{
			string requestResult;
			string statRequest = "<Request><ProjectsStatus>" +
				"<ProjectType>1</ProjectType>" +
				"</ProjectsStatus></Request>";

			// In each returned Project, the first child is read as its UID and the second as its
			// name, so the child order of the reply matters.
			requestResult = pdsConnect.SoapXMLRequest(secCookie, statRequest);
			XmlDocument resultDoc = new XmlDocument();
			resultDoc.LoadXml(requestResult);

			//Select UIDs and Names
			XmlNodeList resultNodes = resultDoc.SelectNodes("//Reply//ProjectsStatus//Project");
			string templateNames = "<TemplateNames>";
			for (int i = 0; i < resultNodes.Count; i++)
			{
				// A Project whose first two children hold 12 and A&B becomes
				// <TemplateName><UID>12</UID><Name>A&amp;B</Name><K12/></TemplateName>. Only the
				// name is escaped, so the UID text must be valid inside an element name for the K
				// element to parse.
				templateNames += "<TemplateName>";
				templateNames += "<UID>" + resultNodes.Item(i).ChildNodes.Item(0).InnerText + "</UID>";
				templateNames += "<Name>" + System.Security.SecurityElement.Escape(resultNodes.Item(i).ChildNodes.Item(1).InnerText) + "</Name>";
				templateNames += "<K" + resultNodes.Item(i).ChildNodes.Item(0).InnerText + "/>";
				templateNames += "</TemplateName>";
			}
			// With no matching projects the result is an empty TemplateNames element.
			templateNames += "</TemplateNames>";
      
			return templateNames;

		}

		/**
		 * GetResources
		 * Gets all of the resource names from the server
		 */
		public string GetResources()
		{
			string resStatusRequest;
			string resResult;
      
			resStatusRequest = "<Request><ResourcesStatus>"+
				"</ResourcesStatus></Request>";
				
			resResult = pdsConnect.SoapXMLRequest(secCookie, resStatusRequest);

			XmlDocument resultDoc = new XmlDocument();
			resultDoc.LoadXml(resResult);

			//Select UIDs and Names
			XmlNodeList resultNodes = resultDoc.SelectNodes("//Reply//ResourcesStatus//ResourceStatus");

			string resources = "<Resources>";
			for (int i=0; i<resultNodes.Count; i++)
			{
				resources += "<Resource>";
				resources += "<UID>" + resultNodes.Item(i).ChildNodes.Item(0).InnerText + "</UID>";
				// A fifth child (index 4) whose text is 1 adds the suffix (Generic) inside the
				// escaped name, so Crew becomes Crew (Generic). Any other text leaves the name as
				// it is.
				if (resultNodes.Item(i).ChildNodes.Item(4).InnerText == "1")
				{
					resources += "<Name>" + System.Security.SecurityElement.Escape(resultNodes.Item(i).ChildNodes.Item(1).InnerText) +" (Generic)</Name>";
				}
				else
				{
					resources += "<Name>"+ System.Security.SecurityElement.Escape(resultNodes.Item(i).ChildNodes.Item(1).InnerText) +"</Name>";
				}
				resources += "<K"+ resultNodes.Item(i).ChildNodes.Item(0).InnerText +"/>";
				resources += "</Resource>";
			}
			resources += "</Resources>";
      
			return resources;

		}

		/**
		 * GetOutlineCodeNames
		 * Gets a list of Outline Code names (and UIDs) from the server
		 */
		public string GetOutlineCodeNames()
		{
			string ocStatusRequest;
			string ocResult;

			string codeNames="";

			ocStatusRequest = "<Request><EnterpriseOutlineCodes>"+
				"</EnterpriseOutlineCodes></Request>";
				
			ocResult = pdsConnect.SoapXMLRequest(secCookie, ocStatusRequest);

			XmlDocument resultDoc = new XmlDocument();
			resultDoc.LoadXml(ocResult);

			//Select UIDs and Names
			XmlNodeList resultNodes = resultDoc.SelectNodes("//Reply//OutlineCodes//OutlineCode");

			// Built the same way as GetTemplateNames: the first child of each code is its UID, the
			// second its escaped name, plus a K element.
			codeNames = "<OutlineCodeNames>";
			for (int i=0; i<resultNodes.Count; i++)
			{
				codeNames += "<OutlineCodeName>";
				codeNames += "<UID>" + resultNodes.Item(i).ChildNodes.Item(0).InnerText + "</UID>";
				codeNames += "<Name>" + System.Security.SecurityElement.Escape(resultNodes.Item(i).ChildNodes.Item(1).InnerText) +"</Name>";
				codeNames += "<K"+ resultNodes.Item(i).ChildNodes.Item(0).InnerText +"/>";
				codeNames += "</OutlineCodeName>";
			}
			codeNames += "</OutlineCodeNames>";
			return codeNames;

		}

		/**
		 * GetOutlineCodeValues
		 * Gets all of the values for the outline code with the given UID
		 */
		public string GetOutlineCodeValues(string codeUID)
		{
			string ocStatusRequest;
			string ocResult;

			string return_val = "";

			ocStatusRequest = "<Request><EnterpriseOutlineCodesHierarchical>"+
				"</EnterpriseOutlineCodesHierarchical></Request>";
				
			// Asks for every outline code together with its value tree; codeUID then picks one
			// code out of the whole reply.
			ocResult = pdsConnect.SoapXMLRequest(secCookie, ocStatusRequest);

			XmlDocument resultDoc = new XmlDocument();
			resultDoc.LoadXml(ocResult);

			// The fourth child of the reply root is taken as the list of codes, read by position
			// rather than by name.
			XmlNode ocListNode = resultDoc.DocumentElement.ChildNodes.Item(3);

			//Select UIDs and Names
			XmlNodeList nameNodes = resultDoc.SelectNodes("//Reply//OutlineCodes//OutlineCode");

			return_val = "<OutlineCodeValues>";
			//find the node that corresponds to the given UID name
			XmlNode valueNodes;
			string[] masks;
			bool done = false;
			// Scans the codes in reply order and stops at the first whose first child equals
			// codeUID. With no match the result is an empty OutlineCodeValues element.
			for (int i=0; i < nameNodes.Count && !done; i++)
			{
				if (nameNodes.Item(i).FirstChild.InnerText == codeUID)
				{
					//Found it
					valueNodes = ocListNode.ChildNodes.Item(i+1).ChildNodes.Item(5);
					//Get mask information
					masks = GetMasks(ocListNode.ChildNodes.Item(i+1).ChildNodes.Item(6));
					// The i-th OutlineCode found by the XPath is paired with child i+1 of
					// ocListNode, so that list holds one node before the codes. Within that entry,
					// child 5 holds the value tree and child 6 holds the masks.
					return_val = NodeParse("", return_val, valueNodes, masks, 0);
					done = true;
				}
			}

			return_val += "</OutlineCodeValues>";
      
			return return_val;
		}

		/**
		 * Helper method to recursiveley call children leaf values
		 */
		private string NodeParse(string outerName, string valueList, XmlNode xNodes, string[] masks, int level)
		{
			// Walks the value tree depth first, writing each parent before its children. Each
			// recursive call receives the string built so far, and its result replaces valueList,
			// so a caller that dropped the return value would lose that output.
			foreach (XmlNode childDO in xNodes.ChildNodes)
			{
				//Do all of the work
				valueList += "<OutlineCodeValue>";
				valueList += "<UID>" + childDO.ChildNodes.Item(0).InnerText + "</UID>";
				// Top-level values keep their own name (third child, index 2). Deeper values are
				// named by the parent's full name, then the mask for this level, then their own
				// name. Example with masks {x, .}: value A is written as A, the call for A's Nodes
				// runs at level 1, and A's child 1 becomes A.1.
				if (outerName != "")
				{
					valueList += "<Name>" + System.Security.SecurityElement.Escape(outerName + masks[level] + childDO.ChildNodes.Item(2).InnerText) + "</Name>";
				}
				else
				{
					valueList += "<Name>" + System.Security.SecurityElement.Escape(childDO.ChildNodes.Item(2).InnerText) + "</Name>";
				}
				valueList += "<K" + childDO.ChildNodes.Item(0).InnerText + "/>";
				valueList += "</OutlineCodeValue>";
        
				//Recursive call
				foreach (XmlNode subNode in childDO.ChildNodes)
				{
					// Only children named Nodes are descended into, each at level + 1, so masks
					// needs an entry for every depth that is reached.
					if (subNode.Name == "Nodes")
					{
						if (outerName != "")
						{
							valueList = NodeParse(outerName +  masks[level] + childDO.ChildNodes.Item(2).InnerText, valueList, subNode, masks, level + 1);
						}
						else
						{
							valueList = NodeParse(childDO.ChildNodes.Item(2).InnerText, valueList, subNode, masks, level + 1);
						}
					}
				}
			} //loop through child nodes and parse those nodes
			return valueList;
		}

		/**
		 * Gets the masks for a given outline code (in the same order as the codes)
		 */
		private string[] GetMasks(XmlNode xMasks)
		{
			// Holds one entry per child of the mask node, in child order, each taken from that
			// child's fourth element (index 3). NodeParse indexes it by depth.
			string [] rtrMasks = new string[xMasks.ChildNodes.Count];
			for (int i=0; i < xMasks.ChildNodes.Count; i++)
			{
				rtrMasks[i] = xMasks.ChildNodes.Item(i).ChildNodes.Item(3).InnerText;
			}
			return rtrMasks;
		}

		public string CreateProject(string projParameters)
		{
			string createResult;
			string createRequest;
      
			//Create the request
			createRequest = "<Request><ProjectCreate>"+
				"<AutoPublish>1</AutoPublish>";
			// projParameters is spliced in as raw XML, so it must be a well-formed fragment whose
			// text is already escaped.
			createRequest = createRequest + projParameters; 
			createRequest = createRequest + "</ProjectCreate></Request>";

			createResult = pdsConnect.SoapXMLRequest(secCookie,createRequest);
			XmlDocument resultDoc = new XmlDocument();
			resultDoc.LoadXml(createResult);

			// Only STATUS 0 updates projectID. On failure the field keeps any project stored by an
			// earlier call, and the STATUS text is returned either way.
			if (resultDoc.SelectSingleNode("//Reply//STATUS").InnerText == "0")
			{
				projectID = resultDoc.SelectSingleNode("//Reply//Project//ProjectID").InnerText;
				Console.WriteLine(projectID + " <- Proj ID");
			}

			return resultDoc.SelectSingleNode("//Reply//STATUS").InnerText;
		}

		public string AddTasks(string taskParameters)
		{
			//Check in the project incase it's accidentally still checked out
			ProjCheckIn(projectID);
			// The check-in before this ignores its result, so a project that was not checked out
			// does not stop the call. Only a failed check-out ends it, returning -6.
			if (ProjCheckOut(projectID))
			{
				string taskResult;
				string taskRequest;
    
				//Create the request
				taskRequest = "<Request><ProjectTasksCreate>"+
					"<AutoPublish>1</AutoPublish>"+
					"<ProjectID>" + projectID + "</ProjectID>";
				taskRequest = taskRequest + taskParameters; 
				taskRequest = taskRequest + "</ProjectTasksCreate></Request>";

				taskResult = pdsConnect.SoapXMLRequest(secCookie,taskRequest);
				XmlDocument resultDoc = new XmlDocument();
				resultDoc.LoadXml(taskResult);

				// The project is checked in again whatever the create status was. This check-in's
				// result is not reported; the value returned is the create reply's STATUS.
				ProjCheckIn(projectID);

				return resultDoc.SelectSingleNode("//Reply//STATUS").InnerText;
			}
			else //failed to check out project
			{
				return "-6";
			}
		}

		public string AddResources(string resourceParameters)
		{
			//Check in the project incase it's accidentally still checked out
			ProjCheckIn(projectID);
			// Follows the same check-in, check-out, create, check-in order as AddTasks, and
			// returns the same -6 when check-out fails.
			if (ProjCheckOut(projectID))
			{
				string resourceResult;
				string resourceRequest;
    
				//Create the request
				resourceRequest = "<Request><ProjectResourcesCreate>"+
					"<AutoPublish>1</AutoPublish>"+
					"<ProjectID>" + projectID + "</ProjectID>";
				resourceRequest = resourceRequest + resourceParameters; 
				resourceRequest = resourceRequest + "</ProjectResourcesCreate></Request>";

				resourceResult = pdsConnect.SoapXMLRequest(secCookie,resourceRequest);
				XmlDocument resultDoc = new XmlDocument();
				resultDoc.LoadXml(resourceResult);

				ProjCheckIn(projectID);

				return resultDoc.SelectSingleNode("//Reply//STATUS").InnerText;
			}
			else //failed to check out project
			{
				return "-6";
			}
		}

		public string SetOutlineCodes(string codeParameters)
		{
			//Check in the project incase it's accidentally still checked out
			ProjCheckIn(projectID);
			// Here a failed check-out gives -1, not -6. There is no check-in call afterwards; the
			// request carries AutoCheckin 1 instead.
			if (ProjCheckOut(projectID))
			{
				string codeResult;
				string codeRequest;
    
				//Create the request
				codeRequest = "<Request><ProjectCodeValuesUpdate><AutoCheckin>1</AutoCheckin>"+
					"<ProjectID>" + projectID + "</ProjectID>";
				codeRequest = codeRequest + codeParameters; 
				codeRequest = codeRequest + "</ProjectCodeValuesUpdate></Request>";

				codeResult = pdsConnect.SoapXMLRequest(secCookie,codeRequest);
				XmlDocument resultDoc = new XmlDocument();
				resultDoc.LoadXml(codeResult);
				return resultDoc.SelectSingleNode("//Reply//STATUS").InnerText;
			}
			else //failed to check out project
			{
				return "-1";
			}
		}

		private bool ProjCheckOut(string projID)
		{
			string taskResult;

			// True only when the reply's STATUS is 0. projID is concatenated as given, so a null
			// projectID sends an empty ProjectID.
			string projPart = "<Project><ProjectID>" + projID + "</ProjectID></Project>";
			string taskRequest = "<Request><ProjectsCheckout>"+
				projPart + 
				"</ProjectsCheckout></Request>";

			taskResult = pdsConnect.SoapXMLRequest(secCookie,taskRequest);
			XmlDocument resultDoc = new XmlDocument();
			resultDoc.LoadXml(taskResult);

			if (resultDoc.SelectSingleNode("//Reply//STATUS").InnerText != "0")
			{
				return false;
			}
			return true;
		}

		private bool ProjCheckIn(string projID)
		{
			string taskResult;

			// Mirror of ProjCheckOut using ProjectsCheckin. Callers use it both to clear a
			// leftover check-out and to release the project after a change.
			string projPart = "<Project><ProjectID>" + projID + "</ProjectID></Project>";
			string taskRequest = "<Request><ProjectsCheckin>"+
				projPart + 
				"</ProjectsCheckin></Request>";

			taskResult = pdsConnect.SoapXMLRequest(secCookie,taskRequest);
			XmlDocument resultDoc = new XmlDocument();
			resultDoc.LoadXml(taskResult);

			if (resultDoc.SelectSingleNode("//Reply//STATUS").InnerText != "0")
			{
				return false;
			}
			return true;
		}

		public string PrettyPrint(string xmlFrag)
		{
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.LoadXml(xmlFrag);

			StringWriter sw = new StringWriter();
			XmlTextWriter xtw = new XmlTextWriter(sw);
			xtw.Formatting = System.Xml.Formatting.Indented;
			xtw.Indentation = 3;
			// Writes the children of the root element, not the root itself, indented three spaces.
			// For example, <Reply><STATUS>0</STATUS></Reply> gives <STATUS>0</STATUS>, and several
			// children give a fragment with more than one top-level element.
			xmldoc.DocumentElement.WriteContentTo(xtw);
			xtw.Flush();
			return sw.ToString();
		}

		public string PrettyPrint(XmlNode xmlDoc)
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter xtw = new XmlTextWriter(sw);
			xtw.Formatting = System.Xml.Formatting.Indented;
			xtw.Indentation = 3;
			// Only the node's content is written, never its own tags.
			xmlDoc.WriteContentTo(xtw);
			xtw.Flush();
			return sw.ToString();
		}
	}
}
