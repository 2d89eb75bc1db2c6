using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZalroNo.KResources;

namespace ZalroNo
{
    /// <summary>
    /// Base of every K window. The system frame is removed; a title bar of TITLE_HEIGHT pixels
    /// with the icon, the caption and the minimize, maximize and close boxes is painted here, and
    /// dragging the bar moves the window. Controls are laid out below the bar.
    /// </summary>
    public class KForm : Form
    {
        public const int TITLE_HEIGHT = 30;
        private const int BOX_WIDTH = 30;
        private const int GRIP_SIZE = 12;

        private bool resizable = true;
        private bool showBackImage = true;
        private bool showClose = true;
        private bool showMaximize = true;
        private bool showMinimize = true;
        private bool showTitleIcon = true;
        private bool fadeOnOpen = false;
        private bool moving = false;
        private bool sizing = false;
        private Point mouseStart;
        private Size sizeStart;
        private Timer fadeTimer;

        public KForm()
        {
            InitializeComponent();
            this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // KForm
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(400, 300);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "KForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }

        [DefaultValue(true)]
        public bool Resizable
        {
            get { return resizable; }
            set { resizable = value; Invalidate(); }
        }

        [DefaultValue(true)]
        public bool ShowBackImage
        {
            get { return showBackImage; }
            set { showBackImage = value; Invalidate(); }
        }

        [DefaultValue(true)]
        public bool ShowClose
        {
            get { return showClose; }
            set { showClose = value; Invalidate(); }
        }

        [DefaultValue(true)]
        public bool ShowMaximize
        {
            get { return showMaximize; }
            set { showMaximize = value; Invalidate(); }
        }

        [DefaultValue(true)]
        public bool ShowMinimize
        {
            get { return showMinimize; }
            set { showMinimize = value; Invalidate(); }
        }

        [DefaultValue(true)]
        public bool ShowTitleIcon
        {
            get { return showTitleIcon; }
            set { showTitleIcon = value; Invalidate(); }
        }

        /// <summary>
        /// Read when the window is shown: it then fades in from transparent.
        /// </summary>
        [DefaultValue(false)]
        public bool FadeOnOpen
        {
            get { return fadeOnOpen; }
            set { fadeOnOpen = value; }
        }

        /// <summary>
        /// Shows the window modally in the K way, over the active window.
        /// </summary>
        public DialogResult ShowKDialog()
        {
            return this.ShowDialog();
        }

        /// <summary>
        /// The title boxes from the right edge: close, maximize, minimize; a hidden box takes no room.
        /// </summary>
        private Rectangle TitleBox(int index)
        {
            return new Rectangle(this.Width - 2 - BOX_WIDTH * (index + 1), 2, BOX_WIDTH, TITLE_HEIGHT - 4);
        }

        private Rectangle CloseBoxBounds
        {
            get { return showClose ? TitleBox(0) : Rectangle.Empty; }
        }

        private Rectangle MaximizeBoxBounds
        {
            get { return showMaximize ? TitleBox(showClose ? 1 : 0) : Rectangle.Empty; }
        }

        private Rectangle MinimizeBoxBounds
        {
            get { return showMinimize ? TitleBox((showClose ? 1 : 0) + (showMaximize ? 1 : 0)) : Rectangle.Empty; }
        }

        protected override void OnShown(EventArgs e)
        {
            if (fadeOnOpen)
            {
                this.Opacity = 0.1;
                fadeTimer = new Timer();
                fadeTimer.Interval = 30;
                fadeTimer.Tick += (o, args) =>
                {
                    if (this.Opacity >= 1)
                        fadeTimer.Stop();
                    else
                        this.Opacity = Math.Min(1, this.Opacity + 0.15);
                };
                fadeTimer.Start();
            }
            base.OnShown(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (fadeTimer != null)
                fadeTimer.Stop();
            base.OnFormClosed(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate(new Rectangle(0, 0, Width, TITLE_HEIGHT));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;

            if (showBackImage)
            {
                Image back = KImages.Logo;
                g.DrawImage(back, this.Width - back.Width - 10, this.Height - back.Height - 6, back.Width, back.Height);
            }

            using (Brush title = new SolidBrush(KStyle.K_STYLE_TITLE))
                g.FillRectangle(title, 0, 0, this.Width, TITLE_HEIGHT);

            int textLeft = 10;
            if (showTitleIcon && this.Icon != null)
            {
                g.DrawIcon(this.Icon, new Rectangle(8, 7, 16, 16));
                textLeft = 30;
            }

            using (Font font = new Font("Arial", 9.75F, FontStyle.Bold))
            using (Brush text = new SolidBrush(KStyle.K_STYLE_TITLE_TEXT))
            using (Pen pen = new Pen(KStyle.K_STYLE_TITLE_TEXT, 2))
            {
                g.DrawString(this.Text, font, text, textLeft, 7);

                Rectangle box = CloseBoxBounds;
                if (!box.IsEmpty)
                {
                    g.DrawLine(pen, box.X + 10, box.Y + 8, box.Right - 10, box.Bottom - 8);
                    g.DrawLine(pen, box.Right - 10, box.Y + 8, box.X + 10, box.Bottom - 8);
                }
                box = MaximizeBoxBounds;
                if (!box.IsEmpty)
                    g.DrawRectangle(pen, box.X + 9, box.Y + 7, box.Width - 18, box.Height - 14);
                box = MinimizeBoxBounds;
                if (!box.IsEmpty)
                    g.DrawLine(pen, box.X + 9, box.Bottom - 8, box.Right - 9, box.Bottom - 8);
            }

            using (Pen border = new Pen(KStyle.K_STYLE_TITLE, 2))
                g.DrawRectangle(border, 1, 1, this.Width - 2, this.Height - 2);

            if (resizable)
            {
                using (Brush grip = new SolidBrush(KStyle.K_STYE_BUTTON_NORMAL))
                {
                    for (int i = 0; i < 3; i++)
                        for (int j = 0; j <= i; j++)
                            g.FillRectangle(grip, this.Width - 5 - (i - j) * 4, this.Height - 5 - j * 4, 2, 2);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
                return;

            mouseStart = Control.MousePosition;
            sizeStart = this.Size;
            if (resizable && e.X >= this.Width - GRIP_SIZE && e.Y >= this.Height - GRIP_SIZE)
                sizing = true;
            else if (e.Y < TITLE_HEIGHT && !CloseBoxBounds.Contains(e.Location) && !MaximizeBoxBounds.Contains(e.Location) && !MinimizeBoxBounds.Contains(e.Location))
                moving = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point now = Control.MousePosition;
            if (moving)
            {
                this.Location = new Point(this.Left + now.X - mouseStart.X, this.Top + now.Y - mouseStart.Y);
                mouseStart = now;
            }
            else if (sizing)
            {
                this.Size = new Size(Math.Max(this.MinimumSize.Width, sizeStart.Width + now.X - mouseStart.X),
                    Math.Max(Math.Max(this.MinimumSize.Height, TITLE_HEIGHT * 2), sizeStart.Height + now.Y - mouseStart.Y));
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            moving = false;
            sizing = false;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left)
                return;

            if (CloseBoxBounds.Contains(e.Location))
                this.Close();
            else if (MaximizeBoxBounds.Contains(e.Location))
                this.WindowState = this.WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
            else if (MinimizeBoxBounds.Contains(e.Location))
                this.WindowState = FormWindowState.Minimized;
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (showMaximize && e.Y < TITLE_HEIGHT && !MaximizeBoxBounds.Contains(e.Location))
                this.WindowState = this.WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
        }
    }
}
