/*
 * Shows a wait message while a command is sent to the unit on a background thread, then closes
 * itself with DialogResult.OK once SendWaitResponse returns. The worker thread writes only
 * response and finished; the UI timer polls finished every 500 ms and ends the dialog, after which
 * the caller reads response.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZalroNo;
using KComm;
using KComm.Connections;
using KCommDialogs;

namespace kUpload
{
    /// <summary>
    /// Send and response a command until timeout
    /// </summary>
    public class SendAndWaitDialog : ZalroNo.KForm
    {
        private Connection connection;
        private long timeOut;                //in milliseconds
        private string command;
        public string response = "";
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Timer timer1;
        private bool finished = false;
        private System.Windows.Forms.PictureBox pictureBox1;
        /// <summary>
        /// Obligatory variable for using some standard VS functions
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public SendAndWaitDialog(string Text,string command,long timeOut,Connection connection)
		{
            this.command = command;
            this.timeOut = timeOut;
            this.connection = connection;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            this.label1.Text = Text; 
            // The send starts in the constructor, before the form is shown, so a very fast reply
            // just leaves finished set for the first timer tick.
            new System.Threading.Thread(sendcommand).Start();
		}

        private void sendcommand()
        {
            // Runs off the UI thread so the blocking call does not freeze the form; timeOut is
            // passed through in milliseconds.
            response = connection.SendWaitResponse(command, timeOut);
            finished = true;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Polling on the UI thread lets the dialog close itself without the worker touching
            // the form; closing can lag the reply by up to one 500 ms interval.
            if (finished)
            {
                this.timer1.Stop();
                DialogResult = DialogResult.OK;
            }
        }



        private void WaitDialog_Load(object sender, System.EventArgs e)
        {
            timer1.Start();
        }

        private void CloseDialog()
        {
            //close the dialog
            this.timer1.Stop();
            DialogResult = DialogResult.OK;
        }


		/// <summary>
		/// Callback on app close.
		/// </summary>
		/// <param name="disposing">This value indicates if the components should be disposed.</param>
		/// <returns>none</returns> 
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.label1.Location = new System.Drawing.Point(50, 57);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(173, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "Please don\'t turn off the unit.";
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = global::kUpload.Properties.Resources.loader;
            this.pictureBox1.Location = new System.Drawing.Point(12, 46);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(39, 34);
            this.pictureBox1.TabIndex = 13;
            this.pictureBox1.TabStop = false;
            // 
            // SendAndWaitDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(363, 96);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label1);
            this.Name = "SendAndWaitDialog";
            this.Resizable = false;
            this.ShowBackImage = false;
            this.ShowClose = false;
            this.ShowMaximize = false;
            this.ShowMinimize = false;
            this.ShowTitleIcon = false;
            this.Text = "Please Wait";
            this.Load += new System.EventHandler(this.WaitDialog_Load);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion


    }
}
