using System.Drawing;

namespace TalriTor.Properties
{
    /// <summary>
    /// Images of the TalriTor tools: each one is a blank placeholder of the ribbon size (32 x 32) made in code.
    /// </summary>
    internal static class Resources
    {
        private const int IconSize = 32;

        private static Icon setPrinter;

        /// <summary>
        /// Large image of the layers tag button.
        /// </summary>
        internal static Bitmap layersTag
        {
            get { return Blank(); }
        }

        /// <summary>
        /// Large image of the settings button.
        /// </summary>
        internal static Bitmap settings
        {
            get { return Blank(); }
        }

        /// <summary>
        /// Large image of the window sill button, switched on.
        /// </summary>
        internal static Bitmap win_sill_on
        {
            get { return Blank(); }
        }

        /// <summary>
        /// Large image of the window sill button, switched off.
        /// </summary>
        internal static Bitmap win_sill_off
        {
            get { return Blank(); }
        }

        /// <summary>
        /// Icon of the print setup window.
        /// </summary>
        internal static Icon _setPrinter
        {
            get
            {
                // Cached so the icon handle is made only once. The bitmap can be disposed right
                // away because GetHicon creates a separate handle that the icon keeps using.
                if (setPrinter == null)
                {
                    using (Bitmap image = Blank())
                    {
                        setPrinter = Icon.FromHandle(image.GetHicon());
                    }
                }
                return setPrinter;
            }
        }

        /// <summary>
        /// A new transparent bitmap.
        /// </summary>
        private static Bitmap Blank()
        {
            // Each call makes a new bitmap, which the caller owns and must dispose.
            return new Bitmap(IconSize, IconSize);
        }
    }
}
