using System;
using System.Xml;
using System.IO;
using System.Collections;
using Project.LanteRia.SAP.HR.Data;

namespace Project.LanteRia.SAP.HR.Xml
{
	/// <summary>
	/// Parse a PDS response from a Request/ResourcesStatus
	/// </summary>
	public class PDSResourceStatusResponseParser
	{
		/*
			Response for a Request/ResourcesStatus query :
<?xml version="1.0" ?> 
<Reply xmlns:usr="urn:fw-user">
<reqrid>1109963870</reqrid>
<STATUS>0</STATUS>
<HRESULT>0</HRESULT>
<ResourceStatuses>
<status>
<resourceuid>b9ae46c4-1b55-96b7-936a-af5653cd33fa</resourceuid>
<resourceparentfolder>/</resourceparentfolder>
<workgroup>2</workgroup>
<resourcecheckedout>0</resourcecheckedout>
<resourceuserwrite>1</resourceuserwrite>
<isPDA>0</isPDA>
<usingresourcetimesheet>1</usingresourcetimesheet>
<isActive>1</isActive>
</status></ResourceStatuses></Reply>
		*/
		/// <summary>
		/// Name of the node for resource codes
		/// </summary>
		private const string RESOURCESTATUS_NODENAME="resourcestatus";
		/// <summary>
		/// Name of the node for columns
		/// </summary>
		private	const string RESOURCEUID_NODENAME="resourceuid";
		/// <summary>
		/// Name of the node for the column UID
		/// </summary>
		private	const string RESOURCENAME_NODENAME="resourcename";
		/// <summary>
		/// Name of the node for the column name
		/// </summary>
		private	const string RESCHECKEDOUT_NODENAME="resourcecheckedout";
		/// <summary>
		/// Name of the node for the column name
		/// </summary>
		private	const string RESISWRITEABLE_NODENAME="resourceuserwrite";
		/// <summary>
		/// Name of the node for the column name
		/// </summary>
		private	const string RESISACTIVE_NODENAME="isactive";
		/// <summary>
		/// Hashtable with all resource code values in the response
		/// </summary>
		private System.Collections.ArrayList resources = null;
		/// <summary>
		/// Value name for the resource
		/// </summary>
		private HumanResource currentResource = null;



		/// <summary>
		/// Parser constructor
		/// </summary>
		public PDSResourceStatusResponseParser()
		{
		}

		/// <summary>
		/// Resources
		/// </summary>
		public HumanResource[] Resources
		{
			// A fresh array is built on every get; null when no status element matched.
			get { if ( resources != null ) return (HumanResource[])resources.ToArray(typeof(HumanResource)); else return null; }
		}

		/// <summary>
		/// Parse output of Request.GetResourceCodeValues
		/// </summary>
		/// <param name="xmlText">XML Text</param>
		public void Parse ( string xmlText )
		{
			if ( xmlText == null ) 
				throw new ArgumentNullException();

			StringReader reader = new StringReader(xmlText);
			XmlTextReader xmlReader= new XmlTextReader(reader);
			xmlReader.XmlResolver=null;
              
			resources = null;
			currentResource = null;
			
			xmlReader.MoveToContent();						
			
			while (xmlReader.Read())
			{
				switch(xmlReader.NodeType)
				{
					case XmlNodeType.Element: 
						switch ( string.IsInterned(xmlReader.Name.ToLower()) )
						{

							// Only elements named "resourcestatus" (any case) start a resource;
							// other element names are not matched here.
							case RESOURCESTATUS_NODENAME :
								if ( resources == null ) 
									resources = new ArrayList();
								// Status elements cannot be nested; a second open before the close
								// is rejected.
								if ( currentResource != null )
									throw new FormatException("<resourcestatus> opened, before closing the previous.");
								currentResource = new HumanResource();
								break;
			
							case RESOURCEUID_NODENAME:
								if ( currentResource == null ) 
									throw new FormatException("<resourceuid> must be inside of a <resourcestatus> node");
								currentResource.projResourceUID = xmlReader.ReadString();
								break;

							case RESOURCENAME_NODENAME:
								if ( currentResource == null ) 
									throw new FormatException("<resourcename> must be inside of a <resourcestatus> node");
								currentResource.Name = xmlReader.ReadString();
								break;

							case RESCHECKEDOUT_NODENAME:
								if ( currentResource == null ) 
									throw new FormatException("<resourcecheckedout> must be inside of a <resourcestatus> node");
								// Only the exact text "1" counts as true; "0", empty or other text
								// gives false.
								currentResource.checkedOut = xmlReader.ReadString().Equals("1");
								break;

							case RESISWRITEABLE_NODENAME:
								if ( currentResource == null ) 
									throw new FormatException("<resourceuserwrite> must be inside of a <resourcestatus> node");
								// Same rule: only "1" marks the resource as writeable.
								currentResource.isWriteable = xmlReader.ReadString().Equals("1");
								break;

							case RESISACTIVE_NODENAME:
								if ( currentResource == null ) 
									throw new FormatException("<isactive> must be inside of a <resourcestatus> node");
								// The tag is matched lowercased, so <isActive> in the reply
								// matches.
								currentResource.isActive = xmlReader.ReadString().Equals("1");
								break;

						}
						break;
					case XmlNodeType.EndElement:
						switch ( string.IsInterned(xmlReader.Name.ToLower()) )
						{

							case RESOURCESTATUS_NODENAME:
								if ( resources == null ) 
									throw new FormatException("<resourcestatus> node not opened...");

								// Resources are kept in the order the reply lists them.
								resources.Add(currentResource);
								currentResource= null;
								break;
						}
						break;
				}
			}
		}
	}
}
