using System;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Office.Core;
using MSProject = Microsoft.Office.Interop.MSProject;
using Extensibility;
using Microsoft.VisualBasic;

namespace MyProjectAddin
{
	public partial class Connect
	{
		/// <summary>
		///		Implements OnConnection event, called when the add-in is loaded:
		///		adds the menu item to the Tools command bar and the add-in's toolbar
		/// </summary>
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			try
			{
				applicationObject = (MSProject.Application)application;
				addInInstance = addInInst;

				// Menu item on the Tools command bar
				CommandBar menuBar = applicationObject.CommandBars[CMB_NAME];
				mcbMenuCommandBar = (CommandBarButton)menuBar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
				mcbMenuCommandBar.Caption = CMB_CAPTION;
				mcbMenuCommandBar.Tag = CMB_KEY;
				mcbMenuCommandBar.Visible = true;
				mcbMenuCommandBar.Click += new _CommandBarButtonEvents_ClickEventHandler(CommandBar_Click);

				// Toolbar of its own with one button
				CommandBar toolBar = applicationObject.CommandBars.Add(CTB_NAME, MsoBarPosition.msoBarTop, Type.Missing, true);
				mcbToolbarCommandBar = (CommandBarButton)toolBar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
				mcbToolbarCommandBar.Caption = CTB_CAPTION;
				mcbToolbarCommandBar.Tag = CTB_KEY;
				mcbToolbarCommandBar.Style = MsoButtonStyle.msoButtonCaption;
				mcbToolbarCommandBar.Visible = true;
				mcbToolbarCommandBar.Click += new _CommandBarButtonEvents_ClickEventHandler(CommandBar_Click);
				toolBar.Visible = true;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				AddInErr(Information.Err());
				ProjectData.ClearProjectError();
			}
		}

		/// <summary>
		///		Implements OnDisconnection event, called when the add-in is unloaded:
		///		removes the menu item and the toolbar
		/// </summary>
		public void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
		{
			try
			{
				if (mcbMenuCommandBar != null)
					mcbMenuCommandBar.Delete(Type.Missing);
				if (mcbToolbarCommandBar != null)
					applicationObject.CommandBars[CTB_NAME].Delete();
				mcbMenuCommandBar = null;
				mcbToolbarCommandBar = null;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				AddInErr(Information.Err());
				ProjectData.ClearProjectError();
			}
		}

		// Both the menu item and the toolbar button open the add-in's form
		private void CommandBar_Click(CommandBarButton ctrl, ref bool cancelDefault)
		{
			try
			{
				mfrmAddIn = new frmProjectAddIn();
				mfrmAddIn.AppInstance = applicationObject;
				mfrmAddIn.Show();
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				AddInErr(Information.Err());
				ProjectData.ClearProjectError();
			}
		}
	}
}
