/*
 * Parses an XML request whose root is Request and whose first child names the command, and stores
 * user and connection values from a second info document. IsRequestError must succeed first,
 * because it keeps the command element that every property lookup searches with XPath. Replies are
 * written through one StringBuilder and XmlTextWriter pair that ReplyStart creates and ReplyEnd
 * closes, so properties or raw text go between those two calls, wrapped in an element named after
 * the command.
 */
namespace Project.LanteRia.SAP.CO
{
	using System;
	using System.Xml;
	using System.IO;
	using System.Text;

	/// <summary>
	/// Extender for plugin for Microsoft Office Project Server 2003
	/// </summary>
	public class Extender
	{
		/// <summary>
		/// Values written to the caller's Handled flag: IsRequestError sets HANDLED once a command
		/// is found, and ReplyUnknownRequestError resets it.
		/// </summary>
		public const int REQUEST_NOT_HANDLED     = 0;
		public const int REQUEST_HANDLED	     = 1;

		/// <summary>
		/// Reply STATUS codes; zero is success, and the other two are used by
		/// ReplyInvalidRequestError and ReplyUnknownRequestError.
		/// </summary>
		public const int STATUS_OK			     = 0;
		public const int STATUS_UNKNOWN_REQUEST	 = 10001;
		public const int STATUS_INVALID_REQUEST	 = 10002;
		/// <summary>
		/// Strips a leading "&lt;![CDATA[" (9 characters) and the last 3 characters, which
		/// WrapCdata adds as "]]&gt;": "&lt;![CDATA[ab]]&gt;" has length 14, so Substring(9, 2)
		/// gives "ab".
		/// </summary>
		public string UnwrapCdata(string Text)
		{
			if(Text.StartsWith("<![CDATA["))
				return Text.Substring(9,Text.Length-12);
			else
				return Text;
		}

		public string WrapCdata(string Text)
		{ 
			return "<![CDATA["+Text+"]]>";
		}

		/************************** REQUEST ****************************/
		// Variables to determine request
		private string command;
		// Pasted from Infos
		private string sUserName;
		/// <summary>
		/// These and sUserName are filled from the info document by IsRequestError; the numeric
		/// ones are parsed as base-10 integers.
		/// </summary>
		private long lUserID;
		private string sUserGUID;
		private string sPDSConnect;
		private string sBasePath;
		private long lDatabaseType;
		private string sSOAPRequestCookie;


		private XmlDocument requestDoc;

		// Request Level
		private string errorMessage;
		private int errorNumber;
		private int status;

		/************************** REPLY ****************************/
		private StringBuilder builder = null;
		private StringWriter  writer = null;
		private XmlTextWriter xmlWriter = null;
		/// <summary>
		/// Command element found by IsRequestError; every property lookup evaluates its XPath
		/// relative to this node, so it is null until a request parses.
		/// </summary>
		private XmlNode propertyRootNode;

		public Extender()
		{
		}

		public string Command
		{
			get {return command;}
			set {}
		}
		public string UserName
		{
			get {return sUserName;}
			set {}
		}
		public long UserID
		{
			get {return lUserID;}
			set {}
		}
		public string UserGUID
		{
			get {return sUserGUID;}
			set {}
		}		
		public string PDSConnect
		{
			get {return sPDSConnect;}
			set {}
		}
		public string BasePath
		{
			get {return sBasePath;}
			set {}
		}
		public long DatabaseType
		{
			get {return lDatabaseType;}
			set {}
		}
		public string SOAPRequestCookie
		{
			get {return sSOAPRequestCookie;}
			set {}
		}
		public string ErrorMessage
		{
			get{return errorMessage; }
			set {errorMessage = value;}
		}
		public int ErrorNumber
		{
			get{return errorNumber; }
			set {errorNumber = value;}
		}
		public int Status
		{
			get{return status; }
			set {status = value;}
		}
		public bool IsRequestProperty(string Name)
		{
			if(propertyRootNode.SelectSingleNode(Name)==null)
				return false;
			else
				return true;
		}
		/// <summary>
		/// Index is 1-based: with 3 matches, Index 3 is true and Index 4 or 0 is false.
		/// </summary>
		public bool IsRequestProperty(string Name, int Index)
		{
			if(Index <1)
				return false;
			if(RequestPropertyCount(Name) < Index) 
				return false;
			return true;
		}


		/// <summary>
		/// Returns the inner XML of the first match, or "" when none matches, so an absent property
		/// and an empty one look the same.
		/// </summary>
		public string RequestProperty(string Name)
		{
			XmlNode node = propertyRootNode.SelectSingleNode(Name);
			if(node == null)
				return "";
			else
				return node.InnerXml;
		}
		public string RequestProperty(string Name, int Index)
		{
			if(Index <1)
				return "";
			int i = 1;
			XmlNodeList nodeList = propertyRootNode.SelectNodes(Name);
			foreach(XmlNode node in nodeList)
			{
				if( i == Index)
					return node.InnerXml;
				i++;
			}
			return "";
		}
		public int RequestPropertyCount(string Name)
		{
			//returns 0, if no node is selected
			return propertyRootNode.SelectNodes(Name).Count;
		}
		/// <summary>
		/// Returns "" if the selected node has no attribute with that name.
		/// </summary>
		public string RequestProperty(string Name, int Index, string Attribute)
		{
			if(Index <1)
				return "";
			int i = 1;
			XmlNodeList nodeList = propertyRootNode.SelectNodes(Name);
			foreach(XmlNode node in nodeList)
			{
				if( i == Index)
					return node.Attributes[Attribute] == null ? "" : node.Attributes[Attribute].Value;
				i++;
			}
			return "";
		}

		/// <summary>
		/// Returns true with errorMessage set when the request fails a check, false when it is
		/// usable; Handled stays NOT_HANDLED unless a command element is found.
		/// </summary>
		public bool IsRequestError(string Xml, string XmlPDSInfoEx, ref short Handled )
		{
			XmlNode requestNode = null;
			Handled = REQUEST_NOT_HANDLED;

			if(Xml.Length == 0)
			{
				errorMessage = "Request string is empty";
				return true;
			}

			// Parse the request
			requestDoc = new XmlDocument();
			requestDoc.XmlResolver = null;
			requestDoc.PreserveWhitespace = false;
			try
			{
				requestDoc.LoadXml(Xml);
			}
			catch(XmlException e)
			{
				errorMessage = "XML parse errorMessage : " + e.Message;
				return true;
			}

			// The root must be the very first node, so a leading XML declaration or comment fails
			// the element check below.
			requestNode = requestDoc.FirstChild;           
			if(requestNode == null)
			{
				errorMessage = "Root node not found";
				return true;
			}
			if (requestNode.NodeType != XmlNodeType.Element)
			{
				errorMessage = "XML not correctly formed";
				return true;
			}
			if (requestNode.Name != "Request")
			{
				errorMessage = "Request not specified";
				return true;
			}
			// The first child of Request names the command, e.g.
			// <Request><ProjectCreate>…</ProjectCreate></Request> gives command "ProjectCreate".
			XmlNode nodeCommand = requestNode.FirstChild;
			if(nodeCommand == null)
			{
				errorMessage = "Extender method not specified";
				return true;
			}

			// Command
			command = nodeCommand.Name;
			if (command.Length == 0)
			{
				errorMessage = "Command is empty";
				return true;
			}

			propertyRootNode = nodeCommand;
			// Set before the info document is read; exceptions from parsing it below reach the
			// caller with Handled already set.
			Handled = REQUEST_HANDLED;


			// Infos
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.PreserveWhitespace = true;

			doc.LoadXml(XmlPDSInfoEx);
			XmlElement elem = doc.DocumentElement;

			// Each child of the info root sets the field matching its name; unknown names are
			// ignored and a repeated name keeps the last value.
			foreach( XmlNode node in elem.ChildNodes ) {
				string Name = node.Name;
				string Value = node.InnerText;
				switch(string.Intern(Name)){
					case "UserName":
						sUserName = Value;
						break;
					case "UserGUID":
						sUserGUID = Value;
						break;
					case "UserID":
						lUserID = System.Convert.ToInt64(Value, 10);
						break;
					case "PDSConnect":
						sPDSConnect = Value;
						break;
					case "BasePath":
						sBasePath = Value;
						break;
					case "DBType":
						lDatabaseType = System.Convert.ToInt64(Value, 10);
						break;
					case "SOAPRequestCookie":
						sSOAPRequestCookie = Value;
						break;
				}
			}


			return false;
		}

		// Reply

		public void ReplyErrorMessageNumber(int Status, string ErrorMessage, int ErrorNumber)
		{
			status = Status;
			errorMessage = ErrorMessage;
			errorNumber = ErrorNumber;
		}

		public string ReplyError()
		{
			return ReplyError(status, errorMessage, errorNumber);
		}
		public string ReplyError(int Status)
		{ 
			ReplyStart(Status);
			ReplyProperty("Error",errorMessage);
			return ReplyEnd();
		}
		public string ReplyError(int Status, string Message)
		{
			ReplyStart(Status);
			ReplyProperty("Error",Message);
			return ReplyEnd();
		}

		/// <summary>
		/// Appends the number to the message, e.g. Message "Save failed" and Number 5 give
		/// &lt;Error&gt;Save failed (5)&lt;/Error&gt;.
		/// </summary>
		public string ReplyError(int Status, string Message, int Number)
		{
			ReplyStart(Status);
			ReplyProperty("Error", Message + " (" + Number.ToString() + ")");
			return ReplyEnd();
		}

		public string ReplyInvalidRequestError()
		{
			return ReplyError(STATUS_INVALID_REQUEST, errorMessage);
		}
		public string ReplyUnknownRequestError(ref short Handled)
		{
			Handled = REQUEST_NOT_HANDLED;
			errorMessage = "Unknown request";
			return ReplyError(STATUS_UNKNOWN_REQUEST);
		}
		/// <summary>
		/// HRESULT is always "0"; failures show only in STATUS. The inner element uses the
		/// request's command name; without a parsed command (a request error) the reply
		/// properties go straight below Reply.
		/// </summary>
		public void ReplyStart(int Status)
		{
			// Starts a fresh buffer each time, so a reply begun and never ended is dropped by the
			// next ReplyStart.
			builder = new StringBuilder();
			writer = new StringWriter(builder);
			xmlWriter = new XmlTextWriter(writer);
			xmlWriter.WriteStartElement("Reply");
			xmlWriter.WriteElementString("HRESULT", "0");
			xmlWriter.WriteElementString("STATUS", Status.ToString());
			if(command != null)
				xmlWriter.WriteStartElement(command);
		}

		public void ReplyStart()
		{
			this.ReplyStart(STATUS_OK);
		}

		/// <summary>
		/// Closes the command element only when ReplyStart opened one, then Reply; closing the
		/// writers flushes them before the buffer is read.
		/// </summary>
		public string ReplyEnd()
		{
			// End command tag
			if(command != null)
				xmlWriter.WriteEndElement();
			// End reply tag
			xmlWriter.WriteEndElement();
			xmlWriter.Close();
			writer.Close();
			return builder.ToString();
		}

		/// <summary>
		/// Writes Text unescaped, so it must already be well-formed XML; ReplyProperty escapes its
		/// text instead.
		/// </summary>
		public void ReplyText(string Text)
		{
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
