using System;
using System.Text;
using System.Xml;


namespace Microsoft.ProjectServer.Extension
{
	/// <summary>
	/// Extender
	/// </summary>
	public class Extender
	{
		// Reply status values.

		public const int REQUEST_NOT_HANDLED = 0;						// Request not handled flag.
		public const int REQUEST_HANDLED = 1;							// Request handled flag.

		public const int STATUS_OK = 0;								// OK and no errors.
		public const int STATUS_UNKNOWN_REQUEST = 10001;			// Untrapped exception. Extension method not recognized.
		public const int STATUS_INVALID_REQUEST = 10002;			// User input validation error.
		

		// Request fields.
		private string command;					//	PDS extender method name.
		private string sUserName;				//	Name of current user.
		private long lUserID;					//	ID of current user.
		private string sUserGUID;				//	GUID of current user.
		private string sPDSConnect;				//	PDS connect string.
		private string sBasePath;				//	PDS base path.
		private long lDatabaseType;				//  PDW database type.
		private string sSOAPRequestCookie;		//	SOAP post request cookie.

		// Request parsing and error reporting.
		private XmlDocument requestDoc;

		// Reply errorMessage status.
		private string					errorMessage;				// Reply errorMessage message.
		private int						errorNumber;				// Reply errorMessage number.

		// Reply construction.
		private int						status;						// Reply status.
		private XmlNode					propertyRootNode;			// Property node.

		//
		// Allow CDATA to pass through the extender.
		//

		public string UnwrapCdata(string Text)
		{
			// Strips the 9-character "<![CDATA[" prefix and the 3-character "]]>" suffix, e.g.
			// "<![CDATA[abc]]>" becomes "abc". Throws on null.
			if( Text.StartsWith("<![CDATA[") )
				return Text.Substring(9,Text.Length-12);
			else
				return Text;
		}

		public string WrapCdata(string Text)
		{
			return "<![CDATA[" + Text + "]]>";
		}

		/// <summary>
		/// Extender Constructor
		/// </summary>
		public Extender()
		{ }


		//
		//
		//	Request fields
		//	See also Extender public data definition.
		//
		//


		//
		// commamd field
		//

		public string Command
		{
			get { return command; }
			// Setters are empty; these fields are filled only by IsRequestError.
			set {  }
		}

		//
		// sUserName field
		//

		public string UserName
		{
			get { return sUserName; }
			set {  }
		}

		//
		// lUserID field
		//

		public long UserID
		{
			get { return lUserID; }
			set {  }
		}

		//
		// sUserGUID field
		//

		public string UserGUID
		{
			get { return sUserGUID; }
			set {  }
		}

		//
		// sPDSConnect field
		//

		public string PDSConnect
		{
			get { return sPDSConnect; }
			set {  }
		}

		//
		// sBasePath field
		//

		public string BasePath
		{
			get { return sBasePath; }
			set {  }
		}

		//
		// lDatabaseType field
		//

		public long DatabaseType
		{
			get { return lDatabaseType; }
			set {  }
		}

		//
		// sSOAPRequestCookie field
		//

		public string SOAPRequestCookie
		{
			get { return sSOAPRequestCookie; }
			set {  }
		}




		//
		//
		//	Reply status
		//
		//




		//
		// errorMessage field
		//

		public string ErrorMessage
		{
			get
			{
				return errorMessage;
			}
			set
			{
				errorMessage = value;
			}
		}


		//
		// errorNumber field
		//

		public int ErrorNumber
		{
			get
			{
				return errorNumber;
			}
			set
			{
				errorNumber = value;
			}
		}


		//
		// Status field
		//

		public int Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}


		//
		//
		//	Request parsing
		//
		//





		//
		// IsRequestProperty
		//
		// Check if a single request property exists
		//

		public bool IsRequestProperty(string Name)
		{
			// propertyRootNode is set only by a successful IsRequestError, so all property lookups
			// need that call first.
			return propertyRootNode.SelectSingleNode(Name) == null ? false : true;
		}




		//
		// IsRequestProperty
		//
		// Check if a single indexed request property/attribute exists
		//

		public bool IsRequestProperty(string Name, int Index)
		{
			//
			// Validate index.
			//

			if( Index < 1 )
			{
				return false;
			}

			//
			// Validate array size.
			//

			if( RequestPropertyCount(Name) < Index )
			{
				return false;
			}

			return true;
		}



		//
		// RequestProperty
		//
		// Returns a single named request property, or an empty string.
		//

		public string RequestProperty(string Name)
		{
			XmlNode xmlNode = propertyRootNode.SelectSingleNode(Name);

			if( xmlNode == null )
			{
				return "";
			}

			// Returns InnerXml, so markup inside the property is kept, not just its text.
			return xmlNode.InnerXml;
		}



		//
		// RequestProperty
		//
		// Returns a single indexed request property/attribute, or an empty string if not found.
		//   Note that it is 1-based, not 0-based!
		//

		public string RequestProperty(string Name, int Index)
		{
			//
			// Validate index.
			//

			if( Index < 1 )
			{
				return "";
			}

			int count = 1;
			XmlNodeList allNodes = propertyRootNode.SelectNodes(Name);

			foreach(XmlNode xmlNode in allNodes)
			{
				if( count == Index )
				{
					return xmlNode.InnerXml;
				}

				count++;
			}

			return "";
		}




		//
		// RequestPropertyCount
		//
		// Returns the size of the named property array.
		//

		public int RequestPropertyCount(string Name)
		{
			return propertyRootNode.SelectNodes(Name).Count;
		}



		//
		// RequestProperty
		//
		// Returns a single indexed request property attribute.  Note that it is 1-based, not 0-based!
		//

		public string RequestProperty(string Name, int Index, string Attribute)
		{
			//
			// Validate index.
			//

			if( Index < 1 )
			{
				return "";
			}

			int count = 1;
			XmlNodeList allNodes = propertyRootNode.SelectNodes(Name);

			foreach(XmlNode xmlNode in allNodes)
			{
				if( count == Index )
				{
					// A missing attribute returns "", as a missing node does.
					return xmlNode.Attributes[Attribute] == null ? "" : xmlNode.Attributes[Attribute].Value;
				}

				count++;
			}

			return "";
		}




		//
		// IsRequestError
		//
		// Returns true and sets errorMessage if the request is not valid.
		//   Parses the request payload and the PDS info.
		//   Establishes command and request properties.
		//   If the request is recognized the handled flag is set
		//   to Extender.REQUEST_HANDLED.
		//


		public bool IsRequestError(string Xml, string XmlPDSInfoEx, ref short Handled)
		{
			// Reset first so every early error return reports the request as not handled.
			Handled = REQUEST_NOT_HANDLED;

			//
			// Check input
			//

			if( Xml.Length == 0 )
			{
				this.errorMessage = "Request string is empty";

				return true;
			}


			//
			// Load XML
			//

			this.requestDoc = new XmlDocument();
			// No resolver, so external entities and DTDs in the request are not fetched.
			this.requestDoc.XmlResolver = null;
			this.requestDoc.PreserveWhitespace = false;

			//
			// Load data.
			//  This makes it easier to do validity checks later on.
			//

			try
			{
				this.requestDoc.LoadXml(Xml);
			}
			catch(XmlException e)
			{
				this.errorMessage = "XML parse errorMessage : " + e.Message;

				return true;
			}






			
			//
			// Find the request node (should be the first node).
			//

			XmlNode requestNode;
			
			// FirstChild must be the Request element itself, so a leading XML declaration or
			// comment fails the "not correctly formed" check.
			requestNode = this.requestDoc.FirstChild;

			if( requestNode == null )
			{
				this.errorMessage = "Root node not found";

				return true;
			}

			if( requestNode.NodeType != XmlNodeType.Element )
			{
				this.errorMessage = "XML not correctly formed";

				return true;
			}

			if( requestNode.Name != "Request" )
			{
				this.errorMessage = "Request not specified";

				return true;
			}





			//
			// We have a valid request node, so pick apart the child node.
			//

			XmlNode methodNode;

			// The first child's name becomes the command and is reused as the reply wrapper
			// element, so whitespace or text before it is taken as the method node.
			methodNode = requestNode.FirstChild;

			if( methodNode == null )
			{
				this.errorMessage = "Extender method not specified";

				return true;
			}

			this.command = methodNode.Name;

			if( this.command.Length == 0 )
			{
				this.errorMessage = "Command is empty";

				return true;
			}





			//
			// A valid request has been found, so remember if for reply to server.
			//   Set handled flag so that extender framework knows we recognized the request.
			//

			this.propertyRootNode = methodNode;

			// Set before the PDS info is parsed, so a parse failure there throws with the request
			// already marked handled.
			Handled = REQUEST_HANDLED;




            //
            //PDSInfo Extended with UserGUID
            //

            XmlDocument xmlDocPDSInfoEx = new XmlDocument();
            xmlDocPDSInfoEx.XmlResolver = null;
            xmlDocPDSInfoEx.PreserveWhitespace = true;
            // Unlike the request, failures here are not caught and propagate to the caller.
            xmlDocPDSInfoEx.LoadXml(XmlPDSInfoEx);
            XmlElement PDSInfoEx = xmlDocPDSInfoEx.DocumentElement;

            foreach (XmlNode xn in PDSInfoEx.ChildNodes)
            {
                String xname = xn.Name;
                String xText = xn.InnerText;

                switch (xname)
                {
                    case "UserName":
                        {
                            this.sUserName = xText;
                        }
                        break;

                    case "UserGUID":
                        {
                            this.sUserGUID = xText;
                        }
                        break;

                    case "UserID":
                        {
                            // Non-numeric UserID or DBType throws a FormatException.
                            this.lUserID = Convert.ToInt64(xText, 10);
                        }
                        break;

                    case "PDSConnect":
                        {
                            this.sPDSConnect = xText;
                        }
                        break;

                    case "BasePath":
                        {
                            this.sBasePath = xText;
                        }
                        break;

                    case "DBType":
                        {
                            this.lDatabaseType = Convert.ToInt64(xText, 10);
                        }
                        break;

                    case "SOAPRequestCookie":
                        {
                            this.sSOAPRequestCookie = xText;
                        }
                        break;

                    // Unknown PDS info elements are ignored.
                    default: break;
                }




            }
			return false;
		}
		//
		//
		//	Reply construction
		//
		//


		//
		// ReplyErrorMessageNumber
		//
		// Set errorMessage and status.
		//

		public void ReplyErrorMessageNumber(int Status, string ErrorMessage, int ErrorNumber)
		{
			status = Status;
			this.errorMessage = ErrorMessage;
			this.errorNumber = ErrorNumber;
		}


		//
		// ReplyError
		//
		// ReplyError returns error reply to caller.
		//
		public string ReplyError()
		{
			return ReplyError(status, this.errorMessage, this.errorNumber);
		}



		//
		// ReplyError
		//
		// ReplyError returns error reply to caller.
		//
		public string ReplyError(int Status)
		{
			ReplyStart(Status);
			ReplyProperty("Error", errorMessage);
			return ReplyEnd();
		}



		//
		// ReplyError
		//
		// ReplyError returns error reply to caller.
		//
		public string ReplyError(int Status, string Message)
		{
			ReplyStart(Status);
			ReplyProperty("Error", Message);
			return ReplyEnd();
		}



		//
		// ReplyError
		//
		// ReplyError returns error reply to caller.
		//

		public string ReplyError(int Status, string Message, int Number)
		{
			ReplyStart(Status);
			// Appends the number in parentheses, e.g. "Timeout" and 5 give "Timeout (5)".
			ReplyProperty("Error", Message + " (" + Number.ToString() + ")");
			return ReplyEnd();
		}




		//
		// ReplyInvalidRequestError
		//
		// Returns a invalid request (client side) error.
		//

		public string ReplyInvalidRequestError()
		{
			return ReplyError(Extender.STATUS_INVALID_REQUEST, this.errorMessage);
		}




		//
		// ReplyUnknownRequestError
		//

		public string ReplyUnknownRequestError(ref short Handled)
		{
			// Clears the handled flag so the framework knows this extender did not recognise the
			// command.
			Handled = Extender.REQUEST_NOT_HANDLED;

			this.errorMessage = "Unknown request";

			return ReplyError(Extender.STATUS_UNKNOWN_REQUEST);
		}

		//
		// Reply start/end
		//

		private StringBuilder builder = null;
		private System.IO.StringWriter writer = null;
		private XmlTextWriter xmlWriter = null;

		/// <summary>
		/// Opens Reply and the command element; every ReplyStart must be matched by ReplyEnd, which
		/// closes both.
		/// </summary>
		public void ReplyStart(int Status)
		{
			builder = new StringBuilder();
			writer = new System.IO.StringWriter((StringBuilder) builder);
			xmlWriter = new XmlTextWriter((System.IO.TextWriter) writer);

			xmlWriter.WriteStartElement("Reply");
			xmlWriter.WriteElementString("HRESULT", "0");
			xmlWriter.WriteElementString("STATUS", Status.ToString());
			// The command from IsRequestError; without one (a request error) the reply properties
			// go straight below Reply.
			if (command != null)
				xmlWriter.WriteStartElement(command);
		}

		public void ReplyStart()
		{
			ReplyStart(STATUS_OK);
		}

		public string ReplyEnd()
		{
			if (command != null)
				xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			xmlWriter.Close();
			writer.Close();

			return builder.ToString();
		}



		public void ReplyText(string Text)
		{
			// Writes text unescaped, so the caller must pass well-formed XML.
			xmlWriter.WriteRaw(Text);
		}


		public void ReplyProperty(string Name, string Text)
		{
			xmlWriter.WriteElementString(Name, Text);
		}


		public string Reply(string Text)
		{
			ReplyStart(STATUS_OK);
			ReplyText(Text);
			return ReplyEnd();
		}

		public string Reply()
		{
			ReplyStart(STATUS_OK);
			return ReplyEnd();
		}
	}
}
