using System.Drawing;

namespace bimupdate_revit_pelritor
{
    /// <summary>
    /// Images of the BIM Update button: each one is a blank placeholder of the ribbon size (32 x 32) made in code.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Icon of the check button: no update available.
        /// </summary>
        internal static Bitmap Test
        {
            // Returns a new blank bitmap on every read. ObjectMonitor reads each property once and
            // converts it.
            get { return new Bitmap(32, 32); }
        }

        /// <summary>
        /// Icon of the check button: an update is available.
        /// </summary>
        internal static Bitmap Test2
        {
            get { return new Bitmap(32, 32); }
        }
    }
}
