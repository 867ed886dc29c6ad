/*
 * Shows part of one of four char sets as an enlarged bitmap. The constructor sizes the scroll bar
 * from Proj.Chars1.Count and builds the first image. Changing the set number, Material Vision or
 * scroll position rebuilds the image through MakeImage and repaints it. The Paint handler draws
 * the image at twice its size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CharPadGlaze
{
	/// <summary>
	/// Shows one of the four merged char sets at a time, 16 chars a row, scaled 2x.
	/// </summary>
	public class Form_CharSetViewer : System.Windows.Forms.Form
	{
		private const int CharsWide = 16;
		private const int RowsShown = 16;

		private System.Windows.Forms.Label lab_Set;
		private System.Windows.Forms.NumericUpDown num_Set;
		private System.Windows.Forms.CheckBox chk_MatVision;
		private System.Windows.Forms.PictureBox pbx_Chars;
		private System.Windows.Forms.VScrollBar scrollBarRows;

		private CPG_Project Proj;
		private CPG_Renderer Rend;
		private Bitmap Image;

		public Form_CharSetViewer(CPG_Project proj, CPG_Renderer rend)
		{
			InitializeComponent();

			Proj = proj;
			Rend = rend;

			// The scroll bar is only needed when the set has more rows than fit.
			int rows = (Proj == null) ? 0 : (Proj.Chars1.Count + CharsWide - 1) / CharsWide;
			// Example: 300 chars make (300 + 15) / 16 = 19 rows, so the bar runs 0 to 3, each step
			// one row, since LargeChange is 1.
			scrollBarRows.Maximum = Math.Max(0, rows - RowsShown);
			scrollBarRows.Enabled = rows > RowsShown;

			MakeImage();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lab_Set = new System.Windows.Forms.Label();
			this.num_Set = new System.Windows.Forms.NumericUpDown();
			this.chk_MatVision = new System.Windows.Forms.CheckBox();
			this.pbx_Chars = new System.Windows.Forms.PictureBox();
			this.scrollBarRows = new System.Windows.Forms.VScrollBar();
			((System.ComponentModel.ISupportInitialize)(this.num_Set)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pbx_Chars)).BeginInit();
			this.SuspendLayout();
			// 
			// lab_Set
			// 
			this.lab_Set.AutoSize = true;
			this.lab_Set.Location = new System.Drawing.Point(5, 10);
			this.lab_Set.Name = "lab_Set";
			this.lab_Set.Text = "Character Set :";
			// 
			// num_Set
			// 
			this.num_Set.Location = new System.Drawing.Point(90, 7);
			this.num_Set.Maximum = 4;
			this.num_Set.Minimum = 1;
			this.num_Set.Name = "num_Set";
			this.num_Set.Size = new System.Drawing.Size(45, 20);
			this.num_Set.Value = 1;
			this.num_Set.ValueChanged += new System.EventHandler(this.Setting_Changed);
			// 
			// chk_MatVision
			// 
			this.chk_MatVision.AutoSize = true;
			this.chk_MatVision.Location = new System.Drawing.Point(150, 8);
			this.chk_MatVision.Name = "chk_MatVision";
			this.chk_MatVision.Text = "Material Vision";
			this.chk_MatVision.CheckedChanged += new System.EventHandler(this.Setting_Changed);
			// 
			// pbx_Chars
			// 
			this.pbx_Chars.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.pbx_Chars.Location = new System.Drawing.Point(5, 35);
			this.pbx_Chars.Name = "pbx_Chars";
			this.pbx_Chars.Size = new System.Drawing.Size(CharsWide * 16, RowsShown * 16);
			this.pbx_Chars.Paint += new System.Windows.Forms.PaintEventHandler(this.pbx_Chars_Paint);
			// 
			// scrollBarRows
			// 
			this.scrollBarRows.LargeChange = 1;
			this.scrollBarRows.Location = new System.Drawing.Point(CharsWide * 16 + 5, 35);
			this.scrollBarRows.Name = "scrollBarRows";
			this.scrollBarRows.Size = new System.Drawing.Size(16, RowsShown * 16);
			this.scrollBarRows.ValueChanged += new System.EventHandler(this.Setting_Changed);
			// 
			// Form_CharSetViewer
			// 
			this.ClientSize = new System.Drawing.Size(CharsWide * 16 + 26, RowsShown * 16 + 40);
			this.Controls.Add(this.lab_Set);
			this.Controls.Add(this.num_Set);
			this.Controls.Add(this.chk_MatVision);
			this.Controls.Add(this.pbx_Chars);
			this.Controls.Add(this.scrollBarRows);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form_CharSetViewer";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Inspect Character Sets";
			((System.ComponentModel.ISupportInitialize)(this.num_Set)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pbx_Chars)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private void MakeImage()
		{
			// Set numbers 1 to 4 become indexes 0 to 3; the scroll value is the first row drawn.
			Image = Rend.DrawCharsetRegion(Proj, (int)num_Set.Value - 1, CharsWide, RowsShown,
											scrollBarRows.Value, chk_MatVision.Checked);
		}

		private void Setting_Changed(object sender, System.EventArgs e)
		{
			MakeImage();
			pbx_Chars.Refresh();
		}

		private void pbx_Chars_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(Image == null)
			{
				return;
			}

			e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			e.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
			e.Graphics.DrawImage(Image, 0, 0, Image.Width * 2, Image.Height * 2);
		}
	}
}
