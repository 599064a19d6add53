using System;
using System.Xml;
using System.Xml.Schema;
using System.Globalization;
using System.Diagnostics;
using Project.LanteRia.SAP.CO;
using System.IO;

namespace Project.LanteRia.SAP.CO
{
	public class XmlConversion
	{
		private const string className = "XmlConversion";

		private EventLogging log = new EventLogging(); 
		private Configuration config = new Configuration(); 

		public XmlConversion()
		{
			log.EventLogName = config.GetConfigCOLoggingName();
		}

		/// <summary>
		/// renames a Node, all child nodes are kept.
		/// </summary>
		/// <param name="xNode"></param>
		/// <param name="sNewName"></param>
		/// <returns>xmlNode with new name</returns>
		public XmlNode RenameTag(XmlNode xNode, string sNewName, string sNameSpaceURI)
		{
			try
			{
				// The new element is only created, never put in place of xNode; the caller has to
				// insert it. The attributes of xNode are not carried over.
				XmlNode xChild = xNode.OwnerDocument.CreateNode(XmlNodeType.Element, sNewName, sNameSpaceURI );

				//copy all childnodes
				while(xNode.FirstChild != null)
				{
					xChild.AppendChild(xNode.FirstChild);
				}

				return xChild;
			}
			catch(Exception e)
			{
				log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.RenameTag: " + e.Message,EventLogEntryType.Error);
				throw new ApplicationException("SAPCOPDSExtender.XmlConversion.RenameTag: " + e.Message);
			}
		}


		/// <summary>
		/// create a custom field as a MSP Schema node
		/// </summary>
		/// <param name="xNode">node which contains the ov- field </param>
		/// <param name="sParentType">custom field parent type, eg. Project, task, etc.</param>
		/// <param name="sParentID">for the customfield. This should be the TASK_UID from PS</param>
		/// <param name="sFieldID">for the customfield. This should be the TASK_FIELD_ID from PS</param>
		/// <param name="sFieldType">for the customfield, eg Text</param>
		/// <returns>MSP Schema node customfield</returns>
		public XmlNode CreateCustomField(XmlNode xNode,  string sParentType, string sParentID, string sFieldID, string sFieldType ,string sNamespaceURI)
		{
			string DESTINATION_ID_TAGNAME = "DestinationID"; //CustomFieldDestinationID
			string FIELD_ID_TAGNAME = "FieldID"; //CustomFieldID
			string FIELD_TYPE_TAGNAME = "FieldType"; //CustomFieldType
			string VALUE_TAGNAME = "Value"; //CustomFieldValue
			string CUSTOMFIELD_TAGNAME = "CustomField"; //CustomFields
		
			try
			{
				XmlNode xChild = xNode.OwnerDocument.CreateNode(XmlNodeType.Element, CUSTOMFIELD_TAGNAME,sNamespaceURI);
				xChild.AppendChild(xNode.OwnerDocument.CreateNode(XmlNodeType.Element, DESTINATION_ID_TAGNAME, sNamespaceURI ));
				xChild.AppendChild(xNode.OwnerDocument.CreateNode(XmlNodeType.Element, FIELD_ID_TAGNAME,sNamespaceURI ));
				xChild.AppendChild(xNode.OwnerDocument.CreateNode(XmlNodeType.Element, FIELD_TYPE_TAGNAME,sNamespaceURI ));
				xChild.AppendChild(xNode.OwnerDocument.CreateNode(XmlNodeType.Element, VALUE_TAGNAME,sNamespaceURI ));
				// The value goes in as markup, so text holding '<' or '&' is parsed as XML, and
				// malformed content throws.
				xChild.SelectSingleNode("child::*[name(.) = '" + DESTINATION_ID_TAGNAME + "']").InnerXml = sParentID;
				xChild.SelectSingleNode("child::*[name(.) = '" + FIELD_ID_TAGNAME + "']").InnerXml = sFieldID;
				xChild.SelectSingleNode("child::*[name(.) = '" + FIELD_TYPE_TAGNAME + "']").InnerXml = sFieldType;
				// The custom field value is a copy of the markup of the source node, child
				// elements included.
				xChild.SelectSingleNode("child::*[name(.) = '" + VALUE_TAGNAME + "']").InnerXml = xNode.InnerXml;

				return xChild;
			}
			catch(Exception e)
			{
				log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.CreateCustomField: "+e.Message,EventLogEntryType.Error);
				throw new ApplicationException("SAPCOPDSExtender.XmlConversion.CreateCustomField: " + e.Message);
			}
		}

		/// <summary>
		/// add pre or post strings to the node value
		/// </summary>
		/// <param name="xNode"></param>
		/// <returns></returns>
		public XmlNode ReformatTag(XmlNode xNode, string sPreValue, string sPostValue)
		{		
			try
			{
				// The node is changed in place and then returned. Pre- and post-values are put in
				// as markup, so any tags in them become real elements.
				xNode.InnerXml = sPreValue + xNode.InnerXml + sPostValue;

				return xNode;
			}
			catch (Exception e)
			{
				log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.ReformatTag: " + e.Message, EventLogEntryType.Error);
				throw new ApplicationException("SAPCOPDSExtender.XmlConversion.ReformatTag: " +e.Message);
			}
			
		}

		/// <summary>
		/// gets the node of the custom field from the xml stream
		/// </summary>
		/// <param name="sName"></param>
		/// <param name="xCustomFields"></param>
		/// <returns></returns>
		public XmlNode GetCustomField(string sName, XmlNode xCustomFields)
		{
			try
			{
				foreach(XmlNode xchild in xCustomFields.ChildNodes)
				{
					XmlNode xName = xchild.SelectSingleNode("child::*[name(.) = 'name']");
					// The comparison is case-sensitive. The first child whose 'name' element
					// matches wins, and null means there is no match.
					if(xName != null && sName.Equals(xName.InnerXml))
					{
						return xchild;
					}
				}

				return null;
			}
			catch(Exception e)
			{
				log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.GetCustomField: " + e.Message,EventLogEntryType.Error);
				throw new ApplicationException("SAPCOPDSExtender.XmlConversion.GetCustomField: " + e.Message);
			}
		}

		/// <summary>
		/// deletes the node named delete from the document
		/// </summary>
		/// <param name="xNode"></param>
		/// <returns></returns>
		public XmlNode  DeleteNodeFromDocument(XmlNode xNode, string sNodeName)
		{
			try
			{
				log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.deleteNodeFromDocument: before deleting " + sNodeName, EventLogEntryType.Information); 
				// The node name is put straight into the XPath, so a quote in it breaks the query.
				// Matching uses the qualified name, so a prefix must match too.
				XmlNodeList xsnodes = xNode.SelectNodes("descendant::*[name(.) = '" + sNodeName + "']");
				// SelectNodes returns the matches as a list, so removing them from the tree while
				// looping still visits every match.
				foreach(XmlNode xchild in xsnodes)
				{
					log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.deleteNodeFromDocument: " + xchild.Name, EventLogEntryType.Information); 					
					xchild.ParentNode.RemoveChild(xchild);
				}

				return xNode;
			}
			catch(Exception e)
			{
				log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.deleteNodeFromDocument: Error during delete node" + e.Message, EventLogEntryType.Error);
				throw new ApplicationException("SAPCOPDSExtender.XmlConversion.deleteNodeFromDocument: Error during delete node" + e.Message);
			}
		}

		
		/// <summary>
		/// create a node which contains the projectname and the customfields to set
		/// </summary>
		/// <param name="sName"></param>
		/// <param name="sProjectName"></param>
		/// <param name="xNode"></param>
		/// <param name="sProjectNameTagName"></param>
		/// <param name="sCustomFieldsTagName"></param>
		/// <returns></returns>
		public XmlNode CreateMSPCustomFieldValueUpdateNode(string sName, string sNamspaceURI, string sProjectName, XmlNode xNode, string sProjectNameTagName, string sCustomFieldsTagName)
		{
				XmlNode xEditElement = xNode.OwnerDocument.CreateNode(XmlNodeType.Element, sName, sNamspaceURI);
				XmlNode xProjectName = xNode.OwnerDocument.CreateNode(XmlNodeType.Element, sProjectNameTagName, sNamspaceURI);
				xProjectName.InnerXml = sProjectName; 
				xEditElement.AppendChild(xProjectName);
				XmlNode xCustopmFields =xNode.OwnerDocument.CreateNode(XmlNodeType.Element, sCustomFieldsTagName, sNamspaceURI);
				xEditElement.AppendChild(xCustopmFields);

				return xEditElement;			
		}

		/// <summary>
		/// gets to Node with a tag, which Value matches sTagValue
		/// </summary>
		/// <param name="xNodes"></param>
		/// <param name="sTagName"></param>
		/// <param name="sValue"></param>
		/// <returns></returns>
		public XmlNode GetFieldByValue(XmlNodeList xNodes, string sTagName, string sTagValue)
		{
			foreach(XmlNode xChild in xNodes)
			{
				if(xChild.SelectSingleNode("child::*[name(.) = '" + sTagName + "']")!=null && 
					xChild.SelectSingleNode("child::*[name(.) = '" + sTagName + "']").InnerXml.Equals(sTagValue))
				{
					return xChild;
				}
			}
			
			return null;
		}

        public XmlNodeList  GetFieldsByValue(XmlNodeList xNodes, string sTagName, string sTagValue)
		{
			// The first node is read only to get the owner document; an empty list is returned as
			// it is. The result holds deep copies, so changing it does not touch the source nodes.
			if(xNodes.Count == 0)
				return xNodes;
			XmlNode xReturn = xNodes.Item(0).OwnerDocument.CreateNode(XmlNodeType.Element,"Return","");

			foreach(XmlNode xChild in xNodes)
			{
				if(xChild.SelectSingleNode("child::*[name(.) = '" + sTagName + "']")!=null && 
					xChild.SelectSingleNode("child::*[name(.) = '" + sTagName + "']").InnerXml.Equals(sTagValue))
				{
					xReturn.AppendChild(xChild.CloneNode(true));
				}
			}

			return xReturn.ChildNodes;
		}

		/// <summary>
		/// sort the child nodes by the integer content of the given field
		/// </summary>
		/// <param name="xdoc"></param>
		/// <returns></returns>
		public XmlNode SortTasksByTagContent(XmlNode xdoc, string sFieldName, string sBeginValue)
		{
			try
			{
				// Assumes every child has the first child's element name; the lookup below only
				// finds siblings with that name.
				string tagName = xdoc.FirstChild.Name;
				int[] iForSort = new int[xdoc.ChildNodes.Count];

				int i = 0;
				foreach(XmlNode xTask in xdoc.ChildNodes)
				{
					// Every child must have the field and its content must parse as Int32, or the
					// whole sort fails with an ApplicationException.
					iForSort[i] = System.Int32.Parse(xTask.SelectSingleNode("child::*[name(.) = '" + sFieldName + "']").InnerXml);
					i++;
				}
				// Sorting the bare numbers first, then moving nodes, keeps the nodes in place
				// until their order is known. For fields 30, 10 and 20 the node with 10 is
				// prepended, 20 goes after it and 30 after that.
				Array.Sort(iForSort);	
				
				XmlNode xNext;
				XmlNode xAnker = null;
				for(i = 0; i<iForSort.GetLength(0); i++)
				{
					string sTag = "" + iForSort[i];	//yes i know this shuould not be an integer! but we had to sort, using strings makesno sense
					// Looks up the task whose field equals this number; if two tasks share a
					// value, the same node is found twice, so one is placed twice and another
					// keeps its old position.
					xNext = xdoc.SelectSingleNode("child::" + tagName + "[" + sFieldName + " = "+ sTag +"]");
					// The first node in sorted order goes to the front and each later one goes
					// after the node placed before it, so the children end up in ascending order.
					if(xAnker ==null)
					 xdoc.PrependChild(xNext);
					else
					 xdoc.InsertAfter(xNext, xAnker);
		
					xAnker = xNext;
				}

				return xdoc;
			}
			catch(Exception e)
			{
				log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.SortTasksByTagContent: Error sort Task by ID "+e.Message,EventLogEntryType.Error);
				throw new ApplicationException("XmlConversion.SortTasksByTagContent: Error sort Task by ID "+e.Message);
			}
		}

		/// <summary>
		/// replace a tagvalue with a new one
		/// </summary>
		/// <param name="xNode"></param>
		/// <param name="sNewValue"></param>
		/// <param name="sOldValue"></param>
		/// <returns></returns>
		public XmlNode ReplaceValue(XmlNode xNode, string sNewValue, string sOldValue)
		{
			try
			{
				// The value is read and written back as text, so an escaped character such as
				// "&" is replaced and stored once.
				xNode.InnerText = xNode.InnerText.Replace(sOldValue, sNewValue);
				
				return xNode;
			}
			catch(Exception e)
			{
				log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.ReplaceValue: Error " + e.Message,EventLogEntryType.Error);
				throw new ApplicationException("XmlConversion.ReplaceValue: Error "+e.Message);
			}
		}

		/// <summary>
		/// converts a field in a task and produces a container
		/// </summary>
		/// <param name="xNode"></param>
		/// <param name="xConversionInfo"></param>
		/// <param name="sTaskID"></param>
		/// <returns>xmlNodeList with several operations produced with one conversion node</returns>
		public XmlNodeList ConvertField(XmlNode xNode, XmlNode xConversionInfo, string sTaskID)
		{
			/* one ore more nodes may be produced by conversion, therefore the nodes are encapsulated on 
			 * the first level into a container, no matter if there ar 0, 1 or more to retun
			 */
			XmlNode xContainer = xNode.OwnerDocument.CreateNode(XmlNodeType.Element, "Container", ""); 
			//add the current node to return by default on each conversion, may be overwritten by conversion
			xContainer.AppendChild(xNode.CloneNode(true));

			//special case must be first
			if(xConversionInfo.SelectSingleNode("child::" + config.GetConfigDateFieldTagName()) != null 
				&& xConversionInfo.SelectSingleNode("child::" + config.GetConfigDateFieldTagName()).InnerXml.Equals("true"))
			{
				// This runs before the other conversions so that replace, reformat and constraints
				// all work on a date known to be valid.
				string sDate = "";
				//check date format
				try
				{
					sDate = xNode.InnerXml;
					// Only the yyyyMMdd form is accepted. For any other value, today's date is
					// written in the same form, e.g. 2024, 3, 7 gives "20240307".
					DateTime.ParseExact(sDate,"yyyyMMdd",CultureInfo.InvariantCulture);
				}
				catch(Exception)
				{
					log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: Invalid date format in " + xNode.Name  + "date: " + sDate, EventLogEntryType.Warning );
					sDate = "";
					sDate += DateTime.Now.Year;
					if(DateTime.Now.Month < 10) //format: 08 instead of 8 but not necessary to comply with MSP
						sDate += "0";
					sDate += DateTime.Now.Month;
					if(DateTime.Now.Day < 10) //format: 08 instead of 8 but not necessary to comply with MSP
						sDate += "0";
					sDate += DateTime.Now.Day;					
					xNode.InnerXml = sDate;
				}				
				// The container always holds the current form of the field as its first child, and
				// each step below replaces that child.
				xContainer.ReplaceChild(xNode.CloneNode(true), xContainer.FirstChild);
			}


			//execute conversions
			//Replace;
            if (xConversionInfo.SelectSingleNode("child::*[name(.) = '" + config.GetConfigReplacesTagName() + "']") != null)
			{
				try
				{
                    XmlNodeList xReplaces = xConversionInfo.SelectNodes("descendant:: " + config.GetConfigReplacesTagName() + "/" + config.GetConfigReplaceTagName());
					foreach(XmlNode xReplace in xReplaces)
					{
						string sOld = xReplace.SelectSingleNode("child::" + config.GetConfigReplaceOldValueTagName()).InnerXml;
						string sNew = xReplace.SelectSingleNode("child::" + config.GetConfigReplaceNewValueTagName()).InnerXml;
						// Replacements run in config order on the result of the one before, so an
						// earlier replacement can create text that a later one then matches.
						xNode = ReplaceValue(xNode.CloneNode(true), sNew, sOld);
						xContainer.ReplaceChild(xNode.CloneNode(true), xContainer.FirstChild);
					}
					log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: Replace task finished " + xNode.Name, EventLogEntryType.Information); 
				}
				catch(Exception e)
				{
					log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: Error in replace in converting task " + xNode.OuterXml ,EventLogEntryType.Error); 
					throw new ApplicationException("XmlConversion.convertField: Error in replace " + e.Message, e.InnerException );
				}
			}

			//Rename
            if (xConversionInfo.SelectSingleNode("child::*[name(.) = '" + config.GetConfigRenameTagName() + "']") != null)
			{
				try
				{
					// The new tag name is the markup of the first child of the rename element, not
					// its text.
					string sNewTagName = xConversionInfo.SelectSingleNode("child::*[name(.) = '" + config.GetConfigRenameTagName() + "']").FirstChild.InnerXml;
					log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: Rename task " + xNode.OuterXml + " with " + sNewTagName, EventLogEntryType.Information ); 
					// From here on the field is an element in the MSP namespace, and the steps
					// below work on the renamed node.
					xNode = RenameTag(xNode.CloneNode(true), sNewTagName ,config.GetMSPNamespaceURI());
					xContainer.ReplaceChild(xNode.CloneNode(true) , xContainer.FirstChild);
				}
				catch(Exception e)
				{
					log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: Error in rename in converting task " + xNode.OuterXml ,EventLogEntryType.Error); 
					throw new ApplicationException("XmlConversion.convertField: Error in rename " + e.Message, e.InnerException );
				}
			}
			//Reformat
            if (xConversionInfo.SelectSingleNode("child::*[name(.) = '" + config.GetConfigReformatTagName() + "']") != null)
			{
				try
				{
					string sPostValue = "";
					string sPreValue = "";
                    if (xConversionInfo.SelectSingleNode("child::*[name(.) = '" + config.GetConfigReformatTagName() + "']").SelectSingleNode("child::*[name(.) = '" + config.GetConfigPostValueTagName() + "']") != null)
						sPostValue = xConversionInfo.SelectSingleNode("child::*[name(.) = '" + config.GetConfigReformatTagName() + "']").SelectSingleNode("child::*[name(.) = '" + config.GetConfigPostValueTagName() + "']").InnerXml;
                    if (xConversionInfo.SelectSingleNode("child::*[name(.) = '" + config.GetConfigReformatTagName() + "']").SelectSingleNode("child::*[name(.) = '" + config.GetConfigPreValueTagName() + "']") != null)
						sPreValue = xConversionInfo.SelectSingleNode("child::*[name(.) = '" + config.GetConfigReformatTagName() + "']").SelectSingleNode("child::*[name(.) = '" + config.GetConfigPreValueTagName() + "']").InnerXml;

					log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: Reformat task " + xNode.OuterXml + " with pre: "+sPreValue+" and post: "+sPostValue , EventLogEntryType.Information ); 
					xNode = ReformatTag(xNode, sPreValue, sPostValue);
					xContainer.ReplaceChild(xNode.CloneNode(true) , xContainer.FirstChild);
				}
				catch(Exception e)
				{
					log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: Error in reformat in converting task " + xNode.OuterXml ,EventLogEntryType.Error); 
					throw new ApplicationException("XmlConversion.convertField: Error in reformat " + e.Message, e.InnerException );
				}
			}
			//create CustomFields
            if (xConversionInfo.SelectSingleNode("child::*[name(.) = '" + config.GetConfigCustomFieldTagName() + "']") != null)
			{
				try
				{
                    string sFieldID = xConversionInfo.SelectSingleNode("child::*[name(.) = '" + config.GetConfigCustomFieldTagName() + "']").SelectSingleNode("child::*[name(.) = '" + config.GetConfigFieldIDTagName() + "']").InnerXml;
                    string sFieldtype = xConversionInfo.SelectSingleNode("child::*[name(.) = '" + config.GetConfigCustomFieldTagName() + "']").SelectSingleNode("child::*[name(.) = '" + config.GetConfigFieldTypeTagName() + "']").InnerXml;
					log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: Create CustomField task " + xNode.OuterXml + " with fieldID: " + sFieldID + " and fieldType: "  + sFieldtype , EventLogEntryType.Information); 
					// The parent type is always "Project", whatever the sParentType parameter
					// documents. The task ID becomes the DestinationID.
					xNode = CreateCustomField(xNode, "Project", sTaskID , sFieldID , sFieldtype ,config.GetMSPNamespaceURI());
					xContainer.ReplaceChild(xNode.CloneNode(true) , xContainer.FirstChild);
				}
				catch(Exception e)
				{
					log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: Error in create custom fields in converting task " + xNode.OuterXml ,EventLogEntryType.Error); 
					throw new ApplicationException("XmlConversion.convertField: Error in create custom fields " + e.Message, e.InnerException );
				}
			}
			
			//set constraints
            if (xConversionInfo.SelectSingleNode("child::*[name(.) = '" + config.GetConfigConstraintTagName() + "']") != null)
			{
				try
				{
					log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: set constraint task " , EventLogEntryType.Information);  
					// The constraint type and date tags are added after the field, with no
					// namespace. The date is the already-converted field value.
					XmlNode xTag = xNode.OwnerDocument.CreateNode(XmlNodeType.Element, config.GetMSPConstratintTypeTagName() , "");
                    xTag.InnerXml = xConversionInfo.SelectSingleNode("child::" + config.GetConfigConstraintTagName() + "/" + config.GetConfigConstraintTypeTagName()).InnerXml;
					xContainer.AppendChild(xTag);
					XmlNode xTag2 = xNode.OwnerDocument.CreateNode(XmlNodeType.Element, config.GetMSPConstraintDateTagName() , "");
					xTag2.InnerXml = xNode.InnerXml;
					xContainer.AppendChild(xTag2);
					xContainer.ReplaceChild(xNode.CloneNode(true) , xContainer.FirstChild);
				}
				catch(Exception e)
				{
					log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: Error in set constraints in converting task " + xNode.OuterXml ,EventLogEntryType.Error); 
					throw new ApplicationException("XmlConversion.convertField: Error in set constraints " + e.Message, e.InnerException );
				}
			}

			//removing node - must be done as last
            if (xConversionInfo.SelectSingleNode("child::*[name(.) = '" + config.GetConfigRemoveTagName() + "']") != null && xConversionInfo.SelectSingleNode("child::*[name(.) = '" + config.GetConfigRemoveTagName() + "']").InnerXml.Equals("1"))
			{
				try
				{
					log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: remove tasks form container ", EventLogEntryType.Information);  
					xContainer.RemoveAll();
				}
				catch(Exception e)
				{
					log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: Error in remove elements from container in converting task " + xNode.OuterXml , EventLogEntryType.Error ); 
					throw new ApplicationException("XmlConversion.convertField: Error in remove elements from container" + e.Message, e.InnerException );
				}
			}			

			// The returned list belongs to a container that has no parent, so callers must import
			// or clone the nodes before adding them to the document.
			return xContainer.ChildNodes;
		}
        
        public bool validateXmlToSchema (XmlNode xNode, string sSchemaPath)
        {
            try
            {			
                XmlValidatingReader schemaReader = null; 
                System.Xml.Schema.XmlSchemaCollection schemaCollection = new System.Xml.Schema.XmlSchemaCollection();	
                XmlParserContext context = new XmlParserContext(null,null,"",XmlSpace.None);

                // Only the outer XML of this node is validated, against a schema with no target
                // namespace. The schema file is loaded from sSchemaPath.
                schemaReader = new System.Xml.XmlValidatingReader(xNode.OuterXml,System.Xml.XmlNodeType.Element, context);
                schemaCollection.Add("", sSchemaPath);
                schemaReader.ValidationType = System.Xml.ValidationType.Schema;
                schemaReader.Schemas.Add(schemaCollection);
                // Reading to the end makes the reader check the whole fragment; the first error
                // throws, so true means no error was found.
                while (schemaReader.Read()){}
                return true;
            }
            catch(ApplicationException)
            {
                throw;
			}
			catch(System.Xml.XmlException exXml)
			{
                log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: Validation failed, XmlException, " + exXml.Message, EventLogEntryType.Error); 
				throw new ApplicationException("Validation failed, XmlException, " + exXml.Message, exXml.InnerException);
			}
			catch(System.Xml.Schema.XmlSchemaException exSchema)
			{
                log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: Validation failed, XmlException, " + exSchema.Message, EventLogEntryType.Error); 
				throw new ApplicationException("Validation failed, XmlSchemaException, " + exSchema.Message, exSchema.InnerException);
			}
			catch(System.IO.IOException exxIO)
			{
                log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: Validation failed, XmlException, " + exxIO.Message, EventLogEntryType.Error); 
				throw new ApplicationException("Validation failed, SAPSchema file not found, " + exxIO.Message, exxIO.InnerException);
			}
			catch(Exception ex)
			{
                log.WriteLogEntry("SAPCOPDSExtender.XmlConversion.convertField: Validation failed, XmlException, " + ex.Message, EventLogEntryType.Error); 
				throw new ApplicationException("Validation failed, Exception"+ ex.Message + ex.GetType(), ex.InnerException);
			}
		}
	}
}
