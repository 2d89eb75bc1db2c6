/*
 * Fills the logo, the three labels and the title from KImages and KStyle; OK closes it with
 * DialogResult OK.
 */
using System;
using System.Windows.Forms;
using ZalroNo.KControls;
using ZalroNo.KResources;

namespace ZalroNo
{
    /// <summary>
    /// Shows the program's name, version and release date as KStyle holds them.
    /// </summary>
    public class About : KDialog
    {
        private PictureBox pbLogo;
        private Label lblName;
        private Label lblVersion;
        private Label lblDate;
        private KButton btnOk;

        public About()
        {
            InitializeComponent();
            // These assignments must come after InitializeComponent, which creates the controls
            // they write to; the title set here replaces the designer's plain About.
            pbLogo.Image = KImages.Logo;
            lblName.Text = KStyle.K_PORGRAM_NAME;
            lblVersion.Text = "Version " + KStyle.K_PORGRAM_VERSION;
            lblDate.Text = "Release date " + KStyle.K_PORGRAM_RELEASE_DATE;
            this.Text = "About " + KStyle.K_PORGRAM_NAME;
        }

        private void InitializeComponent()
        {
            this.pbLogo = new System.Windows.Forms.PictureBox();
            this.lblName = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblDate = new System.Windows.Forms.Label();
            this.btnOk = new ZalroNo.KControls.KButton();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // pbLogo
            // 
            this.pbLogo.BackColor = System.Drawing.Color.White;
            this.pbLogo.Location = new System.Drawing.Point(20, 45);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new System.Drawing.Size(60, 20);
            this.pbLogo.TabIndex = 0;
            this.pbLogo.TabStop = false;
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.BackColor = System.Drawing.Color.White;
            this.lblName.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold);
            this.lblName.Location = new System.Drawing.Point(20, 72);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(0, 22);
            this.lblName.TabIndex = 1;
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.BackColor = System.Drawing.Color.White;
            this.lblVersion.Font = new System.Drawing.Font("Arial", 9F);
            this.lblVersion.Location = new System.Drawing.Point(22, 104);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(0, 15);
            this.lblVersion.TabIndex = 2;
            // 
            // lblDate
            // 
            this.lblDate.AutoSize = true;
            this.lblDate.BackColor = System.Drawing.Color.White;
            this.lblDate.Font = new System.Drawing.Font("Arial", 9F);
            this.lblDate.Location = new System.Drawing.Point(22, 126);
            this.lblDate.Name = "lblDate";
            this.lblDate.Size = new System.Drawing.Size(0, 15);
            this.lblDate.TabIndex = 3;
            // 
            // btnOk
            // 
            this.btnOk.BackColor = System.Drawing.Color.White;
            this.btnOk.ButtonText = "OK";
            this.btnOk.Location = new System.Drawing.Point(255, 150);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 4;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // About
            // 
            this.ClientSize = new System.Drawing.Size(350, 190);
            this.Controls.Add(this.pbLogo);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblDate);
            this.Controls.Add(this.btnOk);
            this.Name = "About";
            this.Text = "About";
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }
    }
}
