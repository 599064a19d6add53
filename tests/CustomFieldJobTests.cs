using System.Xml;
using Xunit;

namespace ProjectLanteRiaSAP.Tests
{
	public class CustomFieldJobTests
	{
		static XmlDocument Load(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc;
		}

		[Fact]
		public void TestCommandReachesTheExtenderThroughTheProjectServer()
		{
			StandIn.UseSettings();
			XmlDocument reply = Load(StandIn.Send("<Request><Test/></Request>"));
			Assert.Equal("0", reply.SelectSingleNode("/Reply/STATUS").InnerText);
			Assert.Equal("Test", reply.SelectSingleNode("/Reply/Test").InnerText);
		}
	}
}
