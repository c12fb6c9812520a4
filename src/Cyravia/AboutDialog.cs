/*
 * Shows a fixed information window with labels and a clickable address. Clicking the link hands
 * that address to Process.Start, and any failure ends in a message box or is dropped.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Cyravia {
	/// <summary>
	/// Summary description for AboutDialog.
	/// </summary>
	public class AboutDialog : Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
        private System.Windows.Forms.LinkLabel linkLabel1;
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AboutDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			bool bInitOk = false;
			// If InitializeComponent throws, the finally block disposes the partly built form
			// before the exception leaves the constructor.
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutDialog));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(20, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(192, 24);
			this.label1.TabIndex = 0;
			this.label1.Text = "ZENNOTRA Control Version 5.1";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(20, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(160, 24);
			this.label2.TabIndex = 1;
			this.label2.Text = "Copyright © Valvilor Ltd.";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(20, 104);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(320, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "More information available in User Manual and Internet";
			this.label3.Click += new System.EventHandler(this.label3_Click);
			// 
			// linkLabel1
			// 
			this.linkLabel1.Location = new System.Drawing.Point(24, 72);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(100, 23);
			this.linkLabel1.TabIndex = 3;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "www.valvilor.example";
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkValvilorClicked);
			// 
			// AboutDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(360, 142);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "AboutDialog";
			this.Text = "About ZENNOTRA";
			this.Load += new System.EventHandler(this.AboutDialog_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void AboutDialog_Load(object sender, EventArgs e) {
        
		}

		private void label3_Click(object sender, EventArgs e)
		{
		}

		private void linkValvilorClicked(object sender, LinkLabelLinkClickedEventArgs e) {
        
			try {
				Process.Start("http://www.valvilor.example");
			}
			catch (Win32Exception win32Exception) {
				// Only a Win32Exception with this exact ErrorCode shows its message. Any other
				// Win32Exception ends the handler with nothing shown.
				if (win32Exception.ErrorCode == -2147467259) {
					MessageBox.Show(win32Exception.Message);
				}
			}
			catch (Exception exc) {
				MessageBox.Show(exc.Message);
			}
		}
	}
}
