using System;
using System.Resources;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using System.Windows.Forms;
using Microsoft.Office.Core;
using MSProject = Microsoft.Office.Interop.MSProject;
using Extensibility;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;

namespace MyProjectAddin
{
	[Guid("7DAD2014-A9FD-4CE5-BC16-4AE05A48CC0E")]
	[ProgId("MyProjectAddin.Connect")]
	public partial class Connect : IDTExtensibility2
	{
		// MyAddIn
		private frmProjectAddIn mfrmAddIn;

		// Menu command bar item handled by the add-in
		private CommandBarButton mcbMenuCommandBar;
		// Toolbar command bar item handled by the add-in
		private CommandBarButton mcbToolbarCommandBar;

		// Name used to identify the command bar on which the menu item was added
		private const string CMB_NAME = "Tools";
		// Caption used for the command bar menu item
		private const string CMB_CAPTION = "&Project Add-in";
		// Key used for the command bar menu item
		private const string CMB_KEY = "ProjectAddinMenu";
		// Name used to identify the command bar on which the toolbar item was added
		private const string CTB_NAME = "Project Add-in";
		// Caption used for the command bar toolbar item
		private const string CTB_CAPTION = "&Project Add-in";
		// Key used for the command bar toolbar item
		private const string CTB_KEY = "ProjectAddinToolbar";
		// Resource id used for the command bar toolbar item
		private const string CTB_ResID = "MyProjectAddin.test";

		// Reference to Project Application Instance
		private MSProject.Application applicationObject;
		// Reference to This Add-In Instance
		private object addInInstance;

		// Constructor - do not remove or change it
		public Connect()
		{
			// COM creates this class through its ProgId and needs this public parameterless
			// constructor. The dialog is left unset here.
			mfrmAddIn = null;
		}

		/// <summary>
		///		Implements OnBeginShutdown event, called when the host
		///		application begins shutting down
		/// </summary>
		public void OnBeginShutdown(ref Array custom)
		{
		}

		/// <summary>
		///		Implements OnAddInUpdate event, called when Add-In
		///		collection has a new Add-In, or has deleted one
		/// </summary>
		public void OnAddInsUpdate(ref Array custom)
		{
		}

		/// <summary>
		///		Implements OnStartupComplete event, called when host application
		///		has completed start up
		/// </summary>
		public void OnStartupComplete(ref Array custom)
		{
		}

		/// <summary>
		///		Centralized error handling Method.
		/// </summary>
		/// <param name="errX">Any Error message that is raised in this Sample Add-In..</param>
		public void AddInErr(Microsoft.VisualBasic.ErrObject errX)
		{
			// This reads applicationObject.Name, so it may only run once the host reference has
			// been assigned. The text has three CRLF-separated lines, e.g. "Application : <host>",
			// "Error Number : 5", "Error Description : <text>".
			string errMsg = "Application : " + applicationObject.Name + "\r\n" + "Error Number : " + errX.Number + "\r\n" + "Error Description : " + errX.Description;

			// Exclamation shows the warning icon. MsgBox is modal, so the caller waits until the
			// box is dismissed.
			Interaction.MsgBox(errMsg, MsgBoxStyle.Exclamation, "Error");
		}

	}
}
