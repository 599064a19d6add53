/*
 * Tests the custom-field extender end to end. StandIn.Send routes a request through the project
 * server host to the extender and returns its reply, and ProjectServerStandIn.Store is then
 * queried to see what was written. Update builds a field update for a named project, and the test
 * creates that project first so the update has a name to resolve. The last test drives the
 * Database class directly over the StandIn SQL port.
 */
using System.Xml;
using Xunit;

namespace ProjectLanteRiaSAP.Tests
{
	public class CustomFieldJobTests
	{
		[Fact]
		public void TestCommandReachesTheExtenderThroughTheProjectServer()
		{
			StandIn.UseSettings();
			// The Test command is answered with STATUS 0 and a Test element.
			XmlDocument reply = TestEnv.Load(StandIn.Send("<Request><Test/></Request>"));
			Assert.Equal("0", reply.SelectSingleNode("/Reply/STATUS").InnerText);
			Assert.Equal("Test", reply.SelectSingleNode("/Reply/Test").InnerText);
		}

		static string Update(string project, string value)
		{
			// The first field goes to destination 1 with a fixed value, and the second to
			// destination 2 with the caller's value. The third has FieldType 3, and only two
			// fields are expected to report result 1.
			return StandIn.Send("<Request><EnterpriseCustomFieldValueUpdate><ProjectName>" + project + "</ProjectName><CustomFields>" +
				"<CustomField><DestinationID>1</DestinationID><FieldID>188743734</FieldID><FieldType>5</FieldType><Value>P-1</Value></CustomField>" +
				"<CustomField><DestinationID>2</DestinationID><FieldID>188743734</FieldID><FieldType>5</FieldType><Value>" + value + "</Value></CustomField>" +
				"<CustomField><DestinationID>2</DestinationID><FieldID>188743735</FieldID><FieldType>3</FieldType><Value>skipped</Value></CustomField>" +
				"</CustomFields></EnterpriseCustomFieldValueUpdate></Request>");
		}

		[Fact]
		public void TextFieldsAreWrittenOncePerTaskAndFieldAndThenUpdated()
		{
			StandIn.UseSettings();
			// Two tasks at WBS 1 and 1.1 give the update one row target per destination.
			XmlDocument created = TestEnv.Load(StandIn.Send("<Request><ProjectCreate><Project><ProjectName>CF job</ProjectName><Tasks>" +
				"<Task><ID>1</ID><Name>A</Name><WBS>1</WBS></Task><Task><ID>2</ID><Name>B</Name><WBS>1.1</WBS></Task></Tasks></Project></ProjectCreate></Request>"));
			string projID = created.SelectSingleNode("//ProjectID").InnerText;

			XmlDocument reply = TestEnv.Load(Update("CF job", "P-2"));
			Assert.Equal("0", reply.SelectSingleNode("/Reply/STATUS").InnerText);
			Assert.Equal(2, reply.SelectNodes("//CustomField[result = '1']").Count);
			// A second update with an apostrophe in the value must replace the earlier row rather
			// than add one, and must store the quote verbatim.
			TestEnv.Load(Update("CF job", "P-2'b"));

			System.Data.DataTable rows = ProjectServerStandIn.Store.Query("SELECT TEXT_REF_UID, TEXT_VALUE FROM MSP_TEXT_FIELDS WHERE PROJ_ID = @p0 AND TEXT_CATEGORY = 0 ORDER BY TEXT_REF_UID", projID);
			Assert.Equal(2, rows.Rows.Count);
			Assert.Equal("P-1", rows.Rows[0]["TEXT_VALUE"]);
			Assert.Equal("P-2'b", rows.Rows[1]["TEXT_VALUE"]);
			// After the text writes, the project row's edited-text flag reads 1, returned by
			// Scalar as a long.
			Assert.Equal(1L, ProjectServerStandIn.Store.Scalar("SELECT PROJ_EXT_EDITED_TEXT FROM MSP_PROJECTS WHERE PROJ_ID = @p0", projID));
		}

		[Fact]
		public void UnknownProjectOrMissingPartsAreRejected()
		{
			StandIn.UseSettings();
			// A project name not found in the database gives STATUS 1 and an error starting with
			// the read-failure text.
			XmlDocument reply = TestEnv.Load(Update("no such project", "x"));
			Assert.Equal("1", reply.SelectSingleNode("/Reply/STATUS").InnerText);
			Assert.StartsWith("Error read project Id from database", reply.SelectSingleNode("//Error").InnerText);

			reply = TestEnv.Load(StandIn.Send("<Request><EnterpriseCustomFieldValueUpdate><CustomFields/></EnterpriseCustomFieldValueUpdate></Request>"));
			// An update without ProjectName is refused with STATUS 1016.
			Assert.Equal("1016", reply.SelectSingleNode("/Reply/STATUS").InnerText);
		}

		[Fact]
		public void DatabaseReadsXmlAndNullColumns()
		{
			Project.LanteRia.SAP.CO.Database data = new Project.LanteRia.SAP.CO.Database("Data Source=127.0.0.1," + StandIn.SqlPort + ";Initial Catalog=ProjectServer;User ID=sa");
			// "<b/>" comes back as "<b />", so the XML is re-serialized rather than returned as
			// raw text.
			Assert.Equal("<a>1</a><b />", data.ExecuteXmlQuery("SELECT '<a>1</a><b/>'"));
			// Each row becomes an Item element under the root named by the second argument. A NULL
			// column becomes an empty attribute.
			Assert.Equal("<Rows><Item A=\"\" B=\"x\" /></Rows>", data.DataReaderToXml(data.ExecuteDataReaderQuery("SELECT NULL AS A, 'x' AS B"), "Rows", ""));
			data.CloseConnection();
		}
	}
}
