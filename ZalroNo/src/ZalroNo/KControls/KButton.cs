/*
 * Paints its own face from stored state. Each property setter stores a value and calls Invalidate,
 * so the next paint shows it. The mouse handlers keep mouseOver and mousePressed current for that
 * paint. OnPaint picks the face colour and the image by priority, draws a 1 px border ring and the
 * face, then draws white bold text over any image. OnClick is where ButtonEnabled blocks Click and
 * where SelectOnClick toggles Seleceted.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZalroNo.KControls
{
    /// <summary>
    /// Owner-drawn K button: a rounded face in ActualColor with its text, or an image when
    /// DrawImage is set. While ButtonEnabled is false it paints grey and raises no Click.
    /// </summary>
    public class KButton : Control
    {
        /// <summary>
        /// This is the default face colour, used when the button is enabled and not hovered,
        /// pressed or selected.
        /// </summary>
        private Color actualColor = Color.FromArgb(148, 149, 153);
        private Color buttonBorderColor = Color.White;
        private int borderRadius = 5;
        private bool buttonEnabled = true;
        private string buttonText = "";
        private Image disabledImage = null;
        private bool drawImage = false;
        private int fontSize = 9;
        private Image image = null;
        private Point imagePosition = new Point(0, 0);
        private Image overImage = null;
        private bool seleceted = false;
        private Image selecetedImage = null;
        private bool selectOnClick = false;
        private StringAlignment textHorizontalAnlignment = StringAlignment.Center;
        /// <summary>
        /// mouseOver and mousePressed are set only by the mouse handlers below and read only by
        /// OnPaint.
        /// </summary>
        private bool mouseOver = false;
        private bool mousePressed = false;

        public KButton()
        {
            // UserPaint together with AllPaintingInWmPaint puts all drawing in OnPaint, double
            // buffering keeps repaints from flickering, and ResizeRedraw repaints on resize
            // because every shape is computed from the current size.
            this.SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            this.Size = new Size(75, 23);
            this.Cursor = Cursors.Hand;
        }

        public Color ActualColor
        {
            get { return actualColor; }
            set { actualColor = value; Invalidate(); }
        }

        public Color ButtonBorderColor
        {
            get { return buttonBorderColor; }
            set { buttonBorderColor = value; Invalidate(); }
        }

        public int BorderRadius
        {
            get { return borderRadius; }
            set { borderRadius = value; Invalidate(); }
        }

        public bool ButtonEnabled
        {
            get { return buttonEnabled; }
            set { buttonEnabled = value; Invalidate(); }
        }

        public string ButtonText
        {
            get { return buttonText; }
            // Null is stored as an empty string, so OnPaint always passes DrawString a string.
            set { buttonText = value ?? ""; Invalidate(); }
        }

        /// <summary>
        /// The same as ButtonText, so code that sets a plain control's Text labels the button.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string Text
        {
            // Reads and writes go through ButtonText, so they repaint too; the attributes hide
            // this property from the designer, which keeps the value only in ButtonText.
            get { return ButtonText; }
            set { ButtonText = value; }
        }

        public Image DisabledImage
        {
            get { return disabledImage; }
            set { disabledImage = value; Invalidate(); }
        }

        public bool DrawImage
        {
            get { return drawImage; }
            set { drawImage = value; Invalidate(); }
        }

        public int FontSize
        {
            get { return fontSize; }
            set { fontSize = value; Invalidate(); }
        }

        public Image Image
        {
            get { return image; }
            set { image = value; Invalidate(); }
        }

        public Point ImagePosition
        {
            get { return imagePosition; }
            set { imagePosition = value; Invalidate(); }
        }

        public Image OverImage
        {
            get { return overImage; }
            set { overImage = value; Invalidate(); }
        }

        /// <summary>
        /// The selected state of a button with SelectOnClick: painted pressed, with SelecetedImage.
        /// </summary>
        public bool Seleceted
        {
            get { return seleceted; }
            set { seleceted = value; Invalidate(); }
        }

        public Image SelecetedImage
        {
            get { return selecetedImage; }
            set { selecetedImage = value; Invalidate(); }
        }

        /// <summary>
        /// When set, every click toggles Seleceted.
        /// </summary>
        public bool SelectOnClick
        {
            get { return selectOnClick; }
            // This setter does not invalidate because SelectOnClick only changes click handling,
            // not painting.
            set { selectOnClick = value; }
        }

        public StringAlignment TextHorizontalAnlignment
        {
            get { return textHorizontalAnlignment; }
            set { textHorizontalAnlignment = value; Invalidate(); }
        }

        protected override void OnClick(EventArgs e)
        {
            // Returning before base.OnClick means Click handlers never run and Seleceted is not
            // toggled while ButtonEnabled is false, even though the control itself still gets
            // mouse input.
            if (!buttonEnabled)
                return;
            if (selectOnClick)
                Seleceted = !seleceted;
            base.OnClick(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            mouseOver = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            mouseOver = false;
            // Pressed is cleared on leave as well, so a press dragged off the button does not stay
            // painted pressed.
            mousePressed = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            mousePressed = true;
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            mousePressed = false;
            Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            Invalidate();
            base.OnEnabledChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Either the control's Enabled or ButtonEnabled being false is enough to paint the
            // button as disabled.
            bool enabled = this.Enabled && buttonEnabled;

            Color face = actualColor;
            // The first matching case wins: disabled grey, then pressed or selected in KStyle's
            // pressed colour, then hover at 5% darker than ActualColor, and otherwise ActualColor.
            if (!enabled)
                face = Color.FromArgb(205, 206, 208);
            else if (mousePressed || seleceted)
                face = KStyle.K_STYE_BUTTON_PRESSED;
            else if (mouseOver)
                face = ControlPaint.Dark(actualColor, 0.05f);

            // The border colour fills the whole area and the face is drawn 1 px inside it with the
            // same radius, leaving a 1 px ring; a 75 by 23 button gets a 73 by 21 face at (1, 1).
            GraphicsUtils.RoundRectangle(g, buttonBorderColor, 0, 0, this.Width, this.Height, borderRadius);
            GraphicsUtils.RoundRectangle(g, face, 1, 1, this.Width - 2, this.Height - 2, borderRadius);

            Image picture = image;
            // Image variants follow the same order, disabled, then selected, then hover, and each
            // one falls back to Image when that variant is null.
            if (!enabled && disabledImage != null)
                picture = disabledImage;
            else if (seleceted && selecetedImage != null)
                picture = selecetedImage;
            else if (mouseOver && overImage != null)
                picture = overImage;

            // The image is drawn only when DrawImage is set, at ImagePosition and at its own size
            // with no scaling; the text is still drawn on top of it.
            if (drawImage && picture != null)
                g.DrawImage(picture, imagePosition.X, imagePosition.Y, picture.Width, picture.Height);

            // A new bold Arial font of FontSize is created for each paint and disposed afterwards.
            using (Font font = new Font("Arial", fontSize, FontStyle.Bold))
            using (StringFormat format = new StringFormat())
            {
                format.Alignment = textHorizontalAnlignment;
                format.LineAlignment = StringAlignment.Center;
                // The text box is inset 4 px on the left and right and spans the full height, so
                // the text is centred vertically and aligned horizontally by
                // TextHorizontalAnlignment.
                RectangleF bounds = new RectangleF(4, 0, this.Width - 8, this.Height);
                g.DrawString(buttonText, font, Brushes.White, bounds, format);
            }
        }
    }
}
