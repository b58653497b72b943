/*
 * Skinned button list that shows a scrolling window of numViewableRows buttons over a possibly
 * longer list of captions. mButtonAttr keeps caption, enabled and visible state for every item.
 * mButtonList keeps only the window's buttons. topAttrIdx is the item index shown in the first
 * button and selectedButtonIdx is the slot within the window, so the selected item is topAttrIdx +
 * selectedButtonIdx. Key presses go through BumpIndex, which scrolls with setListViewport by
 * copying item state into the buttons. selectItem then activates one button and reports it through
 * the CommandCallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Xml;
using ArrayList = System.Collections.ArrayList;
using XmlNode = System.Xml.XmlNode;
using XmlDocument = System.Xml.XmlDocument;

using GBSkin=GBPVRX2;
    
using WizUtilities;

namespace WizUtilities.WizUiHelper
{
	// KLUDGE! The Dispose method on this class leaves it in an unstable state.
    public class WizUiButtonList  : AWizUiControl, IDisposable
	{
        /// <summary>
        /// Receives the activated button and requests to leave the list sideways with Left or
        /// Right.
        /// </summary>
        public interface CommandCallback {
            void ActivateItem(object o);
            void ExitLeft();
            void ExitRight();
        }
        // ---------------------------------------------------------------------------------------------------------
        // Private classes
        // ---------------------------------------------------------------------------------------------------------
        #region private subclass
        class DefaultListCallBack : CommandCallback
        {
            /// <summary>
            /// No-op implementation of every callback member.
            /// </summary>
            public void ActivateItem(object o) { }
            public void ExitLeft() { }
            public void ExitRight() { }
        }
 
        #endregion

		#region Constructor
        public WizUiButtonList(GBSkin.SkinHelper2 skinHelper, string placementName, string[] captions)
            : this(skinHelper,placementName,captions,"ButtonNormal", "ButtonSelected",
                null) { }

        public WizUiButtonList(GBSkin.SkinHelper2 skinHelper, string placementName, string[] captions,
            string normalImageName, string selectedImageName)   
            : this(skinHelper,placementName,captions,normalImageName, selectedImageName,
                null) { }
        
        public WizUiButtonList(GBSkin.SkinHelper2 skinHelper, string placementName, string[] captions, 
                                CommandCallback callback)
            : this (skinHelper,placementName,captions,"ButtonNormal","ButtonSelected",callback) {}

		public WizUiButtonList(GBSkin.SkinHelper2 skinHelper, string placementName, string[] captions,
            string normalImageName, string selectedImageName, CommandCallback callback)
            : base (skinHelper,placementName,normalImageName,selectedImageName) {            
            
            // Reads the "rows" attribute of the skin placement. If it is missing or does not
            // parse, every exception falls back to showing all captions.
            if (ControlDebugLogging) WizInfo.LogMessage("WizUiButtonList","ctor","PlacementName: "+placementName);

            XmlNode placementNode = skinHelper.getPlacementNode(placementName);
            
            // if no rows attr, assume captions.length
            try {numViewableRows = Int32.Parse(placementNode.Attributes.GetNamedItem("rows").InnerText,System.Globalization.NumberFormatInfo.InvariantInfo); }
            catch { numViewableRows = captions.Length;}            

            callBack = callback;

            mButtonList = new ArrayList();
            mButtonAttr = new ArrayList();
            for (int i=0; i<captions.Length; i++) {
                mButtonAttr.Add(new WizButtonAttr(captions[i]));
                // Buttons are created only for the first numViewableRows captions. Captions past
                // that are shown by reusing these buttons as the window scrolls.
                if (i < numViewableRows ) mButtonList.Add(new WizUiButton(skinHelper,placementName,captions[i],normalImageName,selectedImageName,i));
            }
            assertSkinElements();
            // selectItem sets mSelectedItem, which Activate, Deactivate and Text need. It
            // activates button 0 and fires ActivateItem, and the Deactivate that follows leaves
            // the new list inactive.
            selectedButtonIdx = 0;
            topAttrIdx = 0;
            selectItem();
            Deactivate();
        }
        #endregion

        public bool StandardButtonOrigin() {
            // Applies StandardButtonOrigin to each button in the window. The result is always
            // true.
            foreach(WizUiButton wut in mButtonList) wut.StandardButtonOrigin();
            return true;
        }

        private void assertSkinElements() {
            // Each skin check throws with the missing name, so construction fails rather than
            // leaving a partly skinned list.
            if (! checkPlacementName())throw new Exception ("Placement name ("+placementName+") does not exist in skin."); 
            if (! checkCompositeImageName(normalImageName))throw new Exception ("Composite normalImage name ("+normalImageName+") does not exist in skin."); 
            if (! checkCompositeImageName(selectedImageName))throw new Exception ("Composite selectedImage name ("+selectedImageName+") does not exist in skin."); 
            
        }


		#region IDisposable
        public override void Dispose() { 
            WizInfo.LogMessage("WizUiButtonList","Dispose()",placementName);
            this.Visible = false;

            // dispose of the buttons, but nothing else
            foreach(WizUiButton wut in mButtonList) {
                // Only the window buttons are disposed, and their exceptions are ignored. The item
                // list and other fields remain.
                try { wut.Dispose(); } catch { }
            }
		}
		#endregion IDisposable

        // sets caption of currently selected button
        #region Properties
        public override void Activate()  {
            // Forwards to the selected button, so it throws if mSelectedItem was never set.
            mSelectedItem.Activate();
        }

        public override void Deactivate() {
            mSelectedItem.Deactivate();
        }

        public string Text {
			get  { return mSelectedItem.Text; }
			// Renames the first item whose caption equals the selected button's current text.
			set  { changeCaption(mSelectedItem.Text,value);}
		}

        public bool AutoWrap {
			get  { return mAutoWrap; }
			set  { mAutoWrap = value; }
		}

        public int TopmostViewableIndex {
            get { return topAttrIdx; }
            // Out-of-range values are ignored. An index too close to the end is lowered until the
            // window fits. For example, with 10 items and 4 rows, 8 fails, 7 fails and 6 succeeds.
            // The selected slot stays the same.
            set { 
                if (value >= 0 && value < mButtonAttr.Count) { 
                    int idx = value;
                    while(! setListViewport(idx) && idx > 0 && idx < mButtonAttr.Count) {idx--;}
                }
            }
        }
        #endregion
        
        // sets which button is active to a specific index in the array
        public bool setActiveButton(int index) {
            bool retVal = false;
            if (index >= 0 && index < mButtonAttr.Count) {
                WizButtonAttr wba = (WizButtonAttr) mButtonAttr[index];
                // The index is turned into a caption and searched again, so with duplicate
                // captions the first match wins. For ["A","B","A"], index 2 selects index 0.
                retVal = setActiveButton(wba.caption);
            }
            return retVal;
        }

        // sets which button is active to the passed value  
        public bool setActiveButton(string caption) {
            bool retVal = false;
            int attrIdx = topAttrIdx; 
            int findIdx = locateAttrIdxFromCaption(caption);
            if (findIdx >= 0) {
                // With 10 items, 4 rows and top 0, finding index 7 scrolls the top to 7−4+1 = 4
                // and selects the last slot, 3. A match above the window moves the top to it and
                // selects slot 0.
                if (findIdx < topAttrIdx) {
                    attrIdx = findIdx;
                    selectedButtonIdx = 0;
                } else if (findIdx > topAttrIdx+numViewableRows-1) {
                    attrIdx = findIdx - numViewableRows + 1;
                    selectedButtonIdx = numViewableRows-1;
                } else {
                    // buttonIdx is the same as index from the caption
                    selectedButtonIdx=findIdx - topAttrIdx;
                }
                setListViewport(attrIdx);
                selectItem();                
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Tests whether an item index lies in topAttrIdx..topAttrIdx+numViewableRows−1.
        /// </summary>
        private bool isIndexInViewport(int index) {
            // INVARIANT NOTE: Assumes index is in proper range (0 to mButtonAttr.Count) 
            if (index >= topAttrIdx && index <= topAttrIdx + numViewableRows -1 ) return true; 
            return false;
        }

        // sets top item of a MULTI-ROW list
        // returns true if request is in range and successful
        // returns false if not in range of array
        // INVARIANT NOTE: Assumes index is in proper range (0 to mButtonAttr.Count) 
        private bool setListViewport(int topIndex) {
            // Valid tops run from 0 to Count−rows. For example, 10 items and 4 rows allow tops 0
            // to 6. Anything else returns false and nothing changes.
            if (topIndex > mButtonAttr.Count - numViewableRows ||
                topIndex < 0) return false;
            // When the top does not change, the buttons are not rewritten and true is still
            // returned.
            if (topIndex != topAttrIdx) {
                for(int i = 0; i<numViewableRows; i++)  {
                    WizUiButton wub = (WizUiButton) mButtonList[i];
                    // Each button receives the caption, enabled and visible state of the item it
                    // now shows. This is why per-item state lives in mButtonAttr.
                    wub.Text = ((WizButtonAttr) mButtonAttr[topIndex+i]).caption;
                    wub.Enabled = ((WizButtonAttr) mButtonAttr[topIndex+i]).enabled;
                    wub.Visible = ((WizButtonAttr) mButtonAttr[topIndex+i]).visible;
                }
                topAttrIdx = topIndex;
            }
            return true;
        }

        // changes the caption of any button ... note that it changes ALL buttons with that caption
        // returns true if at least one button found and caption changed
        // returns false if *no* buttons not found 
        public bool changeCaption(string oldCaption, string newCaption) {
            bool retVal = false;
            // Only the first item with that caption is renamed. Its button is updated too when it
            // is in the window.
            int attrIdx = locateAttrIdxFromCaption(oldCaption);
            if (attrIdx >= 0) { 
                ((WizButtonAttr) mButtonAttr[attrIdx]).caption=newCaption;
                if (attrIdx >= topAttrIdx && attrIdx < topAttrIdx+numViewableRows) 
                    ((WizUiButton)mButtonList[attrIdx-topAttrIdx]).Text = newCaption;
                retVal = true;
            }
            return retVal;
        }

        private int locateAttrIdxFromCaption(string caption) {
            int retVal = -1;
            foreach(WizButtonAttr wba in mButtonAttr) {
                if (wba.caption == caption) {
                    // IndexOf finds this same object, giving the position of the first caption
                    // match. -1 means no match.
                    retVal = mButtonAttr.IndexOf(wba);
                    break;
                }
            }
            return retVal;
        }

        // REQUIRES an attribute index
        // Returns -1 if that index lies outside of the currently viewable items
        private int locateButtonIdxFromAttrIdx(int attrIdx) {
            int retVal = -1;
            // With top 4 and 4 rows, item 6 maps to slot 2 and item 8 gives -1.
            if (attrIdx >= topAttrIdx && attrIdx < topAttrIdx+numViewableRows) retVal = attrIdx - topAttrIdx;
            return retVal;
        }

        public bool CaptionExists (string caption) {
            bool retVal = false;
            foreach (WizButtonAttr wba in mButtonAttr) {
                if (wba.caption == caption) {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }
            
        public override bool Enabled { 
            get { return base.Enabled; } 
            set { 
                base.Enabled=value;
                foreach (WizUiButton wub in mButtonList) wub.Enabled=value;
                // Enabling or disabling the whole list overwrites every item's enabled state, so
                // earlier per-button settings are lost.
                foreach (WizButtonAttr wba in mButtonAttr) wba.enabled=value;
            } 
        }            

        public bool setButtonEnabled(string caption, bool value) {
            bool retVal = false;
            int findIdx = locateAttrIdxFromCaption(caption);
            if (findIdx >= 0 ) {
                retVal = true;
                ((WizButtonAttr)mButtonAttr[findIdx]).enabled = value;
                int setIdx = locateButtonIdxFromAttrIdx(findIdx);
                if (setIdx >=0) ((WizUiButton) mButtonList[setIdx]).Enabled = value;
            }            
            return retVal;
        }

        public bool setButtonVisible(string caption, bool value) {
            bool retVal = false;
            int findIdx = locateAttrIdxFromCaption(caption);
            if (findIdx >= 0 ) {
                retVal = true;
                ((WizButtonAttr)mButtonAttr[findIdx]).visible = value;
                int setIdx = locateButtonIdxFromAttrIdx(findIdx);
                if (setIdx >=0) ((WizUiButton) mButtonList[setIdx]).Visible = value;
            }            
            return retVal;
        }

        public bool isButtonEnabled(string caption) {
            bool retVal = false;
            int attrIdx = locateAttrIdxFromCaption(caption);
            // An unknown caption reports false.
            if (attrIdx >= 0 ) retVal = ((WizButtonAttr) mButtonAttr[attrIdx]).enabled;
            return retVal;
        }


        public override ArrayList GetRenderList()
        {
        ArrayList retList = new ArrayList();
            // A hidden list renders nothing. Otherwise the buttons' render lists are joined in
            // window order.
            if (Visible) {
                for (int i=0;i<mButtonList.Count;i++) {
                    retList.AddRange(((WizUiButton)mButtonList[i]).GetRenderList());
                }
            } 
            return retList;
        }

        public override bool MoreRenderingRequired() {
            int i = 0;
            // Reads and clears this control's own flag. Then it asks the buttons in order,
            // stopping at the first that reports true, so later buttons are not queried on that
            // call.
            bool retVal = mRenderingRequired;
            mRenderingRequired = false;
            if (Visible) while (i < mButtonList.Count && ! retVal) {
                retVal = ((WizUiButton)mButtonList[i++]).MoreRenderingRequired();
            }
            return retVal;
        }
        
        
        // REWORKED Jun06
        // Will bump the button index up or down the necessary number of times to get to a non-disabled
        // button
        private bool BumpIndex(int direction) {
            // Despite its name, wrapped is the "key consumed" result. It is false only when
            // stepping past an end with AutoWrap off.
            bool foundIdx = false;            
            bool wrapped=false;
            int testIdx = topAttrIdx+selectedButtonIdx;
            int startIdx = testIdx;
            int testTopIdx = topAttrIdx;
            while (! foundIdx) {
                // Steps one item at a time in the given direction (±1), skipping disabled items.
                // For example, with item 2 disabled, Down from 1 lands on 3.
                testIdx += direction;        
                if (testIdx < 0) {
                    if (mAutoWrap) {
                        testIdx = mButtonAttr.Count-1;
                        wrapped = true;
                    } else {
                        // Without AutoWrap the index is clamped to the end and the search stops.
                        // That end is selected only if it is enabled.
                        foundIdx = true;
                        testIdx=0;
                        wrapped=false;
                    }
                } 
                if (testIdx >= mButtonAttr.Count) {
                    if (mAutoWrap) {
                        testIdx = 0;
                        wrapped = true;
                    } else {
                        foundIdx = true;
                        testIdx = mButtonAttr.Count-1;
                        wrapped=false;
                    }
                } else if (! foundIdx) wrapped = true;
                if (((WizButtonAttr) mButtonAttr[testIdx]).enabled) {
                    foundIdx = true;
                    // A target outside the window scrolls it just far enough. For example, with 4
                    // rows and top 0, moving to item 4 sets the top to 1 and the slot to 3.
                    if (testIdx < topAttrIdx) testTopIdx = testIdx;
                    else if (testIdx >= topAttrIdx+numViewableRows) testTopIdx = testIdx - numViewableRows + 1;
                    setListViewport(testTopIdx);
                    selectedButtonIdx = locateButtonIdxFromAttrIdx(testIdx);                                
                } else if (testIdx == startIdx) foundIdx = true; // back where it began: every button is disabled
            }
            return wrapped;
        }


 		#region Overrides
		public  override bool OnKeyDown(KeyEventArgs e)               
		{	
            bool keyUsed = false;
            
            switch(e.KeyCode) {
                // Up and Down are consumed only when BumpIndex moved, and then selectItem shows
                // the new selection.
                case Keys.Down:    keyUsed = BumpIndex(1); break;
                case Keys.Up:      keyUsed = BumpIndex(-1); break;                         
                // Left and Right go to the callback unless Control is held. They return at once
                // without reselecting.
                case Keys.Left:    if (! e.Control && callBack != null) {
                                        callBack.ExitLeft();
                                        return true;
                                    }
                    break;
                case Keys.Right:   if (! e.Control && callBack != null) { 
                                        callBack.ExitRight();
                                        return true;
                                    }
                    break;
                // Return reselects the current item, which fires ActivateItem again.
                case Keys.Return:  keyUsed=true; break;
            }
            if (keyUsed) selectItem();
            return keyUsed;
        }
        #endregion


        // LOW-LEVEL function to select the current item and take necessary actions 
        // based on index
        private void selectItem() {
            // A -1 slot from locateButtonIdxFromAttrIdx leaves the selection unchanged.
            if (selectedButtonIdx < 0) return;
            mSelectedItem=(WizUiButton)mButtonList[selectedButtonIdx];
            
            for (int i = 0; i < mButtonList.Count; i++) {
                if (i == selectedButtonIdx) {
                    ((WizUiButton)mButtonList[i]).Activate();
                    // The callback receives the WizUiButton object itself, not its caption.
                    if (callBack != null) callBack.ActivateItem(mButtonList[i]);
                } else {
                     ((WizUiButton)mButtonList[i]).Deactivate();
                }
            }                        
        }

        ///////////////////////////////////////////
        //  Mouse Buttons                        //
        ///////////////////////////////////////////
        public override bool OnClick(PointF location)
        {
            return OnUiClick(location);            
        }
        
        /// <summary>
        /// Clicks are ignored while the list is disabled or hidden. The first button that reports a
        /// hit becomes the selection.
        /// </summary>
        public bool OnUiClick(PointF location) {
            bool retVal = false;
            if (Enabled && Visible) {
                for (int i = 0; i < mButtonList.Count && ! retVal; i++) {
                    if (((WizUiButton)mButtonList[i]).OnClick(location)) {
                        selectedButtonIdx = i;
                        selectItem();                    
                        retVal = true;
                    }
                }
            }            
            return retVal;
        }

        public override string ToString() 
        {
            string ret = base.ToString();
            ret += "  # Buttons     : " + mButtonList.Count + "\n";
            ret += "  Curr Button   : " + Text + "\n";
            int i = 0;
            foreach (WizUiButton wut in mButtonList) {
                // Each button's dump is preceded by a rule of 60 '=' characters.
                ret += "\n" + "=".PadRight(60,'=') + "\n" ;
                ret += "Button" + (i++) + "  (" + wut.Text + ")";
                ret += wut.ToString();
            }
            return ret;
        }
        #region dataMembers

           
        /// <summary>
        /// mButtonList holds only the window's WizUiButton objects. mButtonAttr holds a
        /// WizButtonAttr for every caption.
        /// </summary>
        ArrayList mButtonList;
        ArrayList mButtonAttr;
 
        private int topAttrIdx = 0;
        private int selectedButtonIdx = 0;
		private WizUiButton mSelectedItem =null;
        private CommandCallback callBack = null;
        /// <summary>
        /// Stays -1 until the constructor reads the rows attribute or falls back to the caption
        /// count.
        /// </summary>
        private int numViewableRows = -1;
        private bool mAutoWrap = false;
        
        #endregion

	}
    
    /// <summary>
    /// Per-item state kept for every caption, including those scrolled out of view. It starts
    /// enabled and visible.
    /// </summary>
    class WizButtonAttr {
        public WizButtonAttr() {}
        public string caption = "";
        public bool enabled = true;
        public bool visible = true;

        public WizButtonAttr (string caption) {
            this.caption = caption;
            enabled = true;
            visible = true;
        }
    }
}
