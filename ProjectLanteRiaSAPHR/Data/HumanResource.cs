/*
 * Holds one employee record from HR data and turns it into a standalone HumanResource XML element.
 * The rate setters rewrite the decimal point to the current culture's currency separator as values
 * come in. Name falls back to a composed label when none was set. ToXml reads the fields at call
 * time, so set every value before serializing.
 */
using System;
using System.Xml;
using System.Globalization;
namespace Project.LanteRia.SAP.HR.Data
{
	public class HumanResource
	{

		private string	sapEmployeeID;
		private string	employeeFirstname;
		private string	employeeLastname;
		private string	standardRate=null;
		private string	overtimeRate=null;
		private string	name;
		/// <summary>
		/// Captured once from the culture current at construction, so rates set later still use
		/// this separator even if the culture changes.
		/// </summary>
		private	string	decSep= CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;

		public string	email;
		public string	windowsAccount;
		public string	projResourceUID;
	
		public bool		checkedOut=false;
		public bool		isActive=true;
		public bool		isWriteable=false;
		public bool		deleteFlag=false;
	
		public string SAPEmployeeID
		{
			get {return this.sapEmployeeID;}
			set{this.sapEmployeeID = value;}
		}
		public string EmployeeFirstname
		{
			get {return this.employeeFirstname;}
			set{this.employeeFirstname= value;}			
		}
		public string EmployeeLastname
		{
			get{return this.employeeLastname;}
			set{this.employeeLastname = value;}
		}
		public string StandardRate
		{
			get{return this.standardRate;}
			set{
				// Every "." is replaced, e.g. "12.50" becomes "12,50" when the separator is a
				// comma; null is stored as null.
				if( value != null)
					value = value.Replace(".",this.decSep);
				this.standardRate= value;
			}
		}
		public string OvertimeRate
		{
			get{return this.overtimeRate;}
			set{				
				if( value != null)
					value = value.Replace(".",this.decSep);
				this.overtimeRate = value;
			}
		}
		public string Name
		{
			// With first name "Anna", last name "Berg" and ID "1001" this gives "Anna Berg
			// (1001)"; null parts become empty text in the concatenation.
			get {	if(name==null)
						return employeeFirstname+" "+employeeLastname+" ("+sapEmployeeID+")";
					else return name;}
			set {this.name=value;}
		}

		public XmlNode ToXml()
		{
			XmlDocument xmlDocument= new XmlDocument();
			XmlNode		resourceElement = xmlDocument.CreateElement("HumanResource");
			XmlNode		resourcePersno = xmlDocument.CreateElement("SAPID");
			XmlNode		resourceMPSId = xmlDocument.CreateElement("MPSID");
			XmlNode		nameElement = xmlDocument.CreateElement("Name");
			XmlNode		mailElement = xmlDocument.CreateElement("Email");
			XmlNode		windowsAccountElement = xmlDocument.CreateElement("WindowsAccount");
			XmlNode		standardRateElement = xmlDocument.CreateElement("StandardRate");
			XmlNode		overtimeRateElement = xmlDocument.CreateElement("OvertimeRate");

			resourcePersno.InnerText=this.sapEmployeeID;
			resourceMPSId.InnerText=this.projResourceUID;
			nameElement.InnerText=this.Name;
			mailElement.InnerText=this.email;
			windowsAccountElement.InnerText=this.windowsAccount;
			standardRateElement.InnerText=this.standardRate;
			overtimeRateElement.InnerText=this.overtimeRate;

			resourceElement.AppendChild(resourcePersno);
			resourceElement.AppendChild(resourceMPSId);
			resourceElement.AppendChild(nameElement);
			resourceElement.AppendChild(mailElement);
			// The first four children are always written, possibly empty; the last three are left
			// out when their value is null.
			if(this.windowsAccount != null ) resourceElement.AppendChild(windowsAccountElement);
			if(this.standardRate != null )resourceElement.AppendChild(standardRateElement);
			if(this.overtimeRate != null )resourceElement.AppendChild(overtimeRateElement);
			
			xmlDocument.AppendChild(resourceElement);
			
			// The node belongs to a private XmlDocument, so a caller must import it before adding
			// it to another document.
			return xmlDocument.LastChild;
		}
	}
}
