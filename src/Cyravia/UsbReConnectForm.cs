using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Cyravia
{
	/// <summary>
	/// Tells the user that the USB connection to the control unit is lost. Retry returns
	/// DialogResult.Retry, Cancel returns DialogResult.Cancel. The caller may show the same
	/// instance again after each failed attempt.
	/// </summary>
	public class UsbReConnectForm : Form
	{
		private System.Windows.Forms.Label labelMessage;
		private System.Windows.Forms.Button buttonRetry;
		private System.Windows.Forms.Button buttonCancel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public UsbReConnectForm()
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
			this.labelMessage = new System.Windows.Forms.Label();
			this.buttonRetry = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelMessage
			// 
			this.labelMessage.Location = new System.Drawing.Point(12, 12);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(316, 48);
			this.labelMessage.TabIndex = 0;
			this.labelMessage.Text = "The USB connection to the control unit is lost.\r\n" +
				"Reconnect the control unit and press Retry, or press Cancel.";
			// 
			// buttonRetry
			// 
			this.buttonRetry.DialogResult = System.Windows.Forms.DialogResult.Retry;
			this.buttonRetry.Location = new System.Drawing.Point(172, 68);
			this.buttonRetry.Name = "buttonRetry";
			this.buttonRetry.Size = new System.Drawing.Size(75, 23);
			this.buttonRetry.TabIndex = 1;
			this.buttonRetry.Text = "Retry";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(253, 68);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			// 
			// UsbReConnectForm
			// 
			this.AcceptButton = this.buttonRetry;
			this.CancelButton = this.buttonCancel;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(340, 103);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonRetry);
			this.Controls.Add(this.labelMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UsbReConnectForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "USB Connection Lost";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
