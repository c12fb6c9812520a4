/*
 * Edits two AppConfig paths and shows the control unit from the given Pod. The constructor fills
 * the boxes from the passed paths and the unit label from pod.getLastDevice(). On OK, the click
 * handler writes both trimmed texts through AppConfig setters before the dialog closes with
 * DialogResult.OK. Cancel closes without writing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Cyravia
{
	/// <summary>
	/// Shows and edits the default settings file path and the user log file path, and shows the
	/// connected control unit. OK stores both paths in AppConfig; Cancel stores nothing.
	/// </summary>
	public class SettingsForm : Form
	{
		private System.Windows.Forms.Label labelDefaultFile;
		private System.Windows.Forms.TextBox textBoxDefaultFile;
		private System.Windows.Forms.Label labelUserLogFile;
		private System.Windows.Forms.TextBox textBoxUserLogFile;
		private System.Windows.Forms.Label labelUnitCaption;
		private System.Windows.Forms.Label labelUnit;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SettingsForm(string defaultFilePath, string userLogFilePath, Pod pod)
		{
			//
			// Required for Windows Form Designer support
			//
			bool bInitOk = false;
			try
			{
				InitializeComponent();
				bInitOk = true;
			}
			finally
			{
				if (!bInitOk) { Dispose(true); }
			}

			// A null path shows as an empty box, the same as a path stored empty.
			this.textBoxDefaultFile.Text = defaultFilePath ?? "";
			this.textBoxUserLogFile.Text = userLogFilePath ?? "";

			// Both a null pod and a pod with no last device show the "No control unit connected"
			// text.
			FTDIDevInfo device = (pod != null) ? pod.getLastDevice() : null;
			this.labelUnit.Text = (device != null) ? device.ToString() : "No control unit connected";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.labelDefaultFile = new System.Windows.Forms.Label();
			this.textBoxDefaultFile = new System.Windows.Forms.TextBox();
			this.labelUserLogFile = new System.Windows.Forms.Label();
			this.textBoxUserLogFile = new System.Windows.Forms.TextBox();
			this.labelUnitCaption = new System.Windows.Forms.Label();
			this.labelUnit = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelDefaultFile
			// 
			this.labelDefaultFile.Location = new System.Drawing.Point(12, 12);
			this.labelDefaultFile.Name = "labelDefaultFile";
			this.labelDefaultFile.Size = new System.Drawing.Size(400, 16);
			this.labelDefaultFile.TabIndex = 0;
			this.labelDefaultFile.Text = "Default settings file:";
			// 
			// textBoxDefaultFile
			// 
			this.textBoxDefaultFile.Location = new System.Drawing.Point(12, 30);
			this.textBoxDefaultFile.Name = "textBoxDefaultFile";
			this.textBoxDefaultFile.Size = new System.Drawing.Size(400, 20);
			this.textBoxDefaultFile.TabIndex = 1;
			// 
			// labelUserLogFile
			// 
			this.labelUserLogFile.Location = new System.Drawing.Point(12, 60);
			this.labelUserLogFile.Name = "labelUserLogFile";
			this.labelUserLogFile.Size = new System.Drawing.Size(400, 16);
			this.labelUserLogFile.TabIndex = 2;
			this.labelUserLogFile.Text = "User log file:";
			// 
			// textBoxUserLogFile
			// 
			this.textBoxUserLogFile.Location = new System.Drawing.Point(12, 78);
			this.textBoxUserLogFile.Name = "textBoxUserLogFile";
			this.textBoxUserLogFile.Size = new System.Drawing.Size(400, 20);
			this.textBoxUserLogFile.TabIndex = 3;
			// 
			// labelUnitCaption
			// 
			this.labelUnitCaption.Location = new System.Drawing.Point(12, 108);
			this.labelUnitCaption.Name = "labelUnitCaption";
			this.labelUnitCaption.Size = new System.Drawing.Size(400, 16);
			this.labelUnitCaption.TabIndex = 4;
			this.labelUnitCaption.Text = "Control unit:";
			// 
			// labelUnit
			// 
			this.labelUnit.Location = new System.Drawing.Point(12, 126);
			this.labelUnit.Name = "labelUnit";
			this.labelUnit.Size = new System.Drawing.Size(400, 32);
			this.labelUnit.TabIndex = 5;
			this.labelUnit.Text = "";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(256, 168);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 6;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(337, 168);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 7;
			this.buttonCancel.Text = "Cancel";
			// 
			// SettingsForm
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(424, 203);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.labelUnit);
			this.Controls.Add(this.labelUnitCaption);
			this.Controls.Add(this.textBoxUserLogFile);
			this.Controls.Add(this.labelUserLogFile);
			this.Controls.Add(this.textBoxDefaultFile);
			this.Controls.Add(this.labelDefaultFile);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Settings";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// An emptied box is stored as empty text, which AppConfig's getters read back as null.
		/// Each setter saves the file on its own, so this writes AppConfig.xml twice.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			AppConfig cfg = AppConfig.GetAppConfig();
			cfg.SetDefaultFilePath(this.textBoxDefaultFile.Text.Trim());
			cfg.SetUserLogFilePath(this.textBoxUserLogFile.Text.Trim());
		}
	}
}
