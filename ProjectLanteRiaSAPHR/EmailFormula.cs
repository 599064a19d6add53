/*
 * Builds an email address from a HumanResource by reading two properties chosen by name through
 * reflection, in the order first property, separator, second property, "@", domain. Fields
 * supplies the property names that can be chosen.
 */
using System;
using System.Collections;
using System.Text;
using System.Reflection;

using Project.LanteRia.SAP.HR.Data;

namespace Project.LanteRia.SAP.HR
{
	public class EmailFormula
	{
		private string nameBegin=null;
		private string nameEnd=null;
		private string separator=null;
		private string domain = null;

		public static string[] Fields
		{
			get{
				ArrayList result = new ArrayList();				
				
				// A type name given without an assembly is resolved against the calling assembly
				// and mscorlib.
				Type resType = System.Type.GetType("Project.LanteRia.SAP.HR.Data.HumanResource");
				PropertyInfo[] infos= resType.GetProperties();		
				if(infos!=null)
				{					
					int infolength=infos.Length;
					for(int i=0; i< infolength; i++)
					{
						// Keeps readable string properties only; public fields of HumanResource
						// such as email are not properties and are never listed.
						if((infos[i].CanRead) && infos[i].PropertyType == System.Type.GetType("System.String"))
						{
							result.Add(infos[i].Name);
						}
					}
				}
				return (string[]) result.ToArray(typeof(System.String));
			}
		}
		
		public string NameBegin
		{
			get{return this.nameBegin;	}
			set{this.nameBegin=value;}
		}
		public string NameEnd
		{
			get{return this.nameEnd;}
			set{this.nameEnd=value;}
		}

		public string Separator	
		{
			get{return this.separator;}
			set	{this.separator = value;}
		}

		public string Domain
		{
			get {return this.domain;}
			set{this.domain = value;}
		}

		public string getEmail(HumanResource resource)
		{
			StringBuilder resultAddress = new StringBuilder();
			Type resType = System.Type.GetType("Project.LanteRia.SAP.HR.Data.HumanResource");

			// A name that matches no public property of HumanResource makes InvokeMember throw; a
			// null property value appends nothing.
			if(nameBegin!=null)
			{
				// method, field or property returns object
				object result = resType.InvokeMember(
					nameBegin,
					System.Reflection.BindingFlags.GetProperty,
					null,
					resource,
					null);
				resultAddress.Append(result);
			}
			if(separator!=null)
				resultAddress.Append(separator);
			if(nameEnd!=null)
			{
				// method, field or property returns object
				object result = resType.InvokeMember(
					nameEnd,
					System.Reflection.BindingFlags.GetProperty,
					null,
					resource,
					null);
				resultAddress.Append(result);
			}
			// Every part but "@" is optional, e.g. EmployeeFirstname, ".", EmployeeLastname and
			// domain "corp" give "Anna.Berg@corp".
			resultAddress.Append("@");
			if(domain!=null)
				resultAddress.Append(domain);

			return resultAddress.ToString();
		}
	}
}
