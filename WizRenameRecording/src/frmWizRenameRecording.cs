/*
 * Provides the interactive window and the program entry point, which sends any command-line call
 * to ConsoleCore. The window loads saved patterns and all recordings from one Core instance. The
 * user picks a recording and a pattern, presses Evaluate to preview the new name, then renames
 * that recording or sends the pattern to frmRenameAll for every recording. Patterns are stored
 * through Core's config calls as CurrentPattern and Pattern1, Pattern2 and so on.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WizRenameRecording
{
	/// <summary>
	/// Summary description for frmWizRenameRecording.
	/// </summary>
	public class frmWizRenameRecording : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtPattern;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button cmdEvaluate;
		private System.Windows.Forms.ListBox lstTokens;
		private System.Windows.Forms.Button cmdRename;
		private System.Windows.Forms.ComboBox cboRecording;
		private System.Windows.Forms.StatusStrip staStatus;
		private System.Windows.Forms.ToolStripStatusLabel tsStatus;
		private System.Windows.Forms.TextBox txtResult;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button cmdSave;
		private System.Windows.Forms.ComboBox cboPattern;
		private System.Windows.Forms.Label label4;
		private Button cmdRenameAll;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// A single Core made with the form's parameterless constructor, used by every handler and
		/// passed to frmRenameAll.
		/// </summary>
		Core mCore = new Core();
		

		#region Constructor/Destructor

		public frmWizRenameRecording()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Main

		/// <summary>
		/// No arguments opens the window; otherwise batch mode runs and its return code is the
		/// exit code.
		/// </summary>
		[STAThread]
		static int Main(string[] args)
		{
			// Any argument count other than zero goes to batch mode. ConsoleCore relies on this,
			// because it reads args[0] without checking for an empty array.
			if (args.Length == 0)
			{
				Application.Run(new frmWizRenameRecording());
				return 0;
			}
			return new ConsoleCore().ProcessCommandLineArgs(args);
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtPattern = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.cmdEvaluate = new System.Windows.Forms.Button();
			this.lstTokens = new System.Windows.Forms.ListBox();
			this.cmdRename = new System.Windows.Forms.Button();
			this.cboRecording = new System.Windows.Forms.ComboBox();
			this.staStatus = new System.Windows.Forms.StatusStrip();
			this.tsStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.txtResult = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.cmdSave = new System.Windows.Forms.Button();
			this.cboPattern = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.cmdRenameAll = new System.Windows.Forms.Button();
			this.staStatus.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(61, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Recordings";
			// 
			// txtPattern
			// 
			this.txtPattern.Location = new System.Drawing.Point(68, 51);
			this.txtPattern.Name = "txtPattern";
			this.txtPattern.Size = new System.Drawing.Size(412, 20);
			this.txtPattern.TabIndex = 3;
			this.txtPattern.Text = "txtPattern";
			this.txtPattern.TextChanged += new System.EventHandler(this.txtPattern_TextChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(3, 58);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(41, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "Pattern";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(3, 323);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(37, 13);
			this.label3.TabIndex = 6;
			this.label3.Text = "Result";
			// 
			// cmdEvaluate
			// 
			this.cmdEvaluate.Location = new System.Drawing.Point(72, 76);
			this.cmdEvaluate.Name = "cmdEvaluate";
			this.cmdEvaluate.Size = new System.Drawing.Size(85, 23);
			this.cmdEvaluate.TabIndex = 10;
			this.cmdEvaluate.Text = "Evaluate";
			this.cmdEvaluate.UseVisualStyleBackColor = true;
			this.cmdEvaluate.Click += new System.EventHandler(this.cmdEvaluate_Click);
			// 
			// lstTokens
			// 
			this.lstTokens.FormattingEnabled = true;
			this.lstTokens.Items.AddRange(new object[] {
            "{month}",
            "{monthName}",
            "{monthNameShort}",
            "{day}",
            "{dayName}",
            "{dayNameShort}",
            "{year}",
            "{yearShort}",
            "{hour}",
            "{minute}",
            "{show}",
            "{episode}",
            "{uid}",
            "{[...]}",
            "(xx {or} yy)"});
			this.lstTokens.Location = new System.Drawing.Point(68, 102);
			this.lstTokens.Name = "lstTokens";
			this.lstTokens.Size = new System.Drawing.Size(101, 212);
			this.lstTokens.TabIndex = 11;
			this.lstTokens.SelectedIndexChanged += new System.EventHandler(this.lstTokens_SelectedIndexChanged);
			this.lstTokens.DoubleClick += new System.EventHandler(this.lstTokens_DoubleClick);
			// 
			// cmdRename
			// 
			this.cmdRename.Location = new System.Drawing.Point(300, 76);
			this.cmdRename.Name = "cmdRename";
			this.cmdRename.Size = new System.Drawing.Size(85, 23);
			this.cmdRename.TabIndex = 12;
			this.cmdRename.Text = "Rename";
			this.cmdRename.UseVisualStyleBackColor = true;
			this.cmdRename.Click += new System.EventHandler(this.cmdRename_Click);
			// 
			// cboRecording
			// 
			this.cboRecording.FormattingEnabled = true;
			this.cboRecording.Location = new System.Drawing.Point(68, 2);
			this.cboRecording.Name = "cboRecording";
			this.cboRecording.Size = new System.Drawing.Size(412, 21);
			this.cboRecording.TabIndex = 13;
			this.cboRecording.SelectedIndexChanged += new System.EventHandler(this.cboRecording_SelectedIndexChanged);
			// 
			// staStatus
			// 
			this.staStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsStatus});
			this.staStatus.Location = new System.Drawing.Point(0, 345);
			this.staStatus.Name = "staStatus";
			this.staStatus.Size = new System.Drawing.Size(487, 22);
			this.staStatus.TabIndex = 14;
			this.staStatus.Text = "statusStrip1";
			// 
			// tsStatus
			// 
			this.tsStatus.Name = "tsStatus";
			this.tsStatus.Size = new System.Drawing.Size(109, 17);
			this.tsStatus.Text = "toolStripStatusLabel1";
			// 
			// txtResult
			// 
			this.txtResult.Location = new System.Drawing.Point(68, 319);
			this.txtResult.Name = "txtResult";
			this.txtResult.Size = new System.Drawing.Size(412, 20);
			this.txtResult.TabIndex = 15;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(3, 199);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(43, 13);
			this.label5.TabIndex = 17;
			this.label5.Text = "Tokens";
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(175, 102);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(305, 212);
			this.textBox1.TabIndex = 18;
			this.textBox1.Text = "Values in the recordings filename that match {[...]} syntax are removed unless th" +
   "e values are with other non-literal characters.\r\n\r\n(xx {or} yy) - or syntax. i.e" +
   ". (xx {or} yy) means that the value can be xx unless it is empty, then yy.  \r\n\r\n" +
   "";
			// 
			// cmdSave
			// 
			this.cmdSave.Location = new System.Drawing.Point(163, 76);
			this.cmdSave.Name = "cmdSave";
			this.cmdSave.Size = new System.Drawing.Size(85, 23);
			this.cmdSave.TabIndex = 19;
			this.cmdSave.Text = "Save Pattern";
			this.cmdSave.UseVisualStyleBackColor = true;
			this.cmdSave.Click += new System.EventHandler(this.cmdSave_Click);
			// 
			// cboPattern
			// 
			this.cboPattern.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboPattern.FormattingEnabled = true;
			this.cboPattern.Location = new System.Drawing.Point(68, 29);
			this.cboPattern.Name = "cboPattern";
			this.cboPattern.Size = new System.Drawing.Size(412, 21);
			this.cboPattern.TabIndex = 20;
			this.cboPattern.SelectedIndexChanged += new System.EventHandler(this.cboPattern_SelectedIndexChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(2, 27);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(60, 31);
			this.label4.TabIndex = 21;
			this.label4.Text = "Saved Patterns";
			// 
			// cmdRenameAll
			// 
			this.cmdRenameAll.Location = new System.Drawing.Point(393, 76);
			this.cmdRenameAll.Name = "cmdRenameAll";
			this.cmdRenameAll.Size = new System.Drawing.Size(85, 23);
			this.cmdRenameAll.TabIndex = 22;
			this.cmdRenameAll.Text = "Rename All";
			this.cmdRenameAll.UseVisualStyleBackColor = true;
			this.cmdRenameAll.Click += new System.EventHandler(this.cmdRenameAll_Click);
			// 
			// frmWizRenameRecording
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(487, 367);
			this.Controls.Add(this.cmdRenameAll);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.cboPattern);
			this.Controls.Add(this.cmdSave);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.txtResult);
			this.Controls.Add(this.staStatus);
			this.Controls.Add(this.cboRecording);
			this.Controls.Add(this.cmdRename);
			this.Controls.Add(this.lstTokens);
			this.Controls.Add(this.cmdEvaluate);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtPattern);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmWizRenameRecording";
			this.Text = "WizRenameRecording";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.staStatus.ResumeLayout(false);
			this.staStatus.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Control events

		private void Form1_Load(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;

			// Clear recordings
			cboRecording.Items.Clear();

			// Populate tokens
			lstTokens.Items.Clear();
			// The design-time token strings are cleared and replaced by Core.RenameToken objects;
			// DisplayMember shows their Token text.
			lstTokens.Items.AddRange(mCore.RenameTokens);

			lstTokens.DisplayMember = "Token";

			int patNum = 1;
			string cfgPattern = Core.getCfgString("Pattern" + patNum, "");

			// Saved patterns are read as Pattern1 to Pattern10 and stop at the first empty key, so
			// a gap hides every later entry.
			while (cfgPattern != "" && patNum < 11)
			{
				cboPattern.Items.Add(cfgPattern);

				patNum++;
				cfgPattern = Core.getCfgString("Pattern" + patNum, "");

			}
			
			cmdRenameAll.Enabled = false;
			cmdEvaluate.Enabled = false;

			// Setting the text fires txtPattern_TextChanged, which turns Rename All back on after
			// it was disabled above, unless the pattern is blank.
			cfgPattern = Core.getCfgString("CurrentPattern", "{show}{[-]}{episode}");
			txtPattern.Text = cfgPattern;
			txtResult.Text = "";
			txtResult.ReadOnly = true;
			cmdRename.Enabled = false;
			
			tsStatus.Text = "Retrieving Recordings...";

			// Show and DoEvents let the form and its status text paint before the recordings are
			// loaded.
			this.Show();

			Application.DoEvents();

			// an array of recordings
			Core.ShowEntry[] recordingArray = mCore.GetRecordingsArrayList();

			// Populate recordings control
			cboRecording.Items.AddRange(recordingArray);
			cboRecording.DisplayMember = "Filename";

			cmdEvaluate.Enabled = true;
			tsStatus.Text = "Ready. v" + (WizUtilities.WizInfo.getAssemblyVersion(this));

			this.Cursor = Cursors.Default;


		}

		private void cmdEvaluate_Click(object sender, System.EventArgs e)
		{
			txtResult.Text = "";

			if (cboRecording.SelectedIndex >= 0)
			{
				txtResult.Text = mCore.Evaluate((Core.ShowEntry)cboRecording.SelectedItem, txtPattern.Text);

				// This is an exact, case-sensitive match. Rename stays disabled when the evaluated
				// name equals the current filename.
				if (txtResult.Text == ((Core.ShowEntry)cboRecording.SelectedItem).Filename)
					cmdRename.Enabled = false;
				else
					cmdRename.Enabled = true;

				tsStatus.Text = "Done.";

			}
			else
				tsStatus.Text = "Select a recording then press Evaluate.";
		}

		private void lstTokens_DoubleClick(object sender, System.EventArgs e)
		{
			if (lstTokens.SelectedItem == null)
				return;
			string insertString = ((Core.RenameToken)lstTokens.SelectedItem).Token;
			int CP = txtPattern.SelectionStart;
			int SL = txtPattern.SelectionLength;

			// The selected text is replaced by the token. A caret with no selection has a length
			// of 0, so the token is just inserted there.
			string prefix = txtPattern.Text.Substring(0, CP);
			string postfix = txtPattern.Text.Substring(CP + SL);
			string newPattern = prefix + insertString + postfix;

			txtPattern.Focus();
			txtPattern.Text = newPattern;

			// Placeholder tokens select the part to overwrite. For "{[...]}" at caret 5, the
			// selection starts at 7 and is 3 long, covering "...". For "(xx {or} yy)" it covers
			// the three characters after "(". Any other token is selected whole. The selection is
			// set after Text because assigning Text resets it.
			if (insertString == "{[...]}")
			{
				CP += 2;
				SL = 3;
			}
			else if (insertString == "(xx {or} yy)")
			{
				CP += 1;
				SL = 3;
			}
			else
				SL = insertString.Length;
				
			txtPattern.SelectionStart = CP;
			txtPattern.SelectionLength = SL;	
		}

		private void cmdRename_Click(object sender, System.EventArgs e)
		{
			string oldname = ((Core.ShowEntry)cboRecording.SelectedItem).Filename;
			string newname = txtResult.Text;
			tsStatus.Text = mCore.Rename(oldname, newname); 

			// Only the exact text "Successful." updates the list. The entry's Filename is changed,
			// then the item is assigned back to Items so the combo box redraws the new name.
			if (tsStatus.Text == "Successful.")
			{
				Core.ShowEntry temp = ((Core.ShowEntry)cboRecording.SelectedItem);
				temp.Filename = newname; 

				cboRecording.Items[cboRecording.SelectedIndex] = temp;
				
			}

		}

		private void lstTokens_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Show the description for the current selected item
			if (lstTokens.SelectedIndex >= 0)
				tsStatus.Text = ((Core.RenameToken)lstTokens.SelectedItem).Description;
		}

		private void cboRecording_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// user has selected a new recording - disable rename button, 
			// so user doesn't rename recording without re-evaluating anew new 
			// recording selection
			cmdRename.Enabled = false;
		}

		private void cmdSave_Click(object sender, System.EventArgs e)
		{
			if (txtPattern.Text != "")
				Core.setCfgString("CurrentPattern", txtPattern.Text);

			if (txtPattern.Text != "" && !cboPattern.Items.Contains(txtPattern.Text))
			{
				// A new pattern goes to the top, and Pattern1 onward is rewritten in list order.
				// The load step reads back only the first ten.
				cboPattern.Items.Insert(0, txtPattern.Text);

				int index = 1;
				foreach (string item in cboPattern.Items)
					Core.setCfgString("Pattern" + index++, item);

			}

			tsStatus.Text = "Saved.";
			
		}

		private void cboPattern_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// move selection into pattern box so that user can rename recordings.
			if (cboPattern.SelectedIndex >= 0)
			{
				txtPattern.Text = (string)cboPattern.SelectedItem;
				// Picking a saved pattern also saves it as CurrentPattern, which the batch
				// -default option reads.
				Core.setCfgString("CurrentPattern", txtPattern.Text);
			}
			
		}
		#endregion

		private void cmdRenameAll_Click(object sender, EventArgs e)
		{
			// The dialog gets the shared Core and the current pattern text. The recordings list is
			// then reloaded, because the dialog may have renamed files.
			Form RenameForm = new frmRenameAll(mCore, txtPattern.Text);
			RenameForm.ShowDialog();
			RenameForm.Dispose();

			// Clear recordings
			cboRecording.Items.Clear();

			// an array of recordings
			Core.ShowEntry[] recordingArray = mCore.GetRecordingsArrayList();

			// Populate recordings control
			cboRecording.Items.AddRange(recordingArray);
			cboRecording.DisplayMember = "Filename";

		}

		private void txtPattern_TextChanged(object sender, EventArgs e)
		{
			// Rename All is enabled only while the pattern has characters other than whitespace.
			if (txtPattern.Text.Trim() == "")
				cmdRenameAll.Enabled = false;
			else
				cmdRenameAll.Enabled = true;

		}
	}
}
