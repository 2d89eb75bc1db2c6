using System.Windows.Forms;

namespace ZalroNo
{
    /// <summary>
    /// A K window shown as a dialog: no minimize or maximize box, a fixed size, centred on its
    /// owner, and a sand clock (the wait cursor) for work done while it is open.
    /// </summary>
    public class KDialog : KForm
    {
        private Timer sandClockTimer;

        public KDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // KDialog
            // 
            this.ClientSize = new System.Drawing.Size(350, 180);
            this.Name = "KDialog";
            this.Resizable = false;
            this.ShowBackImage = false;
            this.ShowInTaskbar = false;
            this.ShowMaximize = false;
            this.ShowMinimize = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }

        public void InitSandClock()
        {
            if (sandClockTimer == null)
            {
                sandClockTimer = new Timer();
                // Some controls reset the cursor while they repaint; each tick sets it again.
                sandClockTimer.Tick += (o, e) => Cursor.Current = Cursors.WaitCursor;
            }
        }

        /// <summary>
        /// Shows the sand clock until EndSandClock, renewing it every interval milliseconds.
        /// </summary>
        public void BeginSandClock(int interval)
        {
            InitSandClock();
            this.UseWaitCursor = true;
            Cursor.Current = Cursors.WaitCursor;
            sandClockTimer.Interval = interval;
            sandClockTimer.Start();
        }

        public void EndSandClock()
        {
            if (sandClockTimer != null)
                sandClockTimer.Stop();
            this.UseWaitCursor = false;
            Cursor.Current = Cursors.Default;
        }
    }
}
