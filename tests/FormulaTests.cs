/*
 * Checks how EmailFormula and WindowsAccountFormula build addresses and account names from named
 * HumanResource properties. It also checks how HumanResource derives its name, reads back a rate
 * and writes XML. Each test sets a formula's parts directly and compares one produced string.
 */
using System.Globalization;
using System.Xml;
using Project.LanteRia.SAP.HR;
using Project.LanteRia.SAP.HR.Data;
using Xunit;

namespace ProjectLanteRiaSAP.Tests
{
	public class FormulaTests
	{
		/// <summary>
		/// Builds a fresh resource on each call, so one test changing names or rates cannot affect
		/// another. Only the ID and the two names are set, which the XML checks rely on.
		/// </summary>
		static HumanResource Anna()
		{
			HumanResource r = new HumanResource();
			r.SAPEmployeeID = "00001234";
			r.EmployeeFirstname = "Anna";
			r.EmployeeLastname = "Berg";
			return r;
		}

		[Fact]
		public void EmailJoinsTheNamedPropertiesAndTheDomain()
		{
			EmailFormula f = new EmailFormula();
			f.NameBegin = "EmployeeFirstname";
			f.Separator = ".";
			f.NameEnd = "EmployeeLastname";
			f.Domain = "example.com";
			// NameBegin and NameEnd hold property names, not values. The named properties are read
			// from the resource and joined by Separator, followed by '@' and Domain.
			Assert.Equal("Anna.Berg@example.com", f.getEmail(Anna()));
			// With no part set, only the '@' remains, so unset parts add empty text rather than
			// failing.
			Assert.Equal("@", new EmailFormula().getEmail(Anna()));
			Assert.Contains("EmployeeFirstname", EmailFormula.Fields);
			Assert.Contains("SAPEmployeeID", WindowsAccountFormula.Fields);
		}

		/// <summary>
		/// firstCharacter keeps one letter, firstTwoCharacters keeps two, and "full" or an unknown
		/// name such as "other" keeps the whole part. For example, firstTwoCharacters and
		/// firstCharacter turn Anna and Berg into An.B. A null domain still leaves the leading
		/// backslash.
		/// </summary>
		[Theory]
		[InlineData("firstCharacter", "full", "CORP", "Anna", "Berg", "CORP\\A.Berg")]
		[InlineData("firstTwoCharacters", "firstCharacter", "CORP", "Anna", "Berg", "CORP\\An.B")]
		[InlineData(null, "other", null, "Anna", "Berg", "\\Anna.Berg")]
		// Parts shorter than the function asks for are taken as they are.
		[InlineData("firstTwoCharacters", "firstCharacter", null, "A", "", "\\A.")]
		public void AccountAppliesEachPartsFunction(string begin, string end, string domain, string first, string last, string expected)
		{
			WindowsAccountFormula f = new WindowsAccountFormula();
			f.NameBegin = "EmployeeFirstname";
			f.FormulaForNameBegin = begin;
			f.Separator = ".";
			f.NameEnd = "EmployeeLastname";
			f.FormulaForNameEnd = end;
			f.Domain = domain;
			HumanResource r = Anna();
			r.EmployeeFirstname = first;
			r.EmployeeLastname = last;
			Assert.Equal(expected, f.getNTAccount(r));
		}

		[Fact]
		public void ResourceNameFallsBackAndXmlLeavesOutUnsetParts()
		{
			HumanResource r = Anna();
			// With Name never set, it falls back to the first name, the last name and the ID in
			// parentheses.
			Assert.Equal("Anna Berg (00001234)", r.Name);
			r.StandardRate = "10.5";
			// The rate is read back with the current culture's currency decimal separator, so the
			// expected text is built from that separator rather than fixed to '.'.
			Assert.Equal("10" + CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + "5", r.StandardRate);
			XmlNode x = r.ToXml();
			Assert.Equal("00001234", x.SelectSingleNode("SAPID").InnerText);
			// ToXml writes the ID as SAPID and adds the rate and account elements only when set.
			// OvertimeRate and WindowsAccount were never set here.
			Assert.NotNull(x.SelectSingleNode("StandardRate"));
			Assert.Null(x.SelectSingleNode("OvertimeRate"));
			Assert.Null(x.SelectSingleNode("WindowsAccount"));
			// An explicit Name replaces the fallback.
			r.Name = "Boss";
			Assert.Equal("Boss", r.Name);
		}
	}
}
