/*
 * Drives the rename window end to end through its private controls, reading fields by reflection
 * and raising double-click as a user would. Each test adds recordings through PvrInstall, opens
 * the form, then acts in sequence, so later steps rely on what earlier ones left behind (the
 * selected recording, the pattern text). Rename All is exercised through Dialogs.Answer, which
 * handles the modal dialog while the button's click is still running.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace WizRenameRecording.Tests
{
    /// <summary>The window, driven through its own controls (needs a display: Xvfb).</summary>
    public class WindowTests : OnInstall
    {
        /// <summary>
        /// Looks only on the form's own type; an unknown name makes GetField return null and the
        /// call then throws a NullReferenceException.
        /// </summary>
        static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static void DoubleClick(Control control)
        {
            // OnDoubleClick is protected on Control, so it is called by reflection to fire the
            // control's DoubleClick handlers.
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        static frmWizRenameRecording Open()
        {
            frmWizRenameRecording form = new frmWizRenameRecording();
            form.Show();
            // Pumps pending messages so the form's load-time work has run before the test reads
            // the combo boxes.
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Returns -1 when no item has that filename; every item is cast to ShowEntry.
        /// </summary>
        static int IndexOf(ComboBox recordings, string filename)
        {
            for (int i = 0; i < recordings.Items.Count; i++)
                if (((Core.ShowEntry)recordings.Items[i]).Filename == filename) return i;
            return -1;
        }

        [Fact]
        public void WindowListsEvaluatesRenamesAndSavesPatterns()
        {
            string file = PvrInstall.AddRecording("win", "Window Show", "Pilot");
            // This recording is still in Recording status, and the window is expected to leave it
            // out of the list.
            string pendingFile = PvrInstall.AddRecording("winpending", "Not Yet", "", Core.LiveTVRecordingStatus.Recording);
            using (frmWizRenameRecording form = Open())
            {
                ComboBox recordings = Field<ComboBox>(form, "cboRecording");
                ComboBox patterns = Field<ComboBox>(form, "cboPattern");
                TextBox pattern = Field<TextBox>(form, "txtPattern");
                ListBox tokens = Field<ListBox>(form, "lstTokens");
                ToolStripStatusLabel status = Field<ToolStripStatusLabel>(form, "tsStatus");
                Button rename = Field<Button>(form, "cmdRename");
                Button renameAll = Field<Button>(form, "cmdRenameAll");

                Assert.True(IndexOf(recordings, file) >= 0);
                Assert.Equal(-1, IndexOf(recordings, pendingFile));
                Assert.Equal(new[] { "{show}", "{show} {year}" }, patterns.Items.Cast<string>().ToArray());
                Assert.Equal("{show}{[ - ]}{episode}", pattern.Text);
                // Rename stays disabled until a pattern has been evaluated for the selected
                // recording.
                Assert.False(rename.Enabled);

                // Selecting a token shows its description in the status bar.
                tokens.SelectedIndex = 1;
                Assert.Equal("Episode name of series", status.Text);

                // With "B" selected (start 2, length 1), double-clicking {show} replaces the
                // selection, and the inserted token is left selected.
                pattern.Text = "A B";
                pattern.SelectionStart = 2;
                pattern.SelectionLength = 1;
                tokens.SelectedIndex = 0;
                DoubleClick(tokens);
                Assert.Equal("A {show}", pattern.Text);
                Assert.Equal("{show}", pattern.SelectedText);
                // For the {[...]} token only the "..." inside it is selected, so typing replaces
                // the separator text directly.
                pattern.SelectionStart = 8;
                pattern.SelectionLength = 0;
                tokens.SelectedItem = core(form).RenameTokens.First(t => t.Token == "{[...]}");
                DoubleClick(tokens);
                Assert.Equal("A {show}{[...]}", pattern.Text);
                Assert.Equal("...", pattern.SelectedText);

                recordings.SelectedIndex = IndexOf(recordings, file);
                pattern.Text = "{show}{[ - ]}{episode}";
                Field<Button>(form, "cmdEvaluate").PerformClick();
                // The expected path keeps the recording directory, a backslash and the .mpg
                // extension of the source file.
                string target = PvrInstall.RecordingDir + "\\Window Show - Pilot.mpg";
                Assert.Equal(target, Field<TextBox>(form, "txtResult").Text);
                Assert.True(rename.Enabled);
                rename.PerformClick();
                Assert.Equal("Successful.", status.Text);
                Assert.True(File.Exists(Path.Combine(PvrInstall.RecordingDir, "Window Show - Pilot.mpg")));
                // After a rename the selected entry's Filename points at the new file, so later
                // actions use the renamed path.
                Assert.Equal(target, ((Core.ShowEntry)recordings.SelectedItem).Filename);

                pattern.Text = "{uid} {show}";
                // Saving puts the pattern at the top of the list and writes CurrentPattern and
                // numbered PatternN entries, pushing "{show} {year}" down to Pattern3.
                Field<Button>(form, "cmdSave").PerformClick();
                Assert.Equal("{uid} {show}", patterns.Items[0]);
                string saved = File.ReadAllText(Path.Combine(PvrInstall.WorkDir, "WizRenameRecording.xml"));
                Assert.Contains("<CurrentPattern>{uid} {show}</CurrentPattern>", saved);
                Assert.Contains("<Pattern1>{uid} {show}</Pattern1>", saved);
                Assert.Contains("<Pattern3>{show} {year}</Pattern3>", saved);
                // Choosing a saved pattern copies it into the text box and records it as
                // CurrentPattern in the configuration.
                patterns.SelectedIndex = 1;
                Assert.Equal("{show}", pattern.Text);
                Assert.Equal("{show}", Core.getCfgString("CurrentPattern", ""));
                // Saving an empty pattern leaves the saved list as it was.
                pattern.Text = "";
                Field<Button>(form, "cmdSave").PerformClick();
                Assert.Contains("<Pattern1>{uid} {show}</Pattern1>", File.ReadAllText(Path.Combine(PvrInstall.WorkDir, "WizRenameRecording.xml")));

                // A whitespace-only pattern counts as empty and disables Rename All.
                pattern.Text = "   ";
                Assert.False(renameAll.Enabled);
                pattern.Text = "{show}";
                Assert.True(renameAll.Enabled);
            }
        }

        /// <summary>
        /// Reads the form's Core so the test can pick the {[...]} token object out of RenameTokens.
        /// </summary>
        static Core core(frmWizRenameRecording form)
        {
            return Field<Core>(form, "mCore");
        }

        [Fact]
        public void RenameAllRenamesEveryRecordingAndReloads()
        {
            string one = PvrInstall.AddRecording("all", "Rename All One", "");
            string two = PvrInstall.AddRecording("all", "Rename All Two", "");
            using (frmWizRenameRecording form = Open())
            {
                ComboBox recordings = Field<ComboBox>(form, "cboRecording");
                Field<TextBox>(form, "txtPattern").Text = "{show} done";
                string[] shown = null, results = null;
                // The handler runs for the frmRenameAll dialog: it records the preview, clicks
                // Rename, reads the results and closes the dialog so the modal call inside
                // cmdRenameAll's click can return.
                using (Dialogs.Answer(f => f is frmRenameAll, dialog =>
                {
                    ListView list = Field<ListView>(dialog, "lvwRecordings");
                    // Column 0 holds the current file, column 1 the planned name, and column 2
                    // (read below) the outcome.
                    shown = list.Items.Cast<ListViewItem>().Select(i => i.Text + " -> " + i.SubItems[1].Text).ToArray();
                    Field<Button>(dialog, "cmdRename").PerformClick();
                    // Only the two recordings added here are checked, since others from the
                    // install can be in the list.
                    results = list.Items.Cast<ListViewItem>().Where(i => i.Text == one || i.Text == two).Select(i => i.SubItems[2].Text).ToArray();
                    dialog.Close();
                }))
                    Field<Button>(form, "cmdRenameAll").PerformClick();

                Assert.Contains(one + " -> " + PvrInstall.RecordingDir + "\\Rename All One done.mpg", shown);
                Assert.Contains(two + " -> " + PvrInstall.RecordingDir + "\\Rename All Two done.mpg", shown);
                Assert.Equal(new[] { "Successful.", "Successful." }, results);
                Assert.True(File.Exists(Path.Combine(PvrInstall.RecordingDir, "Rename All One done.mpg")));
                Assert.True(File.Exists(Path.Combine(PvrInstall.RecordingDir, "Rename All Two done.mpg")));
                // After the dialog closes the recording list is reloaded: the old filename is gone
                // and the renamed one is listed.
                Assert.Equal(-1, IndexOf(recordings, one));
                Assert.True(IndexOf(recordings, PvrInstall.RecordingDir + "\\Rename All Two done.mpg") >= 0);
            }
        }
    }
}
