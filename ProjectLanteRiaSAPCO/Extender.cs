using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace Project.LanteRia.SAP.CO
{
	/// <summary>
	/// <para>The extender class is designed to make it easy to write WWF extenders. It has
	/// functions to parse the request, pick off the individual pieces of data from the request and 
	/// functions to send the various types of replies back to the caller.</para>
	/// </summary>
	///	<remarks>
	///	The request is always in the form of a valid XML string (no newlines or
	/// extra whitespace, and no escapes). <b>This class assumes that the request
	/// string is well formed - you should always check the IsRequest... members
	/// before using the other public APIs.</b>
	///
	/// <para>The data for a request and reply is always in the form of strings,
	/// and internally a XML DOM document is used to hold the data.</para>
	/// </remarks>
	public class Extender
	{
		/// <summary>
		/// Values passed back to the caller through the ref argument named Handled.
		/// </summary>
		public const int REQUEST_NOT_HANDLED = 0;
		/// <summary>
		/// Set only after the request has been checked and its command has been found.
		/// </summary>
		public const int REQUEST_HANDLED = 1;

		// The status codes for a reply. In the reply sent by ReplyStart(), the
		// first element (<HRESULT>) will always be zero.
		public const int STATUS_OK = 0;
		/// <summary>
		/// Status codes above 10000 are set apart for errors raised by this class.
		/// </summary>
		public const int STATUS_UNKNOWN_REQUEST = 10001;
		public const int STATUS_INVALID_REQUEST = 10002;

		// The following data members are the same for all extenders, and will always exist
		// in the incoming string, which is why they are exposed as properties.
		private string command;
		/// <summary>
		/// These fields are filled from the info block in IsRequestError; before it runs they are
		/// null or zero.
		/// </summary>
		private string sUserName;
		/// <summary>
		/// Parsed as base 10; text that is not a number makes IsRequestError throw.
		/// </summary>
		private Int64 lUserID;
		/// <summary>
		/// Stored as plain text and never parsed.
		/// </summary>
		private string sUserGUID;
		/// <summary>
		/// The connection string is kept exactly as received, in the form
		/// Database.OpenConnection(string) expects.
		/// </summary>
		private string sPDSConnect;
		/// <summary>
		/// Filled in only if the info block contains a BasePath element.
		/// </summary>
		private string sBasePath;
		/// <summary>
		/// Parsed as base 10; text that is not a number makes IsRequestError throw.
		/// </summary>
		private Int64 lDatabaseType;
		/// <summary>
		/// Left null when the info block does not contain this element.
		/// </summary>
		private string sSOAPRequestCookie;

		// The XML DOM document representing the request.
		private XmlDocument requestDoc;

		// These data members is used to handling errors.
		private string errorMessage;
		/// <summary>
		/// Read only by ReplyError(), where it is added to the message in brackets.
		/// </summary>
		private int errorNumber;
		/// <summary>
		/// Sent back as the STATUS element by ReplyError().
		/// </summary>
		private int status;
		/// <summary>
		/// The element holding the command, which is the first child of Request; every
		/// RequestProperty XPath is evaluated relative to it.
		/// </summary>
		private XmlNode propertyRootNode;

		// Unwraps cdata section. If no cdata is there, the parameter will be returned.
		public string UnwrapCdata(string Text)
		{
			// The check is only for the opening marker; the last 3 characters are assumed to be
			// "]]>" and are removed without checking. Example: "<![CDATA[ab]]>" gives "ab".
			if (Text.StartsWith("<![CDATA["))
				return Text.Substring(9, Text.Length - 12);
			// Text without the marker is returned unchanged, including any escaped characters.
			return Text;
		}
		// Wraps some text in some cdata
		public string WrapCdata(string Text)
		{
			// Text that itself contains "]]>" would close the section early.
			return "<![CDATA[" + Text + "]]>";
		}

		// Used to build the reply.
		private StringBuilder builder = null;
		/// <summary>
		/// These three writers hold the reply being built; each ReplyStart replaces them, so only
		/// one reply can be under construction at a time.
		/// </summary>
		private System.IO.StringWriter writer = null;
		/// <summary>
		/// Stays null until ReplyStart runs, so ReplyProperty, ReplyText and ReplyEnd throw if
		/// called before it.
		/// </summary>
		private XmlTextWriter xmlWriter = null;

		/// <summary>
		/// Constructor.
		/// </summary>
		public Extender()
		{
		}

		/// <summary>
		/// The name of the extender function.
		/// </summary>
		public string Command
		{
			// The setter ignores any value given; the command can be set only by IsRequestError.
			get { return command; }
			set
			{
			}
		}

		/// <summary>
		/// The name of the authenticated user who called the extender.
		/// </summary>
		public string UserName
		{
			// The setter does nothing; the value comes from the info block.
			get { return sUserName; }
			set
			{
			}
		}

		/// <summary>
		/// The ID of the user who called the extender.
		/// </summary>
		public Int64 UserID
		{
			// The setter does nothing.
			get { return lUserID; }
			set
			{
			}
		}

		/// <summary>
		/// The GUID of the user who called the extender.
		/// </summary>
		public string UserGUID
		{
			// The setter does nothing.
			get { return sUserGUID; }
			set
			{
			}
		}

		/// <summary>
		/// The connection string to talk to the database, as passed in by PDS.
		/// </summary>
		public string PDSConnect
		{
			// The setter does nothing.
			get { return sPDSConnect; }
			set
			{
			}
		}

		/// <summary>
		/// Specifies the path where our extender assembly is located in
		/// </summary>
		public string BasePath
		{
			// The setter does nothing.
			get { return sBasePath; }
			set
			{
			}
		}

		/// <summary>
		/// The type of DBMS that PDS talks to. This will be 1 for SQL Server, and 2 for MSDE.
		/// </summary>
		public Int64 DatabaseType
		{
			// The setter does nothing.
			get { return lDatabaseType; }
			set
			{
			}
		}

		/// <summary>
		/// Contains the SOAP request cookie - which is an optional cookie for PDS use, SSO, company security policy etc.
		/// </summary>
		public string SOAPRequestCookie
		{
			// The setter does nothing.
			get { return sSOAPRequestCookie; }
			set
			{
			}
		}

		/// <summary>
		/// ErrorMessage is used to read or set the error message that it returned to the caller in the event of an error.
		/// </summary>
		public string ErrorMessage
		{
			// IsRequestError also sets this when it finds a problem with the request.
			get { return errorMessage; }
			set { errorMessage = value; }
		}

		/// <summary>
		/// Used to read or set the ErrorNumber property, when constructing error
		/// responses using the ReplyError... family of functions.
		/// </summary>
		public int ErrorNumber
		{
			// Used only by ReplyError() and ReplyError(int, string, int).
			get { return errorNumber; }
			set { errorNumber = value; }
		}

		/// <summary>
		/// This property contains the message number numericly that is sent back for example through the ReplyError method.
		/// </summary>
		public int Status
		{
			// Used only by ReplyError().
			get { return status; }
			set { status = value; }
		}

		/// <summary>
		/// <para>Returns true if the ‘Name’ child-element is a child of the request.</para>
		/// <para>For example, to test if the element &lt;SomeData&gt; is present below the root node.</para>
		/// <example>IsRequestProperty("SomeData");</example>
		/// </summary>
		/// <param name="Name">The name of a request sub-element.</param>
		/// <returns>True if the sub-element is present in the request.</returns>
		public bool IsRequestProperty(string Name)
		{
			// Name is an XPath expression relative to the command element, so a descendant:: path
			// searches every level below it.
			return (propertyRootNode.SelectSingleNode(Name) != null);
		}

		/// <summary>
		/// <para>Checks	whether a child-element element is present.</para>
		/// <para>For instance, if the root element is
		/// <example>
		/// &lt;CreateTask1&gt; &lt;Tasks1>&lt;/Tasks1> &lt;Tasks1>&lt;/Tasks1>
		/// &lt;Tasks2>&lt;/Tasks2> &lt;/CreateTask1>
		/// </example>
		/// to check whether two Tasks1 sub-elements are present, the
		/// expression in the following example is correct.
		/// </para>
		/// <example>IsRequestProperty("Tasks1", 2);</example>
		/// </summary>
		/// <param name="Name">The name of the request sub-element to test for.</param>
		/// <param name="Index">The index number to test for, starting at 1.</param>
		/// <returns>True if there are at least Index number of Name sub-elements.</returns>
		public bool IsRequestProperty(string Name, int Index)
		{
			// Index starts at 1, so zero or a negative number is always false.
			if (Index < 1)
				return false;
			// Counts every match; the value at a given position is not checked.
			if (RequestPropertyCount(Name) < Index)
				return false;
			// Returns true when at least Index matches exist.
			return true;
		}
		/// <summary>
		/// Null until IsRequestError has succeeded.
		/// </summary>
		public XmlNode getPropertyRootNode()
		{
			return propertyRootNode;
		}

		/// <summary>
		/// This function extracts the value of a child-element of the request root element.
		/// </summary
		///	For example, to get the value of the element <SomeData>,
		///	RequestProperty("SomeData");
		///
		///	<param name="Name">	The Name of the request sub-element whose value you need.</param>
		///
		///	<returns> The value of the sub-element.</returns>
		///	Returns an empty string if the Name sub-element is not found.
		public string RequestProperty(string Name)
		{
			// Only the first match is used; the result is the raw inner XML, so escaped characters
			// and child tags come back as they are.
			XmlNode N = propertyRootNode.SelectSingleNode(Name);
			// A missing element returns "", which cannot be told apart from an element that is
			// present but empty.
			if (N == null)
				return "";
			else
				return N.InnerXml;
		}

		/// <summary>
		/// <para>Returns the value of a child-element, when there are multiple elements with the
		///	same name.</para>
		///
		/// <param name="Name">The name of the request sub-element whose value you need. </param>
		/// <param name="Index">The nth of the sub-elements, starting at 1.</param>
		///
		/// <para>Returns the value of the Index'th child-element.</para>
		///	<para>For example, if the root element is
		///	<example>
		///	&lt;CreateTask1&gt; &lt;Tasks1Str>Cats&lt;/Tasks1Str>
		///	&lt;Tasks1Str>Dogs&lt;/Tasks1Str>
		///	&lt;Tasks2>&lt;/Tasks2> &lt;/CreateTask1>
		///	</example>
		///	to return the string 'cats', the expression in the following example
		///	is correct.
		///	</para>
		/// <example>RequestProperty("Tasks1Str", 1);</example>
		///
		///	Returns the value of the Index’th element indicated by ‘Name’ element.<para>
		///	Returns an empty string if either the Name sub-element is not found, or
		///	if there are fewer than Index Name sub-elements.</para>
		/// </summary>
		public string RequestProperty(string Name, int Index)
		{
			// Positions start at 1.
			if (Index < 1)
				return "";
			int i = 1;
			// Matches come back in document order, so Index counts along that order.
			XmlNodeList sNodeList = propertyRootNode.SelectNodes(Name);
			foreach (XmlNode sNode in sNodeList)
			{
				// Returns as soon as the requested position is reached.
				if (i == Index)
					return sNode.InnerXml;
				// The counter goes up only after the check.
				i++;
			}
			// An Index beyond the number of matches returns "".
			return "";
		}

		/// <summary>
		/// <para>Returns the number of child-elements of the specified element.</para>
		///	<para>For example, if the root element is
		///	<example>
		///	&lt;CreateTask1&gt; &lt;Tasks1>&lt;/Tasks1> &lt;Tasks1>&lt;/Tasks1>
		///	&lt;Tasks2>&lt;/Tasks2> &lt;/CreateTask1>
		///	</example>
		///	to return the number 2, the expression in the following example
		///	is correct.
		///	</para>
		/// <example>RequestPropertyCount("Tasks1");</example>
		/// </summary>
		/// <param name="Name">Name of request sub-element.</param>
		///	<returns> The number of times ‘Name’ sub-element occurs.</returns>
		///	Returns 0 if ‘Name’ sub-element does not exist.
		public int RequestPropertyCount(string Name)
		{
			// Returns 0 when there is no match; an invalid XPath makes this throw.
			return propertyRootNode.SelectNodes(Name).Count;
		}

		/// <summary>
		/// <para>Same as RequestProperty(string, int) but lets the caller specify an attribute of the node</para>
		/// <param name="Name">Name of request sub-element.</param>
		/// <param name="Index">The nth of the sub-elements, starting at 1.</param>
		///	<returns> The content of the specified Attribute of the sub-element.</returns>
		///	<para>Returns an empty string if either the Name sub-element is not found, or
		///	if there are fewer than Index Name sub-elements.</para>
		/// </summary>
		public string RequestProperty(string Name, int Index, string Attribute)
		{
			// Positions start at 1.
			if (Index < 1)
				return "";
			int i = 1;
			// Matches come back in document order.
			XmlNodeList sNodeList = propertyRootNode.SelectNodes(Name);
			foreach (XmlNode sNode in sNodeList)
			{
				// A missing attribute returns "".
				if (i == Index)
					return sNode.Attributes[Attribute] == null ? "" : sNode.Attributes[Attribute].Value;
				i++;
			}
			// An Index beyond the number of matches returns "".
			return "";
		}

		/// <summary>
		/// This is the function to call from the main routine, it determines if the request is properly build,
		/// if the basic sub elements are correctly filled in and that the request contains a command.
		/// </summary>
		/// <param name="Xml">The request</param>
		/// <param name="XmlPDSInfoEx">The pds info block</param>
		/// <param name="Handled">Returns REQUEST_NOT_HANDLED if the request is not okay or REQUEST_HANDLED if it is okay.</param>
		/// <returns>true if the request was not proper or false if it was.</returns>
		public bool IsRequestError(string Xml, string XmlPDSInfoEx, ref short Handled)
		{
			// Set a sane default.
			Handled = REQUEST_NOT_HANDLED;

			// Check for no data.
			if (Xml.Length == 0)
			{
				// The return value is true when the request is wrong, which is the opposite of the
				// name "Handled".
				errorMessage = "Request string is empty";
				return true;
			}

			// Try to load the XML into the XML object and let it parse it.
			requestDoc = new XmlDocument();
			// With no resolver, external entities and DTDs that point to other files are not
			// loaded.
			requestDoc.XmlResolver = null;
			// Whitespace nodes are dropped so that FirstChild below lands on an element, not on
			// text.
			requestDoc.PreserveWhitespace = false;
			// Only XmlException is caught here; the info block parsed later has no such guard.
			try
			{
				// A null Xml throws before this point, at the Length check above.
				requestDoc.LoadXml(Xml);
			}
			catch (XmlException e)
			{
				// The parser's own message is passed back to the caller unchanged.
				errorMessage = "XML parse errorMessage : " + e.Message;
				return true;
			}
			// Navigate to the top of the document (not the root node).
			XmlNode Node = requestDoc.FirstChild;
			// Not reached in practice, because LoadXml rejects a document with no root.
			if (Node == null)
			{
				// Reported when the document has no first node.
				errorMessage = "Root node not found";
				return true;
			}
			// The top must be a XML element node, we do not allow comments, etc.
			if (Node.NodeType != XmlNodeType.Element)
			{
				// Reported when the first node is not an element.
				errorMessage = "XML not correctly formed";
				return true;
			}
			// The root node must contain the request statement.
			if (Node.Name != "Request")
			{
				// Reported when the root is not named Request.
				errorMessage = "Request not specified";
				return true;
			}
			// To the node one level down from the request element which contains the extender command.
			Node = Node.FirstChild;
			// A Request element with no children ends up here.
			if (Node == null)
			{
				// Reported when Request has no child.
				errorMessage = "Extender method not specified";
				return true;
			}
			// Store the command.
			command = Node.Name;
			// An element name cannot be empty, so this check never fires in practice.
			if (command.Length == 0)
			{
				// Reported when the command name is empty.
				errorMessage = "Command is empty";
				return true;
			}

			// Save the property node and set up the request handled flag.
			// We also cache the fields in our data members.
			propertyRootNode = Node;
			// Handled is set before the info block is parsed, so if the info block is bad the
			// method throws while Handled is already set.
			Handled = REQUEST_HANDLED;

			// load xml Info block
			XmlDocument xmldoc = new XmlDocument();
			// External entities are not resolved here either.
			xmldoc.XmlResolver = null;
			xmldoc.PreserveWhitespace = true;
			// A null or badly formed info block throws out of this method instead of being
			// reported as a request error.
			xmldoc.LoadXml(XmlPDSInfoEx);
			XmlElement root = xmldoc.DocumentElement;
			// Elements that are not recognised are ignored; whitespace nodes kept by
			// PreserveWhitespace fall through the switch as "#whitespace".
			foreach(XmlNode Child in root.ChildNodes)
			{
				// Child.Name is already a string, so ToString changes nothing.
				string name = Child.Name;
				string value = Child.InnerText;
				switch (name)
				{
					case "UserName": this.sUserName = value; break;
					case "UserGUID": this.sUserGUID = value; break;
					// Text that is not a number throws FormatException out of IsRequestError.
					case "UserID": this.lUserID = Convert.ToInt64(value, 10); break;
					case "PDSConnect": this.sPDSConnect = value; break;
					case "BasePath": this.sBasePath = value; break;
					// The same parsing rules as UserID.
					case "DBType": this.lDatabaseType = Convert.ToInt64(value, 10); break;
					case "SOAPRequestCookie": this.sSOAPRequestCookie = value; break;
				}
			}
			// Returning false means the request can be used.
			return false;
		}

		/// <summary>
		/// This function is to be used in conjunction with the ReplyError function,
		///	these three properties hold the values for the error number, message and status.
		///	COM errors hold the status and errormessage, the last property tells the main mtehod how to handle 
		///	the error.
		/// </summary>
		public void ReplyErrorMessageNumber(int Status, string ErrorMessage, int ErrorNumber)
		{
			// This only stores the values; no reply is built until ReplyError() is called.
			status = Status;
			errorMessage = ErrorMessage;
			errorNumber = ErrorNumber;
		}

		/// <summary>
		/// Sends an error reply built from the current Status, ErrorMessage and ErrorNumber.
		/// </summary>
		///	<returns>Properly formed error reply in XML format.</returns>
		public string ReplyError()
		{
			// The stored number is added to the message in brackets.
			return ReplyError(status, this.errorMessage, this.errorNumber);
		}

		/// <summary>
		///	Function to send an error reply back to the caller, using the current value
		///	of the ErrorMessage property as the error text.
		///	</summary>
		///	<param name="Status">The XML status code to send back.</param>
		///	<returns>a properly formatted XML reply signaling error to PDS.</returns>
		public string ReplyError(int Status)
		{
			// Writes a whole reply: HRESULT 0, the status, and an Error element holding the
			// current ErrorMessage.
			ReplyStart(Status);
			// A null errorMessage writes an empty Error element.
			ReplyProperty("Error", errorMessage);
			// The status travels only in the STATUS element; HRESULT is always "0".
			return ReplyEnd();
		}

		/// <summary>
		/// Used to send back an error message back to the caller (PDS usually).
		/// </summary>
		///	<param name="Status">The XML status code to send back, usually 1 to flag non-standard errors.</param>
		///	<param name="Message">The error message to return to the caller.</param>
		///	<returns>A properly formatted XML reply signaling error to the caller (usually PDS).</returns>
		public string ReplyError(int Status, string Message)
		{
			// The same reply shape as above, but with the message passed in.
			ReplyStart(Status);
			// Special XML characters in the message are escaped by the writer.
			ReplyProperty("Error", Message);
			// The returned string is the whole reply document.
			return ReplyEnd();
		}

		/// <summary>
		/// This function is to be used ot construct special error messages that can be parsed again in the main function
		/// </summary>
		public string ReplyError(int Status, string Message, int Number)
		{
			// The number is added to the text so it can be read back later.
			ReplyStart(Status);
			// Example: Message "Bad" with Number 5 gives "Bad (5)".
			ReplyProperty("Error", Message + " (" + Number.ToString() + ")");
			// The returned string is the whole reply document.
			return ReplyEnd();
		}

		/// <summary>
		/// Use this function when you want to signal to PDS that there was a badly
		///	formed request from PDS (e.g. when using IsRequestProperty() and Request
		///	Property() calls to access sub-parts of the request, if you do not properly
		///	check before using any of these functions, you could get a badly formed
		///	request value.
		/// </summary>
		///	In particular, make sure to check that the root element of the request
		///	is the command ID you think it is (always the case from PDS), and that
		///	you have checked before accessing a sub-element.
		///	<returns>A string with an XML errormessage, formatted to bee an invalid request.</returns>
		public string ReplyInvalidRequestError()
		{
			// If IsRequestError failed before a command was read, command is null and the reply
			// has no command element.
			return ReplyError(STATUS_INVALID_REQUEST, this.errorMessage);
		}

		/// <summary>
		/// <para>function is used to send back to PDS the correct error when a request is
		///	not understood.</para>
		///	<para>
		///	This is the correct function to use to indicate the extender received a
		///	command that is not one of the ones it understands, setting the ErrorMessage
		///	and the handled flag as well as returning a properly formated reply
		///	string.</para>
		///	</summary>
		///	<returns>Properly formatted XML error message.</returns>
		public string ReplyUnknownRequestError(ref short Handled)
		{
			// Tells the caller that this extender did not handle the command.
			Handled = REQUEST_NOT_HANDLED;
			// Replaces any earlier error message.
			this.errorMessage = "Unknown request";
			// The reply carries status 10001.
			return ReplyError(STATUS_UNKNOWN_REQUEST);
		}

		/// <summary>
		/// Function to begin constructing a reply.
		/// </summary>
		/// <param name="Status">
		/// You set the Status to StatusOK (zero) for a non-erroneous reply. If you want to return an error,
		///	set the parameter to a value of your choosing: by definition, the parameter
		///	must be greater than 1.
		/// </param>
		///	This function must be used when constructing a XML reply, before any
		///	calls to the ReplyProperty function.
		public void ReplyStart(int Status)
		{
			// Starts a new buffer each time, discarding any reply that was not finished.
			builder = new System.Text.StringBuilder();
			writer = new System.IO.StringWriter(builder);
			// Writes no XML declaration, so the reply starts straight at the Reply element.
			xmlWriter = new XmlTextWriter(writer);
			xmlWriter.WriteStartElement("Reply");
			// HRESULT is always "0"; errors show up only in STATUS.
			xmlWriter.WriteElementString("HRESULT", "0");
			xmlWriter.WriteElementString("STATUS", Status.ToString());
			// The reply is wrapped in an element named after the request's command; without a
			// command (a request error) the reply properties go straight below Reply.
			if (command != null)
				xmlWriter.WriteStartElement(command);
		}

		/// <summary>
		/// Overload when you have no error to report.
		/// </summary>
		public void ReplyStart()
		{
			// Status 0 means success.
			ReplyStart(Extender.STATUS_OK);
		}

		/// <summary>
		/// This function must be called after all reply has completed its construciton via the ReplyStart() and the ReplyProperty() calls
		/// </summary>
		///	To do any further work on the string, you should always pick open the reply string, using the
		///	XML DOM to retrieve the pieces you wish to concatenate to build your new string.
		public string ReplyEnd()
		{
			// The first close ends the command element and the second ends Reply; a reply property
			// left open would make these two close the wrong elements.
			if (command != null)
				xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			// Closing the writer also closes any elements still open.
			xmlWriter.Close();
			writer.Close();
			// The builder now holds the complete reply.
			return builder.ToString();
		}

		/// <summary>
		/// Writes raw text into the reply, for example to pass on SOAP xml.
		/// </summary>
		/// <param name="Text">The text to write unchanged into the reply.</param>
		public void ReplyText(string Text)
		{
			// The text is written without escaping; if it is not well-formed XML, the reply will
			// not be either.
			xmlWriter.WriteRaw(Text);
		}

		/// <summary>
		/// Use to write a new element under the root element. 
		/// </summary>
		/// <param name="Name">The Name of the new element.</param>
		/// <param name="Text">The text to set on the new element.</param>
		public void ReplyProperty(string Name, string Text)
		{
			// The text is escaped as it is written.
			xmlWriter.WriteElementString(Name, Text);
		}

		/// <summary>
		/// Builds a complete reply with the given raw text below the command element.
		/// </summary>
		/// <param name="Text">Text to write unchanged into the reply.</param>
		public string Reply(string Text)
		{
			// Wraps the raw text in a success reply.
			ReplyStart(Extender.STATUS_OK);
			// The text goes in unescaped.
			ReplyText(Text);
			// Returns the finished reply.
			return ReplyEnd();
		}

		/// <summary>
		/// Builds an empty reply.
		/// </summary>
		public string Reply()
		{
			// Gives a success reply with an empty command element.
			ReplyStart(Extender.STATUS_OK);
			// Returns the finished reply.
			return ReplyEnd();
		}
	}
}
