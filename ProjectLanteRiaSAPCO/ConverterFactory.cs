/*
 * Abstract factory base whose subclasses choose a converter for a request; field initializers
 * create the logger and configuration before the constructor names the log from it.
 */
namespace Project.LanteRia.SAP.CO
{
	using System;
	using System.Xml;

	/// <summary>
	/// 		Factory to get the right converter
	/// </summary>
	public abstract class ConverterFactory
	{
		protected EventLogging log = new EventLogging();
		protected Configuration config = new Configuration();
		private const string className = "ConverterFactory";

		public ConverterFactory()
		{
			log.EventLogName = config.GetConfigCOLoggingName();
		}
		public abstract Converter CreateProjectCreateConverter(XmlNode xRequest);
	}
}
