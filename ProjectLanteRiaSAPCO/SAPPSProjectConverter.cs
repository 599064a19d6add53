/*
 * Builds an MS Project Project element from the SAP PS project element of a request and appends it
 * to the request's ProjectCreate child before the base converter runs. Request calls
 * ConvertBeforeNext, which calls ConvertStandardFields. The conversion changes the incoming XML in
 * place, so base.Request receives it through the same xSource reference. Each text-valued SAP
 * project field is either converted through config and xConv or copied unchanged. Result logs the
 * incoming XML and delegates to the base implementation.
 */
#region Packages

using System;
using System.Collections;
using System.Xml;
using System.Diagnostics;

#endregion

namespace Project.LanteRia.SAP.CO
{
    /// <summary>
    /// Convert SAP PS Project
    /// </summary>
    public class SAPPSProjectConverter : ConverterDecorator
    {
        #region Member Variables

        private const string className = "SAPProjectConverter";
        private XmlConversion xConv = new XmlConversion();

        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Constructor
        /// </summary>
        public SAPPSProjectConverter()
        {

        }
        #endregion

        #region Public Methods
        //Send
        /// <summary>
        /// convert project request into data stream which could be send to MSP
        /// </summary>
        /// <param name="xSource">ProjectRequest SAP PS project</param>
        /// <returns>Return value in XmlNode format&lt;ProjectCreate&gt;&lt;Project&gt;&lt;children of SAP Project nodes&gt;
        /// &lt;/Project&gt;&lt;/ProjectDate&gt;.
        /// </returns>
        public override XmlNode Request(System.Xml.XmlNode xSource)
        {
            try
            {
                log.WriteLogEntry("SAPCOPDSExtender.SAPProjectConverter.request: start project conversion",
                                            EventLogEntryType.Information);

                // The converted Project element is already inside xSource when the base converter
                // receives it, because ConvertBeforeNext works on that same node.
                XmlNode xNode = ConvertBeforeNext(xSource);
                xNode = base.Request(xSource);

                log.WriteLogEntry("SAPCOPDSExtender.SAPProjectConverter.request: end project conversion",
                                            EventLogEntryType.Information);
                return xNode;

            }
            catch (Exception e)
            {
                // Any failure, including an ApplicationException from the private steps, is logged
                // and replaced by a new ApplicationException that carries only the message text.
                log.WriteLogEntry("SAPCOPDSExtender.SAPProjectConverter.request: Error  convert project "
                                           + e.Message, EventLogEntryType.Error);
                throw new ApplicationException("SAPCOPDSExtender.SAPProjectConverter.request: Error  convert project " + e.Message);
            }

        }
        //Recieve
        /// <summary>
        /// convert autopublish result into data stream which could be send to SAP PS
        /// </summary>
        /// <param name="xSource">&lt;ProjectCreateResponse&gt;&lt;UniqueID&gt;Value&lt;/UniqueID&gt;
        /// &lt;/ProjectCreateResponse&gt;.</param>
        /// <returns>Return value &lt;AUTOPUBLISHRESULT&gt;&lt;GUID&gt;value&lt;/GUID&gt;&lt;/AUTOPUBLISHRESULT&gt;.
        /// </returns>
        public override XmlNode Result(System.Xml.XmlNode xSource)
        {
            try
            {
                // The complete response is written to the log. A null xSource fails here and is
                // reported through the catch.
                log.WriteLogEntry("SAPCOPDSExtender.SAPProjectConverter.result: begin conversion " + xSource.OuterXml,
                                            EventLogEntryType.Information);

                xSource = base.Result(xSource);
                return xSource;

            }
            catch (Exception e)
            {
                log.WriteLogEntry("SAPCOPDSExtender.SAPProjectConverter.result: Error  convert project " + e.Message,
                                            EventLogEntryType.Error);
                throw new ApplicationException("SAPCOPDSExtender.SAPProjectConverter.result: Error  convert project " + e.Message);

            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// convert xml data for MS Project
        /// </summary>
        /// <param name="xSource">SAP data</param>
        /// <returns>converted data</returns>
        private XmlNode ConvertBeforeNext(XmlNode xSource)
        {
            try
            {
                //Convert Project
                xSource = ConvertStandardFields(xSource);

                return xSource;

            }
            catch (ApplicationException e)
            {
                // An ApplicationException raised by ConvertStandardFields was already logged
                // there, so it passes up without a second entry.
                throw e;

            }
            catch (Exception e)
            {
                log.WriteLogEntry("SAPCOPDSExtender.SAPProjectConverter.convertBeforeNext: Error  convert project " + e.Message,
                                           EventLogEntryType.Error);
                throw new ApplicationException("SAPCOPDSExtender.SAPProjectConverter.convertBeforeNext: Error  convert project " + e.Message);

            }
        }

        /// <summary>
        /// Convert standard fields from request value
        /// </summary>
        /// <param name="xSource">SAP PS project</param>
        /// <returns>converted fields to MSP fields</returns>
        private XmlNode ConvertStandardFields(XmlNode xSource)
        {
            try
            {
                XmlNode xSAPProject = null;
                try
                {
                    // Finds the first SAP project-create element below xSource, then the first
                    // project element below that. When the outer element is missing, the chained
                    // call throws and the catch below logs that the project tag is invalid or
                    // missing. When only the inner element is missing, xSAPProject stays null and
                    // the failure appears at the field loop, where the outer catch handles it.
                    xSAPProject = xSource.SelectSingleNode("descendant::*[name(.) = '"
                                                                         + config.GetSAPProjectCreateSAPTagName() + "']").SelectSingleNode("descendant::*[name(.) = '"
 																	  + config.GetSAPProjectTagName() + "']");
                }
                catch (ApplicationException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    log.WriteLogEntry("SAPCOPDSExtender.SAPProjectConverter.convertStandardFields: Project tag invalid or missing",
                                                EventLogEntryType.Error);
                    throw new ApplicationException("SAPCOPDSExtender.SAPProjectConverter.convertStandardFields: Error  convert project; " + e.Message);
                }
                //Get fields to convert
                Hashtable htConvertFields = config.GetConfigFieldsToFormat(config.GetMSPProjectTagName());

                //Create converted node 
                XmlNode xProject = xSource.OwnerDocument.CreateNode(XmlNodeType.Element,
                                                    config.GetMSPProjectTagName(), config.GetMSPNamespaceURI());

                //Loop fields of the Project-node
                foreach (XmlNode xField in xSAPProject.ChildNodes)
                {
                    // Only elements whose first child is text are taken, so empty elements and
                    // elements with nested elements are skipped. Unlike the CO converter, no field
                    // name is excluded.
                    if ((xField.FirstChild != null) && (xField.FirstChild.NodeType == XmlNodeType.Text))
                    {

                        //Create converted node and 
                        //Add converted to new node
                        if (htConvertFields.Contains(xField.Name))
                        {
                            // The conversion information is looked up by the SAP field name
                            // itself. The table key and the configured conversion entry must
                            // therefore use the same name.
                            XmlNode xParent = config.GetConfigConversionInformationOfField(config.GetMSPProjectTagName(), xField.Name);

                            // Only the first converted node is kept. Item(0) yields null for an
                            // empty result, which skips the field. The fixed "0" fills the
                            // argument that carries the task ID in the task converter.
                            XmlNode convertNode = xConv.ConvertField(xField, xParent, "0").Item(0);
                            if (convertNode != null)
                                xProject.AppendChild(convertNode.CloneNode(true));
                        }
                        else
                            xProject.AppendChild(xField.CloneNode(true));
                    }
                }

                // This step needs a direct child named ProjectCreate on xSource; without it the
                // call throws and the outer catch reports the failure. The returned node is
                // xSource itself, now carrying the Project element.
                xSource.SelectSingleNode("child::*[name(.) = 'ProjectCreate']").AppendChild(xProject);
                return xSource;

            }
            catch (ApplicationException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                log.WriteLogEntry("SAPCOPDSExtender.SAPProjectConverter.convertStandardFields: Error  convert project; " + e.Message,
                                           EventLogEntryType.Error);
                throw new ApplicationException("SAPCOPDSExtender.SAPProjectConverter.convertStandardFields: Error  convert project; " + e.Message);

            }
        }

        #endregion

    }
}
