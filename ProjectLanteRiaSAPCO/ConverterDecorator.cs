namespace Project.LanteRia.SAP.CO
{
	using System;
	using System.Xml;
	/// <summary>
	///		Summary description for Converter Decorator
	/// </summary>
	public class ConverterDecorator: Converter
	{
		/// <summary>
		/// Next converter in the chain; when null, Request and Result hand the source back
		/// unchanged.
		/// </summary>
		protected Converter converter;

		public ConverterDecorator()
		{
		}

		public void SetConverter( Converter conv)
		{
			converter = conv;
		}

		public override XmlNode Request(XmlNode xSource)
		{
			if(converter != null)
				return converter.Request(xSource);
			else
				return xSource;
		}

		/// <summary>
		/// Passes to the wrapped converter's Result.
		/// </summary>
		public override XmlNode Result(System.Xml.XmlNode xSource)
		{
			if(converter != null)
				return converter.Result(xSource);
			else
				return xSource;
		}
	}//End class
}//End namespace
