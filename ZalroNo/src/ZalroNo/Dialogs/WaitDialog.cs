/*
 * Shows a fixed wait message with no close button and ends itself. The timer starts at Load, so
 * the countdown begins when the dialog appears. Its first tick stops the timer and sets
 * DialogResult OK, which closes a modal dialog.
 */
using System;
using System.Windows.Forms;

namespace ZalroNo
{
    /// <summary>
    /// Asks the user to wait while the unit finishes its work, and closes itself with OK after the
    /// given number of milliseconds.
    /// </summary>
    public class WaitDialog : KDialog
    {
        private Label lblText;
        private Timer timer;
        private System.ComponentModel.IContainer components = null;

        public WaitDialog(int milliseconds)
        {
            InitializeComponent();
            // The interval is clamped to at least 1 because Timer.Interval rejects zero and
            // negative values; 0 or -5 both become 1 ms.
            timer.Interval = Math.Max(1, milliseconds);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblText = new System.Windows.Forms.Label();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblText
            // 
            this.lblText.AutoSize = true;
            this.lblText.BackColor = System.Drawing.Color.White;
            this.lblText.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.lblText.Location = new System.Drawing.Point(20, 55);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(260, 30);
            this.lblText.TabIndex = 0;
            this.lblText.Text = "The unit is finishing the process.\r\nPlease wait and don\'t turn off the unit.";
            // 
            // timer
            // 
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // WaitDialog
            // 
            this.ClientSize = new System.Drawing.Size(330, 120);
            this.Controls.Add(this.lblText);
            this.Name = "WaitDialog";
            this.ShowClose = false;
            this.Text = "Please Wait";
            this.Load += new System.EventHandler(this.WaitDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void WaitDialog_Load(object sender, EventArgs e)
        {
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            this.DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
