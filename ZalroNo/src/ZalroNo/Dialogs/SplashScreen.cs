/*
 * Shows the logo, the program name and the version with a Loading note, in a form with no close,
 * minimize or maximize button and no taskbar entry. CloseOnFinish is read only at Load, so it must
 * be set before the form is shown; when set, the timer fires once after 2000 ms and closes the
 * form. A click on the form, the logo or the name closes it at once, but the version label has no
 * click handler.
 */
using System;
using System.Windows.Forms;
using ZalroNo.KResources;

namespace ZalroNo
{
    /// <summary>
    /// Shows the program's name and version while it starts. With CloseOnFinish it closes itself
    /// after two seconds; otherwise a click closes it.
    /// </summary>
    public class SplashScreen : KForm
    {
        private PictureBox pbLogo;
        private Label lblName;
        private Label lblVersion;
        private Timer timer;
        private System.ComponentModel.IContainer components = null;

        public bool CloseOnFinish { get; set; }

        public SplashScreen()
        {
            InitializeComponent();
            pbLogo.Image = KImages.Logo;
            lblName.Text = KStyle.K_PORGRAM_NAME;
            lblVersion.Text = "Version " + KStyle.K_PORGRAM_VERSION + "    Loading...";
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pbLogo = new System.Windows.Forms.PictureBox();
            this.lblName = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.timer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // pbLogo
            // 
            this.pbLogo.BackColor = System.Drawing.Color.White;
            this.pbLogo.Location = new System.Drawing.Point(30, 60);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new System.Drawing.Size(60, 20);
            this.pbLogo.TabIndex = 0;
            this.pbLogo.TabStop = false;
            this.pbLogo.Click += new System.EventHandler(this.SplashScreen_Click);
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.BackColor = System.Drawing.Color.White;
            this.lblName.Font = new System.Drawing.Font("Arial", 24F, System.Drawing.FontStyle.Bold);
            this.lblName.Location = new System.Drawing.Point(26, 90);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(0, 37);
            this.lblName.TabIndex = 1;
            this.lblName.Click += new System.EventHandler(this.SplashScreen_Click);
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.BackColor = System.Drawing.Color.White;
            this.lblVersion.Font = new System.Drawing.Font("Arial", 9F);
            this.lblVersion.Location = new System.Drawing.Point(30, 145);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(0, 15);
            this.lblVersion.TabIndex = 2;
            // 
            // timer
            // 
            this.timer.Interval = 2000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // SplashScreen
            // 
            this.ClientSize = new System.Drawing.Size(420, 200);
            this.Controls.Add(this.pbLogo);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblVersion);
            this.Name = "SplashScreen";
            this.Resizable = false;
            this.ShowBackImage = false;
            this.ShowClose = false;
            this.ShowInTaskbar = false;
            this.ShowMaximize = false;
            this.ShowMinimize = false;
            this.Text = "";
            this.Load += new System.EventHandler(this.SplashScreen_Load);
            this.Click += new System.EventHandler(this.SplashScreen_Click);
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void SplashScreen_Load(object sender, EventArgs e)
        {
            if (CloseOnFinish)
                timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer first makes it fire only once, so Close runs once.
            timer.Stop();
            this.Close();
        }

        private void SplashScreen_Click(object sender, EventArgs e)
        {
            this.Close();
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
