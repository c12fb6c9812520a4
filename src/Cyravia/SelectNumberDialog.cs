using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Cyravia
{
	/// <summary>
	/// Lets the user pick how many pulse rows each channel shows. Rows come in 0/1 pairs, so the
	/// choices are smallest, smallest + 2, ... up to Util.maxLaserPulses; the largest is preselected.
	/// </summary>
	public class SelectNumberDialog : Form
	{
		private System.Windows.Forms.Label labelNumber;
		private System.Windows.Forms.ComboBox comboBoxNumber;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		private int smallest_;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SelectNumberDialog(int smallest)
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

			this.smallest_ = smallest;
			for (int n = smallest; n <= (int)Util.maxLaserPulses; n += 2)
			{
				this.comboBoxNumber.Items.Add(n);
			}
			if (this.comboBoxNumber.Items.Count > 0)
			{
				this.comboBoxNumber.SelectedIndex = this.comboBoxNumber.Items.Count - 1;
			}
		}

		/// <summary>
		/// The chosen number of rows; the smallest choice when nothing is selected.
		/// </summary>
		public int GetSelectedNumber()
		{
			if (this.comboBoxNumber.SelectedItem == null)
			{
				return this.smallest_;
			}
			return (int)this.comboBoxNumber.SelectedItem;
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
			this.labelNumber = new System.Windows.Forms.Label();
			this.comboBoxNumber = new System.Windows.Forms.ComboBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelNumber
			// 
			this.labelNumber.Location = new System.Drawing.Point(12, 15);
			this.labelNumber.Name = "labelNumber";
			this.labelNumber.Size = new System.Drawing.Size(160, 16);
			this.labelNumber.TabIndex = 0;
			this.labelNumber.Text = "Pulse rows per channel:";
			// 
			// comboBoxNumber
			// 
			this.comboBoxNumber.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxNumber.Location = new System.Drawing.Point(176, 12);
			this.comboBoxNumber.Name = "comboBoxNumber";
			this.comboBoxNumber.Size = new System.Drawing.Size(60, 21);
			this.comboBoxNumber.TabIndex = 1;
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(80, 48);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(161, 48);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			// 
			// SelectNumberDialog
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(248, 83);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.comboBoxNumber);
			this.Controls.Add(this.labelNumber);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectNumberDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Number of Rows";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
