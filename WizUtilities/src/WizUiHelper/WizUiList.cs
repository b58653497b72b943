using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using GBPVR.Public;
using GBPVRX2;
namespace WizUtilities.WizUiHelper
{
	/// <summary>
	/// This class renders a list of items in a skin
	/// </summary>
	public class WizUiList : AWizUiControl, IEnumerable, IDisposable
	{
		/// <summary>
		/// Maximum number of visible entries that are cached.
		/// Current skin has 11 visible items in program list.
		/// Current skin has 8 visible items in menu list.
		/// Add 4 to allow for lag time to refresh list with new items
		/// </summary>
		private const int VISIBLE_CACHE_MAXITEMS = 15;

		/// <summary>
		/// Callback interface which notifies the hooked class of list events
		/// </summary>
		public interface CommandCallback {
			/// <summary>
			/// Called when an item is activated
			/// </summary>
			/// <param name="o"></param>
			void ActivateItem(object o);
			/// <summary>
			/// Called when a left exit has occurred
			/// </summary>
			void ExitLeft();
			/// <summary>
			/// Called when a right exit has occurred
			/// </summary>
			void ExitRight();
		}

		/// <summary>
		/// A callback that does nothing
		/// </summary>
		private class DefaultListCallBack : CommandCallback
		{
			public void ActivateItem(object o)
			{
			}
			public void ExitLeft()
			{
			}
			public void ExitRight()
			{
			}
			/// <summary>
			/// Constructor
			/// </summary>
			public DefaultListCallBack()
			{
			}
		}

		/// <summary>
		/// An item in an AWizUiList
		/// </summary>
		[Serializable]
		public class WizListItem: AWizListItem
		{
			/// <summary>
			/// Constructor
			/// </summary>
			public WizListItem()
			{
			}
		}

		/// <summary>
		/// A container in an AWizUiList
		/// </summary>
		[Serializable]
		public class WizListContainer : AWizListItem
		{
			/// <summary>
			/// Constructor
			/// </summary>
			public WizListContainer()
			{
			}
		}

		/// <summary>
		/// Whether this item is active
		/// </summary>
		private bool active = false;

		/// <summary>
		/// A container for items
		/// </summary>
		private System.Collections.ArrayList containerList = new System.Collections.ArrayList();

		/// <summary>
		/// A list of items
		/// </summary>
		private System.Collections.ArrayList itemList = new System.Collections.ArrayList();

		/// <summary>
		/// The number of items
		/// </summary>
		private int mListCount = 0;

		/// <summary>
		/// The current index
		/// </summary>
		private int mCurrentIndex = -1;
		private int mLastCurrentIdx = -1;

		// Image for the Background that is rendered for the List control.
		private GBPVRUiElement backgroundUiElement = null;
		private string mListBackgroundName = "";

		// Image for the normal (non-selected) items in a List control.
		private string mItemNormalName = "";

		// Image for the selected item in a List control.
		private string mItemSelectedName = "";

		// Image for the selected item (when the List doesn't have focus).
		private string mItemSelectedInactiveName = "";

		// Image for the top-left number/count of the items in a List control.
		private GBPVRUiElement listPositionUiElement = null;
		private System.Drawing.RectangleF mListPositionLoc;
		private string mListPosInfoPlacementName = "";
		private string mListPosInfoCompositeName = "";
		private System.Drawing.RectangleF mMoreUpRect = new RectangleF(0,0,0,0);
		private System.Drawing.RectangleF mMoreDownRect = new RectangleF(0,0,0,0);
		private string mListPosHash = "";

		/// <summary>
		/// A listener for callback methods
		/// </summary>
		private CommandCallback callback;

		/// <summary>
		/// A default callback
		/// </summary>
		private DefaultListCallBack defaultCallBack = new DefaultListCallBack();

		/// <summary>
		/// Whether the item is autopositioning
		/// </summary>
		private bool mAutoPosition = false;

		/// <summary>
		/// Allow multiple selections
		/// </summary>
		private bool mAllowMultipleSelections = false;

		/// <summary>
		/// Whether to autowrap
		/// </summary>
		private bool mAutoWrap = false;
		
		// The Cached image of items that are being displayed vertically in the list.
		//
		// When items are moved into view, they have their own UI Element(graphic) to represent
		// them on the screen.
		//
		// To decrease memory consumption and increase rendering speed, only a few UiElements are
		// allowed to be created at a time.  That's the reason for the VISIBLE_CACHE_MAXITEMS constant.
		// After that, the oldest cached UiElement is reused, but its image is redrawn to reflect
		// the data of the new item in view.
		Hashtable itemUiCache = new Hashtable();
		ArrayList itemUiCacheAging = new ArrayList();
		Hashtable itemUiElementHashMap = new Hashtable();

		/// <summary>
		/// Skin names are resolved before validation, so missing required images throw during
		/// construction.
		/// </summary>
		public WizUiList(SkinHelper2 skinHelper2, string placementName, CommandCallback callback, KeyCommandHelper keyHelper,
			string backgroundImage, string normalImage, string selectedImage, string selectedInactiveImage)
			: base(skinHelper2, placementName, normalImage, selectedImage)
		{
			if (ControlDebugLogging) WizInfo.LogMessage("WizUiList","ctor","PlacementName: " + placementName);
			setListProperties(callback, keyHelper, backgroundImage, selectedInactiveImage);

			assertSkinElements();
		}
	
		/// <summary>
		/// The placement name also serves as the prefix for every image lookup.
		/// </summary>
		public WizUiList(SkinHelper2 skinHelper2, string placementName, CommandCallback callback, KeyCommandHelper keyHelper)
			: base(skinHelper2, placementName, placementName, placementName)
		{
			if (ControlDebugLogging) WizInfo.LogMessage("WizUiList","ctor","PlacementName: " + placementName);
			setListProperties(callback, keyHelper, placementName, placementName);

			assertSkinElements();
		}
		/// <summary>
		/// Tries the suffixes PositionInfo, PositionInfoUD and PositionInfoLR in that order; ""
		/// means there is no position indicator.
		/// </summary>
		private string constructPosInfoPlacementName(string name)
		{
			string posInfoPlacementName = name+"PositionInfo";
			if (!isPlacementNameDefined(posInfoPlacementName))
			{
				posInfoPlacementName = name+"PositionInfoUD";
				if (!isPlacementNameDefined(posInfoPlacementName))
				{
					posInfoPlacementName = name+"PositionInfoLR";
					if (!isPlacementNameDefined(posInfoPlacementName))
					{
						posInfoPlacementName = "";
					}
				}
			}
			return posInfoPlacementName;
		}
		private void setListProperties(CommandCallback cb, KeyCommandHelper kch, string backgroundImage, string selectedInactiveImage) 
		{
			float offset = 0;
			int rows = 0;
			string strFindNameXPath = "";

			skinDocument = skinHelper.getBackingDocument();

			mListBackgroundName = constructCompositeImageName(backgroundImage, "ListBackground");
			
			mListPosInfoPlacementName = constructPosInfoPlacementName(placementName);
			if (mListPosInfoPlacementName == "")
			{
				WizInfo.LogWarningMessage("WizUiList","setListProperties()",placementName+" PositionInfo placement not defined");
				WizInfo.LogWarningMessage("WizUiList","setListProperties()"," Possible names are: "+placementName+"PositionInfo, "+placementName+"PositionInfoUD or "+placementName+"PositionInfoLR");
			}
			else
			{
				WizInfo.LogMessage("WizUiList","setListProperties()",mListPosInfoPlacementName+" is defined.");
				// The suffix is whatever of the three variants matched, and it selects the
				// matching List composite image.
				string postFix = mListPosInfoPlacementName.Substring(PlacementName.Length);
				mListPosInfoCompositeName = constructCompositeImageName(PlacementName, "List" + postFix, true);
				if (mListPosInfoCompositeName != "")
				{
					System.Drawing.SizeF csize = skinHelper.getNamedImageRelativeSize(mListPosInfoCompositeName);
					System.Drawing.PointF p = skinHelper.getPlacementPos(mListPosInfoPlacementName);
					this.mListPositionLoc = new System.Drawing.RectangleF(p, csize);
					strFindNameXPath = "/settings/CompositeImages/CompositeImage[@name=\""+this.mListPosInfoCompositeName+"\"]";
					XmlNodeList nodes = skinDocument.SelectNodes(strFindNameXPath);
					mMoreUpRect = new RectangleF(0,0,0,0);
					mMoreDownRect = new RectangleF(0,0,0,0);
					if (nodes.Count == 1)
					{
						foreach (XmlNode childNode in nodes[0].ChildNodes)
						{
							// The moreUp and moreDown regions are found by searching each child's
							// XML for the property token, and the first match wins the up test.
							if (childNode.OuterXml.Contains("@moreUp"))
								this.mMoreUpRect = GetRectangleFromNode(childNode, this.mListPositionLoc);
							else if (childNode.OuterXml.Contains("@moreDown"))
								this.mMoreDownRect = GetRectangleFromNode(childNode, this.mListPositionLoc);
						}
					}
					WizInfo.LogMessage("WizUiList","setListProperties()",this.mListPosInfoPlacementName+" MoreUpRect(x,y,w,h)  = "+this.mMoreUpRect.ToString());
					WizInfo.LogMessage("WizUiList","setListProperties()",this.mListPosInfoPlacementName+" MoreDownRect(x,y,w,h)= "+this.mMoreDownRect.ToString());
				}
			}
			mItemNormalName = constructCompositeImageName(normalImageName, "ListNormal");
			mItemSelectedName = constructCompositeImageName(selectedImageName, "ListSelected");
			mItemSelectedInactiveName = constructCompositeImageName(selectedInactiveImage, "ListSelectedInactive");
			
			// Initialize the variables that we're going to use to process things.
			if (cb == null) cb = new DefaultListCallBack();
			callback = cb;
			keyHelper = kch;

			System.Xml.XmlNode n = skinHelper.getPlacementNode(placementName);
			System.Drawing.Size size = skinHelper.getCurrentScreenSize();

			String s = n.Attributes.GetNamedItem("size").InnerText;
			float w = float.Parse(s.Substring(0, s.IndexOf(",")).Trim(), System.Globalization.NumberFormatInfo.InvariantInfo);
			float h = float.Parse(s.Substring(s.IndexOf(",") + 1).Trim(),System.Globalization.NumberFormatInfo.InvariantInfo);
			offset = float.Parse(n.Attributes.GetNamedItem("offset").InnerText,System.Globalization.NumberFormatInfo.InvariantInfo);
			rows = int.Parse(n.Attributes.GetNamedItem("rows").InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);

			strFindNameXPath = "/settings/CompositeImages/CompositeImage[@name=\""+this.mListBackgroundName+"\"]";
			n = skinDocument.SelectSingleNode(strFindNameXPath);

			RectangleF bgLoc = Location;
			bgLoc.Width = w;
			// The background height covers every row: offset times rows.
			bgLoc.Height = offset * rows;
			if (!skinHelper.isNamedImageEmpty(mListBackgroundName))
			{
				Image tmpImg = skinHelper.getNamedImage(mListBackgroundName,new System.Collections.Hashtable());
				backgroundUiElement = new GBPVRUiElement(placementName + ":list background",bgLoc,tmpImg);
			}
		}

		private RectangleF GetRectangleFromNode(XmlNode n, RectangleF posInfo)
		{
			float xLoc = 0;
			float yLoc = 0;
			float w = 0;
			float h = 0;

			try
			{
				String s = n.Attributes.GetNamedItem("loc").InnerText;
				xLoc = float.Parse(s.Substring(0, s.IndexOf(",")).Trim(), System.Globalization.NumberFormatInfo.InvariantInfo);
				yLoc = float.Parse(s.Substring(s.IndexOf(",") + 1).Trim(),System.Globalization.NumberFormatInfo.InvariantInfo);
				s = n.Attributes.GetNamedItem("size").InnerText;
				w = float.Parse(s.Substring(0, s.IndexOf(",")).Trim(), System.Globalization.NumberFormatInfo.InvariantInfo);
				h = float.Parse(s.Substring(s.IndexOf(",") + 1).Trim(),System.Globalization.NumberFormatInfo.InvariantInfo);
			}
			catch{}
			// Child loc and size are percentages of the position-info rectangle. Example: with loc
			// "50,0" and size "50,100" on a 40x20 rectangle at (100,10), the result is
			// (120,10,20,20).
			float x = (float)posInfo.X + (float)((xLoc/100) * posInfo.Width );
			float y = (float)posInfo.Y + (float)((yLoc/100) * posInfo.Height);
			float ww= (float)((w/100) * posInfo.Width );
			float hh= (float)((h/100) * posInfo.Height);
			System.Drawing.RectangleF rr = new RectangleF(x,y,ww,hh);
			return rr;
		}
		private bool isPlacementNameDefined(string name)
		{
			return skinHelper.checkPlacementRectDefined(name);
		}
		private string constructCompositeImageName(string prefix, string imagename)
		{
			return constructCompositeImageName(prefix, imagename, false);
		}
		/// <summary>
		/// Lookup order is prefix+imageName, then imageName alone, then prefix alone. If none is
		/// defined the result is "", which throws unless the name is optional.
		/// </summary>
		private string constructCompositeImageName(string prefix, string imageName, bool optional)
		{
			string compositeImageName = prefix + imageName;
			if (!skinHelper.checkCompositeImageDefined(compositeImageName))
			{
				compositeImageName = imageName;
				if (!skinHelper.checkCompositeImageDefined(compositeImageName))
				{
					compositeImageName = prefix;
					if (!skinHelper.checkCompositeImageDefined(compositeImageName))
						compositeImageName = "";
				}
			}
			if (compositeImageName == "")
			{
				string msg = "Unable to locate image name in skin for Placement: ("+prefix+")  Image: ("+imageName+")" ;
				GBPVR.Public.Logger.Error(msg); 
				if (!optional)
					throw new Exception(msg);
				WizInfo.LogErrorMessage("WizUiList","constructCompositImageName()",msg);
			}
			else
				WizInfo.LogMessage("WizUiList","constructCompositImageName()",compositeImageName+" composite image definition located.");
			return compositeImageName;
		}
		private void assertSkinElements()
		{
			// Ensure that the skin PlacementName exists.
			if (!checkPlacementName()) 
				throw new Exception("Placement name (" + placementName + ") does not exist in skin.");
			if (!checkCompositeImageName(mListBackgroundName)) 
				throw new Exception("Composite backgroundImage name (" + mListBackgroundName + ") does not exist in skin.");
			if (!checkCompositeImageName(mItemNormalName)) 
				throw new Exception("Composite normalImage name (" + mItemNormalName + ") does not exist in skin.");
			if (!checkCompositeImageName(mItemSelectedName)) 
				throw new Exception("Composite selectedImage name (" + mItemSelectedName + ") does not exist in skin.");
			if (!checkCompositeImageName(mItemSelectedInactiveName))
				throw new Exception("Composite selectedInactive name (" + mItemSelectedInactiveName + ") does not exist in skin.");
		}
		/// <summary>
		/// Called when this control has focus
		/// </summary>
		public override void Activate()
		{
			active = true;
			mRenderingRequired = true;
		}
		private void DisposeListCache()
		{
			// Images are disposed and all cache maps reset together, so no key still points at a
			// disposed element. Click regions are reset too, since they refer to those rectangles.
			if (itemUiCache.Count > 0)
			{
				if (ControlDebugLogging)
					WizInfo.LogMessage("WizUiList","DisposeListCache()","Called for "+this.PlacementName+" "+itemUiCache.Count+" entries disposed");
				ArrayList Gone = new System.Collections.ArrayList( );
				foreach (GBPVRUiElement uiElement in itemUiCache.Values)
				{
					uiElement.image.Dispose();
					Gone.Add(uiElement);
				}
				itemUiCache.Clear();
				itemUiCache = new Hashtable();
				itemUiCacheAging.Clear();
				itemUiCacheAging = new ArrayList();
				itemUiElementHashMap.Clear();
				itemUiElementHashMap = new Hashtable();
				clickableRegions.Clear();
				clickableRegions = new Hashtable();
				PluginHelperFactory.getPluginHelper().DisposeResources(Gone);
			}
		}
		/// <summary>
		/// Disposes of this WizUiList and its elements
		/// </summary>
		public override void Dispose() 
		{
			WizInfo.LogMessage("WizUiList","Dispose()",this.PlacementName);
			mRenderingRequired = false;
			skinHelper.DisposeResources();
			ArrayList Gone = new System.Collections.ArrayList( );

			foreach (GBPVRUiElement uiElement in itemUiCache.Values)
			{
				uiElement.image.Dispose();
				Gone.Add(uiElement);
			}

			if (listPositionUiElement != null)
			{
				listPositionUiElement.image.Dispose();
				Gone.Add(listPositionUiElement);
			}
			if (backgroundUiElement != null)
			{
				backgroundUiElement.image.Dispose();
				Gone.Add(backgroundUiElement);
			}
			// now get rid of list items
			foreach(object obj in getItemList())
				if (obj is AWizListItem)
					((AWizListItem)obj).Dispose();

			PluginHelperFactory.getPluginHelper().DisposeResources(Gone);
		}
		public bool AutoWrap {
			get {
				return mAutoWrap;
			}
			set {
				mAutoWrap = value;
			}
		}
		public  bool AutoPosition {
			get {
				return mAutoPosition;
			}
			set {
				mAutoPosition = value;
			}
		}
		public  bool AllowMultipleSelections {
			get {
				return mAllowMultipleSelections;
			}
			set {
				mAllowMultipleSelections = value;
			}
		}
		/// <summary>
		/// An empty list can never take focus.
		/// </summary>
		public override bool canHaveFocus()
		{
			bool state = base.canHaveFocus();
			if (state)
				if (this.Count == 0)
					state = false;
			return state;
		}

		/// <summary>
		/// Called when a focus loss has occurred
		/// </summary>
		public override void Deactivate()
		{
			active = false;
		}

		/// <summary>
		/// Sets a list item to another value
		/// </summary>
		/// <param name="index">the index to set</param>
		/// <param name="item">what to set the list to</param>
		public void setListItem(int index, object item)
		{
			// If the item has a container number, add it
			// to the container list
			if (index < containerList.Count)
			{
				this.containerList[index] = item;
				if (this.isListItemVisible(index))
				{
					mRenderingRequired = true;
				}
			}
			else
			{
				// The index is shifted into itemList coordinates here; the visibility check
				// uses the list index.
				index -= this.containerList.Count;
				if (index < itemList.Count)
				{
					this.itemList[index] = item;
					if (this.isListItemVisible(index + this.containerList.Count))
					{
						mRenderingRequired = true;
					}
				}
				else
					throw new IndexOutOfRangeException(this.placementName + " List index out of range");
			}
		}
		private bool isListItemVisible(int index)
		{
			// The upper bound is inclusive, so it also counts the row just below the window.
			if (index >= TopmostViewableIndex && index <= TopmostViewableIndex+detailsViewRows)
				return true;
			return false;
		}

		public void setItemList(ArrayList newItemList)
		{
			StopWatch sw = new StopWatch(true);
			if (ControlDebugLogging) WizInfo.LogMessage("WizUiList","setItemList()",this.PlacementName+": BEGIN");
			// Clear the previous entries
			foreach(object obj in getItemList())
				if (obj is AWizListItem)
					((AWizListItem)obj).Dispose();
			containerList.Clear();
			itemList.Clear();

			// These lists are then repopulated as items set to the control
			containerList = new ArrayList();
			itemList = new ArrayList();
			foreach(object obj in newItemList)
			{
				if (obj is AWizListItem)
				{
					if (obj is WizUiList.WizListItem)
					{
						itemList.Add(((AWizListItem)obj).Clone());
					}
					else if (obj is WizUiList.WizListContainer)
					{
						containerList.Add(((AWizListItem)obj).Clone());
					}
				}
			}
			ArrayList list = getItemList();
			// An empty list gives selectedIndex 0, which setCurrentIndex ignores because it is
			// outside the range.
			int numSelected = SelectedCount;
			int selectedIndex = 0;
			if (numSelected > 0)
			{
				selectedIndex = 0;
				// Finds the first selected item, which always exists because numSelected > 0. That
				// item becomes the current index and the top of the view.
				while(!((AWizListItem)list[selectedIndex]).Selected)
					selectedIndex++;
			}
			// In single-select mode, several pre-selected items are cleared, and setCurrentIndex
			// then reselects just the chosen one.
			if (!mAllowMultipleSelections)
			{
				if (numSelected > 1)
					ClearSelected();
			}
			this.setCurrentIndex(selectedIndex);
			detailsViewVisibleTopIndex = selectedIndex;
			mRenderingRequired = true;
			if (ControlDebugLogging) WizInfo.LogMessage("WizUiList","setItemList()",this.PlacementName+": END. "+this.Count+" items added.  Elapsed: "+sw.ElapsedTime());
		}
		/// <summary>
		/// Gets or sets the topmost index that is still currently 
		/// displayed visibly on the list
		/// </summary>
		private int detailsViewVisibleTopIndex;
		public int TopmostViewableIndex
		{
			get
			{
				return this.detailsViewVisibleTopIndex;
			}
			set
			{
				// Values outside 0..Count-1 or equal to the current top are ignored silently, and
				// no re-render is requested.
				if (value >= 0 && value < Count && this.detailsViewVisibleTopIndex != value)
				{
					this.detailsViewVisibleTopIndex = value;
					mRenderingRequired = true;
				}
			}
		}

		/// <summary>
		/// Clears the list
		/// </summary>
		public void Clear() 
		{ 
			ArrayList list = new ArrayList();
			setItemList(list);
		}

		public void ClearSelected()
		{
			bool someSelected = false;
			System.Collections.ArrayList objects = getItemList();
			foreach(AWizListItem obj in objects)
			{
				if (obj.Selected)
				{ 
					someSelected = true;
					obj.Selected = false;
				}
			}
			// Only update the display when something actualy changed.
			if (someSelected)
				mRenderingRequired = true;
		}
		/// <summary>
		/// Gets the total count of items in the list
		/// </summary>
		public int Count 
		{ 
			get 
			{ 
				return mListCount; 
			} 
		}
		public int SelectedCount 
		{ 
			get 
			{
				System.Collections.ArrayList items = getItemList();
				int count = 0;
				foreach(AWizListItem item in items)
					if (item.Selected)
						count += 1;
				return count; 
			} 
		}

		/// <summary>
		/// Gets the full list of items in the list
		/// </summary>
		/// <returns></returns>
		public ArrayList getItemList()
		{
			ArrayList list = new ArrayList();
			list.AddRange(containerList);
			list.AddRange(itemList);

			// Count is cached here, so it only stays up to date while this method runs after every
			// change to the sub-lists.
			mListCount = list.Count;
			return list;
		}

		/// <summary>
		/// Gets an item of the list
		/// </summary>
		/// <param name="i">the index to get</param>
		/// <returns>the index to get </returns>
		public AWizListItem getItem(int i)
		{
			if (i < Count && i >= 0)
				return (AWizListItem)getItemList()[i];
			return null;
		}
	
		public string getItemText(int index)
		{
			string txt = "";
			if (index >= 0 && index < Count) 
			{
				txt = getItem(index).Text;
			}
			return txt;
		}
		/// <summary>
		/// Gets the current item for the list
		/// </summary>
		/// <returns>the current item</returns>
		public object getCurrentItem()
		{
			ArrayList items = this.getItemList();
			if (mCurrentIndex >= 0 && mCurrentIndex < items.Count)
				return items[mCurrentIndex];
			return null;
		}
		public string getCurrentText()
		{
			AWizListItem obj = (AWizListItem)getCurrentItem();
			if (obj == null)
				return null;
			return obj.Text;
		}
		public bool setCurrentText(string value)
		{
			AWizListItem obj = (AWizListItem)getCurrentItem();
			if (obj == null)
				return false;
			obj.Text = value;
			this.setListItem(this.mCurrentIndex,obj);
			return true;
		}
		public int getCurrentItemIndex()
		{
			return mCurrentIndex;
		}
		/// <summary>
		///  Sets the vertical index of the list
		/// </summary>
		/// <param name="index">the new index</param>
		public void setCurrentIndex(int index)
		{
			// The previous index is always recorded, even when the new index is out of range and
			// gets ignored.
			mLastCurrentIdx = mCurrentIndex;
			if (index >= 0 && index < this.Count)
			{
				// In single-select mode, selection follows the cursor: the old current item is
				// deselected and the new one selected.
				if (!mAllowMultipleSelections)
				{
					object currentObject = getCurrentItem();
					if (currentObject != null)
						((AWizListItem)currentObject).Selected = false;
					mCurrentIndex = index;
					currentObject = getCurrentItem();
					((AWizListItem)currentObject).Selected = true;
					mCurrentIndex = index;
				}
				else
					mCurrentIndex = index;
			}
			// A redraw is requested only when the target index falls inside the view window.
			if (this.isListItemVisible(index))
				mRenderingRequired = true;
		}

		public ArrayList getSelectedItems()
		{
			// Get all items
			ArrayList items = getItemList();
			ArrayList result = new ArrayList();
			// From them extract the selected ones
			foreach(AWizListItem item in items)
				if (item.Selected)
					result.Add(item);

			// Return them
			return result;
		}

		public void setSelected(int index, bool selected)
		{
			if (index >= 0 && index < Count)
			{
				ArrayList list = getItemList();
				if (!mAllowMultipleSelections)
				{
					// In single-select mode, setCurrentIndex has already selected the item, and
					// this line then applies the requested state, so passing false leaves nothing
					// selected.
					setCurrentIndex(index);
					((AWizListItem)list[mCurrentIndex]).Selected = selected;
				}
				else
				{
					((AWizListItem)list[index]).Selected = selected;
					if (selected)
					{
						setCurrentIndex(index);
					}
				}
			}
		}

		public bool setSelectedItemWithText(string text)
		{
			bool found = false;
			ArrayList list = getItemList();
			for (int i=0;i<list.Count;i++)
			{
				// Compares trimmed text exactly. Every match is processed, so in single-select
				// mode the cursor ends on the last match.
				if (text.Trim() == getItemText(i).Trim())
				{
					found = true;
					if (mAllowMultipleSelections)
					{
						this.setCurrentIndex(i);
						((AWizListItem)list[i]).Selected = true;
					}
					else
					{
						((AWizListItem)list[mCurrentIndex]).Selected = false;
						this.setCurrentIndex(i);
					}
				}
			}
			return found;
		}

		public bool positionToText(string text)
		{
			bool found = false;
			ArrayList items = getItemList();
			for (int i=0; i<items.Count && !found;i++)
			{
				string itemText = getItemText(i);
				// Stops at the first item that starts with the text or sorts after it, using a
				// culture-sensitive ordinal-free CompareTo.
				if (itemText.StartsWith(text.Trim()) || itemText.CompareTo(text) > 0)
				{
					found = true;
					if (mAllowMultipleSelections)
					{
						this.setCurrentIndex(i);
						((AWizListItem)items[i]).Selected = true;
					}
					else
					{
						((AWizListItem)items[mCurrentIndex]).Selected = false;
						this.setCurrentIndex(i);
					}
				}
			}
			return found;
		}
		/// <summary>
		/// Gets a reference to the UiElements that represent this list.
		/// </summary>
		/// <returns>Reference to the list element references</returns>
		public override ArrayList GetRenderList() 
		{
			StopWatch sw = new StopWatch(true);
			ArrayList renderList = new ArrayList();
			if (!Visible)
				return renderList;
			// details view stuff must be init'ed here,
			// as we don't have any sizing info else in ctor
			if (!initialisedDetailsView) 
			{
				initialisedDetailsView = true;
				XmlNode n = skinHelper.getPlacementNode(placementName);
				String s = n.Attributes.GetNamedItem("loc").InnerText;
				float x = float.Parse(s.Substring(0, s.IndexOf(",")).Trim(), System.Globalization.NumberFormatInfo.InvariantInfo);
				float y = float.Parse(s.Substring(s.IndexOf(",") + 1).Trim(),System.Globalization.NumberFormatInfo.InvariantInfo);
				detailsViewLocation = new PointF(x,y);
				detailsViewSpacing = float.Parse(n.Attributes.GetNamedItem("offset").InnerText,System.Globalization.NumberFormatInfo.InvariantInfo);
				detailsViewRows = int.Parse(n.Attributes.GetNamedItem("rows").InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);
			}

			// Click regions are rebuilt on every render so that they match only the rows and
			// arrows currently drawn.
			clickableRegions = new Hashtable();
			if (containerList.Count != 0 || itemList.Count != 0)
			{
				// Scrolls the window down so the current index is its bottom row. Example: with 8
				// rows, a top of 0 and a current index of 10, the top becomes 10 - 8 + 1 = 3,
				// which shows rows 3 to 10.
				if (!(detailsViewVisibleTopIndex + detailsViewRows > mCurrentIndex))
				{
					detailsViewVisibleTopIndex = mCurrentIndex - detailsViewRows + 1;
				}
				// Scrolls the window up when the current index is above it, making the current
				// item the top row.
				if (mCurrentIndex < detailsViewVisibleTopIndex)
				{
					detailsViewVisibleTopIndex = mCurrentIndex;
				}
#region ITEMS
				if (ControlDebugLogging) WizInfo.LogMessage("WizUiList","GetRenderList()","LIST: ["+this.placementName+"]  currentIndex = "+mCurrentIndex+"  detailsViewVisibleTopIndex = "+detailsViewVisibleTopIndex + " elapsed: "+sw.ElapsedTime());
				for (int i = 0; i < detailsViewRows; i++) 
				{
					bool forcedRefresh = false;
					int objectIdx = -1;
					if (detailsViewVisibleTopIndex + i >= itemList.Count + containerList.Count)
					{
						break;
					}
					object o;
						if (detailsViewVisibleTopIndex + i < containerList.Count) 
						{
							objectIdx = detailsViewVisibleTopIndex + i;
							o = containerList[objectIdx];
						}
						else 
						{
							objectIdx = detailsViewVisibleTopIndex + i - containerList.Count;
							o = itemList[objectIdx];
						}
					bool selected = false;
					if (detailsViewVisibleTopIndex + i == mCurrentIndex && (active || mAllowMultipleSelections))
					{
						selected = true;
					}
					else if (((AWizListItem)o).Selected)
						selected = true;
					Hashtable props = null;
					String imgName = "";
					if (active)
					{
						if (selected && detailsViewVisibleTopIndex + i == mCurrentIndex)
							imgName = mItemSelectedName;
						else if (selected)
							imgName = mItemSelectedInactiveName;
						else
							imgName = mItemNormalName;
					}
					else
					{
						if (selected)
							imgName = mItemSelectedInactiveName;
						else
							imgName = mItemNormalName;
					}
					// The key joins the image name and the index within its own sub-list. A
					// container and an item can share an index, so the full cache key also takes
					// in the rectangle, props and selection state.
					String imgHashKey = imgName + "[" + objectIdx + "]";
					if (o is WizUiList.WizListItem) 
					{
						WizUiList.WizListItem wli = (WizUiList.WizListItem)o;
						wli.properties["OBJECT_TYPE"] = "Item";
						wli.properties["OBJECT_IMAGE"] = imgHashKey;
						props = wli.properties;
					}
					else if (o is WizUiList.WizListContainer) 
					{
						WizUiList.WizListContainer wln = (WizUiList.WizListContainer)o;
						wln.properties["OBJECT_TYPE"] = "Container";
						wln.properties["OBJECT_IMAGE"] = imgHashKey;
						props = wln.properties;
					}
					// With wrap-around the up and down arrows are always shown. Otherwise they are
					// hidden only on the row that is the first or last item of the whole list.
					if (this.AutoWrap)
						props["@moreUp"] = "true";
					else if (detailsViewVisibleTopIndex + i == 0)
						props["@moreUp"] = "false";
					else
						props["@moreUp"] = "true";
					if (this.AutoWrap)
						props["@moreDown"] = "true";
					else if (detailsViewVisibleTopIndex + i == this.Count - 1)
						props["@moreDown"] = "false";
					else
						props["@moreDown"] = "true";
					float x = (float)detailsViewLocation.X;
					float y = (float)detailsViewLocation.Y;
					System.Drawing.SizeF r = skinHelper.getPlacementRect(placementName).Size;
					RectangleF ri = new RectangleF(x,  y + i * detailsViewSpacing, r.Width, r.Height);
					// get the hash key for our new UiElement(img & loc),props
					string hashKey = GetImageHashKey(imgHashKey,ri,props,selected);

					GBPVRUiElement ui = null;
					// Check to see if this image element is already created, or if we need to create a new one.
					if (itemUiCache.ContainsKey(hashKey))
					{
						if (ControlDebugLogging) WizInfo.LogMessage("WizUiList","GetRenderList()","LIST: Using cached image- "+imgHashKey);
						ui = (GBPVRUiElement)itemUiCache[hashKey];
						ui.SetRect(ri);
						// We are using both caching of the list items (displayed currently and up to VISIBLE_CACHE_MAXITEMS), as 
						// well as a "timeout" cache of the n previous items up to VISIBLE_CACHE_MAXITEMS long.
						itemUiCacheAging.Remove(ui);
						itemUiCacheAging.Insert(0, ui);
					}
					else
					{
						if (ControlDebugLogging) WizInfo.LogMessage("WizUiList","GetRenderList()","LIST: Not in cache- "+imgHashKey);
						System.Drawing.Size nPxSize = skinHelper.getNamedImagePixelSize(imgName);
						// The aging list holds the most recently used element at index 0. Once it
						// holds more than VISIBLE_CACHE_MAXITEMS entries (16 or more), the last
						// and oldest element is reused instead of a new one being created.
						if (itemUiCacheAging.Count > VISIBLE_CACHE_MAXITEMS)
						{
							if (ControlDebugLogging) WizInfo.LogMessage("WizUiList","GetRenderList()","LIST: Cache full, re-using oldest cached image element for- "+imgHashKey);
							ui = (GBPVRUiElement)itemUiCacheAging[itemUiCacheAging.Count-1];
							// The reverse map gives the old cache key, so the reused element can
							// be removed from the key cache before it is stored again under its
							// new key.
							String oldHashKey = (String)itemUiElementHashMap[ui];
							itemUiCache.Remove(oldHashKey);
							itemUiElementHashMap.Remove(ui);
							itemUiCacheAging.RemoveAt(itemUiCacheAging.Count-1);

							ui.SetRect(ri);
							// The element's bitmap is only cleared and redrawn in place when the
							// pixel size is unchanged; a different size needs a new image.
							if (nPxSize != ui.image.Size)
							{
								if (ControlDebugLogging) WizInfo.LogMessage("WizUiList","GetRenderList()","LIST:  image size different from oldest cached image...recreating new cached image.");
								ui.image.Dispose();
								ui.image = skinHelper.getNamedImage(imgName, props);
							}
							else
							{
								// The old content is cleared to transparent first so that nothing
								// from the previous item shows through the redraw.
								using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(ui.image))
									g.Clear(System.Drawing.Color.Transparent);
								if (ControlDebugLogging) WizInfo.LogMessage("WizUiList","GetRenderList()","LIST:  Redrawing image...");
								skinHelper.getNamedImage(ui.image, imgName, props);
							}
							// The element's content changed while the object stayed the same, so
							// the renderer is told to refresh it.
							forcedRefresh = true;
						}
						else
						{
							if (ControlDebugLogging) WizInfo.LogMessage("WizUiList","GetRenderList()","LIST: Creating new cached image.");
							Image imgUiElement = null;
							imgUiElement = skinHelper.getNamedImage(imgName, props);
							ui = new GBPVRUiElement(imgHashKey, ri, imgUiElement);
						}

						itemUiCache[hashKey] = ui;
						itemUiCacheAging.Insert(0, ui);
						itemUiElementHashMap[ui] = hashKey;
					}
					ui.forceRefresh = forcedRefresh;

					renderList.Add(ui);

					// Each drawn row's rectangle maps to its absolute list index, and OnUiClick
					// uses this to turn a click into setCurrentIndex.
					clickableRegions.Add(ui.rect, detailsViewVisibleTopIndex + i);
				}
#endregion
			}
			if (mListPosInfoPlacementName != "")
			{
				int currIndex = getCurrentItemIndex();
				if (ControlDebugLogging) WizInfo.LogMessage("WizUiList","GetRenderList()","["+this.placementName+"] BackgroundUiElement-Creating CurIdx="+currIndex+" lastIdx="+mLastCurrentIdx);
				Hashtable wiz_props = new Hashtable();
				if (this.Count == 0) 
				{
					wiz_props["@moreUp"]= false;
					wiz_props["@moreDown"] = false;
					wiz_props["@positionText"] = "";
				}
				else 
				{
					// The up arrow and its click region are only given when moving up is possible,
					// meaning a current index above 0 or wrap-around switched on. The down arrow
					// follows the same rule at Count - 1.
					if (currIndex == 0 && !this.AutoWrap)
						wiz_props["@moreUp"]= false;
					else
					{
						wiz_props["@moreUp"]= true;
						try
						{
							// Hashtable.Add throws on a duplicate key, for instance when the arrow
							// rectangle equals a row rectangle or both arrows are the empty
							// default rectangle, so the failure is logged and the region is
							// skipped.
							clickableRegions.Add(this.mMoreUpRect,"MoreUp");
							WizInfo.LogMessage("WizUiList","GetRenderList()","moreUp clickable region added. " + this.mMoreUpRect.ToString());
						}
						catch{WizInfo.LogErrorMessage("WizUiList","GetRenderList()","Unable to add MoreUp clickable region for "+mListPosInfoPlacementName);};
					}
					if (currIndex == Count - 1 && !this.AutoWrap)
						wiz_props["@moreDown"]= false;
					else
					{
						wiz_props["@moreDown"]= true;
						try
						{
							clickableRegions.Add(this.mMoreDownRect,"MoreDown");
							WizInfo.LogMessage("WizUiList","GetRenderList()","moreDown clickable region added. " + this.mMoreDownRect.ToString());
						}
						catch{WizInfo.LogErrorMessage("WizUiList","GetRenderList()","Unable to add MoreDown clickable region for "+mListPosInfoPlacementName);};
					}
					// Shown one-based, for example "3/20" when the current index is 2 of 20 items.
					wiz_props["@positionText"] = (currIndex + 1) + "/" + Count;
				}
				// There is only 1 to cache so no aging is done.
				String posHash = GetImageHashKey(mListPosInfoPlacementName,this.mListPositionLoc,wiz_props,false);
				// The position image is only regenerated when its hash changes, so unchanged
				// renders keep reusing the same bitmap.
				if (posHash != mListPosHash)
				{
					if (this.listPositionUiElement == null)
					{
						WizInfo.LogMessage("WizUiList","GetRenderList()",mListPosInfoPlacementName+" *UiElement created. "+posHash);
						Image imgPositionUiElement = skinHelper.getNamedImage(mListPosInfoCompositeName, wiz_props);
						listPositionUiElement = new GBPVRUiElement(mListPosInfoPlacementName,this.mListPositionLoc,imgPositionUiElement,255);
						mListPosHash = posHash;
					}
					else
					{
						WizInfo.LogMessage("WizUiList","GetRenderList()",mListPosInfoPlacementName+" *UiElement reused. "+posHash);
						// The old bitmap is disposed before it is replaced so it does not wait for
						// finalization.
						listPositionUiElement.image.Dispose();
						listPositionUiElement.image = skinHelper.getNamedImage(mListPosInfoCompositeName, wiz_props);
						listPositionUiElement.forceRefresh = true;
						mListPosHash = posHash;
					}
				}
				renderList.Add(listPositionUiElement);
			}
			if (ControlDebugLogging) WizInfo.LogMessage("WizUiList","GetRenderList()","LIST: ["+this.placementName+"]  Finished. elapsed: "+sw.ElapsedTime());
			return renderList;
		}

		/// <summary>
		/// Gets whether this WizUiList is active
		/// </summary>
		/// <returns></returns>
		public bool isActive()
		{
			return active;
		}

		private KeyEventArgs MapTheKey(KeyEventArgs e)
		{
			String command = this.keyHelper.KeyMapping(e);
			if (command != null)
			{
				switch(command)
				{
					case "HLIST_UP": e = new KeyEventArgs(Keys.Up); break;
					case "HLIST_DOWN": e = new KeyEventArgs(Keys.Down); break;
					case "HLIST_RIGHT": e = new KeyEventArgs(Keys.Right); break;
					case "HLIST_LEFT": e = new KeyEventArgs(Keys.Left); break;
				}
			}
			return e;
		}

		/// <summary>
		/// Handles mapped key presses
		/// </summary>
		/// <param name="e"></param>
		/// <returns>whether to continue processing</returns>
		public override bool OnKeyDown(KeyEventArgs e) 
		{
			if (keyHelper != null)
			{
				e = this.MappedKey(e);
			}
			switch(e.KeyCode) 
			{
				case Keys.Prior:
					PageUp();
					return true;
				case Keys.Next:
					PageDown();
					return true;
				case Keys.Left:
					// A plain Left or Right leaves the list through the callback, while Ctrl+Left
					// or Ctrl+Right pages instead.
					if (!e.Control) 
					{
						callback.ExitLeft();
						return true;
					} 
					else 
					{
						PageUp();
						return true;
					}
				case Keys.Up:
					ArrowUp();
					return true;
				case Keys.Right:
					if (!e.Control) 
					{ 
						callback.ExitRight();
						return true;
					} 
					else 
					{
						PageDown();
						return true;
					}
				case Keys.Down:
					ArrowDown();
					return true;
				case Keys.Return:
					object obj = null;
					if (mCurrentIndex < this.containerList.Count)
					{
						obj = containerList[mCurrentIndex];
					}
					else
					{
						obj = itemList[mCurrentIndex - containerList.Count];
					}
					// Multi-select toggles the item before activation, so the callback sees the
					// new state.
					if (this.AllowMultipleSelections && obj is WizListItem)
						((WizListItem)obj).Selected = !((WizListItem)obj).Selected;
					callback.ActivateItem(obj);

					return true;
				case Keys.End:
				// Home and End are passed on to letter positioning and are not acted on here.
				case Keys.Home:
						// Process Home and End keys...don't go anywhere-but process it!
						break;
			}
			// Try to position to a letter
			if (AutoPosition) 
			{
				string sIn = "";
				bool autopos = ProcessKeystroke(ref sIn, e);
				if (autopos) 
				{
					positionListTo(sIn);
					return true;
				}
			}
			return false;
		}

		public override bool OnClick(PointF location)
		{
			return this.OnUiClick(location); 
		}

		private bool PointInRegion(PointF location, RectangleF target)
		{
			bool button = false;
			if (location.X >= target.X && location.X <= target.X + target.Width &&
				location.Y >= target.Y && location.Y <= target.Y + target.Height) 
			{
				button = true;
			}
			return button;
		}

		public bool OnUiClick(PointF location)
		{
			if (Visible)
			{
				try
				{
					foreach (RectangleF target in clickableRegions.Keys)
					{
						if (PointInRegion(location, target))
						{
							// Item rows store an int index and the arrows store a string, so a
							// failed Convert separates the two.
							if (objectIsInt32(clickableRegions[target]))
								this.setCurrentIndex((int)clickableRegions[target]);
							else
							{ // must be up/down
								try
								{
									WizInfo.LogMessage("WizUiList","OnUiClick()","Click Location: "+location.ToString());
									String wh = (String)clickableRegions[target];
									if (wh.Contains("Up")) 
										ArrowUp();
									else ArrowDown();
									// After an arrow click, the new current item's selection is
									// toggled.
									this.setSelected(mCurrentIndex, !getItem(mCurrentIndex).Selected);
								}
								catch{}
							}
							return true;
						}
					}
				}
				catch (Exception e)
				{
					WizInfo.LogErrorMessage("WizUiList","OnUiClick",this.PlacementName + " " + e.Message);
				}
			}
			return false;

		}
		private bool objectIsInt32(object obj)
		{
			bool bResult = true;
			try
			{
				Convert.ToInt32(obj);
			}
			catch
			{
				bResult = false;
			}
			return bResult;
		}

		public bool OnUiDoubleClick(PointF location)
		{
			if (Visible && this.clickableRegions != null)
			{
				foreach (RectangleF target in clickableRegions.Keys)
				{
					if (location.X >= target.X && location.X <= target.X + target.Width &&
						location.Y >= target.Y && location.Y <= target.Y + target.Height) 
					{
						if (mCurrentIndex >= 0 && mCurrentIndex < containerList.Count + itemList.Count)
						{
							if (mCurrentIndex < containerList.Count) 
							{
								selectedObject = containerList[mCurrentIndex];
							}
							else 
							{
								selectedObject = itemList[mCurrentIndex - containerList.Count];
							}
							callback.ActivateItem(selectedObject);
						}
						return true;
					}
				}
				return false;
			}
			else
				return false;

		}

		/// <summary>
		/// Moves the list down by one index
		/// </summary>
		private void ArrowDown() 
		{
			if (mCurrentIndex < this.Count - 1)
			{
				setCurrentIndex(mCurrentIndex+1);
			}
			else if (AutoWrap)
			{
				setCurrentIndex(0);
			}
		}
	
		/// <summary>
		/// Moves the list up by one index
		/// </summary>
		private void ArrowUp() 
		{
			if (mCurrentIndex > 0)
			{
				setCurrentIndex(mCurrentIndex - 1);
			}
			else if (AutoWrap)
			{
				setCurrentIndex(this.Count - 1);
			}

		}

		/// <summary>
		/// Pages down in the list
		/// </summary>
		private void PageDown() 
		{
			// Jumps a full page below the current top. Past the end it stays on the current top,
			// or with wrap-around returns to 0.
			int index = TopmostViewableIndex + detailsViewRows;
			if (!(index < this.Count))
			{
				// Because we have issues with the list and the topmostindex not being the same as the current index...we'll
				// handle page down to the end of the list from end of list by using this:
				if (!AutoWrap)
					index = TopmostViewableIndex;
				if (index < 0 || index >= this.Count)
					index = 0;
			}
			{
				this.setCurrentIndex(index);
			}
			this.TopmostViewableIndex = index;
		}

		/// <summary>
		/// Pages up in the list
		/// </summary>
		private void PageUp() 
		{
			// Jumps a page above the current index. Before the start it clamps to 0; with
			// wrap-around, at the top it goes to the last full page instead.
			int index = mCurrentIndex - detailsViewRows;
			if (index < 0)
			{
				// Because we have issues with the list and the topmostindex not being the same as 
				// the current index...we'll handle page up to the top of the list from top of list 
				// by using this:
				if (AutoWrap)
					if (this.TopmostViewableIndex > 0)
						index = 0;
					else
						index = Count - detailsViewRows;
				if (index < 0) 
					index = 0;
			}
			{
				this.setCurrentIndex(index);
			}
			this.TopmostViewableIndex = index;
		}

		/// <summary>
		/// Attempts to position the list to the search string.
		/// </summary>
		/// <param name="buff">the string to position to</param>
		/// <returns>whther this was successful</returns>
		private bool positionListTo(string buff) 
		{
			int index = getCurrentItemIndex();
			if (index < 0) index = 0;
			buff = buff.ToLower();
			string item = getItemText(index).ToLower();
			//sort of binary search algo, using a moving density 
			int z = string.Compare(buff, item, true);
			// A prefix match would compare as negative and step upward; forcing z to 1 makes the
			// walk move down so it cannot bounce between two neighbouring items.
			if (item.StartsWith(buff)) z=1; // see just below, fix to avoid loop
			int d = z;
			index += d;
			//while > 1 movement needed AND going towards goal AND buff prefix
			while (index >= 0 && index < this.Count && z == d)
			{
				item = getItemText(index).ToLower();
				d = string.Compare(buff, item, true);
				// Moves the index by the comparison result, which is a unit step only where
				// string.Compare returns -1, 0 or 1; a zero result ends the loop because d no
				// longer equals z.
				if (d == z) index += d; //nothing changed
				else if (!item.ToLower().StartsWith(buff)) index += d;
			}
			// The walk can leave the list by one step at either end, so the index is clamped back
			// to the first or last item before it is used.
			if (index < 0) index = 0;
			else if (index >= this.Count - 1) index = this.Count - 1;//if >= thats fine
			// update menu
			suggestSelectionIndex(index);
			return true;
		}

		public void suggestSelectionIndex(int index)
		{
			if (index < 0) 
			{
				index = 0;
			}
			// Out-of-range indexes clamp to the last item. Then the view is scrolled just enough
			// to keep the current item visible.
			if (index < itemList.Count+containerList.Count)
			{
				setCurrentIndex(index);
			}
			else
			{
				setCurrentIndex(itemList.Count+containerList.Count-1);
			}

			try
			{
				if (initialisedDetailsView)
				{
					if (mCurrentIndex < detailsViewVisibleTopIndex)
					{
						detailsViewVisibleTopIndex = mCurrentIndex;
					}
					if (!(mCurrentIndex < detailsViewVisibleTopIndex + detailsViewRows))
					{
						detailsViewVisibleTopIndex = mCurrentIndex - (detailsViewRows - 1);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		public override string ToString()
		{
			string ret = base.ToString();
			ret += "  NormalImage   : " + normalImageName+"\n";
			ret += "  Mult. Selects : " + AllowMultipleSelections+"\n";
			ret += "  Auto Position : " + AutoPosition+"\n";
			ret += "  Auto Wrap     : " + AutoWrap+"\n";
			ret += "  Item Count    : " + Count+"\n";
			ret += "  View Location : " + detailsViewLocation+"\n";
			ret += "  View Rows     : " + detailsViewRows+"\n";
			ret += "  View Spacing  : " + detailsViewSpacing+"\n";
			ret += "  Visible Index : " + detailsViewVisibleTopIndex+"\n";
			ret += "  Current Index : " + getCurrentItemIndex()+"\n";
			ret += "  Current Text  : " + getCurrentText()+"\n";
			ret += "  # Selected    : " + SelectedCount+"\n";
			return ret;
		}
		/// <summary>
		/// Enumerates only itemList; containers are not included.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return itemList.GetEnumerator();
		}
		#region local protected def
		/// <summary>
		/// Rows currently visible in the list
		/// </summary>
		private int detailsViewRows;


		/// <summary>
		/// Spacing between the items
		/// </summary>
		private float detailsViewSpacing;

		/// <summary>
		/// Location of this list
		/// </summary>
		private PointF detailsViewLocation;

		/// <summary>
		/// Selected object
		/// </summary>
		private object selectedObject;

		/// <summary>
		/// Whether the detailsViews are currently initialised
		/// </summary>
		private bool initialisedDetailsView;


		/// <summary>
		/// Regions that as active for clicking
		/// </summary>
		private Hashtable clickableRegions;

		private System.Xml.XmlDocument skinDocument;
		#endregion
	}
}
