using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Security;

using Project.LanteRia.SAP.HR.Xml;
using Project.LanteRia.SAP.HR.Data;

namespace Project.LanteRia.SAP.HR
{
	/// <summary>
	/// Mediator with the PDS server.
	/// </summary>
	public class PDSInterface
	{
		/// <summary>
		/// Outline code separator; it also appears as the mask separator sent in every update.
		/// </summary>
		private const string OUTLINECODE_SEPARATOR_CHAR = "#";
		private const string OUTLINECODE_SEPARATOR_REPLACE_CHAR = "_";
		/// <summary>
		/// Reference to the PDS method
		/// </summary>
		private object pds								= null;
		/// <summary>
		/// Microsoft Project Session Coookie
		/// </summary>
		private string sessionCookie					= null;

		/// <summary>
		/// Constructor for the interface, the session cookie for the routing
		/// is needed.
		/// </summary>
		/// <param name="sessionCookie">Ms Project Session Cookie</param>
		public PDSInterface(string sessionCookie)
		{
			 // The cookie is passed with every PDS call and identifies the session.
			 this.sessionCookie = sessionCookie;
		}

		/// <summary>
		/// Escapes a value for use as XML element content
		/// </summary>
		/// <param name="value">Value to escape</param>
		/// <returns>Escaped value</returns>
		private static string EscapeXml(string value)
		{
			// Every string placed into request XML goes through here so that characters such as <
			// and & cannot break the request structure.
			return SecurityElement.Escape(value);
		}


		/// <summary>
		/// Gets all resource code values from Microsoft Project Server
		/// </summary>
		/// <param name="resourceUID">Resource UID</param>
		/// <returns>Collection of Resource code values</returns>
		public Hashtable GetResourceCodeValues(string resourceUID) 
		{
			// AutoCheckout 0 asks the server to read the values without checking the resource out.
			if ( resourceUID == null ) 
				throw new ArgumentNullException("resourceUID");

			//<Request>^M
			//<ResourceCodeValues>^M
			//<ResourceUID>11111000-0000-0000-8000-000000000000</ResourceUID>^M
			//<AutoCheckout>0</AutoCheckout>^M
			//</ResourceCodeValues>^M
			//</Request>^M

			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.Append("<Request><ResourceCodeValues>");
			stringBuilder.Append("<ResourceUID>"+EscapeXml(resourceUID)+"</ResourceUID><AutoCheckout>0</AutoCheckout>");
			stringBuilder.Append("</ResourceCodeValues></Request>");

			string resultXML = CallPDS(stringBuilder.ToString());
			PDSResourceCodeValuesParser parser = new PDSResourceCodeValuesParser();
			parser.Parse(resultXML);

			// Keys are column UIDs and values are the column values; null if the reply had no
			// <columns>.
			return parser.Values;
		}

		
		/// <summary>
		/// Updates a resource code value
		/// </summary>
		/// <param name="resourceUID">UID of the resource</param>
		/// <param name="customFieldUID">UID of custom field to update</param>
		/// <param name="customFieldValue">New value for custom field</param>
		public void UpdateResourceCodeValueCustomField(string resourceUID, string customFieldUID,
			string customFieldValue) 
		{
			if ( resourceUID == null ) 
				throw new ArgumentNullException("resourceUID");

			if ( customFieldUID == null ) 
				throw new ArgumentNullException("customFieldUID");

			//<Request>^M
			//<ResourceCodeValuesUpdate>^M
			//<ResourceUID>11111000-0000-0000-8000-000000000000</ResourceUID>^M
			//<AutoCheckin>0</AutoCheckin>^M
			//<Columns>^M
			//<Column>^M
			//<UID>eeeeeeee1111406494a4ae5c7c0c7473</UID>^M
			//<Value>Nuevooo valor</Value>^M
			//</Column>

			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.Append("<Request><ResourceCodeValuesUpdate>");
			// AutoCheckin 0 leaves the resource's check-out state as it was, so callers handle
			// check out and check in themselves.
			stringBuilder.Append("<ResourceUID>"+EscapeXml(resourceUID)+"</ResourceUID><AutoCheckin>0</AutoCheckin>");
			stringBuilder.Append("<Columns><Column><UID>"+EscapeXml(customFieldUID)+"</UID><Value>"+EscapeXml(customFieldValue)+"</Value></Column></Columns>");
			stringBuilder.Append("</ResourceCodeValuesUpdate></Request>");

			CallPDS(stringBuilder.ToString());
		}

		/// <summary>
		/// Activates a resource on PS
		/// </summary>
		/// <param name="resourceUID">UID of the resource to deactivate</param>
		public void ActivateResource(string resourceUID)
		{
			if ( resourceUID == null ) 
				throw new ArgumentNullException("resourceUID");

//			<Request>^M
//			<ResourceActivate>^M
//			<ResourceUID>11111000-0000-0000-8000-000000000000</ResourceUID>^M
//			</ResourceActivate>^M
//			</Request>^M
			CallPDS("<Request><ResourceActivate><ResourceUID>"+EscapeXml(resourceUID)+"</ResourceUID></ResourceActivate></Request>");
		}

		/// <summary>
		/// Create a specific resource
		/// </summary>
		/// <param name="resource">Resource</param>
		/// <param name="includeNTAccount">Froce inclusion of NT account</param>
		/// <returns>UID for the newly created resource</returns>
		public string CreateResource(HumanResource resource, bool includeNTAccount)
		{
			if ( resource == null )
				throw new ArgumentNullException("resource");

//			<Request>^M
//			<ResourcesAdd>^M
//			<Resources>^M
//			<Resource>^M
//			<Name>nombre2</Name>^M
//			<EmailAddress>43525</EmailAddress>^M
//			<NTAccount>rr</NTAccount>^M
//			<StandardRate>43555</StandardRate>^M
//			<OvertimeRate>23554</OvertimeRate>^M
//			</Resource>^M
//			</Resources>^M
//			</ResourcesAdd>^M
//			</Request>^M

			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.Append("<Request><ResourcesAdd><Resources>");
			stringBuilder.Append("<Resource>");
			stringBuilder.Append("<Name>"+EscapeXml(resource.Name)+"</Name>");
			stringBuilder.Append("<EmailAddress>"+EscapeXml(resource.email)+"</EmailAddress>");

			// The NT account is sent only when asked; otherwise the server keeps whatever account
			// it has.
			if ( includeNTAccount )
				stringBuilder.Append("<NTAccount>"+EscapeXml(resource.windowsAccount)+"</NTAccount>");

			// Rates are appended with the current culture's number format, not escaped.
			stringBuilder.Append("<StandardRate>"+resource.StandardRate+"</StandardRate>");
			stringBuilder.Append("<OvertimeRate>"+resource.OvertimeRate+"</OvertimeRate>");

			stringBuilder.Append("</Resource>");
			stringBuilder.Append("</Resources></ResourcesAdd></Request>");

			// response:
			//<?xml version="1.0" ?> 
			//<Reply xmlns:usr="urn:fw-user">
			//<reqrid>1108353563</reqrid>
			//<STATUS>0</STATUS>
			//<HRESULT>0</HRESULT>
			//<resources>
			//<resource>
			//<resourceuid>00000000-0000-4ed1-9dee-4862c0b4f726</resourceuid>
			//</resource>
			//</resources>
			//</Reply>
			// CallPDS throws on a bad HRESULT or STATUS, so a reply that gets here has reported
			// success.
			string resultXML = CallPDS(stringBuilder.ToString());
			
			if ( resultXML != null ) 
			{
				PDSResourcesAddParser parser = new PDSResourcesAddParser();
				parser.Parse(resultXML);

				// get Values Collection:
				Hashtable valuesCollection = parser.Values;
				// The reply is looked up by resource name; a reply without <name> gives the UID
				// of its one resource under "".
				return (string)(valuesCollection[resource.Name] ?? valuesCollection[""]);
			}
			else
				return null;
		}

		/// <summary>
		/// Check out a resource
		/// </summary>
		/// <param name="resourceUID">UID of the resource to check out</param>
		public void CheckOutResource(string resourceUID) 
		{
			if ( resourceUID == null ) 
				throw new ArgumentNullException("resourceUID");

//			<Request>^M
//			<ResourcesCheckout>^M
//			<Resource>^M
//			<ResourceUID>11111000-0000-0000-8000-000000000000</ResourceUID>^M
//			</Resource>^M
//			</ResourcesCheckout>^M
//			</Request>^M
			CallPDS("<Request><ResourcesCheckout><Resource><ResourceUID>"+EscapeXml(resourceUID)+"</ResourceUID></Resource></ResourcesCheckout></Request>");
		}

		/// <summary>
		/// Check in a resource
		/// </summary>
		/// <param name="resourceUID">UID of the resource to check in</param>
		public void CheckInResource(string resourceUID) 
		{
			if ( resourceUID == null ) 
				throw new ArgumentNullException("resourceUID");

//			<Request>^M
//			<ResourcesCheckin>^M
//			<Resource>^M
//			<ResourceUID>11111000-0000-0000-8000-000000000000</ResourceUID>^M
//			</Resource>^M
//			</ResourcesCheckin>^M
//			</Request>^M
			CallPDS("<Request><ResourcesCheckin><Resource><ResourceUID>"+EscapeXml(resourceUID)+"</ResourceUID></Resource></ResourcesCheckin></Request>");
		}

		/// <summary>
		/// Updates a specific resource
		/// </summary>
		/// <param name="resource">Resource</param>
		/// <param name="includeNTAccount">Froce inclusion of NT account</param>
		public void UpdateResource(HumanResource resource, bool includeNTAccount)
		{
			if ( resource == null )
				throw new ArgumentNullException("resource");

			// An update needs the server UID of an existing resource; a resource that was never
			// created cannot be updated.
			if ( resource.projResourceUID == null )
				throw new ArgumentException("HumanResource.projResourceUID must be defined !");

//			<Request>^M
//			<ResourcesUpdate>^M
//			<Resources>^M
//			<Resource>^M
//			<ResourceUID>11111000-0000-0000-8000-000000000000</ResourceUID>^M
//			<Name>hola</Name>^M
//			<EmailAddress>ff</EmailAddress>^M
//			<NTAccount>ff</NTAccount>^M
//			<Group>32</Group>^M
//			<StandardRate>124</StandardRate>^M
//			<OvertimeRate>122</OvertimeRate>^M
//			</Resource>^M
//			</Resources>^M
//			</ResourcesUpdate>^M
//			</Request>^M

			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.Append("<Request><ResourcesUpdate><Resources>");
			stringBuilder.Append("<Resource><ResourceUID>"+EscapeXml(resource.projResourceUID)+"</ResourceUID>");
			stringBuilder.Append("<Name>"+EscapeXml(resource.Name)+"</Name>");
			stringBuilder.Append("<EmailAddress>"+EscapeXml(resource.email)+"</EmailAddress>");
			
			if ( includeNTAccount )
				stringBuilder.Append("<NTAccount>"+EscapeXml(resource.windowsAccount)+"</NTAccount>");
			
			stringBuilder.Append("<StandardRate>"+resource.StandardRate+"</StandardRate>");
			stringBuilder.Append("<OvertimeRate>"+resource.OvertimeRate+"</OvertimeRate>");

			stringBuilder.Append("</Resource>");
			stringBuilder.Append("</Resources></ResourcesUpdate></Request>");


			// response:
			//<?xml version="1.0" ?> 
			//<Reply xmlns:usr="urn:fw-user">
			//<reqrid>1108354043</reqrid>
			//<STATUS>0</STATUS>
			//<HRESULT>0</HRESULT>
			//</Reply>
            CallPDS(stringBuilder.ToString());
		}


		/// <summary>
		/// Updates a resource enterprise outline code value
		/// </summary>
		/// <param name="resourceUID">UID of the resource</param>
		/// <param name="enterpriseFieldUID">UID of G column</param>
		/// <param name="valueUID">UID of the new value</param>
		public void UpdateEnterpriseResourceOutlineCodeValue(string resourceUID, 
			string enterpriseFieldUID, string valueUID) 
		{
			if ( resourceUID == null ) 
				throw new ArgumentNullException("resourceUID");

			if ( enterpriseFieldUID == null ) 
				throw new ArgumentNullException("enterpriseFieldUID");

			if ( valueUID == null ) 
				throw new ArgumentNullException("valueUID");

			//<Request>^M
			//<ResourceCodeValuesUpdate>^M
			//<ResourceUID>11111000-0000-0000-8000-000000000000</ResourceUID>^M
			//<AutoCheckin>0</AutoCheckin>^M
			//<Columns>^M
			//<Column>^M
			//<UID>eeeeeeee1111406494a4ae5c7c0c7473</UID>^M
			//<ValueUID>11eb5104</ValueUID>^M
			//</Column>

			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.Append("<Request><ResourceCodeValuesUpdate><ResourceUID>");
			stringBuilder.Append(EscapeXml(resourceUID));
			stringBuilder.Append("</ResourceUID><AutoCheckin>0</AutoCheckin>");
			stringBuilder.Append("<Columns><Column><UID>");
			stringBuilder.Append(EscapeXml(enterpriseFieldUID));
			stringBuilder.Append("</UID><ValueUID>");
			stringBuilder.Append(EscapeXml(valueUID));
			stringBuilder.Append("</ValueUID></Column></Columns>");
			stringBuilder.Append("</ResourceCodeValuesUpdate></Request>");

			// response:
			//<?xml version="1.0" ?> 
			//<Reply xmlns:usr="urn:fw-user">
			//<reqrid>1108355948</reqrid>
			//<STATUS>0</STATUS>
			//<HRESULT>0</HRESULT>
			//</Reply>
            CallPDS(stringBuilder.ToString());
		}

		/// <summary>
		/// Get Enterprise Outline Codes tree
		/// </summary>
		/// <returns>Hashtable with Value&lt;-&gt;Description values</returns>
		public Hashtable GetEnterpriseOutlineCodeValues(int codeType) 
		{
			//<Request>
			//<EnterpriseOutlineCodes>
			//<CodeType>4</CodeType>
			//</EnterpriseOutlineCodes>
			//</Request>

			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.Append("<Request><EnterpriseOutlineCodes><CodeType>");
			// codeType is an int, so it needs no escaping.
			stringBuilder.Append(codeType);
			stringBuilder.Append("</CodeType></EnterpriseOutlineCodes></Request>");

			string resultXML = CallPDS(stringBuilder.ToString());
			PDSEnterpriseOutlineCodeValuesParser parser = new PDSEnterpriseOutlineCodeValuesParser();
			parser.Parse(resultXML);

			return parser.OutlineCodes;
		}

		/// <summary>
		/// Deletes a user with a specific suffix
		/// </summary>
		/// <param name="resourceUID">UID of the resource to delete</param>
		/// <param name="suffix">Name Suffix</param>
		public void DeleteResource(string resourceUID, string suffix)
		{
			if ( resourceUID == null ) 
				throw new ArgumentNullException("resourceUID");

			if ( suffix == null ) 
				throw new ArgumentNullException("suffix");

//			<Request>
//			<ResourcesDelete>
//			<Resource>
//			<ResourceUID>ffffffffffffe64994a46d34b8a26f74</ResourceUID>
//			<ResourceNameSuffix> ( Dado de Baja )</ResourceNameSuffix>
//			</Resource>
//			</ResourcesDelete>
//			</Request>

			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.Append("<Request><ResourcesDelete>");
			// The suffix is sent to the server alongside the delete request.
			stringBuilder.Append("<Resource><ResourceUID>"+EscapeXml(resourceUID)+"</ResourceUID><ResourceNameSuffix>"+EscapeXml(suffix)+"</ResourceNameSuffix></Resource>");
			stringBuilder.Append("</ResourcesDelete></Request>");

			// response:
			//<?xml version="1.0" ?> 
			//<Reply xmlns:usr="urn:fw-user">
			//<reqrid>1108355948</reqrid>
			//<STATUS>0</STATUS>
			//<HRESULT>0</HRESULT>
			//</Reply>
            CallPDS(stringBuilder.ToString());
		}

		/// <summary>
		/// Deactivates a resource on PS
		/// </summary>
		/// <param name="resourceUID">UID of the resource to deactivate</param>
		public void DeactivateResource(string resourceUID)
		{
			if ( resourceUID == null ) 
				throw new ArgumentNullException("resourceUID");

//			<Request>
//			<ResourceDeactivate>
//			<ResourceUID>11111000-0000-0000-8000-000000000000</ResourceUID>
//			</ResourceDeactivate>
//			</Request>

			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.Append("<Request><ResourceDeactivate>");
			stringBuilder.Append("<ResourceUID>"+EscapeXml(resourceUID)+"</ResourceUID>");
			stringBuilder.Append("</ResourceDeactivate></Request>");

			// response:
			//<?xml version="1.0" ?> 
			//<Reply xmlns:usr="urn:fw-user">
			//<reqrid>1108355948</reqrid>
			//<STATUS>0</STATUS>
			//<HRESULT>0</HRESULT>
			//</Reply>
			CallPDS(stringBuilder.ToString());
		}

		/// <summary>
		/// Check Out Resource Global
		/// </summary>
		public void CheckOutResourceGlobal() 
		{
			// ProjectType 3 is used for the resource-wide check out; CheckInResourceGlobal
			// releases it with the same type.
			CallPDS("<Request><ProjectsCheckout><Project><ProjectType>3</ProjectType></Project></ProjectsCheckout></Request>");
		}


		/// <summary>
		/// Check Out Global
		/// </summary>
		public void CheckOutGlobal()
		{
			// ProjectType 2 is used here; CheckInGlobal releases it with the same type.
			CallPDS("<Request><ProjectsCheckout><Project><ProjectType>2</ProjectType></Project></ProjectsCheckout></Request>");
		}

		/// <summary>
		/// Check In Resource Global
		/// </summary>
		public void CheckInResourceGlobal() 
		{
			CallPDS("<Request><ProjectsCheckin><Project><ProjectType>3</ProjectType></Project></ProjectsCheckin></Request>");
		}


		/// <summary>
		/// Check In Global
		/// </summary>
		public void CheckInGlobal()
		{
			CallPDS("<Request><ProjectsCheckin><Project><ProjectType>2</ProjectType></Project></ProjectsCheckin></Request>");
		}

		/// <summary>
		/// Gets all the resources from the system.
		/// </summary>
		/// <returns>List of resources</returns>
		public HumanResource[] GetResources()
		{
//			<Request>
//			<ResourcesStatus>
//			<ResourceType>6</ResourceType>
//			</ResourcesStatus>
//			</Request>

			string response = CallPDS("<Request><ResourcesStatus><ResourceType>6</ResourceType></ResourcesStatus></Request>");
		
			# region response example
			//<?xml version="1.0" ?> 
			//<Reply xmlns:usr="urn:fw-user">
			//<reqrid>1108594000</reqrid>
			//<STATUS>0</STATUS>
			//<HRESULT>0</HRESULT>
			//<ResourceStatuses>
			//<status>
			//<resourceuid>11222000-0000-0000-8000-000000000000</resourceuid>
			//<resourcename>Admin MSProject</resourcename>
			//<resourceparentfolder>/</resourceparentfolder>
			//<workgroup>2</workgroup>
			//<resourcecheckedout>0</resourcecheckedout>
			//<resourceuserwrite>1</resourceuserwrite>
			//<isPDA>0</isPDA>
			//<usingresourcetimesheet>1</usingresourcetimesheet>
			//<isActive>1</isActive>
			//</status>
			//<status>
			//<resourceuid>11222000-0000-0000-8000-000000000010</resourceuid>
			//<resourcename>MS Project Server</resourcename>
			//<resourceparentfolder>/</resourceparentfolder>
			//<workgroup>2</workgroup>
			//<resourcecheckedout>0</resourcecheckedout>
			//<resourceuserwrite>1</resourceuserwrite>
			//<isPDA>0</isPDA>
			//<usingresourcetimesheet>1</usingresourcetimesheet>
			//<isActive>1</isActive>
			//</status>
			//</ResourceStatuses>
			//</Reply>		
			# endregion

			PDSResourceStatusResponseParser parser = new PDSResourceStatusResponseParser();
			// Returns null when no element matched the parser's status tag.
			parser.Parse(response);

			return parser.Resources;
		}

		/// <summary>
		/// Updates the codes of an enterprise outline code value
		/// </summary>
		/// <param name="enterpriseUID">Enterprise UID</param>
		/// <param name="xmlNodeStructure">Structure for the request</param>
		public void UpdateEnterpriseOutlineCodeValues(string enterpriseUID, string xmlNodeStructure) 
		{ 
			if ( enterpriseUID == null )
				throw new ArgumentNullException("enterpriseUID");

			//<Request>
			//<EnterpriseOutlineCodeUpdate>
			//<OutlineCode>
			//<UID>1104fe95</UID>
			//<Nodes>
			//<Node>
			//<Code>uno</Code><Value>11eb5104</Value><Description>Value 4 nivel1</Description><Note></Note>
			//<CleanedCode>uno</CleanedCode><CodeError>0</CodeError><MaskError>0</MaskError><ParentError>0</ParentError>
			//</Node>
			//<Node>
			//<Code>prueba#1</Code><Value>11eb6379</Value><Description>prueba 1</Description><Note></Note><CleanedCode>prueba1</CleanedCode>
			//<CodeError>0</CodeError><MaskError>0</MaskError><ParentError>0</ParentError>
			//</Node>
			//</Nodes>
			//<Masks>
			//<Mask><Level>1</Level><Type>3</Type><Separator>#</Separator></Mask>
			//<Mask><Level>2</Level><Type>3</Type><Separator>#</Separator></Mask>
			//<Mask><Level>3</Level><Type>3</Type><Separator>#</Separator></Mask>
			//<Mask><Level>4</Level><Type>3</Type><Separator>#</Separator></Mask>
			//<Mask><Level>5</Level><Type>3</Type><Separator>#</Separator></Mask>
			//<Mask><Level>6</Level><Type>3</Type><Separator>#</Separator></Mask>
			//<Mask><Level>7</Level><Type>3</Type><Separator>#</Separator></Mask>
			//<Mask><Level>8</Level><Type>3</Type><Separator>#</Separator></Mask>
			//<Mask><Level>9</Level><Type>3</Type><Separator>#</Separator></Mask>
			//<Mask><Level>10</Level><Type>3</Type><Separator>#</Separator></Mask>
			//</Masks>
			//</OutlineCode>
			//</EnterpriseOutlineCodeUpdate>
			//</Request>

			StringBuilder stringBuilder = new StringBuilder();

			// Every '#' in the caller's node XML becomes '_', so codes may not carry '#' through
			// to the server. Example: "prueba#1" is sent as "prueba_1".
			xmlNodeStructure = xmlNodeStructure.Replace(OUTLINECODE_SEPARATOR_CHAR, OUTLINECODE_SEPARATOR_REPLACE_CHAR);
			stringBuilder.Append("<Request><EnterpriseOutlineCodeUpdate><OutlineCode><UID>"+EscapeXml(enterpriseUID)+"</UID>"); 
			stringBuilder.Append("<Nodes>"); 
			// The node structure is inserted as raw XML and is not escaped; the caller must supply
			// well-formed <Node> elements.
			stringBuilder.Append(xmlNodeStructure); 
			stringBuilder.Append("</Nodes>"); 

			stringBuilder.Append("<Masks>"); 
			// Ten levels are declared, each with the same type and '#' separator, so codes deeper
			// than ten levels have no mask.
			stringBuilder.Append("<Mask><Level>1</Level><Type>3</Type><Separator>#</Separator></Mask>");
			stringBuilder.Append("<Mask><Level>2</Level><Type>3</Type><Separator>#</Separator></Mask>");
			stringBuilder.Append("<Mask><Level>3</Level><Type>3</Type><Separator>#</Separator></Mask>");
			stringBuilder.Append("<Mask><Level>4</Level><Type>3</Type><Separator>#</Separator></Mask>");
			stringBuilder.Append("<Mask><Level>5</Level><Type>3</Type><Separator>#</Separator></Mask>");
			stringBuilder.Append("<Mask><Level>6</Level><Type>3</Type><Separator>#</Separator></Mask>");
			stringBuilder.Append("<Mask><Level>7</Level><Type>3</Type><Separator>#</Separator></Mask>");
			stringBuilder.Append("<Mask><Level>8</Level><Type>3</Type><Separator>#</Separator></Mask>");
			stringBuilder.Append("<Mask><Level>9</Level><Type>3</Type><Separator>#</Separator></Mask>");
			stringBuilder.Append("<Mask><Level>10</Level><Type>3</Type><Separator>#</Separator></Mask>");
			stringBuilder.Append("</Masks>"); 
			stringBuilder.Append("</OutlineCode></EnterpriseOutlineCodeUpdate></Request>");

			// response:
			//<?xml version="1.0" ?> 
			//<Reply xmlns:usr="urn:fw-user">
			//<reqrid>1108355948</reqrid>
			//<STATUS>0</STATUS>
			//<HRESULT>0</HRESULT>
			//</Reply>
			CallPDS(stringBuilder.ToString());
		}

		/// <summary>
		/// Calls the PDS Method
		/// </summary>
		/// <param name="xmlCommand">xmlCommand for PDS</param>
		/// <returns>Reply from PDS</returns>
		public string CallPDS(string xmlCommand )
		{
			// The instance is created once and reused for later calls on this object.
			if ( pds == null )
			{
				pds = Microsoft.VisualBasic.Interaction.CreateObject("PDS.CMain", "");

				if ( pds == null )
					throw new ApplicationException("can't get PDS Reference");
			}
			Type pdsType		= pds.GetType();
		
			object[] arguments  = new object[]{sessionCookie, xmlCommand};
		
			// Late-bound call through reflection; the cookie routes the request to the caller's
			// session.
			string reply		=	(string)pdsType.InvokeMember("SOAPXmlRequest", System.Reflection.BindingFlags.InvokeMethod,
				null, pds, arguments);

			// Check the reply for errors:
			XmlDocument xml = new XmlDocument();
			// No resolver, so the reply cannot pull in external entities or DTDs.
			xml.XmlResolver = null;
			xml.LoadXml(reply);
			XmlNode hresult = xml.SelectSingleNode("Reply/HRESULT");
			XmlNode statusResult = xml.SelectSingleNode("Reply/STATUS");
			// A reply missing either field is treated as a failure, as is any nonzero value. A
			// non-numeric value makes int.Parse throw FormatException.
			if ( ( hresult  != null ) && ( statusResult  != null ) )
			{
				// Check hresult:
				int HRESULT = int.Parse(hresult.InnerText);
				int STATUS = int.Parse(statusResult.InnerText);

				if ( ( HRESULT != 0 ) || ( STATUS != 0 ) )
				{
					// The full request text is put in the message, including any names and
					// accounts in it.
					throw new ApplicationException("PDS Call failed ! HRESULT: " + HRESULT + " STATUS: "+STATUS + " Command: " + xmlCommand);
				}
			}
			else
				throw new ApplicationException("PDS Call failed ! HRESULT or STATUS not received !");

			return reply;
		}
	}
}
