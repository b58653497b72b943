/*
 * Keeps an ordered list of controls, which serves as the tab order, and tracks which control has
 * focus. Controls enter through AddControl or replace a control of the same placement name through
 * UpdateControl, and both paths give the new control the manager's SMS mode. Placement names are
 * the identity used to find duplicates and to locate the current control. setFocus deactivates the
 * focused control before it activates the next one, and the directional form walks the list with
 * wraparound.
 */
using System;
using System.Collections;

using GBPVR.Public;
using GBPVRX2;

namespace WizUtilities.WizUiHelper
{
    public class WizControlManager : IDisposable
    {
        /// <summary>
        /// Index order is the tab order that the directional setFocus walks.
        /// </summary>
        private ArrayList pluginControlList = new ArrayList();
        /// <summary>
        /// Null until a control is inserted at position 0, takes over from a replaced current
        /// control, or is focused.
        /// </summary>
        private AWizUiControl currentControl;
        /// <summary>
        /// Kept here so that controls added later inherit the mode last passed to setSMS.
        /// </summary>
        private bool mSmsMode = false;

        public ArrayList ControlList
        {
            get { return pluginControlList; }
        }

        public AWizUiControl CurrentControl
        {
            get { return currentControl; }
        }

        public string CurrentControlName
        {
            // Needs a current control; ToString checks for null before reading this.
            get { return currentControl.PlacementName; }
        }

        #region IDisposable Member

        public void Dispose()
        {
            if (pluginControlList != null)
            {
                foreach (AWizUiControl wuc in pluginControlList)
                {
                    // Each control's Dispose is wrapped separately, so one failure does not stop
                    // the rest from being disposed.
                    try
                    {
                        wuc.Dispose();
                    }
                    catch
                    { }
                }
                pluginControlList.Clear();
                // After this the list is null, so Dispose has to be the last call made on the
                // manager.
                pluginControlList = null;
            }
        }

        #endregion

        #region Control Management

        public void AddControl(AWizUiControl ctl)
        {
            // Appends at Count, so in an empty list the control lands at position 0 and becomes
            // current.
            AddControl(ctl, pluginControlList.Count);
        }

        /// <summary>
        /// Inserts a control at a clamped tab position. A control with the same placement name is
        /// removed and disposed first, and a control inserted at position 0 becomes current without
        /// being activated, while the control that was current is deactivated.
        /// </summary>
        public void AddControl(AWizUiControl ctl, int tabPosition)
        {
            if (tabPosition < 0)
                tabPosition = 0;
            else
                if (tabPosition > pluginControlList.Count)
                    tabPosition = pluginControlList.Count;

            // Loops over a copy because matching entries are removed from the list inside the
            // loop.
            foreach (AWizUiControl wuc in pluginControlList.ToArray())
                if (ctl.PlacementName == wuc.PlacementName)
                {
                    WizInfo.LogMessage("WizControlManager", "AddControl()", "control (" + wuc.PlacementName + ") already exists.  Removing and adding new element.", WizInfo.LOGLVL.WARNING);
                    pluginControlList.Remove(wuc);
                    wuc.Dispose();
                    // If the replaced control held focus, the new control takes over
                    // currentControl without Activate being called.
                    if (currentControl == wuc)
                        currentControl = ctl;
                }

            // Removing a duplicate can shrink the list below the clamped position: with 3
            // controls, position 3 and one match removed, the position drops to 2.
            if (tabPosition > pluginControlList.Count)
                tabPosition = pluginControlList.Count;

            pluginControlList.Insert(tabPosition, ctl);
            ctl.SmsEntryMode = mSmsMode;
            if (tabPosition == 0)
            {
                // Deactivate is skipped when ctl has already become current through the
                // replacement above.
                if (currentControl != null && currentControl != ctl)
                    currentControl.Deactivate();
                currentControl = ctl;
            }
        }

        /// <summary>
        /// Replaces the control with the same placement name in place, keeping its tab position;
        /// when the old control was current, the new one becomes current.
        /// </summary>
        public bool UpdateControl(AWizUiControl ctl)
        {
            WizInfo.LogMessage("WizControlManager", "UpdateControl()","BEGIN");
            bool retVal = false;
            for (int i = 0; i < pluginControlList.Count; i++)
            {
                AWizUiControl wuc = (AWizUiControl)pluginControlList[i];
                if (ctl.PlacementName == wuc.PlacementName)
                {
                    WizInfo.LogMessage("WizControlManager", "UpdateControl()", "Located control-" + ctl.PlacementName);
                    // The old control is disposed before the swap. When no control has the same
                    // name, the list is left unchanged and false is returned.
                    wuc.Dispose();
                    pluginControlList.RemoveAt(i);
                    pluginControlList.Insert(i, ctl);
                    ctl.SmsEntryMode = mSmsMode;
                    if (currentControl == wuc)
                        currentControl = ctl;
                    retVal = true;
                    break;
                }
            }
            if(retVal)
                WizInfo.LogMessage("WizControlManager", "UpdateControl()", "END:  Replaced: " + ctl.PlacementName);
            else
                WizInfo.LogWarningMessage("WizControlManager", "UpdateControl()", "END:  Unable to UPDATE: " + ctl.PlacementName);
            return retVal;
        }
        #endregion

        #region Focus Management

        public bool setFocus(AWizUiControl ctl)
        {
            bool retCode = false;

            // Membership is checked by reference, not by placement name.
            if (!ControlList.Contains(ctl))
                throw new Exception("WizControlManager - Control (" + ctl.PlacementName + ") not defined in control list.  Did you call method AddControl()?");

            // A control that cannot take focus leaves the current control untouched and returns
            // false. Focusing the control that is already current deactivates it and then
            // activates it again.
            if (ctl.canHaveFocus())
            {
                if (currentControl != null)
                    currentControl.Deactivate();

                ctl.Activate();
                currentControl = ctl;
                retCode = true;
            }
            return retCode;
        }

        /// <summary>
        /// Moves focus to the next or previous focusable control, wrapping at either end. Each
        /// control is tried once; the result is false when none accepts focus.
        /// </summary>
        public bool setFocus(FocusDirection focusDirection)
        {
            bool retVal = false;
            int increment;
            if (focusDirection == FocusDirection.NEXT_CONTROL)
                increment = 1;
            else
                increment = -1;

            // Starts from the current control's index, or from 0 when there is no current control.
            int tabPos = getCurrentTabPos();
            AWizUiControl ctl;
            int tries = 0;

            do
            {
                // At most Count attempts are made: with 3 controls, current index 1 and direction
                // NEXT, the tries land on 2, 0 and then 1 itself, after which false is returned.
                // An empty list returns false at once.
                if (tries++ == pluginControlList.Count)
                    return retVal;
                tabPos = tabPos + increment;  //advance focus
                // Going back from index 0 gives -1, which PREVIOUS wraps to the last index.
                if (tabPos < 0)               //zero out at front end
                {
                    if (focusDirection == FocusDirection.NEXT_CONTROL)
                        tabPos = 0;
                    else
                        tabPos = pluginControlList.Count - 1;
                }
                // Going forward past the end wraps NEXT back to 0.
                if (tabPos >= pluginControlList.Count)  //cycle at end
                {
                    if (focusDirection == FocusDirection.NEXT_CONTROL)
                        tabPos = 0;
                    else
                        tabPos = pluginControlList.Count - 1;
                }
                ctl = (AWizUiControl)(pluginControlList[tabPos]);
            } while (setFocus(ctl) == false);
            retVal = true;
            return retVal;
        }

        private int getCurrentTabPos()
        {
            int currentPos = -1;
            // With no current control the position is 0, so the loop condition fails at once and
            // currentControl is never dereferenced while null.
            if (currentControl == null)
                currentPos = 0;
            for (int i = 0; currentPos < 0 && i < pluginControlList.Count; i++)
                if (((AWizUiControl)pluginControlList[i]).PlacementName == currentControl.PlacementName)
                    currentPos = i;
            if (currentPos < 0)
                currentPos = 0;
            return currentPos;
        }
        #endregion

        #region SMS Interface

        public bool isSMSEnabled
        {
            get { return mSmsMode; }
        }
        #endregion
        #region Diagnostic Interface

        public void setControlDebugLogging(bool mode)
        {
            AWizUiControl ctl = null;
            try
            {
                for (int i = 0; i < pluginControlList.Count; i++)
                {
                    ctl = ((AWizUiControl)(pluginControlList[i]));
                    ctl.ControlDebugLogging = mode;
                }
            }
            catch (Exception e)
            {
                WizInfo.LogErrorMessage("WizControlManager", "setControlDebugging()", ctl.PlacementName + " Exception " + e.Message);
            }
        }

        public void setSMS(bool mode)
        {
            // Stored before the loop so that later AddControl and UpdateControl calls apply the
            // same mode.
            mSmsMode = mode;
            foreach (AWizUiControl ctl in pluginControlList)
                ctl.SmsEntryMode = mode;
        }

        public void toggleSMS()
        {
            setSMS(!mSmsMode);
        }

        public string ToString(bool detailDump)
        {
            // The summary comes first, followed by each control's own dump when detailDump is
            // true.
            string dump = ToString();
            
            if (detailDump)
                foreach (AWizUiControl itr in ControlList)
                {
                    dump += itr.ToString();
                }
            return dump;
        }

        public override string ToString()
        {
            string dump;

            dump = "\n" + "=".PadRight(80, '=') + "\n";
            dump += "WizControlManager Dump\n";
            dump = dump + "-".PadRight(80, '-') + "\n";
            dump = dump + "# of controls   : " + ControlList.Count + "\n";
            dump = dump + "Current Control : " + (currentControl == null ? "" : CurrentControlName) + "\n";
            dump += "Control List-\n";

            foreach (AWizUiControl itr in ControlList)
            {
                dump += "  " + itr.PlacementName.PadRight(20) + ": " + itr.GetType().ToString() + "\n";

            }
            dump = dump + "-".PadRight(80, '-') + "\n";

            return dump;
        }
        #endregion
    }
}
