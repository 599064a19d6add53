/*
 * Chooses and assembles a converter chain for a project-create request, based on which configured
 * tags occur in it. When the project tag is absent, a SAPCreateProjectConverter is given a
 * SAPCOProjectConverter; otherwise the PS converters for tasks, hierarchy data and project are
 * stacked, each given the previous one, under a SAPCreateProjectConverter. Failures are logged and
 * rethrown as ApplicationException.
 */
namespace Project.LanteRia.SAP.CO
{
	using System;
	using System.Xml;

	/// <summary>
	/// 		Summary for SAPConverterFactory
	///	PRIORITY RULE:  1.CO
	///					2.TSks
	///					3.PSTSks
	///					4.PS
	/// </summary>
	public class SAPConverterFactory: ConverterFactory
	{
		private const string className = "SAPConverterFactory";
		public SAPConverterFactory()
		{
		}

		public override Converter CreateProjectCreateConverter(XmlNode xRequest)
		{
			try
			{
				SAPCreateProjectConverter sapProjectCreateConverter = null;
				XmlNode xCO = null;
				// The tag name is used as an XPath name step here, while the checks below compare
				// name(.) to it.
				xCO = xRequest.SelectSingleNode("descendant::" + config.GetSAPProjectTagName());

				if(xCO == null)
				{
					try
					{
						sapProjectCreateConverter = new SAPCreateProjectConverter();
						SAPCOProjectConverter coconverter = new SAPCOProjectConverter();
						sapProjectCreateConverter.SetConverter(coconverter);
						log.WriteLogEntry("SAPCOPDSExtender.SAPConverterFactorycreateProjectCreateConverter: CO converter build", System.Diagnostics.EventLogEntryType.Information);
						return sapProjectCreateConverter;
					}
					catch(Exception ex)
					{
						log.WriteLogEntry("SAPCOPDSExtender.SAPConverterFactorycreateProjectCreateConverter: Error in building CO converter; " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
						throw new System.ApplicationException("SAPConverterFactory.createProjectCreateConverter: Error in building CO converter; " + ex.Message, ex.InnerException);
					}
				}
				else
				{
					// Each converter below is built only when its element exists and has children,
					// and is given whatever was built before it, so project sits outside
					// hierarchy, which sits outside task.
					Converter converter = null;
					SAPPSTaskConverter taskConverter = null;
					SAPPSTasksConverter projectTasksConverter = null;
					SAPPSProjectConverter projectConverter = null;
					try
					{
						// The task converter is the innermost layer; when its element is absent or
						// empty, converter stays null.
						if(xRequest.SelectSingleNode("descendant::*[name(.) = '" + config.GetSAPTasksTagName() +"']")!=null &&
							xRequest.SelectSingleNode("descendant::*[name(.) = '" + config.GetSAPTasksTagName() +"']").HasChildNodes)
						{
							taskConverter = new SAPPSTaskConverter();
							converter = taskConverter;
						}

						if(xRequest.SelectSingleNode("descendant::*[name(.) = '" + config.GetSAPHierarchysDataTagName() +"']")!=null &&
							xRequest.SelectSingleNode("descendant::*[name(.) = '" + config.GetSAPHierarchysDataTagName() +"']").HasChildNodes)
						{
							projectTasksConverter = new SAPPSTasksConverter();
							// May receive null when no task converter was built.
							projectTasksConverter.SetConverter(converter);
							converter = projectTasksConverter ;
						}

						if(xRequest.SelectSingleNode("descendant::*[name(.) = '" + config.GetSAPProjectTagName() +"']")!=null &&
							xRequest.SelectSingleNode("descendant::*[name(.) = '" + config.GetSAPProjectTagName() +"']").HasChildNodes)
						{
							projectConverter = new SAPPSProjectConverter();
							projectConverter.SetConverter(converter);
							converter = projectConverter;
						}	

						// Example: an empty tasks element with hierarchy and project elements that
						// have children gives Create holding Project holding Tasks, with null
						// passed to the tasks converter.
						sapProjectCreateConverter = new SAPCreateProjectConverter();
						// If no element had children, converter is still null here and the outer
						// converter receives null.
						sapProjectCreateConverter.SetConverter(converter);
						log.WriteLogEntry("SAPCOPDSExtender.SAPConverterFactorycreateProjectCreateConverter: PS converter build", System.Diagnostics.EventLogEntryType.Information);
						return sapProjectCreateConverter;
					}
					catch(System.ApplicationException appEx)
					{
						throw appEx;
					}
					catch(Exception ex)
					{
						log.WriteLogEntry("SAPCOPDSExtender.SAPConverterFactorycreateProjectCreateConverter: Error in building converter; " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
						throw new System.ApplicationException("SAPConverterFactory.createProjectCreateConverter: Error in building converter; " + ex.Message, ex.InnerException);
					}
				}
				
			}
			catch(System.ApplicationException appEx)
			{
				throw appEx;
			}
			catch(Exception ex)
			{
				log.WriteLogEntry("SAPCOPDSExtender.SAPConverterFactorycreateProjectCreateConverter: Error in building converter; " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
				throw new System.ApplicationException("SAPConverterFactory.createProjectCreateConverter: Error in building converter; " + ex.Message, ex.InnerException);
			}
		}
	}
}
