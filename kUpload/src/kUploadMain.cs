/*
 * Connects to a device over serial, USB, TCP or UDP, shows its identity and network settings in
 * edit fields, writes edited settings back to it, and passes the open connection to the embedded
 * upload control. Connect toggles between connecting and disconnecting according to the menu text.
 * After a connection is made, getUnitInfo sends query commands, and the replies reach
 * p3k_dataReceived, which fills the fields. Save runs the Validate* methods, which all append to
 * the shared errorMessage, and then sends only the fields flagged as changed. The
 * avoidErrorMessage flag silences ShowErrorMessage around commands whose errors are handled
 * elsewhere, and closing the window offers to save unsaved edits.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Data;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using KCommDialogs;
using KComm;
using ZalroNo;
using ZalroNo.KControls;
using KUploadBase;
using System.IO;
using System.Deployment.Application;
using ZalroNo.Publish;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;

namespace kUpload
{	
	public partial class kUploadMain : ZalroNo.KForm {

        /// <summary>
        /// The connect button and menu text double as the connection state: Connect,
        /// checkConnection and the status handlers compare against these strings, so changing a
        /// value changes behaviour, not just wording.
        /// </summary>
        private const string TEXT_CONNECT = "Connect";
        private const string TEXT_DISCONNECT = "Disconnect";
        private const string PRESS_CANCEL = "To reset value press Cancel button";
        public const string PRODUCT_NAME = "Telvilor KUpload";
        public const string PUBLISHER_NAME = "Telvilor Electronics";
        /// <summary>
        /// Joined with PRODUCT_NAME and an underscore, this forms the isolated-storage key that
        /// InitLogFilePath reads and btnBrowse_Click writes.
        /// </summary>
        public const string LOG_PATH = "LogPath";
		//===================================================================
		//       V A R I A B L E S
		//===================================================================
        string workingDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// Stays null until the connection dialog returns one. The menu shows TEXT_DISCONNECT only
        /// after a non-null, connected value is stored here, so the disconnect branch of Connect
        /// can use it without a check.
        /// </summary>
        private KComm.Connections.Connection currentConnection = null;
        /// <summary>
        /// Set by getUnitInfo when the NET_IP reply is empty or contains ERR; Connect then disables
        /// the network fields.
        /// </summary>
        private bool noEthernetDevice = false;
        /// <summary>
        /// While true, ShowErrorMessage shows nothing. It is raised around getUnitInfo during
        /// connect and inside SendCommandWaitResponseAvoidErrorMessage.
        /// </summary>
        private bool avoidErrorMessage;
        /// <summary>
        /// Cleared at the start of ValidateFields and appended to by every failing check. A
        /// non-empty value makes ValidateFields(true) fail.
        /// </summary>
        private String errorMessage = "";
        /// <summary>
        /// Created once in the constructor and reused by each "Check for updates" click.
        /// </summary>
        private AppVersionUpdaterDialog appUpdate;
		//===================================================================
		//       C O M P O N E N T S 
		//===================================================================
        public void showSplash() 
		{
            // The splash closes itself when it finishes, so no reference to it is kept.
            SplashScreen ss = new SplashScreen();
            ss.CloseOnFinish = true;
            ss.FadeOnOpen = true;
            ss.ShowKDialog();         
        }

        public kUploadMain()
        {			
            ClickOnceToMsiUpdater.KillMsiInstallProcess();

            KStyle.K_PORGRAM_NAME = "K-UPLOAD";
            KStyle.K_PORGRAM_VERSION = Application.ProductVersion;
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            // Build counts days since 1 Jan 2000 and Revision counts two-second steps. For
            // example, Revision 21600 adds 43200 seconds (noon), but only the day part survives
            // the dd/MM/yyyy format.
            DateTime releaseDate = new DateTime(2000, 1, 1).AddDays(version.Build).AddSeconds(version.Revision * 2);
            KStyle.K_PORGRAM_RELEASE_DATE = releaseDate.ToString("dd/MM/yyyy");            
            KStyle.SetStyle(KStyle.K_STYLES.K_SOFTWARE_TECH, KStyle.K_CATEGORY.K_UPGRADE);
            
			InitializeComponent();
            showSplash();

            this.Text = KStyle.K_PORGRAM_NAME;
            // Fields and buttons stay locked until a connection succeeds. This call needs
            // InitializeComponent to have run first.
            enableControls(false);
                        
            // The Add/Remove Programs icon is set only on the first run of a network-deployed
            // ClickOnce install.
            if (ApplicationDeployment.IsNetworkDeployed && ApplicationDeployment.CurrentDeployment.IsFirstRun)
            {
                PublishInstallationUtil.SetAddRemoveProgramsIcon();
            }

            // The lambda ignores the event argument; UnitnameTextChanged can re-enable Save once
            // the name becomes valid.
            ed_unitname.TextChanged += (o) => UnitnameTextChanged();
            InitLogFilePath();

            appUpdate = new AppVersionUpdaterDialog(PRODUCT_NAME, PUBLISHER_NAME);
            // Closing may be cancelled by this handler when edited fields are not saved.
            FormClosing += FormClosingEventHandling;
        }               
              
        private void InitLogFilePath() 
        {
            var logFilePath = Utl.IsolatedStorageGet(PRODUCT_NAME + "_" + LOG_PATH);
            // A missing or whitespace-only stored path falls back to log.txt in the user's
            // Personal folder.
            Utils.LogFilePath = string.IsNullOrWhiteSpace(logFilePath) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "log.txt") : logFilePath;
        }

        private void aboutKUPLOADToolStripMenuItem_Click(object sender, EventArgs e)
        {
            About about = new About();
            about.FadeOnOpen = true;
            about.ShowKDialog();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, so the unsaved-changes prompt can still keep the window
            // open.
            Close();
        }

        private void btn_exit_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Used only to re-post Connect onto the form's thread.
        /// </summary>
        delegate void ConnectDelegate();

        public void Connect()
        {
            // When called off the UI thread, Connect queues itself with BeginInvoke and returns at
            // once, so the caller cannot rely on the state having changed on return.
            if (InvokeRequired)
            {
                BeginInvoke(new ConnectDelegate(Connect));
            }
            else
            {
                lb_adminuser.Visible = false;
                // The menu text picks the direction: "Disconnect" means a connection is open, so
                // this branch tears it down.
                if (connectToolStripMenuItem.Text.Contains(TEXT_DISCONNECT))
                {
                    connectToolStripMenuItem.Text = TEXT_CONNECT;
                    btn_connect.ButtonText = TEXT_CONNECT;
                    kUpdateControl1.EnableControl = false;
                    kUpdateControl1.unitConnected = false;
                    // The protocol version numbers are zeroed on the connection object before it
                    // is disconnected.
                    currentConnection.protocol.protocol_ver_mayor = 0;
                    currentConnection.protocol.protocol_ver_minor = 0;
                    ed_unitname.EditText = "";
                    ed_unitmodel.EditText = "";
                    ed_tcp_local.EditText = "";
                    ed_udp_local.EditText = "";
                    ed_version.EditText = "";
                    ed_kid.EditText = "";
                    ed_serial_number.EditText = "";
                    ed_netmac.EditText = "";
                    // The address fields go back to the same all-zero text the designer starts
                    // them with.
                    ed_netmask.EditText = "000.000.000.000";
                    ed_ipaddress.EditText = "000.000.000.000";
                    ed_gateway.EditText = "000.000.000.000";
                    kUpdateControl1.initControl(false);
                    enableControls(false);
                    lb_connection.Text = "Not connected";
                    // The cleared form is repainted before the disconnect call runs.
                    Refresh();
                    // A failing Disconnect is ignored; the UI already shows the unit as not
                    // connected.
                    try
                    {
                        currentConnection.Disconnect();
                    }
                    catch (Exception)
                    {
                    }

                }
                else
                {
                    // The dialog starts from the current connection, with baud selection shown and
                    // all four connection types enabled.
                    ConnectionDlg dlg = new ConnectionDlg();
                    dlg.serialShowBaudRateSelection = true;
                    dlg.enableConnectionType(true, true, true, true);
                    dlg.connect = currentConnection;
                    // The main window is restored and focused before the modal dialog opens over
                    // it.
                    WindowState = FormWindowState.Normal;
                    BringToFront();
                    Focus();
                    // Cancel leaves the connection, fields and menu text untouched.
                    if (dlg.ShowDialog() == DialogResult.Cancel)
                        return;

                    // If the returned connection is null or not connected, nothing else happens
                    // and the form stays in the Connect state.
                    currentConnection = dlg.connect;
                    if (currentConnection != null && currentConnection.isConnected())
                    {
                        // A fixed one-second pause on the UI thread comes before any command is
                        // sent.
                        Thread.Sleep(1000);
                        connectToolStripMenuItem.Text = TEXT_DISCONNECT;
                        btn_connect.ButtonText = TEXT_DISCONNECT;

                        // The cast requires a Protocol3000 instance; any other protocol type
                        // throws InvalidCastException here.
                        KComm.Protocols.Protocol3000 p = (KComm.Protocols.Protocol3000)currentConnection.protocol;
                        p.dataReceived += new KComm.Protocols.Protocol3000.dataReceivedHandler(p3k_dataReceived);
                        currentConnection.ConnectionError += new KComm.Connections.Connection.ConnectionErrorHandler(currentConnection_ConnectionError);
                        // After this point the dialog no longer reports errors itself.
                        dlg.ShowErrors = false;

                        // Serial and USB show the chosen port. Ethernet shows the address typed in
                        // the dialog, and anything that is not serial, USB or TCP is labelled UDP.
                        string conn = "";
                        if (dlg.rbnSerial.Checked)
                            conn = "RS232 on " + dlg.cmbxSerialPort.Text;
                        else if (dlg.rbnUSB.Checked)
                            conn = "USB on " + dlg.cmbUSBPorts.Text;
                        else if (dlg.rbnEthernetTcp.Checked)
                            conn = "TCP on " + dlg.tb_udpAddress.EditText;
                        else
                            conn = "UDP on " + dlg.tb_udpAddress.EditText;
                        lb_connection.Text = conn;

                        // Errors from the initial queries are silenced so a device missing some
                        // command does not pop dialogs while connecting.
                        avoidErrorMessage = true;
                        getUnitInfo();
                        avoidErrorMessage = false;

                        // Editing is enabled when security is not activated or the login type is
                        // LOGIN_NORMAL. Otherwise only the admin warning appears, and the fields
                        // and upload control stay disabled.
                        if (!dlg.securityActivated || currentConnection.protocol.loginType == KComm.Protocols.Protocol.LOGIN.LOGIN_NORMAL)
                        {
                            enableControls(true);
                            // A device without a usable NET_IP reply keeps its port, address and
                            // MAC fields locked even though the other controls are enabled.
                            if (noEthernetDevice)
                            {
                                ed_udp_local.setEnable(false);
                                ed_tcp_local.setEnable(false);
                                ed_ipaddress.setEnable(false);
                                ed_gateway.setEnable(false);
                                ed_netmac.setEnable(false);
                                ed_netmask.setEnable(false);
                            }

                            // The upload control receives the connection only in the editable
                            // case.
                            kUpdateControl1.SetConnection(currentConnection);
                            kUpdateControl1.EnableControl = true;
                            kUpdateControl1.unitConnected = true;
                        }
                        else
                            lb_adminuser.Visible = true;
                    }
                }
            }
        }

        public bool checkConnection()
        {
            // Connection state is read from the button text, not from the connection object.
            bool conn = (btn_connect.ButtonText != TEXT_CONNECT);

            if (!conn)
            {
                ErrorDialog errorDlg = new ErrorDialog("Device is not connected", true);
                WindowState = FormWindowState.Normal;
                BringToFront();
                Focus();
                errorDlg.ShowDialog();
            }
            return conn;
        }


        private void connectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Connect();
        }

        /// <summary>
        /// Handles every reply. If the first element contains ERR, the reply goes to
        /// ShowErrorMessage; otherwise the command type picks the field to fill. Types without a
        /// case, such as PROTOCOL_VERSION, are ignored.
        /// </summary>
        private void p3k_dataReceived(string[] data, string type, int kid)
        {
            // Assumes each reply carries at least one element.
            if (data[0].Contains("ERR"))
            {
                ShowErrorMessage(data[0], false);
            }
            else
            {
                switch (type)
                {
                    case "UNIT_NAME":
                        ed_unitname.EditText = data[0];
                        // The reply's machine number is shown zero-padded to two digits: 5 becomes
                        // "05", while 123 stays "123".
                        ed_kid.EditText = String.Format("{0:d02}", kid);
                        break;
                    case "MODEL_NAME":
                        ed_unitmodel.EditText = data[0];
                        kUpdateControl1.ConnectedModelName = data[0];
                        // The model name decides, through Utl, whether the upload control waits
                        // for a handshake or an upgrade OK after uploading. Those flags later
                        // affect ShowErrorMessage and the post-upload reconnect.
                        kUpdateControl1.WaitAndHandshakeAfterUploading = Utl.IsWaitAndHandshakeAfterUploadingDevice(data[0]);
                        kUpdateControl1.WaitToUpgradeOKAfterUploading = Utl.IsWaitToUpgradeOKAfterUploadingDevice(data[0]);
                        break;
                    case "UNIT_VERSION":
                        ed_version.EditText = data[0];
                        break;
                    case "NET_IP":
                        ed_ipaddress.EditText = data[0];
                        break;
                    case "NET_MAC":
                        ed_netmac.EditText = data[0];
                        break;
                    case "NET_GATEWAY":
                        ed_gateway.EditText = data[0];
                        break;
                    case "NET_MASK":
                        ed_netmask.EditText = data[0];
                        break;
                    case "SERIAL_NUMBER":
                        ed_serial_number.EditText = data[0];
                        break;
                    case "NET_PORT":
                        // NET_PORT replies carry the protocol in the first element and the port
                        // number in the second.
                        if (data[0] == "UDP") ed_udp_local.EditText = data[1];
                        if (data[0] == "TCP") ed_tcp_local.EditText = data[1];
                        break;
                }
            }
        }

        /// <summary>
        /// Shows a modal notice first. Connect then runs; with the menu in the Disconnect state, it
        /// takes the disconnect branch and clears the form.
        /// </summary>
        void currentConnection_ConnectionError()
        {
            ErrorDialog errorDlg = new ErrorDialog("Device is not responding\r\nTry to reconnect the device", true);
            WindowState = FormWindowState.Normal;
            BringToFront();
            Focus();
            errorDlg.ShowDialog();
            Connect();
        }

        /// <summary>
        /// Only the NET_IP reply is read directly here. For the other commands the return value is
        /// discarded, and the fields are filled by p3k_dataReceived.
        /// </summary>
        public void getUnitInfo()
        {
            if (currentConnection != null)
            {
                string ip = currentConnection.SendCommandWaitResponse("NET_IP", true);
                // An empty reply or one containing ERR marks the device as having no Ethernet
                // settings.
                noEthernetDevice = (ip == "" || ip.Contains("ERR"));
                currentConnection.SendCommandWaitResponse("UNIT_NAME", true, true);
                currentConnection.SendCommandWaitResponse("PROTOCOL_VERSION", true, true);
                currentConnection.SendCommandWaitResponse("UNIT_VERSION", true, true);
                currentConnection.SendCommandWaitResponse("MODEL_NAME", true, true);
                currentConnection.SendCommandWaitResponse("SERIAL_NUMBER", true, true);
                currentConnection.SendCommandWaitResponse("NET_MAC", true, true);
                currentConnection.SendCommandWaitResponse("NET_GATEWAY", true, true);
                currentConnection.SendCommandWaitResponse("NET_MASK", true, true);
                // NET_PORT is asked twice, once with UDP and once with TCP, so both port fields
                // get a reply.
                string[] par = { "UDP" };
                currentConnection.SendCommandWaitResponse("NET_PORT", par, true, true);
                string[] par2 = { "TCP" };
                currentConnection.SendCommandWaitResponse("NET_PORT", par2, true, true);
            }
        }

        /// <summary>
        /// Does nothing while the menu says Disconnect. Otherwise it performs the same reset as the
        /// disconnect branch of Connect, and it disconnects only if the connection is still open.
        /// </summary>
        private void kUpdateControl1_statusChanged(object sender, kUpdateControl.EVENT_STATUS status)
        {
            if (connectToolStripMenuItem.Text.Contains(TEXT_DISCONNECT))
            {                
            }
            else
            {
                connectToolStripMenuItem.Text = TEXT_CONNECT;
                btn_connect.ButtonText = TEXT_CONNECT;
                kUpdateControl1.EnableControl = false;
                kUpdateControl1.unitConnected = false;
                ed_unitname.EditText = "";
                ed_unitmodel.EditText = "";
                ed_tcp_local.EditText = "";
                ed_udp_local.EditText = "";
                ed_version.EditText = "";
                ed_kid.EditText = "";
                ed_serial_number.EditText = "";
                ed_netmac.EditText = "";
                ed_netmask.EditText = "000.000.000.000";
                ed_ipaddress.EditText = "000.000.000.000";
                ed_gateway.EditText = "000.000.000.000";
                kUpdateControl1.initControl(false);
                enableControls(false);
                lb_connection.Text = "Not connected";
                Refresh();
                if (currentConnection != null && currentConnection.isConnected())
                    currentConnection.Disconnect();
            }
        }

        private void btn_save_Click(object sender, EventArgs e)
        {
            // Any validation failure shows the collected messages and aborts the whole save.
            // Otherwise only fields whose TextWasChanged flag is set are sent, with the K-NET ID
            // last.
            if (ValidateFields(true))
            {
                // The reply to the unit name carries the machine number into ed_kid, so the K-NET
                // ID to save is taken first.
                bool kidWasChanged = ed_kid.TextWasChanged;
                string kid = ed_kid.EditText;
                if (ed_unitname.TextWasChanged)
                {
                    string[] par = { ed_unitname.EditText };
                    // A failed name change is reported, but the remaining fields are still sent.
                    string resp = SendCommandWaitResponseAvoidErrorMessage("UNIT_NAME", par);
                    if (!string.IsNullOrEmpty(resp) && resp.ToUpper().Contains("ERR"))
                    {
                        ShowErrorMessage("Error changing Unit Name" + Environment.NewLine + PRESS_CANCEL, true);
                    }
                }

                if (ed_ipaddress.TextWasChanged)
                {
                    string[] par = { ed_ipaddress.EditText };
                    // The address, mask and port commands are sent without waiting, so no reply to
                    // them is checked here.
                    currentConnection.SendCommand("NET_IP", par, false);
                }
                if (ed_gateway.TextWasChanged)
                {
                    string[] par = { ed_gateway.EditText };
                    // Gateway errors include the device reply text in the message, unlike the name
                    // and K-NET ID errors.
                    string resp = SendCommandWaitResponseAvoidErrorMessage("NET_GATEWAY", par);
                    if (!string.IsNullOrEmpty(resp) && resp.ToUpper().Contains("ERR"))
                    {
                        ShowErrorMessage("Error changing Net Gateway" + Environment.NewLine + resp + Environment.NewLine + PRESS_CANCEL, true);
                    }
                }

                if (ed_netmask.TextWasChanged)
                {
                    string[] par = { ed_netmask.EditText };
                    currentConnection.SendCommand("NET_MASK", par, false);
                }
                if (ed_udp_local.TextWasChanged)
                {
                    string[] par = { "UDP", ed_udp_local.EditText };
                    currentConnection.SendCommand("NET_PORT", par, false);
                }
                if (ed_tcp_local.TextWasChanged)
                {
                    string[] par = { "TCP", ed_tcp_local.EditText };
                    currentConnection.SendCommand("NET_PORT", par, false);
                }
                if (kidWasChanged)
                {
                    string[] par = { kid };
                    string resp = SendCommandWaitResponseAvoidErrorMessage("MACH_NUM", par);
                    // Success needs a non-empty reply without ERR. The UNIT_NAME query is then
                    // re-sent so its reply refreshes both the name and ed_kid through
                    // p3k_dataReceived. An empty reply is treated as a failure.
                    if (!string.IsNullOrEmpty(resp) && !resp.ToUpper().Contains("ERR"))
                    {
                        currentConnection.SendCommand("UNIT_NAME", true);
                    }
                    else
                    {
                        ShowErrorMessage("Error changing K-NET ID" + Environment.NewLine + PRESS_CANCEL, true);
                    }
                }
            }
        }

        public bool ValidateFields(bool showDialog)
        {
            // Every error icon is hidden and Save re-enabled before the checks run, so only
            // problems found now remain shown.
            pb_unitName_error.Visible = false;
            pb_udp_error.Visible = false;
            pb_tcp_error.Visible = false;
            pb_knet_error.Visible = false;
            pbIpError.Visible = false;
            pbGatewayError.Visible = false;
            pbMaskError.Visible = false;
            btn_save.ButtonEnabled = true;

            errorMessage = "";
            ValidateUnitName();
            ValidatePorts();
            ValidateKNetId();
            ValidateIp();

            // Called with false (on field leave), this always returns true and only shows the
            // icons. Called with true (on Save), any collected message opens a modal dialog and
            // returns false.
            if (showDialog)
            {
                if (errorMessage != "")
                {
                    ErrorDialog dlg = new ErrorDialog(errorMessage, true);
                    dlg.StartPosition = FormStartPosition.CenterScreen;
                    WindowState = FormWindowState.Normal;
                    BringToFront();
                    Focus();
                    dlg.ShowDialog();
                    return false;
                }
            }
            // The tooltip is turned into an error balloon for hovering over the icons.
            toolTip1.ToolTipIcon = ToolTipIcon.Error;
            toolTip1.ToolTipTitle = "Error";
            toolTip1.IsBalloon = true;
            toolTip1.Active = true;
            return true;
        }

        private Boolean HasDeviceNameInvalidCharacters(String nameText)
        {
            // Only ASCII letters, digits, underscore and hyphen are allowed. "Room_1-A" passes,
            // and "Room 1" fails on the space. Null and empty strings count as having no invalid
            // characters.
            return nameText != null && !new Regex("^[a-zA-Z0-9_-]*$").IsMatch(nameText);
        }

        private void validateOnLeave(object sender, EventArgs e)
        {
            // Wired to the Leave event of the name, UDP, TCP and K-NET ID fields, so icons update
            // as the user moves between fields.
            ValidateFields(false);
        }

        /// <summary>
        /// Model, serial number, firmware and MAC are not touched here; the designer already makes
        /// them read-only.
        /// </summary>
        public void enableControls(bool enable)
        {
            ed_unitname.ControlEnable = enable;
            ed_udp_local.ControlEnable = enable;
            ed_tcp_local.ControlEnable = enable;
            ed_ipaddress.ControlEnable = enable;
            ed_gateway.ControlEnable = enable;
            ed_netmask.ControlEnable = enable;
            ed_kid.ControlEnable = enable;
            btn_save.ButtonEnabled = enable;
            btn_cancel.ButtonEnabled = enable;
            kUpdateControl1.setEnable(enable);
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            // Reloads the values from the device. Unlike the connect path, this does not set
            // avoidErrorMessage, so error replies can open dialogs.
            getUnitInfo();
            pb_unitName_error.Visible = false;
            pb_udp_error.Visible = false;
            pb_tcp_error.Visible = false;
            pb_knet_error.Visible = false;
            pbIpError.Visible = false;
            pbGatewayError.Visible = false;
            pbMaskError.Visible = false;
            btn_save.ButtonEnabled = true;
        }

        private void cb_logfile_CheckedChanged(object sender, EventArgs e)
        {
            // The logging switch is static in Utils. The path panel and its label follow the
            // checkbox.
            Utils._LOG_FILE_ACTIVE = cb_logfile.Checked;
            pnlLogPath.Visible = cb_logfile.Checked;
            lblLogPath.Text = Utils.LogFilePath;
        }

        private void lblLogPath_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ShowLog();
        }

        private void lblClearLog_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ClearLog();
        }

        private void cleanLogFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu route clears the log through Utils, while the Clear Log link deletes the
            // file directly in ClearLog.
            Utils.cleanLogFile();
        }

        private void kUpdateControl1_e_eventHasOcurred(KUpdateControlBase.EVENT_STATUS status, string message)
        {
            // On a process error an open connection is closed through Connect's disconnect branch,
            // and an upload error dialog may follow. On success the control is reset and the
            // firmware version may be re-read.
            if (status == KUpdateControlBase.EVENT_STATUS.PROCCESS_ERROR)
            {
                if (connectToolStripMenuItem.Text.Contains(TEXT_DISCONNECT))
                {
                    Connect();
                }
                IfNeedGeiveUploadErrorMessage();
            }
            else if (status == KUpdateControlBase.EVENT_STATUS.PROCCESS_OK)
            {
                kUpdateControl1.initControl(true);
                IfNeedUpdateUnitVersion();
            }
        }

        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The update check and the dialog display are guarded separately, so the dialog can
            // still appear if the check throws.
            try
            {
                appUpdate.CheckForUpdate();
            }
            catch
            {
            }

            try
            {
                if (!appUpdate.IsVisible)
                {
                    appUpdate.ShowKDialog();
                }
            }
            catch
            {
            }
        }

        void UnitnameTextChanged()
        {
            // Acts only when the name is editable and Save is disabled. It re-enables Save for a
            // non-empty name that passes the character rule, leaving the hyphen and length rules
            // to ValidateUnitName on Save.
            if (ed_unitname.ControlEnable && !btn_save.ButtonEnabled)
            {
                if (!HasDeviceNameInvalidCharacters(ed_unitname.EditText) && !string.IsNullOrEmpty(ed_unitname.EditText))
                {
                    btn_save.ButtonEnabled = true;
                }
            }
        }

        void ValidateUnitName()
        {
            // The rules are tried in order and only the first failure is reported. For example,
            // "-abc" fails on the leading hyphen, and a clean 15-character name fails on length.
            if (ed_unitname.ControlEnable)
            {
                var isError = false;
                var msg = string.Empty;

                // Whitespace-only names count as empty; a name with an inner space reaches the
                // character check and fails there.
                if (ed_unitname.EditText == null || ed_unitname.EditText.Trim() == string.Empty)
                {
                    msg = "Unit Name can not be empty" + Environment.NewLine + PRESS_CANCEL;
                    isError = true;
                }
                else if (HasDeviceNameInvalidCharacters(ed_unitname.EditText))
                {
                    msg = "Unit Name has some invalid characters" + Environment.NewLine + PRESS_CANCEL;
                    isError = true;
                }
                else if (ed_unitname.EditText.FirstOrDefault() == '-')
                {
                    msg = "Unit Name can not start with character ' - '" + Environment.NewLine + PRESS_CANCEL;
                    isError = true;
                }
                else if (ed_unitname.EditText.LastOrDefault() == '-')
                {
                    msg = "Unit Name can not stop with character ' - '" + Environment.NewLine + PRESS_CANCEL;
                    isError = true;
                }
                else if (ed_unitname.EditText.Length > 14)
                {
                    msg = "Unit Name can not have more than 14 characters" + Environment.NewLine + PRESS_CANCEL;
                    isError = true;
                }

                if (isError)
                {
                    // The icon's tooltip shows the exact message for the name rule that failed.
                    toolTip1.SetToolTip(pb_unitName_error, msg);
                    errorMessage += msg;
                    pb_unitName_error.Visible = true;
                }
            }
        }

        void ValidatePorts()
        {
            // The ports are checked only while the IP field is editable, not according to the port
            // fields' own state.
            if (ed_ipaddress.ControlEnable)
            {
                int port = 0;
                // Empty or non-numeric text fails TryParse and gets the same message as an
                // out-of-range number. "70000" parses but fails the range check.
                if (!int.TryParse(ed_udp_local.EditText, out port))
                {
                    string errMsg = "Invald UDP local port (0-65535)" + Environment.NewLine + PRESS_CANCEL;
                    errorMessage += errMsg;
                    pb_udp_error.Visible = true;
                }
                else if (port < 0 || port > 65535)
                {
                    string errMsg = "Invald UDP local port (0-65535)" + Environment.NewLine + PRESS_CANCEL;
                    errorMessage += errMsg;
                    pb_udp_error.Visible = true;
                }
                if (!int.TryParse(ed_tcp_local.EditText, out port))
                {
                    string errMsg = "Invald TCP local port (0-65535)" + Environment.NewLine + PRESS_CANCEL;
                    errorMessage += errMsg;
                    pb_tcp_error.Visible = true;
                }
                else if (port < 0 || port > 65535)
                {
                    string errMsg = "Invald TCP local port (0-65535)" + Environment.NewLine + PRESS_CANCEL;
                    errorMessage += errMsg;
                    pb_tcp_error.Visible = true;
                }
            }
        }

        void ValidateKNetId()
        {
            if (ed_kid.ControlEnable) //k-net id
            {
                bool isError = false;
                string msg = string.Empty;

                int knetId = 1;
                // TryParse overwrites knetId, so the initial 1 never survives. Any text that is
                // not an integer, empty or not, gets the "can not be empty" message.
                var isInt = int.TryParse(ed_kid.EditText, out knetId);
                if (!isInt)
                {
                    msg = "K-NET ID can not be empty" + Environment.NewLine + PRESS_CANCEL;
                    isError = true;
                }
                else if (knetId > 99)
                {
                    msg = "Invald K-NET ID (0-99)" + Environment.NewLine + PRESS_CANCEL;
                    isError = true;
                }

                if (isError)
                {
                    toolTip1.SetToolTip(pb_knet_error, msg);
                    errorMessage += msg;
                    pb_knet_error.Visible = true;
                }
            }
        }

        void ValidateIp()
        {
            if (ed_ipaddress.ControlEnable)
            {
                // The checks are chained, so at most one icon appears. The gateway is checked only
                // for a valid IP, and the mask only for a valid gateway.
                if (!IsIpValid())
                {
                    pbIpError.Visible = true;
                }
                else if (!IsGatewayValid())
                {
                    pbGatewayError.Visible = true;
                }
                else if (!IsMaskValid())
                {
                    pbMaskError.Visible = true;
                }
            }
        }

        bool IsIpValid()
        {
            bool isOk = false;

            try
            {
                // A part that is not a number makes int.Parse throw; the catch leaves isOk false,
                // and the IP message is appended below.
                List<int> octets = ed_ipaddress.EditText.Split('.').Select(x => int.Parse(x)).ToList();

                if (octets.Count == 4)
                {
                    isOk = (octets[0] <= 223 && (octets[0] != 0 || octets[1] != 0 || octets[2] != 0 || octets[3] != 0) && (octets[0] != 127 || octets[1] != 0 || octets[2] != 0 || octets[3] != 1));
                }
            }
            catch
            {
            }

            if (!isOk)
            {
                errorMessage += "Wrong Ip Address" + Environment.NewLine + PRESS_CANCEL;
            }
            return isOk;
        }

        bool IsGatewayValid()
        {
            bool isOk = false;
            try
            {
                // The gateway and mask texts are compared as strings before any parsing.
                if (ed_gateway.EditText == ed_netmask.EditText)
                {
                    errorMessage += "Wrong Gateway Address: it cannot be equal to Mask" + Environment.NewLine + PRESS_CANCEL;
                    return false;
                }

                List<int> octets = ed_gateway.EditText.Split('.').Select(x => int.Parse(x)).ToList();

                if (octets.Count == 4)
                {
                    isOk = (octets[0] <= 223 && (octets[0] != 127 || octets[1] != 0 || octets[2] != 0 || octets[3] != 1));
                    if (!isOk)
                    {
                        errorMessage += "Wrong Gateway Address" + Environment.NewLine + PRESS_CANCEL;
                        return false;
                    }

                    var ip = GetIpAddress(ed_ipaddress);
                    var gateway = GetIpAddress(ed_gateway);
                    var mask = GetIpAddress(ed_netmask);
                    var broadcast = Utils.GetBroadcastAddress(ip, mask);

                    isOk = (gateway.ToString() != broadcast.ToString());

                    if (!isOk)
                    {
                        errorMessage += "Wrong Gateway Address: it cannot be equal to Broadcast Address" + Environment.NewLine + PRESS_CANCEL;
                        return false;
                    }
                }
            }
            catch
            {
                // Exceptions from parsing or from the broadcast step land here and append the
                // generic gateway message.
                errorMessage += "Wrong Gateway Address" + Environment.NewLine + PRESS_CANCEL;
            }
            return isOk;
        }

        bool IsMaskValid()
        {
            bool isOk = false;
            try
            {
                var mask = GetIpAddress(ed_netmask);
                // A field that does not parse gives null; ToString then throws, and the catch
                // leaves isOk false.
                isOk = (mask.ToString() != "0.0.0.0");

                if (!isOk)
                {
                    errorMessage += "Wrong Mask Address: it cannot be '0.0.0.0'" + Environment.NewLine + PRESS_CANCEL;
                    return false;
                }

                var b = false;
                // Each byte becomes an eight-digit binary string, giving 32 bits in all. For
                // example, 255 gives 11111111 and 0 gives 00000000.
                var binary = mask.GetAddressBytes().SelectMany(x => Convert.ToString(Convert.ToInt32(x), 2).PadLeft(8, '0')).Select(x => int.Parse(x.ToString())).ToList();

                foreach (var bit in binary)
                {
                    if (bit == 1)
                    {
                        if (b)
                        {
                            errorMessage += "Wrong Mask Address" + Environment.NewLine + PRESS_CANCEL;
                            return false;
                        }
                    }
                    else
                    {
                        b = true;
                    }
                }
            }
            catch
            {
            }
            return isOk;
        }

        IPAddress GetIpAddress(KEditIp editIp)
        {
            try
            {
                // byte.Parse rejects octets above 255 and non-numeric parts. The method then
                // returns null, as it also does when there are not exactly four parts.
                byte[] octets = editIp.EditText.Split('.').Select(x => byte.Parse(x)).ToArray();
                if (octets.Length == 4)
                {
                    return new IPAddress(octets);
                }
            }
            catch
            {
            }
            return null;
        }

        private void ShowErrorMessage(string message, bool showOnlyMessage)
        {
            // Dialogs are skipped while avoidErrorMessage is set. They are also skipped during an
            // upload for handshake devices, and during an upgrade for devices that wait for an
            // upgrade OK.
            if (!avoidErrorMessage && (!kUpdateControl1.inProcess || !kUpdateControl1.WaitAndHandshakeAfterUploading) && (!kUpdateControl1.inProcess || !kUpdateControl1.WaitToUpgradeOKAfterUploading || !kUpdateControl1.IsUpgrading))
            {
                // The dialog is posted with BeginInvoke, so the caller returns before it appears.
                BeginInvoke(new Action(() =>
                {
                    // ERR 002 is never shown and ERR 008 shows a CRC message. Other device errors
                    // arrive from p3k_dataReceived with showOnlyMessage false, so they get the
                    // "Unknown Error" prefix.
                    if (message.Contains("ERR 002"))
                    {
                        //its ok, dont show anything
                    }
                    else if (message.Contains("ERR 008"))
                    {
                        ErrorDialog errorDlg = new ErrorDialog("", true);
                        errorDlg.BringToFront();
                        errorDlg.setText("CRC Error", true);
                        errorDlg.ShowDialog();
                    }
                    else if (showOnlyMessage)
                    {
                        ErrorDialog dlg = new ErrorDialog("", true);
                        dlg.StartPosition = FormStartPosition.CenterScreen;
                        dlg.setText(message, true);
                        dlg.ShowDialog();
                    }
                    else
                    {
                        ErrorDialog dlg = new ErrorDialog("", true);
                        dlg.StartPosition = FormStartPosition.CenterScreen;
                        dlg.setText("Unknown Error\r\n" + message, true);
                        dlg.ShowDialog();
                    }
                }));
            }
        }

        void ShowLog()
        {
            if (File.Exists(Utils.LogFilePath))
            {
                try
                {
                    // Opens the log with its default shell handler; any failure to start it is
                    // ignored.
                    Process.Start(Utils.LogFilePath);
                }
                catch
                {
                }
            }
            else
            {
                ErrorDialog errorDlg = new ErrorDialog("The Log File doesn't exist", true);
                errorDlg.StartPosition = FormStartPosition.CenterScreen;
                errorDlg.BringToFront();
                errorDlg.ShowDialog();
            }
        }

        void ClearLog()
        {
            if (File.Exists(Utils.LogFilePath))
            {
                try
                {
                    // A delete failure is ignored, and a missing file is left alone.
                    File.Delete(Utils.LogFilePath);
                }
                catch
                {
                }
            }
        }

        string SendCommandWaitResponseAvoidErrorMessage(string commandName, string[] parameters)
        {
            avoidErrorMessage = true;
            // Returns the raw reply; callers decide success by looking for ERR themselves.
            var response = currentConnection.SendCommandWaitResponse(commandName, parameters, false, false);
            avoidErrorMessage = false;
            return response;
        }

        private void IfNeedUpdateUnitVersion()
        {
            if (kUpdateControl1.WaitAndHandshakeAfterUploading)
            {
                try
                {
                    // Devices that need a handshake after uploading are reconnected after a 500 ms
                    // pause. The UNIT_VERSION reply then refreshes the firmware field through
                    // p3k_dataReceived, and any exception is ignored.
                    currentConnection.Disconnect();
                    Thread.Sleep(500);
                    currentConnection.Connect();
                    currentConnection.SendCommandWaitResponse("UNIT_VERSION", true, true);
                }
                catch (Exception)
                {
                }
            }
        }

        private void IfNeedGeiveUploadErrorMessage()
        {
            // The upload error dialog appears only once the upload control is no longer in
            // process, and only for handshake devices or when AvoidSwitchToP2KInPing is set.
            if ((kUpdateControl1.WaitAndHandshakeAfterUploading || kUpdateControl1.AvoidSwitchToP2KInPing) && !kUpdateControl1.inProcess)
            {
                ErrorDialog errorDlg = new ErrorDialog("", true);
                errorDlg.BringToFront();
                errorDlg.setText("Upload Error", true);
                errorDlg.ShowDialog(this);
            }
        }

        private void FormClosingEventHandling(object sender, FormClosingEventArgs e)
        {
            // The save prompt is considered only while Save is enabled. One editable field
            // differing from its original text is enough to ask.
            if (btn_save.ButtonEnabled)
            {
                bool hasToBeSaved = false;

                if (HasToBeSaved(ed_unitname))
                {
                    hasToBeSaved = true;
                }
                else if (HasToBeSaved(ed_udp_local))
                {
                    hasToBeSaved = true;
                }
                else if (HasToBeSaved(ed_tcp_local))
                {
                    hasToBeSaved = true;
                }
                else if (HasToBeSaved(ed_kid))
                {
                    hasToBeSaved = true;
                }
                else if (HasToBeSaved(ed_ipaddress))
                {
                    hasToBeSaved = true;
                }
                else if (HasToBeSaved(ed_gateway))
                {
                    hasToBeSaved = true;
                }
                else if (HasToBeSaved(ed_netmask))
                {
                    hasToBeSaved = true;
                }

                if (hasToBeSaved)
                {                   
                    // Yes runs the normal save and lets closing go on. No closes without saving,
                    // and Cancel or dismissing the box keeps the form open.
                    switch (MessageBox.Show("Do you want to save the changes of the details?",
                        "", MessageBoxButtons.YesNoCancel))
                    {
                        case DialogResult.Yes:
                            btn_save_Click(this, new EventArgs());
                            break;
                        case DialogResult.No:
                            break;
                        default:
                            e.Cancel = true;
                            break;                               
                    }
                }
            }
        }

        bool HasToBeSaved(UserControl kEdit)
        {
            bool hasToBeSaved = false;
            // Exact type comparison is used, so only KEdit and KEditIp themselves count; any other
            // control returns false.
            if (kEdit.GetType() == typeof(KEdit))
            {                
                hasToBeSaved = ((KEdit)kEdit).ControlEnable && ((KEdit)kEdit).EditText != ((KEdit)kEdit).OldString;
            }
            else if (kEdit.GetType() == typeof(KEditIp))
            {
                hasToBeSaved = ((KEditIp)kEdit).ControlEnable && ((KEditIp)kEdit).EditText != ((KEditIp)kEdit).OldString;
            }
            return hasToBeSaved;
        }

        void btnBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog logPathDialog = new FolderBrowserDialog();
            try
            {
                // The folder dialog starts in the current log folder; a path that GetDirectoryName
                // cannot handle is ignored.
                if (!string.IsNullOrWhiteSpace(Utils.LogFilePath))
                {
                    logPathDialog.SelectedPath = Path.GetDirectoryName(Utils.LogFilePath);
                }
                
            }
            catch (Exception)
            {
            }

            if (logPathDialog.ShowDialog() == DialogResult.OK)
            {
                // The chosen folder always gets a file named log.txt. The full path is stored for
                // the next start and shown in the link.
                Utils.LogFilePath = Path.Combine(logPathDialog.SelectedPath, "log.txt");
                Utl.IsolatedStorageSet(PRODUCT_NAME + "_" + LOG_PATH, Utils.LogFilePath);
                lblLogPath.Text = Utils.LogFilePath;
            }
        }
    }
}
