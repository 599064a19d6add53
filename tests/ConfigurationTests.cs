/*
 * Tests the Configuration class against the settings file that TestEnv registers, resetting it
 * before and after every test so that saved changes do not leak between tests. The tests cover
 * reading values, saving with writeConfigData and reading them back through a new instance, and
 * the per-tag getters and setters for conversion information.
 */
using System;
using System.Xml;
using Project.LanteRia.SAP;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectLanteRiaSAP.Tests
{
	public class ConfigurationTests : IDisposable
	{
		public ConfigurationTests() { TestEnv.ResetSettings(); }
		public void Dispose() { TestEnv.ResetSettings(); }

		[Fact]
		public void ReadsTheFileNamedInTheRegistry()
		{
			Configuration config = new Configuration();
			Assert.Equal("http://127.0.0.1:8080/ProjectServer/", config.GetConfigProjectServerURL());
			Assert.Equal("SAPCOIMPORT", config.GetConfigCOLoggingName());
			Assert.Equal("205521542", config.GetHRSAPIDFieldID());
			Assert.Equal("Hours", config.GetConfigFIUnitFormat());
		}

		[Fact]
		public void MissingFileIsAConfigurationError()
		{
			// Pointing the registration at a file that does not exist makes the constructor throw
			// ApplicationException. Dispose's reset restores the registration afterwards.
			TestEnv.Register(TestEnv.SettingsFile + ".missing");
			Assert.Throws<ApplicationException>(() => new Configuration());
		}

		[Fact]
		public void OnlyOneIsTrueAndSavedValuesSurviveAReload()
		{
			Configuration config = new Configuration();
			// Only "1" reads back as true, so "true" is stored as off.
			config.SetConfigHRControlActivateResources("true");
			config.SetConfigHRControlIncludeNTAccount("1");
			config.SetConfigsYProjectServerAddress("http://127.0.0.1:9/ProjectServer/");
			// Changes reach the file only through writeConfigData, and the new instance reads them
			// from there.
			config.writeConfigData();

			config = new Configuration();
			Assert.False(config.GetHRActivateResources());
			Assert.True(config.GetHRIncludeNTAccount());
			Assert.Equal("http://127.0.0.1:9/ProjectServer/", config.GetConfigProjectServerURL());
		}

		[Fact]
		public void StructureElementsEndWithTheFixedNames()
		{
			string[] names = new Configuration().GetSAPStructureElements();
			// Expected to be exactly these six names, in this order.
			Assert.Equal(new[] { "PROJECT_DEFINITION_DATA", "WBS_ELEMENT_DATA", "WBS_ELEMENT_ITEM", "ORDER_ITEM", "WBS_HIERARCHY_DATA", "ProjectCreateSAP" }, names);
		}

		[Fact]
		public void ReformatValueIsStoredWithALeadingDot()
		{
			Configuration config = new Configuration();
			// The setter prefixes a dot, so "EUR" becomes ".EUR". A tag that is not configured
			// yields an empty string, not null.
			config.SetConfigCOProjectReformatValue("EUR", "DESCRIPTION");
			Assert.Equal(".EUR", config.GetConfigCOProjectReformatValue("DESCRIPTION"));
			Assert.Equal("", config.GetConfigCOProjectReformatValue("NO_SUCH_TAG"));
		}

		[Fact]
		public void NewCustomFieldTagKeepsTagNameFirstAndEmptyConstraintRemovesIt()
		{
			Configuration config = new Configuration();
			// A newly created tag element gets TagName as its first child.
			config.SetConfigCOTaskCustomField("188743799", "NETWORK", "5");
			XmlNode tag = config.GetConfigConversionInformationOfField("Task", "NETWORK");
			Assert.Equal("TagName", tag.FirstChild.Name);
			Assert.Equal("188743799", config.GetCOTaskCostumFieldID("NETWORK"));

			Assert.Equal("4", config.GetCOTaskConstraintType("WBS_BASIC_START_DATE"));
			// An empty constraint removes it, and the getter then returns an empty string.
			config.SetConfigCOTaskConstraint("", "WBS_BASIC_START_DATE");
			Assert.Equal("", config.GetCOTaskConstraintType("WBS_BASIC_START_DATE"));
		}

		[Fact]
		public void TagNameFilterPassesOnlyProjectTaskAndTasks()
		{
			Configuration config = new Configuration();
			// Only Project, Task and Tasks pass the filter unchanged; any other name yields an
			// empty string.
			Assert.Equal("Tasks", config.GetConfigTagName("Tasks"));
			Assert.Equal("", config.GetConfigTagName("Resource"));
			Assert.Equal("WBS_ELEMENT_ITEM", config.GetSAPTaskTagName());
			Assert.Equal("PROJECT_DEFINITION_DATA", config.GetSAPProjectTagName());
		}
	}
}
