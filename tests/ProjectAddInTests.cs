/*
 * Runs the add-in's Connect through its full host lifecycle against an MSProject Application.
 * Connection and startup add one button to the Tools bar and one to a Project Add-in bar, and each
 * button opens frmProjectAddIn. Shutdown and disconnection then remove both.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Extensibility;
using Microsoft.Office.Core;
using MyProjectAddin;
using Xunit;
using MSProject = Microsoft.Office.Interop.MSProject;

namespace ProjectLanteRiaSAP.Tests
{
	public class ProjectAddInTests
	{
		static CommandBarButton Button(MSProject.Application app, string bar)
		{
			// Single() fails the test unless the bar holds exactly one button, so duplicate
			// buttons are caught.
			return app.CommandBars[bar].Controls.Cast<CommandBarButton>().Single();
		}

		[Fact]
		public void ButtonsOpenTheFormAndDisconnectRemovesThem()
		{
			MSProject.Application app = new MSProject.Application();
			Connect addIn = new Connect();
			Array custom = new object[0];
			addIn.OnConnection(app, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
			addIn.OnStartupComplete(ref custom);

			Assert.Equal("&Project Add-in", Button(app, "Tools").Caption);
			Assert.Equal("ProjectAddinMenu", Button(app, "Tools").Tag);
			Assert.Equal("ProjectAddinToolbar", Button(app, "Project Add-in").Tag);

			foreach (string bar in new[] { "Project Add-in", "Tools" })
			{
				// Each button opens one form bound to the host app. Clicking Cancel and pumping
				// messages with DoEvents closes the form before the next button is tried.
				Button(app, bar).Execute();
				frmProjectAddIn form = System.Windows.Forms.Application.OpenForms.OfType<frmProjectAddIn>().Single();
				Assert.Same(app, form.AppInstance);
				form.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == "Cancel").PerformClick();
				System.Windows.Forms.Application.DoEvents();
				Assert.Empty(System.Windows.Forms.Application.OpenForms.OfType<frmProjectAddIn>());
			}

			addIn.OnBeginShutdown(ref custom);
			addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
			// After disconnection the Tools bar is empty and the custom bar is gone, so looking it
			// up throws ArgumentException.
			Assert.Equal(0, app.CommandBars["Tools"].Controls.Count);
			Assert.Throws<ArgumentException>(() => app.CommandBars["Project Add-in"]);
		}
	}
}
