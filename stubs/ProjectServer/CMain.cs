// Stand-in for Project Server's COM class PDS.CMain, for code that runs inside the host: it answers
// exactly as the SOAP method does, on the host's own data.
using System.Runtime.InteropServices;

namespace ProjectServerStandIn
{
	[ProgId("PDS.CMain")]
	public class CMain
	{
		public string SOAPXmlRequest(string cookie, string xml)
		{
			return Pds.Request(cookie, xml);
		}
	}
}
