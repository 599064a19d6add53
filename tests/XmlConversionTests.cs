/*
 * Checks XmlConversion.ConvertField, which turns one field element into zero or more output
 * elements by following a Tag rule. Each call resets settings, puts the field and rule in one
 * document and passes the ID 7, so each rule step can be checked on its own.
 */
using System;
using System.Xml;
using Project.LanteRia.SAP.CO;
using Xunit;

namespace ProjectLanteRiaSAP.Tests
{
	public class XmlConversionTests
	{
		static XmlNodeList Convert(string field, string rule)
		{
			TestEnv.ResetSettings();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<R>" + field + "<Tag><TagName>X</TagName>" + rule + "</Tag></R>");
			return new XmlConversion().ConvertField(doc.DocumentElement.FirstChild, doc.DocumentElement.LastChild, "7");
		}

		[Fact]
		public void ReplaceRenameAndReformatRunInOrder()
		{
			// Replaces run in listed order, each on the previous result: a_b_c becomes a-b-c, then
			// -c becomes !, giving a-b!. Rename and the pre and post values are applied after
			// that.
			XmlNodeList result = Convert("<X>a_b_c</X>",
				"<Replaces><Replace><Old>_</Old><New>-</New></Replace><Replace><Old>-c</Old><New>!</New></Replace></Replaces>" +
				"<Rename><NewName>Name</NewName></Rename><Reformat><PreValue>[</PreValue><PostValue>]</PostValue></Reformat>");
			Assert.Equal(1, result.Count);
			Assert.Equal("<Name>[a-b!]</Name>", result[0].OuterXml);
			// The ampersand reaches the output escaped again as &amp;.
			Assert.Equal("<X>R&amp;D-1</X>", Convert("<X>R&amp;D_1</X>", "<Replaces><Replace><Old>_</Old><New>-</New></Replace></Replaces>")[0].OuterXml);
		}

		[Fact]
		public void InvalidDateBecomesTodayAndConstraintFollowsTheField()
		{
			// 2027-01-11 is not in yyyyMMdd form, so it becomes today's date. The Constraint adds
			// its type and a date copied from the converted field.
			XmlNodeList result = Convert("<X>2027-01-11</X>", "<DateField>true</DateField><Constraint><ConstraintType>4</ConstraintType></Constraint>");
			string today = DateTime.Now.ToString("yyyyMMdd");
			Assert.Equal("<X>" + today + "</X><ConstraintType>4</ConstraintType><ConstraintDate>" + today + "</ConstraintDate>",
				result[0].OuterXml + result[1].OuterXml + result[2].OuterXml);
			// A value already in yyyyMMdd form passes through unchanged.
			Assert.Equal("<X>20270111</X>", Convert("<X>20270111</X>", "<DateField>true</DateField>")[0].OuterXml);
		}

		[Fact]
		public void CustomFieldTakesTheTaskIDAndRemoveLeavesNothing()
		{
			// The passed ID becomes DestinationID and the field text becomes Value.
			XmlNodeList result = Convert("<X>P-1</X>", "<CustomField><FieldID>188743734</FieldID><FieldType>5</FieldType></CustomField>");
			Assert.Equal("<CustomField><DestinationID>7</DestinationID><FieldID>188743734</FieldID><FieldType>5</FieldType><Value>P-1</Value></CustomField>", result[0].OuterXml);
			// Remove 1 drops the field even after a rename, while Remove 0 keeps it.
			Assert.Equal(0, Convert("<X>P-1</X>", "<Rename><NewName>Y</NewName></Rename><Remove>1</Remove>").Count);
			Assert.Equal(1, Convert("<X>P-1</X>", "<Remove>0</Remove>").Count);
		}
	}
}
