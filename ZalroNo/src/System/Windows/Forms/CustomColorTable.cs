/*
 * Gives Windows Forms menus, tool strips and status strips a flat color scheme by overriding
 * ProfessionalColorTable properties so that each returns one of four public color fields. Every
 * gradient's begin, middle and end stops return the same field, so those fills are solid. The
 * getters read the fields on every call, so assigning a field after construction changes what the
 * table reports the next time it is read, but nothing here triggers a repaint. backColor covers
 * backgrounds, borders and grips, foreColor the image margin, check background and selected menu
 * item, selectedColor the button highlights, and lineColor only SeparatorDark.
 */
using System.Resources;
using System.Drawing;
namespace System.Windows.Forms
{
    internal class CustomColorTable : ProfessionalColorTable
    {
        /// <summary>
        /// Background for strips, drop-downs, borders and grips; because MenuBorder and
        /// MenuItemBorder also return it, those borders blend into the background.
        /// </summary>
        public Color backColor = Color.White;
        /// <summary>
        /// Taken from KStyle's normal-button color; it fills the image margin, the check background
        /// and the solid selected-menu-item color.
        /// </summary>
        public Color foreColor = ZalroNo.KStyle.K_STYE_BUTTON_NORMAL;
        /// <summary>
        /// Opaque light gray, returned only by SeparatorDark.
        /// </summary>
        public Color lineColor = Color.FromArgb(255, 219, 220, 222);

        /// <summary>
        /// Taken from KStyle's pressed-button color; every button hover, pressed and checked
        /// highlight or border below returns it.
        /// </summary>
        public Color selectedColor = ZalroNo.KStyle.K_STYE_BUTTON_PRESSED;

        public override Color MenuStripGradientBegin
        {
            get
            {
                return backColor;
            }
        }

        public override Color MenuStripGradientEnd
        {
            get
            {
                return backColor;
            }
        }

        public override Color MenuItemPressedGradientBegin
        {
            get
            {
                return backColor;
            }
        }

        public override Color MenuItemPressedGradientMiddle
        {
            get
            {
                return backColor;
            }
        }

        public override Color MenuItemPressedGradientEnd
        {
            get
            {
                return backColor;
            }
        }

        public override Color MenuItemSelectedGradientBegin
        {
            get
            {
                return backColor;
            }
        }

        public override Color MenuItemSelectedGradientEnd
        {
            get
            {
                return backColor;
            }
        }

        /// <summary>
        /// The solid selected color is foreColor while the selected gradient pair above stays
        /// backColor, so the two selection colors differ.
        /// </summary>
        public override Color MenuItemSelected
        {
            get
            {
                return foreColor;
            }
        }

        public override Color MenuBorder
        {
            get
            {
                return backColor;
            }
        }

        public override Color MenuItemBorder
        {
            get
            {
                return backColor;
            }
        }

        /// <summary>
        /// All three image margin stops return foreColor, giving a solid band in that color; the
        /// revealed-margin stops further down return backColor instead.
        /// </summary>
        public override Color ImageMarginGradientBegin
        {
            get
            {
                return foreColor;
            }
        }

        public override Color ImageMarginGradientMiddle
        {
            get
            {
                return foreColor;
            }
        }

        public override Color ImageMarginGradientEnd
        {
            get
            {
                return foreColor;
            }
        }

        public override Color ButtonSelectedHighlight
        {
            get
            {
                return selectedColor;
            }
        }

        public override Color ButtonSelectedHighlightBorder
        {
            get
            {
                return selectedColor;
            }
        }

        public override Color ButtonPressedHighlightBorder
        {
            get
            {
                return selectedColor;
            }
        }

        public override Color ButtonPressedHighlight
        {
            get
            {
                return selectedColor;
            }
        }

        public override Color ButtonPressedBorder
        {
            get
            {
                return selectedColor;
            }
        }

        /// <summary>
        /// ButtonCheckedHighlight itself is not overridden in this class, so only its border takes
        /// selectedColor and the fill keeps the base class value.
        /// </summary>
        public override Color ButtonCheckedHighlightBorder
        {
            get
            {
                return selectedColor;
            }
        }

        public override Color CheckBackground
        {
            get
            {
                return foreColor;
            }
        }
        public override Color ButtonSelectedBorder
        {
            get
            {
                return selectedColor;
            }
        }

        /// <summary>
        /// Both grip colors equal backColor, so grip dots do not stand out from the strip.
        /// </summary>
        public override Color GripDark
        {
            get
            {
                return backColor;
            }
        }

        public override Color GripLight
        {
            get
            {
                return backColor;
            }
        }

        public override Color ToolStripBorder
        {
            get
            {
                return backColor;
            }
        }

        public override Color ToolStripContentPanelGradientBegin
        {
            get
            {
                return backColor;
            }
        }

        public override Color ToolStripContentPanelGradientEnd
        {
            get
            {
                return backColor;
            }
        }

        /// <summary>
        /// Drop-downs use backColor too, matching the strips that open them.
        /// </summary>
        public override Color ToolStripDropDownBackground
        {
            get
            {
                return backColor;
            }
        }

        public override Color ToolStripGradientBegin
        {
            get
            {
                return backColor;
            }
        }

        public override Color ToolStripGradientMiddle
        {
            get
            {
                return backColor;
            }
        }

        public override Color ToolStripGradientEnd
        {
            get
            {
                return backColor;
            }
        }
        /// <summary>
        /// Separators pair lineColor for the dark side with backColor for the light side, so the
        /// light line disappears against the background and a single gray line shows.
        /// </summary>
        public override Color SeparatorDark
        {
            get
            {
                return lineColor;
            }
        }

        public override Color SeparatorLight
        {
            get
            {
                return backColor;
            }
        }

        public override Color StatusStripGradientBegin
        {
            get
            {
                return backColor;
            }
        }

        public override Color StatusStripGradientEnd
        {
            get
            {
                return backColor;
            }
        }

        public override Color ToolStripPanelGradientBegin
        {
            get
            {
                return backColor;
            }
        }

        public override Color ToolStripPanelGradientEnd
        {
            get
            {
                return backColor;
            }
        }
        /// <summary>
        /// All three overflow button stops return backColor, so the overflow button has no fill
        /// distinct from the strip.
        /// </summary>
        public override Color OverflowButtonGradientBegin
        {
            get
            {
                return backColor;
            }
        }

        public override Color OverflowButtonGradientEnd
        {
            get
            {
                return backColor;
            }
        }

        public override Color OverflowButtonGradientMiddle
        {
            get
            {
                return backColor;
            }
        }

        public override Color RaftingContainerGradientBegin
        {
            get
            {
                return backColor;
            }
        }

        public override Color RaftingContainerGradientEnd
        {
            get
            {
                return backColor;
            }
        }

        public override Color ImageMarginRevealedGradientBegin
        {
            get
            {
                return backColor;
            }
        }

        public override Color ImageMarginRevealedGradientEnd
        {
            get
            {
                return backColor;
            }
        }

        public override Color ImageMarginRevealedGradientMiddle
        {
            get
            {
                return backColor;
            }
        }
    }
}
