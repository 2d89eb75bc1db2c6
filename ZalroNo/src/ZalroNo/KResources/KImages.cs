using System.Drawing;

namespace ZalroNo.KResources
{
    /// <summary>
    /// The K images that forms and dialogs draw.
    /// </summary>
    public static class KImages
    {
        private static Image logo;

        /// <summary>
        /// The K logo: drawn in a form's corner when ShowBackImage is set, and on the splash screen
        /// and About.
        /// </summary>
        public static Image Logo
        {
            get { return logo ?? (logo = ZalroNo.Properties.Resources.k_logo); }
        }
    }
}
