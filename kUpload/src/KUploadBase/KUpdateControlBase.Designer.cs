namespace KUploadBase
{
    partial class KUpdateControlBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblPacket = new System.Windows.Forms.Label();
            this.ed_packet = new ZalroNo.KControls.KEdit();
            this.btn_browse = new ZalroNo.KControls.KButton();
            this.lblModel = new System.Windows.Forms.Label();
            this.lb_model = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lb_version = new System.Windows.Forms.Label();
            this.lv_files = new System.Windows.Forms.ListView();
            this.colFile = new System.Windows.Forms.ColumnHeader();
            this.colType = new System.Windows.Forms.ColumnHeader();
            this.colSize = new System.Windows.Forms.ColumnHeader();
            this.colCrc = new System.Windows.Forms.ColumnHeader();
            this.lblKnetId = new System.Windows.Forms.Label();
            this.ed_knetid = new ZalroNo.KControls.KEdit();
            this.pb_progress = new System.Windows.Forms.ProgressBar();
            this.lb_status = new System.Windows.Forms.Label();
            this.btn_upload = new ZalroNo.KControls.KButton();
            this.btn_stop = new ZalroNo.KControls.KButton();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.BackColor = System.Drawing.Color.White;
            this.lblTitle.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.lblTitle.Location = new System.Drawing.Point(8, 5);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(103, 15);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Firmware Upload";
            // 
            // lblPacket
            // 
            this.lblPacket.AutoSize = true;
            this.lblPacket.BackColor = System.Drawing.Color.White;
            this.lblPacket.Font = new System.Drawing.Font("Arial", 9F);
            this.lblPacket.Location = new System.Drawing.Point(8, 36);
            this.lblPacket.Name = "lblPacket";
            this.lblPacket.Size = new System.Drawing.Size(47, 15);
            this.lblPacket.TabIndex = 1;
            this.lblPacket.Text = "Packet";
            // 
            // ed_packet
            // 
            this.ed_packet.ControlEnable = false;
            this.ed_packet.Location = new System.Drawing.Point(70, 32);
            this.ed_packet.Name = "ed_packet";
            this.ed_packet.Size = new System.Drawing.Size(260, 23);
            this.ed_packet.TabIndex = 2;
            // 
            // btn_browse
            // 
            this.btn_browse.BackColor = System.Drawing.Color.White;
            this.btn_browse.ButtonText = "Browse...";
            this.btn_browse.Location = new System.Drawing.Point(338, 32);
            this.btn_browse.Name = "btn_browse";
            this.btn_browse.Size = new System.Drawing.Size(80, 24);
            this.btn_browse.TabIndex = 3;
            this.btn_browse.Click += new System.EventHandler(this.btn_browse_Click);
            // 
            // lblModel
            // 
            this.lblModel.AutoSize = true;
            this.lblModel.BackColor = System.Drawing.Color.White;
            this.lblModel.Font = new System.Drawing.Font("Arial", 9F);
            this.lblModel.Location = new System.Drawing.Point(8, 66);
            this.lblModel.Name = "lblModel";
            this.lblModel.Size = new System.Drawing.Size(40, 15);
            this.lblModel.TabIndex = 4;
            this.lblModel.Text = "Model";
            // 
            // lb_model
            // 
            this.lb_model.AutoSize = true;
            this.lb_model.BackColor = System.Drawing.Color.White;
            this.lb_model.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.lb_model.Location = new System.Drawing.Point(70, 66);
            this.lb_model.Name = "lb_model";
            this.lb_model.Size = new System.Drawing.Size(0, 15);
            this.lb_model.TabIndex = 5;
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.BackColor = System.Drawing.Color.White;
            this.lblVersion.Font = new System.Drawing.Font("Arial", 9F);
            this.lblVersion.Location = new System.Drawing.Point(250, 66);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(50, 15);
            this.lblVersion.TabIndex = 6;
            this.lblVersion.Text = "Version";
            // 
            // lb_version
            // 
            this.lb_version.AutoSize = true;
            this.lb_version.BackColor = System.Drawing.Color.White;
            this.lb_version.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.lb_version.Location = new System.Drawing.Point(310, 66);
            this.lb_version.Name = "lb_version";
            this.lb_version.Size = new System.Drawing.Size(0, 15);
            this.lb_version.TabIndex = 7;
            // 
            // lv_files
            // 
            this.lv_files.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lv_files.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colFile,
            this.colType,
            this.colSize,
            this.colCrc});
            this.lv_files.FullRowSelect = true;
            this.lv_files.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lv_files.Location = new System.Drawing.Point(8, 90);
            this.lv_files.Name = "lv_files";
            this.lv_files.Size = new System.Drawing.Size(410, 90);
            this.lv_files.TabIndex = 8;
            this.lv_files.UseCompatibleStateImageBehavior = false;
            this.lv_files.View = System.Windows.Forms.View.Details;
            // 
            // colFile
            // 
            this.colFile.Text = "File";
            this.colFile.Width = 170;
            // 
            // colType
            // 
            this.colType.Text = "Type";
            this.colType.Width = 90;
            // 
            // colSize
            // 
            this.colSize.Text = "Size";
            this.colSize.Width = 70;
            // 
            // colCrc
            // 
            this.colCrc.Text = "CRC";
            this.colCrc.Width = 70;
            // 
            // lblKnetId
            // 
            this.lblKnetId.AutoSize = true;
            this.lblKnetId.BackColor = System.Drawing.Color.White;
            this.lblKnetId.Font = new System.Drawing.Font("Arial", 9F);
            this.lblKnetId.Location = new System.Drawing.Point(8, 190);
            this.lblKnetId.Name = "lblKnetId";
            this.lblKnetId.Size = new System.Drawing.Size(54, 15);
            this.lblKnetId.TabIndex = 9;
            this.lblKnetId.Text = "K-Net-ID";
            this.lblKnetId.Visible = false;
            // 
            // ed_knetid
            // 
            this.ed_knetid.EditText = "1";
            this.ed_knetid.Location = new System.Drawing.Point(70, 186);
            this.ed_knetid.MaxLength = 2;
            this.ed_knetid.Name = "ed_knetid";
            this.ed_knetid.NumericOnly = true;
            this.ed_knetid.Size = new System.Drawing.Size(50, 23);
            this.ed_knetid.TabIndex = 10;
            this.ed_knetid.Visible = false;
            // 
            // pb_progress
            // 
            this.pb_progress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pb_progress.Location = new System.Drawing.Point(8, 214);
            this.pb_progress.Name = "pb_progress";
            this.pb_progress.Size = new System.Drawing.Size(410, 14);
            this.pb_progress.TabIndex = 11;
            // 
            // lb_status
            // 
            this.lb_status.BackColor = System.Drawing.Color.White;
            this.lb_status.Font = new System.Drawing.Font("Arial", 9F);
            this.lb_status.Location = new System.Drawing.Point(8, 236);
            this.lb_status.Name = "lb_status";
            this.lb_status.Size = new System.Drawing.Size(240, 28);
            this.lb_status.TabIndex = 12;
            // 
            // btn_upload
            // 
            this.btn_upload.BackColor = System.Drawing.Color.White;
            this.btn_upload.ButtonEnabled = false;
            this.btn_upload.ButtonText = "Upload";
            this.btn_upload.Location = new System.Drawing.Point(255, 236);
            this.btn_upload.Name = "btn_upload";
            this.btn_upload.Size = new System.Drawing.Size(80, 24);
            this.btn_upload.TabIndex = 13;
            this.btn_upload.Click += new System.EventHandler(this.btn_upload_Click);
            // 
            // btn_stop
            // 
            this.btn_stop.BackColor = System.Drawing.Color.White;
            this.btn_stop.ButtonEnabled = false;
            this.btn_stop.ButtonText = "Cancel";
            this.btn_stop.Location = new System.Drawing.Point(338, 236);
            this.btn_stop.Name = "btn_stop";
            this.btn_stop.Size = new System.Drawing.Size(80, 24);
            this.btn_stop.TabIndex = 14;
            this.btn_stop.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Filter = "Firmware packets (*.kpt;*.kptw)|*.kpt;*.kptw|All files (*.*)|*.*";
            this.openFileDialog1.Title = "Choose a firmware packet";
            // 
            // KUpdateControlBase
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblPacket);
            this.Controls.Add(this.ed_packet);
            this.Controls.Add(this.btn_browse);
            this.Controls.Add(this.lblModel);
            this.Controls.Add(this.lb_model);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lb_version);
            this.Controls.Add(this.lv_files);
            this.Controls.Add(this.lblKnetId);
            this.Controls.Add(this.ed_knetid);
            this.Controls.Add(this.pb_progress);
            this.Controls.Add(this.lb_status);
            this.Controls.Add(this.btn_upload);
            this.Controls.Add(this.btn_stop);
            this.Name = "KUpdateControlBase";
            this.Size = new System.Drawing.Size(425, 266);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblPacket;
        private ZalroNo.KControls.KEdit ed_packet;
        private ZalroNo.KControls.KButton btn_browse;
        private System.Windows.Forms.Label lblModel;
        private System.Windows.Forms.Label lb_model;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lb_version;
        private System.Windows.Forms.ListView lv_files;
        private System.Windows.Forms.ColumnHeader colFile;
        private System.Windows.Forms.ColumnHeader colType;
        private System.Windows.Forms.ColumnHeader colSize;
        private System.Windows.Forms.ColumnHeader colCrc;
        private System.Windows.Forms.Label lblKnetId;
        private ZalroNo.KControls.KEdit ed_knetid;
        private System.Windows.Forms.ProgressBar pb_progress;
        private System.Windows.Forms.Label lb_status;
        private ZalroNo.KControls.KButton btn_upload;
        private ZalroNo.KControls.KButton btn_stop;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
    }
}
