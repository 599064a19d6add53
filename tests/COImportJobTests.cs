/*
 * Tests the project-create import for the CO extender at two levels. Import sends a whole request
 * through SAPCOPDSExtender.XMLRequestEx and requires the extender to handle it. Convert runs only
 * the converter chain that SAPConverterFactory picks for the request's root element, and returns
 * the project-create XML that chain would send. Tasks flattens that output into
 * "ID:WBS:OutlineLevel:Name" tokens so a whole hierarchy can be compared as one string. Tests that
 * go through the extender call StandIn.UseSettings and read back what was stored through
 * ProjectServerStandIn.Store. Converter-only tests call TestEnv.ResetSettings instead, and edit
 * the example files in memory to produce edge cases.
 */
using System.Xml;
using Project.LanteRia.SAP.CO;
using Xunit;

namespace ProjectLanteRiaSAP.Tests
{
	public class COImportJobTests
	{
		/// <summary>
		/// PDS info block passed with every request, giving the user and the request cookie.
		/// </summary>
		const string Info = "<PDSInfoEx><UserName>sap</UserName><UserID>1</UserID><SOAPRequestCookie>TESTCOOKIE01</SOAPRequestCookie></PDSInfoEx>";

		static string Import(string xml)
		{
			short handled = 0;
			// The extender sets handled to 1 when it takes the request; Import fails the test
			// otherwise.
			string reply = new Project.LanteRia.SAP.CO.SAPCOPDSExtender().XMLRequestEx(xml, Info, ref handled);
			Assert.Equal(1, handled);
			return reply;
		}

		/// <summary>Runs the converter chain as ConvertToMSP builds it, without sending.</summary>
		static XmlNode Convert(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			// The converter chain is chosen from the document element. Request converts in the
			// request direction only; nothing is sent.
			return new SAPConverterFactory().CreateProjectCreateConverter(doc.DocumentElement).Request(doc.DocumentElement);
		}

		static string Tasks(XmlNode msp)
		{
			string s = "";
			// Every Task must have ID, WBS, OutlineLevel and Name. If one is absent,
			// SelectSingleNode returns null and InnerText throws.
			foreach (XmlNode t in msp.SelectNodes("ProjectCreate/Project/Tasks/Task"))
				s += t.SelectSingleNode("ID").InnerText + ":" + t.SelectSingleNode("WBS").InnerText + ":" + t.SelectSingleNode("OutlineLevel").InnerText + ":" + t.SelectSingleNode("Name").InnerText + " ";
			return s.Trim();
		}

		[Fact]
		public void PSProjectWithHierarchyIsCreatedWithItsTasksAndFields()
		{
			StandIn.UseSettings();
			XmlDocument result = TestEnv.Load(Import(TestEnv.Example("ProjectCreateSAP_PS.xml")));
			// One import is expected to yield two successful replies in one Result, with nine
			// custom fields reported as result 1.
			Assert.Equal(2, result.SelectNodes("/Result/Reply[STATUS = '0']").Count);
			string projID = result.SelectSingleNode("/Result/Reply/Project/ProjectID").InnerText;
			Assert.Equal(9, result.SelectNodes("//CustomField[result = '1']").Count);

			System.Data.DataTable tasks = ProjectServerStandIn.Store.Query("SELECT TASK_ID, TASK_NAME, TASK_OUTLINE_NUM FROM MSP_TASKS WHERE PROJ_ID = @p0 ORDER BY TASK_ID", projID);
			string outline = "";
			foreach (System.Data.DataRow row in tasks.Rows)
				outline += row["TASK_ID"] + ":" + row["TASK_OUTLINE_NUM"] + ":" + row["TASK_NAME"] + " ";
			// Task 0 carries the project name with the ".Published" suffix. Outline numbers follow
			// the hierarchy: two under 1, then 2.
			Assert.Equal("0:0:Plant extension.Published 1:1:Engineering 2:1.1:Basic-design 3:1.2:Detail design 4:2:Construction", outline.Trim());
			// The field value is expected on the row with text reference 3, and P-1000 on the row
			// with reference 0.
			Assert.Equal("400100", ProjectServerStandIn.Store.Scalar("SELECT TEXT_VALUE FROM MSP_TEXT_FIELDS WHERE PROJ_ID = @p0 AND TEXT_REF_UID = 3 AND TEXT_FIELD_ID = 188743735", projID));
			Assert.Equal("P-1000", ProjectServerStandIn.Store.Scalar("SELECT TEXT_VALUE FROM MSP_TEXT_FIELDS WHERE PROJ_ID = @p0 AND TEXT_REF_UID = 0 AND TEXT_FIELD_ID = 188743731", projID));
		}

		[Fact]
		public void HierarchyNumbersChildrenAndSiblingsAndSortsByID()
		{
			TestEnv.ResetSettings();
			string xml = TestEnv.Example("ProjectCreateSAP_PS.xml");
			// Listed out of order, the tasks still come out sorted by their hierarchy IDs.
			XmlDocument doc = TestEnv.Load(xml);
			XmlNode data = doc.SelectSingleNode("//WBS_ELEMENT_DATA");
			// AppendChild on a node already in the document moves it, so the first WBS element now
			// comes last.
			data.AppendChild(data.FirstChild);
			XmlNode msp = Convert(doc.OuterXml);
			// The IDs come out sorted by hierarchy position, and children get outline level 2: 1.1
			// and 1.2 sit under 1, and 2 is a sibling of 1.
			Assert.Equal("1:1:1:Engineering 2:1.1:2:Basic-design 3:1.2:2:Detail design 4:2:1:Construction", Tasks(msp));
			// A root entry without UP and with an empty LEFT is still the root.
			XmlNode up = doc.SelectSingleNode("//WBS_HIERARCHY[WBS_ELEMENT = 'P-1000-01']/UP");
			up.ParentNode.RemoveChild(up);
			// The numbering is unchanged, so dropping UP does not alter the tree.
			Assert.Equal("1:1:1:Engineering 2:1.1:2:Basic-design 3:1.2:2:Detail design 4:2:1:Construction", Tasks(Convert(doc.OuterXml)));
			// msp is still the first conversion. Task 2 is expected to get constraint type 4, the
			// value configured for WBS_BASIC_START_DATE, while the raw WBS_LEVEL element is not
			// copied over.
			XmlNode start = msp.SelectSingleNode("ProjectCreate/Project/Tasks/Task[ID = '2']");
			Assert.Equal("4", start.SelectSingleNode("ConstraintType").InnerText);
			Assert.Null(start.SelectSingleNode("WBS_LEVEL"));
			Assert.Equal("20270104", msp.SelectSingleNode("ProjectCreate/Project/StartDate").InnerText);
			Assert.Null(msp.SelectSingleNode("//ProjectCreateSAP"));
			// The same converted output carries an EnterpriseCustomFieldValueUpdate addressed by
			// the reformatted project name.
			XmlNode update = msp.SelectSingleNode("EnterpriseCustomFieldValueUpdate");
			Assert.Equal("Plant extension.Published", update.SelectSingleNode("ProjectName").InnerText);
			Assert.Equal("400100", update.SelectSingleNode("CustomFields/CustomField[DestinationID = '3' and FieldID = '188743735']/Value").InnerText);

			// The PDS reply goes back through the result side of the chain, which leaves it as it is.
			XmlDocument sap = TestEnv.Load(xml);
			XmlNode reply = TestEnv.Load("<Result><Reply><HRESULT>0</HRESULT><STATUS>0</STATUS></Reply></Result>").DocumentElement;
			// The reply's outer XML must come back identical, so the result side adds and removes
			// nothing.
			Assert.Equal(reply.OuterXml, new SAPConverterFactory().CreateProjectCreateConverter(sap.DocumentElement).Result(reply).OuterXml);
		}

		[Fact]
		public void MissingHierarchyEntriesAreRejectedWithTheirIDs()
		{
			StandIn.UseSettings();
			XmlDocument doc = TestEnv.Load(TestEnv.Example("ProjectCreateSAP_PS.xml"));
			XmlNode last = doc.SelectSingleNode("//WBS_HIERARCHY[WBS_ELEMENT = 'P-1000-02']");
			// With the last hierarchy entry removed, WBS element P-1000-02 has no place in the
			// tree. The import is rejected with STATUS 10100 and the error names the ID followed
			// by "; ".
			last.ParentNode.RemoveChild(last);
			XmlDocument reply = TestEnv.Load(Import(doc.OuterXml));
			Assert.Equal("10100", reply.SelectSingleNode("/Reply/STATUS").InnerText);
			Assert.Contains("This are the task IDs P-1000-02; ", reply.SelectSingleNode("//Error").InnerText);
		}

		[Fact]
		public void WithoutHierarchyTasksAreNumberedFlat()
		{
			TestEnv.ResetSettings();
			XmlNode msp = Convert(TestEnv.Example("ProjectCreateSAP_Flat.xml"));
			// With no hierarchy, each task's WBS equals its ID and every outline level is 1.
			Assert.Equal("1:1:1:Inspection 2:2:1:Repair", Tasks(msp));
			Assert.Equal("Maintenance.Published", msp.SelectSingleNode("ProjectCreate/Project/ProjectName").InnerText);
		}

		[Fact]
		public void OrderWithoutProjectTakesTheCOChain()
		{
			TestEnv.ResetSettings();
			// Tag names that the CO field mapping does not know are left out of its field list.
			Project.LanteRia.SAP.Configuration config = new Project.LanteRia.SAP.Configuration();
			config.SetConfigCOProjectCustomField("188743798", "NETWORK", "5");
			config.SetConfigCOProjectCustomField("188743799", "PROFIT_CTR", "5");
			config.writeConfigData();
			// This request holds an order and no WBS elements, so the output has a project with no
			// Tasks element.
			XmlNode msp = Convert(TestEnv.Example("ProjectCreateSAP_CO.xml"));
			XmlNode project = msp.SelectSingleNode("ProjectCreate/Project");
			Assert.Equal("Pump overhaul.Published", project.SelectSingleNode("ProjectName").InnerText);
			Assert.Equal("20270301", project.SelectSingleNode("StartDate").InnerText);
			Assert.Null(project.SelectSingleNode("Tasks"));
			XmlNode fields = msp.SelectSingleNode("EnterpriseCustomFieldValueUpdate/CustomFields");
			Assert.Equal("500200", fields.SelectSingleNode("CustomField[FieldID = '188743735']/Value").InnerText);
			Assert.Equal("77", fields.SelectSingleNode("CustomField[FieldID = '188743732']/Value").InnerText);
			Assert.Equal("3000", fields.SelectSingleNode("CustomField[FieldID = '188743733']/Value").InnerText);
		}

		[Fact]
		public void RequestsThatFailTheSchemaOrTheRootAreRejected()
		{
			StandIn.UseSettings();
			// An element the schema does not allow fails validation: STATUS 10100 with a
			// "Validation failed" error.
			XmlDocument reply = TestEnv.Load(Import("<Request><ProjectCreateSAP><UNKNOWN>1</UNKNOWN></ProjectCreateSAP></Request>"));
			Assert.Equal("10100", reply.SelectSingleNode("/Reply/STATUS").InnerText);
			Assert.Contains("Validation failed", reply.SelectSingleNode("//Error").InnerText);

			Project.LanteRia.SAP.CO.SAPCOPDSExtender ext = new Project.LanteRia.SAP.CO.SAPCOPDSExtender();
			short handled = 0;
			// IsRequestError parses a request on this instance first, and ProjectCreateSAP is then
			// called directly with its own XML.
			ext.IsRequestError("<Request><ProjectCreateSAP/></Request>", Info, ref handled);
			// A root other than Request gives STATUS 10000.
			reply = TestEnv.Load(ext.ProjectCreateSAP("<ProjectCreateSAP/>", ""));
			Assert.Equal("10000", reply.SelectSingleNode("/Reply/STATUS").InnerText);
			Assert.Contains("Root Tag is not a request tag", reply.SelectSingleNode("//Error").InnerText);
			// Unparseable XML also gives STATUS 10000, but with the processing error text.
			reply = TestEnv.Load(ext.ProjectCreateSAP("<Request>", ""));
			Assert.Equal("10000", reply.SelectSingleNode("/Reply/STATUS").InnerText);
			Assert.Contains("Error in processing Data", reply.SelectSingleNode("//Error").InnerText);
		}
	}
}
