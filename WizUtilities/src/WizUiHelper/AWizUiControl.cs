/*
 * Abstract base for controls placed on a skin. The constructor works out the control's rectangle
 * from a skin placement point and an image size, and the class supplies shared focus, click,
 * Enter-key and text-entry handling. Subclasses supply Activate, Deactivate and GetRenderList, and
 * callers drive the control through canHaveFocus, OnClick, OnKeyDown and MoreRenderingRequired.
 * Redraws are signalled by a one-shot flag: the constructor, the Visible setter and forceRefresh
 * raise it, and MoreRenderingRequired clears it. ProcessKeystroke applies keystrokes to a
 * caller-owned text buffer, and it can first pass them to the SMS handler when SmsEntryMode is on.
 */
using System;
using System.Collections;
using System.Drawing;

using System.Windows.Forms;

using GBPVR.Public;
using GBPVRX2;

namespace WizUtilities.WizUiHelper
{
    public abstract class AWizUiControl : IDisposable
    {
        #region Plugin interface

        //----------------------------------------------------------
        //Abstract methods
        public abstract void Activate();
        /// <summary>
        /// WizControlManager calls Activate when focus moves to this control and Deactivate when
        /// focus leaves it, and GetRenderList returns the elements to draw for the current state.
        /// </summary>
        public abstract void Deactivate();
        public abstract System.Collections.ArrayList GetRenderList();
        //----------------------------------------------------------

        #endregion

        #region MyCodeForHandlingInput

        //-------------------------------------------
        //Fields
        protected GBPVRX2.SkinHelper2 skinHelper;
        /// <summary>
        /// mVisible and mEnabled both start true, so a newly built control passes canHaveFocus
        /// straight away.
        /// </summary>
        protected bool mVisible = true;
        protected bool mEnabled = true;
        protected string placementName;
        protected string normalImageName;
        protected string selectedImageName;
        protected System.Drawing.RectangleF mLocation;
        /// <summary>
        /// Optional key mapper; while it is null, MappedKey returns every key event unchanged.
        /// </summary>
        internal GBPVR.Public.KeyCommandHelper keyHelper;
        /// <summary>
        /// Backing field for SmsEntryMode, which WizControlManager sets from its own SMS mode.
        /// </summary>
        internal bool mHandleSMS = false;
        private bool mEnableControlDebug = false;
        /// <summary>
        /// forceRefresh raises this flag together with mRenderingRequired, and nothing in this
        /// class clears it.
        /// </summary>
        internal bool mForceRefresh = false;
        /// <summary>
        /// Starts true, so the first MoreRenderingRequired call after construction reports a
        /// pending draw.
        /// </summary>
        internal bool mRenderingRequired = true;
        //-------------------------------------------

        //-------------------------------------------
        //Constructor
        public AWizUiControl(GBPVRX2.SkinHelper2 skinHelper, string placementName) : this(skinHelper, placementName, null, null)
        {
        }

        /// <summary>
        /// The placement is looked up before the image size because a missing placement is fatal
        /// while a missing image size is not.
        /// </summary>
        public AWizUiControl(GBPVRX2.SkinHelper2 skinHelper, string placementName, string normalImageName, string selectedImageName)
        {
            //hookUpResolveAssemblyEvent() if user is going to use zip files
            System.AppDomain currentDomain = System.AppDomain.CurrentDomain;
            // Removed before it is added, so however many controls are created the domain's
            // AssemblyResolve event holds the handler once.
            currentDomain.AssemblyResolve -= new ResolveEventHandler(GenUtil.ResolveAssemblyEventHandler);
            currentDomain.AssemblyResolve += new ResolveEventHandler(GenUtil.ResolveAssemblyEventHandler);

            PointF placementPoint;
            this.skinHelper = skinHelper;
            this.placementName = placementName;
            this.selectedImageName = selectedImageName;
            this.normalImageName = normalImageName;
            // A placement the skin cannot resolve is logged and rethrown with the name in the
            // message, so no control is built without a position.
            try
            {
                placementPoint = skinHelper.getPlacementPos(placementName);
            }
            catch (Exception e)
            {
                string msg = "Cannot locate placementName: " + placementName + " in skin.";
                WizInfo.LogErrorMessage("AWizUiControl", "Constructor", msg);
                throw new Exception(msg, e);
            }

            SizeF imageRelSize;

            try
            {
                imageRelSize = skinHelper.getNamedImageRelativeSize(normalImageName);
            }
            catch
            {
                // If the size lookup throws for any reason, the control falls back to a 1 by 1
                // relative size instead of failing construction.
                imageRelSize = new SizeF(1, 1);
            }

            // The placement point becomes the top-left corner and the image size the extent;
            // OnClick hit-testing and ToString read this rectangle.
            Location = new RectangleF(placementPoint, imageRelSize);
            // Read last from the WizUtilities configuration section with a default of false;
            // WizControlManager.setControlDebugLogging can change it later for every managed
            // control.
            ControlDebugLogging = WizInfo.cfgGetBool("WizUtilities", "ControlDebugLogging", false);
        }

        /// <summary>
        /// Returns true when the skin has a node for the placement; a miss is only logged, and only
        /// when debug logging is on, so throwing is left to the caller, as WizUiButton does.
        /// </summary>
        public bool checkPlacementName()
        {
            bool retVal = false;
            if (skinHelper.getPlacementNode(placementName) ==  null)
            {
                if (ControlDebugLogging)
                    WizInfo.LogInfoMessage("AWizUiControl", "checkPlacementName()", "Unknown Placement Name (" + PlacementName + ").");
            }
            else
                retVal = true;
            return retVal;
        }

        /// <summary>
        /// Same pattern as checkPlacementName, applied to a composite image name.
        /// </summary>
        public bool checkCompositeImageName(string token)
        {
            bool retVal=false;
            if (!skinHelper.checkCompositeImageDefined(token))
            {
                if (ControlDebugLogging)
                    WizInfo.LogInfoMessage("AWizUiControl", "checkPlacementName()", "Unknown CompositeImage Name (" + token + ") for placement name (" + placementName + ").");
            }
            else
                retVal = true;
            return retVal;
        }
        //-------------------------------------------

        //-------------------------------------------
        //IDisposable implementation

        public virtual void Dispose()
        {
            // The base class holds nothing to release; WizUiButton overrides this to dispose its
            // images.
            return;
        }
        //-------------------------------------------

        //-------------------------------------------
        //Properties

        public bool ControlDebugLogging
        {
            get {return mEnableControlDebug;}
            set{mEnableControlDebug = value;}
        }
        
        public string PlacementName
        {
            get{return placementName;}
        }

        /// <summary>
        /// One-shot check that returns true once after construction, a Visible assignment or
        /// forceRefresh, and false after that until the flag is raised again. Two calls in a row
        /// after forceRefresh give true, then false.
        /// </summary>
        public virtual bool MoreRenderingRequired()
        {
            if (mRenderingRequired)
            {
                mRenderingRequired = false;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// A control must be both visible and enabled to take focus; setFocus in WizControlManager,
        /// OnClick and OnKeyDown all rely on this test.
        /// </summary>
        public virtual bool canHaveFocus()
        {
            if (Visible && Enabled)
                return true;
            else
                return false;
        }


        /// <summary>
        /// forces refresh. NOTE this will cause flashing and should only be used when absolutely necessary
        /// </summary>
        public virtual void forceRefresh()
        {
            if (ControlDebugLogging)
                WizInfo.LogMessage(this.GetType().Name, "forceRefresh()", "[" + placementName + "]");
            // Both flags are raised, but MoreRenderingRequired reports only mRenderingRequired.
            mForceRefresh = true;
            mRenderingRequired = true;
        }

        public bool SmsEntryMode
        {
            get{ return mHandleSMS;}
            set { mHandleSMS = value;}
        }

        /// <summary>
        /// Forwards to WizSMS.TimeOut instead of a field of this control, so the value is not kept
        /// per control.
        /// </summary>
        public int SmsTimeOut
        {
            get{ return WizSMS.TimeOut;}
            set { WizSMS.TimeOut = value;}
        }
        //-------------------------------------------

        //-------------------------------------------
        //Event Handlers
        public virtual bool OnClick(PointF location)
        {
            bool retVal = false;
            try
            {
                // Returns true only when the control can take focus and a 1 by 1 rectangle at the
                // click point overlaps Location; any exception is logged and reported as false.
                if (canHaveFocus())
                {
                    RectangleF rf = new RectangleF(location, new SizeF(1, 1));
                    if (rf.IntersectsWith(Location))
                        retVal = true;
                }
            }
            catch (Exception e)
            {
                WizInfo.LogErrorMessage("AWizUiControl", "OnClick", placementName + ": " + e.Message);
            }
            return retVal;
        }

        public virtual bool OnKeyDown(KeyEventArgs e)
        {
            bool retVal = false;
            // Only Enter on a focusable control is claimed here, and every other key returns
            // false; subclasses override this method to handle more keys.
            if (canHaveFocus())
            {
                if (e.KeyCode == Keys.Enter)
                    retVal = true;
            }
            return retVal;
        }
        //-------------------------------------------

        //Properties
        public bool Visible
        {
            get { return mVisible; }
            set
            {
                if (ControlDebugLogging)
                    WizInfo.LogMessage(this.GetType().Name, "Visible", "[" + PlacementName + "] set to " + value);

                // Any assignment, even of the current value, marks the control for redraw.
                mRenderingRequired = true;

                mVisible = value;
            }
        }

        /// <summary>
        /// Unlike Visible, assigning Enabled does not request a redraw.
        /// </summary>
        public virtual bool Enabled
        {
            get { return mEnabled; }
            set { mEnabled = value; }
        }

        public RectangleF Location
        {
            get { return mLocation; }
            set { mLocation = value; }
        }
        //-------------------------------------------

        protected bool ProcessKeystroke(ref string buffer, KeyEventArgs e)
        {
            // Alphanumeric form, in which letters, digits and symbols are all accepted.
            return ProcessKeystroke(ref buffer, e, false);
        }
        //-------------------------------------------

        public override string ToString()
        {
            string dump;
            string asmName = this.GetType().ToString();
            // p is -1 when the type name has no dot, so Substring(p + 1) yields the whole name;
            // for WizUtilities.WizUiHelper.WizUiButton it yields WizUiButton.
            int p = asmName.LastIndexOf('.');

            dump = "\n" + "=".PadRight(60, '=') + "\n";
            dump = dump + "PlacementName - " + placementName + "  (" + asmName.Substring(p + 1) + ")\n";
            dump = dump + "-".PadRight(60, '-') + "\n";
            dump = dump + "  Control Type  : " + this.GetType().ToString() + "\n";
            dump = dump + "  NormalImage   : " + normalImageName + "\n";
            dump = dump + "  SelectedImage : " + selectedImageName + "\n";
            dump = dump + "  Location      : " + Location + "\n";
            dump = dump + "  Enabled       : " + Enabled + "\n";
            dump = dump + "  Visible       : " + Visible + "\n";
            dump = dump + "  canHaveFocus  : " + canHaveFocus() + "\n";
            dump = dump + "  SmsEntryMode  : " + SmsEntryMode + "\n";
            dump = dump + "  SmsTimeOut    : " + SmsTimeOut + "\n";
            return dump;
        }

        /// <summary>
        /// Edits buffer in place for one key and returns true when the key was consumed, or false
        /// when the caller should handle it. The order of checks is: Ctrl or Alt chords are
        /// refused, SMS entry gets the first try in alpha mode, and then the key's name decides the
        /// branch.
        /// </summary>
        protected bool ProcessKeystroke(ref string buffer, KeyEventArgs e, bool numericOnly)
        {
            if(ControlDebugLogging)
                WizInfo.LogMessage("AWizUiControl", "processKeyStroke()", "BEGIN: [" + placementName + "] buffer- " + buffer);

            bool retCode = false;

            if (e.Control || e.Alt)
            {
                if (ControlDebugLogging)
                    WizInfo.LogMessage("AWizUiControl", "processKeyStroke()", "END: Ctl or Alt pressed");
                return retCode;
            }

            if (SmsEntryMode && !numericOnly)
            {
                //
                // If SmsEntry mode is turned ON (and in alpha mode) then all alpha based entryDevices will
                // need to go through the processSmsKeyStroke(...) formula.  Once SmsEntry mode is turned OFF
                // the standard keyboard HC similar functionality will be in effect
                //

                retCode = WizSMS.processSmsKeyStroke(e, ref buffer);

                // When the SMS handler does not take the key, processing falls through to the
                // ordinary keyboard handling below.
                if (retCode)
                {
                    if (ControlDebugLogging)
                        WizInfo.LogMessage("AWizUiControl", "processKeyStroke()", "END: SMS Processed. buffer- " + buffer);
                    return retCode;
                }
            }

            // Keys names a letter key by its letter alone, for example "A", while digit-row keys
            // are named "D0" to "D9", so digits land in the default branch.
            string keyCode = e.KeyCode.ToString();

            switch(keyCode.Length)
            {
                case 0:
                    retCode = false;
                    break;

                case 1:
                    // In numeric mode a one-character name is accepted only if it is a digit,
                    // which a letter name is not, so letters are refused.
                    if(numericOnly)
                    {
                        if(Char.IsDigit(keyCode,0))
                        {
                            retCode = true;
                            buffer += keyCode;
                        }
                        else
                            retCode = false;
                    }
                    else
                    {
                        retCode = true;
                        // Only Shift picks the case: Shift+A appends "A" and A alone appends "a".
                        if(e.Shift)
                            buffer += keyCode.ToString().ToUpper();
                        else
                            buffer += keyCode.ToString().ToLower();
                    }
                    break;

                default:
                    // In numeric mode only unshifted digit keys and the editing keys are taken.
                    if (numericOnly && (e.Shift || e.KeyCode < Keys.D0 || e.KeyCode > Keys.D9) && e.KeyCode != Keys.Back
                        && e.KeyCode != Keys.Escape && e.KeyCode != Keys.Delete && e.KeyCode != Keys.OemClear)
                    {
                        retCode = false;
                        break;
                    }
                    // From here the key counts as consumed, and branches that leave the buffer
                    // alone reset retCode to false.
                    retCode = true;
                    switch (e.KeyCode)
                    {
                        // All three keys remove only the last character; on an empty buffer
                        // nothing changes and the key is reported as unhandled.
                        case Keys.Back:
                        case Keys.Escape:
                        case Keys.Delete:
                            if (buffer.Length > 0)
                                buffer = buffer.Substring(0, buffer.Length - 1);
                            else
                                retCode = false;
                            break;

                        case Keys.Space:
                            buffer += " ";
                            break;

                        // Numeric keypad operators; numeric keypad digits have no case here and
                        // end in the default branch, which refuses them.
                        case Keys.Divide:
                            buffer += "/";
                            break;
                        case Keys.Multiply:
                            buffer += "*";
                            break;
                        case Keys.Subtract:
                            buffer += "-";
                            break;
                        case Keys.Add:
                            buffer += "+";
                            break;

                        //---------------------
                        case Keys.D0:
                            // Shift on a digit-row key gives the symbol printed above it on a US
                            // keyboard, for example Shift+D2 appends "@".
                            if (e.Shift)
                                buffer += ")";
                            else
                                buffer += "0";
                            break;
                        case Keys.D1:
                            if (e.Shift)
                                buffer += "!";
                            else
                                buffer += "1";
                            break;
                        case Keys.D2:
                            if (e.Shift)
                                buffer += "@";
                            else
                                buffer += "2";
                            break;
                        case Keys.D3:
                            if (e.Shift)
                                buffer += "#";
                            else
                                buffer += "3";
                            break;
                        case Keys.D4:
                            if (e.Shift)
                                buffer += "$";
                            else
                                buffer += "4";
                            break;
                        case Keys.D5:
                            if (e.Shift)
                                buffer += "%";
                            else
                                buffer += "5";
                            break;
                        case Keys.D6:
                            if (e.Shift)
                                buffer += "^";
                            else
                                buffer += "6";
                            break;
                        case Keys.D7:
                            if (e.Shift)
                                buffer += "&";
                            else
                                buffer += "7";
                            break;
                        case Keys.D8:
                            if (e.Shift)
                                buffer += "*";
                            else
                                buffer += "8";
                            break;
                        case Keys.D9:
                            if (e.Shift)
                                buffer += "(";
                            else
                                buffer += "9";
                            break;
                        //---------------------

                        case Keys.OemBackslash:
                            buffer += "\\";
                            break;
                        // OemClear empties the whole buffer, unlike the single-character deletes
                        // above, and it is accepted even when the buffer is already empty.
                        case Keys.OemClear:
                            buffer = "";
                            break;
                        case Keys.OemCloseBrackets:
                            if (e.Shift)
                                buffer += "}";
                            else
                                buffer += "]";
                            break;
                        case Keys.Oemcomma:
                            if (e.Shift)
                                buffer += "<";
                            else
                                buffer += ",";
                            break;
                        case Keys.OemMinus:
                            buffer += "-";
                            break;
                        case Keys.OemOpenBrackets:
                            if (e.Shift)
                                buffer += "{";
                            else
                                buffer += "[";
                            break;
                        case Keys.OemPeriod:
                            if (e.Shift)
                                buffer += ">";
                            else
                                buffer += ".";
                            break;
                        // Unshifted OemPipe adds a backslash, the same character that OemBackslash
                        // adds.
                        case Keys.OemPipe:
                            if (e.Shift)
                                buffer += "|";
                            else
                                buffer += "\\";
                            break;
                        case Keys.Oemplus:
                            if (e.Shift)
                                buffer += "+";
                            else
                                buffer += "=";
                            break;
                        case Keys.OemQuestion:
                            if (e.Shift)
                                buffer += "?";
                            else
                                buffer += "/";
                            break;
                        case Keys.OemQuotes:
                            if (e.Shift)
                                buffer += "\"";
                            else
                                buffer += "'";
                            break;
                        case Keys.OemSemicolon:
                            if (e.Shift)
                                buffer += ":";
                            else
                                buffer += ";";
                            break;
                        case Keys.Oemtilde:
                            if (e.Shift)
                                buffer += "~";
                            else
                                buffer += "`";
                            break;

                        // These keys are refused without a message; other unlisted keys are
                        // refused too, but they are logged when debug logging is on.
                        case Keys.ShiftKey:
                        case Keys.Pause:
                        case Keys.NumLock:
                        case Keys.Scroll:
                        case Keys.Tab:
                            retCode = false;
                            break;

                        default:
                            retCode = false;
                            if (ControlDebugLogging)
                                WizInfo.LogMessage("AWizUiControl", "ProcessKeystroke()", "unhandled keycode: " + keyCode);
                            break;
                    }
                    break;
            }

            if (ControlDebugLogging)
                WizInfo.LogMessage("AWizUiControl", "processKeyStroke()", "END:   buffer- " + buffer);
            return retCode;

        }

        /// <summary>
        /// Turns a mapped command back into a key only for controls whose runtime type name is
        /// WizUiList, where HLIST_UP, DOWN, RIGHT and LEFT become arrow-key events. A missing
        /// keyHelper, an unmapped key, an unknown command or any other type returns the original
        /// event. A new event carries only the arrow key, so modifiers on the original are dropped.
        /// </summary>
        public KeyEventArgs MappedKey(KeyEventArgs e)
        {
            if (null == keyHelper)
                return e;
                
            string cmd = keyHelper.KeyMapping(e);
            if (null != cmd)
            {
                switch (GetType().Name)
                {
                    case "WizUiList":
                        switch (cmd)
                        {
                            case "HLIST_UP":
                                e = new KeyEventArgs(Keys.Up);
                                break;
                            case "HLIST_DOWN":
                                e = new KeyEventArgs(Keys.Down);
                                break;
                            case "HLIST_RIGHT":
                                e = new KeyEventArgs(Keys.Right);
                                break;
                            case "HLIST_LEFT":
                                e = new KeyEventArgs(Keys.Left);
                                break;
                            default: break;
                        }
                        break;
                    default: 
                        break;
                }
            }
            return e;
        }

        /// <summary>
        /// GetImageHashKey(...) has default functionality for all controls.
        /// Each individual control can override the GetImageHashKey if it has unique behavior requiring different hashkeys
        /// </summary>
        internal virtual string GetImageHashKey(string imgKey, RectangleF loc, Hashtable parms, bool selected)
        {
            // Concatenates the image key, location, selection, visibility and enabled state, then
            // each parameter as its text plus its GetHashCode. Two different objects with the same
            // text can therefore still give different keys. Parameters are appended in the
            // Hashtable's enumeration order.
            string hashKey = "[key]=" + imgKey + "[loc]=" + loc + ":[selected]=" + selected;
            hashKey = hashKey + ":[visible]=" + Visible + ":[enabled]=" + Enabled;
            foreach (string parmKey in parms.Keys)
            {
                if (parms[parmKey] == null)
                    hashKey = hashKey + ":[" + parmKey + "]=null";
                else
                    hashKey = hashKey + ":[" + parmKey + "]=" + parms[parmKey].ToString() + " :[" + parms[parmKey].GetHashCode() + "]";
            }
            return hashKey;
        }

        internal static string NowTimeStamp()
        {
            // Fields are not zero-padded, so a time of 09:05:03.007 comes out as 9:5:3.7.
            DateTime d = DateTime.Now;
            string s = d.Hour + ":" + d.Minute + ":" + d.Second + "." + d.Millisecond;
            return s;
        }
        //-------------------------------------------
        #endregion
    }
}
