/*
 * Builds a fixed dialog that shows Form_Main.AppName centred above an OK button, which Enter
 * presses as the AcceptButton.
 */
using System;
using System.Windows.Forms;

namespace CharPadGlaze
{
	/// <summary>
	/// Names the program, with an OK button.
	/// </summary>
	public class Form_About : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lab_AppName;
		private System.Windows.Forms.Button btn_OK;

		public Form_About()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lab_AppName = new System.Windows.Forms.Label();
			this.btn_OK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lab_AppName
			// 
			this.lab_AppName.Location = new System.Drawing.Point(10, 15);
			this.lab_AppName.Name = "lab_AppName";
			this.lab_AppName.Size = new System.Drawing.Size(260, 20);
			this.lab_AppName.Text = Form_Main.AppName;
			this.lab_AppName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// btn_OK
			// 
			this.btn_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btn_OK.Location = new System.Drawing.Point(102, 50);
			this.btn_OK.Name = "btn_OK";
			this.btn_OK.Size = new System.Drawing.Size(75, 23);
			this.btn_OK.Text = "OK";
			// 
			// Form_About
			// 
			this.AcceptButton = this.btn_OK;
			this.ClientSize = new System.Drawing.Size(280, 85);
			this.Controls.Add(this.lab_AppName);
			this.Controls.Add(this.btn_OK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form_About";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About " + Form_Main.AppName;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
