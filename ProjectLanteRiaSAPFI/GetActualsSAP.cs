/*
 * Builds a table of actual work per project, task, enterprise resource and day from PDS replies.
 * CalculateActuals lists the projects of type 0, then loads each project's data with UIDs. It maps
 * each project resource UID to its enterprise ID, then adds one row for every actual-work
 * timephased record of a mapped resource whose day falls in the period. Every call goes through
 * Request, which opens a new proxy and throws on a non-zero STATUS, so one failed reply ends the
 * whole calculation.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;

namespace Project.LanteRia.SAP.FI
{
	/// <summary>
	/// Reads the actual work of all projects through the PDS and returns it day by day for the
	/// period, in hours or in days of 8 hours.
	/// </summary>
	public class GetActualsSAP
	{
		public enum UnitValues { Days, Hours }

		/// <summary>
		/// Used both to parse the two period strings and to write each row's day. The inputs must
		/// match it exactly: fourteen digits, from the year down to the seconds.
		/// </summary>
		private const string DateFormat = "yyyyMMddHHmmss";
		private const int TimephasedActualWork = 2;
		private const double HoursPerDay = 8;

		public string MSProjectServerCookie;
		public string MSProjectServerURL;
		public string StartDateAsString;
		public string EndDateAsString;
		/// <summary>
		/// Hours unless set; with Days, each amount is divided by HoursPerDay.
		/// </summary>
		public UnitValues Unit = UnitValues.Hours;

		public ActualsDataTable CalculateActuals()
		{
			DateTime start = DateTime.ParseExact(StartDateAsString, DateFormat, CultureInfo.InvariantCulture);
			DateTime end = DateTime.ParseExact(EndDateAsString, DateFormat, CultureInfo.InvariantCulture);
			ActualsDataTable actuals = new ActualsDataTable();

			XmlDocument projects = Request("<Request><ProjectsStatus><ProjectType>0</ProjectType></ProjectsStatus></Request>");
			foreach (XmlNode projectID in projects.SelectNodes("//ProjectsStatus/Project/ProjectID"))
			{
				XmlDocument data = Request("<Request><ProjectData><ProjectID>" + projectID.InnerText + "</ProjectID><ReturnUIDs>1</ReturnUIDs></ProjectData></Request>");
				Hashtable enterpriseUIDs = new Hashtable();
				// Resources with an empty EnterpriseUniqueID are left out of the map. Keys are
				// project resource UID strings and values are the parsed enterprise IDs; a
				// duplicate UID keeps the last value.
				foreach (XmlNode resource in data.SelectNodes("//Project/Resources/Resource[EnterpriseUniqueID != '']"))
					enterpriseUIDs[resource.SelectSingleNode("UID").InnerText] = int.Parse(resource.SelectSingleNode("EnterpriseUniqueID").InnerText);

				foreach (XmlNode assignment in data.SelectNodes("//Project/Assignments/Assignment"))
				{
					object resourceEUID = enterpriseUIDs[assignment.SelectSingleNode("ResourceUID").InnerText];
					// Assignments whose resource is not in the map yield no rows.
					if (resourceEUID == null)
						continue;
					foreach (XmlNode timephased in assignment.SelectNodes("TimephasedData[Type = '" + TimephasedActualWork + "']"))
					{
						DateTime day = XmlConvert.ToDateTime(timephased.SelectSingleNode("Start").InnerText, XmlDateTimeSerializationMode.Unspecified).Date;
						// day is cut to midnight while end keeps its time of day, so records on
						// end's day are kept. start is cut to its date as well, so its time of day
						// never excludes a record.
						if (day < start.Date || day > end)
							continue;
						// Value is read as an xs:duration: PT4H gives 4 hours, or 0.5 when Unit is
						// Days. The last column of each row is left null.
						double hours = XmlConvert.ToTimeSpan(timephased.SelectSingleNode("Value").InnerText).TotalHours;
						actuals.Rows.Add(int.Parse(projectID.InnerText), int.Parse(assignment.SelectSingleNode("TaskUID").InnerText), resourceEUID,
							day.ToString(DateFormat), Unit == UnitValues.Days ? hours / HoursPerDay : hours, null);
					}
				}
			}
			return actuals;
		}

		/// <summary>Sends one PDS request; a reply with a non-zero STATUS raises an ApplicationException.</summary>
		private XmlDocument Request(string xml)
		{
			Project.LanteRia.SAP.CO.PDSService.PDS pds = new Project.LanteRia.SAP.CO.PDSService.PDS();
			pds.Url = MSProjectServerURL;
			pds.Credentials = System.Net.CredentialCache.DefaultCredentials;
			XmlDocument reply = new XmlDocument();
			// Loading the reply resolves no external references.
			reply.XmlResolver = null;
			reply.LoadXml(pds.SoapXMLRequest(MSProjectServerCookie, xml));
			XmlNode status = reply.SelectSingleNode("/Reply/STATUS");
			if (status == null || status.InnerText != "0")
				throw new ApplicationException("PDS request failed: " + reply.OuterXml);
			return reply;
		}
	}
}
