/*
 * Loads one XML configuration document, whose file path comes from a value under a fixed
 * HKEY_LOCAL_MACHINE registry key, and offers get and set methods over its CO, HR, FI and System
 * sections. InitConfiguration caches the four section elements directly below the root, and most
 * accessors run an XPath query from one of them and read or replace the content of the single node
 * it finds. Setters change only the in-memory document until writeConfigData saves it back to the
 * registry-given path. Many other methods return constant XML element names so callers share one
 * naming. Unload drops the document; Reload loads it from disk.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Collections;
using Microsoft.Win32;

namespace Project.LanteRia.SAP
{
	/// <summary>
	/// Instances are independent: each constructor call reads the registry and parses the file on
	/// its own, and changes made through one instance stay in that instance's document until it is
	/// saved.
	/// </summary>
	public class Configuration
	{

        //Registry Konstanten 
        private const string ConfigRegistryKey = "SOFTWARE\\Microsoft\\Project\\LanteRia\\SAP"; 
        /// <summary>
        /// Name of the registry value holding the configuration file path; ReadRegistryKey
        /// upper-cases it before the lookup, which still matches because Windows registry value
        /// names are not case-sensitive.
        /// </summary>
        private const string ConfigRegistryConfigFilePathKeyValue = "ConfigFilePath";

        //Einzelne Konstanten zum bequemeren Zugriff auf Tag-Namen
        //System-Tags
        private const string ConfigSYModulTagName = "System";

        //CO-Tags
        private const string ConfigCOModulTagName = "COModul";
        
        //HR-Tags
        private const string ConfigHRModulTagName = "HRModul";

        //FI-Tags
        private const string ConfigFIModulTagName = "FIModul";

        /// <summary>
        /// COName and FIName sit under Logging/LoggingNames in the System section; the logging
        /// getters and setters spell that path out literally instead of composing it from these
        /// constants.
        /// </summary>
        private const string ConfigLoggingCONameTagName = "COName";

        private const string ConfigLoggingFINameTagName = "FIName";

        private const string ConfigLoggingHRNameTagName = "HRName";

        private const string ConfigLoggingNamesTagName = "LoggingNames";

        private const string ConfigLoggingTagName = "Logging";

        private const string ConfigLoggingLevelTagName = "Level";

        private const string ConfigDestPathTagName = "DestPath";

        /// <summary>
        /// Used by code: GetConfigProjectServerURL builds its name() test from this constant, so
        /// changing it changes which System child is read.
        /// </summary>
        private const string ConfigProjectServerAddress = "ProjectServerAddress";

        /// <summary>
        /// FilePathes groups the file and folder paths of the System section; the path accessors
        /// use InnerText, so a path containing &amp; or &lt; is stored escaped instead of being
        /// parsed as markup.
        /// </summary>
        private const string ConfigSYFilePathesTagName = "FilePathes";

        private const string ConfigSYSAPSchemaPathTagName = "SAPSchemaFilePath";

        private const string ConfigSYMSPSchemaPathTagName = "MSPSchemaFilePath";

        private const string ConfigSYFIStylesheetPathTagName = "FIStylesheet";

        private const string ConfigSYOutputPathTagName = "OutputPath";

        private const string ConfigSYConfigSchemaPathTagName = "ConfigSchema";

        private const string ConfigResourcesSAPIDCFTagName = "ResourceSAPIDCustomField";

        private const string ConfigTaskSAPIDCFTagName = "TaskSAPIDCustomField";

        private const string ConfigProjectSAPIDCFTagName = "ProjectSAPIDCustomField";

        private const string ConfigDropDownFolderPath = "DropDownFolder";

        private const string ConfigProjectTagName = "Project";

        /// <summary>
        /// Each Project or Task conversion block holds a TagConversion element with one Tag child
        /// per configured field; the lookups and setters below expect TagName to be the first child
        /// of each Tag.
        /// </summary>
        private const string ConfigConversionTagName = "TagConversion";

        private const string ConfigTagNameTagName = "TagName";

        private const string ConfigTaskTagName = "Task";

        private const string ConfigTasksTagName = "Tasks";

        private const string ConfigRootTagNameTagName = "RootTagName";
        
        /// <summary>
        /// Element name the setters use when they create a new Tag entry under a TagConversion
        /// block.
        /// </summary>
        private const string ConfigTagTagName = "Tag";

        private const string ConfigAdditionalProjectTagName = "Project";

        private const string ConfigAdditionalTaskTagName = "Task";

        private const string ConfigAdditionalFieldsTagName = "AdditionalTags";

        private const string ConfigNewNameTagName = "NewName";

        /// <summary>
        /// Constraint wraps a single ConstraintType child; the constraint setters create, overwrite
        /// or remove this pair as a unit.
        /// </summary>
        private const string ConfigConstraintTagName = "Constraint";

        private const string ConfigConstraintTypeTagName = "ConstraintType";

        private const string ConfigRemoveTagName = "Remove";

        private const string ConfigRenameTagName = "Rename";

        /// <summary>
        /// Reformat holds a PostValue, which SetConfigCOProjectReformatValue fills with the given
        /// appendix prefixed by a dot.
        /// </summary>
        private const string ConfigReformatTagName = "Reformat";

        private const string ConfigPostValueTagName = "PostValue";

        private const string ConfigPreValueTagName = "PreValue";

        /// <summary>
        /// CustomField wraps FieldID and FieldType children, which the custom-field setters create
        /// in that order.
        /// </summary>
        private const string ConfigCustomFieldTagName = "CustomField";

        private const string ConfigFieldIDTagName = "FieldID";

        private const string ConfigFieldTypeTagName = "FieldType";

        private const string ConfigIDTagName = "ID";

        /// <summary>
        /// Convert elements anywhere below the CO section are collected by GetSAPStructureElements,
        /// whose XPath spells the name literally.
        /// </summary>
        private const string ConfigRootTagName = "Convert";
 
        private const string ConfigReplacesTagName = "Replaces";

        private const string ConfigReplaceTagName = "Replace";

        private const string ConfigReplaceOldValueTagName = "Old";

        private const string ConfigReplaceNewValueTagName = "New";

        /// <summary>
        /// SupportedPDSMethods lists one PDSMethod child per method;
        /// GetConfigSupportedMSPPDSMethods turns them into a string array in document order.
        /// </summary>
        private const string ConfigSupportedPDSMethodsTagName = "SupportedPDSMethods";

        private const string ConfigPDSMethodTagName = "PDSMethod";

        private const string ConfigDateFieldTagName = "DateField";

        //MSP-Konstanten
        private const string MSPnamespaceURI = "";

        //request
        private const string MSPCustomFieldValueUpdate = "EnterpriseCustomFieldValueUpdate";

        //CustomFields
        private const string MSPCustomFieldsTagName = "CustomFields";
        
        //CustomField
        private const string MSPCustomFieldTagName = "CustomField";

        //Request
        private const string MSPRequestTagName = "Request";

        //Tasks
        private const string MSPTasksTagName = "Tasks";
        
        //Task
        private const string MSPTaskTagName = "Task";
        
        //Project
        private const string MSPProjectTagName = "Project";

        private const string MSPConstraintDate = "ConstraintDate";

        private const string MSPConstraintType = "ConstraintType";

        private const string MSPTaskIDTagName = "ID";
        
        private const string MSPProjectNameTagName = "ProjectName";

        private const string MSPProjectCreateTagName = "ProjectCreate";

        private const string MSPAutoPublishTagName = "AutoPublish";

        /// <summary>
        /// WBS_HIERARCHY_DATA and ProjectCreateSAP are appended as the last two entries of every
        /// array built by GetSAPStructureElements.
        /// </summary>
        private const string SAPHierarchyDataTagName = "WBS_HIERARCHY_DATA";

        private const string SAPHierarchyTagName = "WBS_HIERARCHY";

        private const string SAPProjecCreateTagName = "ProjectCreateSAP";

        private const string SAPExtProjectID = "";


        //SAP-Konstanten
        private const string SAPProjectSAPIDTagName = "PROJECT_DEFINITION";
        
        private const string SAPProjectNameTagName = "DESCRIPTION";

        //HR-Konstanten
        private const string ConfigDefaultTagName = "Defaults";

        /// <summary>
        /// StandardRate and OvertimeRate live under Defaults in the HR section and are read and
        /// written as strings; nothing here parses them as numbers.
        /// </summary>
        private const string ConfigStandardRateTagName = "StandardRate";

        private const string ConfigOvertimeRateTagName = "OvertimeRate";

        /// <summary>
        /// EmailFormula and NTAccountFormula each hold NameBegin, Separator, NameEnd and Domain;
        /// the NT account formula additionally has NameBeginFunction and NameEndFunction.
        /// </summary>
        private const string ConfigEmailFormulaTagName = "EmailFormula";

        private const string ConfigNameBeginTagName = "NameBegin";

        private const string ConfigSeparatorTagName = "Separator";

        private const string ConfigNameEndTagName = "NameEnd";

        private const string ConfigDomainTagName = "Domain";

        private const string ConfigNTAccountFormulaTagName = "NTAccountFormula";

        private const string ConfigNameBeginFunctionTagName = "NameBeginFunction";

        private const string ConfigNameEndFunctionTagName = "NameEndFunction";

        /// <summary>
        /// The Control flags ActivateResources, DeactivateResources and IncludeNTAccount hold text;
        /// the boolean getters treat only the exact string 1 as true.
        /// </summary>
        private const string ConfigControlTagName = "Control";

        private const string ConfigActivateResourcesTagName = "ActivateResources";

        private const string ConfigDeactivateResourcesTagName = "DeactivateResources";

        private const string ConfigIncludeNTAccountTagName = "IncludeNTAccount";

        private const string ConfigOrganisationUnitFieldIDTagName = "OrganisationUnitFieldID";

        private const string ConfigSAPIDFieldIDTagName = "SAPIDFieldID";

        private const string ConfigIsManagerFieldIDTagName = "IsManagerFieldID";

        /// <summary>
        /// XMLLogPath is the only HR value read and written with InnerText rather than InnerXml.
        /// </summary>
        private const string ConfigXMLLogPathTagName = "XMLLogPath";

        //Fi-Konstanten
        private const string ConfigStartDateTagName = "StartDate";

        /// <summary>
        /// StartDate, EndDate and Unit are direct children of the FI section and are read and
        /// written unchanged as strings.
        /// </summary>
        private const string ConfigEndDateTagName = "EndDate";

        private const string ConfigFiUnitTagName = "Unit";


        //Singleton-XmlNodes for the Projectmodel-, Resourcemodel- and Systemnodes
        private XmlNode configCO = null;
        /// <summary>
        /// Cached section elements of the loaded document, assigned by InitConfiguration. Each is
        /// null when its section is missing, and accessors using it then throw a
        /// NullReferenceException unless they catch exceptions, as the CO custom-field, constraint
        /// and reformat getters do. They are nodes of configuration, so edits through them change
        /// the document that writeConfigData saves.
        /// </summary>
        private XmlNode configHR = null;
        private XmlNode configFI = null;
        private XmlNode configSY = null;

        //zentrales Konfigurations-Objekt
        private XmlDocument configuration = new XmlDocument();

        /// <summary>
        /// Loads the configuration right away, so construction fails with an ApplicationException
        /// when the registry value or the file cannot be read or parsed.
        /// </summary>
        public Configuration()
        {
            InitConfiguration();
        }
        /**********************************************
            Methode, die den XML-Tag-Namen der zu entfernenden
            ProjectCreate-Tags zurückliefert
         **********************************************/
        public string GetMSPProjectCreateTagName()
        {
            // The getters in this group return compile-time constants and never touch the loaded
            // document, so they keep working after Unload.
            return MSPProjectCreateTagName;
        }

        /**********************************************
            Methode, die den XML-Tag-Namen der zu entfernenden
            AutoPublish-Tags zurückliefert
         **********************************************/
        public string GetMSPAutoPublishTagName()
        {
            return MSPAutoPublishTagName;
        }

        /**********************************************
            Methode, die den XML-Tag-Namen der zu entfernenden
            ProjectName-Tags zurückliefert
         **********************************************/
        public string GetMSPProjectNameTagName()
        {
            return MSPProjectNameTagName;
        }

        /**********************************************
	        Methode, die den XML-Tag-Namen des CustomFields-Tags
             zurückliefert
        **********************************************/
        public string GetMSPCustomFieldsTagName()
        {
            return MSPCustomFieldsTagName;
        }
		
        /**********************************************
	        Methode, die den XML-Tag-Namen des ID-Tags
             zurückliefert
        **********************************************/
        public string GetMSPTaskIDTagName()
        {
            return MSPTaskIDTagName;
        }
        /**********************************************
	        Methode, die den XML-Tag-Namen des ConstraintDate-Tags
             zurückliefert
        **********************************************/
        public string GetMSPConstraintDateTagName()
        {
            return MSPConstraintDate;
        }
        /**********************************************
	        Methode, die den XML-Tag-Namen des ConstraintType-Tags
             zurückliefert
        **********************************************/
        public string GetMSPConstratintTypeTagName()
        {
            return MSPConstraintType;
        }
        /**********************************************
	        Methode, die den XML-Tag-Namen des Project-Tags
             zurückliefert
        **********************************************/
        public string GetMSPProjectTagName()
        {
            return MSPProjectTagName;
        }

        /**********************************************
	        Methode, die den XML-Tag-Namen des Tasks-Tags
             zurückliefert
        **********************************************/
        public string GetMSPTasksTagName()
        {
            return MSPTasksTagName;
        }

        /**********************************************
	        Methode, die den XML-Tag-Namen des Task-Tags
             zurückliefert
        **********************************************/
        public string GetMSPTaskTagName()
        {
            return MSPTaskTagName;
        }

        /**********************************************
	        Methode, die den Namspace der Elemente
             in der ausgehenden MS-Project XML-Datei
             zurückliefert
        **********************************************/
        public string GetMSPNamespaceURI()
        {
            return MSPnamespaceURI;
        }
        /**********************************************
	        Methode, die den XML-Tag-Namen des MSP Requests
             zurückliefert
        **********************************************/
        public string GetMSPRequestTagName()
        {
            return MSPRequestTagName;
        }
		

        /**********************************************
	        Methode, die den XML-Tag-Namen des CustomField-Tags
             zurückliefert
        **********************************************/
        public string GetMSPCustomFieldTagName()
        {
            return MSPCustomFieldTagName;
        }
		
        /**********************************************
	        Methode, die den XML-Tag-Namen des Custom-Field Request
             zurückliefert
        **********************************************/
        public string GetMSPCustomFieldRequestTagName()
        {
            return MSPCustomFieldValueUpdate;
        }
				
        /**********************************************
	        Methode, die den XML-Tag-Namen des äusseren
             MSP-Elements zurückliefert, unter 
             dem der Task mit appendChild eingebettet wird
        **********************************************/
        public string GetMSPTasksParentNodeName()
        {
            // Returns the config-side Project constant, whose value is the same element name that
            // GetMSPProjectTagName returns.
            return ConfigProjectTagName;
        }

        /**********************************************
	        Methode, die den XML-Tag-Namen des SAP-ID-Tags
             zurückliefert
        **********************************************/
        public string GetSAPProjectSAPIDTagName()
        {
            // PROJECT_DEFINITION and DESCRIPTION are also case labels in PSCOFieldMapping, which
            // translates them to other SAP field names.
            return SAPProjectSAPIDTagName;
        }

        /**********************************************
	        Methode, die den XML-Tag-Namen des Namens-Tags
             zurückliefert
        **********************************************/
        public string GetSAPProjectNameTagName()
        {
            return SAPProjectNameTagName;
        }

        public string GetSAPExtProjectID()
        {
            return SAPExtProjectID;
        }

         /**********************************************
	        Methode, die den XML-Tag-Namen des Erstellens
             im R/3 zurückliefert
        **********************************************/
        public string GetSAPProjectCreateSAPTagName()
        {
            return SAPProjecCreateTagName;
        }

        public string GetSAPTaskExtID()
        {
            // Reads the configured content of the ID element under AdditionalTags/Task, searching
            // from the CO section and taking the first match in document order; a missing path
            // makes the chained InnerXml call throw a NullReferenceException.
            return configCO.SelectSingleNode("descendant::AdditionalTags/Task/ID").InnerXml;
        }
		
        /**********************************************
	        Methode, die den XML-Tag-Namen des SAP-Tasks-ID-Tags
             zurückliefert
        **********************************************/
        public string GetSAPTaskID()
        {
            // Same lookup as GetSAPTaskExtID but under Tasks/Task, so the two ID values are
            // configured independently.
            return configCO.SelectSingleNode("descendant::Tasks/Task/ID").InnerXml;
        }

        /**********************************************
	        Methode, die den XML-Tag-Namen des HierarchyData-Tags
             zurückliefert
        **********************************************/
        public string GetSAPHierarchysDataTagName()
        {
            // The same constant is appended to the result of GetSAPStructureElements.
            return SAPHierarchyDataTagName;
        }

        /**********************************************
            Methode, die den XML-Tag-Namen des Hierarchy-Tags
            zurückliefert
        **********************************************/
        public string GetSAPHierarchyTagName()
        {
            return SAPHierarchyTagName;
        }

        /**********************************************
         Methode, die den XML-Tag-Namen des RootTagName-Tags
             zurückliefert
        **********************************************/
        public string GetSAPAdditionalFieldsTagName()
        {
            // Finds the first AdditionalTags element anywhere below the CO section, then reads its
            // direct RootTagName child; a RootTagName nested under AdditionalTags/Project or
            // AdditionalTags/Task is not reached by this child step.
            return configCO.SelectSingleNode("descendant::*[name(.) = 'AdditionalTags']").SelectSingleNode("child::*[name(.) = 'RootTagName']").InnerXml;
        }

        /**********************************************
         Methode, die den XML-Tag-Namen des RootTagName-Tags
             zurückliefert
        **********************************************/
        public string GetSAPAdditionalProjectFieldsTagName()
        {
            // Walks AdditionalTags, then its direct Project child, then that child's RootTagName,
            // each step taking the first match; any missing step throws a NullReferenceException.
            return configCO.SelectSingleNode("descendant::*[name(.) = 'AdditionalTags']").SelectSingleNode("child::*[name(.) = 'Project']").SelectSingleNode("child::*[name(.) = 'RootTagName']").InnerXml; 
        }

        /**********************************************
         Methode, die den XML-Tag-Namen des RootTagName-Tags
             zurückliefert
        **********************************************/
        public string GetSAPAdditionalTaskFieldsTagName()
        {
            // Same walk as the project variant, through the direct Task child of AdditionalTags.
            return configCO.SelectSingleNode("descendant::*[name(.) = 'AdditionalTags']").SelectSingleNode("child::*[name(.) = 'Task']").SelectSingleNode("child::*[name(.) = 'RootTagName']").InnerXml; 
        }
        
        /**********************************************
            Methode, die den XML-Tag-Namen des RootTagName-Tags
            zurückliefert
        **********************************************/
        public string GetSAPTasksTagName()
        {
            // Reads RootTagName directly under the first Tasks element below the CO section.
            return configCO.SelectSingleNode("descendant::*[name(.) = 'Tasks']").SelectSingleNode("child::*[name(.) = 'RootTagName']").InnerXml;
        }

        /**********************************************
        Methode, die den XML-Tag-Namen des RootTagName-Tags
            zurückliefert
        **********************************************/
        public string GetSAPTaskTagName()
        {
            // The descendant step takes the first Task element in document order below the CO
            // section, which lies under Tasks or under AdditionalTags depending on which comes
            // first in the file.
            return configCO.SelectSingleNode("descendant::*[name(.) = 'Task']").SelectSingleNode("child::*[name(.) = 'RootTagName']").InnerXml; 
        }

        /**********************************************
        Methode, die den XML-Tag-Namen des RootTagName-Tags
            zurückliefert
        **********************************************/
        public string GetSAPProjectTagName()
        {
            // As with Task, the first Project element in document order is used, which may be the
            // one inside AdditionalTags if that block comes first.
            return configCO.SelectSingleNode("descendant::*[name(.) = 'Project']").SelectSingleNode("child::*[name(.) = 'RootTagName']").InnerXml;
        }

        /**********************************************
        Methode, die den XML-Tag-Namen der konstanten Felder zurückliefert
         **********************************************/
        public string[] GetSAPStructureElements()
        {
            // Collects the InnerXml of every Convert element at any depth below the CO section, in
            // document order.
            XmlNodeList rootTagNamesOfStructureFields = configCO.SelectNodes("descendant::*[name(.) = 'Convert']");
            // Two extra slots are reserved for the fixed names added after the loop. Example:
            // three Convert elements give a length of 5; indices 0 to 2 hold their contents, index
            // 3 gets WBS_HIERARCHY_DATA and index 4 ProjectCreateSAP. With no Convert elements the
            // array holds only those two names.
            string[] structureConstFields = new string[rootTagNamesOfStructureFields.Count + 2];
            int arrayCount = 0;
            foreach (XmlNode tagName in rootTagNamesOfStructureFields )
            {
                structureConstFields[arrayCount] = tagName.InnerXml;
                arrayCount += 1;
            }

            structureConstFields[structureConstFields.GetLength(0) - 2] = SAPHierarchyDataTagName;
            structureConstFields[structureConstFields.GetLength(0) - 1] = SAPProjecCreateTagName;
            return structureConstFields;
        }
        /**********************************************
	        Methode, die den XML-Tag-Namen des
            Date-Tag-Namens zurückliefert
        **********************************************/
        public string GetConfigDateFieldTagName()
        {
            return ConfigDateFieldTagName;
        }


        /************************************************
         Methode, die den XML-Tag-Namen des
        Tags, in dem der neue Feldname angegeben ist
        zurückgibt
        ************************************************/

        public string GetConfigNewNameTagName()
        {
            return ConfigNewNameTagName;
        }

        /// <summary>
        /// Builds a set-like Hashtable of the TagName values for one element type (Project, Task or
        /// Tasks) inside the first AdditionalTags block. The type name first passes through
        /// GetConfigTagName, so any other name yields an empty name that matches no element, parent
        /// stays null and the next chained call throws a NullReferenceException.
        /// </summary>
        public Hashtable GetConfigAdditionalFieldsToFormat(string parentTagNameMSP)
        {
            //Name des Tasgs, dessen Kindknoten betrachtet werden soll

            string sParentTagName = GetConfigTagName(parentTagNameMSP);

            //Retrieve Additional Fields-Node and export the subnode to reformat

            XmlNode parent = configuration.DocumentElement.SelectSingleNode("descendant::*[name(.) = 'AdditionalTags']").
                SelectSingleNode("descendant::*[name(.) = '" + sParentTagName + "']");

            // The descendant steps take the first TagConversion below the chosen element and then
            // every TagName below it at any depth.
            XmlNodeList childNodes = parent.
                SelectSingleNode("descendant::*[name(.) = 'TagConversion']").
                SelectNodes("descendant::*[name(.) = 'TagName']");

            Hashtable result = new Hashtable();
            //put SAP tag names in an array
            foreach (XmlNode child in childNodes)
            {
                // Key and value are both the TagName text; a TagName listed twice makes
                // Hashtable.Add throw an ArgumentException.
                result.Add(child.InnerXml, child.InnerXml);
            }

            return result;
        }

        /// <summary>
        /// Returns a Hashtable mapping SAP field names to the configured TagName for the given
        /// element type, translated by PSCOFieldMapping. It searches from the document root, taking
        /// the first element of that name in document order, which may lie inside AdditionalTags if
        /// that comes first. Example: a TagName of DESCRIPTION yields the entry ORDER_NAME to
        /// DESCRIPTION.
        /// </summary>
        public Hashtable GetConfigCOFieldsToFormat(string parentTagNameMSP)
        {
            //Name des Tasgs, dessen Kindknoten betrachtet werden soll

            string sParentTagName = GetConfigTagName(parentTagNameMSP);

            //Ermitteln des übergebenen Kontroll-Knotens

            XmlNode parent = configuration.DocumentElement.SelectSingleNode("descendant::*[name(.) = '" + sParentTagName + "']");

            XmlNodeList childNodes = parent.SelectSingleNode("descendant::*[name(.) = 'TagConversion']").
                SelectNodes("descendant::*[name(.) = 'TagName']");

            Hashtable result = new Hashtable();
            //put SAP tag names in an array
            foreach (XmlNode child in childNodes)
            {
                // PSCOFieldMapping returns an empty string for every unmapped name; such names
                // have no SAP field and are left out. Duplicate mapped names make Add throw
                // ArgumentException.
                string sapFieldName = PSCOFieldMapping(child.InnerXml);
                if (sapFieldName.Length > 0)
                    result.Add(sapFieldName, child.InnerXml);
            }

            return result;
        }

        /**********************************************
            Methode, die die Namen der Kindknoten zurückliefert, 
            die in der übergebenen übergeordneten Tag-Instanz enthalten sind
         **********************************************/
        public Hashtable GetConfigFieldsToFormat(string parentType)
        {
            //Name des Tasgs, dessen Kindknoten betrachtet werden soll

            string sParentTagName = GetConfigTagName(parentType);

            //Ermitteln des übergebenen Kontroll-Knotens

            XmlNode parent = configuration.DocumentElement.SelectSingleNode("descendant::*[name(.) = '" + sParentTagName + "']");

            // Searches from the document root like GetConfigCOFieldsToFormat, but stores every
            // TagName unchanged as both key and value.
            XmlNodeList childNodes = parent.
                SelectSingleNode("descendant::*[name(.) = 'TagConversion']").
                SelectNodes("descendant::*[name(.) = 'TagName']");

            Hashtable result = new Hashtable();
            //put SAP tag names in an array
            foreach (XmlNode child in childNodes)
            {
                // A duplicate TagName makes Add throw an ArgumentException, so each name may
                // appear once per TagConversion block.
                result.Add(child.InnerXml, child.InnerXml);
            }

            return result;
        }


        /**********************************************
	        Methode zur Ermittlung des SAP-Feldnamens zum
            MSP-Feldnamen
        **********************************************/
        private string PSCOFieldMapping(string psFieldName)
        {


            // Matching is exact and case-sensitive, as for any C# string switch. Of the six
            // recognised names, PLANT and WBS_ELEMENT_EXT keep their name while the other four are
            // renamed, for example START becomes DATE_WORK_BEGINS.
            switch (psFieldName)
            {
                // The two SAP project constants double as case labels: DESCRIPTION maps to
                // ORDER_NAME and PROJECT_DEFINITION to ORDER.
                case SAPProjectNameTagName:
                    return "ORDER_NAME";

                case SAPProjectSAPIDTagName:
                    return "ORDER";

                case "PLANT":
                    return "PLANT";

                case "RESPONSIBLE_NO":
                    return "PERSON_RESP";

                case "START":
                    return "DATE_WORK_BEGINS";

                case "WBS_ELEMENT_EXT":
                    return "WBS_ELEMENT_EXT";

            }
            return "";

        }




        /**********************************************
            Methode, die ein XmlNode-Element mit Konvertierungsinformation zu
            einem übergebenen Tagnamen zurückliefert
         **********************************************/
        public XmlNode GetConfigConversionInformationOfField(string parentType, string nodeName)
        {

            // parentType is used as given, without GetConfigTagName, so any element name in the
            // document can be searched; the first one in document order wins, and an unknown name
            // leaves parent null so the next line throws.
            XmlNode parent = configuration.DocumentElement.SelectSingleNode("descendant::*[name(.) = '" + parentType + "']");

            // Every Tag below that element is scanned in document order, including Tags of nested
            // blocks.
            XmlNodeList childNodes = parent.SelectNodes("descendant::*[name(.) = 'Tag']");

            foreach (XmlNode child in childNodes)
            {
                // Compares the first child's text with nodeName by an ordinal, case-sensitive
                // comparison; this relies on TagName being the first child of each Tag, which the
                // setters keep when they create Tag elements. A Tag without children makes
                // FirstChild null and the call throw.
                if (child.FirstChild.InnerText.Equals(nodeName))
                    return child;
            }

            // No matching Tag returns null, so callers must check before reading child elements.
            return null;




        }

        /**********************************************
            Methode, die ein XmlNode-Element mit Konvertierungsinformation zu
            einem übergebenen Tagnamen zurückliefert
         **********************************************/
        public XmlNode GetConfigConversionInformationOfAdditionalField(string parentType, string nodeName)
        {

            // Same search as GetConfigConversionInformationOfField, restricted to the first
            // AdditionalTags element; a parentType of Task therefore finds the additional Task
            // block rather than Tasks/Task.
            XmlNode parent = configuration.DocumentElement.SelectSingleNode("descendant::*[name(.) = 'AdditionalTags']").SelectSingleNode("descendant::*[name(.) = '" + parentType + "']");

            XmlNodeList childNodes = parent.SelectNodes("descendant::*[name(.) = 'Tag']");

            foreach (XmlNode child in childNodes)
            {
                if (child.FirstChild.InnerText.Equals(nodeName))
                    return child;
            }

            return null;




        }
        /**********************************************
	        Methode, die den Wert-Anhang zu einem
            übergebenen Kontroll-Knoten einfügt
        **********************************************/
        public void SetConfigCOProjectReformatValue(string sAppendix, string sTagName)
        {

            // The appendix is stored with a leading dot: passing abc stores .abc, and
            // GetConfigCOProjectReformatValue later returns .abc including the dot.
            sAppendix = "." + sAppendix;


            // Precondition: a Tag with this TagName must already exist under a
            // Project/TagConversion block of the CO section, and the name must not contain a
            // single quote because it is placed between quotes in the XPath. Unlike the
            // custom-field and constraint setters, this method creates no Tag, and a missing one
            // throws a NullReferenceException.
            XmlNode configCOProject = configCO.SelectSingleNode("descendant::Project/TagConversion/Tag[TagName = '" + sTagName + "']");
            // Three cases: a Reformat with PostValue gets its value replaced, a Reformat without
            // PostValue gets a new PostValue appended, and a Tag without Reformat gets a new
            // Reformat holding a PostValue.
            if (configCOProject.SelectSingleNode("child::Reformat") != null)
            {
                if (configCOProject.SelectSingleNode("child::Reformat/PostValue") != null)
                {
                    // Assigning InnerXml parses the value as markup, so text with & or < must
                    // already be escaped; the path setters use InnerText instead, which escapes
                    // it.
                    configCOProject.SelectSingleNode("child::Reformat/PostValue").InnerXml = sAppendix;
                }
                else
                {
                    // Nodes are created through the Tag's OwnerDocument because an XmlDocument
                    // only accepts children created by that same document.
                    XmlNode postValue = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigPostValueTagName, "");
                    postValue.InnerXml = sAppendix;
                    configCOProject.SelectSingleNode("child::Reformat").AppendChild(postValue);
                }
            }

            else
            {
                XmlNode reformat = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigReformatTagName, "");
                XmlNode postValue = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigPostValueTagName, "");
                postValue.InnerXml = sAppendix;
                reformat.AppendChild(postValue);
                configCOProject.AppendChild(reformat);
            }


        }


        /**********************************************
	        Methode, die die KindTags einfügt, die den Feld-Namen
            und den Feld-Typen eines benutzerdefinierten Feldes
            im Projekt oder Task-Knoten speichern
        **********************************************/
        public void SetConfigCOProjectCustomField(string sValue, string sTagName, string sFieldType)
        {

            // Looks up the Tag under the first matching Project/TagConversion of the CO section;
            // descendant::Project also matches a Project inside AdditionalTags, so document order
            // decides which block is edited.
            XmlNode configCOProject = configCO.SelectSingleNode("descendant::Project/TagConversion/Tag[TagName = '" + sTagName + "']");
            if (configCOProject != null)
            {
                // An existing CustomField is expected to hold both FieldID and FieldType; only
                // their contents are replaced and any other children stay.
                if (configCOProject.SelectSingleNode("child::CustomField") != null)
                {
                    configCOProject.SelectSingleNode("child::CustomField/FieldID").InnerXml = sValue;
                    configCOProject.SelectSingleNode("child::CustomField/FieldType").InnerXml = sFieldType;
                }
                else
                {
                    // Children are appended in the order FieldID, FieldType, the layout the
                    // getters read back.
                    XmlNode customField = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, "CustomField", "");
                    XmlNode fieldID = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigFieldIDTagName, "");
                    XmlNode fieldType = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigFieldTypeTagName, "");

                    fieldID.InnerXml = sValue;
                    fieldType.InnerXml = sFieldType;

                    customField.AppendChild(fieldID);
                    customField.AppendChild(fieldType);
                    configCOProject.AppendChild(customField);

                }

            }
            else
            {

                // No Tag exists yet: a new Tag is appended to the TagConversion block with TagName
                // as its first child, so GetConfigConversionInformationOfField can match it
                // through FirstChild. The TagConversion block itself must exist; otherwise
                // conversion is null and the next call throws.
                XmlNode conversion = configCO.SelectSingleNode("descendant::Project/TagConversion");
                configCOProject = conversion.OwnerDocument.CreateNode(XmlNodeType.Element, "Tag", "");
                XmlNode tagName = conversion.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigTagNameTagName, "");
                tagName.InnerXml = sTagName;

                configCOProject.AppendChild(tagName);

                XmlNode customField = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, "CustomField", "");
                XmlNode fieldID = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigFieldIDTagName, "");
                XmlNode fieldType = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigFieldTypeTagName, "");

                fieldID.InnerXml = sValue;
                fieldType.InnerXml = sFieldType;

                customField.AppendChild(fieldID);
                customField.AppendChild(fieldType);
                configCOProject.AppendChild(customField);

                // The Tag is attached after it is fully built, so it enters the document already
                // holding its TagName and CustomField.
                conversion.AppendChild(configCOProject);
            }


        }

        /**********************************************
	        Methode, die die KindTags einfügt, die den Feld-Namen
            und den Feld-Typen eines benutzerdefinierten Feldes
            im Projekt oder Task-Knoten speichern
        **********************************************/
        public void SetConfigCOTaskCustomField(string sValue, string sTagName, string sFieldType)
        {

            // Same three cases as SetConfigCOProjectCustomField, applied to the first
            // Tasks/Task/TagConversion block below the CO section; GetCOTaskCostumFieldID reads
            // back the FieldID written here.
            XmlNode configCOTask = configCO.SelectSingleNode("descendant::Tasks/Task/TagConversion/Tag[TagName = '" + sTagName + "']");
            if (configCOTask != null)
            {
                if (configCOTask.SelectSingleNode("child::CustomField") != null)
                {
                    configCOTask.SelectSingleNode("child::CustomField/FieldID").InnerXml = sValue;
                    configCOTask.SelectSingleNode("child::CustomField/FieldType").InnerXml = sFieldType;
                }
                else
                {
                    XmlNode customField = configCOTask.OwnerDocument.CreateNode(XmlNodeType.Element, "CustomField", "");
                    XmlNode fieldID = configCOTask.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigFieldIDTagName, "");
                    XmlNode fieldType = configCOTask.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigFieldTypeTagName, "");

                    fieldID.InnerXml = sValue;
                    fieldType.InnerXml = sFieldType;

                    customField.AppendChild(fieldID);
                    customField.AppendChild(fieldType);
                    configCOTask.AppendChild(customField);

                }

            }
            else
            {
               
                // Creating a Tag requires Tasks/Task/TagConversion to exist below the CO section.
                XmlNode conversion = configCO.SelectSingleNode("descendant::Tasks/Task/TagConversion");
                configCOTask = conversion.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigTagTagName, "");
                XmlNode tagName = conversion.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigTagNameTagName, "");
                tagName.InnerXml = sTagName;

                configCOTask.AppendChild(tagName);

                XmlNode customField = configCOTask.OwnerDocument.CreateNode(XmlNodeType.Element, "CustomField", "");
                XmlNode fieldID = configCOTask.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigFieldIDTagName, "");
                XmlNode fieldType = configCOTask.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigFieldTypeTagName, "");

                fieldID.InnerXml = sValue;
                fieldType.InnerXml = sFieldType;

                customField.AppendChild(fieldID);
                customField.AppendChild(fieldType);
                configCOTask.AppendChild(customField);

                conversion.AppendChild(configCOTask);
            }


        }

        /// <summary>
        /// Counterpart of SetConfigCOTaskCustomField for the AdditionalTags/Task block: it updates
        /// FieldID and FieldType of an existing CustomField, appends a CustomField to an existing
        /// Tag, or creates a Tag with TagName first and the CustomField after it.
        /// GetCOAdditionalTaskCostumFieldID reads the FieldID back.
        /// </summary>
        public void SetConfigCOAdditionalTaskCustomField(string sValue,
            string sTagName,
            string sFieldType)
        {

            XmlNode configCOTask = configCO.SelectSingleNode("descendant::AdditionalTags/Task/TagConversion/Tag[TagName = '" + sTagName + "']");
            if (configCOTask != null)
            {
                if (configCOTask.SelectSingleNode("child::CustomField") != null)
                {
                    configCOTask.SelectSingleNode("child::CustomField/FieldID").InnerXml = sValue;
                    configCOTask.SelectSingleNode("child::CustomField/FieldType").InnerXml = sFieldType;
                }
                else
                {
                    XmlNode customField = configCOTask.OwnerDocument.CreateNode(XmlNodeType.Element, "CustomField", "");
                    XmlNode fieldID = configCOTask.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigFieldIDTagName, "");
                    XmlNode fieldType = configCOTask.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigFieldTypeTagName, "");

                    fieldID.InnerXml = sValue;
                    fieldType.InnerXml = sFieldType;

                    customField.AppendChild(fieldID);
                    customField.AppendChild(fieldType);
                    configCOTask.AppendChild(customField);

                }

            }
            else
            {

                XmlNode conversion = configCO.SelectSingleNode("descendant::AdditionalTags/Task/TagConversion");
                configCOTask = conversion.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigTagTagName, "");
                XmlNode tagName = conversion.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigTagNameTagName, "");
                tagName.InnerXml = sTagName;

                configCOTask.AppendChild(tagName);

                XmlNode customField = configCOTask.OwnerDocument.CreateNode(XmlNodeType.Element, "CustomField", "");
                XmlNode fieldID = configCOTask.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigFieldIDTagName, "");
                XmlNode fieldType = configCOTask.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigFieldTypeTagName, "");

                fieldID.InnerXml = sValue;
                fieldType.InnerXml = sFieldType;

                customField.AppendChild(fieldID);
                customField.AppendChild(fieldType);
                configCOTask.AppendChild(customField);

                conversion.AppendChild(configCOTask);
            }


        }
        /**********************************************
	        Methode, die den ConstraintType eines übergebenen 
            Tag-Namens setzt
        **********************************************/
        public void SetConfigCOProjectConstraint(string constraintType, string sTagName)
        {
            // Sets or removes the constraint type of a Project conversion Tag, found the same way
            // as in SetConfigCOProjectCustomField.
            XmlNode configCOProject = configCO.SelectSingleNode("descendant::Project/TagConversion/Tag[TagName = '" + sTagName + "']");
            if (configCOProject != null)
            {
                if (configCOProject.SelectSingleNode("child::Constraint") != null)
                {
                    // With an existing Constraint, a non-empty type overwrites ConstraintType and
                    // an empty type removes the whole Constraint element, after which
                    // GetCOProjectConstraintType returns an empty string.
                    if (!constraintType.Equals(""))
                        configCOProject.SelectSingleNode("child::Constraint/ConstraintType").InnerXml = constraintType;
                    else
                        configCOProject.RemoveChild(configCOProject.SelectSingleNode("child::Constraint"));
                }
                else
                {
                    // No Constraint yet: one is appended with the given type even when that type
                    // is empty, so an empty call here leaves an empty ConstraintType instead of no
                    // Constraint.
                    XmlNode constraint = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigConstraintTagName, "");
                    XmlNode type = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigConstraintTypeTagName, "");
                    type.InnerXml = constraintType;
                    constraint.AppendChild(type);
                    configCOProject.AppendChild(constraint);

                }

            }
            else
            {

                // No Tag yet: a Tag with TagName first and a Constraint after it is appended to
                // the TagConversion block, again whether or not the type is empty.
                XmlNode conversion = configCO.SelectSingleNode("descendant::Project/TagConversion");
                configCOProject = conversion.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigTagTagName, "");
                XmlNode tagName = conversion.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigTagNameTagName, "");
                tagName.InnerXml = sTagName;

                configCOProject.AppendChild(tagName);

                XmlNode constraint = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigConstraintTagName, "");

                XmlNode type = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigConstraintTypeTagName, "");

                type.InnerXml = constraintType;

                constraint.AppendChild(type);
                configCOProject.AppendChild(constraint);

                conversion.AppendChild(configCOProject);
            }
        }

        /// <summary>
        /// Same create, overwrite or remove logic as SetConfigCOProjectConstraint, applied to Tag
        /// entries under AdditionalTags/Task/TagConversion and read back by
        /// GetCOAdditionalTaskFieldsConstraintType.
        /// </summary>
        public void SetConfigCOAdditionalTaskConstraint(string constraintType, string sTagName)
        {
            XmlNode configCOProject = configCO.SelectSingleNode("descendant::AdditionalTags/Task/TagConversion/Tag[TagName = '" + sTagName + "']");
            if (configCOProject != null)
            {
                if (configCOProject.SelectSingleNode("child::Constraint") != null)
                {
                    if (!constraintType.Equals(""))
                        configCOProject.SelectSingleNode("child::Constraint/ConstraintType").InnerXml = constraintType;
                    else
                        configCOProject.RemoveChild(configCOProject.SelectSingleNode("child::Constraint"));
                }
                else
                {
                    XmlNode constraint = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigConstraintTagName, "");
                    XmlNode type = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigConstraintTypeTagName, "");
                    type.InnerXml = constraintType;
                    constraint.AppendChild(type);
                    configCOProject.AppendChild(constraint);

                }

            }
            else
            {

                XmlNode conversion = configCO.SelectSingleNode("descendant::AdditionalTags/Task/TagConversion");
                configCOProject = conversion.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigTagTagName, "");

                XmlNode tagName = conversion.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigTagNameTagName, "");
                tagName.InnerXml = sTagName;

                configCOProject.AppendChild(tagName);

                XmlNode constraint = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigConstraintTagName, "");

                XmlNode type = configCOProject.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigConstraintTypeTagName, "");

                type.InnerXml = constraintType;

                constraint.AppendChild(type);
                configCOProject.AppendChild(constraint);

                conversion.AppendChild(configCOProject);
            }
        }

        /**********************************************
	        Methode, die den ConstraintType eines übergebenen 
            Tag-Namens setzt
        **********************************************/
        public void SetConfigCOTaskConstraint(string constraintType, string sTagName)
        {
            // Task counterpart of SetConfigCOProjectConstraint, working on the first
            // Tasks/Task/TagConversion block and read back by GetCOTaskConstraintType.
            XmlNode configCOTask = configCO.SelectSingleNode("descendant::Tasks/Task/TagConversion/Tag[TagName = '" + sTagName + "']");

            if (configCOTask != null)
            {
                if (configCOTask.SelectSingleNode("child::Constraint") != null)
                {
                    if (!constraintType.Equals(""))
                        configCOTask.SelectSingleNode("child::Constraint/ConstraintType").InnerXml = constraintType;
                    else
                        configCOTask.RemoveChild(configCOTask.SelectSingleNode("child::Constraint"));
                }
                else
                {
                    XmlNode constraint = configCOTask.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigConstraintTagName, "");
                    XmlNode type = configCOTask.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigConstraintTypeTagName, "");
                    type.InnerXml = constraintType;
                    constraint.AppendChild(type);
                    configCOTask.AppendChild(constraint);

                }

            }
            else
            {

                XmlNode conversion = configCO.SelectSingleNode("descendant::Tasks/Task/TagConversion");
                configCOTask = conversion.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigTagTagName, "");

                XmlNode tagName = conversion.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigTagNameTagName, "");
                tagName.InnerXml = sTagName;

                configCOTask.AppendChild(tagName);

                XmlNode constraint = configCOTask.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigConstraintTagName, "");

                XmlNode type = configCOTask.OwnerDocument.CreateNode(XmlNodeType.Element, ConfigConstraintTypeTagName, "");

                type.InnerXml = constraintType;

                constraint.AppendChild(type);
                configCOTask.AppendChild(constraint);

                conversion.AppendChild(configCOTask);
            }
        }
        
        /**********************************************
	        Methde, die den Standardstundensatz für Arbeitsmittel
            zurückliefert
        **********************************************/
        public string GetHRStandardRate()
        {
            // HR values come back as InnerXml, the serialized content, so a stored & is returned
            // as &amp;; a missing Defaults or StandardRate element throws a
            // NullReferenceException.
            return configHR.SelectSingleNode("descendant:: Defaults/StandardRate").InnerXml;
        }

        /**********************************************
            Methde, die den Überstundensatz für Arbeitsmittel
            zurückliefert
        **********************************************/
        public string GetHROvertimeRate()
        {
            return configHR.SelectSingleNode("descendant:: Defaults/OvertimeRate").InnerXml;
        }

        /**********************************************
	        Methode, die den Anfang der Formel
            zur Ermittlung der Email-Adressen
            für Arbeitsmittel zurückliefert
        **********************************************/
        public string GetHREmailFormulaNameBegin()
        {
            // Each part of the email formula is returned on its own; this class does not combine
            // them into an address.
            return configHR.SelectSingleNode("descendant:: Defaults/EmailFormula/NameBegin").InnerXml;
        }

        /**********************************************
	        Methode, die das Ende der Formel
            zur Ermittlung der Email-Adressen
            für Arbeitsmittel zurückliefert
        **********************************************/
        public string GetHREmailFormulaNameEnd()
        {
            return configHR.SelectSingleNode("descendant:: Defaults/EmailFormula/NameEnd").InnerXml;
        }

        /**********************************************
	        Methode, die das Trennzeichen 
            für die Formel zur Ermittlung der Email-Adressen
            für Arbeitsmittel zurückliefert
        **********************************************/
        public string GetHREmailFormulaSeparator()
        {
            return configHR.SelectSingleNode("descendant:: Defaults/EmailFormula/Separator").InnerXml;
        }

        /**********************************************
	        Methode, die die Domain, die an die Email-Adressen
            für Arbeitsmittel rangehängt wird
            zurückliefert
        **********************************************/
        public string GetHREmailFormulaDomain()
        {
            return configHR.SelectSingleNode("descendant:: Defaults/EmailFormula/Domain").InnerXml;
        }


        /**********************************************
	        Methode, die den Anfang der Formel
            zur Ermittlung der NTAccounts
            für Arbeitsmittel zurückliefert
        **********************************************/
        public string GetHRNTAccountFormulaNameBegin()
        {
            // The NT account formula parts mirror the email formula and are likewise returned as
            // raw strings, one per call.
            return configHR.SelectSingleNode("descendant:: Defaults/NTAccountFormula/NameBegin").InnerXml;
        }

        /**********************************************
	        Methode, die den Beginn-Funktion der Formel
            zur Ermittlung der NTAccounts
            für Arbeitsmittel zurückliefert
        **********************************************/
        public string GetHRNTAccountFormulaNameBeginFunction()
        {
            return configHR.SelectSingleNode("descendant:: Defaults/NTAccountFormula/NameBeginFunction").InnerXml;
        }

        /**********************************************
	        Methode, das Ende der Formel
            zur Ermittlung der NTAccounts
            für Arbeitsmittel zurückliefert
        **********************************************/
        public string GetHRNTAccountFormulaNameEnd()
        {
            return configHR.SelectSingleNode("descendant:: Defaults/NTAccountFormula/NameEnd").InnerXml;
        }

        /**********************************************
	        Methode, die den Ende-Funktion der Formel
            zur Ermittlung der NTAccounts
            für Arbeitsmittel zurückliefert
        **********************************************/
        public string GetHRNTAccountFormulaNameEndFunction()
        {
            return configHR.SelectSingleNode("descendant:: Defaults/NTAccountFormula/NameEndFunction").InnerXml;
        }

        /**********************************************
	        Methode, die den Domain-Teil der Formel
            zur Ermittlung der NTAccounts
            für Arbeitsmittel zurückliefert
        **********************************************/
        public string GetHRNTAccountFormulaDomain()
        {
            return configHR.SelectSingleNode("descendant:: Defaults/NTAccountFormula/Domain").InnerXml;
        }

        /**********************************************
	        Methode, die das Trennzeichen
            der Formel zur Ermittlung der NTAccounts
            für Arbeitsmittel zurückliefert
        **********************************************/
        public string GetHRNTAccountFormulaSeparator()
        {
            return configHR.SelectSingleNode("descendant:: Defaults/NTAccountFormula/Separator").InnerXml;
        }

        /**********************************************
	        Methode, die zurückliefert, ob nach dem Import der Arbeitsmittel
            die Arbeitsmittel aktiviert werden sollen
        **********************************************/
        public bool GetHRActivateResources()
        {
            // Only the exact text 1 counts as true; 0, true, an empty element or 1 with
            // surrounding spaces all return false, and a missing element throws.
            string value = configHR.SelectSingleNode("descendant:: Control/ActivateResources").InnerXml;
            if (value.Equals("1"))
                return true;
            else
                return false;
        }

        /**********************************************
	        Methode, die zurückliefert, ob nach dem Import der Arbeitsmittel
            die Arbeitsmittel deaktiviert werden sollen
        **********************************************/
        public bool GetHRDeactivateResources()
        {
            // Same rule as GetHRActivateResources: exactly 1 means true.
            string value = configHR.SelectSingleNode("descendant:: Control/DeactivateResources").InnerXml;
            if (value.Equals("1"))
                return true;
            else
                return false;
        }

        /**********************************************
	        Methode, die zurückliefert, ob bei dem Import der Arbeitsmittel
            die Email-Adressen auch aus dem der NT-Account ermittelt werden sollen
        **********************************************/
        public bool GetHRIncludeNTAccount()
        {
            // Same rule again: only the text 1 enables the flag.
            string value = configHR.SelectSingleNode("descendant:: Control/IncludeNTAccount").InnerXml;
            if (value.Equals("1"))
                return true;
            else
                return false;
        }

        /**********************************************
	        Methode, die den den ReourceOE's in MSP entsprechenden
            SAP-Namen zurückliefert
        **********************************************/
        public string GetHROrganisationUnitFieldID()
        {
            // The three field IDs under Control are returned exactly as stored, with no lookup or
            // validation.
            return configHR.SelectSingleNode("descendant:: Control/OrganisationUnitFieldID").InnerXml;
        }

        /**********************************************
	        Methode, die den den ResourceSAPID's in MSP entsprechenden
            SAP-Namen zurückliefert
        **********************************************/
        public string GetHRSAPIDFieldID()
        {
            return configHR.SelectSingleNode("descendant:: Control/SAPIDFieldID").InnerXml;
        }

        /**********************************************
	        Methode, die den den ResourceIsManager's in MSP entsprechenden
            SAP-Namen zurückliefert
        **********************************************/
        public string GetHRIsManagerFieldID()
        {
            return configHR.SelectSingleNode("descendant:: Control/IsManagerFieldID").InnerXml;
        }

        /**********************************************
	        Methode, die den Speicherort der
            XML-Log-Datei für das Resourcemodell
            zurückliefert
        **********************************************/
        public string GetHRXMLLogPath()
        {
            // Uses InnerText, unlike the other HR getters, so a stored path is returned with
            // entities decoded; SetConfigHRConotrolXmlLogPath writes it with InnerText as well.
            return configHR.SelectSingleNode("descendant:: Control/XMLLogPath").InnerText;
        }

        /**********************************************
	        Setter-Methoden zum Setzen von zu modifizierenden Werte 
	        innerhalb des Resourcemodell
        **********************************************/

        public void SetConfigHRDefaultsStandardRate(string sValue)
        {
            // HR setters assign InnerXml, so the string is parsed as XML: a value with a bare & or
            // < throws an XmlException. The element must already exist, and the change reaches the
            // file only through writeConfigData.
            configHR.SelectSingleNode("descendant::Defaults/StandardRate").InnerXml = sValue;
        }

        public void SetConfigHRDefaultsOvertimeRate(string sValue)
        {
            configHR.SelectSingleNode("descendant::Defaults/OvertimeRate").InnerXml = sValue;
        }

        public void SetConfigHREmailNameBegin(string sValue)
        {
            configHR.SelectSingleNode("descendant::Defaults/EmailFormula/NameBegin").InnerXml = sValue;
        }

        public void SetConfigHREmailSeparator(string sValue)
        {
            configHR.SelectSingleNode("descendant::Defaults/EmailFormula/Separator").InnerXml = sValue;
        }

        public void SetConfigHREMailNameEnd(string sValue)
        {
            configHR.SelectSingleNode("descendant::Defaults/EmailFormula/NameEnd").InnerXml = sValue;
        }

        public void SetConfigHREmailDomain(string sValue)
        {
            configHR.SelectSingleNode("descendant::Defaults/EmailFormula/Domain").InnerXml = sValue;
        }

        public void SetConfigHRNTDomain(string sValue)
        {
            configHR.SelectSingleNode("descendant::Defaults/NTAccountFormula/Domain").InnerXml = sValue;
        }

        public void SetConfigHRNTNameBegin(string sValue)
        {
            configHR.SelectSingleNode("descendant::Defaults/NTAccountFormula/NameBegin").InnerXml = sValue;
        }

        public void SetConfigHRNTNameBeginFunction(string sValue)
        {
            configHR.SelectSingleNode("descendant::Defaults/NTAccountFormula/NameBeginFunction").InnerXml = sValue;
        }

        public void SetConfigHRNTSeparator(string sValue)
        {
            configHR.SelectSingleNode("descendant::Defaults/NTAccountFormula/Separator").InnerXml = sValue;
        }

        public void SetConfigHRNTNameEnd(string sValue)
        {
            configHR.SelectSingleNode("descendant::Defaults/NTAccountFormula/NameEnd").InnerXml = sValue;
        }

        public void SetConfigHRNTNameEndFunction(string sValue)
        {
            configHR.SelectSingleNode("descendant::Defaults/NTAccountFormula/NameEndFunction").InnerXml = sValue;
        }

        /// <summary>
        /// Write 1 to have GetHRActivateResources return true; any other text reads back as false.
        /// </summary>
        public void SetConfigHRControlActivateResources(string sValue)
        {
            configHR.SelectSingleNode("descendant::Control/ActivateResources").InnerXml = sValue;
        }

        /// <summary>
        /// Write 1 to enable deactivation; any other text reads back as false.
        /// </summary>
        public void SetConfigHRControlDeactivateResources(string sValue)
        {
            configHR.SelectSingleNode("descendant::Control/DeactivateResources").InnerXml = sValue;
        }

        /// <summary>
        /// Write 1 to have GetHRIncludeNTAccount return true.
        /// </summary>
        public void SetConfigHRControlIncludeNTAccount(string sValue)
        {
            configHR.SelectSingleNode("descendant::Control/IncludeNTAccount").InnerXml = sValue;
        }

        public void SetConfigHRControlOrganisationUnitField(string sValue)
        {
            configHR.SelectSingleNode("descendant::Control/OrganisationUnitFieldID").InnerXml = sValue;
        }

        public void SetConfigHRControlSAPIDFieldID(string sValue)
        {
            configHR.SelectSingleNode("descendant::Control/SAPIDFieldID").InnerXml = sValue;
        }

        public void SetConfigHRControlISManagerFieldID(string sValue)
        {
            configHR.SelectSingleNode("descendant::Control/IsManagerFieldID").InnerXml = sValue;
        }

        /// <summary>
        /// Writes with InnerText, so characters in the path are escaped rather than parsed as
        /// markup.
        /// </summary>
        public void SetConfigHRConotrolXmlLogPath(string sValue)
        {
            configHR.SelectSingleNode("descendant::Control/XMLLogPath").InnerText = sValue;
        }

        /**********************************************
	        Methoden zum Lesen und Setzen von Werten 
            im FI-Modul
        **********************************************/
        public string GetConfigFIUnitFormat()
        {
            // FI values are direct children of the FI section, found with the child axis, unlike
            // the HR values, which are found through a descendant step.
            return configFI.SelectSingleNode("child::Unit").InnerXml;
        }

        /// <summary>
        /// Dates are returned as stored text; no date parsing or format check happens here.
        /// </summary>
        public string getFIRequestStartDate()
        {
            return configFI.SelectSingleNode("child::StartDate").InnerXml;
        }

        public string getFIRequestEndDate()
        {
            return configFI.SelectSingleNode("child::EndDate").InnerXml;
        }

        /// <summary>
        /// The three SAP ID custom-field names are stored as text under the FI section and read
        /// back unchanged.
        /// </summary>
        public string GetFIProjecSAPIDCustomField()
        {
            return configFI.SelectSingleNode("child::ProjectSAPIDCustomField").InnerXml;
        }

        public string GetFITaskSAPIDCustomField()
        {
            return configFI.SelectSingleNode("child::TaskSAPIDCustomField").InnerXml;
        }

        public string GetFIRessourceSAPIDCustomField()
        {
            return configFI.SelectSingleNode("child::ResourceSAPIDCustomField").InnerXml;
        }
        /// <summary>
        /// FI setters assign InnerXml, so the value must be well-formed XML content, and the target
        /// element must already exist.
        /// </summary>
        public void SetConfigFIUnitFormat(string sValue)
        {
            configFI.SelectSingleNode("child::Unit").InnerXml = sValue;
        }

        public void SetConfigFIStarDate(string date)
        {
            configFI.SelectSingleNode("child::StartDate").InnerXml = date;
        }

        public void SetConfigFIEndDate(string date)
        {
            configFI.SelectSingleNode("child::EndDate").InnerXml = date;
        }

        public void SetConfigFIProjecSAPIDCustomField(string id)
        {
            configFI.SelectSingleNode("child::ProjectSAPIDCustomField").InnerXml = id;
        }

        public void SetConfigFITaskSAPIDCustomField(string id)
        {
            configFI.SelectSingleNode("child::TaskSAPIDCustomField").InnerXml = id;
        }

        public void SetConfigFIRessourceSAPIDCustomField(string id)
        {
            configFI.SelectSingleNode("child::ResourceSAPIDCustomField").InnerXml = id;
        }

         /**********************************************
	        Setter-Methoden zum Setzen von Werten 
	        innerhalb des Systemmodells
        **********************************************/

        public void SetConfigSYDropDownFolderPath(string sPath)
        {
            // Writes with InnerText; the matching getter finds the same element through a
            // descendant step below FilePathes.
            configSY.SelectSingleNode("descendant::FilePathes/DropDownFolder").InnerText = sPath;
        }

        /// <summary>
        /// The address is written with InnerXml; GetConfigProjectServerURL reads the same direct
        /// child of System back through a name() test.
        /// </summary>
        public void SetConfigsYProjectServerAddress(string adress)
        {
            configSY.SelectSingleNode("child::ProjectServerAddress").InnerXml = adress;
        }

        /// <summary>
        /// Logging names and the level live under System/Logging and must already exist; these
        /// setters only replace content.
        /// </summary>
        public void SetConfigCOLoggingDestName(string logName)
        {
            configSY.SelectSingleNode("child::Logging/LoggingNames/COName").InnerXml = logName;
        }

        public void SetConfigFILoggingDestName(string logName)
        {
            configSY.SelectSingleNode("child::Logging/LoggingNames/FIName").InnerXml = logName;
        }

        public void SetConfigSYLoggingLevel(string level)
        {
            configSY.SelectSingleNode("child::Logging/Level").InnerXml = level;
        }

        /// <summary>
        /// The four path setters address FilePathes as a direct child of System and write
        /// InnerText, matching the InnerText getters below.
        /// </summary>
        public void SetConfigSYSAPSchemaPath(string path)
        {
            configSY.SelectSingleNode("child::FilePathes/SAPSchemaFilePath").InnerText = path;
        }

        public void SetConfigSYMSPSchemaPath(string path)
        {
            configSY.SelectSingleNode("child::FilePathes/MSPSchemaFilePath").InnerText = path;
        }

        public void SetConfigSYOutputPath(string path)
        {
            configSY.SelectSingleNode("child::FilePathes/OutputPath").InnerText = path;
        }

        public void SetConfigSYFIStylesheet(string path)
        {
            configSY.SelectSingleNode("child::FilePathes/FIStylesheet").InnerText = path;
        }

        /**********************************************
	        Methode, die den Wert-Anhang zu einem
            übergebenen Kontroll-Knoten zurückliefert
        **********************************************/
        public string GetConfigCOProjectReformatValue(string sTagName)
        {
            // Any exception, including the NullReferenceException from a missing Tag or PostValue,
            // becomes an empty string, so callers cannot tell an absent appendix from an empty
            // one.
            try
            {
                XmlNode configCOProject = configCO.SelectSingleNode("descendant::Project/TagConversion/Tag[TagName = '" + sTagName + "']");
                // The returned value includes the dot prepended by
                // SetConfigCOProjectReformatValue.
                return configCOProject.SelectSingleNode("child::Reformat/PostValue").InnerXml;
            }
            catch (Exception)
            {
                return "";
            }


        }
        /**********************************************
	        Methde, die den Ordner der DropDown-Dateien
            zurückliefert
        **********************************************/
        public string GetConfigSYDropDownFolderPath()
        {
            // The descendant step lets FilePathes sit at any depth below System; DropDownFolder
            // must be its direct child, and a missing one throws.
            return configSY.SelectSingleNode("descendant::FilePathes/DropDownFolder").InnerText;
        }

        /**********************************************
	        Methde, die den Speicherort des ConfigSchemas
            zurückliefert
        **********************************************/
        public string GetConfigConfigSYConfigSchemaPath()
        {
            // This is the schema path validateXML loads when it validates the document.
            return configSY.SelectSingleNode("descendant::FilePathes/ConfigSchema").InnerText;
        }

        /**********************************************
	        Methde, die die Ausgabe-Datei zurückliefert
        **********************************************/
        public string GetConfigOutputFilePath()
        {
            return configSY.SelectSingleNode("descendant::FilePathes/OutputPath").InnerText;
        }

        /**********************************************
	        Methde, die das FI-Stylesheet zurückliefert
        **********************************************/
        public string GetConfigFIStyleSheetPath()
        {
            return configSY.SelectSingleNode("descendant::FilePathes/FIStylesheet").InnerText;
        }

        /**********************************************
	        Methode, die den Speicherort des SAP-Schemas
            zurückliefert
        **********************************************/
        public string GetConfigSAPSchemaFilePath()
        {
            // The only System path getter that tolerates a missing element: it returns an empty
            // string instead of throwing.
            if (configSY.SelectSingleNode("child::FilePathes/SAPSchemaFilePath") != null)
                return configSY.SelectSingleNode("child::FilePathes/SAPSchemaFilePath").InnerText;
            else
                return "";
        }

       

        /**********************************************
	        Methode, die die vom Importer unterstützten
            PDS-Methoden zurückliefert
        **********************************************/
        public string[] GetConfigSupportedMSPPDSMethods()
        {
            // A missing SupportedPDSMethods element throws a NullReferenceException at the next
            // call; an element without PDSMethod children yields an empty array.
            XmlNode supportedPDSMethodsTAG = configSY.SelectSingleNode("child::SupportedPDSMethods");
            
            XmlNodeList pdsMethods = supportedPDSMethodsTAG.SelectNodes("descendant::PDSMethod");
            // Sized from the node count, so each PDSMethod found fills exactly one slot, in
            // document order.
            string[] pdsMethodArray = new string[pdsMethods.Count];
            int counter = 0;
            foreach (XmlNode pdsMethodNode in pdsMethods)
            {
                pdsMethodArray[counter] = pdsMethodNode.InnerXml;
                counter++;
            }

            return pdsMethodArray;
        }

        /**********************************************
	        Methode, die den XML-Tag-Namen des NewValue-Tags
            zurückliefert
        **********************************************/
        public string GetConfigReplaceNewValueTagName()
        {
            return ConfigReplaceNewValueTagName;
        }

        /**********************************************
	        Methode, die den XML-Tag-Namen des OldValue-Tags
            zurückliefert
        **********************************************/
        public string GetConfigReplaceOldValueTagName()
        {
            return ConfigReplaceOldValueTagName;
        }
        
        /**********************************************
	        Methode, die den XML-Tag-Namen des Replaces-Tags
            zurückliefert
        **********************************************/
        public string GetConfigReplacesTagName()
        {
            return ConfigReplacesTagName;
        }
        /**********************************************
	        Methode, die den XML-Tag-Namen des Replace-Tags
            zurückliefert
        **********************************************/
        public string GetConfigReplaceTagName()
        {
            return ConfigReplaceTagName;
        }

        /**********************************************
	        Methode, die den XML-Tag-Namen des Remove-Tags
            zurückliefert
        **********************************************/
        public string GetConfigRemoveTagName()
        {
            return ConfigRemoveTagName;
        }

        /**********************************************
        Methode, die den XML-Tag-Namen des Rename-Tags
            zurückliefert
        **********************************************/
        public string GetConfigRenameTagName()
        {
            return ConfigRenameTagName;
        }


        /**********************************************
	        Methode, die den XML-Tag-Namen des Reformat-Tags
            zurückliefert
        **********************************************/
        public string GetConfigReformatTagName()
        {
            return ConfigReformatTagName;
        }


        /**********************************************
	        Methode, die den XML-Tag-Namen des PostValue-Tags
            zurückliefert
        **********************************************/
        public string GetConfigPostValueTagName()
        {
            return ConfigPostValueTagName;
        }
        /**********************************************
	        Methode, die den XML-Tag-Namen des PreValue-Tags
            zurückliefert
        **********************************************/
        public string GetConfigPreValueTagName()
        {
            return ConfigPreValueTagName;
        }
        /**********************************************
	        Methode, die den XML-Tag-Namen des CustomField-Tags
            zurückliefert
        **********************************************/
        public string GetConfigCustomFieldTagName()
        {
            return ConfigCustomFieldTagName;
        }
        /**********************************************
	        Methode, die den XML-Tag-Namen des FieldID-Tags
            zurückliefert
        **********************************************/
        public string GetConfigFieldIDTagName()
        {
            return ConfigFieldIDTagName;
        }
        /**********************************************
	        Methode, die den XML-Tag-Namen des FieldType-Tags
            zurückliefert
        **********************************************/
        public string GetConfigFieldTypeTagName()
        {
            return ConfigFieldTypeTagName;
        }
        /**********************************************
	        Methode, die den XML-Tag-Namen des Constraint-Tags
             zurückliefert
        **********************************************/
        public string GetConfigConstraintTagName()
        {
            return ConfigConstraintTagName;
        }
        /**********************************************
	        Methode, die den XML-Tag-Namen des ConstraintType-Tags
             zurückliefert
        **********************************************/
        public string GetConfigConstraintTypeTagName()
        {
            return ConfigConstraintTypeTagName;
        }

        /**********************************************
	        Methde, die den MSP-ProjectServerURL-Namen
            zurückliefert
         **********************************************/
        public string GetConfigProjectServerURL()
        {
            // Built from ConfigProjectServerAddress with a name() test on the direct children of
            // System; the first match is used.
            return configSY.SelectSingleNode("child::*[name(.) = '" + ConfigProjectServerAddress + "']").InnerXml;

        }

        /**********************************************
	        Methode, die den COName des SchreibeProtokolls
             zurückliefert
         **********************************************/
        public string GetConfigCOLoggingName()
        {
            // Logging values are read through explicit child paths and throw if any step is
            // missing.
            return configSY.SelectSingleNode("child::Logging/LoggingNames/COName").InnerXml;
        }

        /**********************************************
	        Methode, die den FIName des SchreibeProtokolls
             zurückliefert
         **********************************************/
        public string GetConfigFILoggingName()
        {
            return configSY.SelectSingleNode("child::Logging/LoggingNames/FIName").InnerXml;
        }

        /**********************************************
	        Methode, die den Level des SchreibeProtokolls
             zurückliefert
         **********************************************/
        public string GetConfigLoggingLevel()
        {
            return configSY.SelectSingleNode("child::Logging/Level").InnerXml;
        }

        /**********************************************
	        Methode, die den Tag-Namen, dessen Konvertierungsliste
            angezeigt werden soll zurückliefert
            Methode wird intern benutzt
         **********************************************/
        public string GetConfigTagName(string name)
        {
            // Passes through only the three names Project, Task and Tasks; any other input returns
            // an empty string, which matches no element name in the callers' name() tests, so
            // their lookups find nothing.
            switch (name)
            {
                case MSPProjectTagName:
                    return MSPProjectTagName;

                case MSPTaskTagName:
                    return MSPTaskTagName;

                case MSPTasksTagName:
                    return MSPTasksTagName;

                default:
                    return "";
            }


        }
        /**********************************************
	        Methode, die die benutzerdefinierte ID
            des Projektknotens zurückliefert
         **********************************************/
        public string GetCOProjectCostumFieldID(string sTagName)
        {
            // Returns the FieldID of the Project Tag's CustomField, or an empty string when the
            // Tag or CustomField is missing or any lookup throws.
            try
            {
                XmlNode configCOProject = configCO.SelectSingleNode("descendant::Project/TagConversion/Tag[TagName = '" + sTagName + "']");
                if (configCOProject != null)
                {
                    if (configCOProject.SelectSingleNode("child::CustomField") != null)
                        return configCOProject.SelectSingleNode("child::CustomField/FieldID").InnerXml;
                    else
                        return "";
                }
                else
                {
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }



        }

        /**********************************************
	        Methode, die die benutzerdefinierte ID
            des Tasknotens zurückliefert
         **********************************************/
        public string GetCOTaskCostumFieldID(string sTagName)
        {
            // Same as GetCOProjectCostumFieldID for the Tasks/Task block that
            // SetConfigCOTaskCustomField writes to.
            try
            {
                XmlNode configCOTask = configCO.SelectSingleNode("descendant::Tasks/Task/TagConversion/Tag[TagName = '" + sTagName + "']");
                if (configCOTask != null)
                {
                    if (configCOTask.SelectSingleNode("child::CustomField") != null)
                        return configCOTask.SelectSingleNode("child::CustomField/FieldID").InnerXml;
                    else
                        return "";
                }
                else
                {
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }

        }

        /// <summary>
        /// Reads the FieldID written by SetConfigCOAdditionalTaskCustomField from the
        /// AdditionalTags/Task block; every failure returns an empty string.
        /// </summary>
        public string GetCOAdditionalTaskCostumFieldID(string sTagName)
        {
            try
            {
                XmlNode configCOTask = configCO.SelectSingleNode("descendant::AdditionalTags/Task/TagConversion/Tag[TagName = '" + sTagName + "']");
                if (configCOTask != null)
                {
                    if (configCOTask.SelectSingleNode("child::CustomField") != null)
                        return configCOTask.SelectSingleNode("child::CustomField/FieldID").InnerXml;
                    else
                        return "";
                }
                else
                {
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }

        }

        /**********************************************
	        Methode, die den ConstraintType
            des Projektknotens zurückliefert
         **********************************************/
        public string GetCOProjectConstraintType(string sTagName)
        {
            // Returns ConstraintType only when both the Tag and its Constraint exist; an empty
            // string covers the absent cases and any exception, so an empty stored type looks the
            // same as none.
            try
            {
                XmlNode configCOProject = configCO.SelectSingleNode("descendant::Project/TagConversion/Tag[TagName = '" + sTagName + "']");
                if (configCOProject != null && configCOProject.SelectSingleNode("child::Constraint") != null)
                    return configCOProject.SelectSingleNode("child::Constraint/ConstraintType").InnerXml;
                else
                    return "";
            }
            catch (Exception)
            {
                return "";
            }


        }
        /**********************************************
	        Methode, die den CostraintType
            des Tasknotens zurückliefert
         **********************************************/
        public string GetCOTaskConstraintType(string sTagName)
        {
            // Task counterpart of GetCOProjectConstraintType with the same empty-string fallbacks.
            try
            {
                XmlNode configCOTask = configCO.SelectSingleNode("descendant::Tasks/Task/TagConversion/Tag[TagName = '" + sTagName + "']");
                if (configCOTask != null && configCOTask.SelectSingleNode("child::Constraint") != null)
                    return configCOTask.SelectSingleNode("child::Constraint/ConstraintType").InnerXml;
                else
                    return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// AdditionalTags/Task counterpart, reading what SetConfigCOAdditionalTaskConstraint
        /// stores.
        /// </summary>
        public string GetCOAdditionalTaskFieldsConstraintType(string sTagName)
        {
            try
            {
                XmlNode configCOTask = configCO.SelectSingleNode("descendant::AdditionalTags/Task/TagConversion/Tag[TagName = '" + sTagName + "']");
                if (configCOTask != null && configCOTask.SelectSingleNode("child::Constraint") != null)
                    return configCOTask.SelectSingleNode("child::Constraint/ConstraintType").InnerXml;
                else
                    return "";
            }
            catch (Exception)
            {
                return "";
            }
        }
		/**********************************************
	        Methode, die den Schreibe-Prozess für die Configurationsdatei
            startet
         **********************************************/
        public void writeConfigData()
        {
            // Saves the whole in-memory document, including every change made through the setters,
            // to the path read again from the registry at save time.
            try
            {
                string configPath = GetConfigConfigurationFilePath();
                // XmlDocument.Save overwrites the target file with the current document.
                configuration.Save(configPath);
            }
            catch (Exception e)
            {
                // Any failure, from the registry lookup or the save, is rethrown as an
                // ApplicationException carrying only the message text; a failing registry read
                // therefore yields Configuration Exception: Configuration Exception: followed by
                // the original message, because GetConfigConfigurationFilePath wraps it first.
                throw new ApplicationException("Configuration Exception: " + e.Message);
            }
        }


        /**********************************************
	        Methode, die den Validierungs-Prozess für übergeben Schemas
            startet
         **********************************************/
        private bool validateXML(string schemaPath, XmlDocument xDoc)
        {
            // Validates the root element's serialized XML against the schema file named by
            // ConfigSchema in the System section, re-parsing the document from its OuterXml string
            // as an element fragment.
            try
            {
                XmlValidatingReader vread = null;
                XmlSchemaCollection schemaCol = new XmlSchemaCollection();
                // A parser context with no name table or namespace manager is needed because the
                // reader parses a string fragment rather than a file.
                XmlParserContext context = new XmlParserContext(null, null, "", XmlSpace.None);
                vread = new XmlValidatingReader(xDoc.DocumentElement.OuterXml, XmlNodeType.Element, context);
                // With no resolver, external references in the fragment are not fetched.
                vread.XmlResolver = null;
                // Registers the schema for the empty target namespace, so it applies to elements
                // without a namespace.
                schemaCol.Add("", GetConfigConfigSYConfigSchemaPath());

                // With ValidationType.Schema and no ValidationEventHandler attached, the first
                // validation error is thrown out of Read.
                vread.ValidationType = ValidationType.Schema;
                vread.Schemas.Add(schemaCol);

                while (vread.Read()) ;

                // Reaching this line means the empty loop read the whole fragment without an
                // error; the method returns true or throws, never false.
                return true;

            }
            catch (Exception e)
            {
                throw new Exception("Validation failed, XmlException", e.InnerException);
            }
        }

        /**********************************************
	        Methode, die die Configurations-Datei zurücksetzt
            bzw. unloaded
        **********************************************/
        public void Unload()
        {
            // Drops only the document reference; the cached section nodes stay set, so section
            // accessors keep working on the detached nodes, while methods that start from
            // configuration, including writeConfigData, fail until Reload runs.
            configuration = null;
        }

        /**********************************************
	        Methode, die die Configurations-Datei neu
             lädt
        **********************************************/
        public void Reload()
        {
            // After Unload a fresh document is created; without Unload the existing document is
            // reused and Load replaces its content.
            if (configuration == null)
                configuration = new XmlDocument();
            // Re-reads the registry path and the file and reassigns all four cached section nodes,
            // so setter changes not yet saved are lost.
            InitConfiguration();
        }

        /**********************************************
	        Methode, die den Pfad zur Configurationsdatei
             zurückliefert
        **********************************************/
        public string GetConfigConfigurationFilePath()
        {
            // The registry is consulted on every call; the path is not cached.
            try
            {
                // Returns null both when the key is missing and when the value is absent, since
                // RegistryKey.GetValue returns null for a missing value.
                return ReadRegistryKey(ConfigRegistryKey, ConfigRegistryConfigFilePathKeyValue);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Configuration Exception: " + e.Message);
            }
        }

        /**********************************************
	        Methode, die die Configurations-Datei einliest
             und im zentralen Datenspeicher ablegt
        **********************************************/
        private void InitConfiguration()
        {
            try
            {
                // Set before Load so external resources such as a DTD referenced by the file are
                // not resolved.
                configuration.XmlResolver = null;
                // The path comes from the registry on each load, so changing the registry value
                // and calling Reload switches to another file.
                configuration.Load(GetConfigConfigurationFilePath());

                //Attribute mit Verweis auf die relevanten Knoten setzen, um effektiven Zugriff zu gewährleisten
                configCO = configuration.DocumentElement.SelectSingleNode("child::" + ConfigCOModulTagName);

                // Each section is looked up as a direct child of the root by element name; a
                // missing section leaves its field null without an error here.
                configHR = configuration.DocumentElement.SelectSingleNode("child::" + ConfigHRModulTagName);

                configFI = configuration.DocumentElement.SelectSingleNode("child::" + ConfigFIModulTagName);

                configSY = configuration.DocumentElement.SelectSingleNode("child::" + ConfigSYModulTagName);


            }
            catch (FileNotFoundException e)
            {
                // FileNotFoundException must precede the general catch, as C# rejects a specific
                // catch after one for Exception. A missing directory raises
                // DirectoryNotFoundException, which is not a FileNotFoundException and lands in
                // the general branch.
                throw new ApplicationException("Configuration file not found", e.InnerException);
            }
            catch (Exception e)
            {
                // Parse errors and registry failures arrive here; a registry failure gives a
                // message starting Configuration file xml error: Configuration Exception:.
                throw new ApplicationException("Configuration file xml error: " + e.Message, e.InnerException);
            }
        }

        /**********************************************
	        Methode, die Registry-Einträge ausliest
         **********************************************/
        private string ReadRegistryKey(string key, string valueName)
        {

            // The key is opened below HKEY_LOCAL_MACHINE; OpenSubKey without a writable flag opens
            // it read-only.
            RegistryKey hklm = Registry.LocalMachine;
            RegistryKey registryKeyPath = hklm.OpenSubKey(key);

            // A missing key returns null without throwing, and the caller receives null as the
            // file path.
            if (registryKeyPath == null)
                return null;

            try
            {
                // The value name is upper-cased first, so ConfigFilePath becomes CONFIGFILEPATH,
                // which still matches because registry value names are case-insensitive. A value
                // of a non-string type makes the cast throw, and the catch wraps that.
                return (string)registryKeyPath.GetValue(valueName.ToUpper());

            }
            catch (Exception e)
            {
                // The message names the key and value whose read failed.
                throw new Exception("Error while read registryentry: " + key + " " + valueName + "; ", e.InnerException);

            }
            finally
            {
                // Closes the opened key on both the return path and the exception path.
                registryKeyPath.Close();
            }
        }
    }
}
