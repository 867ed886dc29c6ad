/*
 * Asks for a folder in a text box that starts at the process's current directory, with OK and
 * Cancel bound to Enter and Escape.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace CharPadGlaze
{
	/// <summary>
	/// Asks for a folder path, starting at the current folder; the caller checks that it exists.
	/// </summary>
	public class Form_DirectorySelect : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lab_Path;
		private System.Windows.Forms.TextBox txt_Path;
		private System.Windows.Forms.Button btn_OK;
		private System.Windows.Forms.Button btn_Cancel;

		public string SelectedPath
		{
			// Raw box text, unchecked: it may be empty or name no folder.
			get { return txt_Path.Text; }
		}

		public Form_DirectorySelect()
		{
			InitializeComponent();
			txt_Path.Text = Directory.GetCurrentDirectory();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lab_Path = new System.Windows.Forms.Label();
			this.txt_Path = new System.Windows.Forms.TextBox();
			this.btn_OK = new System.Windows.Forms.Button();
			this.btn_Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lab_Path
			// 
			this.lab_Path.AutoSize = true;
			this.lab_Path.Location = new System.Drawing.Point(10, 12);
			this.lab_Path.Name = "lab_Path";
			this.lab_Path.Text = "Folder :";
			// 
			// txt_Path
			// 
			this.txt_Path.Location = new System.Drawing.Point(10, 30);
			this.txt_Path.Name = "txt_Path";
			this.txt_Path.Size = new System.Drawing.Size(380, 20);
			// 
			// btn_OK
			// 
			this.btn_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btn_OK.Location = new System.Drawing.Point(234, 62);
			this.btn_OK.Name = "btn_OK";
			this.btn_OK.Size = new System.Drawing.Size(75, 23);
			this.btn_OK.Text = "OK";
			// 
			// btn_Cancel
			// 
			this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btn_Cancel.Location = new System.Drawing.Point(315, 62);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
			this.btn_Cancel.Text = "Cancel";
			// 
			// Form_DirectorySelect
			// 
			this.AcceptButton = this.btn_OK;
			this.CancelButton = this.btn_Cancel;
			this.ClientSize = new System.Drawing.Size(400, 95);
			this.Controls.Add(this.lab_Path);
			this.Controls.Add(this.txt_Path);
			this.Controls.Add(this.btn_OK);
			this.Controls.Add(this.btn_Cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form_DirectorySelect";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Folder";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
