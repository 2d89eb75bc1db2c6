using System.Drawing;

namespace ZalroNo
{
    /// <summary>
    /// The K look shared by every form and control: the program's name, version and release date
    /// that the splash screen and About show, and the colours set by SetStyle.
    /// </summary>
    public static class KStyle
    {
        public enum K_STYLES
        {
            K_SOFTWARE_TECH
        };

        public enum K_CATEGORY
        {
            K_UPGRADE
        };

        public static string K_PORGRAM_NAME = "";
        public static string K_PORGRAM_VERSION = "";
        public static string K_PORGRAM_RELEASE_DATE = "";

        public static Color K_STYLE_TITLE = Color.FromArgb(60, 61, 65);
        public static Color K_STYLE_TITLE_TEXT = Color.White;
        public static Color K_STYLE_BUTTON_SHADOW_OUTLINE = Color.FromArgb(219, 220, 222);
        public static Color K_STYLE_BUTTON_SHADOW_LINE = Color.FromArgb(190, 191, 194);
        public static Color K_STYE_BUTTON_NORMAL = Color.FromArgb(148, 149, 153);
        public static Color K_STYE_BUTTON_PRESSED = Color.FromArgb(98, 99, 103);

        /// <summary>
        /// The style gives the button colours, the category the title bar's colour. Forms read the
        /// colours when they paint, so this is called before the first form is created.
        /// </summary>
        public static void SetStyle(K_STYLES style, K_CATEGORY category)
        {
            switch (style)
            {
                case K_STYLES.K_SOFTWARE_TECH:
                    K_STYE_BUTTON_NORMAL = Color.FromArgb(148, 149, 153);
                    K_STYE_BUTTON_PRESSED = Color.FromArgb(98, 99, 103);
                    break;
            }

            switch (category)
            {
                case K_CATEGORY.K_UPGRADE:
                    K_STYLE_TITLE = Color.FromArgb(0, 84, 147);
                    break;
            }
        }
    }
}
