using System;
using System.Xml;
using System.Web.Services.Protocols;
using System.Diagnostics;

namespace Project.LanteRia.SAP.CO
{
	/// <summary>
	/// Converts the SAP PS tasks and builds their hierarchy information.
	/// </summary>
	public class SAPPSTasksConverter : ConverterDecorator
	{
		private const string className="SAPTasksConverter";
		private XmlConversion xConv = new XmlConversion();
		private int gID = 0;

		public SAPPSTasksConverter()
		{
		}

		/// <summary>
		/// Converts the SAP request data.
		/// </summary>
		/// <param name="xSource">Message/DocumentElement/ResourceRead/DataSource</param>
		public override XmlNode Request(XmlNode xSource)
		{
			log.WriteLogEntry("SAPCOPDSExtender." + className + ".request: start converting request tasks ",EventLogEntryType.Information);
			XmlNode xConverted;
			xConverted = ConvertBeforeNext(xSource);
			// Call the next one
			xConverted = base.Request(xConverted);
			// convert returned document
			xConverted = ConvertAfterNext(xConverted);
			log.WriteLogEntry("SAPCOPDSExtender." + className + ".request: finished converting request tasks ",EventLogEntryType.Information);
			return xConverted;
		}

		/// <summary>
		/// Converts the MicroSoft Project result.
		/// </summary>
		/// <param name="xSource">Message/DataSource/Project/Tasks/Task</param>
		public override XmlNode Result(XmlNode xSource)
		{
			log.WriteLogEntry("SAPCOPDSExtender." + className + ".result: start converting result tasks",EventLogEntryType.Information);
			// Just call the next one because there are no MSProject specifics.
			xSource = base.Result(xSource);
			return xSource;
		}

		/// <summary>
		/// This method is called in the <see cref="request()">request</see> method before
		/// the next converter is called.
		/// </summary>
		/// <param name="xSource">XmlNode</param>
		/// <returns></returns>
		private XmlNode ConvertBeforeNext(XmlNode xSource)
		{
			xSource = ConvertTaskHierarchy(xSource);
			
			return xSource;
		}

		/// <summary>
		/// This method is called in the <see cref="request()">request</see> method after
		/// the next converter is called.
		/// </summary>
		/// <param name="xSource">XmlNode</param>
		/// <returns>XmlNode</returns>
		private XmlNode ConvertAfterNext(XmlNode xSource)
		{
			// Sorting runs after the next converter, because the output is looked up by the MS
			// Project Tasks and ID tag names rather than the SAP ones.
			xSource = SortTasksByID(xSource);
			return xSource;
		}

		/// <summary>
		/// This node add the hierarchy information and defines the outline level information 
		/// of the project.
		/// <para> Add the WBS (Work Breakdown Structure Code)</para>
		/// <para> Add the outline level ( an ID to define the level of in the project tree)</para>
		/// <para> Add the ID ( an ID to define the position in the project tree)</para>
		/// </summary>
		/// <param name="xSource">Message/DocumentElement/ResourceRead/DataSource</param>
		/// <returns>Message/DataSource/Project/Tasks/Task</returns>
		private XmlNode ConvertTaskHierarchy(XmlNode xSource)
		{
			// Each task must have a hierarchy entry with the same task ID, and each hierarchy
			// entry must have a task. Any mismatch aborts the conversion with the list of
			// offending IDs before the tree is touched.
			string[] notFoundTasks = TestHierarchyPossibility(xSource);
			// check if we can build hierarchy information for all tasks.
			if(notFoundTasks.GetLength(0) == 0)
			{
				try
				{
					// test for searching first node with no link from the other nodes.
					XmlNodeList nl = xSource.
						SelectSingleNode("descendant::*[name(.) = '"+config.GetSAPHierarchysDataTagName()+"']").
						SelectNodes("child::*[name(.) = '"+config.GetSAPHierarchyTagName()+"']");
					XmlNodeList allTasks = xSource.SelectSingleNode("descendant::*[name(.) = '"+config.GetSAPTasksTagName()+"']").ChildNodes;
					XmlNode firstTask = FindFirstNode(nl);
					if(firstTask != null)
					{
						// find  the fiest task information which has no up or is no "left" information
						string id = firstTask.SelectSingleNode("child::*[name(.) = '"+config.GetSAPTaskID()+"']").InnerXml;
						// The task ID is spliced into the XPath in double quotes, so an ID that
						// contains a double quote breaks the query.
						XmlNode task = xSource.SelectSingleNode("descendant::"+config.GetSAPTasksTagName()+"/"+config.GetSAPTaskTagName()+"["+config.GetSAPTaskID()+" = \""+id+"\"]");
						// The numbering restarts at 1 on every request, because gID is an instance
						// field that the recursive helpers keep incrementing.
						gID = 1;
						// The root always gets WBS "1", outline level 1 and ID 1, and its children
						// and siblings are numbered from these values.
						XmlNode temp = AddHierarchyInformation(task,"1",1,gID);
						xSource.SelectSingleNode("descendant::*[name(.) = '"+config.GetSAPTasksTagName()+"']").ReplaceChild(temp, task);
						//now find all child tasks and build it
						try
						{
							
							xSource=FindFirstChildNode(xSource, id, "1",1);
							//now find all sibling tasks and build it
							xSource=FindSiblingNode(xSource,id,"1",1);

						}
						catch(ApplicationException appex)
						{
							// ApplicationExceptions already hold a message, so they are passed on
							// unchanged; other errors are logged and wrapped below.
							throw appex;
						}
						catch(Exception ex)
						{
							log.WriteLogEntry("SAPCOPDSExtender." + className + ".convertTaskHierarchy: Error in build Hierarchy " + ex.Message, EventLogEntryType.Error);
							throw new ApplicationException(className + ".convertTaskHierarchy: Error in build Hierarchy " + ex.Message, ex);
						}
					}
					return xSource;
				}
				catch(ApplicationException appex)
				{
					throw appex;
				}
				catch(Exception ex)
				{
					log.WriteLogEntry("SAPCOPDSExtender." + className + ".convertTaskHierarchy: Error in build Hierarchy " + ex.Message, EventLogEntryType.Error);
					throw new ApplicationException(className + ".convertTaskHierarchy: Error in build Hierarchy " + ex.Message, ex);
				}
			}
			else
			{
				string tasks="";
				foreach(string task in notFoundTasks)
					tasks += task + "; ";
				throw new ApplicationException(className + ".convertTaskHierarchy: Some hierarchy information are missing or wrong; This are the task IDs "+tasks);
			}
		}

		/// <summary>
		/// Adds hierarchy information.
		/// </summary>
		/// <param name="xTask">A XML Task Fragment</param>
		/// <param name="sWBS">WBS value</param>
		/// <param name="iOutlineLevel">The level of outlining for the project</param>
		/// <param name="iID">ID specifying tree position</param>
		/// <returns>The task with hierarchy information</returns>
		private XmlNode AddHierarchyInformation(XmlNode xTask, string sWBS, int iOutlineLevel, int iID)
		{
			try
			{
				// The new elements are created in the MS Project namespace, so the downstream
				// converters and the sort see them as project task fields.
				XmlNode wbs = xTask.OwnerDocument.CreateNode(XmlNodeType.Element, "WBS", config.GetMSPNamespaceURI());
				XmlNode outlineLevel = xTask.OwnerDocument.CreateNode(XmlNodeType.Element, "OutlineLevel", config.GetMSPNamespaceURI());
				XmlNode id = xTask.OwnerDocument.CreateNode(XmlNodeType.Element, "ID", config.GetMSPNamespaceURI());
				wbs.InnerXml = sWBS;
				outlineLevel.InnerXml = ""+iOutlineLevel;
				id.InnerXml = ""+iID;
				xTask.AppendChild(wbs);
				xTask.AppendChild(outlineLevel);
				xTask.AppendChild(id);
				return xTask;
			}
			catch(Exception ex)
			{
				log.WriteLogEntry("SAPCOPDSExtender." + className + ".addHierarchyInformation: WBS: "+sWBS+" OutlineLevel: "+iOutlineLevel+ " ID: "+iID+" Task: "+xTask.OuterXml, EventLogEntryType.Error);
				throw new Exception(className + ".addHierarchyInformation: " + ex.Message, ex.InnerException);
			}
		}

		/// <summary>
		/// Find the first node 
		/// </summary>
		/// <param name="nl">Node list of SAPHierarchy node lists</param>
		/// <returns>The first node or Null if no first node was found.</returns>
		private XmlNode FindFirstNode(XmlNodeList nl)
		{
			string UPNode = "UP";
			string LeftNode = "LEFT";

			foreach (XmlNode node in nl)
			{
				// The root is the first hierarchy entry whose UP and LEFT are both absent or
				// empty. An entry with an empty UP but a non-empty LEFT is a later top-level
				// sibling and is skipped.
				if (node.SelectSingleNode("child::*[name(.) = '"+UPNode+"']") == null)
				{
					if (node.SelectSingleNode("child::*[name(.) = '"+LeftNode+"']") == null
						|| node.SelectSingleNode("child::*[name(.) = '"+LeftNode+"']").InnerXml.Equals(""))
					{
						return node;
					}
				}
				else
				{
					if (node.SelectSingleNode("child::*[name(.) = '"+UPNode+"']").InnerXml.Equals(""))
					{
						if (node.SelectSingleNode("child::*[name(.) = '"+LeftNode+"']") == null)
						{
							return node;
						}
						else
						{
							if (node.SelectSingleNode("child::*[name(.) = '"+LeftNode+"']").InnerXml.Equals(""))
							{
								return node;
							}
						}
					}
				}
			}
			// Returning null leaves every task without WBS, OutlineLevel or ID;
			// ConvertTaskHierarchy then returns the source unchanged instead of failing.
			log.WriteLogEntry("SAPCOPDSExtender." + className + ".FindFirstNode: No first node found", EventLogEntryType.Warning);
			return null;
		}

		/// <summary>
		/// Finds sibling nodes that have the specified ID (UP or LEFT) and build the hierarchy information for the</br>
		/// founded nodes. Search the left nodes from the foundend nodes</br>
		/// Attribute WBS_ELEMENT and Task ID are identical
		/// </summary>
		/// <param name="xSource">Sourcedata node</param>
		/// <param name="sID">The ID value to search for (SAPHierarchy - UP or LEFT "ObjectID")</param>
		/// <param name="sWBS">The existing WBS value of the this node</param>
		/// <param name="iOutlineLevel">The existing outline level of the node</param>
		/// <returns></returns>
		private XmlNode FindSiblingNode(XmlNode xdoc, string sID, string sWBS, int iOutlineLevel)
		{
			string LeftNode = "LEFT";
			String tempString;
			// Search for the node whose LEFT node is the specified ID.
			XmlNode node = xdoc.SelectSingleNode("descendant::"+config.GetSAPHierarchysDataTagName()+"/"+config.GetSAPHierarchyTagName()+"[("+LeftNode+" = \""+sID+"\")]");
			if(node != null)
			{
				XmlNode xTasks = xdoc.SelectSingleNode("descendant::*[name(.) = '"+config.GetSAPTasksTagName()+"']");
				// New WBS
				tempString = sWBS.Substring(sWBS.LastIndexOf(".")+1); 
				int newValue= int.Parse(tempString) + 1;
				// Remove keeps everything up to and including the last dot; with no dot it leaves
				// an empty string, so the branch below appends the bare number.
				sWBS = sWBS.Remove(sWBS.LastIndexOf(".")+1);
				if(sWBS.Equals("") || sWBS.Substring(sWBS.Length-1,1).Equals("."))
					sWBS += newValue;
				else
					sWBS += "."+newValue;
				// gID is a running counter shared by the whole traversal, so IDs follow
				// depth-first order: a task, then its first child subtree, then its next sibling.
				gID++;
				// ID of the task
				tempString = node.SelectSingleNode("child::*[name(.) = 'WBS_ELEMENT']").InnerXml;
				// Tasks are matched to hierarchy entries through WBS_ELEMENT rather than the task
				// ID, so both elements must carry the same value.
				XmlNode task = xTasks.SelectSingleNode("child::"+config.GetSAPTaskTagName()+"[WBS_ELEMENT = \""+tempString+"\"]");
				XmlNode temp = AddHierarchyInformation(task, sWBS, iOutlineLevel, gID);
				xTasks.ReplaceChild(temp, task);
				// Each sibling gets its own subtree first and then passes its own WBS on to the
				// next sibling, so numbering continues from this task rather than from the first
				// one.
				xdoc = FindFirstChildNode(xdoc, tempString, sWBS, iOutlineLevel);
				xdoc = FindSiblingNode(xdoc,tempString, sWBS,iOutlineLevel);
			}
			return xdoc;
		}

		
		/// <summary>
		/// Find the child node with the specified ID (UP or LEFT) and build the hierarchy information for the</br>
		/// founded nodes. Search the up sub nods from the foundend nodes</br>
		/// Attribute WBS_ELEMENT and Task ID are identical
		/// </summary>
		/// <param name="xSource">Sourcedata node</param>
		/// <param name="sID">The ID value to search for (SAPHierarchy - UP or LEFT "ObjectID")</param>
		/// <param name="sWBS">The existing WBS value of the this node</param>
		/// <param name="iOutlineLevel">The existing outline level of the node</param>
		/// <returns></returns>
		private XmlNode FindFirstChildNode(XmlNode xdoc, string sID, string sWBS, int iOutlineLevel)
		{
			string UpNode = "UP";
			string LeftNode = "LEFT";
			//find all current childs (the task that has up or left branches with the specifid node ID has the specified node ID as up or left node
			XmlNodeList ids = xdoc.SelectNodes("descendant::"+config.GetSAPHierarchysDataTagName()+"/"+config.GetSAPHierarchyTagName()+"[("+UpNode+" = \""+sID+"\")]");
			foreach (XmlNode id in ids)
			{
				// Only a hierarchy entry whose LEFT is absent or empty is the first child. Later
				// children are reached through FindSiblingNode by way of their LEFT link.
				if(id.SelectSingleNode("child::*[name(.) = '"+LeftNode+"']") == null || id.SelectSingleNode("child::*[name(.) = '"+LeftNode+"']").InnerXml.Equals(""))
				{
					XmlNode xTasks = xdoc.SelectSingleNode("descendant::*[name(.) = '"+config.GetSAPTasksTagName()+"']");
					// New Level
					iOutlineLevel++;
					// New WBS
					sWBS +=".1";
					// New ID
					gID++;
					string tempString;
					// ID of the task
					tempString = id.SelectSingleNode("child::*[name(.) = 'WBS_ELEMENT']").InnerXml;
					XmlNode task = xTasks.SelectSingleNode("child::"+config.GetSAPTaskTagName()+"[WBS_ELEMENT = \""+tempString+"\"]");
					XmlNode temp = AddHierarchyInformation(task, sWBS, iOutlineLevel, gID);
					xTasks.ReplaceChild(temp, task);
					xdoc = FindFirstChildNode(xdoc, tempString, sWBS, iOutlineLevel);
					xdoc = FindSiblingNode(xdoc,tempString, sWBS,iOutlineLevel);
					// Only one first child is taken per parent. Any further entries with the same
					// UP and an empty LEFT are never numbered.
					break;
				}
			}
			return xdoc;
		}

		private string[] TestHierarchyPossibility(XmlNode xNode)
		{
			XmlNodeList tasks = xNode.SelectNodes("descendant::*[name(.) = '"+config.GetSAPTaskTagName()+"']");
			string id = "";
			System.Collections.ArrayList notFoundTasks = new System.Collections.ArrayList();
			foreach (XmlNode task in tasks)
			{
				id = task.SelectSingleNode("child::"+config.GetSAPTaskID()).InnerXml;
				// Task IDs are quoted with single quotes here, while the other lookups use double
				// quotes.
				if(xNode.SelectSingleNode("descendant::"+config.GetSAPHierarchysDataTagName()+"/"+config.GetSAPHierarchyTagName()+"["+config.GetSAPTaskID()+" = '"+id+"']") == null)
					notFoundTasks.Add(id);
			}
			XmlNodeList hierarchies = xNode.SelectNodes("descendant::*[name(.) = '"+config.GetSAPHierarchyTagName()+"']");
			id = "";
			foreach (XmlNode hierarchy in	hierarchies)
			{
				id = hierarchy.SelectSingleNode("child::"+config.GetSAPTaskID()).InnerXml;
				if(xNode.SelectSingleNode("descendant::"+config.GetSAPTasksTagName()+"/"+config.GetSAPTaskTagName()+"["+config.GetSAPTaskID()+" = '"+id+"']") == null)
					notFoundTasks.Add(id);
			}
			return (string[])notFoundTasks.ToArray(typeof(string));

		}

		/// <summary>
		/// Sorts the Tasks of XmlNode xSource by MicroSoft Project TagName ID and direction ASC
		/// </summary>
		/// <param name="xSource">MicroSoft Project Tasks node</param>
		/// <returns>MicroSoft Project Tasks</returns>
		private XmlNode SortTasksByID(XmlNode xSource)
		{
			try
			{
				XmlNode xTasks = xSource.SelectSingleNode("descendant::*[name(.) = '"+config.GetMSPTasksTagName()+"']");
				// The "1" is passed as the sort direction argument, which the summary describes as
				// ascending.
				XmlNode sortedTasks = xConv.SortTasksByTagContent(xTasks,config.GetMSPTaskIDTagName(),""+1);
				// The Tasks element is looked up again here only to reach its parent, where the
				// sorted copy replaces the original.
				xSource.SelectSingleNode("descendant::*[name(.) = '"+config.GetMSPTasksTagName()+"']").ParentNode.ReplaceChild(sortedTasks, xTasks);
				return xSource;
			}
			catch(ApplicationException appex)
			{
				throw appex;
			}
			catch(Exception ex)
			{
				log.WriteLogEntry("SAPCOPDSExtender." + className + ".sortTasks: Failed " + ex.Message, EventLogEntryType.Error);
				throw new ApplicationException(className + ".sortTasks: " + ex.Message, ex.InnerException);
			}
		}
	}
}
