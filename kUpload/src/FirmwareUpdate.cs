/*
 * Hosts the firmware upload control in a fixed-size form and turns its status events into a dialog
 * result and, if enabled, follow-up messages. The caller builds the form with the unit's model
 * name, then calls setConnection, which keeps the connection and hands it to the upload control.
 * Each status event refreshes the started flag, maps the final outcomes to a DialogResult, and,
 * when ShowStatusMessages is set, shows a wait, restart or error dialog while the connection is
 * still up.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZalroNo;
using ZalroNo.KControls;
using KCommDialogs;
using KComm.Connections;

namespace kUpload
{
    /// <summary>
    /// Cabenet for Firmware Upload process
    /// </summary>
    public class FirmwareUpdate : ZalroNo.KForm
    {
        private kUpdateControl kUpdateControl1;
        private ZalroNo.KControls.KButton kButton1;
        // holds the current connection of the unit
        private Connection currentConnection = null;
        /// <summary>
        /// False by default, so handleStatusChange runs only after a caller sets ShowStatusMessages
        /// to true.
        /// </summary>
        private bool showStatusMessages = false;
        /// <summary>
        /// Copied from the control on each status event, so it reflects the state as of the last
        /// event, not live state.
        /// </summary>
        private bool updateProcessStarted = false;

        #region public properties
        public bool ShowStatusMessages
        {
            get 
            {
                return showStatusMessages;
            }
            set 
            {
                showStatusMessages = value;
            }
        }

        public bool UpdateProcessStarted
        {
            get
            {
                return updateProcessStarted;
            }
        }

        #endregion

        /// <summary>
        /// Obligatory variable for using some standard VS functions
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="modelName">The [finger-printed] model name of connected unit</param>
        public FirmwareUpdate(string modelName)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the control; before it the field is
            // null and this line would throw.
            this.kUpdateControl1.connectedModelName = modelName;
        }

        /// <summary>
        /// Set the current connection of the unit
        /// </summary>
        /// <param name="connection">The current Unit connection</param>
        public void setConnection(Connection connection)
        {
            currentConnection = connection;
            // Until this is called currentConnection stays null, and handleStatusChange then takes
            // its disconnected branch and disables the control.
            this.kUpdateControl1.SetConnection(currentConnection);
        }

        private void kButton1_Click(object sender, EventArgs e)
        {
            // Setting a DialogResult other than None closes a form shown with ShowDialog and
            // returns that value to the caller.
            this.DialogResult = DialogResult.Cancel;
        }

        
        private void kUpdateControl1_statusChanged(object sender, kUpdateControl.EVENT_STATUS status)
        {
            updateProcessStarted = kUpdateControl1.UpdateProcesStarted;

            // UPLOAD_OK_NO_RESET and other statuses set no DialogResult, so the form stays open;
            // only UPLOAD_OK, UPLOAD_ERROR and UPLOAD_CANCEL end it.
            if (status == kUpdateControl.EVENT_STATUS.UPLOAD_OK)
            {
                this.DialogResult = DialogResult.OK;
            }

            if (status == kUpdateControl.EVENT_STATUS.UPLOAD_ERROR)
            {
                this.DialogResult = DialogResult.Abort;
            }

            if (status == kUpdateControl.EVENT_STATUS.UPLOAD_CANCEL)
            {
                this.DialogResult = DialogResult.Cancel;
            }

            if (showStatusMessages)
                handleStatusChange(status);
        }

        /// <summary>
        /// This method displays a messagebox with a custom message
        /// after the upload process completed and evaluates the BUTTON
        /// pressed by the user - resets the unit after the upload has been completed...
        /// </summary>
        /// <param name="status"></param>
        private void handleStatusChange(kUpdateControl.EVENT_STATUS status)
        {
           // if the current connection is not dead
            if (currentConnection != null && currentConnection.isConnected())
            {
                // Success without reset: shows a WaitDialog built from the control's
                // timeToWaitOnFinalize, then reinitialises the control for another upload.
                if (status == kUpdateControl.EVENT_STATUS.UPLOAD_OK_NO_RESET)
                {
                    // Display a message for Calibration process
                    using WaitDialog waitDialog = new WaitDialog(this.kUpdateControl1.timeToWaitOnFinalize);
                    // Each branch restores and raises this form before its modal dialog, so the
                    // message opens over a visible window rather than behind a minimised one.
                    this.WindowState = FormWindowState.Normal;
                    this.BringToFront();
                    this.Focus();
                    waitDialog.BringToFront();
                    waitDialog.ShowDialog();
                    this.kUpdateControl1.initControl(true);
                }
                else if (status == kUpdateControl.EVENT_STATUS.UPLOAD_OK)
                {
                    using RestartUnit restartUnitMessage = new RestartUnit();
                    this.WindowState = FormWindowState.Normal;
                    this.BringToFront();
                    this.Focus();
                    restartUnitMessage.BringToFront();
                    // Confirming sends the #RESET command ending in a carriage return; declining
                    // reinitialises the control instead.
                    if (restartUnitMessage.ShowDialog() == DialogResult.OK)
                    {
                        currentConnection.SendWaitResponse("#RESET\r");
                    }
                    else
                    {
                        this.kUpdateControl1.initControl(true);
                    }
                }
                else if (status == kUpdateControl.EVENT_STATUS.UPLOAD_ERROR)
                {
                    using ErrorDialog uploadErrorMessage =
                        new ErrorDialog("Can\'t complete this operation\r\nCOD:" + this.kUpdateControl1.errorMessage, true);
                    this.WindowState = FormWindowState.Normal;
                    this.BringToFront();
                    this.Focus();
                    uploadErrorMessage.ShowDialog();
                    // The control is re-enabled so the user can retry; the control's error text
                    // follows the COD: prefix in the message.
                    this.kUpdateControl1.setEnable(true);
                }
                else if (status == kUpdateControl.EVENT_STATUS.CONNECTION_LOST)
                {
                    using ErrorDialog uploadError = new ErrorDialog("Connection was lost\r\nPlease reconnect the unit.", true);
                    this.WindowState = FormWindowState.Normal;
                    this.BringToFront();
                    this.Focus();
                    uploadError.ShowDialog();
                }
            }
            else
            {
                // Reached for any status when there is no connection or it reports disconnected:
                // the control is disabled, marked unconnected and the form repainted.
                this.kUpdateControl1.EnableControl = false;
                this.kUpdateControl1.unitConnected = false;
                this.Refresh();
            }
        }

		/// <summary>
		/// Callback on application close.
		/// </summary>
		/// <param name="disposing">This value indicates if the components should be disposed.</param>
		/// <returns>None</returns> 
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

        #region Windows Form Designer generated code


        /// <summary>
        /// Creates both controls and wires statusChanged and the CLOSE button's Click to their
        /// handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.kUpdateControl1 = new kUpdateControl();
            this.kButton1 = new ZalroNo.KControls.KButton();
            this.SuspendLayout();
            // 
            // kUpdateControl1
            // 
            this.kUpdateControl1.BackColor = System.Drawing.Color.White;
            this.kUpdateControl1.EnableControl = true;
            this.kUpdateControl1.Location = new System.Drawing.Point(12, 33);
            this.kUpdateControl1.Name = "kUpdateControl1";
            this.kUpdateControl1.Size = new System.Drawing.Size(451, 302);
            this.kUpdateControl1.TabIndex = 50;
            this.kUpdateControl1.statusChanged += new kUpdateControl.statusChangedHandler(this.kUpdateControl1_statusChanged);
            // 
            // kButton1
            // 
            this.kButton1.ActualColor = System.Drawing.Color.FromArgb(((int)(((byte)(148)))), ((int)(((byte)(149)))), ((int)(((byte)(153)))));
            this.kButton1.BackColor = System.Drawing.Color.White;
            this.kButton1.ButtonBorderColor = System.Drawing.Color.White;
            this.kButton1.ButtonEnabled = true;
            this.kButton1.ButtonText = "CLOSE";
            this.kButton1.DisabledImage = null;
            this.kButton1.DrawImage = false;
            this.kButton1.FontSize = 9;
            this.kButton1.Image = null;
            this.kButton1.ImagePosition = new System.Drawing.Point(0, 0);
            this.kButton1.Location = new System.Drawing.Point(388, 341);
            this.kButton1.Name = "kButton1";
            this.kButton1.OverImage = null;
            this.kButton1.Seleceted = false;
            this.kButton1.SelecetedImage = null;
            this.kButton1.SelectOnClick = false;
            this.kButton1.Size = new System.Drawing.Size(75, 27);
            this.kButton1.TabIndex = 51;
            this.kButton1.TextHorizontalAnlignment = System.Drawing.StringAlignment.Center;
            this.kButton1.Click += new System.EventHandler(this.kButton1_Click);
            // 
            // FirmwareUpdate
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(485, 379);
            this.Controls.Add(this.kButton1);
            this.Controls.Add(this.kUpdateControl1);
            this.Name = "FirmwareUpdate";
            this.Resizable = false;
            this.ShowBackImage = false;
            this.ShowInTaskbar = false;
            this.ShowMaximize = false;
            this.ShowMinimize = false;
            this.ShowTitleIcon = false;
            this.Text = "FirmwareUpdate";
            this.Controls.SetChildIndex(this.kUpdateControl1, 0);
            this.Controls.SetChildIndex(this.kButton1, 0);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
