/*
 * Draws a scrollable, word-wrapped text box from a skin composite image. When mLineBreaks is null,
 * GetRenderList renders the current image once as a measuring canvas and calls
 * calculateLineBreaks, which records the character offset where each wrapped line starts.
 * GetRenderList then cuts the text between the first visible line's offset and the offset after
 * the last visible line, and adds scroll flags. It rebuilds the normal or selected image only when
 * the argument hash key changes. Text and argument changes null mLineBreaks and zero
 * mNumberOfLines so wrapping is redone, while keys, clicks and Alt steps move mFirstViewableLine.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using GBPVR.Public;
using GBPVRX2;

namespace WizUtilities.WizUiHelper
{
    /// <summary>
    /// Multi-line text box with inline scrolling and automatic word wrap, painful to construct
    /// </summary>
    public class WizUiTextBox : AWizUiControl, IDisposable
    {
        // State
        private GBPVRUiElement selectedUiElement = null;
        /// <summary>
        /// Cached skin elements for the inactive and active states, reused between renders; only
        /// their images are swapped when the arguments change.
        /// </summary>
        private GBPVRUiElement normalUiElement = null;
        /// <summary>
        /// Hash key of whichever element was built or updated last; both states share it.
        /// </summary>
        private string mImageHashKey = "";

        private ArrayList mLineBreaks;
        /// <summary>
        /// After calculation this is the entry count minus one, the index of the last line;
        /// initializeWordBreakArray sets it to 1 for the single seed entry.
        /// </summary>
        private int mNumberOfLines = 0;
        /// <summary>
        /// Index into mLineBreaks of the top visible line.
        /// </summary>
        private int mFirstViewableLine = 0;
        /// <summary>
        /// Top line at which the view reaches the last line: mNumberOfLines - mViewableLines,
        /// floored at 0.
        /// </summary>
        private int mLastViewableTopLine = 0;
        /// <summary>
        /// Visible lines minus one; GetRenderList shows lines mFirstViewableLine through
        /// mFirstViewableLine + mViewableLines.
        /// </summary>
        private int mViewableLines = 0;

        /// <summary>
        /// Line step for Alt+Up/Down; the setter keeps it in 1..5.
        /// </summary>
        private int mScrollAmount = 2;

        private bool mLocked = false;
        private bool mPasswordField = false;
        private bool mNumericOnly = false;

        public WizUiTextBox(SkinHelper2 skinHelper, string placementName, string text, string normalImageName, string selectedImageName) :
            this(skinHelper, placementName, createTextArgHashtable(text), normalImageName, selectedImageName) { }

        private Hashtable mParameters = new Hashtable();
        /// <summary>
        /// Construct a text box.
        /// </summary>
        /// <param name="skinHelper"></param>
        /// <param name="placementName"></param>
        /// <param name="parameters">Tokenized values to replace arguments in XML</param>
        public WizUiTextBox(SkinHelper2 skinHelper, string placementName, Hashtable parameters,
                string normalImageName, string selectedImageName) :
                base(skinHelper, placementName, normalImageName, selectedImageName)
        {
            // setArgs runs before the skin check, so the arguments are already in place when
            // assertSkinElements throws for a missing placement or image.
            if (ControlDebugLogging) WizInfo.LogMessage("WizUiTextBox", "ctor", "PlacementName: " + placementName);

            if (parameters == null) parameters = new Hashtable();
            setArgs(parameters);
            assertSkinElements();
        }

        public override void forceRefresh()
        {
            // The fresh "lastUpdate" value is copied into every render argument table, so it
            // reaches GetImageHashKey on each refresh.
            mParameters["lastUpdate"] = AWizUiControl.NowTimeStamp();
            base.forceRefresh();
        }

        /// <summary>
        /// Confirms all required elements exist in skin file
        /// </summary>
        private void assertSkinElements()
        {
            // Both the normal and the selected composite image must exist, since either may be
            // rendered depending on isActive.
            if (!checkPlacementName()) throw new Exception("Placement name (" + placementName + ") does not exist in skin.");
            if (!checkCompositeImageName(normalImageName)) throw new Exception("Composite normalImage name (" + normalImageName + ") does not exist in skin.");
            if (!checkCompositeImageName(selectedImageName)) throw new Exception("Composite selectedImage name (" + selectedImageName + ") does not exist in skin.");
        }

        /// <summary>
        /// For caps users (not dynamic args) 
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private static Hashtable createTextArgHashtable(string token)
        {
            Hashtable localArgHashtable = new Hashtable();
            localArgHashtable["@text"] = token;
            return localArgHashtable;
        }

        /// <summary>
        /// Dispose the images
        /// </summary>
        /// 
        public override void Dispose()
        {
            // After this, mParameters is null, so the control must not be used again. An element
            // whose image Dispose throws is left out of the list handed to the plugin helper.
            WizInfo.LogMessage("WizUiTextBox", "Dispose()", PlacementName);

            mRenderingRequired = false;

            skinHelper.DisposeResources();

            ArrayList elementsToDispose = new ArrayList();

            if (normalUiElement != null)
            {
                try
                {
                    normalUiElement.image.Dispose();		// Skin Images 
                    elementsToDispose.Add(normalUiElement);
                }
                catch { }
            }

            if (selectedUiElement != null)
            {
                try
                {
                    selectedUiElement.image.Dispose();		// Skin Images 
                    elementsToDispose.Add(selectedUiElement);
                }
                catch { }
            }

            if (mParameters != null)
            {
                // Argument values such as images are owned by the control and disposed with it.
                foreach (DictionaryEntry de in mParameters)
                    if (de.Value is IDisposable)
                    {
                        try { ((IDisposable)de.Value).Dispose(); }
                        catch { }
                    }

                mParameters = null;
            }

            PluginHelperFactory.getPluginHelper().DisposeResources(elementsToDispose);

            normalUiElement = null;
            selectedUiElement = null;

        }

        /// <summary>
        /// Add an argument that will be used when the composite image is generated
        /// </summary>
        /// <example>
        /// If the composite image xml contains a function that references
        /// "'PAT'", this routine may be called to set "PAT" to a value to be used when rendering.
        /// The token used when rendering will be $@PAT.
        /// </example>
        /// <param name="argName"></param>
        /// <param name="value"></param>
        public void addArg(string argName, object value)
        {
            // Any argument can change wrapping, because calculateLineBreaks resolves the "text"
            // and "textStyle" attributes through mParameters.
            mParameters[argName] = value;
            mLineBreaks = null;
            mNumberOfLines = 0;
            forceRefresh();
        }

        /// <summary>
        /// For caps, replace all args with a new hashtable
        /// </summary>
        /// <param name="args"></param>
        public void setArgs(Hashtable args)
        {
            // Clear writes into the old table first; the caller's table then becomes the control's
            // own, and forceRefresh adds "lastUpdate" to it.
            this.Clear();
            mParameters = args;
            mLineBreaks = null;
            mNumberOfLines = 0;
            forceRefresh();
        }

        #region "Text handling functions"
        /// <summary>
        /// Set/Get the text field.  Note textbox does NOT respect $ replacement.
        /// </summary>
        public string Text
        {
            get
            {
                // A missing "@text" reads as "", because null concatenates to empty.
                return "" + mParameters["@text"];
            }
            set
            {
                // Every set, even of the same value, drops the line breaks. The next render then
                // recalculates them and scrolls back to the top.
                Clear();
                mParameters["@text"] = value;
                mLineBreaks = null;
                mNumberOfLines = 0;
                forceRefresh();
            }
        }

        /// <summary>
        /// True will disable keyboard non-numeric input, fixes the mythtv info user protocol which is numeric but string type
        /// </summary>
        public bool NumericOnly
        {
            // Passed to ProcessKeystroke on each edit key.
            get
            {
                return mNumericOnly;
            }
            set
            {
                mNumericOnly = value;
            }
        }

        /// <summary>
        /// When set, OnKeyDown skips editing, and the active image gets no "_" cursor.
        /// </summary>
        public bool Locked
        {
            get
            {
                return mLocked;
            }
            set
            {
                mLocked = value;
            }
        }

        /// <summary>
        /// The visible slice is drawn as the same number of '*' characters, while the stored text
        /// is left unchanged.
        /// </summary>
        public bool PasswordText
        {
            get
            {
                return mPasswordField;
            }
            set
            {
                mPasswordField = value;
            }
        }

        /// <summary>
        /// Clear text, but NOT image data (dynamic artwork)
        /// </summary>
        public void ClearAllContent()
        {
            // Replaces the whole table, so every earlier argument is dropped and only an empty
            // "@text" remains.
            mParameters = new Hashtable();
            mParameters["@text"] = "";
            mLineBreaks = null;
            mNumberOfLines = 0;
            forceRefresh();
        }

        /// <summary>
        /// Clear only text, normally ignored when not visible
        /// </summary>
        public void Clear()
        {
            // Keeps all other arguments and only empties the text.
            mParameters["@text"] = "";
            mLineBreaks = null;
            mNumberOfLines = 0;
            forceRefresh();
        }

        public int ScrollAmount
        {
            get
            {
                return mScrollAmount;
            }
            set
            {
                // Values outside 1..5 are ignored, so setting 7 keeps the previous step.
                if (value >= 1 && value <= 5) mScrollAmount = value;
            }
        }
        #endregion

        #region "IWizUiControl overrides"
        public override void Activate()
        {
            // the selected image may wrap the text in another area than the normal one
            if (!isActive && selectedImageName != normalImageName)
                mLineBreaks = null;
            // Refreshes on every activation, even when already active.
            forceRefresh();
            isActive = true;
        }

        public override void Deactivate()
        {
            // Unlike Activate, no refresh is requested here.
            if (isActive && selectedImageName != normalImageName)
                mLineBreaks = null;
            isActive = false;
        }

        bool isActive = false;
        /// <summary>
        /// Builds a split array that contains the word break strings in position 0, index in string in position 1.
        /// </summary>
        private void initializeWordBreakArray()
        {
            mLineBreaks = new ArrayList();
            mFirstViewableLine = 0;
            mLastViewableTopLine = 0;
            mViewableLines = 0;

            WizUiList.WizListItem wli = new WizUiList.WizListItem();
            wli.AddProperty("@word", "");
            wli.AddProperty("@index", 0);

            mLineBreaks.Add(wli);
            mNumberOfLines = 1;
        }

        private void calculateLineBreaks(Image image, string name)
        {
            initializeWordBreakArray();
            // XPath finding the composite image definition with this name in the skin document.
            string xml = "/settings/CompositeImages/CompositeImage[@name=\"" + name + "\"]";
            System.Xml.XmlNode XmlCompImage = skinHelper.getBackingDocument().SelectSingleNode(xml);

            if (XmlCompImage == null) return;

            Graphics graphics = Graphics.FromImage(image);
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

            System.Xml.XmlNode drawTextNode = null;

            foreach (System.Xml.XmlNode xmlNode in XmlCompImage)
                if (xmlNode.Name == "DrawText" || xmlNode.Name == "DrawTextWithOutline")
                {
                    // typically, function is the first node, so continue to next if this is not it.
                    drawTextNode = xmlNode;
                    break;
                }

            if (drawTextNode == null)
            {
                graphics.Dispose();
                return;
            }

            // "loc" holds "x,y" as percentages of the image size. Example: on a 400 px wide image,
            // "5,10" gives x = 20 px. The invariant culture makes "." the decimal separator in any
            // locale.
            string drawAtLocation = drawTextNode.Attributes.GetNamedItem("loc").InnerText;
            float drawTextLocationX = (image.Width / 100.0f) * float.Parse(drawAtLocation.Substring(0, drawAtLocation.IndexOf(",")).Trim(),
                System.Globalization.NumberFormatInfo.InvariantInfo);
            float drawTextLocationY = (image.Height / 100.0f) * float.Parse(drawAtLocation.Substring(drawAtLocation.IndexOf(",") + 1).Trim(),
                System.Globalization.NumberFormatInfo.InvariantInfo);

            string drawAtSize = drawTextNode.Attributes.GetNamedItem("size").InnerText;
            float drawTextSizeX = (image.Width / 100.0f) * float.Parse(drawAtSize.Substring(0, drawAtSize.IndexOf(",")).Trim(),
                System.Globalization.NumberFormatInfo.InvariantInfo);
            float drawTextSizeY = (image.Height / 100.0f) * float.Parse(drawAtSize.Substring(drawAtSize.IndexOf(",") + 1).Trim(),
                System.Globalization.NumberFormatInfo.InvariantInfo);

            string fontAttributes = drawTextNode.Attributes.GetNamedItem("textStyle").InnerText;
            // A textStyle starting with '@' is looked up in the arguments, and that value is used
            // as the font name.
            if (fontAttributes[0] == '@' && mParameters.ContainsKey(fontAttributes))
            {
                fontAttributes = (string)mParameters[fontAttributes];
            }

            Font font = skinHelper.getNamedFont(fontAttributes);

            string fieldToDraw = drawTextNode.Attributes.GetNamedItem("text").InnerText;
            // When the "@" name is not among the arguments, the literal attribute text is measured
            // instead.
            if (fieldToDraw[0] == '@')
            {
                if (mParameters.ContainsKey(fieldToDraw))
                {
                    fieldToDraw = (string)mParameters[fieldToDraw];
                }
            }

            string[] wordBreaksSplit = null;
            // With Unix line breaks only, a space is inserted before each "\n" so the split below
            // keeps the newline at the start of the following word, which forces a break. The
            // text itself lacks those spaces, so break offsets leave them out.
            bool unixLineBreaks = fieldToDraw.IndexOf("\r\n") < 0 && fieldToDraw.IndexOf("\n") > -1;
            if (unixLineBreaks)
                fieldToDraw = fieldToDraw.Replace("\n", " \n");

            // With "\r\n" text, splitting on '\r' leaves "\n" at the start of the next piece, so
            // the loop's newline test breaks there too.
            wordBreaksSplit = fieldToDraw.Split(' ', '\r');

            string phraseBefore = "";
            string phraseLast = "";
            string lastWord = "";

            int textControlWidth = (int)(drawTextSizeX - drawTextLocationX);
            int textControlHeight = (int)(drawTextSizeY - drawTextLocationY);

            foreach (string wordBreak in wordBreaksSplit)
            {
                phraseBefore = phraseBefore + wordBreak + " ";
                int widthOfPhrase = MeasureDisplayStringWidth(graphics, phraseBefore, font);
                System.Diagnostics.Debug.WriteLine("Before: " + phraseBefore + " UsedWidth[" + widthOfPhrase + "]  Max[ " + textControlWidth + "]");

                if (widthOfPhrase >= textControlWidth || wordBreak.Contains("\n"))
                {
                    WizUiList.WizListItem wli = new WizUiList.WizListItem();
                    wli.AddProperty("@word", lastWord);
                    // In Unix mode each inserted space before "\n" is counted back out, so the
                    // offset points into the original text.
                    wli.AddProperty("@index", phraseLast.Length - (unixLineBreaks ? phraseLast.Split('\n').Length - 1 : 0));
                    mLineBreaks.Add(wli);
                    phraseBefore = wordBreak + " ";
                }

                phraseLast = phraseLast + wordBreak + " ";
                lastWord = wordBreak;
            }

            System.Diagnostics.Debug.WriteLine("Text-Last: " + phraseLast);

            // Integer division. Example: a 200 px area with a 20 px font gives 10 lines, stored as
            // 9.
            mViewableLines = textControlHeight / font.Height - 1;
            if (mViewableLines < 0) mViewableLines = 0;

            mFirstViewableLine = 0;
            mNumberOfLines = mLineBreaks.Count - 1;
            mLastViewableTopLine = mNumberOfLines - mViewableLines;
            if (mLastViewableTopLine < 0) mLastViewableTopLine = 0;

            graphics.Dispose();
        }

        /// <summary>
        /// Width in pixels of the scratch bitmap M2 scans.
        /// </summary>
        private const int max = 32;
        /// <summary>
        /// MeasureString includes padding, so this measures the drawn width instead. It draws text
        /// + "|" so the bar sits near the right edge of a one-row bitmap, then subtracts the blank
        /// columns right of the bar plus one. Example: a measured 120 whose bar lands in column 27
        /// loses 5 (columns 31..27) and returns 115.
        /// </summary>
        private static int M2(Graphics graphics, string text, Font font)
        {
            StringFormat stringFormat = new StringFormat(StringFormat.GenericTypographic);
            stringFormat.Alignment = StringAlignment.Near;

            Bitmap bm = new Bitmap(max, 1, graphics);
            SizeF sf = graphics.MeasureString(text, font);

            Graphics bmGraphics = Graphics.FromImage(bm);
            int result = (int)sf.Width;
            if (bmGraphics != null)
            {
                bmGraphics.Clear(Color.White);
                // The -font.Height / 2 offset puts the middle of the glyphs on the bitmap's only
                // row, where the bar's pixels are found.
                bmGraphics.DrawString(text + "|", font, Brushes.Black, max - result, -font.Height / 2, stringFormat);

                for (int i = max - 1; i >= 0; i--)
                {
                    result--;
                    if (bm.GetPixel(i, 0).R != 255)
                    {
                        break;
                    }
                }
                bmGraphics.Dispose();
            }
            bm.Dispose();
            return result;
        }

        private static int MeasureDisplayStringWidth(
            Graphics graphics,
            string text,
            Font font)
        {
            int result;

            result = M2(graphics, text, font);

            return result;
        }

        public override ArrayList GetRenderList()
        {
            ArrayList arrayOfElements = new ArrayList();

            if (this.Visible)
            {
                // Create the new image (insert tokens)
                Image tImage = null;

                if (isActive)
                {
                    if (mLineBreaks == null)
                    {
                        tImage = skinHelper.getNamedImage(selectedImageName, mParameters);
                        calculateLineBreaks(tImage, selectedImageName);
                        tImage.Dispose();
                    }
                }
                else
                {
                    if (mLineBreaks == null)
                    {
                        tImage = skinHelper.getNamedImage(normalImageName, mParameters);
                        calculateLineBreaks(tImage, normalImageName);
                        tImage.Dispose();
                    }
                }
                tImage = null;
                Hashtable highLightArgHashtable = new Hashtable(mParameters);
                string fullText = (string)mParameters["@text"] ?? "";
                WizUiList.WizListItem drawAtProperty = (WizUiList.WizListItem)mLineBreaks[mFirstViewableLine];
                int firstStartIndex = (int)drawAtProperty.getProperty("@index");
                string imageHashKey;

                // Index of the first line below the view.
                int nextDisplayLine = mFirstViewableLine + mViewableLines + 1;
                int lastStartIndex;

                if (nextDisplayLine < mNumberOfLines - 1)
                {	// during scroll, fullText should not be trimmed, last character can be clipped
                    drawAtProperty = (WizUiList.WizListItem)mLineBreaks[nextDisplayLine];
                    lastStartIndex = (int)drawAtProperty.getProperty("@index");
                    highLightArgHashtable["@text"] = fullText.Substring(firstStartIndex, lastStartIndex - firstStartIndex - 1).Trim(); // Always clip final plus space for overly long words
                }
                else highLightArgHashtable["@text"] = fullText.Substring(firstStartIndex).TrimStart();

                // The skin reads these as the strings "true"/"false" to show scroll markers: up
                // when the top line is past 0, down while the top line is above
                // mLastViewableTopLine.
                if (mFirstViewableLine < 1)
                    highLightArgHashtable["@moreUp"] = "false";
                else
                    highLightArgHashtable["@moreUp"] = "true";
                if (mFirstViewableLine >= mLastViewableTopLine)
                    highLightArgHashtable["@moreDown"] = "false";
                else
                    highLightArgHashtable["@moreDown"] = "true";

                if (isActive)
                {
                    string shadowText = (string)highLightArgHashtable["@text"];
                    if (PasswordText) highLightArgHashtable["@text"] = new String('*', shadowText.Length);
                    // "_" serves as the edit cursor and is added after masking, so it stays
                    // visible in password mode.
                    if (!mLocked) highLightArgHashtable["@text"] += "_";
                    if (selectedUiElement == null)
                    {
                        if (ControlDebugLogging) WizInfo.LogMessage("WizUiTextBox", "GetRenderList()", "[" + placementName + "] 1st time creation of selectedUiElement");
                        tImage = skinHelper.getNamedImage(selectedImageName, highLightArgHashtable);
                        // The timestamp makes the element name unique to this creation.
                        selectedUiElement = new GBPVRUiElement(placementName + "(" + AWizUiControl.NowTimeStamp() + ")",
                            Location,
                            tImage,
                            255);
                        mImageHashKey = GetImageHashKey(placementName, Location, highLightArgHashtable, true);
                        selectedUiElement.forceRefresh = true;
                    }
                    else //Image is cached, use it
                    {
                        imageHashKey = GetImageHashKey(placementName, Location, highLightArgHashtable, true);

                        // An unchanged key reuses the cached image, and the element only carries
                        // over the pending mForceRefresh flag.
                        if (imageHashKey == mImageHashKey)
                        {
                            selectedUiElement.forceRefresh = mForceRefresh;
                            if (ControlDebugLogging) WizInfo.LogMessage("WizUiTextBox", "GetRenderList()", "[" + placementName + "] using CACHED selectedUiElement.");
                        }
                        else
                        {
                            if (ControlDebugLogging)
                            {
                                WizInfo.LogMessage("WizUiTextBox", "GetRenderList()", "[" + placementName + "] selectedUiElement changed, creating new image");
                            }
                            tImage = skinHelper.getNamedImage(selectedImageName, highLightArgHashtable);
                            // The old image is disposed before the swap, because the element holds
                            // only one image.
                            selectedUiElement.image.Dispose();
                            selectedUiElement.image = tImage;
                            selectedUiElement.forceRefresh = true;
                            mImageHashKey = imageHashKey;
                        }
                    }
                    arrayOfElements.Add(selectedUiElement);

                    highLightArgHashtable["@text"] = shadowText;
                }
                else
                {
                    string shadowText = (string)highLightArgHashtable["@text"];
                    if (PasswordText) highLightArgHashtable["@text"] = new String('*', shadowText.Length);

                    if (normalUiElement == null)
                    {
                        if (ControlDebugLogging) WizInfo.LogMessage("WizUiTextBox", "GetRenderList()", "[" + placementName + "] 1st time creation of normalUiElement");
                        tImage = skinHelper.getNamedImage(normalImageName, highLightArgHashtable);
                        normalUiElement = new GBPVRUiElement(placementName + "(" + AWizUiControl.NowTimeStamp() + ")",
                            Location,
                            tImage,
                            255);
                        mImageHashKey = GetImageHashKey(placementName, Location, highLightArgHashtable, false);
                        normalUiElement.forceRefresh = true;
                    }
                    else //Image is cached, use it
                    {
                        imageHashKey = GetImageHashKey(placementName, Location, highLightArgHashtable, false);
                        if (imageHashKey == mImageHashKey)
                        {
                            if (ControlDebugLogging) WizInfo.LogMessage("WizUiTextBox", "GetRenderList()", "[" + placementName + "] using CACHED normalUiElement.");
                            normalUiElement.forceRefresh = mForceRefresh;
                        }
                        else
                        {
                            if (ControlDebugLogging) WizInfo.LogMessage("WizUiTextBox", "GetRenderList()", "[" + placementName + "] normalUiElement changed, creating new image");
                            tImage = skinHelper.getNamedImage(normalImageName, highLightArgHashtable);
                            normalUiElement.image.Dispose();
                            normalUiElement.image = tImage;
                            normalUiElement.forceRefresh = true;
                            mImageHashKey = imageHashKey;
                        }
                    }
                    arrayOfElements.Add(normalUiElement);
                    highLightArgHashtable["@text"] = shadowText;
                }
            }
            // Cleared even when hidden, so a pending refresh is dropped rather than replayed.
            mForceRefresh = false;
            mRenderingRequired = false;
            return arrayOfElements;
        }

        /// <summary>
        /// Consumes the flag: it returns true at most once per request, and only when visible.
        /// </summary>
        public override bool MoreRenderingRequired()
        {
            if (mRenderingRequired)
            {
                mRenderingRequired = false;
                if (Visible)
                {
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        public override bool OnKeyDown(KeyEventArgs e)
        {
            bool bHandled = base.OnKeyDown(e);
            if (!bHandled)
            {
                // Ctrl+Home and Ctrl+End jump to the top and to mLastViewableTopLine.
                if (e.Control)
                {
                    switch (e.KeyCode)
                    {
                        case System.Windows.Forms.Keys.Home:
                            {
                                bHandled = true;
                                if (mFirstViewableLine != 0)
                                {
                                    mFirstViewableLine = 0;
                                    this.forceRefresh();
                                }
                                break;
                            }
                        case System.Windows.Forms.Keys.End:
                            {
                                bHandled = true;
                                if (mFirstViewableLine != mLastViewableTopLine)
                                {
                                    forceRefresh();
                                    mFirstViewableLine = mLastViewableTopLine;
                                }
                                break;
                            }
                    }
                }
                else if (!e.Alt && !mLocked)
                {
                    // Edits work on a copy of the text. When it is handled, the Text setter writes
                    // it back, which drops the line breaks and returns the view to the top on the
                    // next render.
                    String Editable = Text;
                    bHandled = ProcessKeystroke(ref Editable, e, mNumericOnly);
                    if (bHandled)
                        Text = Editable;
                }

                if (!bHandled)
                {
                    // Reached when the key was not an edit. Alt skips editing, so Alt+Up/Down
                    // scroll by mScrollAmount here.
                    switch (e.KeyCode)
                    {
                        case System.Windows.Forms.Keys.Right:
                            {
                                break;
                            }
                        case System.Windows.Forms.Keys.Down:
                            {
                                bHandled = ArrowDown(e);
                                break;
                            }
                        case System.Windows.Forms.Keys.Up:
                            {
                                bHandled = ArrowUp(e);
                                break;
                            }
                        case System.Windows.Forms.Keys.Prior:
                            {
                                if (mFirstViewableLine > 0)
                                {
                                    bHandled = true;
                                    mFirstViewableLine -= mViewableLines;
                                    forceRefresh();
                                }
                                break;
                            }
                        case System.Windows.Forms.Keys.Next:
                            {
                                if (mFirstViewableLine < mNumberOfLines - 2)
                                {
                                    bHandled = true;
                                    mFirstViewableLine += mViewableLines;
                                    forceRefresh();
                                }
                                break;
                            }
                    }
                }
                // Runs after every key: the top line is capped at mNumberOfLines - 2 and then
                // floored at 0. Example: the one-entry seed state gives -1, then 0.
                if (mFirstViewableLine >= mNumberOfLines - 2)
                {
                    mFirstViewableLine = mNumberOfLines - 2;
                    forceRefresh();
                }
                if (mFirstViewableLine < 0)
                {
                    forceRefresh();
                    mFirstViewableLine = 0;
                }
            }
            return bHandled;
        }

        private bool ArrowDown(KeyEventArgs e)
        {
            bool bHandled = false;
            int requestedIncrement = 1;
            if (e.Alt) requestedIncrement = mScrollAmount;
            if (mFirstViewableLine < mLastViewableTopLine)
            {
                forceRefresh();
                bHandled = true;
                mFirstViewableLine += requestedIncrement;
                if (mFirstViewableLine >= mLastViewableTopLine) mFirstViewableLine = mLastViewableTopLine;
            }

            return bHandled;
        }

        private bool ArrowUp(KeyEventArgs e)
        {
            bool bHandled = false;
            int requestedIncrement = 1;
            if (mFirstViewableLine > 0)
            {
                if (e.Alt) requestedIncrement = mScrollAmount;
                bHandled = true;
                forceRefresh();
                mFirstViewableLine -= requestedIncrement;
                if (mFirstViewableLine < 0) mFirstViewableLine = 0;
            }
            return bHandled;
        }

        public override bool OnClick(System.Drawing.PointF location)
        {
            return OnUiClick(location);
        }
        /// <summary>
        /// A 1x1 rectangle at the point is hit-tested against the bounds. When the box is active,
        /// the top 45% scrolls up one line, the bottom 45% scrolls down, and the middle 10% does
        /// nothing. Example: bounds at y 50, height 100, click at y 60 gives ratio 0.1, so it
        /// scrolls up. The synthetic KeyEventArgs has no Alt, so the step is 1.
        /// </summary>
        public bool OnUiClick(System.Drawing.PointF location)
        {
            bool handled = false;
            WizInfo.LogMessage("WizTextBox", "OnUiClick", PlacementName + " onUiClick");
            if (canHaveFocus())
            {
                RectangleF clickSpot = new RectangleF(location.X, location.Y, 1.0f, 1.0f);
                if (clickSpot.IntersectsWith(this.Location))
                {
                    handled = true;
                    if (isActive)
                    {
                        System.Drawing.RectangleF bounds = Location;
                        double ratio = (clickSpot.Y - bounds.Location.Y) / bounds.Height;
                        WizInfo.LogMessage("WizTextBox", "OnUiClick", PlacementName + " ClickPoint: " + clickSpot.ToString() + " TextBox: " + bounds + " Ratio: " + ratio);
                        if (ratio < 0.45)
                            ArrowUp(new KeyEventArgs(Keys.Clear));
                        else if (ratio > 0.55)
                            ArrowDown(new KeyEventArgs(Keys.Clear));
                    }
                }
            }
            return handled;
        }

        public override string ToString()
        {
            // Appends each argument as a "key=value" line below the base description, for logging.
            string loggedProps = base.ToString();

            if (mParameters.Count > 0)
            {
                loggedProps += "  --BEGIN Properties---------------------\n";
                foreach (DictionaryEntry de in mParameters)
                {
                    loggedProps += "    " + de.Key + "=" + de.Value + "\n";
                }
                loggedProps += "  --END   Properties---------------------\n";
            }
            return loggedProps;
        }
        #endregion
    }
}
