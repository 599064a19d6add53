/*
 * Holds one link between an employee ID and an organization unit, with a manager flag, and writes
 * it as a ResourceMapping XML element in its own document; all four child elements are always
 * written.
 */
using System.Xml;

namespace Project.LanteRia.SAP.HR.Data
{
	public class ResourceMapping
	{
		public	string	sapEmployeeID;
		public	string	orgUnitID;
		public	string	orgUnitText;
		public	bool	isManager;

		public XmlNode ToXml()
		{
			XmlDocument xmlDocument= new XmlDocument();
			XmlElement		mappingElement = xmlDocument.CreateElement("ResourceMapping");
			XmlElement		sapEmployeeIDElement = xmlDocument.CreateElement("SAPID");
			XmlElement		orgUnitIDElement = xmlDocument.CreateElement("SAPOrgID");
			XmlElement		orgUnitTextElement = xmlDocument.CreateElement("SAPOrgText");
			XmlElement		managerElement = xmlDocument.CreateElement("Manager");

			sapEmployeeIDElement.InnerText=this.sapEmployeeID;
			orgUnitIDElement.InnerText=this.orgUnitID;
			orgUnitTextElement.InnerText=this.orgUnitText;
			// Written as bool.ToString text, "True" or "False".
			managerElement.InnerText= this.isManager.ToString();

			mappingElement.AppendChild(sapEmployeeIDElement);
			mappingElement.AppendChild(orgUnitIDElement);
			mappingElement.AppendChild(orgUnitTextElement);
			mappingElement.AppendChild(managerElement);
			
			xmlDocument.AppendChild(mappingElement);
			return xmlDocument.LastChild;
		}
	}
}
