/*
 * Builds an MS Project Project element from the SAP CO additional-fields data of a request and
 * attaches it to that request before handing it to the base converter. Request calls
 * ConvertBeforeNext, which calls ConvertStandardFields. That method changes the incoming XML in
 * place, so the later base.Request call on the same node already sees the added Project element.
 * Field names are mapped through tables and conversion nodes read from config, and xConv does each
 * field conversion. Result only logs and delegates to the base implementation, and failures on
 * both paths are logged and raised as ApplicationException with the original message text.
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
    /// Convert SAP CO Project
    /// </summary>
    public class SAPCOProjectConverter : ConverterDecorator
    {
        #region Member Variables

        private const string className = "SAPCOProjectConverter";
        /// <summary>
        /// Shared helper whose ConvertField turns one SAP field and its config conversion node into
        /// a node list of converted output.
        /// </summary>
        private XmlConversion xConv = new XmlConversion();

        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Constructor
        /// </summary>
        public SAPCOProjectConverter()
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
                log.WriteLogEntry("SAPCOPDSExtender.SAPCOProjectConverter.request: start project conversion",
                                            EventLogEntryType.Information);

                // ConvertBeforeNext returns the same node it was given, now with the Project
                // element under its ProjectCreate child. Passing xSource on therefore carries the
                // conversion, and xNode is then replaced by the base result.
                XmlNode xNode = ConvertBeforeNext(xSource);
                xNode = base.Request(xSource);

                log.WriteLogEntry("SAPCOPDSExtender.SAPCOProjectConverter.request: end project conversion",
                                            EventLogEntryType.Information);
                return xNode;

            }
            catch (Exception e)
            {
                // Every failure here, including an ApplicationException already raised by a
                // private step, is logged again. It is then replaced by a new ApplicationException
                // that keeps only the message text.
                log.WriteLogEntry("SAPCOPDSExtender.SAPCOProjectConverter.request: Error  convert project "
                                           + e.Message, EventLogEntryType.Error);
                throw new ApplicationException("SAPCOPDSExtender.SAPCOProjectConverter.request: Error  convert project " + e.Message);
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
                // The whole incoming XML is written to the log. A null xSource throws here and is
                // reported through the catch below.
                log.WriteLogEntry("SAPCOPDSExtender.SAPCOProjectConverter.result: begin conversion " + xSource.OuterXml,
                                            EventLogEntryType.Information);

                xSource = base.Result(xSource);
                return xSource;

            }
            catch (Exception e)
            {
                log.WriteLogEntry("SAPCOPDSExtender.SAPCOProjectConverter.result: Error  convert project " + e.Message,
                                            EventLogEntryType.Error);
                throw new ApplicationException("SAPCOPDSExtender.SAPCOProjectConverter.result: Error  convert project " + e.Message);

            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// convert xml data for MS Project
        /// </summary>
        /// <param name="xNode">SAP data</param>
        /// <returns>converted data</returns>
        private XmlNode ConvertBeforeNext(XmlNode xNode)
        {
            try
            {
                //Convert Project
                xNode = ConvertStandardFields(xNode);

                return xNode;

            }
            catch (ApplicationException e)
            {
                // An ApplicationException from ConvertStandardFields was already logged there, so
                // it is rethrown without another entry. Other exceptions are logged and wrapped
                // below.
                throw e;

            }
            catch (Exception e)
            {
                log.WriteLogEntry("SAPCOPDSExtender.SAPCOProjectConverter.ConvertBeforeNext: Error  convert project; "
                                           + e.Message, EventLogEntryType.Error);
                throw new ApplicationException("SAPCOPDSExtender.SAPCOProjectConverter.ConvertBeforeNext: Error  convert project; " + e.Message);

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
                // Takes the first element anywhere below xSource whose qualified name equals the
                // configured additional-fields tag, then that element's first child. The children
                // of that child are the fields converted below. If the tag is absent,
                // SelectSingleNode returns null, .FirstChild throws, and the general catch turns
                // that into an ApplicationException.
                XmlNode xSAPAdditionalField = xSource.SelectSingleNode("descendant::*[name(.) = '"
                                                                     + config.GetSAPAdditionalFieldsTagName() + "']").FirstChild;

                //Get fields to convert
                Hashtable htConvertFields = config.GetConfigCOFieldsToFormat(config.GetMSPProjectTagName());

                //Create converted node 
                XmlNode xProject = xSource.OwnerDocument.CreateNode(XmlNodeType.Element,
                                                    config.GetMSPProjectTagName(), config.GetMSPNamespaceURI());

                //Loop fields of the Project-node
                foreach (XmlNode xField in xSAPAdditionalField.ChildNodes)
                {
                    // Only simple value elements pass this test: an empty element has no first
                    // child, and an element whose first child is another element is skipped. ORDER
                    // is left out here because the branch further down converts it with the
                    // additional task-field rules.
                    if ((xField.FirstChild != null) && (xField.FirstChild.NodeType == XmlNodeType.Text) && !xField.Name.Equals("ORDER"))
                    {

                        //Create converted node and 
                        //Add converted to new node
                        if (htConvertFields.Contains(xField.Name))
                        {
                            // The table value, not the SAP field name, selects the conversion
                            // information. This lets a SAP field be mapped onto a differently
                            // named MSP field entry.
                            XmlNode xParent = config.GetConfigConversionInformationOfField(config.GetMSPProjectTagName(),
                                        htConvertFields[xField.Name].ToString());

                            // ConvertField may return several nodes, but only the first is kept.
                            // Item(0) gives null for an empty list, so a field that converts to
                            // nothing is dropped. The fixed "0" fills the argument where the task
                            // converter passes the task's ID value.
                            XmlNode convertNode = xConv.ConvertField(xField, xParent, "0").Item(0);
                            if (convertNode != null)
                                xProject.AppendChild(convertNode.CloneNode(true));
                        }
                        else
                            xProject.AppendChild(xField.CloneNode(true));
                    }
                }

                //Check for additional project fields
                if (xSource.SelectSingleNode("descendant::" + config.GetSAPAdditionalFieldsTagName() + "/"
                                    +config.GetSAPAdditionalTaskFieldsTagName() +"/ORDER") != null)
                {
                    // From this point the table holds the additional task-field rules, and only
                    // its ORDER entry is used.
                    htConvertFields = config.GetConfigAdditionalFieldsToFormat(config.GetMSPTaskTagName());
                    //Set WBS_ELEMENT in <child>
                    if (htConvertFields.Contains("ORDER"))
                    {
                        XmlNode xParent = config.GetConfigConversionInformationOfAdditionalField(config.GetMSPTaskTagName(),"ORDER");
                        // Evaluates the same XPath as the check above, so the node is known to
                        // exist. Only the first ORDER under the first matching path is converted,
                        // and its result is appended to the Project node like the ordinary fields.
                        XmlNode convertNode = xConv.ConvertField(xSource.SelectSingleNode("descendant::" + config.GetSAPAdditionalFieldsTagName() + "/"
                                                            + config.GetSAPAdditionalTaskFieldsTagName() + "/ORDER"), xParent, "0").Item(0);
                        if (convertNode != null)
                            xProject.AppendChild(convertNode.CloneNode(true));
                    }
                    else
                        log.WriteLogEntry("SAPCOPDSExtender.SAPCOProjectConverter.convertStandardFields: Configuration includes no WBS_ELEMENT!!!!",
                            EventLogEntryType.Warning);
                }
                else
                    log.WriteLogEntry("SAPCOPDSExtender.SAPCOProjectConverter.convertStandardFields: No ORDER element in SAP file",
                            EventLogEntryType.Warning);

                // The Project element goes onto the direct child of xSource named ProjectCreate.
                // If that child does not exist, the call throws and the general catch wraps the
                // error. Missing ORDER data or configuration only logs a warning and does not stop
                // this step.
                xSource.SelectSingleNode("child::*[name(.) = 'ProjectCreate']").AppendChild(xProject);
                return xSource;

            }
            catch (ApplicationException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                log.WriteLogEntry("SAPCOPDSExtender.SAPCOProjectConverter.convertStandardFields: Error  convert project; "
                                           + e.Message, EventLogEntryType.Error);
                throw new ApplicationException("SAPCOPDSExtender.SAPCOProjectConverter.convertStandardFields: Error  convert project; " + e.Message);
            }
        }

        #endregion

    }
}
