/*
 * Base for list items whose data lives in a Hashtable, with the display text under "@text". Items
 * sort case-insensitively by that text and clone with a shallow copy of the table. ForceRefresh
 * reports whether a new key was added since the last Reset.
 */
using System;
using System.Collections;
using ArrayList=System.Collections.ArrayList;

namespace WizUtilities.WizUiHelper
{
	[Serializable] 
	public abstract class AWizListItem: IComparable, IDisposable, ICloneable
	{
		/// <summary>
		/// IComparable
		/// </summary>
		#region IComparable
        public int CompareTo(object obj) {
			if (obj is AWizListItem ) {
				// A missing "@text" on either item compares as "".
				string otherStr=(string) ((AWizListItem) obj).properties["@text"] ?? "";
				string thisStr=(properties["@text"]==null) ? "" : (string) properties["@text"];				
				return new System.Collections.CaseInsensitiveComparer().Compare(thisStr,otherStr);				
			} else {
				// Comparing with anything that is not an AWizListItem throws.
				throw new Exception ("The method or operation is not implemented.");
			}			
		}
		#endregion IComparable

		#region ICloneable
        public object Clone() {
            AWizListItem item;
            // DANGER DANGER - Will this always get fixed?????
            if (this is WizUiList.WizListItem) item = new WizUiList.WizListItem();
            else item = new WizUiList.WizListContainer();
            item.mForceRefresh = mForceRefresh;
            item.Selected = Selected;            
            // Hashtable.Clone is shallow: the clone shares the value objects with the original.
            item.properties = (Hashtable) this.properties.Clone();
            return item;
        }
		#endregion ICloneable

		#region dataMembers
        private bool mSelected = false;
		private bool mForceRefresh = false;
		public Hashtable properties = new Hashtable();
        public bool ForceRefresh { get { return mForceRefresh; } }
		#endregion dataMembers

		#region constructor
		public AWizListItem() {}
		public AWizListItem(string  name, object value) {
			AddProperty(name, value);
		}
		#endregion constructor

        public void AddProperty(string name, object value) {
            // Only a new key sets ForceRefresh. Overwriting an existing key leaves it unchanged.
            if (! properties.Contains(name)) mForceRefresh = true;
            properties[name]=value; 
        }

        public object getProperty(string propName) {return properties[propName]; }

        public void Reset() {
            mForceRefresh = false;                
        }
        //////////////////////////////////////////////////////////////////////
        ////// ------ PROPERTIES --------
        //////////////////////////////////////////////////////////////////////
        #region Properties
        public string Text {
            // Concatenating with "" makes a missing "@text" read as an empty string instead of
            // null.
            get { return properties["@text"] + ""; }
            set { properties["@text"] = value; }
        }
        public bool Selected {
			get  { return mSelected; }
			set  { mSelected = value; }
		}
		#endregion Properties
		
        /// <summary>
        /// Produces key=value pairs, each followed by "  |  ", in Hashtable order, which is not
        /// sorted.
        /// </summary>
        public override string ToString() {
            string ret = "";
            foreach(DictionaryEntry de in properties) {
                ret = ret + de.Key + "=" + de.Value + "  |  ";
            }                
            return ret;
        }

        public void Dispose(){
			if (properties == null) return;
			foreach (DictionaryEntry de in properties) {
				// A value whose Dispose throws is skipped, so the remaining values are still
				// disposed.
				if (de.Value is IDisposable) try { ((IDisposable)de.Value).Dispose(); } catch{}
			}
			properties.Clear();
			// Once properties is null, a second Dispose returns at once, but members that read the
			// table will throw.
			properties=null;
		}


	}
}
