#region Packages

using System;
using System.Xml;
using System.Diagnostics;

#endregion

namespace Project.LanteRia.SAP.CO
{
    /// <summary>
    /// Concrete class to convert SAP Structureproject in MS project
    /// </summary>
    public class SAPCreateProjectConverter : ConverterDecorator
    {
        #region Member Variables

        private const string className = "SAPCreateProjectConverter";
        private XmlConversion xConv = new XmlConversion();

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        public SAPCreateProjectConverter()
        {

        }

        #endregion

        #region Public Methods

        //Receive
        /// <summary>
        /// Create request xml data for ms project
        /// </summary>
        /// <param name="xSource">xml data from sap</param>
        /// <returns>request xml data for ms project</returns>
        public override XmlNode Request(System.Xml.XmlNode xSource)
        {
            try
            {
                // Order matters here: ProjectCreate is added before the chain runs and the cleanup
                // happens after it, because the inner converters append to ProjectCreate.
                log.WriteLogEntry("SAPCOPDSExtender.SAPCreateProjectConverterrequest: begin processing PS-Import request",
                                  EventLogEntryType.Information);

                xSource = BeforeNextConverter(xSource);

                xSource = base.Request(xSource);

                // AfterNextConverter can only run once the inner converters have built the Project
                // and the tasks it cleans up and completes.
                xSource = AfterNextConverter(xSource);
                return xSource;
            }
            catch (ApplicationException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                log.WriteLogEntry("SAPCOPDSExtender.SAPCreateProjectConverterrequest: Error in processing request " +
                                    e.Message, EventLogEntryType.Error);
                // The new Exception keeps only e.InnerException and drops e itself as the inner
                // exception.
                throw new Exception("SAPCreateProjectConverter.request: Error in processing request "+e.Message, e.InnerException); 
            }
        }

        //Send
        /// <summary>
        /// Create SAP response xml data for result MS Project file
        /// </summary>
        /// <param name="xSource">Result MS Project xml data</param>
        /// <returns>SAP respone xml data</returns>
        public override XmlNode Result(System.Xml.XmlNode xSource)
        {
            try
            {
                log.WriteLogEntry("SAPCOPDSExtender.SAPCreateProjectConverterresult: begin processing result",
                                  EventLogEntryType.Information);

                xSource = base.Result(xSource);

                return xSource;
            }
            catch (ApplicationException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                log.WriteLogEntry("SAPCOPDSExtender.SAPCreateProjectConverterresult: Error in processing result",
                                  EventLogEntryType.Error);
                throw new Exception("SAPCreateProjectConverter.result: Error in processing result " , e.InnerException);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Before next data conversion
        /// </summary>
        /// <param name="xNode">xml data of sap</param>
        /// <returns>New xml data for ms project</returns>
        private XmlNode BeforeNextConverter(XmlNode xNode)
        {
            //Add fields which are neccessary for project
            xNode = AddStandardFields(xNode);

            return xNode;
        }

        /// <summary>
        /// Add fields which are neccessary. These fields are not available in SAP data
        /// </summary>
        /// <param name="xNode">xml data of sap</param>
        /// <returns>Manipulated xml data for ms project</returns>
        private XmlNode AddStandardFields(XmlNode xNode)
        {
            try
            {
                XmlNode xCreateProject = xNode.OwnerDocument.CreateNode(XmlNodeType.Element,
                                                    config.GetMSPProjectCreateTagName(), config.GetMSPNamespaceURI());

                XmlNode xAutoPublish = xNode.OwnerDocument.CreateNode(XmlNodeType.Element,
                                                    config.GetMSPAutoPublishTagName(), config.GetMSPNamespaceURI());
                // AutoPublish is always set to 1, which asks the server to publish the project
                // after the import.
                xAutoPublish.InnerXml = "1";
                xCreateProject.AppendChild(xAutoPublish);
                // ProjectCreate is appended to the root before any inner converter runs, so they
                // can select it by name.
                xNode.AppendChild(xCreateProject);

                return xNode;
            }
            catch (ApplicationException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                log.WriteLogEntry("SAPCOPDSExtender.SAPCreateProjectConverter.addStandardFields: " + e.Message,
                                    EventLogEntryType.Error);
                throw new ApplicationException("SAPCreateProjectConverter.addStandardFields: Error " + e.Message, e.InnerException);
            }
        }
        //Coonvert out

        /// <summary>
        /// Convert xml data to ms project defaults 
        /// </summary>
        /// <param name="xdoc">xml data</param>
        /// <returns>Converted xml data for ms project</returns>
        private XmlNode AfterNextConverter(XmlNode xdoc)
        {
            //Delete SAP structure elements
            xdoc = DeleteSAPStructureElementsTags(xdoc);

            //Add mandatory fields
            xdoc = AddMandatoryFields(xdoc);

            //Format document
            xdoc = FormatMSPDocument(xdoc);

            return xdoc;
        }

        /// <summary>
        /// Add mandatory fields to xml data
        /// </summary>
        /// <param name="xNode">xml data</param>
        /// <returns>xml data with madatory fields</returns>
        private XmlNode AddMandatoryFields(XmlNode xNode)
        {
            XmlNode xField = null;

            //Get Project node
            XmlNode xProject = xNode.SelectSingleNode("descendant::" + config.GetMSPProjectCreateTagName() +
                                                         "/" + config.GetMSPProjectTagName());
            //Add Project Node if not included
            if (xProject == null)
            {
                // If no converter has produced a Project, an empty one is created so that the
                // start date and name can still be added.
                xProject = xNode.OwnerDocument.CreateNode(
                            XmlNodeType.Element, config.GetMSPProjectTagName(), config.GetMSPNamespaceURI());

                xNode.SelectSingleNode("descendant::" + config.GetMSPProjectCreateTagName())
                    .AppendChild(xProject);
            }

            //Add Startdate
            if (xProject.SelectSingleNode("child::StartDate") == null ||
                 xProject.SelectSingleNode("child::StartDate").InnerXml.Equals(""))
            {
                xField = xProject.OwnerDocument.CreateNode(
                    XmlNodeType.Element, "StartDate", "");
                // The start date has the form yyyyMMdd built from local time; for example, 5 March
                // 2024 becomes 20240305.
                string startdate = "" + DateTime.Now.Year;
                //Add Startdate value
                if (DateTime.Now.Month < 10)
                    startdate += "0";
                startdate += "" + DateTime.Now.Month;
                if (DateTime.Now.Day < 10)
                    startdate += "0";
                startdate += "" + DateTime.Now.Day;

                xField.InnerXml = startdate;
                xProject.AppendChild(xField);
            }

            //Add Projectname
            if (xProject.SelectSingleNode("child::" + config.GetMSPProjectNameTagName()) == null ||
                xProject.SelectSingleNode("child::" + config.GetMSPProjectNameTagName()).InnerXml.Equals(""))
            {
                xField = xProject.OwnerDocument.CreateNode(
                        XmlNodeType.Element, config.GetMSPProjectNameTagName(), "");

                //Add Projectname 
                xField.InnerXml = "Project" + DateTime.Now.Year + ""
                                       + DateTime.Now.Month + "" + DateTime.Now.Day;
                //Create unique Projectname
                xField.InnerXml = xField.InnerXml + ""
                                       + DateTime.Now.Hour + "" + DateTime.Now.Minute + "" + DateTime.Now.Second + "" + DateTime.Now.Millisecond;
                // The post value from the reformat rule of the SAP project-name field is appended
                // as a suffix; if that rule is missing, a NullReferenceException is thrown.
                XmlNode xRef = config.GetConfigConversionInformationOfField(config.GetMSPProjectTagName(), config.GetSAPProjectNameTagName());
                xField.InnerXml += xRef.SelectSingleNode("child::" + config.GetConfigReformatTagName() + "/" + config.GetConfigPostValueTagName()).InnerXml;
                xProject.AppendChild(xField);
            }
            return xNode;
        }

        /// <summary>
        /// Delete SAP CO Structure tags from xml data
        /// </summary>
        /// <param name="xNode">xml data include unnecessary nodes</param>
        /// <returns>xml data without unnecessary nodes</returns>
        private XmlNode DeleteSAPStructureElementsTags(XmlNode xNode)
        {
            try
            {
                // Each configured SAP structure tag is removed so that only MS Project elements
                // are left in the request.
                string [] structureElements = config.GetSAPStructureElements();
                foreach (string sTagName in structureElements)
                    xNode=xConv.DeleteNodeFromDocument(xNode, sTagName);
                return xNode;
            }
            catch (ApplicationException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                log.WriteLogEntry("SAPCOPDSExtender.SAPCreateProjectConverter.deleteSAPStructureElementsTags: "
                                    + e.Message, EventLogEntryType.Error);
                throw new ApplicationException("SAPCreateProjectConverter.deleteSAPStructureElementsTags: "
                                   + e.Message, e.InnerException);
            }
        }

        /// <summary>
        /// Format the Poject xml data for ms project
        /// </summary>
        /// <param name="xNode">xml data for MS Project</param>
        /// <returns>formated xml data</returns>
        private XmlNode FormatMSPDocument(XmlNode xNode)
        {
            try 
	        {
                // A project name is required because the custom-field update request is keyed by
                // it; without one, the method throws.
                if (xNode.SelectSingleNode("descendant::*[name(.) = '" + config.GetMSPProjectTagName() + "']").SelectSingleNode("child::*[name(.) = '" + config.GetMSPProjectNameTagName() + "']") != null)
                {

                    string sProjectName = xNode.SelectSingleNode("descendant::*[name(.) = '" + config.GetMSPProjectTagName() + "']").SelectSingleNode("child::*[name(.) = '" + config.GetMSPProjectNameTagName() + "']").InnerXml;

                    XmlNode xCustomFieldUpdate = xConv.CreateMSPCustomFieldValueUpdateNode(config.GetMSPCustomFieldRequestTagName(),
                        config.GetMSPNamespaceURI(), sProjectName, xNode,
                        config.GetMSPProjectNameTagName(), config.GetMSPCustomFieldsTagName());

                    //Set new CustomFields in the 
                    XmlNodeList xCustomFields = xNode.SelectNodes("descendant::*[name(.) = '"
                                    + config.GetMSPCustomFieldTagName() + "']");
                    // Moving each CustomField with AppendChild takes it out of its old place, so
                    // the fields end up only in the update request.
                    foreach (XmlNode xCF in xCustomFields)
                        xCustomFieldUpdate.SelectSingleNode("child::*[name(.) = '" + config.GetMSPCustomFieldsTagName()
                                            + "']").AppendChild(xCF);

                    // The custom-field update request is added to the root as a sibling of
                    // ProjectCreate.
                    xNode.AppendChild(xCustomFieldUpdate);

                    return xNode;
                }
                else
                    throw new ApplicationException("SAPCreateProjectConverter.FormatMSPDocument: Missing projectname");
	        }
            catch (ApplicationException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                log.WriteLogEntry("SAPCOPDSExtender.SAPCreateProjectConverter.FormatMSPDocument: "
                                    + e.Message, EventLogEntryType.Error);
                throw new ApplicationException("SAPCreateProjectConverter.FormatMSPDocument: "
                                   + e.Message, e.InnerException);
            }
        }
        #endregion

    }
}
