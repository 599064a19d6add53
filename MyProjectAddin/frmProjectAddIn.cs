using System;
using System.Resources;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Office.Core;
using MSProject = Microsoft.Office.Interop.MSProject;
using Extensibility;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;

namespace MyProjectAddin
{
	/// <summary>
	/// Summary description for frmProjectAddIn.
	/// </summary>
	public class frmProjectAddIn : System.Windows.Forms.Form
	{
		/// <summary>
		/// Must be set before OK is clicked, because the click handler reads its Name.
		/// </summary>
		public MSProject.Application AppInstance;

		#region " Windows Form Designer generated code "
		public frmProjectAddIn()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		//Form overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
			// Managed components are disposed only on an explicit Dispose, never on the finalizer
			// path.
			if (disposing)
			{
				if (!(components == null))
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		//Required by the Windows Form Designer
		private System.ComponentModel.IContainer components = null;

		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.
		//Do not modify it using the code editor.
		[System.Diagnostics.DebuggerStepThrough()]private void InitializeComponent()
		{
			this.OKButton = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			//OKButton
			//
			this.OKButton.Location = new System.Drawing.Point(320, 8);
			this.OKButton.Name = "OKButton";
			this.OKButton.TabIndex = 1;
			this.OKButton.Text = "OK";
			//
			//Cancel
			//
			this.Cancel.Location = new System.Drawing.Point(320, 40);
			this.Cancel.Name = "Cancel";
			this.Cancel.TabIndex = 2;
			this.Cancel.Text = "Cancel";
			//
			//frmProjectAddIn
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(400, 222);
			this.Controls.Add(this.Cancel);
			this.Controls.Add(this.OKButton);
			this.Name = "frmProjectAddIn";
			this.Text = "frmProjectAddIn";
			this.ResumeLayout(false);

		}
		internal virtual System.Windows.Forms.Button OKButton
		{
			get
			{
				return _OKButton;
			}
			// Synchronized locks on the instance, so each assignment detaches and reattaches the
			// handler as one step.
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// Detach from the button being replaced first, or it would still run
				// OKButton_Click afterwards.
				if (_OKButton != null)
				{
					_OKButton.Click -= OKButton_Click;
				}

				_OKButton = value;
				// Assigning null leaves the field empty with no handler attached.
				if (_OKButton != null)
				{
					_OKButton.Click += OKButton_Click;
				}
			}
		}
		[System.Runtime.CompilerServices.AccessedThroughPropertyAttribute("Cancel")] private System.Windows.Forms.Button _Cancel;

		internal virtual System.Windows.Forms.Button Cancel
		{
			get
			{
				return _Cancel;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// Same rule as OKButton: unhook the old button before wiring the new one to
				// CancelButton_Click.
				if (_Cancel != null)
				{
					_Cancel.Click -= CancelButton_Click;
				}

				_Cancel = value;
				if (_Cancel != null)
				{
					_Cancel.Click += CancelButton_Click;
				}
			}
		}
		[System.Runtime.CompilerServices.AccessedThroughPropertyAttribute("OKButton")] private System.Windows.Forms.Button _OKButton;
		#endregion

		#region "Controls Events"
		/// <summary>
		///		Handles OK Button's Click event
		/// </summary>
		private void OKButton_Click(object sender, System.EventArgs e)
		{
			//For this example, there is a MessageBox showing OK button clicked.
			Interaction.MsgBox(AppInstance.Name + " AddIn operation on click.", MsgBoxStyle.OkOnly, "My Project Add-In");
		}

		/// <summary>
		///		Handles Cancel Button's Click event
		/// </summary>
		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#endregion
	}
}
