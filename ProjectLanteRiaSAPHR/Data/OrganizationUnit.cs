/*
 * Builds a tree of organization units, each with an ID, a text and a parent link, and writes a
 * unit with all its descendants as nested XML. AddChild links parent and child in both directions.
 */
using System;
using System.Xml;
using System.Collections;
namespace Project.LanteRia.SAP.HR.Data
{
	public class OrganizationUnit
	{
		public	string	orgUnitID;
		public	string	orgUnitText;
		OrganizationUnit parent;
		/// <summary>
		/// Created on the first AddChild, so it is null for a leaf.
		/// </summary>
		ArrayList childs;


		public OrganizationUnit()
		{	}

		public string GetOrgUnitValue()
		{ return this.orgUnitID+" - "+this.orgUnitText; }

		public void SetParent(OrganizationUnit parentUnit)
		{	this.parent = parentUnit;	}

		public void AddChild( OrganizationUnit orgUnit )
		{
			if(orgUnit==null)
				throw new System.ArgumentNullException("orgUnit");
			if(childs==null)
				childs = new ArrayList();

			orgUnit.SetParent(this);
			this.childs.Add(orgUnit);
		}

		public OrganizationUnit[] GetChilds()
		{
			// A leaf yields null, not an empty array.
			if(childs == null || childs.Count == 0)
				return null;
			else
			{
				return (OrganizationUnit[])this.childs.ToArray( typeof(OrganizationUnit) );
			}
		}

		public XmlNode ToXml()
		{
			XmlDocument xmlDocument= new XmlDocument();
			XmlElement orgUnitNode = xmlDocument.CreateElement("OrganizationUnit");
			XmlElement orgUnitName = xmlDocument.CreateElement("OrgName");
			XmlElement orgUnitIDName = xmlDocument.CreateElement("SAPOrgID");
			orgUnitIDName.InnerText=this.orgUnitID;
			orgUnitName.InnerText=this.orgUnitText;
			orgUnitNode.AppendChild(orgUnitIDName);
			orgUnitNode.AppendChild(orgUnitName);
			
			if(childs!= null && childs.Count>0)
			{
				// Each child's node comes from its own document, so it is deep-imported before
				// appending; the recursion nests grandchildren the same way.
				foreach(OrganizationUnit child in childs)
					orgUnitNode.AppendChild( xmlDocument.ImportNode(child.ToXml(),true) );
			}

			xmlDocument.AppendChild(orgUnitNode);
			return xmlDocument.LastChild;
		}
	}
}
