/*
 * Exercises the WizUiHelper controls against a skin loaded from the test output directory, with
 * the plug-in helper set up from the configuration document. Controls are built from a placement
 * name and skin image names; tests feed them KeyEventArgs and click points directly and then read
 * the result through public members or, where none exists, through private fields found by
 * reflection. Recorder captures the callbacks that buttons and lists make on activation or exit.
 * Calls that could spin forever when nothing can take focus run under Task.Run with a five-second
 * wait, so a hang fails the test instead of blocking it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GBPVR.Public;
using GBPVRX2;
using WizUtilities;
using WizUtilities.WizUiHelper;
using Xunit;

namespace WizRenameRecording.Tests
{
    /// <summary>The controls on the stand-in host: its skin, its plug-in helper and its keys.</summary>
    public class UiControlTests : OnInstall
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a freshly loaded skin.
        /// </summary>
        readonly SkinHelper2 skin;

        public UiControlTests()
        {
            // Installs the process-wide plug-in helper, built from the configuration document with
            // a fixed machine name, before the skin is loaded.
            PluginHelperFactory.setPluginHelper(new PluginHelper(WizInfo.GBPvrConfigDocument(), "PC-TEST"));
            skin = new SkinHelper2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skin.xml"));
        }

        /// <summary>
        /// Walks up the base types because GetField with NonPublic does not return private fields
        /// declared on a base class; throws ArgumentException with the name when no type in the
        /// chain has the field.
        /// </summary>
        static T Field<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (f != null) return (T)f.GetValue(o);
            }
            throw new ArgumentException(name);
        }

        static KeyEventArgs Key(Keys k) { return new KeyEventArgs(k); }

        /// <summary>
        /// Logs each callback as a string; ActivateItem records the Text of the button or list item
        /// it was given.
        /// </summary>
        class Recorder : WizUiButtonList.CommandCallback, WizUiList.CommandCallback
        {
            public List<string> Calls = new List<string>();
            public void ActivateItem(object o) { Calls.Add("activate:" + (o is WizUiButton ? ((WizUiButton)o).Text : ((AWizListItem)o).Text)); }
            public void ExitLeft() { Calls.Add("left"); }
            public void ExitRight() { Calls.Add("right"); }
        }

        /// <summary>
        /// Names starting with "[" become containers and the rest plain items; the list is rendered
        /// once before it is returned, so every test starts from a list that has been drawn.
        /// </summary>
        WizUiList NewList(Recorder callback, KeyCommandHelper keys, params string[] names)
        {
            WizUiList list = new WizUiList(skin, "List", callback, keys);
            ArrayList items = new ArrayList();
            foreach (string n in names)
            {
                AWizListItem item = n.StartsWith("[") ? (AWizListItem)new WizUiList.WizListContainer() : new WizUiList.WizListItem();
                item.Text = n;
                items.Add(item);
            }
            list.setItemList(items);
            list.GetRenderList();
            return list;
        }

        [Fact]
        public void ManagerTabOrderFocusSmsAndDump()
        {
            WizControlManager manager = new WizControlManager();
            WizUiLabel title = new WizUiLabel(skin, "Title", "Title", "LabelNormal");
            WizUiButtonList buttons = new WizUiButtonList(skin, "Buttons", new[] { "A", "B" });
            WizUiTextBox notes = new WizUiTextBox(skin, "Notes", "", "TextNormal", "TextSelected");
            manager.AddControl(title);
            manager.AddControl(buttons);
            // The index inserts notes at position 1, between title and buttons, while the first
            // control added stays current.
            manager.AddControl(notes, 1);
            Assert.Equal(new AWizUiControl[] { title, notes, buttons }, manager.ControlList.Cast<AWizUiControl>().ToArray());
            Assert.Same(title, manager.CurrentControl);
            WizUiLabel title2 = new WizUiLabel(skin, "Title", "Again", "LabelNormal");
            // Adding a control whose placement "Title" is already present drops the earlier one;
            // an index past the end appends, giving notes, buttons, title2.
            manager.AddControl(title2, 9);
            Assert.Equal(new AWizUiControl[] { notes, buttons, title2 }, manager.ControlList.Cast<AWizUiControl>().ToArray());

            // A label cannot take focus, so setFocus refuses it.
            Assert.False(manager.setFocus(title2));
            Assert.True(manager.setFocus(notes));
            // NEXT and PREV cycle through the focusable controls only, wrapping from buttons back
            // to notes and skipping the label.
            manager.setFocus(FocusDirection.NEXT_CONTROL);
            Assert.Same(buttons, manager.CurrentControl);
            manager.setFocus(FocusDirection.NEXT_CONTROL);
            Assert.Same(notes, manager.CurrentControl);
            manager.setFocus(FocusDirection.PREV_CONTROL);
            Assert.Same(buttons, manager.CurrentControl);
            // A disabled control is skipped too, so with notes disabled NEXT wraps round to
            // buttons again.
            notes.Enabled = false;
            manager.setFocus(FocusDirection.NEXT_CONTROL);
            Assert.Same(buttons, manager.CurrentControl);
            notes.Enabled = true;
            // A control that was never added cannot take focus, even when its placement name
            // matches one that was.
            Assert.Throws<Exception>(() => manager.setFocus(new WizUiTextBox(skin, "Notes", "", "TextNormal", "TextSelected")));

            WizUiTextBox notes2 = new WizUiTextBox(skin, "Notes", "new", "TextNormal", "TextSelected");
            // UpdateControl swaps in the control with the same placement name at the same
            // position, and returns false when no control uses that placement.
            Assert.True(manager.UpdateControl(notes2));
            Assert.Same(notes2, manager.ControlList[0]);
            Assert.False(manager.UpdateControl(new WizUiLabel(skin, "List", "x", "LabelNormal")));

            // SMS entry is applied to every existing control and also to the list added
            // afterwards.
            manager.setSMS(true);
            Assert.True(manager.ControlList.Cast<AWizUiControl>().All(c => c.SmsEntryMode));
            WizUiList list = NewList(null, null, "x");
            manager.AddControl(list);
            Assert.True(list.SmsEntryMode);
            manager.toggleSMS();
            Assert.False(manager.isSMSEnabled);
            Assert.True(manager.ControlList.Cast<AWizUiControl>().All(c => !c.SmsEntryMode));
            manager.setControlDebugLogging(true);
            Assert.True(manager.ControlList.Cast<AWizUiControl>().All(c => c.ControlDebugLogging));

            // The detailed dump reports the count, the current control's placement and one line
            // per control with its type.
            string dump = manager.ToString(true);
            Assert.Contains("# of controls   : 4", dump);
            Assert.Contains("Current Control : Buttons", dump);
            Assert.Contains("  List                : WizUtilities.WizUiHelper.WizUiList", dump);
            Assert.Contains("PlacementName - Notes  (WizUiTextBox)", dump);
            manager.Dispose();

            WizControlManager labels = new WizControlManager();
            // With no controls, moving focus returns false at once.
            Assert.False(labels.setFocus(FocusDirection.NEXT_CONTROL));
            labels.AddControl(new WizUiLabel(skin, "Title", "Title", "LabelNormal"));
            // With only a label, the search for a focusable control must end rather than loop.
            Assert.True(System.Threading.Tasks.Task.Run(() => labels.setFocus(FocusDirection.PREV_CONTROL)).Wait(5000), "no control can take focus");
        }

        [Fact]
        public void ButtonOffsetsOriginCaptionAndRenderList()
        {
            // Column buttons step down by index: index 2 sits at y 28, that is 14 + 2 × 7, the
            // same 7-unit pitch the click test below relies on.
            WizUiButton column = new WizUiButton(skin, "Buttons", "Third", "ButtonNormal", "ButtonSelected", 2);
            Assert.Equal(new RectangleF(5, 28, 20, 6), column.Location);
            // The row variant keeps y 14 and steps along x instead; StandardButtonOrigin moves it
            // back to x 9.
            WizUiButton row = new WizUiButton(skin, "Buttons", "Row", "ButtonNormal", "ButtonSelected", 2, true);
            Assert.Equal(new RectangleF(19, 14, 20, 6), row.Location);
            Assert.True(row.StandardButtonOrigin());
            Assert.Equal(new RectangleF(9, 14, 20, 6), row.Location);

            column.Text = "Renamed";
            Assert.Equal("Renamed", column.Text);
            ArrayList elements = column.GetRenderList();
            GBPVRUiElement element = (GBPVRUiElement)elements[0];
            Assert.Equal(column.Location, element.rect);
            // The rendered element uses the button's location and an image of the skin's named
            // image size.
            Assert.Equal(skin.getNamedImagePixelSize("ButtonNormal"), element.image.Size);
            // Activating switches to the selected state, which calls for another render.
            column.Activate();
            Assert.Contains("State         : Selected", column.ToString());
            Assert.True(column.MoreRenderingRequired());
            // An invisible button renders nothing, needs no rendering and ignores Enter, which it
            // handles once visible again.
            column.Visible = false;
            Assert.Empty(column.GetRenderList());
            Assert.False(column.MoreRenderingRequired());
            Assert.False(column.OnKeyDown(Key(Keys.Enter)));
            column.Visible = true;
            Assert.True(column.OnKeyDown(Key(Keys.Enter)));
            // An unknown placement or an unknown image name makes construction throw.
            Assert.Throws<Exception>(() => new WizUiButton(skin, "NoSuchPlacement", "x"));
            Assert.Throws<Exception>(() => new WizUiButton(skin, "Buttons", "x", "ButtonNormal", "NoSuchImage"));
            column.Dispose();
        }

        [Fact]
        public void ButtonListMovesSkipsScrollsWrapsAndClicks()
        {
            Recorder cb = new Recorder();
            WizUiButtonList list = new WizUiButtonList(skin, "Buttons", new[] { "A", "B", "C", "D", "E" }, cb);
            Assert.Equal("A", list.Text);
            // setButtonEnabled returns true when a button with that caption exists.
            Assert.True(list.setButtonEnabled("D", true));
            Assert.True(list.OnKeyDown(Key(Keys.Down)));
            Assert.Equal("B", list.Text);
            list.setButtonEnabled("C", false);
            Assert.False(list.isButtonEnabled("C"));
            // Down skips the disabled C and lands on D, scrolling the three-button view so that
            // index 1 is at the top.
            list.OnKeyDown(Key(Keys.Down));
            Assert.Equal("D", list.Text);
            Assert.Equal(1, list.TopmostViewableIndex);
            list.OnKeyDown(Key(Keys.Down));
            // At the last button without AutoWrap, Down is not handled and returns false.
            Assert.False(list.OnKeyDown(Key(Keys.Down)));
            Assert.Equal("E", list.Text);
            Assert.Equal(2, list.TopmostViewableIndex);
            // With AutoWrap, Down from E goes to A and scrolls the view back to the top; Up from A
            // goes to E.
            list.AutoWrap = true;
            list.OnKeyDown(Key(Keys.Down));
            Assert.Equal("A", list.Text);
            Assert.Equal(0, list.TopmostViewableIndex);
            list.OnKeyDown(Key(Keys.Up));
            Assert.Equal("E", list.Text);

            // Left and Right are handled and reported to the callback as exits, and E was
            // activated along the way.
            Assert.True(list.OnKeyDown(Key(Keys.Left)));
            Assert.True(list.OnKeyDown(Key(Keys.Right)));
            Assert.Equal(new[] { "left", "right" }, cb.Calls.Where(c => !c.StartsWith("activate")).ToArray());
            Assert.Contains("activate:E", cb.Calls);

            // changeCaption fails once the old caption no longer exists.
            Assert.True(list.changeCaption("B", "Bee"));
            Assert.True(list.CaptionExists("Bee"));
            Assert.False(list.changeCaption("B", "x"));
            Assert.True(list.setActiveButton("Bee"));
            Assert.Equal("Bee", list.Text);
            Assert.True(list.setActiveButton(4));
            Assert.Equal("E", list.Text);
            Assert.False(list.setActiveButton("zzz"));

            list.setActiveButton(0);
            // The buttons start at y 14 with a pitch of 7, so y 22 falls on the second button,
            // "Bee".
            Assert.True(list.OnClick(new PointF(10, 14 + 7 + 1)));
            Assert.Equal("Bee", list.Text);
            Assert.False(list.OnClick(new PointF(90, 90)));
            // Three buttons fit in the view; hiding A, which is in view, leaves two elements to
            // render.
            Assert.Equal(3, list.GetRenderList().Count);
            list.setButtonVisible("A", false);
            Assert.Equal(2, list.GetRenderList().Count);
            list.Enabled = false;
            // With every button disabled, Up must still return instead of searching forever.
            Assert.True(System.Threading.Tasks.Task.Run(() => list.OnKeyDown(Key(Keys.Up))).Wait(5000), "every button is disabled");
        }

        [Fact]
        public void LabelRerendersOnlyWhenTextOrArgsChange()
        {
            // The first call reports pending rendering and clears it, so the second reports none.
            WizUiLabel label = new WizUiLabel(skin, "Title", "first", "LabelNormal");
            Assert.False(label.canHaveFocus());
            Assert.True(label.MoreRenderingRequired());
            Assert.False(label.MoreRenderingRequired());
            GBPVRUiElement e1 = (GBPVRUiElement)label.GetRenderList()[0];
            Image i1 = e1.image;
            // With nothing changed, the same element and image are returned and no refresh is
            // forced.
            GBPVRUiElement again = (GBPVRUiElement)label.GetRenderList()[0];
            Assert.Same(e1, again);
            Assert.Same(i1, again.image);
            Assert.False(again.forceRefresh);

            // New text re-renders into the same element with a new image and forceRefresh set;
            // adding an argument also produces a new image.
            label.Text = "second";
            Assert.Equal("second", label.Text);
            Assert.True(label.MoreRenderingRequired());
            GBPVRUiElement e2 = (GBPVRUiElement)label.GetRenderList()[0];
            Assert.Same(e1, e2);
            Assert.NotSame(i1, e2.image);
            Assert.True(e2.forceRefresh);
            label.addArg("@extra", "x");
            Assert.NotSame(e2.image, ((GBPVRUiElement)label.GetRenderList()[0]).image);
            label.Clear();
            Assert.Equal("", label.Text);
            label.Visible = false;
            Assert.Empty(label.GetRenderList());
        }

        [Fact]
        public void TextBoxWrapsScrollsEditsAndMasks()
        {
            // Sixty words wrap to more lines than the box can show, and the last possible top line
            // is the line count minus the viewable lines.
            string text = string.Join(" ", Enumerable.Range(1, 60).Select(i => "word" + i));
            WizUiTextBox box = new WizUiTextBox(skin, "Notes", text, "TextNormal", "TextSelected");
            box.Activate();
            box.GetRenderList();
            int lines = Field<int>(box, "mNumberOfLines");
            int viewable = Field<int>(box, "mViewableLines");
            Assert.True(lines > viewable + 2, "lines " + lines + " viewable " + viewable);
            Assert.Equal(lines - viewable, Field<int>(box, "mLastViewableTopLine"));

            Func<int> top = () => Field<int>(box, "mFirstViewableLine");
            Assert.True(box.OnKeyDown(Key(Keys.Down)));
            Assert.Equal(1, top());
            box.ScrollAmount = 3;
            // With Alt held, the arrows scroll by ScrollAmount (3) instead of one line; Page Down
            // and Page Up move by one screen of lines.
            box.OnKeyDown(Key(Keys.Down | Keys.Alt));
            Assert.Equal(4, top());
            box.OnKeyDown(Key(Keys.Up | Keys.Alt));
            Assert.Equal(1, top());
            box.OnKeyDown(Key(Keys.Next));
            Assert.Equal(1 + viewable, top());
            box.OnKeyDown(Key(Keys.Prior));
            Assert.Equal(1, top());
            // Ctrl+End jumps to the last top line, after which Down is not handled; Ctrl+Home
            // returns to 0.
            box.OnKeyDown(Key(Keys.End | Keys.Control));
            Assert.Equal(lines - viewable, top());
            Assert.False(box.OnKeyDown(Key(Keys.Down)));
            box.OnKeyDown(Key(Keys.Home | Keys.Control));
            Assert.Equal(0, top());
            // The box starts at y 14: a click low in it (y 33) scrolls down one line, a click near
            // the top (y 15) scrolls back up one.
            box.OnClick(new PointF(40, 14 + 19));
            Assert.Equal(1, top());
            box.OnClick(new PointF(40, 14 + 1));
            Assert.Equal(0, top());

            WizUiTextBox unix = new WizUiTextBox(skin, "Notes", string.Join("\n", Enumerable.Range(1, 12).Select(i => "line" + i)), "TextNormal", "TextSelected");
            unix.Activate();
            unix.GetRenderList();
            unix.OnKeyDown(Key(Keys.Down));
            unix.OnKeyDown(Key(Keys.Down));
            unix.GetRenderList();
            Assert.Equal("line3\nline4\nline5\nline6\nline7_", GetText(unix));

            // Line wrapping follows the image in use, so activating with the narrow selected image
            // wraps the same text into more lines.
            WizUiTextBox narrow = new WizUiTextBox(skin, "Notes", text, "TextNormal", "TextSelectedNarrow");
            narrow.GetRenderList();
            int normalLines = Field<int>(narrow, "mNumberOfLines");
            narrow.Activate();
            narrow.GetRenderList();
            Assert.True(Field<int>(narrow, "mNumberOfLines") > normalLines);

            WizUiTextBox entry = new WizUiTextBox(skin, "Notes", "", "TextNormal", "TextSelected");
            // Shift gives capitals and symbols (Shift+1 is "!"), and the digit keys type digits.
            foreach (Keys k in new[] { Keys.H, Keys.I | Keys.Shift, Keys.D1 | Keys.Shift, Keys.Space, Keys.D7 })
                Assert.True(entry.OnKeyDown(Key(k)));
            Assert.Equal("hI! 7", entry.Text);
            Assert.True(entry.OnKeyDown(Key(Keys.Back)));
            Assert.Equal("hI! ", entry.Text);
            // NumericOnly rejects letters but accepts digits; Locked ignores every edit.
            entry.NumericOnly = true;
            Assert.False(entry.OnKeyDown(Key(Keys.X)));
            entry.OnKeyDown(Key(Keys.D5));
            Assert.Equal("hI! 5", entry.Text);
            entry.Locked = true;
            entry.OnKeyDown(Key(Keys.D6));
            Assert.Equal("hI! 5", entry.Text);

            Hashtable drawn = null;
            WizUiTextBox secret = new WizUiTextBox(skin, "Notes", "pw", "TextNormal", "TextSelected");
            // The parameters keep the real text, while the drawn text is one asterisk per
            // character plus the cursor.
            secret.PasswordText = true;
            secret.Activate();
            secret.GetRenderList();
            drawn = Field<Hashtable>(secret, "mParameters");
            Assert.Equal("pw", drawn["@text"]);
            Assert.Equal("**_", GetText(secret));
        }

        /// <summary>The text the box last drew, read back from the skin's render of its parameters.</summary>
        static string GetText(WizUiTextBox box)
        {
            // Reads the text between ":[@text]=" (9 characters) and the next " :[", so a key
            // holding ":[@text]=**_ :[" yields "**_"; another parameter must follow @text in the
            // key.
            string key = Field<string>(box, "mImageHashKey");
            int start = key.IndexOf(":[@text]=") + 9;
            return key.Substring(start, key.IndexOf(" :[", start) - start);
        }

        [Fact]
        public void KeystrokesAndSmsEntry()
        {
            WizUiTextBox box = new WizUiTextBox(skin, "Notes", "", "TextNormal", "TextSelected");
            foreach (Keys k in new[] { Keys.A, Keys.B | Keys.Shift, Keys.D0 | Keys.Shift, Keys.D9 | Keys.Shift, Keys.OemPeriod, Keys.Oemcomma | Keys.Shift,
                Keys.OemQuestion | Keys.Shift, Keys.OemSemicolon | Keys.Shift, Keys.Divide, Keys.OemOpenBrackets })
                box.OnKeyDown(Key(k));
            // Shift+0 and Shift+9 give ")" and "(", Shift with comma, slash and semicolon gives
            // "<", "?" and ":", and the keypad Divide gives "/".
            Assert.Equal("aB)(.<?:/[", box.Text);
            // Tab and Ctrl+A are left unhandled for the caller.
            Assert.False(box.OnKeyDown(Key(Keys.Tab)));
            Assert.False(box.OnKeyDown(Key(Keys.A | Keys.Control)));
            // Delete removes the last character and OemClear empties the box; Back on an empty box
            // returns false.
            box.OnKeyDown(Key(Keys.Delete));
            Assert.Equal("aB)(.<?:/", box.Text);
            box.OnKeyDown(Key(Keys.OemClear));
            Assert.Equal("", box.Text);
            Assert.False(box.OnKeyDown(Key(Keys.Back)));

            box.SmsEntryMode = true;
            box.SmsTimeOut = 400;
            // In SMS mode repeated presses within SmsTimeOut cycle through a key's letters: 4,4
            // gives "h" and 3,3 gives "e".
            foreach (Keys k in new[] { Keys.D4, Keys.D4, Keys.D3, Keys.D3 })
                box.OnKeyDown(Key(k));
            Assert.Equal("he", box.Text);
            // Waiting past the 400 ms timeout commits the letter, so the next 3 starts a new
            // character.
            System.Threading.Thread.Sleep(500);
            box.OnKeyDown(Key(Keys.D3));
            Assert.Equal("hed", box.Text);
            // ShiftKey switches case for the following presses: five quick presses of 2 end on
            // "A", and after a second ShiftKey the keypad 2 pressed twice gives "b".
            box.OnKeyDown(Key(Keys.ShiftKey));
            box.OnKeyDown(Key(Keys.D2));
            box.OnKeyDown(Key(Keys.D2));
            box.OnKeyDown(Key(Keys.D2));
            box.OnKeyDown(Key(Keys.D2));
            box.OnKeyDown(Key(Keys.D2));
            Assert.Equal("hedA", box.Text);
            box.OnKeyDown(Key(Keys.ShiftKey));
            box.OnKeyDown(Key(Keys.NumPad2));
            box.OnKeyDown(Key(Keys.NumPad2));
            Assert.Equal("hedAb", box.Text);
            // With NumericOnly set, SMS mode enters the digit directly.
            box.NumericOnly = true;
            box.OnKeyDown(Key(Keys.D2));
            Assert.Equal("hedAb2", box.Text);
            box.SmsTimeOut = 2000;
        }

        [Fact]
        public void ListMovesSelectsPagesAndActivates()
        {
            Recorder cb = new Recorder();
            KeyCommandHelper keys = new KeyCommandHelper();
            // F2 and F1 are bound to the list's down and up commands and move it like the arrow
            // keys.
            keys.Bind(Keys.F2, "HLIST_DOWN");
            keys.Bind(Keys.F1, "HLIST_UP");
            string[] names = { "[Folder]", "Alien", "Aliens", "Dexter", "Lost", "Lost in Space", "The Big Lebowski", "The Rock" };
            WizUiList list = NewList(cb, keys, names);
            Assert.Equal(8, list.Count);
            Assert.Equal("[Folder]", list.getCurrentText());
            Assert.IsType<WizUiList.WizListContainer>(list.getItem(0));
            list.Activate();

            // Down then F2 reaches index 2 and F1 goes back to "Alien"; Up stops at index 0 until
            // AutoWrap lets it wrap to the last item and back.
            list.OnKeyDown(Key(Keys.Down));
            list.OnKeyDown(Key(Keys.F2));
            Assert.Equal(2, list.getCurrentItemIndex());
            list.OnKeyDown(Key(Keys.F1));
            Assert.Equal("Alien", list.getCurrentText());
            list.OnKeyDown(Key(Keys.Up));
            list.OnKeyDown(Key(Keys.Up));
            Assert.Equal(0, list.getCurrentItemIndex());
            list.AutoWrap = true;
            list.OnKeyDown(Key(Keys.Up));
            Assert.Equal("The Rock", list.getCurrentText());
            list.OnKeyDown(Key(Keys.Down));
            Assert.Equal(0, list.getCurrentItemIndex());
            list.AutoWrap = false;

            // Page Down moves five items, a full view, and scrolls so that item 5 is at the top.
            list.OnKeyDown(Key(Keys.Next));
            Assert.Equal(5, list.getCurrentItemIndex());
            Assert.Equal(5, list.TopmostViewableIndex);
            list.OnKeyDown(Key(Keys.Prior));
            Assert.Equal(0, list.getCurrentItemIndex());

            list.OnKeyDown(Key(Keys.Left));
            list.OnKeyDown(Key(Keys.Right));
            // Return activates the current item through the callback after the two exit calls.
            list.setCurrentIndex(3);
            list.OnKeyDown(Key(Keys.Return));
            Assert.Equal(new[] { "left", "right", "activate:Dexter" }, cb.Calls.ToArray());

            // With AutoPosition, a letter key jumps to the next item starting with it: L gives
            // "Lost", then T gives "The Big Lebowski".
            list.AutoPosition = true;
            list.setCurrentIndex(0);
            Assert.True(list.OnKeyDown(Key(Keys.L)));
            Assert.Equal("Lost", list.getCurrentText());
            list.OnKeyDown(Key(Keys.T));
            Assert.Equal("The Big Lebowski", list.getCurrentText());

            Assert.True(list.setSelectedItemWithText("Aliens"));
            Assert.Equal("Aliens", list.getCurrentText());
            // With multiple selections allowed, Return on a selected item clears its selection.
            list.AllowMultipleSelections = true;
            list.setSelected(4, true);
            list.setSelected(6, true);
            Assert.Equal(new[] { "Lost", "The Big Lebowski" }, list.getSelectedItems().Cast<AWizListItem>().Select(i => i.Text).Where(t => t != "Aliens").ToArray());
            list.setCurrentIndex(6);
            list.OnKeyDown(Key(Keys.Return));
            Assert.False(list.getItem(6).Selected);
            list.setCurrentIndex(0);
            // Return on the container at index 0 is handled and reported as an activation.
            Assert.True(list.OnKeyDown(Key(Keys.Return)));
            Assert.Equal("activate:[Folder]", cb.Calls.Last());
        }

        [Fact]
        public void ListClicksPositionTextAndImageCache()
        {
            string[] names = Enumerable.Range(1, 30).Select(i => "Item " + i.ToString("00")).ToArray();
            WizUiList list = NewList(new Recorder(), null, names);
            list.Activate();
            ArrayList rendered = list.GetRenderList();
            // Five visible rows plus the position element, which is drawn last.
            Assert.Equal(5 + 1, rendered.Count);
            GBPVRUiElement position = (GBPVRUiElement)rendered[rendered.Count - 1];
            Assert.Equal("ListPositionInfo", position.name);

            // Rows start at y 38 and are 6 high, so y 51 falls in row 2; the position text counts
            // from one, giving "3/30".
            Assert.True(list.OnClick(new PointF(40, 38 + 6 * 2 + 1)));
            Assert.Equal(2, list.getCurrentItemIndex());
            list.GetRenderList();
            Assert.Contains("[@positionText]=3/30 ", Field<string>(list, "mListPosHash"));
            // A click at y 72 moves one item forward when it lands at 90% of the 65-wide area
            // starting at x 30, and one item back at 10%.
            Assert.True(list.OnClick(new PointF(30 + 65 * 0.9f, 70 + 2)));
            Assert.Equal(3, list.getCurrentItemIndex());
            list.GetRenderList();
            Assert.True(list.OnClick(new PointF(30 + 65 * 0.1f, 70 + 2)));
            Assert.Equal(2, list.getCurrentItemIndex());
            Assert.False(list.OnClick(new PointF(1, 1)));

            // Scrolling through all thirty items leaves 16 entries in the item image cache and its
            // aging list, so older entries have been dropped.
            Hashtable cache = Field<Hashtable>(list, "itemUiCache");
            for (int i = 0; i < 25; i++)
            {
                list.OnKeyDown(Key(Keys.Down));
                list.GetRenderList();
            }
            ArrayList aging = Field<ArrayList>(list, "itemUiCacheAging");
            Assert.Equal(16, aging.Count);
            Assert.Equal(16, cache.Count);
            list.Deactivate();
            Assert.False(list.isActive());
            list.Dispose();
        }
    }
}
