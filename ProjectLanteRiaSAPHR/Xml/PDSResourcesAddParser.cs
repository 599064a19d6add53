using System;
using System.Xml;
using System.IO;
using System.Collections;
namespace Project.LanteRia.SAP.HR.Xml
{
	/// <summary>
	/// Parse a PDS response from a ResourcesAdd
	/// </summary>
	public class PDSResourcesAddParser
	{
		/*
			Response to a ResourcesAdd :
			
			<?xml version="1.0" ?> 
			<Reply xmlns:usr="urn:fw-user">
				<reqrid>1108353563</reqrid>
				<STATUS>0</STATUS>
				<HRESULT>0</HRESULT>
				<resources>
					<resource>
						<resourceuid>f5f24b9b-f845-4ed1-9dee-4862c0b4f726</resourceuid>
					</resource>
				</resources>
			</Reply>
		*/

		/// <summary>
		/// Name of the node for resource codes
		/// </summary>
		private const string RESOURCES_NODENAME="resources";
		/// <summary>
		/// Name of the node for columns
		/// </summary>
		private	const string RESOURCE_NODENAME="resource";
		/// <summary>
		/// Name of the node for the column UID
		/// </summary>
		private	const string RESOURCEUID_NODENAME="resourceuid";
		/// <summary>
		/// Name of the node for the column name
		/// </summary>
		private	const string RESOURCENAME_NODENAME="name";

		/// <summary>
		/// Hashtable with all resource code values in the response
		/// </summary>
		private System.Collections.Hashtable values = null;
		/// <summary>
		/// Value name for the resource
		/// </summary>
		private string currentResourceName = null;
		/// <summary>
		/// Value UID for the current resource
		/// </summary>
		private string currentResourceUID = null;

		/// <summary>
		/// Parser constructor
		/// </summary>
		public PDSResourcesAddParser()
		{
		}

		/// <summary>
		/// Hashtable with the values
		/// </summary>
		public Hashtable Values
		{
			// Keys are resource names and values are resource UIDs; null if no <resources> element
			// was seen.
			get { return values; }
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

			values = null;
			currentResourceName = null;
			currentResourceUID = null;

			xmlReader.MoveToContent();						
			
			while (xmlReader.Read())
			{
				switch(xmlReader.NodeType)
				{
					case XmlNodeType.Element: 
						switch ( string.IsInterned(xmlReader.Name.ToLower()) )
						{

							case RESOURCES_NODENAME :
								if ( values == null ) 
									values = new Hashtable();
								break;
			
							case RESOURCE_NODENAME:
								if ( values == null ) 
									throw new FormatException("<resource> must be inside of a <resources> node");
								break;

							case RESOURCEUID_NODENAME:
								// Each field may be read once per resource; finding it set means a
								// second one before </resource>.
								if ( currentResourceUID != null ) 
									throw new FormatException("<resourceuid> must be inside of a <resource> node");
								currentResourceUID = xmlReader.ReadString();
								break;

							case RESOURCENAME_NODENAME:
								if ( currentResourceName != null ) 
									throw new FormatException("<name> must be inside of a <resource> node");
								currentResourceName = xmlReader.ReadString();
								break;
						}
						break;
					case XmlNodeType.EndElement:
						switch ( string.IsInterned(xmlReader.Name.ToLower()) )
						{

							case RESOURCE_NODENAME:
								if ( values == null ) 
									throw new FormatException("<resource> node not opened...");

								// The name is the key; a <resource> without <name>, as in the
								// sample reply, is kept under "". Duplicate names throw.
								values.Add(currentResourceName == null ? "" : currentResourceName,currentResourceUID);
								// Cleared so the next <resource> passes the once-per-resource
								// checks.
								currentResourceUID = null;
								currentResourceName= null;
								break;
						}
						break;
				}
			}
		}
	}
}
