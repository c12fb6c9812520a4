using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Cyravia
{
	/// <summary>
	/// Small window holding debug lines. AppendText may be called from any thread, also before
	/// the window has a handle. Closing the window by the user only hides it.
	/// </summary>
	public class DebugForm : Form
	{
		private System.Windows.Forms.TextBox textBoxDebug;

		private readonly object appendLock = new object();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DebugForm()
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
		/// Appends the line and a newline. Without a handle the text is added to the Text property,
		/// which does not create a handle on the calling thread.
		/// </summary>
		public void AppendText(string line)
		{
			string text = line + Environment.NewLine;
			lock (this.appendLock)
			{
				if (this.IsHandleCreated && this.InvokeRequired)
				{
					try
					{
						this.BeginInvoke(new Action<string>(this.AppendOnUiThread), text);
					}
					catch (InvalidOperationException)
					{
						// The handle was destroyed meanwhile; the line is dropped.
					}
				}
				else if (this.IsHandleCreated)
				{
					this.AppendOnUiThread(text);
				}
				else
				{
					this.textBoxDebug.Text = this.textBoxDebug.Text + text;
				}
			}
		}

		private void AppendOnUiThread(string text)
		{
			lock (this.appendLock)
			{
				this.textBoxDebug.AppendText(text);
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
			this.textBoxDebug = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// textBoxDebug
			// 
			this.textBoxDebug.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxDebug.Location = new System.Drawing.Point(0, 0);
			this.textBoxDebug.Multiline = true;
			this.textBoxDebug.Name = "textBoxDebug";
			this.textBoxDebug.ReadOnly = true;
			this.textBoxDebug.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxDebug.Size = new System.Drawing.Size(480, 300);
			this.textBoxDebug.TabIndex = 0;
			// 
			// DebugForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 300);
			this.Controls.Add(this.textBoxDebug);
			this.Name = "DebugForm";
			this.ShowInTaskbar = false;
			this.Text = "Debug";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DebugForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void DebugForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				this.Hide();
			}
		}
	}
}
