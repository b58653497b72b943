/*
 * Lists each recording that Core.GetRecordingsArrayList returns beside the name Core.Evaluate
 * gives it under the pattern, and on Rename All passes each pair to Core.Rename and shows the
 * returned text in the Result column. The constructor stores the Core and the pattern before
 * InitializeComponent, and the Load handler reads both. The click handler then reads each row's
 * Tag entry and New Name cell back, so it depends on the row layout that Load builds.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WizRenameRecording
{
	/// <summary>
	/// Lists every completed recording with the name the pattern gives it, and renames them all.
	/// </summary>
	public class frmRenameAll : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtPattern;
		private System.Windows.Forms.ListView lvwRecordings;
		private System.Windows.Forms.ColumnHeader colFilename;
		private System.Windows.Forms.ColumnHeader colNewName;
		private System.Windows.Forms.ColumnHeader colResult;
		private System.Windows.Forms.Button cmdRename;
		private System.Windows.Forms.Button cmdClose;
		private System.Windows.Forms.StatusStrip staStatus;
		private System.Windows.Forms.ToolStripStatusLabel tsStatus;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		Core mCore = null;
		string mPattern = "";

		#region Constructor/Destructor

		public frmRenameAll(Core core, string pattern)
		{
			mCore = core;
			mPattern = pattern;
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtPattern = new System.Windows.Forms.TextBox();
			this.lvwRecordings = new System.Windows.Forms.ListView();
			this.colFilename = new System.Windows.Forms.ColumnHeader();
			this.colNewName = new System.Windows.Forms.ColumnHeader();
			this.colResult = new System.Windows.Forms.ColumnHeader();
			this.cmdRename = new System.Windows.Forms.Button();
			this.cmdClose = new System.Windows.Forms.Button();
			this.staStatus = new System.Windows.Forms.StatusStrip();
			this.tsStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.staStatus.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(41, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Pattern";
			// 
			// txtPattern
			// 
			this.txtPattern.Location = new System.Drawing.Point(68, 2);
			this.txtPattern.Name = "txtPattern";
			this.txtPattern.ReadOnly = true;
			this.txtPattern.Size = new System.Drawing.Size(600, 20);
			this.txtPattern.TabIndex = 2;
			// 
			// lvwRecordings
			// 
			this.lvwRecordings.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colFilename,
            this.colNewName,
            this.colResult});
			this.lvwRecordings.FullRowSelect = true;
			this.lvwRecordings.Location = new System.Drawing.Point(6, 28);
			this.lvwRecordings.Name = "lvwRecordings";
			this.lvwRecordings.Size = new System.Drawing.Size(662, 280);
			this.lvwRecordings.TabIndex = 3;
			this.lvwRecordings.View = System.Windows.Forms.View.Details;
			// 
			// colFilename
			// 
			this.colFilename.Text = "Recording";
			this.colFilename.Width = 250;
			// 
			// colNewName
			// 
			this.colNewName.Text = "New Name";
			this.colNewName.Width = 250;
			// 
			// colResult
			// 
			this.colResult.Text = "Result";
			this.colResult.Width = 150;
			// 
			// cmdRename
			// 
			this.cmdRename.Location = new System.Drawing.Point(492, 314);
			this.cmdRename.Name = "cmdRename";
			this.cmdRename.Size = new System.Drawing.Size(85, 23);
			this.cmdRename.TabIndex = 4;
			this.cmdRename.Text = "Rename All";
			this.cmdRename.UseVisualStyleBackColor = true;
			this.cmdRename.Click += new System.EventHandler(this.cmdRename_Click);
			// 
			// cmdClose
			// 
			this.cmdClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdClose.Location = new System.Drawing.Point(583, 314);
			this.cmdClose.Name = "cmdClose";
			this.cmdClose.Size = new System.Drawing.Size(85, 23);
			this.cmdClose.TabIndex = 5;
			this.cmdClose.Text = "Close";
			this.cmdClose.UseVisualStyleBackColor = true;
			// 
			// staStatus
			// 
			this.staStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsStatus});
			this.staStatus.Location = new System.Drawing.Point(0, 345);
			this.staStatus.Name = "staStatus";
			this.staStatus.Size = new System.Drawing.Size(674, 22);
			this.staStatus.TabIndex = 6;
			this.staStatus.Text = "statusStrip1";
			// 
			// tsStatus
			// 
			this.tsStatus.Name = "tsStatus";
			this.tsStatus.Size = new System.Drawing.Size(109, 17);
			this.tsStatus.Text = "";
			// 
			// frmRenameAll
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cmdClose;
			this.ClientSize = new System.Drawing.Size(674, 367);
			this.Controls.Add(this.staStatus);
			this.Controls.Add(this.cmdClose);
			this.Controls.Add(this.cmdRename);
			this.Controls.Add(this.lvwRecordings);
			this.Controls.Add(this.txtPattern);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmRenameAll";
			this.Text = "Rename All";
			this.Load += new System.EventHandler(this.frmRenameAll_Load);
			this.staStatus.ResumeLayout(false);
			this.staStatus.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Control events

		private void frmRenameAll_Load(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			txtPattern.Text = mPattern;

			// Every completed recording with the name the pattern evaluates to.
			lvwRecordings.Items.Clear();
			foreach (Core.ShowEntry entry in mCore.GetRecordingsArrayList())
			{
				// The cells go in the order recording, new name, empty result, which the click
				// handler reads as SubItems 0, 1 and 2.
				ListViewItem item = new ListViewItem(new string[] { entry.Filename, mCore.Evaluate(entry, mPattern), "" });
				item.Tag = entry;
				lvwRecordings.Items.Add(item);
			}

			// With an empty list the Rename All button is disabled.
			cmdRename.Enabled = (lvwRecordings.Items.Count > 0);
			tsStatus.Text = lvwRecordings.Items.Count + " recordings.";
			this.Cursor = Cursors.Default;
		}

		private void cmdRename_Click(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			int renamed = 0;

			foreach (ListViewItem item in lvwRecordings.Items)
			{
				Core.ShowEntry entry = (Core.ShowEntry)item.Tag;
				// The name comes from the cell filled at load, so the pattern is not evaluated
				// again here.
				string newname = item.SubItems[1].Text;

				// As in batch mode, a name that differs only in letter case is no change.
				if (newname.ToLower() == entry.Filename.ToLower())
					item.SubItems[2].Text = "No Change.";
				else
				{
					// Core.Rename returns a status text, and only the exact text "Successful."
					// counts as a rename; any other text is shown as the result.
					item.SubItems[2].Text = mCore.Rename(entry.Filename, newname);
					if (item.SubItems[2].Text == "Successful.")
					{
						// This keeps the Tag's entry in step with the renamed file, but the row's
						// Recording cell still shows the old name.
						entry.Filename = newname;
						renamed++;
					}
				}
				// The loop runs on the UI thread, so this lets each Result cell repaint as it is
				// set.
				Application.DoEvents();
			}

			// The list is renamed once; closing returns to the main window, which reloads it.
			cmdRename.Enabled = false;
			// For example, 3 renames among 5 rows give "3 of 5 recordings renamed."
			tsStatus.Text = renamed + " of " + lvwRecordings.Items.Count + " recordings renamed.";
			this.Cursor = Cursors.Default;
		}
		#endregion
	}
}
