/*
 * Abstract base for converters mapping an XML node to a request or result node; its constructor
 * names the event log from configuration.
 */
namespace Project.LanteRia.SAP.CO
{
	using System;
	using System.Xml;

	public abstract class Converter
	{
		protected Configuration config;
		public abstract XmlNode Request( XmlNode xSource );

		public abstract XmlNode Result( XmlNode xSource );

		protected EventLogging log = new Project.LanteRia.SAP.EventLogging();

		public Converter()
		{
			config = new Configuration();
			log.EventLogName = config.GetConfigCOLoggingName();
		}
	}
}
