/*
 * A push-button control that places a UiButton at a skin placement and forwards activation,
 * rendering and caption changes to it. The indexed constructors lay out a series of buttons from
 * one placement by stepping index times the placement's offset attribute along a row or a column.
 * StandardButtonOrigin can redo that layout, treating the placement point as the button's
 * horizontal centre. Every constructor checks that the placement and both composite images exist
 * in the skin, and throws if any of them is missing.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Xml;

using System.Windows.Forms;

using GBPVR.Public;
using GBPVRX2.UiSupport;

namespace WizUtilities.WizUiHelper
{
    public class WizUiButton : AWizUiControl, IDisposable
    {
        /// <summary>
        /// The wrapped skin button, which holds its own position; that position is copied from
        /// Location at construction and again in StandardButtonOrigin.
        /// </summary>
        private UiButton me;
        private bool mButtonsInRow = false;
        private int mButtonIndex = 0;

        /// <summary>
        /// Uses the ButtonNormal and ButtonSelected composite images.
        /// </summary>
        public WizUiButton(GBPVRX2.SkinHelper2 skinHelper, string placementName, string caption)
            : this(skinHelper, placementName, caption, "ButtonNormal", "ButtonSelected")
        {
        }

        public WizUiButton(GBPVRX2.SkinHelper2 skinHelper, string placementName, string caption, string normalImageName, string selectedImageName)
            : base(skinHelper, placementName, normalImageName, selectedImageName)
        {
            me = new UiButton(skinHelper, caption, Location, normalImageName, selectedImageName);
            assertSkinElements();
        }

        public WizUiButton(GBPVRX2.SkinHelper2 skinHelper, string placementName, string caption, int index)
            : this(skinHelper, placementName, caption, "ButtonNormal", "ButtonSelected", index)
        {
        }

        public WizUiButton(GBPVRX2.SkinHelper2 skinHelper, string placementName, string caption, string normalImageName, string selectedImageName, int index)
            : this(skinHelper, placementName, caption, normalImageName, selectedImageName, index, false)
        {
        }

        public WizUiButton(GBPVRX2.SkinHelper2 skinHelper, string placementName, string caption, string normalImageName, string selectedImageName, int index, bool buttonsInRow)
        : base(skinHelper, placementName, normalImageName, selectedImageName)
        {
            PointF item = skinHelper.getPlacementPos(placementName);
            float X = item.X;
            float Y = item.Y;

            XmlNode pn;
            pn = skinHelper.getPlacementNode(placementName);
            // The placement node must carry an offset attribute, which is parsed with the
            // invariant culture, so a dot is the decimal separator.
            float offset = float.Parse(pn.Attributes.GetNamedItem("offset").InnerText, NumberFormatInfo.InvariantInfo);

            mButtonsInRow = buttonsInRow;
            mButtonIndex = index;
            // Example: placement (0.1, 0.2), offset 0.05 and index 3 give Y = 0.35 in a column or
            // X = 0.25 in a row; width and height stay as the base constructor set them.
            if (buttonsInRow)
                Location = new RectangleF(X + (index * offset), Y, Location.Size.Width, Location.Height);
            else
                Location = new RectangleF(X, Y + (index * offset), Location.Size.Width, Location.Height);

            me = new UiButton(skinHelper, caption, Location, normalImageName, selectedImageName);

            assertSkinElements();
        }

        public bool StandardButtonOrigin()
        {
            if (ControlDebugLogging)
                WizInfo.LogInfoMessage("WizUiButton", "StandardButtonOrigin()", "** Switching button placement logic");

            // The position is recomputed from the placement on each call, so repeated calls give
            // the same result rather than shifting the button further.
            PointF item = skinHelper.getPlacementPos(placementName);
            float X = item.X;
            float Y = item.Y;

            XmlNode pn;
            pn = skinHelper.getPlacementNode(placementName);

            float offset = 0;

            try
            {
                // Here the offset is optional: if it cannot be read, it stays 0 and all indexed
                // buttons share one position.
                offset = float.Parse(pn.Attributes.GetNamedItem("offset").InnerText, NumberFormatInfo.InvariantInfo);
            }
            catch{}

            // X is moved left by half the width, so X 0.5 and width 0.2 give a left edge of 0.4.
            if (mButtonsInRow)
                Location = new RectangleF(X-(Location.Width/2) + (mButtonIndex * offset), Y, Location.Size.Width, Location.Height);
            else
                Location = new RectangleF(X-(Location.Width/2), Y + (mButtonIndex * offset), Location.Size.Width, Location.Height);

            // The UiButton keeps its own position, so it is updated as well.
            me.position = Location;

            return true;
        }

        private void assertSkinElements()
        {
            if (!checkPlacementName())
                throw new Exception("Placement name (" + placementName + ") does not exist in skin.");

            if (!checkCompositeImageName(normalImageName))
                throw new Exception("Composite normalImage name (" + normalImageName + ") does not exist in skin.");

            if (!checkCompositeImageName(selectedImageName))
                throw new Exception("Composite selectedImage name (" + selectedImageName + ") does not exist in skin.");
        }

        public override void Dispose()
        {
            WizInfo.LogMessage("WizUiButton", "Dispose()", placementName + " caption: " + Text);
            // Hiding the button first raises the redraw flag; then each element's image is
            // disposed before the element list is handed to the plugin helper.
            Visible = false;
            ArrayList list = me.getDisposeList();

            foreach (GBPVRUiElement e in list)
            {
                if (e != null)
                    e.image.Dispose();
            }
            PluginHelperFactory.getPluginHelper().DisposeResources(list);
        }

        public string Text
        {
            get { return me.name; }
            set { me.ChangeName(value); }
        }

        public override void Activate()
        {
            me.Activate();
        }

        public override void Deactivate()
        {
            me.Deactivate();
        }

        public override ArrayList GetRenderList()
        {
            ArrayList list = new ArrayList();
            if (Visible)
            {
                // A hidden button returns an empty list, and null elements from the UiButton are
                // skipped.
                foreach (GBPVRUiElement e in me.GetRenderList())
                    if (e != null)
                        list.Add(e);
            }
            return list;
        }

        public override bool MoreRenderingRequired()
        {
            bool retVal = false;

            // Asks the UiButton rather than the base one-shot flag, and reports nothing while the
            // button is hidden.
            if (Visible)
                retVal = me.MoreRenderingRequired();

            return retVal;
        }

        public override string ToString()
        {
            string dump = base.ToString();

            dump = dump + "  Caption       : " + me.name + "\n";
            dump = dump + "  State         : " + me.buttonState.ToString() + "\n";
            dump = dump + "  Active        : " + me.isActive() + "\n";

            return dump;
        }

    }
}
