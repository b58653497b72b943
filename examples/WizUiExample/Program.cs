/*
 * Builds a plug-in helper from an in-memory configuration and a skin read from skin.xml beside the
 * executable. It then registers four controls with one WizControlManager and drives them with
 * scripted key presses and one click, moving focus with setFocus between the steps. Finally, each
 * control's render list is drawn onto a bitmap the size of the skin's screen and saved as a PNG,
 * with the output path taken from the first argument.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using GBPVR.Public;
using GBPVRX2;
using WizUtilities.WizUiHelper;

namespace WizUiExample
{
    /// <summary>
    /// Does the PVR host's part for a plug-in's WizUiHelper controls, and no more: loads the skin,
    /// sets the plug-in helper, builds the controls in a WizControlManager, passes keys and a click
    /// through the manager's current control and draws every render list into one PNG.
    ///   WizUiExample [out.png]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string output = args.Length > 0 ? args[0] : "wizui-example.png";
            XmlDocument config = new XmlDocument();
            config.LoadXml("<settings><LoggingLevel>Info</LoggingLevel><PluginSettings /></settings>");
            // This is set before any control is made; until this call,
            // PluginHelperFactory.getPluginHelper returns null.
            PluginHelperFactory.setPluginHelper(new PluginHelper(config, "PC-EXAMPLE"));
            SkinHelper2 skin = new SkinHelper2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skin.xml"));
            KeyCommandHelper keys = new KeyCommandHelper();
            // PageDown is the only key bound. The list is given this helper, so the PageDown sent
            // to it later maps to HLIST_DOWN, and any other key maps to null.
            keys.Bind(Keys.PageDown, "HLIST_DOWN");

            WizControlManager manager = new WizControlManager();
            WizUiLabel title = new WizUiLabel(skin, "Title", "WizUiHelper example", "LabelNormal");
            WizUiButtonList buttons = new WizUiButtonList(skin, "Buttons", new[] { "Play", "Record", "Delete", "Exit" });
            WizUiTextBox notes = new WizUiTextBox(skin, "Notes", "Notes: ", "TextNormal", "TextSelected");
            WizUiList list = new WizUiList(skin, "List", null, keys);
            ArrayList items = new ArrayList();
            foreach (string name in new[] { "Alien", "Aliens", "Lost", "The Big Lebowski", "The Rock", "Dexter", "Lost in Space" })
            {
                WizUiList.WizListItem item = new WizUiList.WizListItem();
                item.Text = name;
                items.Add(item);
            }
            list.setItemList(items);
            manager.AddControl(title);
            manager.AddControl(buttons);
            manager.AddControl(notes);
            manager.AddControl(list);

            // The host hands each key and click to the control that has focus.
            manager.setFocus(buttons);
            manager.CurrentControl.OnKeyDown(new KeyEventArgs(Keys.Down));
            manager.CurrentControl.OnKeyDown(new KeyEventArgs(Keys.Down));
            manager.CurrentControl.OnKeyDown(new KeyEventArgs(Keys.Down));
            manager.setFocus(FocusDirection.NEXT_CONTROL);
            foreach (Keys k in new[] { Keys.H, Keys.I, Keys.Space, Keys.T, Keys.H, Keys.E, Keys.R, Keys.E, Keys.D1 | Keys.Shift })
                manager.CurrentControl.OnKeyDown(new KeyEventArgs(k));
            manager.setFocus(FocusDirection.NEXT_CONTROL);
            manager.CurrentControl.OnKeyDown(new KeyEventArgs(Keys.Down));
            manager.CurrentControl.OnKeyDown(new KeyEventArgs(Keys.PageDown));
            list.GetRenderList();
            // The point works out to (40, 38 + 18 + 1) = (40, 57).
            manager.CurrentControl.OnClick(new PointF(40, 38 + 6 * 3 + 1));
            Console.WriteLine(manager.ToString());
            Console.WriteLine("Button: " + buttons.Text + "  Notes: " + notes.Text + "  List: " + list.getCurrentText());

            // The size comes from the skin's screenSize attribute, or 720x576 when the skin has
            // none.
            using (Bitmap screen = new Bitmap(skin.getCurrentScreenSize().Width, skin.getCurrentScreenSize().Height))
            using (Graphics g = Graphics.FromImage(screen))
            {
                g.Clear(Color.FromArgb(20, 30, 60));
                // Element rects are in hundredths of the screen, so each position is scaled. On a
                // 720x576 screen, sx is 7.2 and sy is 5.76, so a rect at (10, 20) lands at pixel
                // (72, 115.2).
                float sx = screen.Width / 100f, sy = screen.Height / 100f;
                foreach (AWizUiControl control in manager.ControlList)
                    foreach (GBPVRUiElement e in control.GetRenderList())
                        g.DrawImage(e.image, e.rect.X * sx, e.rect.Y * sy, e.image.Width, e.image.Height);
                screen.Save(output, ImageFormat.Png);
            }
            Console.WriteLine("Drawn to " + output);
            manager.Dispose();
            return 0;
        }
    }
}
