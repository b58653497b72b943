// Stand-in for the PVR host's skin renderer (GBPVRX2.SkinHelper2) and its button
// (GBPVRX2.UiSupport.UiButton). It reads a skin XML and draws the composite images' texts and the
// images that parameters hand in; the skin's own image files are blank placeholders.
// Skin form: <settings screenSize="w,h"> with
//   <TextStyles><TextStyle name="" font="" size="" color=""/></TextStyles>
//   <Placements><Placement name="" loc="x,y" size="w,h" [offset=""] [rows=""]/></Placements>
//   <CompositeImages><CompositeImage name="" size="w,h"> DrawText | DrawTextWithOutline
//     (loc, size, textStyle, text) and DrawImage (loc, size, fileName) children </CompositeImage>
// Placement and composite sizes are percentages of the screen; child loc/size are percentages
// of the composite image. A text, textStyle or fileName starting with @ is taken from the
// parameters; a child with condition="@name" is drawn only when that parameter is not "false".
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Xml;
using GBPVR.Public;

namespace GBPVRX2
{
    public class SkinHelper2
    {
        /// <summary>Supplies an image that a composite draws from a parameter.</summary>
        public interface GetImageCallback
        {
            Image GetImage(Hashtable parameters, string name, int width, int height);
        }

        private readonly XmlDocument mDocument = new XmlDocument();
        private readonly Hashtable mFonts = new Hashtable();
        private readonly Size mScreenSize = new Size(720, 576);

        public SkinHelper2(string skinFile)
        {
            mDocument.XmlResolver = null;
            mDocument.Load(skinFile);
            XmlAttribute screen = mDocument.DocumentElement.Attributes["screenSize"];
            if (screen != null)
            {
                PointF p = pair(screen.Value);
                mScreenSize = new Size((int)p.X, (int)p.Y);
            }
        }

        private static PointF pair(string text)
        {
            string[] parts = text.Split(',');
            return new PointF(float.Parse(parts[0].Trim(), NumberFormatInfo.InvariantInfo),
                float.Parse(parts[1].Trim(), NumberFormatInfo.InvariantInfo));
        }

        private XmlNode composite(string name)
        {
            return mDocument.SelectSingleNode("/settings/CompositeImages/CompositeImage[@name=\"" + name + "\"]");
        }

        private XmlNode requiredComposite(string name)
        {
            XmlNode node = name == null ? null : composite(name);
            if (node == null) throw new ArgumentException("CompositeImage not defined in skin: " + name);
            return node;
        }

        public XmlDocument getBackingDocument()
        {
            return mDocument;
        }

        public Size getCurrentScreenSize()
        {
            return mScreenSize;
        }

        public XmlNode getPlacementNode(string name)
        {
            return mDocument.SelectSingleNode("/settings/Placements/Placement[@name=\"" + name + "\"]");
        }

        public bool checkPlacementRectDefined(string name)
        {
            return getPlacementNode(name) != null;
        }

        public bool checkCompositeImageDefined(string name)
        {
            return name != null && composite(name) != null;
        }

        public PointF getPlacementPos(string name)
        {
            XmlNode node = getPlacementNode(name);
            if (node == null) throw new ArgumentException("Placement not defined in skin: " + name);
            return pair(node.Attributes["loc"].Value);
        }

        public RectangleF getPlacementRect(string name)
        {
            PointF loc = getPlacementPos(name);
            PointF size = pair(getPlacementNode(name).Attributes["size"].Value);
            return new RectangleF(loc.X, loc.Y, size.X, size.Y);
        }

        /// <summary>True when the composite is missing or draws nothing.</summary>
        public bool isNamedImageEmpty(string name)
        {
            XmlNode node = name == null ? null : composite(name);
            return node == null || node.SelectNodes("*").Count == 0;
        }

        public SizeF getNamedImageRelativeSize(string name)
        {
            PointF size = pair(requiredComposite(name).Attributes["size"].Value);
            return new SizeF(size.X, size.Y);
        }

        public Size getNamedImagePixelSize(string name)
        {
            SizeF rel = getNamedImageRelativeSize(name);
            return new Size(Math.Max(1, (int)Math.Round(rel.Width * mScreenSize.Width / 100f)),
                Math.Max(1, (int)Math.Round(rel.Height * mScreenSize.Height / 100f)));
        }

        public Font getNamedFont(string styleName)
        {
            Font font = (Font)mFonts[styleName];
            if (font == null)
            {
                XmlNode style = mDocument.SelectSingleNode("/settings/TextStyles/TextStyle[@name=\"" + styleName + "\"]");
                string family = style != null && style.Attributes["font"] != null ? style.Attributes["font"].Value : "DejaVu Sans";
                float size = style != null && style.Attributes["size"] != null ? float.Parse(style.Attributes["size"].Value, NumberFormatInfo.InvariantInfo) : 16f;
                font = new Font(family, size, GraphicsUnit.Pixel);
                mFonts[styleName] = font;
            }
            return font;
        }

        private Color namedColor(string styleName)
        {
            XmlNode style = mDocument.SelectSingleNode("/settings/TextStyles/TextStyle[@name=\"" + styleName + "\"]");
            return style != null && style.Attributes["color"] != null ? Color.FromName(style.Attributes["color"].Value) : Color.White;
        }

        public Image getNamedImage(string name, Hashtable parameters)
        {
            Bitmap image = new Bitmap(getNamedImagePixelSize(name).Width, getNamedImagePixelSize(name).Height);
            getNamedImage(image, name, parameters);
            return image;
        }

        /// <summary>Draws the composite's texts and parameter images into the given image.</summary>
        public void getNamedImage(Image image, string name, Hashtable parameters)
        {
            XmlNode node = requiredComposite(name);
            if (parameters == null) parameters = new Hashtable();
            using (Graphics g = Graphics.FromImage(image))
            {
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                foreach (XmlNode child in node.SelectNodes("*"))
                {
                    XmlAttribute condition = child.Attributes["condition"];
                    if (condition != null && "false".Equals(Convert.ToString(parameters[condition.Value]), StringComparison.OrdinalIgnoreCase))
                        continue;
                    PointF loc = child.Attributes["loc"] != null ? pair(child.Attributes["loc"].Value) : new PointF(0, 0);
                    PointF size = child.Attributes["size"] != null ? pair(child.Attributes["size"].Value) : new PointF(100, 100);
                    RectangleF box = new RectangleF(image.Width * loc.X / 100f, image.Height * loc.Y / 100f,
                        image.Width * size.X / 100f, image.Height * size.Y / 100f);
                    if (child.Name == "DrawText" || child.Name == "DrawTextWithOutline")
                    {
                        string text = resolve(child, "text", parameters);
                        string style = resolve(child, "textStyle", parameters);
                        using (Brush brush = new SolidBrush(namedColor(style)))
                            g.DrawString(text, getNamedFont(style), brush, box);
                    }
                    else if (child.Name == "DrawImage")
                    {
                        XmlAttribute file = child.Attributes["fileName"];
                        if (file == null || !file.Value.StartsWith("@")) continue; // skin image: blank placeholder
                        object value = parameters[file.Value];
                        Image drawn = value as Image;
                        if (value is GetImageCallback)
                            drawn = ((GetImageCallback)value).GetImage(parameters, file.Value, (int)box.Width, (int)box.Height);
                        if (drawn != null) g.DrawImage(drawn, box);
                    }
                }
            }
        }

        private static string resolve(XmlNode child, string attribute, Hashtable parameters)
        {
            XmlAttribute a = child.Attributes[attribute];
            string text = a == null ? "" : a.Value;
            if (text.StartsWith("@"))
                text = parameters.ContainsKey(text) ? Convert.ToString(parameters[text]) : "";
            return text;
        }

        /// <summary>Releases the fonts this helper has made.</summary>
        public void DisposeResources()
        {
            foreach (Font f in mFonts.Values) f.Dispose();
            mFonts.Clear();
        }
    }
}

namespace GBPVRX2.UiSupport
{
    /// <summary>A skin button: the normal or selected composite drawn with its caption as @text.</summary>
    public class UiButton
    {
        public enum ButtonStates { Normal, Selected }

        public string name;
        public RectangleF position;
        public ButtonStates buttonState = ButtonStates.Normal;
        private readonly GBPVRX2.SkinHelper2 mSkin;
        private readonly string mNormalImage;
        private readonly string mSelectedImage;
        private readonly ArrayList mMade = new ArrayList();
        private bool mChanged = true;

        public UiButton(GBPVRX2.SkinHelper2 skinHelper, string caption, RectangleF position, string normalImage, string selectedImage)
        {
            mSkin = skinHelper;
            name = caption;
            this.position = position;
            mNormalImage = normalImage;
            mSelectedImage = selectedImage;
        }

        public void ChangeName(string caption)
        {
            name = caption;
            mChanged = true;
        }

        public void Activate()
        {
            buttonState = ButtonStates.Selected;
            mChanged = true;
        }

        public void Deactivate()
        {
            buttonState = ButtonStates.Normal;
            mChanged = true;
        }

        public bool isActive()
        {
            return buttonState == ButtonStates.Selected;
        }

        public ArrayList GetRenderList()
        {
            Hashtable parameters = new Hashtable();
            parameters["@text"] = name;
            string image = isActive() ? mSelectedImage : mNormalImage;
            GBPVRUiElement element = new GBPVRUiElement(name, position, mSkin.getNamedImage(image, parameters));
            element.forceRefresh = mChanged;
            mMade.Add(element);
            ArrayList list = new ArrayList();
            list.Add(element);
            return list;
        }

        /// <summary>True once after a change.</summary>
        public bool MoreRenderingRequired()
        {
            bool changed = mChanged;
            mChanged = false;
            return changed;
        }

        /// <summary>The elements this button has handed out, for the host to release.</summary>
        public ArrayList getDisposeList()
        {
            ArrayList list = new ArrayList(mMade);
            mMade.Clear();
            return list;
        }
    }
}
