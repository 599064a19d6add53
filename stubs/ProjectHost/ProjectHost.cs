// Stand-in for Project as the host of the add-in: a small window that creates the application
// object, loads the add-in and calls it as Project does, shows the command bars' buttons as
// clickable controls, and unloads the add-in when it closes.
using System;
using System.Windows.Forms;
using Extensibility;
using Microsoft.Office.Core;
using MSProject = Microsoft.Office.Interop.MSProject;

namespace ProjectHostStandIn
{
	public class ProjectHost : Form
	{
		public readonly MSProject.Application Application = new MSProject.Application();
		public readonly IDTExtensibility2 AddIn = new MyProjectAddin.Connect();
		readonly FlowLayoutPanel bars = new FlowLayoutPanel();

		public ProjectHost()
		{
			Text = Application.Name;
			Width = 480;
			Height = 160;
			bars.Dock = DockStyle.Fill;
			Controls.Add(bars);
			Array custom = new object[0];
			AddIn.OnConnection(Application, ext_ConnectMode.ext_cm_Startup, AddIn, ref custom);
			AddIn.OnStartupComplete(ref custom);
			ShowCommandBars();
		}

		/// <summary>One labelled row of buttons per command bar.</summary>
		public void ShowCommandBars()
		{
			bars.Controls.Clear();
			foreach (CommandBar bar in Application.CommandBars)
			{
				bars.Controls.Add(new Label { Text = bar.Name + ":", AutoSize = true });
				foreach (CommandBarButton control in bar.Controls)
				{
					Button button = new Button { Text = control.Caption, Tag = control.Tag, AutoSize = true };
					CommandBarButton target = control;
					button.Click += delegate { target.Execute(); };
					bars.Controls.Add(button);
				}
				bars.SetFlowBreak(bars.Controls[bars.Controls.Count - 1], true);
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			Array custom = new object[0];
			AddIn.OnBeginShutdown(ref custom);
			AddIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
			ShowCommandBars();
			base.OnFormClosed(e);
		}

		[STAThread]
		public static void Main()
		{
			System.Windows.Forms.Application.Run(new ProjectHost());
		}
	}
}
