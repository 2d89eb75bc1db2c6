/*
 * A combo box that paints itself: the constructor turns on user painting with double buffering,
 * the background pass is left empty, and OnPaint layers rounded outlines, a white text field, a
 * filled strip and an arrow bitmap over a white clear.
 */
namespace ZalroNo.KControls
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using ZalroNo.Properties;

    public class KComboBox : ComboBox
    {
        private IContainer components;
        /// <summary>
        /// Text that OnPaint draws. It changes only when Text is non-empty, so an empty Text keeps
        /// the previous value on screen.
        /// </summary>
        private string lastText = "";
        private ControlStyles styleTrue = (ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.FixedHeight | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer);
        private Color _ButtonBackColor = Color.Red;

        public KComboBox()
        {
            this.InitializeComponent();
            this.SetStyle(this.styleTrue, true);
            base.SetStyle(ControlStyles.Selectable, false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            base.SuspendLayout();
            this.Font = new Font("Arial", 9f, FontStyle.Bold, GraphicsUnit.Point, 0xb1);
            base.ResumeLayout(false);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (base.Text != "")
            {
                lastText = base.Text;
            }
            Graphics graphics = e.Graphics;
            graphics.Clear(Color.White);
            int width = base.Width - 2;
            int height = base.Height - 2;
            GraphicsUtils.RoundRectangle(graphics, KStyle.K_STYLE_BUTTON_SHADOW_OUTLINE, 0f, 0f, width + 2, height + 2, 5f);
            GraphicsUtils.RoundRectangle(graphics, KStyle.K_STYLE_BUTTON_SHADOW_LINE, 1f, 1f, width, height, 5f);
            GraphicsUtils.RoundRectangle(graphics, KStyle.K_STYE_BUTTON_NORMAL, 2f, 2f, width - 2, height - 2, 5f);
            GraphicsUtils.RoundRectangle(graphics, Color.White, 2f, 2f, width - 15, height - 2, 5f);
            // This strip fills the gap beside the arrow. With Width 100 it runs from x 78 to 88.
            using (Brush fill = new SolidBrush(KStyle.K_STYE_BUTTON_NORMAL))
                graphics.FillRectangle(fill, width - 20, 2, 10, height - 2);
            // The text box stops 20 pixels short of width so text stays clear of the arrow.
            Rectangle layoutRectangle = new Rectangle(5, 5, width - 20, height - 7);
            using Font font = new Font("Arial", 9f, FontStyle.Bold, GraphicsUnit.Point);
            using Brush brush = new SolidBrush(Color.Black);
            graphics.DrawString(lastText, font, brush, layoutRectangle);
            using Bitmap image = Resources.cb_arrow;
            // The arrow is placed 7 pixels from the right edge and centred vertically by integer
            // halves.
            graphics.DrawImage(image, (base.Width - image.Width) - 7, (base.Height / 2) - (image.Height / 2), image.Width, image.Height);
        }

        /// <summary>
        /// Left empty because OnPaint clears to white itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }
    }
}
