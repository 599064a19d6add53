/*
 * The static constructor builds shared data once through StandIn: resources with values in
 * resource field 205521542, a project with tasks, resources and timephased work, then text values
 * on destinations 1 and 3. Run, a random eight-character suffix, keeps this run's names unique in
 * the shared store, and Lines keeps only actuals whose CO number contains it. Send calls
 * SAPFIPDSExtender directly with a connection string to the StandIn SQL port and requires the
 * request to be handled. Because the data is built only once, the tests read it but never change
 * it.
 */
using System;
using System.IO;
using System.Xml;
using Project.LanteRia.SAP.FI;
using Xunit;

namespace ProjectLanteRiaSAP.Tests
{
	/// <summary>
	/// One project with four tasks (Design has no SAP ID of its own, Overhead none at all), two
	/// enterprise resources with SAP IDs and actual work on several days, made through the stand-in.
	/// </summary>
	public class FIExportJobTests
	{
		static readonly string Info = "<PDSInfoEx><UserName>sap</UserName><UserID>1</UserID><PDSConnect>Data Source=127.0.0.1," + StandIn.SqlPort +
			";Initial Catalog=ProjectServer;User ID=sap</PDSConnect><SOAPRequestCookie>TESTCOOKIE01</SOAPRequestCookie></PDSInfoEx>";
		/// <summary>
		/// The first eight hex digits of a new GUID, with no dashes because of the "N" format.
		/// </summary>
		static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 8);
		static readonly string ProjID;

		static string Uid(string reply)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(reply);
			// The union path picks whichever of ResourceUID or ProjectID the reply carries.
			return doc.SelectSingleNode("//ResourceUID | //ProjectID").InnerText;
		}

		static string Resource(string perno)
		{
			string uid = Uid(StandIn.Send("<Request><ResourcesAdd><Resources><Resource><Name>FI " + perno + Run + "</Name></Resource></Resources></ResourcesAdd></Request>"));
			// This value is what the actuals later report as ResourceSAPID.
			StandIn.Send("<Request><ResourceCodeValuesUpdate><ResourceUID>" + uid + "</ResourceUID><Columns><Column><UID>205521542</UID><Value>" + perno + "</Value></Column></Columns></ResourceCodeValuesUpdate></Request>");
			return uid;
		}

		static string Work(string day, int hours)
		{
			// One day of actual work from 08:00 to 17:00. The amount is an ISO-style duration, for
			// example PT8H0M0S for 8 hours.
			return "<TimephasedData><Type>2</Type><Start>" + day + "T08:00:00</Start><Finish>" + day + "T17:00:00</Finish><Unit>2</Unit><Value>PT" + hours + "H0M0S</Value></TimephasedData>";
		}

		static FIExportJobTests()
		{
			StandIn.UseSettings();
			string r1 = Resource("R1"), r2 = Resource("R2");
			string project = "FI " + Run;
			ProjID = Uid(StandIn.Send("<Request><ProjectCreate><Project><ProjectName>" + project + "</ProjectName><Tasks>" +
				"<Task><UID>1</UID><ID>1</ID><Name>Engineering</Name><WBS>1</WBS></Task><Task><UID>2</UID><ID>2</ID><Name>Design</Name><WBS>1.1</WBS></Task>" +
				"<Task><UID>3</UID><ID>3</ID><Name>Construction</Name><WBS>2</WBS></Task><Task><UID>4</UID><ID>4</ID><Name>Overhead</Name><WBS>3</WBS></Task></Tasks>" +
				"<Resources><Resource><UID>1</UID><EnterpriseUniqueID>" + r1 + "</EnterpriseUniqueID></Resource><Resource><UID>2</UID><EnterpriseUniqueID>" + r2 + "</EnterpriseUniqueID></Resource><Resource><UID>3</UID><Name>Local</Name></Resource></Resources>" +
				"<Assignments><Assignment><UID>1</UID><TaskUID>1</TaskUID><ResourceUID>1</ResourceUID>" + Work("2027-01-04", 8) + Work("2027-01-05", 4) + Work("2027-02-01", 8) + "</Assignment>" +
				"<Assignment><UID>2</UID><TaskUID>2</TaskUID><ResourceUID>1</ResourceUID>" + Work("2027-01-04", 2) + "</Assignment>" +
				"<Assignment><UID>3</UID><TaskUID>3</TaskUID><ResourceUID>2</ResourceUID>" + Work("2027-01-05", 6) + "</Assignment>" +
				"<Assignment><UID>4</UID><TaskUID>4</TaskUID><ResourceUID>2</ResourceUID>" + Work("2027-01-05", 1) + "</Assignment>" +
				"<Assignment><UID>5</UID><TaskUID>3</TaskUID><ResourceUID>3</ResourceUID>" + Work("2027-01-05", 5) + "</Assignment></Assignments>" +
				"</Project></ProjectCreate></Request>"));
			// Destination 1 is expected to reach task 1 and destination 3 task 3. Task 2 gets
			// nothing, as TaskFieldIsReadBack shows.
			StandIn.Send("<Request><EnterpriseCustomFieldValueUpdate><ProjectName>" + project + "</ProjectName><CustomFields>" +
				"<CustomField><DestinationID>1</DestinationID><FieldID>188743734</FieldID><FieldType>5</FieldType><Value>CO1-" + Run + "</Value></CustomField>" +
				"<CustomField><DestinationID>3</DestinationID><FieldID>188743734</FieldID><FieldType>5</FieldType><Value>CO2-" + Run + "</Value></CustomField>" +
				"</CustomFields></EnterpriseCustomFieldValueUpdate></Request>");
		}

		static XmlDocument Send(string command)
		{
			StandIn.UseSettings();
			short handled = 0;
			XmlDocument reply = new XmlDocument();
			reply.LoadXml(new SAPFIPDSExtender().XMLRequestEx("<Request>" + command + "</Request>", Info, ref handled));
			Assert.Equal(1, handled);
			return reply;
		}

		static XmlDocument Actuals(string unit)
		{
			return Send("<GetActualsSAP><PeriodStart>20270101000000</PeriodStart><PeriodFinish>20270131000000</PeriodFinish><ActualsUnit>" + unit + "</ActualsUnit></GetActualsSAP>");
		}

		static string Lines(XmlDocument reply)
		{
			string s = "";
			// The CO number filter uses contains() with Run, so rows from other runs are ignored.
			// The "-Run" suffix is stripped to make the output stable.
			foreach (XmlNode a in reply.SelectNodes("//Actual[contains(SAPCONumber, '" + Run + "')]"))
				s += a.SelectSingleNode("SAPCONumber").InnerText.Replace("-" + Run, "") + ":" + a.SelectSingleNode("ResourceSAPID").InnerText + ":" +
					a.SelectSingleNode("PeriodStart").InnerText + ":" + a.SelectSingleNode("ActualValue").InnerText + " ";
			return s.Trim();
		}

		[Fact]
		public void ActualsAreSummedPerCONumberResourceAndDayAndWrittenToTheFlatFile()
		{
			string output = Path.Combine(TestEnv.Dir, "actuals.txt");
			StandIn.UseSettings();
			Project.LanteRia.SAP.Configuration config = new Project.LanteRia.SAP.Configuration();
			config.SetConfigSYOutputPath(output);
			config.writeConfigData();
			short handled = 0;
			XmlDocument reply = new XmlDocument();
			reply.LoadXml(new SAPFIPDSExtender().XMLRequestEx("<Request><GetActualsSAP><PeriodStart>20270101000000</PeriodStart><PeriodFinish>20270131000000</PeriodFinish><ActualsUnit>Hours</ActualsUnit></GetActualsSAP></Request>", Info, ref handled));

			Assert.Equal("Hours", reply.SelectSingleNode("//Actuals/ActualsUnit").InnerText);
			// For CO1, resource R1 on the first day: Engineering 8 h plus Design 2 h, which has no
			// CO number of its own, gives 10. The next day gives 4. The 8 h in the following month
			// falls outside the period. Overhead's 1 h has no CO number and the local resource has
			// no resource ID, so neither appears.
			Assert.Equal("CO1:R1:20270104000000:10 CO1:R1:20270105000000:4 CO2:R2:20270105000000:6", Lines(reply));
			// The flat file holds one semicolon-separated line per sum: CO number, resource,
			// start, finish, value and unit.
			Assert.Contains("CO1-" + Run + ";R1;20270104000000;20270104000000;10;Hours", File.ReadAllText(output));
		}

		[Fact]
		public void DaysAreEightHours()
		{
			// Each hour total is divided by 8: 10/8 = 1.25, 4/8 = 0.5 and 6/8 = 0.75. The
			// lower-case "days" is accepted.
			Assert.Equal("CO1:R1:20270104000000:1.25 CO1:R1:20270105000000:0.5 CO2:R2:20270105000000:0.75", Lines(Actuals("days")));
		}

		[Theory]
		[InlineData("<PeriodFinish>1</PeriodFinish><ActualsUnit>Hours</ActualsUnit>", "Request property \"PeriodStart\" must be set.")]
		[InlineData("<PeriodStart>1</PeriodStart><ActualsUnit>Hours</ActualsUnit>", "Request property \"PeriodFinish\" must be set.")]
		[InlineData("<PeriodStart>1</PeriodStart><PeriodFinish>1</PeriodFinish>", "Request property \"ActualsUnit\" must be set.")]
		[InlineData("<PeriodStart>1</PeriodStart><PeriodFinish>1</PeriodFinish><ActualsUnit>Weeks</ActualsUnit>", "Invalid value for property \"ActualsUnit\".")]
		public void ActualsRequestsNeedPeriodAndUnit(string body, string message)
		{
			XmlDocument reply = Send("<GetActualsSAP>" + body + "</GetActualsSAP>");
			// Each missing or invalid property gives STATUS 1 and names the property.
			Assert.Equal("1", reply.SelectSingleNode("/Reply/STATUS").InnerText);
			Assert.Equal(message, reply.SelectSingleNode("//Error").InnerText);
		}

		[Fact]
		public void InvalidPeriodIsReportedAsAFailedActualsRequest()
		{
			// A PeriodStart that is not a full timestamp fails while reading actuals, not during
			// property checks.
			XmlDocument reply = Send("<GetActualsSAP><PeriodStart>2027</PeriodStart><PeriodFinish>20270131000000</PeriodFinish><ActualsUnit>Hours</ActualsUnit></GetActualsSAP>");
			Assert.StartsWith("Error while trying to get actuals.", reply.SelectSingleNode("//Error").InnerText);
		}

		[Fact]
		public void TaskFieldIsReadBack()
		{
			XmlDocument reply = Send("<GetEnterpriseTaskFieldValue><ProjID>" + ProjID + "</ProjID><TaskUID>3</TaskUID><FieldID>188743734</FieldID></GetEnterpriseTaskFieldValue>");
			Assert.Equal("CO2-" + Run, reply.SelectSingleNode("//Value").InnerText);
			reply = Send("<GetEnterpriseTaskFieldValue><ProjID>" + ProjID + "</ProjID><TaskUID>2</TaskUID><FieldID>188743734</FieldID></GetEnterpriseTaskFieldValue>");
			// Task 2 has no value for this field, and the reply holds an empty Value rather than
			// an error.
			Assert.Equal("", reply.SelectSingleNode("//Value").InnerText);
		}

		[Theory]
		[InlineData("<ProjID>x</ProjID><TaskUID>1</TaskUID><FieldID>1</FieldID>", "Invalid input value(s) detected.")]
		[InlineData("<ProjID>1</ProjID><TaskUID>1</TaskUID><FieldID>1x</FieldID>", "Invalid input value(s) detected.")]
		[InlineData("<ProjID>1</ProjID><FieldID>1</FieldID>", "Request property \"TaskUID\" must be set.")]
		public void TaskFieldRequestsNeedNumbers(string body, string message)
		{
			// A non-numeric ProjID or FieldID gives the generic invalid-input message, while a
			// missing TaskUID is named.
			XmlDocument reply = Send("<GetEnterpriseTaskFieldValue>" + body + "</GetEnterpriseTaskFieldValue>");
			Assert.Equal(message, reply.SelectSingleNode("//Error").InnerText);
		}
	}
}
