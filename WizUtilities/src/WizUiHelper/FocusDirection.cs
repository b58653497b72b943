/*
 * Names the two directions focus can move between controls.
 */
using System.Windows.Forms;

using GBPVR.Public;
using GBPVRX2;

namespace WizUtilities.WizUiHelper
{
    public enum FocusDirection { NEXT_CONTROL, PREV_CONTROL };
}
