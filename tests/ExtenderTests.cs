/*
 * Tests the request parsing and reply building shared by the extenders.
 * EnterpriseCustomFieldPDSExtender handles whole requests. The base Extender covers the error
 * checks, lookup of request properties by position and attribute, error replies and the CDATA
 * helpers. Info supplies the user, connection, database type and cookie values that the extender
 * exposes as properties after XMLRequestEx.
 */
using System.Xml;
using Project.LanteRia.SAP.CO;
using Xunit;

namespace ProjectLanteRiaSAP.Tests
{
	public class ExtenderTests
	{
		const string Info = "<PDSInfoEx><UserName>anna</UserName><UserID>7</UserID><UserGUID>g</UserGUID><PDSConnect>Data Source=127.0.0.1;Initial Catalog=ProjectServer;User ID=sa</PDSConnect><BasePath>/b</BasePath><DBType>1</DBType><SOAPRequestCookie>c00kie</SOAPRequestCookie></PDSInfoEx>";

		[Fact]
		public void TestCommandIsHandledAndAnsweredInItsOwnElement()
		{
			EnterpriseCustomFieldPDSExtender ext = new EnterpriseCustomFieldPDSExtender();
			short handled = 0;
			XmlDocument reply = TestEnv.Load(ext.XMLRequestEx("<Request><Test/></Request>", Info, ref handled));
			// Handling sets handled to 1 and loads the user fields from Info.
			Assert.Equal(1, handled);
			Assert.Equal("0", reply.SelectSingleNode("/Reply/HRESULT").InnerText);
			Assert.Equal("0", reply.SelectSingleNode("/Reply/STATUS").InnerText);
			Assert.Equal("Test", reply.SelectSingleNode("/Reply/Test").InnerText);
			Assert.Equal("anna", ext.UserName);
			Assert.Equal(7, ext.UserID);
			Assert.Equal("c00kie", ext.SOAPRequestCookie);
			Assert.Equal(1, ext.DatabaseType);
		}

		[Fact]
		public void UnknownCommandIsLeftForOtherExtenders()
		{
			EnterpriseCustomFieldPDSExtender ext = new EnterpriseCustomFieldPDSExtender();
			// handled starts at 1 and must come back as 0, leaving the request to other extenders.
			// The reply still reports STATUS 10001 under an element named after the command.
			short handled = 1;
			XmlDocument reply = TestEnv.Load(ext.XMLRequestEx("<Request><Other/></Request>", Info, ref handled));
			Assert.Equal(0, handled);
			Assert.Equal("10001", reply.SelectSingleNode("/Reply/STATUS").InnerText);
			Assert.Equal("Unknown request", reply.SelectSingleNode("/Reply/Other/Error").InnerText);
		}

		[Fact]
		public void RequestErrorsAreNamed()
		{
			Extender ext = new Extender();
			short handled = 1;
			// Each failing check sets ErrorMessage: an empty string, a root other than Request, a
			// Request with no command, and malformed XML. handled ends at 0.
			Assert.True(ext.IsRequestError("", Info, ref handled));
			Assert.Equal("Request string is empty", ext.ErrorMessage);
			Assert.True(ext.IsRequestError("<Other/>", Info, ref handled));
			Assert.Equal("Request not specified", ext.ErrorMessage);
			Assert.True(ext.IsRequestError("<Request/>", Info, ref handled));
			Assert.Equal("Extender method not specified", ext.ErrorMessage);
			Assert.True(ext.IsRequestError("<Request>", Info, ref handled));
			Assert.StartsWith("XML parse errorMessage", ext.ErrorMessage);
			Assert.Equal(0, handled);

			// A Request with no command child is answered with STATUS 10002 and the same message
			// directly under Reply.
			XmlDocument reply = TestEnv.Load(new EnterpriseCustomFieldPDSExtender().XMLRequestEx("<Request/>", Info, ref handled));
			Assert.Equal("10002", reply.SelectSingleNode("/Reply/STATUS").InnerText);
			Assert.Equal("Extender method not specified", reply.SelectSingleNode("/Reply/Error").InnerText);
		}

		[Fact]
		public void PropertiesAreReadByPositionAndAttribute()
		{
			Extender ext = new Extender();
			short handled = 0;
			Assert.False(ext.IsRequestError("<Request><Cmd><V a=\"x\">1</V><V a=\"y\">2</V></Cmd></Request>", Info, ref handled));
			Assert.Equal("Cmd", ext.Command);
			// Positions start at 1, and 1 is the default. A position beyond the count, such as 3
			// here, yields an empty string, and position 0 does not exist.
			Assert.Equal("1", ext.RequestProperty("V"));
			Assert.Equal("2", ext.RequestProperty("V", 2));
			Assert.Equal("", ext.RequestProperty("V", 3));
			Assert.Equal("y", ext.RequestProperty("V", 2, "a"));
			Assert.Equal(2, ext.RequestPropertyCount("V"));
			Assert.True(ext.IsRequestProperty("V", 2));
			Assert.False(ext.IsRequestProperty("V", 0));
			// The message is XML-escaped, the code is appended in parentheses, and the error sits
			// inside an element named after Command, with HRESULT 0 and STATUS set to the given
			// number.
			Assert.Equal("<Reply><HRESULT>0</HRESULT><STATUS>5</STATUS><Cmd><Error>Bad &lt;x&gt; (9)</Error></Cmd></Reply>", ext.ReplyError(5, "Bad <x>", 9));
		}

		[Fact]
		public void CdataIsUnwrapped()
		{
			Extender ext = new Extender();
			Assert.Equal("ab", ext.UnwrapCdata(ext.WrapCdata("ab")));
			// Text that was never wrapped passes through unchanged.
			Assert.Equal("ab", ext.UnwrapCdata("ab"));
		}
	}
}
