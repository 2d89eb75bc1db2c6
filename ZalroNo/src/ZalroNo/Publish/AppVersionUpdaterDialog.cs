using System;
using System.IO;
using System.Windows.Forms;
using ZalroNo.KControls;

namespace ZalroNo.Publish
{
    /// <summary>
    /// Checks for a new version of the program with MsiUpdater, in a work folder of its own under
    /// the user's local application data, says what it found and offers the update.
    /// </summary>
    public class AppVersionUpdaterDialog : KDialog
    {
        private Label lblStatus;
        private KButton btnUpdate;
        private KButton btnClose;
        private string workDirectory;

        public AppVersionUpdaterDialog(string product, string publisher)
        {
            InitializeComponent();
            this.Text = product + " Update";
            workDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), publisher, product + " Update");
        }

        public bool IsVisible
        {
            get { return this.Visible; }
        }

        public void CheckForUpdate()
        {
            btnUpdate.ButtonEnabled = false;
            if (MsiUpdater.IsNotUpdatable())
            {
                lblStatus.Text = "This version is not updatable.";
                return;
            }

            Directory.CreateDirectory(workDirectory);
            MsiUpdater.CheckUpdate(workDirectory, false);

            if (MsiUpdater.IsNewVersionAvailable)
            {
                lblStatus.Text = "A new version " + MsiUpdater.MsiVersion + " is available.\r\nPress Update to install it.";
                btnUpdate.ButtonEnabled = true;
            }
            else if (MsiUpdater.IsUpToDate)
                lblStatus.Text = "Version " + Application.ProductVersion + " is up to date.";
            else
                lblStatus.Text = "The update server could not be reached.";
        }

        private void InitializeComponent()
        {
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnUpdate = new ZalroNo.KControls.KButton();
            this.btnClose = new ZalroNo.KControls.KButton();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.BackColor = System.Drawing.Color.White;
            this.lblStatus.Font = new System.Drawing.Font("Arial", 9F);
            this.lblStatus.Location = new System.Drawing.Point(20, 50);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(310, 50);
            this.lblStatus.TabIndex = 0;
            // 
            // btnUpdate
            // 
            this.btnUpdate.BackColor = System.Drawing.Color.White;
            this.btnUpdate.ButtonEnabled = false;
            this.btnUpdate.ButtonText = "Update";
            this.btnUpdate.Location = new System.Drawing.Point(172, 112);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(75, 23);
            this.btnUpdate.TabIndex = 1;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.White;
            this.btnClose.ButtonText = "Close";
            this.btnClose.Location = new System.Drawing.Point(255, 112);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 2;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // AppVersionUpdaterDialog
            // 
            this.ClientSize = new System.Drawing.Size(350, 150);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.btnClose);
            this.Name = "AppVersionUpdaterDialog";
            this.Text = "Update";
            this.ResumeLayout(false);
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            MsiUpdater.Update(workDirectory);
            this.Close();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
