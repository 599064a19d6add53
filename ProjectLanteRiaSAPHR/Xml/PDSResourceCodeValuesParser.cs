using System;
using System.Xml;
using System.IO;
using System.Collections;
namespace Project.LanteRia.SAP.HR.Xml
{
	/// <summary>
	/// Parse a PDS response from a GetResourceCodeValues
	/// </summary>
	public class PDSResourceCodeValuesParser
	{
		/*
			Parser for the results of a GetResourceCodeValues response :	
			Reply :
			<?xml version="1.0" ?> 
			<Reply xmlns:usr="urn:fw-user">
				<reqrid>1108353563</reqrid>
				<STATUS>0</STATUS>
				<HRESULT>0</HRESULT>
				<users>
					<user>
						<resourceuid>11111000-0000-0000-8000-000000000000</resourceuid>
						<fullname>Admin Project Server</fullname>
						<columns>
							<column>
								<name>Application Owner</name>
								<uid>11111122-1111-1111-8400-111111111111</uid>
								<datavaluetype>5</datavaluetype>
								<maxlength>510</maxlength>
								<attributes>0</attributes>
								<role></role>
								<datatable></datatable>
								<value></value>
							</column>
							<column>
								<name>Codigo Empleado</name>
								<uid>eeeeeeee1111406494a4ae5c7c0c7473</uid>
								<datavaluetype>5</datavaluetype>
								<maxlength>510</maxlength>
								<attributes>0</attributes>
								<role></role>
								<datatable></datatable>
								<value>1111</value>
							</column>	
						</columns>
					</user>
				</users>
			</Reply>
		*/

		/// <summary>
		/// Name of the node for resource codes
		/// </summary>
		private const string COLUMNS_NODENAME="columns";
		/// <summary>
		/// Name of the node for columns
		/// </summary>
		private const string COLUMN_NODENAME="column";
		/// <summary>
		/// Name of the node for the column name
		/// </summary>
		private const string COLUMNNAME_NODENAME="name";
		/// <summary>
		/// Name of the node for the column UID
		/// </summary>
		private	const string COLUMNUID_NODENAME="uid";
		/// <summary>
		/// Name of the node for the value of a column
		/// </summary>
		private	const string VALUE_NODENAME="value";

		/// <summary>
		/// Hashtable with all resource code values in the response
		/// </summary>
		private System.Collections.Hashtable values = null;
		/// <summary>
		/// Value name for the column
		/// </summary>
		private string currentValueName = null;
		/// <summary>
		/// Value UID for the current column
		/// </summary>
		private string currentColumnUID = null;
		/// <summary>
		/// Value for the current column
		/// </summary>
		private string currentValue = null;


		/// <summary>
		/// Parser constructor
		/// </summary>
		public PDSResourceCodeValuesParser()
		{
		}

		/// <summary>
		/// Hashtable of all the values
		/// </summary>
		public Hashtable Values
		{
			// Keys are column UIDs and values are column texts; null when the reply had no
			// <columns>.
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

			xmlReader.WhitespaceHandling=WhitespaceHandling.None;

			values = null;
			currentValueName = null;
			currentColumnUID= null;
			currentValue = null;

			// Without WhitespaceHandling.None, indenting whitespace would become nodes; here only
			// elements and end elements matter.
			xmlReader.MoveToContent();						// Mover lector XML Reader al primer elemento de contenido
			
			while (xmlReader.Read())
			{
				switch(xmlReader.NodeType)
				{
					case XmlNodeType.Element: 
						switch ( string.IsInterned(xmlReader.Name.ToLower()) )
						{

							case COLUMNS_NODENAME :
								if ( values == null ) 
									values = new Hashtable();
								break;
			
							case COLUMN_NODENAME:
								if ( values == null ) 
									throw new FormatException("<column> must be inside of a <columns> node");
								break;

							case COLUMNNAME_NODENAME:
								// Each field may be read once per column; a second read before
								// </column> resets it, which means a duplicate or a missing close.
								if ( currentValueName != null ) 
									throw new FormatException("<name> must be inside of a <column> node");
								currentValueName = xmlReader.ReadString();
								break;

							case COLUMNUID_NODENAME:
								if ( currentColumnUID != null ) 
									throw new FormatException("<uid> must be inside of a <column> node");
								currentColumnUID= xmlReader.ReadString();
								break;


							// An empty <value/> reads as an empty string, so the value is still
							// recorded.
							case VALUE_NODENAME:
								if ( currentValue != null ) 
									throw new FormatException("<value> must be inside of a <column> node");
								currentValue= xmlReader.ReadString();
								break;
						}
						break;
					case XmlNodeType.EndElement:
						switch ( string.IsInterned(xmlReader.Name.ToLower()) )
						{

							case COLUMN_NODENAME:
								if ( values == null ) 
									throw new FormatException("<column> node not opened...");

								// The key is the column UID; a column without <uid> adds a null
								// key and Hashtable throws. Duplicate UIDs also throw.
								values.Add(currentColumnUID,currentValue);
								// All fields are cleared so the next column starts fresh and the
								// once-per-column checks hold again.
								currentValueName = null;
								currentValue= null;
								currentColumnUID = null;
								break;
						}
						break;
				}
			}
		}
	}
}
