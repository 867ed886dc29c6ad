/*
 * Builds a preview of two character-map projects merged into one and exports the result. The user
 * opens a foreground and a background project. Each one is tried against four file loaders, newest
 * format first. A build checks that the two projects are compatible and merges them into a glaze
 * project. The renderer draws that project into a bitmap, and the picture box scales it on screen.
 * The projects, the merged result, the bitmap and the last mouse position are all form fields.
 * Nothing can be drawn, inspected or exported until a build has succeeded, and UpdateForm keeps
 * the menus and scroll ranges in step with that state.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.IO;

using Nordevan;
using Nordevan.Chars;

namespace CharPadGlaze
{
	/// <summary>
	/// Main window. Every control event ends in one of three places: a rebuild of the bitmap
	/// through MakeImage, a repaint only, or a refresh of menu state through UpdateForm.
	/// </summary>
	public class Form_Main : System.Windows.Forms.Form
	{
		public const	string	AppName = "CharPad Glaze";

		private System.Windows.Forms.Label lab_ProjBG;
		private System.Windows.Forms.Label lab_ProjFG;
		private System.Windows.Forms.PictureBox pbx_Main;
		private System.Windows.Forms.HScrollBar scrollBarBG;
		private System.Windows.Forms.HScrollBar scrollBarFG;
		private System.Windows.Forms.OpenFileDialog dlg_ImportProject;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem mnu_File;
		private System.Windows.Forms.ToolStripMenuItem mnu_ProjectOpenBG;
		private System.Windows.Forms.ToolStripMenuItem mnu_ProjectOpenFG;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripMenuItem mnu_BinaryExportAll;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripMenuItem mnu_Exit;
		private System.Windows.Forms.ToolStripMenuItem mnu_Tools;
		private System.Windows.Forms.ToolStripMenuItem mnu_Build;
		private System.Windows.Forms.ToolStripMenuItem mnu_InspectChars;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton btn_ProjectOpenBG;
		private System.Windows.Forms.ToolStripButton btn_ProjectOpenFG;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton btn_Build;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripButton btn_InspectChars;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private System.Windows.Forms.ToolStripButton btn_Grid;
		private System.Windows.Forms.ToolStripButton btn_Blur;
		private System.Windows.Forms.ToolStripButton btn_Shades;
		private System.Windows.Forms.ToolStripMenuItem mnu_Help;
		private System.Windows.Forms.ToolStripMenuItem mnu_About;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
		private System.Windows.Forms.ToolStripButton btn_ShowFG;
		private System.Windows.Forms.ToolStripButton btn_ShowBG;
		private System.Windows.Forms.TrackBar trackBar1;
		private System.Windows.Forms.ToolStripMenuItem mnu_UserManual;
		private System.Windows.Forms.ToolStripMenuItem mnu_Donate;
		private System.Windows.Forms.ToolStripMenuItem mnu_Website;
		private System.Windows.Forms.ToolStripMenuItem mnu_TextExport;
		private System.Windows.Forms.SaveFileDialog dlg_ExportText;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Loaded source projects. Each stays null until its loader succeeds, and both must be set
		/// before a build is allowed.
		/// </summary>
		private	CP_Project		ProjBG;
		private	CP_Project		ProjFG;
		/// <summary>
		/// Merged project made by MakeGlazeProject. It stays null until the first successful build,
		/// and a failed build leaves the earlier one in place.
		/// </summary>
		private	CPG_Project		ProjGlaze;
		private	CPG_Renderer	Rend;

		/// <summary>
		/// Colour manager given to the renderer at construction, so every image the renderer makes
		/// uses this same instance.
		/// </summary>
		private	SOLDENIA_ColourManagerARGB	Coma;
		/// <summary>
		/// Bitmap shown by the picture box. MakeImage disposes it and replaces it, and it is null
		/// when the renderer returns nothing.
		/// </summary>
		private	Bitmap	Image;
		/// <summary>
		/// Last mouse X seen over the picture box. It is updated on every move, so a drag is
		/// measured from the previous event.
		/// </summary>
		private	Int32		Px;

		// ************************************************************************
		//    Construct / Dispose
		// ************************************************************************

		public Form_Main()
		{
			// Controls must exist before UpdateForm runs at the end of the constructor, because
			// UpdateForm sets their Enabled state.
			InitializeComponent();

			// Set up colour manager for anti-aliasing.
			Coma = new SOLDENIA_ColourManagerARGB();

			// Init renderer.
			Rend = new CPG_Renderer(Coma);

			// Create the image.
			Image = new Bitmap(640, 400, PixelFormat.Format32bppArgb);

			// Both projects start empty, so a build is refused until the user opens one of each.
			ProjBG = ProjFG = null;

			// ProjGlaze is still null here, so this disables export and character inspection at
			// startup.
			UpdateForm();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_Main));
			this.lab_ProjBG = new System.Windows.Forms.Label();
			this.lab_ProjFG = new System.Windows.Forms.Label();
			this.pbx_Main = new System.Windows.Forms.PictureBox();
			this.scrollBarBG = new System.Windows.Forms.HScrollBar();
			this.scrollBarFG = new System.Windows.Forms.HScrollBar();
			this.dlg_ImportProject = new System.Windows.Forms.OpenFileDialog();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.mnu_File = new System.Windows.Forms.ToolStripMenuItem();
			this.mnu_ProjectOpenFG = new System.Windows.Forms.ToolStripMenuItem();
			this.mnu_ProjectOpenBG = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.mnu_BinaryExportAll = new System.Windows.Forms.ToolStripMenuItem();
			this.mnu_TextExport = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.mnu_Exit = new System.Windows.Forms.ToolStripMenuItem();
			this.mnu_Tools = new System.Windows.Forms.ToolStripMenuItem();
			this.mnu_Build = new System.Windows.Forms.ToolStripMenuItem();
			this.mnu_InspectChars = new System.Windows.Forms.ToolStripMenuItem();
			this.mnu_Help = new System.Windows.Forms.ToolStripMenuItem();
			this.mnu_About = new System.Windows.Forms.ToolStripMenuItem();
			this.mnu_UserManual = new System.Windows.Forms.ToolStripMenuItem();
			this.mnu_Website = new System.Windows.Forms.ToolStripMenuItem();
			this.mnu_Donate = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.btn_ProjectOpenFG = new System.Windows.Forms.ToolStripButton();
			this.btn_ProjectOpenBG = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.btn_Build = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.btn_InspectChars = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.btn_Grid = new System.Windows.Forms.ToolStripButton();
			this.btn_Blur = new System.Windows.Forms.ToolStripButton();
			this.btn_Shades = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.btn_ShowBG = new System.Windows.Forms.ToolStripButton();
			this.btn_ShowFG = new System.Windows.Forms.ToolStripButton();
			this.trackBar1 = new System.Windows.Forms.TrackBar();
			this.dlg_ExportText = new System.Windows.Forms.SaveFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.pbx_Main)).BeginInit();
			this.menuStrip1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
			this.SuspendLayout();
			// 
			// lab_ProjBG
			// 
			this.lab_ProjBG.AutoSize = true;
			this.lab_ProjBG.Location = new System.Drawing.Point(5, 60);
			this.lab_ProjBG.Name = "lab_ProjBG";
			this.lab_ProjBG.Size = new System.Drawing.Size(136, 13);
			this.lab_ProjBG.TabIndex = 18;
			this.lab_ProjBG.Text = "Background Project : None";
			// 
			// lab_ProjFG
			// 
			this.lab_ProjFG.AutoSize = true;
			this.lab_ProjFG.Location = new System.Drawing.Point(5, 75);
			this.lab_ProjFG.Name = "lab_ProjFG";
			this.lab_ProjFG.Size = new System.Drawing.Size(132, 13);
			this.lab_ProjFG.TabIndex = 17;
			this.lab_ProjFG.Text = "Foreground Project : None";
			// 
			// pbx_Main
			// 
			this.pbx_Main.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.pbx_Main.Cursor = System.Windows.Forms.Cursors.SizeWE;
			this.pbx_Main.Location = new System.Drawing.Point(5, 100);
			this.pbx_Main.Name = "pbx_Main";
			this.pbx_Main.Size = new System.Drawing.Size(640, 400);
			this.pbx_Main.TabIndex = 13;
			this.pbx_Main.TabStop = false;
			this.pbx_Main.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbx_Main_MouseMove);
			this.pbx_Main.Paint += new System.Windows.Forms.PaintEventHandler(this.pbx_Main_Paint);
			// 
			// scrollBarBG
			// 
			this.scrollBarBG.LargeChange = 1;
			this.scrollBarBG.Location = new System.Drawing.Point(5, 520);
			this.scrollBarBG.Name = "scrollBarBG";
			this.scrollBarBG.Size = new System.Drawing.Size(640, 16);
			this.scrollBarBG.TabIndex = 15;
			this.scrollBarBG.ValueChanged += new System.EventHandler(this.scrollBarBG_ValueChanged);
			// 
			// scrollBarFG
			// 
			this.scrollBarFG.LargeChange = 1;
			this.scrollBarFG.Location = new System.Drawing.Point(5, 500);
			this.scrollBarFG.Name = "scrollBarFG";
			this.scrollBarFG.Size = new System.Drawing.Size(640, 16);
			this.scrollBarFG.TabIndex = 14;
			this.scrollBarFG.ValueChanged += new System.EventHandler(this.scrollBarFG_ValueChanged);
			// 
			// dlg_ImportProject
			// 
			this.dlg_ImportProject.AutoUpgradeEnabled = false;
			this.dlg_ImportProject.DefaultExt = "ctm";
			this.dlg_ImportProject.Filter = "CharPad Project Files (*.ctm)|*.ctm";
			this.dlg_ImportProject.Title = "Import Project";
			// 
			// menuStrip1
			// 
			this.menuStrip1.ImageScalingSize = new System.Drawing.Size(18, 18);
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnu_File,
            this.mnu_Tools,
            this.mnu_Help});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.menuStrip1.Size = new System.Drawing.Size(648, 24);
			this.menuStrip1.TabIndex = 20;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// mnu_File
			// 
			this.mnu_File.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnu_ProjectOpenFG,
            this.mnu_ProjectOpenBG,
            this.toolStripSeparator3,
            this.mnu_BinaryExportAll,
            this.mnu_TextExport,
            this.toolStripSeparator4,
            this.mnu_Exit});
			this.mnu_File.Name = "mnu_File";
			this.mnu_File.Size = new System.Drawing.Size(35, 20);
			this.mnu_File.Text = "File";
			// 
			// mnu_ProjectOpenFG
			// 
			this.mnu_ProjectOpenFG.Image = ((System.Drawing.Image)(resources.GetObject("mnu_ProjectOpenFG.Image")));
			this.mnu_ProjectOpenFG.Name = "mnu_ProjectOpenFG";
			this.mnu_ProjectOpenFG.Size = new System.Drawing.Size(210, 24);
			this.mnu_ProjectOpenFG.Text = "Open Foreground Project...";
			this.mnu_ProjectOpenFG.Click += new System.EventHandler(this.mnu_ProjectOpenFG_Click);
			// 
			// mnu_ProjectOpenBG
			// 
			this.mnu_ProjectOpenBG.Image = ((System.Drawing.Image)(resources.GetObject("mnu_ProjectOpenBG.Image")));
			this.mnu_ProjectOpenBG.Name = "mnu_ProjectOpenBG";
			this.mnu_ProjectOpenBG.Size = new System.Drawing.Size(210, 24);
			this.mnu_ProjectOpenBG.Text = "Open Background Project...";
			this.mnu_ProjectOpenBG.Click += new System.EventHandler(this.mnu_ProjectOpenBG_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(207, 6);
			// 
			// mnu_BinaryExportAll
			// 
			this.mnu_BinaryExportAll.Name = "mnu_BinaryExportAll";
			this.mnu_BinaryExportAll.Size = new System.Drawing.Size(210, 24);
			this.mnu_BinaryExportAll.Text = "Export Binaries...";
			this.mnu_BinaryExportAll.Click += new System.EventHandler(this.mnu_BinaryExportAll_Click);
			// 
			// mnu_TextExport
			// 
			this.mnu_TextExport.Name = "mnu_TextExport";
			this.mnu_TextExport.Size = new System.Drawing.Size(210, 24);
			this.mnu_TextExport.Text = "Export Text/Assembly...";
			this.mnu_TextExport.Click += new System.EventHandler(this.mnu_TextExport_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(207, 6);
			// 
			// mnu_Exit
			// 
			this.mnu_Exit.Name = "mnu_Exit";
			this.mnu_Exit.Size = new System.Drawing.Size(210, 24);
			this.mnu_Exit.Text = "Exit";
			this.mnu_Exit.Click += new System.EventHandler(this.mnu_Exit_Click);
			// 
			// mnu_Tools
			// 
			this.mnu_Tools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnu_Build,
            this.mnu_InspectChars});
			this.mnu_Tools.Name = "mnu_Tools";
			this.mnu_Tools.Size = new System.Drawing.Size(44, 20);
			this.mnu_Tools.Text = "Tools";
			// 
			// mnu_Build
			// 
			this.mnu_Build.Image = ((System.Drawing.Image)(resources.GetObject("mnu_Build.Image")));
			this.mnu_Build.Name = "mnu_Build";
			this.mnu_Build.Size = new System.Drawing.Size(197, 22);
			this.mnu_Build.Text = "Build and Show...";
			this.mnu_Build.Click += new System.EventHandler(this.mnu_Build_Click);
			// 
			// mnu_InspectChars
			// 
			this.mnu_InspectChars.Image = ((System.Drawing.Image)(resources.GetObject("mnu_InspectChars.Image")));
			this.mnu_InspectChars.Name = "mnu_InspectChars";
			this.mnu_InspectChars.Size = new System.Drawing.Size(197, 22);
			this.mnu_InspectChars.Text = "Inspect Character Sets...";
			this.mnu_InspectChars.Click += new System.EventHandler(this.mnu_InspectChars_Click);
			// 
			// mnu_Help
			// 
			this.mnu_Help.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnu_About,
            this.mnu_UserManual,
            this.mnu_Website,
            this.mnu_Donate});
			this.mnu_Help.Name = "mnu_Help";
			this.mnu_Help.Size = new System.Drawing.Size(40, 20);
			this.mnu_Help.Text = "Help";
			// 
			// mnu_About
			// 
			this.mnu_About.Image = ((System.Drawing.Image)(resources.GetObject("mnu_About.Image")));
			this.mnu_About.Name = "mnu_About";
			this.mnu_About.Size = new System.Drawing.Size(205, 22);
			this.mnu_About.Text = "About...";
			this.mnu_About.Click += new System.EventHandler(this.mnu_About_Click);
			// 
			// mnu_UserManual
			// 
			this.mnu_UserManual.Name = "mnu_UserManual";
			this.mnu_UserManual.Size = new System.Drawing.Size(205, 22);
			this.mnu_UserManual.Text = "User Manual...";
			this.mnu_UserManual.Click += new System.EventHandler(this.mnu_UserManual_Click);
			// 
			// mnu_Website
			// 
			this.mnu_Website.Name = "mnu_Website";
			this.mnu_Website.Size = new System.Drawing.Size(205, 22);
			this.mnu_Website.Text = "CharPadGlaze Web Page...";
			this.mnu_Website.Click += new System.EventHandler(this.mnu_Website_Click);
			// 
			// mnu_Donate
			// 
			this.mnu_Donate.Name = "mnu_Donate";
			this.mnu_Donate.Size = new System.Drawing.Size(205, 22);
			this.mnu_Donate.Text = "Donate...";
			this.mnu_Donate.Click += new System.EventHandler(this.mnu_Donate_Click);
			// 
			// toolStrip1
			// 
			this.toolStrip1.ImageScalingSize = new System.Drawing.Size(18, 18);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btn_ProjectOpenFG,
            this.btn_ProjectOpenBG,
            this.toolStripSeparator1,
            this.btn_Build,
            this.toolStripSeparator2,
            this.btn_InspectChars,
            this.toolStripSeparator5,
            this.btn_Grid,
            this.btn_Blur,
            this.btn_Shades,
            this.toolStripSeparator6,
            this.btn_ShowBG,
            this.btn_ShowFG});
			this.toolStrip1.Location = new System.Drawing.Point(0, 24);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(648, 25);
			this.toolStrip1.TabIndex = 21;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// btn_ProjectOpenFG
			// 
			this.btn_ProjectOpenFG.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btn_ProjectOpenFG.Image = ((System.Drawing.Image)(resources.GetObject("btn_ProjectOpenFG.Image")));
			this.btn_ProjectOpenFG.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btn_ProjectOpenFG.Name = "btn_ProjectOpenFG";
			this.btn_ProjectOpenFG.Size = new System.Drawing.Size(23, 22);
			this.btn_ProjectOpenFG.Text = "Open Foreground Project...";
			this.btn_ProjectOpenFG.Click += new System.EventHandler(this.mnu_ProjectOpenFG_Click);
			// 
			// btn_ProjectOpenBG
			// 
			this.btn_ProjectOpenBG.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btn_ProjectOpenBG.Image = ((System.Drawing.Image)(resources.GetObject("btn_ProjectOpenBG.Image")));
			this.btn_ProjectOpenBG.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btn_ProjectOpenBG.Name = "btn_ProjectOpenBG";
			this.btn_ProjectOpenBG.Size = new System.Drawing.Size(23, 22);
			this.btn_ProjectOpenBG.Text = "Open Background Project...";
			this.btn_ProjectOpenBG.Click += new System.EventHandler(this.mnu_ProjectOpenBG_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// btn_Build
			// 
			this.btn_Build.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btn_Build.Image = ((System.Drawing.Image)(resources.GetObject("btn_Build.Image")));
			this.btn_Build.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btn_Build.Name = "btn_Build";
			this.btn_Build.Size = new System.Drawing.Size(23, 22);
			this.btn_Build.Text = "Build and Show";
			this.btn_Build.Click += new System.EventHandler(this.mnu_Build_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			// 
			// btn_InspectChars
			// 
			this.btn_InspectChars.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btn_InspectChars.Image = ((System.Drawing.Image)(resources.GetObject("btn_InspectChars.Image")));
			this.btn_InspectChars.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btn_InspectChars.Name = "btn_InspectChars";
			this.btn_InspectChars.Size = new System.Drawing.Size(23, 22);
			this.btn_InspectChars.Text = "Inspect Character Sets...";
			this.btn_InspectChars.Click += new System.EventHandler(this.mnu_InspectChars_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
			// 
			// btn_Grid
			// 
			this.btn_Grid.CheckOnClick = true;
			this.btn_Grid.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btn_Grid.Image = ((System.Drawing.Image)(resources.GetObject("btn_Grid.Image")));
			this.btn_Grid.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btn_Grid.Name = "btn_Grid";
			this.btn_Grid.Size = new System.Drawing.Size(23, 22);
			this.btn_Grid.Text = "Grid (On/Off)";
			this.btn_Grid.Click += new System.EventHandler(this.btn_Grid_Click);
			// 
			// btn_Blur
			// 
			this.btn_Blur.CheckOnClick = true;
			this.btn_Blur.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btn_Blur.Image = ((System.Drawing.Image)(resources.GetObject("btn_Blur.Image")));
			this.btn_Blur.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btn_Blur.Name = "btn_Blur";
			this.btn_Blur.Size = new System.Drawing.Size(23, 22);
			this.btn_Blur.Text = "Blur (On/Off)";
			this.btn_Blur.Click += new System.EventHandler(this.btn_Blur_Click);
			// 
			// btn_Shades
			// 
			this.btn_Shades.CheckOnClick = true;
			this.btn_Shades.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btn_Shades.Image = ((System.Drawing.Image)(resources.GetObject("btn_Shades.Image")));
			this.btn_Shades.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btn_Shades.Name = "btn_Shades";
			this.btn_Shades.Size = new System.Drawing.Size(23, 22);
			this.btn_Shades.Text = "Material Vision (On/Off)";
			this.btn_Shades.Click += new System.EventHandler(this.btn_Shades_Click);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(6, 25);
			// 
			// btn_ShowBG
			// 
			this.btn_ShowBG.Checked = true;
			this.btn_ShowBG.CheckOnClick = true;
			this.btn_ShowBG.CheckState = System.Windows.Forms.CheckState.Checked;
			this.btn_ShowBG.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btn_ShowBG.Image = ((System.Drawing.Image)(resources.GetObject("btn_ShowBG.Image")));
			this.btn_ShowBG.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btn_ShowBG.Name = "btn_ShowBG";
			this.btn_ShowBG.Size = new System.Drawing.Size(23, 22);
			this.btn_ShowBG.Text = "Background Map (Show/Hide)";
			this.btn_ShowBG.Click += new System.EventHandler(this.btn_ShowBG_Click);
			// 
			// btn_ShowFG
			// 
			this.btn_ShowFG.Checked = true;
			this.btn_ShowFG.CheckOnClick = true;
			this.btn_ShowFG.CheckState = System.Windows.Forms.CheckState.Checked;
			this.btn_ShowFG.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btn_ShowFG.Image = ((System.Drawing.Image)(resources.GetObject("btn_ShowFG.Image")));
			this.btn_ShowFG.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btn_ShowFG.Name = "btn_ShowFG";
			this.btn_ShowFG.Size = new System.Drawing.Size(23, 22);
			this.btn_ShowFG.Text = "Foreground Map (Show/Hide)";
			this.btn_ShowFG.Click += new System.EventHandler(this.btn_ShowFG_Click);
			// 
			// trackBar1
			// 
			this.trackBar1.LargeChange = 1;
			this.trackBar1.Location = new System.Drawing.Point(540, 50);
			this.trackBar1.Maximum = 3;
			this.trackBar1.Name = "trackBar1";
			this.trackBar1.Size = new System.Drawing.Size(104, 42);
			this.trackBar1.TabIndex = 22;
			this.trackBar1.TickStyle = System.Windows.Forms.TickStyle.Both;
			this.trackBar1.ValueChanged += new System.EventHandler(this.trackBar1_ValueChanged);
			// 
			// dlg_ExportText
			// 
			this.dlg_ExportText.AutoUpgradeEnabled = false;
			this.dlg_ExportText.DefaultExt = "txt";
			this.dlg_ExportText.Filter = "Text file (*.txt)|*.txt|Assembly file (*.asm)|*.asm";
			this.dlg_ExportText.Title = "Export Text";
			// 
			// Form_Main
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(648, 558);
			this.Controls.Add(this.trackBar1);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.menuStrip1);
			this.Controls.Add(this.lab_ProjBG);
			this.Controls.Add(this.lab_ProjFG);
			this.Controls.Add(this.pbx_Main);
			this.Controls.Add(this.scrollBarBG);
			this.Controls.Add(this.scrollBarFG);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menuStrip1;
			this.MaximizeBox = false;
			this.Name = "Form_Main";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "CharPad Glaze";
			((System.ComponentModel.ISupportInitialize)(this.pbx_Main)).EndInit();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

        }
		#endregion

		/// <summary>
		/// Scales the current bitmap into the 640x400 view and can draw a dashed grid over it. Grid
		/// and blur are applied only here, so toggling them needs a repaint but no rebuild.
		/// </summary>
		private void pbx_Main_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Get pointers to new graphic.
			Graphics	G1 = e.Graphics;
			int	Xx, Yy;
			int	G;

			// MakeImage sets Image to null when the renderer fails, and then nothing is drawn.
			if(Image == null)
			{
				return;
			}

			// Use to turn off double-buffered drawing.
			G1.SmoothingMode		= System.Drawing.Drawing2D.SmoothingMode.None;
			// SourceCopy writes the bitmap's pixels directly instead of blending them with what is
			// already on screen.
			G1.CompositingMode		= System.Drawing.Drawing2D.CompositingMode.SourceCopy;
			G1.CompositingQuality	= System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
			G1.PixelOffsetMode		= System.Drawing.Drawing2D.PixelOffsetMode.Half;

			// Blur picks bilinear filtering. Without it, nearest neighbour keeps each source pixel
			// as a hard-edged block.
			if(btn_Blur.Checked == true)
			{
				G1.InterpolationMode	= System.Drawing.Drawing2D.InterpolationMode.Bilinear;
			}
			else
			{
				G1.InterpolationMode	= System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			}

			// Resize object to visible area.
			G1.DrawImage(Image, 0, 0, 640, 400);
			// Grid spacing in screen pixels. With the 640x400 box this gives 39 vertical lines (16
			// to 624) and 24 horizontal lines (16 to 384).
			G = 16;

			// Grid lines?
			if(btn_Grid.Checked == true)
			{
				// The renderer's grid colour is a packed ARGB value and is cast to Int32 for
				// Color.FromArgb.
				Pen	P = new Pen(Color.FromArgb((Int32)Rend.COLR_GRID1));
				P.DashStyle	= System.Drawing.Drawing2D.DashStyle.Dash;

				// Vertical lines.
				for(Xx = G; Xx < pbx_Main.Width; Xx = Xx + G)
				{
					G1.DrawLine(P, Xx, 0, Xx, pbx_Main.Height);
				}
				// Horizontal lines.
				for(Yy = G; Yy < pbx_Main.Height; Yy = Yy + G)
				{
					G1.DrawLine(P, 0, Yy, pbx_Main.Width, Yy);
				}
				P.Dispose();
			}
		}

		/// <summary>
		/// Redraws the glaze bitmap from the current view settings. These are the track bar level
		/// (0 to 3), both scroll offsets, the foreground and background visibility buttons, and the
		/// material-vision toggle. Returns false when there is no built project or the renderer
		/// gives no image, so callers can skip the repaint.
		/// </summary>
		private bool MakeImage()
		{
			if(ProjGlaze == null)
			{
				return false;
			}

			// Create a Glaze image, releasing the previous one.
			if(Image != null)
			{
				Image.Dispose();
			}
			Image = Rend.DrawScreen_Glaze(ProjGlaze, trackBar1.Value, scrollBarFG.Value, scrollBarBG.Value,
											btn_ShowFG.Checked, btn_ShowBG.Checked, btn_Shades.Checked);

			// Failed?
			if(Image == null)
			{
				return false;
			}

			return true;
		}

		// *************************************************
		//   Menu options.
		// *************************************************

		private void mnu_ProjectOpenFG_Click(object sender, System.EventArgs e)
		{
			// Import a CharPad project file.
			dlg_ImportProject.Title	= "Open Foreground Project...";
			if(dlg_ImportProject.ShowDialog(this) == DialogResult.OK)
			{
				// Every attempt below overwrites ProjFG, so it ends as the first non-null result
				// or null.
				String	FileName;

				FileName	= dlg_ImportProject.FileName;

				// Try to load. First in the latest format, CTM7, then CTM6, CTM5 then CTM4.
				ProjFG	= CP_FileIO_CTM7.Load(FileName);
				// Null from a loader means that loader did not accept the file, so the next older
				// format is tried.
				if(ProjFG == null)
				{
					ProjFG	= CP_FileIO_CTM6.Load(FileName);
					if(ProjFG == null)
					{
						ProjFG	= CP_FileIO_CTM5.Load(FileName);
						if(ProjFG == null)
						{
							ProjFG	= CP_FileIO_CTM4.Load(FileName);
							if(ProjFG == null)
							{
								MessageBox.Show("There was a problem loading the project.",
										AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
								return;
							}
						}
					}
				}

				lab_ProjFG.Text = "FG Project : " + Path.GetFileName(FileName);
				// Loading does not rebuild ProjGlaze: the preview keeps showing the last build
				// until Build is used. This call updates the foreground scroll range for the new
				// map.
				UpdateForm();
			}
		}

		private void mnu_ProjectOpenBG_Click(object sender, System.EventArgs e)
		{
			// Import a CharPad project file.
			dlg_ImportProject.Title	= "Open Background Project...";
			if(dlg_ImportProject.ShowDialog(this) == DialogResult.OK)
			{
				String	FileName;

				FileName	= dlg_ImportProject.FileName;

				// Try to load. First in the latest format, CTM7, then CTM6, CTM5 then CTM4.
				ProjBG	= CP_FileIO_CTM7.Load(FileName);
				if(ProjBG == null)
				{
					ProjBG	= CP_FileIO_CTM6.Load(FileName);
					if(ProjBG == null)
					{
						ProjBG	= CP_FileIO_CTM5.Load(FileName);
						if(ProjBG == null)
						{
							ProjBG	= CP_FileIO_CTM4.Load(FileName);
							if(ProjBG == null)
							{
								MessageBox.Show("There was a problem loading the project.",
										AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
								return;
							}
						}
					}
				}

				// Same cascade and label update as the foreground loader, applied to the
				// background project.
				lab_ProjBG.Text = "BG Project : " + Path.GetFileName(FileName);
				UpdateForm();
			}
		}

		/// <summary>
		/// Writes the merged project's binaries into a folder the user picks. A set of more than
		/// 256 characters only triggers a warning; the export still goes ahead.
		/// </summary>
		private void mnu_BinaryExportAll_Click(object sender, EventArgs e)
		{
			if(ProjGlaze == null)
			{
				return;
			}

			// Map cells are exported as 8-bit values, so a count of 257 or more cannot be fully
			// indexed.
			if(ProjGlaze.Chars1.Count > 256)
			{
				string	Msg;
				Msg =	"Warning: Your project contains more than 256 character images per set." +
						"\r\n\r\nMap data is exported in an 8-bit format and therefore can only reference up to 256 character images." +
						"\r\n\r\nYou may proceed but be aware that some written values could be clipped.";
				MessageBox.Show(Msg, AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			// Prompt for folder.
			using(Form_DirectorySelect	DIRsel = new Form_DirectorySelect())
			{
				if(DIRsel.ShowDialog() == DialogResult.OK)
				{
					// This local named Path hides System.IO.Path inside this block.
					string	Path = DIRsel.SelectedPath;

					// Make sure it exists.
					if(!Directory.Exists(Path))
					{
						MessageBox.Show("The selected path does not exist.",
											AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}

					// Save.
					ProjGlaze.SaveBinaries(Path);
				}
			}
		}

		/// <summary>
		/// Saves the merged project as text, after the same 256-character warning as the binary
		/// export. The user picks .txt or .asm in the dialog.
		/// </summary>
		private void mnu_TextExport_Click(object sender, System.EventArgs e)
		{
			if(ProjGlaze == null)
			{
				return;
			}

			if(ProjGlaze.Chars1.Count > 256)
			{
				string	Msg;
				Msg =	"Warning: Your project contains more than 256 character images per set." +
						"\r\n\r\nMap data is exported in an 8-bit format and therefore can only reference up to 256 character images." +
						"\r\n\r\nYou may proceed but be aware that some written values could be clipped.";
				MessageBox.Show(Msg, AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			dlg_ExportText.FileName	= "CharPadGlaze - Assembly";
			if(dlg_ExportText.ShowDialog() == DialogResult.OK)
			{
				// SaveProject reports failure through its return value, and this call shows it as
				// an error box.
				if(!CPG_FileIO_Text.SaveProject(ProjGlaze, dlg_ExportText.FileName))
				{
					MessageBox.Show("There was a problem creating the file.",
										AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// On a successful build, both layers are made visible, the image is redrawn and shown, and
		/// the scroll bars go back to 0. Setting a value that actually changes fires its
		/// ValueChanged handler, which rebuilds the image again. UpdateForm runs even when the
		/// build fails, so the menus match whichever ProjGlaze now exists.
		/// </summary>
		private void mnu_Build_Click(object sender, System.EventArgs e)
		{
			if(MakeGlazeProject() == true)
			{
				btn_ShowBG.Checked	= true;
				btn_ShowFG.Checked	= true;
				MakeImage();
				pbx_Main.Refresh();
				scrollBarFG.Value	= 0;
				scrollBarBG.Value	= 0;
			}

			UpdateForm();
		}

		/// <summary>
		/// Rejects the pair before merging if a project is missing, if either uses tiles, if their
		/// display modes differ, or if either does not use per-char colouring. Each rejection shows
		/// its own message and returns false.
		/// </summary>
		private bool MakeGlazeProject()
		{
			// Do some sanity checks on the two CharPad projects.
			if(ProjBG == null)
			{
				MessageBox.Show("Build failed.\r\n\r\nNo background project loaded.",
									AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			if(ProjFG == null)
			{
				MessageBox.Show("Build failed.\r\n\r\nNo foreground project loaded.",
									AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			// Tile check.
			if((ProjFG.Tiles != null) || (ProjBG.Tiles != null))
			{
				MessageBox.Show("Build failed.\r\n\r\nProjects with tiles cannot be used.",
									AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			// If any of the mode settings conflict, warn user.
			if(ProjFG.Settings.DisplayMode != ProjBG.Settings.DisplayMode)
			{
				MessageBox.Show("Build failed.\r\n\r\nProject's video mode settings do not match.",
									AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			if(ProjFG.Settings.ColouringMethod != ColouringMethods.PerChar
				||
				ProjBG.Settings.ColouringMethod != ColouringMethods.PerChar)
			{
				MessageBox.Show("Build failed.\r\n\r\nProject's must use 'per-char' colouring.",
									AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			// Create the Glazed project; it replaces the current one only when the merge succeeds.
			CPG_Project	Glaze	= new CPG_Project();
			if(Glaze.MakeFromCharPadProjects(ProjFG, ProjBG) == true)
			{
				ProjGlaze	= Glaze;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Scrolling only changes the offset passed to the renderer, so the bitmap must be rebuilt
		/// before the repaint.
		/// </summary>
		private void scrollBarFG_ValueChanged(object sender, System.EventArgs e)
		{
			if(MakeImage())
			{
				pbx_Main.Refresh();
			}
		}

		private void scrollBarBG_ValueChanged(object sender, System.EventArgs e)
		{
			if(MakeImage())
			{
				pbx_Main.Refresh();
			}
		}

		/// <summary>
		/// Grid and blur are read in pbx_Main_Paint alone, so a repaint is enough.
		/// </summary>
		private void btn_Grid_Click(object sender, System.EventArgs e)
		{
			pbx_Main.Refresh();
		}

		private void btn_Blur_Click(object sender, System.EventArgs e)
		{
			pbx_Main.Refresh();
		}

		/// <summary>
		/// Shades, layer visibility and the track bar are renderer inputs, so these handlers
		/// rebuild the bitmap before repainting.
		/// </summary>
		private void btn_Shades_Click(object sender, System.EventArgs e)
		{
			MakeImage();
			pbx_Main.Refresh();
		}

		private void mnu_InspectChars_Click(object sender, System.EventArgs e)
		{
			Form_CharSetViewer	CSV;

			// The viewer gets the merged project and the shared renderer. UpdateForm disables this
			// item while ProjGlaze is null.
			CSV	= new Form_CharSetViewer(this.ProjGlaze, this.Rend);
			CSV.ShowDialog(this);
			CSV.Dispose();
		}

		private void btn_ShowFG_Click(object sender, System.EventArgs e)
		{
			MakeImage();
			pbx_Main.Refresh();
		}

		private void btn_ShowBG_Click(object sender, System.EventArgs e)
		{
			MakeImage();
			pbx_Main.Refresh();
		}

		private void trackBar1_ValueChanged(object sender, System.EventArgs e)
		{
			MakeImage();
			pbx_Main.Refresh();
		}

		private void mnu_About_Click(object sender, System.EventArgs e)
		{
			Form_About	ABOUT;

			ABOUT	= new Form_About();
			ABOUT.ShowDialog(this);
			ABOUT.Dispose();
		}

		private void mnu_Exit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		// Drag the display.
		private void pbx_Main_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				int	dX;
				int	N;

				dX	= this.Px - e.X;
				N	= scrollBarFG.Value + dX;
				if(N < 0)
				{
					N	= 0;
				}
				if(N > scrollBarFG.Maximum)
				{
					N	= scrollBarFG.Maximum;
				}

				scrollBarFG.Value	= N;
				this.Px	= e.X;
			}
			else
			{
				// Without a button held, only the position is tracked, so the next drag starts
				// from where the pointer actually is.
				this.Px	= e.X;
			}
		}

		private void mnu_UserManual_Click(object sender, System.EventArgs e)
		{
			String	HTMLpath;
			String	Manual;

			// The manual is looked up in a Help folder beside the executable. Any exception from
			// starting it, such as a missing file, is caught and shown as a warning.
			HTMLpath	= System.Windows.Forms.Application.StartupPath + @"\Help\";
			Manual = HTMLpath + @"Contents.htm";
			try
			{
				System.Diagnostics.Process.Start(Manual);
			}
			catch
			{
				MessageBox.Show("There was a problem accessing the user manual.",
					AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void mnu_Website_Click(object sender, System.EventArgs e)
		{
			String	Web;

			Web = "http://www.retro-tools.example";

			try
			{
				System.Diagnostics.Process.Start(Web);
			}
			catch
			{
				MessageBox.Show("There was a problem accessing the website.",
							AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Opens the same address as the web page item, with the same error handling.
		/// </summary>
		private void mnu_Donate_Click(object sender, System.EventArgs e)
		{
			String	Web;

			Web = "http://www.retro-tools.example";

			try
			{
				System.Diagnostics.Process.Start(Web);
			}
			catch
			{
				MessageBox.Show("There was a problem accessing the website.",
								AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		// *************************************************
		//   Form state.
		// *************************************************

		private void UpdateForm()
		{
			if(ProjGlaze == null)
			{
				mnu_BinaryExportAll.Enabled	= false;
				mnu_TextExport.Enabled		= false;
				mnu_InspectChars.Enabled	= false;
				btn_InspectChars.Enabled	= false;
			}
			else
			{
				mnu_BinaryExportAll.Enabled	= true;
				mnu_TextExport.Enabled		= true;
				mnu_InspectChars.Enabled	= true;
				btn_InspectChars.Enabled	= true;
			}

			if((ProjFG != null) && (ProjFG.Map != null))
			{
				// The preview shows 40 map columns, so the scroll range stops 40 short of the map
				// width; a 100-column map gives a maximum of 60, and maps of 40 columns or fewer
				// give 0. The value is clamped before it is set, because a Maximum below the
				// Minimum would lower the Minimum too, so the bar never goes negative.
				scrollBarFG.Maximum	= Math.Max(0, ProjFG.Map.Width - 40);
			}
			// Same 40-column rule as the foreground bar, applied to the background map.
			if((ProjBG != null) && (ProjBG.Map != null))
			{
				scrollBarBG.Maximum	= Math.Max(0, ProjBG.Map.Width - 40);
			}
		}
	}
}
