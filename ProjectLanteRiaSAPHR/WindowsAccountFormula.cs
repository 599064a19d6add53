/*
 * Builds a Windows account name of the form domain\name from a HumanResource, reading two
 * properties chosen by name through reflection. A formula string can cut each part to its first
 * one or two characters, and a separator may sit between the parts. Fields lists the property
 * names that may be chosen.
 */
using System;
using System.Text;
using System.Collections;
using System.Reflection;

using Project.LanteRia.SAP.HR.Data;

namespace Project.LanteRia.SAP.HR
{
	public class WindowsAccountFormula
	{
		/// <summary>
		/// The formula properties are compared with these values exactly; null or any other value
		/// keeps the whole property value, as FORMULA_ALLCHARS does.
		/// </summary>
		public const string FORMULA_FIRSTCHAR = "firstCharacter";
		public const string FORMULA_FIRSTTWOCHARS = "firstTwoCharacters";
		public const string FORMULA_ALLCHARS = "full";


		private string nameBegin=null;
		private string nameEnd=null;
		private string separator=null;
		private string domain = null;
		private string formulaForNameBegin=null;
		private string formulaForNameEnd=null;

		/// <summary>
		/// Same list as EmailFormula.Fields: the readable string properties of HumanResource.
		/// </summary>
		public static string[] Fields
		{
			get{
				ArrayList result = new ArrayList();				
				
				Type resType = System.Type.GetType("Project.LanteRia.SAP.HR.Data.HumanResource");
				PropertyInfo[] infos= resType.GetProperties();		
				if(infos!=null)
				{					
					int infolength=infos.Length;
					for(int i=0; i< infolength; i++)
					{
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
		public string FormulaForNameBegin
		{
			get{return this.formulaForNameBegin;}
			set{this.formulaForNameBegin=value;}
		}


		public string NameEnd
		{
			get{return this.nameEnd;}
			set{this.nameEnd=value;}
		}
		public string FormulaForNameEnd
		{
			get{return this.formulaForNameEnd;}
			set{this.formulaForNameEnd=value;}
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

		public string getNTAccount(HumanResource resource)
		{
			StringBuilder resultAccount = new StringBuilder();
			Type resType = System.Type.GetType("Project.LanteRia.SAP.HR.Data.HumanResource");

			// The backslash is written even without a domain, so a null domain gives a leading
			// "\".
			if(domain!=null)
				resultAccount.Append(domain);
			resultAccount.Append("\\");
			if(nameBegin!=null)
			{
				// method, field or property returns object
				object result = resType.InvokeMember(
					nameBegin,
				    BindingFlags.GetProperty,
					null,
					resource,
					null);
				
				// A value shorter than requested is taken whole, and a null value is empty; e.g.
				// first name "Anna" with firstCharacter, separator "." and last name "Berg" in
				// full, in domain CORP, gives "CORP\A.Berg".
				string text = Convert.ToString(result);
				// The trailing else pairs with the outer null test, so a missing formula also
				// appends the whole value.
				if(formulaForNameBegin!=null)
					if(formulaForNameBegin.Equals(WindowsAccountFormula.FORMULA_FIRSTCHAR))
						resultAccount.Append(text.Substring(0,Math.Min(1,text.Length)));
					else if(formulaForNameBegin.Equals(WindowsAccountFormula.FORMULA_FIRSTTWOCHARS))
						resultAccount.Append(text.Substring(0,Math.Min(2,text.Length)));
					else if(formulaForNameBegin.Equals(WindowsAccountFormula.FORMULA_ALLCHARS))
						resultAccount.Append(result);
					else resultAccount.Append(result);
				else
					resultAccount.Append(result);
			}
			// The separator is appended even when one of the names is unset, e.g. only NameEnd
			// "Berg" with "." in domain CORP gives "CORP\.Berg".
			if(separator!=null)
				resultAccount.Append(separator);
			// A name matching no public property of HumanResource makes InvokeMember throw.
			if(nameEnd!=null)
			{
				// method, field or property returns object
				object result = resType.InvokeMember(
					nameEnd,
					System.Reflection.BindingFlags.GetProperty,
					null,
					resource,
					null);
				string text = Convert.ToString(result);
				// Same rules as for the first part, e.g. firstTwoCharacters on "Berg" gives "Be"
				// and on "B" gives "B".
				if(formulaForNameEnd!=null)
					if(formulaForNameEnd.Equals(WindowsAccountFormula.FORMULA_FIRSTCHAR))
						resultAccount.Append(text.Substring(0,Math.Min(1,text.Length)));
					else if(formulaForNameEnd.Equals(WindowsAccountFormula.FORMULA_FIRSTTWOCHARS))
					resultAccount.Append(text.Substring(0,Math.Min(2,text.Length)));
					else if(formulaForNameEnd.Equals(WindowsAccountFormula.FORMULA_ALLCHARS))
						resultAccount.Append(result);
					else resultAccount.Append(result);
				else
					resultAccount.Append(result);
			}

			// Unlike the email formula, nothing follows the second part.
			return resultAccount.ToString();
		}
	}

}
