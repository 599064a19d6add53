using System;
using System.Xml;
using System.IO;
using System.Collections;

namespace Project.LanteRia.SAP.HR.Xml
{
	/// <summary>
	/// Summary description for PDSEnterpriseOutlineCodeValuesParser.
	/// </summary>
	public class PDSEnterpriseOutlineCodeValuesParser
	{
		/*
			Parser for the results of an EnterprisesOutlineCodeValues response :	
Results: 
<?xml version="1.0" ?> 
<Reply xmlns:usr="urn:fw-user">
	<reqrid>1109968162</reqrid>
	<STATUS>0</STATUS>
	<HRESULT>0</HRESULT>
	<outlinecodes>
		<outlinecode>
			<uid>1104fe95</uid>
			<values>
				<value>
					<uid>11dc2710</uid>
					<value>Value 1 nivel1 lookup</value>
				</value>
				<value>
					<uid>11dc2714</uid>
					<value>Value 2 nivel1 lookup</value>
				</value>
				<value>
					<uid>11e48f2b</uid>
					<value>Value 3 nivel1 lookup</value>
				</value>
				<value>
					<uid>11eb5104</uid>
					<value>Value 4 nivel1 lookup</value>
				</value>
			</values>
		</outlinecode>
	</outlinecodes>
</Reply>

		*/

		/// <summary>
		/// Name of the node for resource codes
		/// </summary>
		private const string OUTLINECODES_NODENAME="outlinecodes";
		/// <summary>
		/// Name of the node for resource codes
		/// </summary>
		private const string OUTLINECODE_NODENAME="outlinecode";
		/// <summary>
		/// Name of the node for columns
		/// </summary>
		private	const string VALUES_NODENAME="values";
		/// <summary>
		/// Name of the node for UIDs
		/// </summary>
		private const string UID_NODENAME = "uid";
		/// <summary>
		/// Name of the node for Values
		/// </summary>
		private const string VALUE_NODENAME="value";
		
		/// <summary>
		/// Hashtable with all resource code values in the response
		/// </summary>
		private System.Collections.Hashtable outlineCodes = null;
		/// <summary>
		/// Hashtable with the values of a oulinecode
		/// </summary>
		private System.Collections.Hashtable currentOutlineCodeValues = null;

		/// <summary>
		/// Holds the UID of the outline code being read; it becomes the key for its value table
		/// when &lt;/outlinecode&gt; closes.
		/// </summary>
		private string currentErocUID = null;
		private string currentValueUID= null;
		private string currentValue = null;
		/// <summary>
		/// True until the first &lt;uid&gt; inside an &lt;outlinecode&gt; is read: that first uid
		/// names the outline code, every later one names a value.
		/// </summary>
		private bool isErocUID = true;

		/// <summary>
		/// Parser constructor
		/// </summary>
		public PDSEnterpriseOutlineCodeValuesParser()
		{
		}

		/// <summary>
		/// Hashtable of all outline codes in the request
		/// </summary>
		public Hashtable OutlineCodes
		{
			// Null until a parse has run and met an <outlinecodes> element; callers must handle a
			// null table.
			get { return outlineCodes; }
		}

		/// <summary>
		/// Parse output of
		/// </summary>
		/// <param name="xmlText">XML Text</param>
		public void Parse ( string xmlText )
		{
			if ( xmlText == null ) 
				throw new ArgumentNullException();

			StringReader reader = new StringReader(xmlText);
			XmlTextReader xmlReader= new XmlTextReader(reader);
			xmlReader.XmlResolver=null;

			// All state is cleared so one parser instance can be reused for several replies.
			outlineCodes = null;
			currentOutlineCodeValues = null;
			currentValueUID= null;
			currentValue = null;
			currentErocUID = null;
			isErocUID = true;

			xmlReader.MoveToContent();						
			
			while (xmlReader.Read())
			{
				switch(xmlReader.NodeType)
				{
					case XmlNodeType.Element: 
						// Names are lowered and then interned only if they already exist in the
						// intern pool, so a name matching none of the constants gives null and
						// falls through the switch. The lowering makes matching case-insensitive.
						switch ( string.IsInterned(xmlReader.Name.ToLower()) )
						{
							case OUTLINECODES_NODENAME :
								if ( outlineCodes == null ) 
									outlineCodes = new Hashtable();
								break;
			
							case OUTLINECODE_NODENAME:
								if ( outlineCodes == null ) 
									throw new FormatException("<outlinecode> must be inside of a <outlinecodes> node");
								// Nested or unclosed <outlinecode> elements are rejected, so each
								// value table belongs to exactly one outline code.
								if ( currentOutlineCodeValues != null ) 
									throw new FormatException("<outlinecode> not closed !");
								currentOutlineCodeValues = new Hashtable();
								isErocUID  = true;
								break;

							case UID_NODENAME:
								if ( currentOutlineCodeValues == null ) 
									throw new FormatException("<uid> must be inside of a <outlinecode> node");
								// The same <uid> element name is used for the outline code and for
								// each value, so position decides which one is meant.
								if ( isErocUID ) 
								{
									currentErocUID = xmlReader.ReadString();
									isErocUID = false;
								}
								else
									currentValueUID = xmlReader.ReadString();
								break;

							// The outer <value> wrapper comes before any value uid, so
							// currentValueUID is still null and it is skipped; only the inner
							// <value> with text is stored.
							case VALUE_NODENAME:
								if ( currentValueUID != null ) 
								{
									currentValue = xmlReader.ReadString();
									// Hashtable.Add throws on a duplicate value UID within one
									// outline code.
									currentOutlineCodeValues.Add(currentValueUID, currentValue );
								}
								break;
						}
						break;
					case XmlNodeType.EndElement:
						switch ( string.IsInterned(xmlReader.Name.ToLower()) )
						{

							case OUTLINECODE_NODENAME:
								if ( outlineCodes == null ) 
									throw new FormatException("<outlinecode> node not opened...");
								// Adds the finished table under the outline code UID; a repeated
								// outline code UID throws.
								outlineCodes.Add(currentErocUID,currentOutlineCodeValues );
								currentOutlineCodeValues= null;
								break;
			
							case VALUES_NODENAME:
								if ( currentOutlineCodeValues == null) 
									throw new FormatException("<values> node not opened...");
								break;

							// Both the inner and the outer </value> pass here; the inner one
							// clears the UID, so the outer one sees null and throws unless another
							// uid was read in between.
							case VALUE_NODENAME:
								if ( currentValueUID== null ) 
									throw new FormatException("<value> node not opened...");

								if ( currentValue != null )
								{
									currentValue = null;
									currentValueUID = null;
								}
								else
									currentValueUID = null;
								break;
						}
						break;
				}
			}
		}
	}
}
