/*
 * Tests EventLogging against the system event log. Each level writes into its own log name, so
 * entries from different theory cases never mix, and Written reads back each entry as
 * "Type:Message".
 */
using System.Diagnostics;
using System.Linq;
using Project.LanteRia.SAP;
using Xunit;

namespace ProjectLanteRiaSAP.Tests
{
	public class EventLoggingTests
	{
		static string[] Written(string logName)
		{
			// A log that was never created yields no entries, which is what level "none" expects.
			if (!EventLog.Exists(logName))
				return new string[0];
			return new EventLog(logName).Entries.Cast<EventLogEntry>().Select(e => e.EntryType + ":" + e.Message).ToArray();
		}

		[Theory]
		[InlineData("none", "")]
		[InlineData("error", "Error:e")]
		[InlineData("warning", "Error:e Warning:w")]
		[InlineData("information", "Error:e Warning:w Information:i")]
		public void LevelLadderDecidesWhatIsWritten(string level, string expected)
		{
			TestEnv.ResetSettings();
			string name = "LADDER" + level.ToUpper();
			EventLogging log = new EventLogging(name);
			log.EventLogLevel = level;
			log.WriteLogEntry("e", EventLogEntryType.Error);
			log.WriteLogEntry("w", EventLogEntryType.Warning);
			log.WriteLogEntry("i", EventLogEntryType.Information);
			Assert.Equal(expected, string.Join(" ", Written(name)));
		}

		[Fact]
		public void LevelComesFromTheSettingsAndAnUnnamedLogWritesNothing()
		{
			TestEnv.ResetSettings();
			EventLogging log = new EventLogging();
			Assert.Equal("information", log.EventLogLevel);
			// The default constructor leaves the log unnamed, so WriteLogEntry returns false.
			Assert.False(log.WriteLogEntry("x", EventLogEntryType.Error));
			log.EventLogName = "";
			Assert.Equal("", log.EventLogName);
		}
	}
}
