/*
 * Turns the SAP task elements of a request into MS Project task elements. They are collected in
 * one new tasks container, which is attached to the configured parent element of the same document
 * before the base converter runs. ConvertBeforeNext first numbers the tasks itself when no
 * hierarchy data is present. ConvertTasks then clones each SAP task, appends its converted
 * additional fields to the clone, and builds the MSP task from the clone's children. Field rules
 * come from config, and each conversion is done by xConv, which receives the task's ID value.
 */
#region Packages

using System;
using System.Xml;
using System.Collections;
using System.Diagnostics;

#endregion

namespace Project.LanteRia.SAP.CO
{
    /// <summary>
    /// Convert SAP Task
    /// </summary>
    public class SAPPSTaskConverter : ConverterDecorator
    {
        #region Member Variables

        private const string className = "SAPTaskConverter";
        private XmlConversion xConv = new XmlConversion();

        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Constructor
        /// </summary>
        public SAPPSTaskConverter()
        {

        }
        #endregion

        #region Public Methods
        //Send
        /// <summary>
        /// Convert out request task values
        /// </summary>
        /// <param name="xSource">The task elements.</param>
        /// <returns>Return the task node which are ready to send to MSP.
        /// </returns>
        public override XmlNode Request(System.Xml.XmlNode xSource)
        {


            log.WriteLogEntry("SAPCOPDSExtender.SAPTaskConverter.request: start converting request tasks ",
                EventLogEntryType.Information);
            // Request has no catch of its own, so exceptions from ConvertBeforeNext reach the
            // caller unchanged. The node it returns is the same xSource, now holding the converted
            // tasks.
            XmlNode xNode = ConvertBeforeNext(xSource);
            xNode = base.Request(xNode);
            log.WriteLogEntry("SAPCOPDSExtender.SAPTaskConverter.request: finished converting request tasks ",
                EventLogEntryType.Information);
            return xNode;
        }
        //Recieve
        /// <summary>
        /// Convert in result task values
        /// </summary>
        /// <param name="xSource">The task elements.</param>
        /// <returns>Return the task node which are ready to send to SAP.
        /// </returns>
        public override XmlNode Result(System.Xml.XmlNode xSource)
        {

            log.WriteLogEntry("SAPCOPDSExtender.SAPTaskConverter.result: start converting result tasks",
                EventLogEntryType.Information);
            xSource = base.Result(xSource);

            return xSource;
        }

        #endregion

        #region Privat Methods

        /// <summary>
        /// Convert SAP Tasks in MS Project Tasks
        /// </summary>
        /// <param name="xSource">Task node recieve from SAP XML request</param>
        /// <returns>xml message in MS Project format</returns>
        private XmlNode ConvertBeforeNext(XmlNode xSource)
        {
            // When no hierarchy-data element exists anywhere in the request, every task gets a
            // flat default numbering before conversion. This call sits outside the try, so its
            // exceptions are not wrapped.
            if (xSource.SelectSingleNode("descendant::*[name(.) = '" + config.GetSAPHierarchysDataTagName() + "']") == null)
                xSource = addStandardHierarchy(xSource);
            try
            {
                xSource = ConvertTasks(xSource);

                return xSource;
            }
            catch (ApplicationException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                // Unlike the project converters, this wrapper keeps the original exception as its
                // InnerException.
                throw new ApplicationException("SAPTaskConverter.ConvertBeforeNext: Error conversion tasks " + e.Message, e);
            }
        }

        /// <summary>
        /// Convert standard and additional fields of task
        /// </summary>
        /// <param name="xSource">XML data from SAP</param>
        /// <returns>XML data in MSP format</returns>
        private XmlNode ConvertTasks(XmlNode xSource)
        {
            // Takes the first tasks container and every task element below it at any depth. If the
            // container is missing, SelectNodes on null throws before the try, and
            // ConvertBeforeNext wraps the exception.
            XmlNode xTasks = xSource.SelectSingleNode("descendant::*[name(.) = '" + config.GetSAPTasksTagName() + "']");
            XmlNodeList xTaskList =
                xTasks.SelectNodes("descendant::*[name(.) = '" + config.GetSAPTaskTagName() + "']");

            XmlNode xConvertedTask;
            // New container in the MSP namespace that collects all converted tasks in SAP document
            // order.
            XmlNode xTasksNew = xSource.OwnerDocument.CreateNode(XmlNodeType.Element, config.GetMSPTasksTagName(),
                                                              config.GetMSPNamespaceURI());

            try
            {
                // Each task is worked on as a deep clone, which keeps the original SAP task
                // unchanged in the document. Additional fields are converted first because they
                // are appended to the clone. ConvertStandardFields then builds the MSP task from
                // all of the clone's children, so the additional output also passes through the
                // standard rules.
                foreach (XmlNode xOneTask in xTaskList)
                {
                    // Each task's full XML is logged at Information level, giving one entry per
                    // task.
                    log.WriteLogEntry("SAPCOPDSExtender.SAPTaskConverter.convertTasks: tasks converion " + xOneTask.OuterXml,
                                    EventLogEntryType.Information);
                    //Convert additionalfields
                    xConvertedTask = ConvertAdditionalFields(xOneTask.CloneNode(true), xSource);

                    //Convert standardfields
                    xConvertedTask = ConvertStandardFields(xConvertedTask);

                    xTasksNew.AppendChild(xConvertedTask);
                }

                //Add converted Tasks to xSource
                XmlNode xFill = xSource.SelectSingleNode("descendant::*[name(.) = '" + config.GetMSPTasksParentNodeName() + "']");
                // The container goes under the first element named by the configured tasks parent.
                // If no such element exists, the call throws and the catch below wraps the error.
                xFill.AppendChild(xTasksNew);
            }
            catch (ApplicationException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                log.WriteLogEntry("SAPCOPDSExtender.SAPTaskConverter.convertTasks: Error conversion tasks " + e.Message,
                                EventLogEntryType.Error);
                throw new ApplicationException("SAPTaskConverter.convertTasks: Error conversion tasks " + e.Message, e);
            }
            return xSource;
        }

        /// <summary>
        /// Convert standard fields of task
        /// </summary>
        /// <param name="xNode">data of tasks</param>
        /// <returns>new xml node with the converted fields</returns>
        private XmlNode ConvertStandardFields(XmlNode xNode)
        {
            string strWBS_ID_Parent = "";
            Hashtable htConvertFields = config.GetConfigFieldsToFormat(config.GetMSPTaskTagName());
            XmlNodeList xConvertedNodeList;
            XmlNode xParent;

            //create a copy in MSP style
            XmlNode xConvertedNode = xNode.OwnerDocument.CreateNode(XmlNodeType.Element, config.GetMSPTaskTagName(),
                                                              config.GetMSPNamespaceURI());
            //get parent ID
            try
            {
                // The value of the task's ID child is passed to every field conversion of this
                // task. A task without that child throws here and is reported as task ID not set.
                strWBS_ID_Parent = xNode.SelectSingleNode("child::*[name(.) = '" + config.GetMSPTaskIDTagName() + "']").InnerXml;
            }
            catch (Exception e)
            {
                log.WriteLogEntry("SAPCOPDSExtender.SAPTaskConverter.convertStandardFields: Error conversion standardfields task ID not set " + e.Message,
                                EventLogEntryType.Error);
                throw new ApplicationException("SAPTaskConverter.convertStandardFields: Error conversion standardfields task ID not set " + e.Message, e.InnerException);
            }

            try
            {

                //loop through all Active key
                //nodes of the document
                foreach (XmlNode xAKeyNode in xNode.ChildNodes)
                {
                    //Convert child elements
                    if (xAKeyNode.FirstChild != null)
                    {
                        if (htConvertFields.Contains(xAKeyNode.Name))
                        {
                            xParent = config.GetConfigConversionInformationOfField(config.GetMSPTaskTagName(),xAKeyNode.Name);
                            // Every node returned by the conversion is kept, so one SAP field can
                            // become several MSP fields.
                            xConvertedNodeList = xConv.ConvertField(xAKeyNode, xParent, strWBS_ID_Parent);
                            foreach (XmlNode xOneConvertedNode in xConvertedNodeList)
                                xConvertedNode.AppendChild(xOneConvertedNode.CloneNode(true));
                        }
                        else
                            xConvertedNode.AppendChild(xAKeyNode.CloneNode(true));
                    }
                }
            }
            catch (ApplicationException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                log.WriteLogEntry("SAPCOPDSExtender.SAPTaskConverter.convertStandardFields: Error conversion standardfields " + e.Message,
                                EventLogEntryType.Error);
                throw new ApplicationException("SAPTaskConverter.convertStandardFields: Error conversion standardfields; " + e.Message, e.InnerException);
            }
            return xConvertedNode;

        }

        /// <summary>
        /// Convert additional fields of task
        /// </summary>
        /// <param name="xNode">data of tasks</param>
        /// <param name="xdoc">XML document of SAP</param>
        /// <returns>new xml node with the converted fields</returns>
        private XmlNode ConvertAdditionalFields(XmlNode xNode, XmlNode xdoc)
        {
            XmlNodeList xConvertedNodeList;
            XmlNode xParent;
            // Table of additional task-field rules; only its keys decide which additional fields
            // are converted.
            Hashtable htConvertFields = config.GetConfigAdditionalFieldsToFormat(config.GetMSPTaskTagName());
            // Both IDs are read from children of the task. A missing child throws here, outside
            // the local try, and ConvertTasks wraps the exception.
            string strWBS_ID_Parent = xNode.SelectSingleNode("child::*[name(.) = '" + config.GetMSPTaskIDTagName() + "']").InnerXml;
            string strSAPTaskID = xNode.SelectSingleNode("child::*[name(.) = '" + config.GetSAPTaskID() + "']").InnerXml;
            // Finds the first additional task-fields block whose external-ID child equals the SAP
            // task ID. The match compares text, so a task ID "10" selects a block whose
            // external-ID is "10" but not one holding "010".
            XmlNode xContextNode = xdoc.SelectSingleNode("descendant::" + config.GetSAPAdditionalFieldsTagName()
                                                                    + "/" + config.GetSAPAdditionalTaskFieldsTagName()
                                                                    + "[" + config.GetSAPTaskExtID() + " = \"" + strSAPTaskID  + "\"]");
            // A task with no matching block is returned unchanged.
            if (xContextNode != null)
            {
                try
                {
                    foreach (XmlNode xAKeyNode in xContextNode.ChildNodes)
                    {
                        //Convert child elements
                        if ((xAKeyNode.FirstChild != null) && (htConvertFields.Contains(xAKeyNode.Name))
                            && !xAKeyNode.InnerXml.Equals(""))
                        {
                            xParent = config.GetConfigConversionInformationOfAdditionalField(config.GetMSPTaskTagName(), xAKeyNode.Name);
                            xConvertedNodeList = xConv.ConvertField(xAKeyNode, xParent, strWBS_ID_Parent);
                            // Converted nodes go onto the task clone itself, where
                            // ConvertStandardFields picks them up.
                            foreach (XmlNode xOneConvertedNode in xConvertedNodeList)
                                xNode.AppendChild(xOneConvertedNode.CloneNode(true));
                        }
                    }
                }
                catch (ApplicationException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    log.WriteLogEntry("SAPCOPDSExtender.SAPTaskConverter.convertAdditionalFields: Error conversion additionalfields " + e.Message,
                                    EventLogEntryType.Error);
                    throw new ApplicationException("SAPTaskConverter.convertAdditionalFields: Error conversion additionalfields; " + e.Message, e.InnerException);
                }
            }
            return xNode;
        }

        /// <summary>
        /// Gives every task element below xNode, in document order, a WBS and an ID both equal to a
        /// running number from 1, plus an OutlineLevel of 1, so all tasks sit on one level. For
        /// example, three tasks receive WBS/ID 1, 2 and 3. The new elements are appended after the
        /// existing children and use the MSP namespace.
        /// </summary>
        private XmlNode addStandardHierarchy(XmlNode xNode)
        {
            int taskNumber = 1;
            XmlNodeList xNodeList;
            xNodeList = xNode.SelectNodes("descendant::*[name(.) = '" + config.GetSAPTaskTagName() + "']");
            XmlNode xWBS;
            XmlNode xOutlineLevel;
            XmlNode xId;

            foreach (XmlNode xTask in xNodeList)
            {
                xWBS = xTask.OwnerDocument.CreateNode(XmlNodeType.Element, "WBS",
                                                              config.GetMSPNamespaceURI());
                xOutlineLevel = xTask.OwnerDocument.CreateNode(XmlNodeType.Element, "OutlineLevel",
                                                              config.GetMSPNamespaceURI());
                xId = xTask.OwnerDocument.CreateNode(XmlNodeType.Element, "ID",
                                                              config.GetMSPNamespaceURI());
                xWBS.InnerXml = ""+taskNumber;
                xOutlineLevel.InnerXml = "1";
                xId.InnerXml = ""+taskNumber;
                xTask.AppendChild(xWBS);
                xTask.AppendChild(xOutlineLevel);
                xTask.AppendChild(xId);
                taskNumber++;
            }
            return xNode;
        }

        #endregion

    }
}
