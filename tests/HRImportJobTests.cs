/*
 * Runs the HR import end to end: request XML goes through SAP_HR_PDSExtension.XMLRequestEx, and
 * the tests read the written resources, text fields and outline code values back through Store. A
 * control log file written by the import is also checked. One long test runs imports in sequence,
 * so each step depends on the database state left by the step before and on the configuration and
 * registry values it sets. Other tests check PDSInterface error replies and HRDataRequestParser on
 * its own, including malformed input.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Project.LanteRia.SAP.HR;
using Project.LanteRia.SAP.HR.Data;
using Project.LanteRia.SAP.HR.Xml;
using ProjectServerStandIn;
using Xunit;

namespace ProjectLanteRiaSAP.Tests
{
	public class HRImportJobTests
	{
		/// <summary>
		/// Logon info sent with every import. The same cookie text is used to build the
		/// PDSInterface in AFailedPDSReplyFailsTheCall.
		/// </summary>
		const string Info = "<PDSInfoEx><UserName>sap</UserName><UserID>1</UserID><SOAPRequestCookie>TESTCOOKIE01</SOAPRequestCookie></PDSInfoEx>";

		static string Import(string xml)
		{
			// The extension reports through handled whether it took the request, and every import
			// here must report 1.
			short handled = 0;
			string reply = new SAP_HR_PDSExtension().XMLRequestEx(xml, Info, ref handled);
			Assert.Equal(1, handled);
			return reply;
		}

		static DataRow Resource(string perno)
		{
			// Finds a resource by the perno value stored in text field 205521542. It returns null
			// when no row matches, which is how deletion is checked below.
			DataTable t = Store.Query("SELECT R.* FROM MSP_RESOURCES R JOIN MSP_TEXT_FIELDS F ON F.TEXT_REF_UID = R.RES_EUID AND F.PROJ_ID = 1 AND F.TEXT_CATEGORY = 1 WHERE F.TEXT_FIELD_ID = 205521542 AND F.TEXT_VALUE = @p0", perno);
			return t.Rows.Count == 0 ? null : t.Rows[0];
		}

		static string Field(DataRow resource, int field)
		{
			// Reads one text field of a resource, matched on the resource's RES_EUID and the field
			// ID.
			return (string)Store.Scalar("SELECT TEXT_VALUE FROM MSP_TEXT_FIELDS WHERE PROJ_ID = 1 AND TEXT_CATEGORY = 1 AND TEXT_REF_UID = @p0 AND TEXT_FIELD_ID = @p1", resource["RES_EUID"], field);
		}

		[Fact]
		public void ResourcesAreCreatedUpdatedDeactivatedActivatedAndDeleted()
		{
			StandIn.UseSettings();
			// Log files go to this folder, and the first file found there is loaded as the import
			// log further down.
			string logDir = Path.Combine(TestEnv.Dir, "hrlog") + "/";
			Project.LanteRia.SAP.Configuration config = new Project.LanteRia.SAP.Configuration();
			config.SetConfigHRConotrolXmlLogPath(logDir);
			config.writeConfigData();
			RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Project\\LanteRia\\SAP");
			// Deletion starts switched off, so the second import deactivates 00001003 instead of
			// removing it.
			key.SetValue("forceDeleteResources", "false");

			Assert.Contains("<STATUS>0</STATUS>", Import(TestEnv.Example("ProcessHRDataSAP.xml")));
			DataRow anna = Resource("00001001");
			Assert.Equal("Anna Berg (00001001)", anna["RES_NAME"]);
			Assert.Equal("Anna.Berg@example.com", anna["RES_EMAIL"]);
			Assert.Equal("ben.carter@example.com", Resource("00001002")["RES_EMAIL"]);
			Assert.Equal("100", Resource("00001003")["RES_STD_RATE"]);
			Assert.Equal("50000001", Field(anna, 205521540));
			Assert.Equal("True", Field(anna, 205521543));
			Assert.Equal("50000011", Field(Resource("00001002"), 205521540));
			// The organisation structure is stored as outline code values: the value under parent
			// 50000001 carries the description Design.
			Assert.Equal("Design", Store.Scalar("SELECT V.DESCRIPTION FROM MSP_OUTLINE_CODE_VALUES V JOIN MSP_OUTLINE_CODE_VALUES P ON V.PARENT_UID = P.VALUE_UID WHERE V.CODE_UID = '205521540' AND P.VALUE = '50000001'"));
			XmlDocument log = new XmlDocument();
			log.Load(Directory.GetFiles(logDir)[0]);
			// The log holds one Success per created resource and per mapping, and one for the
			// structure, matching the three resources in the example.
			Assert.Equal(3, log.SelectNodes("/ProcessHR/HumanResources/Create/Success").Count);
			Assert.Equal(3, log.SelectNodes("/ProcessHR/ResourceMapping/Success").Count);
			Assert.Equal(1, log.SelectNodes("/ProcessHR/OrganizationStructure/Success").Count);

			// The second file updates the rate of 00001001 and deactivates 00001003, while
			// 00001002 stays active.
			Import(TestEnv.Example("ProcessHRDataSAP_Second.xml"));
			Assert.Equal("90", Resource("00001001")["RES_STD_RATE"]);
			Assert.Equal(0L, Resource("00001003")["RES_IS_ACTIVE"]);
			Assert.Equal(1L, Resource("00001002")["RES_IS_ACTIVE"]);

			// Importing the first file again reactivates 00001003.
			Import(TestEnv.Example("ProcessHRDataSAP.xml"));
			Assert.Equal(1L, Resource("00001003")["RES_IS_ACTIVE"]);

			// With forceDeleteResources set to true, the same second import removes 00001003
			// outright. The flag is reset straight away so it does not carry into later steps.
			key.SetValue("forceDeleteResources", "true");
			Import(TestEnv.Example("ProcessHRDataSAP_Second.xml"));
			key.SetValue("forceDeleteResources", "false");
			Assert.Null(Resource("00001003"));
			Assert.NotNull(Resource("00001001"));

			// Without the organisation outline code the mappings are skipped and the resource
			// global is checked in again.
			config = new Project.LanteRia.SAP.Configuration();
			config.SetConfigHRControlOrganisationUnitField("205521599");
			config.writeConfigData();
			Import("<Request><ProcessHRDataSAP><resourcemapping><mapping><perno>00001001</perno><org_unit>50000001</org_unit></mapping></resourcemapping></ProcessHRDataSAP></Request>");
			// A PROJ_CHECKEDOUT value of 0 on the PROJ_TYPE 3 project shows the project was
			// released even though the mapping was skipped.
			Assert.Equal(0L, Store.Scalar("SELECT PROJ_CHECKEDOUT FROM MSP_PROJECTS WHERE PROJ_TYPE = 3"));
		}

		[Fact]
		public void AFailedPDSReplyFailsTheCall()
		{
			StandIn.UseSettings();
			Project.LanteRia.SAP.HR.PDSInterface pds = new Project.LanteRia.SAP.HR.PDSInterface("TESTCOOKIE01");
			// Activating an unknown UID makes the server reply with STATUS 1. PDSInterface turns
			// that reply into an ApplicationException whose message carries the status.
			Exception e = Assert.Throws<ApplicationException>(() => pds.ActivateResource("999999"));
			Assert.Contains("STATUS: 1", e.Message);
		}

		static HRDataRequestParser Parse(string body)
		{
			HRDataRequestParser parser = new HRDataRequestParser();
			// Wraps the body in the same Request and ProcessHRDataSAP envelope that an import
			// receives.
			parser.Parse("<Request><ProcessHRDataSAP>" + body + "</ProcessHRDataSAP></Request>");
			return parser;
		}

		[Fact]
		public void ParserSwitchesBetweenResourcesMappingsAndUnits()
		{
			// Mappings come first here, so the parser must accept the sections in any order.
			HRDataRequestParser parser = Parse(
				"<resourcemapping><mapping><perno>7</perno><org_unit>U1</org_unit><lead_pos></lead_pos></mapping></resourcemapping>" +
				"<humanresources><resources><perno>7</perno><firstname> Eva </firstname><last_name>Fox</last_name><amount_hour>1.5</amount_hour></resources></humanresources>" +
				"<organisationstructure><organisationunit><orgunit>U1</orgunit><org_long>One</org_long>" +
				"<organisationunit><orgunit>U2</orgunit><organisationunit><orgunit>U3</orgunit></organisationunit></organisationunit></organisationunit>" +
				"<organisationunit><orgunit>U4</orgunit></organisationunit></organisationstructure>");
			// Mappings and Resources are keyed by perno, and an empty lead_pos gives isManager
			// false.
			ResourceMapping mapping = (ResourceMapping)parser.Mappings["7"];
			Assert.Equal("U1", mapping.orgUnitID);
			Assert.False(mapping.isManager);
			HumanResource eva = (HumanResource)parser.Resources["7"];
			// Values are trimmed, so " Eva " is stored as Eva.
			Assert.Equal("Eva", eva.EmployeeFirstname);
			OrganizationUnit root = parser.OrganizationStructure;
			// Top-level units hang under a root with ID Root, so U1 and U4 are its two children
			// and nesting follows the XML down to U3.
			Assert.Equal("Root", root.orgUnitID);
			Assert.Equal(2, root.GetChilds().Length);
			Assert.Equal("U3", root.GetChilds()[0].GetChilds()[0].GetChilds()[0].orgUnitID);
			Assert.Equal("U4", root.GetChilds()[1].orgUnitID);
			// Without an organisationstructure section, OrganizationStructure stays null rather
			// than holding an empty root.
			Assert.Null(Parse("<humanresources/>").OrganizationStructure);
		}

		[Fact]
		public void UnclosedMisplacedOrRepeatedNodesAreRejected()
		{
			// Three inputs are rejected. A resources element opened inside another is reported as
			// not closed, and a perno outside a mapping is reported as misplaced. A repeated perno
			// throws ArgumentException, as a keyed collection does for a duplicate key.
			Assert.Contains("not closed", Assert.Throws<FormatException>(() => Parse("<humanresources><resources><perno>1</perno><resources><perno>2</perno></resources></resources></humanresources>")).Message);
			Assert.Contains("must be inside of a <mapping>", Assert.Throws<FormatException>(() => Parse("<resourcemapping><perno>1</perno></resourcemapping>")).Message);
			Assert.Throws<ArgumentException>(() => Parse("<humanresources><resources><perno>1</perno></resources><resources><perno>1</perno></resources></humanresources>"));
		}
	}
}
