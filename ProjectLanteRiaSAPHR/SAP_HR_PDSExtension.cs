using System;

using System.Security;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

using Microsoft.ProjectServer.Extension;

using Project.LanteRia.SAP.HR.Data;
using Project.LanteRia.SAP.HR.Xml;

namespace Project.LanteRia.SAP.HR
{
	/// <summary>
	/// PDS Extension class for the HR module.
	/// </summary>
	[ComVisible(true),
        ClassInterface(ClassInterfaceType.AutoDual),
	GuidAttribute("585385BB-7898-477e-9355-BED2B48D3A56")]	
	public class SAP_HR_PDSExtension : Extender
	{
		#region attributes
		// Message Tags:
		/// <summary>
		/// Command of the Extension.
		/// </summary>
		public const string PDS_COMMAND_PROCESSDATA = "ProcessHRDataSAP";
		#endregion
		#region methods

		private SAP_HR_Processor hrProcessor = null;
		
		#region constructors

		/// <summary>
		/// Generic Constructor
		/// </summary>
		public SAP_HR_PDSExtension()
		{
			// One processor is made per extension instance and reused for every request it
			// handles.
			hrProcessor = new SAP_HR_Processor();
		}
		#endregion


		/// <summary>
		/// Client request Callback Method.
		/// </summary>
		/// <param name="sXML">Data sent by the client</param>
		/// <param name="sPDSInfoEx">PDS Cookie</param>
		/// <param name="nHandled">Failed or not</param>
		/// <returns>Result from PDS</returns>
		[ComVisible(true)]
		public string XMLRequestEx(string sXML,string sPDSInfoEx, ref short nHandled)
		{
			try
			{
				// An invalid request is answered at once; the processor is never reached.
				if ( IsRequestError(sXML,sPDSInfoEx, ref nHandled) )
					return ReplyInvalidRequestError();

				// The cookie is refreshed on every request so the processor acts in the caller's
				// session.
				hrProcessor.SessionCookie = SOAPRequestCookie;

				switch(Command)
				{
					case PDS_COMMAND_PROCESSDATA:
						hrProcessor.ProcessHRData(sXML);
						break;
					default :
						// Only the single named command is handled; any other command is answered
						// as unknown.
						return ReplyUnknownRequestError(ref nHandled);
				}
				return Reply();
			}
			catch(Exception e)
			{
				// Every exception becomes a reply text instead of leaving the COM boundary; it
				// carries the full exception details and stack trace back to the client.
				return Reply("Failed !\n\r" + e.ToString() + "\n\rSource: " + e.Source + "\n\rMessage: " +e.Message+ "\n\rCause: " + e.InnerException+"\n\rStackTrace:"+e.StackTrace+"\n\rTarget:"+e.TargetSite);
			}
		}
		
		#endregion
	}
}
