using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using GBPVR.Public;
using GBPVRX2;

namespace WizUtilities.WizUiHelper
{
    /// <summary>
    /// Label control supports multi-line and embedded token replacement.  Token replacement is
    /// accomplished through the parameters argument, arguments must be named with a id of alpha type and and value of the string to use when rendering.
    /// </summary>
    public class WizUiLabel : AWizUiControl, IDisposable
    {
        // State
        private GBPVRUiElement normalUiElement = null;
        /// <summary>
        /// Set whenever content changes; MoreRenderingRequired consumes it only while visible, so a
        /// hidden label keeps the request pending.
        /// </summary>
        private bool mbRenderingRequired = false;
        private string mImageHash = "";
        public WizUiLabel(SkinHelper2 skinHelper, string placementName, string text, string normalImageName) :
            this(skinHelper, placementName, createTextArgHashtable(text), normalImageName) { }

        private System.Collections.Hashtable mParameters = new Hashtable();
        /// <summary>
        /// Contruct a label.
        /// </summary>
        /// <param name="skinHelper"></param>
        /// <param name="placementName"></param>
        /// <param name="parameters">Tokenized values to replace arguments in XML</param>
        public WizUiLabel(SkinHelper2 skinHelper, string placementName, Hashtable parameters,
                string normalImageName) :
                base(skinHelper, placementName, normalImageName, normalImageName)
        {
            if (ControlDebugLogging) WizInfo.LogMessage("WizUiLabel", "ctor", "PlacementName: " + placementName);

            // setArgs replaces the table with this one, so the caller's Hashtable is kept and
            // later mutated by addArg and Text.
            if (parameters == null) parameters = new Hashtable();
            setArgs(parameters);
            normalUiElement = null;
            // Throws if the placement or composite image is not in the skin, so a bad skin name
            // fails at construction instead of at render time.
            assertSkinElements();
            mbRenderingRequired = true;
        }

        public override void forceRefresh()
        {
            // Writing a fresh timestamp changes the parameters, so the image hash key differs and
            // GetRenderList rebuilds the image.
            mParameters["lastUpdate"] = AWizUiControl.NowTimeStamp();
            base.forceRefresh();
        }

        /// <summary>
        /// Confirms all required elements exist in skin file
        /// </summary>
        private void assertSkinElements()
        {
            if (!checkPlacementName()) throw new Exception("Placement name (" + placementName + ") does not exist in skin.");
            if (!checkCompositeImageName(normalImageName)) throw new Exception("Composite normalImage name (" + normalImageName + ") does not exist in skin.");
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
        public override void Dispose()
        {
            WizInfo.LogMessage("WizUiLabel", "Dispose()", placementName);

            mbRenderingRequired = false;

            // Parameter values that are IDisposable (for example dynamic artwork) are disposed
            // here, so the label owns anything passed in through addArg or setArgs.
            skinHelper.DisposeResources();

            ArrayList elementsToDispose = new ArrayList();

            if (normalUiElement != null)
            {
                try
                {
                    normalUiElement.image.Dispose();		// Skin Images 
                }
                catch { }
                elementsToDispose.Add(normalUiElement);
            }

            if (mParameters != null)
            {
                foreach (DictionaryEntry de in mParameters)
                    if (de.Value is IDisposable)
                    {
                        try { ((IDisposable)de.Value).Dispose(); }
                        catch { }
                    }

                mParameters = null;
            }

            PluginHelperFactory.getPluginHelper().DisposeResources(elementsToDispose);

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
            // Compares by reference, so an equal but distinct value still triggers a re-render.
            if (!mParameters.ContainsKey(argName) || mParameters[argName] != value)
            {
                mParameters[argName] = value;
                mbRenderingRequired = true;
                forceRefresh();
            }
        }

        /// <summary>
        /// For caps, replace all args with a new hashtable
        /// </summary>
        /// <param name="args"></param>
        public void setArgs(Hashtable args)
        {
            // ClearAllContent's table is immediately replaced by args, so only its refresh side
            // effect matters here.
            ClearAllContent();
            mParameters = args;
            forceRefresh();
            mbRenderingRequired = true;
        }

        /// <summary>
        /// How the host knows which controls can have focus (prev/next control)
        /// </summary>
        /// <returns></returns>
        public override bool canHaveFocus()
        {
            return false;
        }

        #region "Text handling functions"

        public string Text
        {
            get
            {
                // Concatenation with "" turns a missing or null "@text" into an empty string.
                return "" + mParameters["@text"];
            }
            set
            {
                if (!mParameters.ContainsKey("@text") || ("" + mParameters["@text"]) != value)
                {
                    mParameters["@text"] = value;
                    mbRenderingRequired = true;
                    forceRefresh();
                }
            }
        }

        /// <summary>
        /// Clear text, but NOT image data (dynamic artwork)
        /// </summary>
        public void ClearAllContent()
        {
            mParameters = new Hashtable();
            mParameters["@text"] = "";
            forceRefresh();
        }

        /// <summary>
        /// Clear only text, normally ignored when not visible
        /// </summary>
        public void Clear()
        {
            if (!mParameters.ContainsKey("@text") || ("" + mParameters["@text"]) != "")
            {
                mParameters["@text"] = "";
                mbRenderingRequired = true;
                forceRefresh();
            }
        }
        #endregion

        #region "IWizUiControl overrides"
        public override void Activate()
        {
            mbRenderingRequired = true;
        }

        public override void Deactivate()
        {
            mbRenderingRequired = false;
        }

        /// <summary>
        /// Render this item
        /// </summary>
        /// <returns></returns>
        public override ArrayList GetRenderList()
        {
            // The list stays empty while hidden, so nothing is drawn for an invisible label.
            ArrayList arrayOfElements = new ArrayList();

            if (this.Visible)
            {
                // Create the new image (insert tokens)
                Image tImage;
                string imageHashKey;

                // The element is created once and then only its image is swapped, keeping one
                // element per placement.
                if (normalUiElement == null)
                {
                    if (ControlDebugLogging) WizInfo.LogMessage("WizUiLabel", "GetRenderList()", "[" + placementName + "] creating a new GBPVRUiElement with " + mParameters.Count + " parameters");
                    tImage = skinHelper.getNamedImage(normalImageName, mParameters);
                    if (ControlDebugLogging) WizInfo.LogMessage("WizUiLabel", "GetRenderList()", "target image created");
                    normalUiElement = new GBPVRUiElement(placementName,
                        Location,
                        tImage,
                        255);
                    if (ControlDebugLogging) WizInfo.LogMessage("WizUiLabel", "GetRenderList()", "normalUiElement created");
                    mImageHash = GetImageHashKey(placementName, Location, mParameters, false);
                    if (ControlDebugLogging) WizInfo.LogMessage("WizUiLabel", "GetRenderList()", "imageHash created");
                    normalUiElement.forceRefresh = mForceRefresh;
                    if (ControlDebugLogging) WizInfo.LogMessage("WizUiLabel", "GetRenderList()", "forceRefresh triggered");
                }
                else //Image is cached, use it
                {
                    imageHashKey = GetImageHashKey(placementName, Location, mParameters, false);
                    // The image is rebuilt only when the hash over placement, location and
                    // parameters changes; forceRefresh's timestamp always changes it.
                    if (imageHashKey != mImageHash)
                    {
                        normalUiElement.image.Dispose();
                        if (ControlDebugLogging) WizInfo.LogMessage("WizUiLabel", "GetRenderList()", "[" + placementName + "] Re-using a GBPVRUiElement with " + mParameters.Count + " parameters");
                        tImage = skinHelper.getNamedImage(normalImageName, mParameters);
                        normalUiElement.image = tImage;
                        normalUiElement.forceRefresh = true;
                        mImageHash = imageHashKey;
                    }
                    else
                    {
                        normalUiElement.forceRefresh = mForceRefresh;
                    }
                }
                mForceRefresh = false;
                arrayOfElements.Add(normalUiElement);
            }

            // Always return an empty list if control is not visible to prevent unneccessary rendering.
            return arrayOfElements;
        }

		/// <summary>
        /// Return true if this element requires re-call of GetRenderList, expensive and should be false, default is false
        /// </summary>
        /// <returns></returns>
        public override bool MoreRenderingRequired()
        {
            // Returns true at most once per request, turning it into a forced refresh on the next
            // GetRenderList.
            if (mbRenderingRequired)
                if (Visible)
                {
                    mbRenderingRequired = false;
                    mForceRefresh = true;
                    return true;
                }
                else return false;
            else
                return mbRenderingRequired;
        }

        public override string ToString()
        {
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
