/*
 * Lets the user pick an Ethernet UDP or TCP, RS232 serial or USB link, then builds matching
 * connection parameters and a Connection with the chosen protocol, connects, and verifies the
 * link. Verification is a ping, run inline or on a BackgroundWorker, followed by an optional login
 * and model-name check; the outcome is reported through DialogResult. The constructor restores the
 * last choices from Settings.Default, and saveProperties writes them back at the start of every
 * connect attempt. Callers configure the public fields and methods before showing the dialog, and
 * read the open link from the connect field afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using KComm.Parameters;
using KComm.Connections;
using KComm.Devices;
using KComm.Protocols;
using System.Net;
using System.Threading;
using System.IO.Ports;
using ZalroNo;
using System.Diagnostics;
using KCommDialogs.Properties;

namespace KCommDialogs
{
    public partial class ConnectionDlg : ZalroNo.KDialog
    {
        /// <summary>
        /// Set from connect.isSecure() by UpdateSecurityActivated after a successful ping, so
        /// callers can read it once the dialog has closed.
        /// </summary>
        public bool securityActivated = false;
        /// <summary>
        /// Passed to LogInDialog.onlyAdmin when the device reports that security is active.
        /// </summary>
        public bool onlyAdminIfSecure = false;
        /// <summary>
        /// When not empty, DoConnect asks an open connection for MODEL_NAME and rejects a device
        /// whose reply does not contain this text.
        /// </summary>
        string _expectModelName = string.Empty;
        /// <summary>
        /// if true show baud selection
        /// </summary>
        public bool serialShowBaudRateSelection = false;

        /// <summary>
        /// Chooses which SerialDevice listing fills the USB combo box.
        /// </summary>
        public bool TelvilorDevicesOnly = true;
        /// <summary>
        /// Selects the protocol object DoConnect attaches; PK also skips the ConnectionError
        /// handler on Ethernet, the ping, the login and the model check.
        /// </summary>
        public ProtocolName protocol = ProtocolName.p3000; //default
        /// <summary>
        /// Gates connect_ConnectionError; the ping methods clear it while pinging so that only a
        /// final failure shows an error.
        /// </summary>
        public bool ShowErrors = true;
        /// <summary>
        /// Recomputed by DoConnect, and only on the Ethernet path.
        /// </summary>
        public bool IsUDP = true;
        /// <summary>
        /// When not empty, it replaces the stored port at Load and when the Default button is
        /// pressed.
        /// </summary>
        public string defaultPort = "";
        /// <summary>
        /// Holds the Connection built by the latest DoConnect; it stays open for the caller after
        /// an OK result, and each new attempt first disconnects the previous one.
        /// </summary>
        public Connection connect;
        /// <summary>
        /// When false, the synchronous path accepts the connection without pinging.
        /// </summary>
        bool doHandShake = true;

        /// <summary>
        /// When true, the Cancel button also disconnects and clears connect.
        /// </summary>
        public bool DisposeByCanceling { get; set; }

        public void SetExpectModelName(string expectModelName)
        {
            _expectModelName = expectModelName;
        }

        /// <summary>
        /// Stacks the enabled panels from y = 50 with a 10 px gap, then sizes the form and moves
        /// the buttons below them. Example with eth and usb: the Ethernet panel sits at 50 and is
        /// 100 high, giving 160; the USB panel sits at 160 and is 74 high, giving 244; the form
        /// becomes 284 high and both buttons move to y = 244. Set SerialShowBaudRateSelection
        /// before calling, because the serial panel height is chosen here.
        /// </summary>
        public void enableConnectionType(bool eth, bool serial, bool usb, bool tcp = false)
        {
            int next_height = 50;

            pnl_ethernet.Visible = false;
            pnl_serial.Visible = false;
            pnl_usb.Visible = false;

            // The TCP radio lives inside the Ethernet panel, so it only shows when eth is also
            // true.
            rbnEthernetTcp.Visible = tcp;

            if (eth)
            {
                // With a single enabled type, its radio is checked, because DoConnect treats any
                // choice that is not serial or USB as Ethernet.
                if (serial == false && usb == false)
                    rbnEthernetUdp.Checked = true;
                pnl_ethernet.Visible = true;
                pnl_ethernet.Location = new Point(3, next_height);
                next_height = next_height + pnl_ethernet.Height + 10;
            }
            if (serial)
            {
                if (eth == false && usb == false)
                    rbnSerial.Checked = true;
                pnl_serial.Visible = true;
                pnl_serial.Location = new Point(3, next_height);
                // A height of 40 clips the baud row, whose combo box sits at y = 40; 74 shows it.
                if (serialShowBaudRateSelection == true)
                    pnl_serial.Height = 74;
                else
                    pnl_serial.Height = 40;
                next_height = next_height + pnl_serial.Height + 10;
            }
            if (usb)
            {
                if (eth == false && serial == false)
                    rbnUSB.Checked = true;
                pnl_usb.Visible = true;
                pnl_usb.Location = new Point(3, next_height);
                next_height = next_height + pnl_usb.Height + 10;
            }

            // Adds 40 px below the last panel for the button row.
            this.Height = next_height + 40;
            btn_connect.Location = new Point(143, next_height);
            btn_cancel.Location = new Point(226, next_height);
        }

        /// <summary>
        /// Sets the protocol that will be used for communication.
        /// </summary>
        public ProtocolName ProtocolName
        {
            get { return protocol; }
            set { protocol = value; }
        }

        /// <summary>
        /// if true, shows the baud rate selection menu
        /// </summary>
        public bool SerialShowBaudRateSelection
        {
            get { return serialShowBaudRateSelection; }
            set { serialShowBaudRateSelection = value; }
        }

        /// <summary>
        /// Sets the list of baud rates offered to the user. 
        /// Used to change common baud rates
        /// </summary>
        /// <param name="list"></param>
        public void setBaudRatesList(string[] list)
        {
            // Replaces only the dropdown items; cmbxSerialBaudRate_Leave still reverts any rate
            // outside its own fixed list.
            cmbxSerialBaudRate.Items.Clear();
            cmbxSerialBaudRate.Items.AddRange(list);
        }

        /// <summary>
        /// Gets and sets the default Ethernet port.
        /// </summary>
        public string DefaultPort
        {
            get { return defaultPort; }
            set
            {
                // Writes into the port box at once, and ConnectionDlg_Load applies it again after
                // the stored port has been loaded.
                defaultPort = value;
                tb_udpPort.EditText = defaultPort;
            }
        }

        /// <summary>
        /// Placeholder entry shown when no USB device is found; DoConnect refuses to connect while
        /// it is selected.
        /// </summary>
        const string _NOUSB = "NO USB DEVICES";

        /// <summary>
        /// Gets and sets the stored TCP port.
        /// </summary>
        public string ForcedTcpPort
        {
            get
            {
                // Backed by the stored setting that selectionChange_Click and the constructor load
                // into the port box for TCP; saveProperties persists it to disk.
                return Settings.Default.tcpPort;
            }
            set
            {
                Settings.Default.tcpPort = value;
            }
        }

        /// <summary>
        /// If true, handshake will be checked.
        /// </summary>
        public bool DoHandShake
        {
            get { return doHandShake; }
            set { doHandShake = value; }
        }

        /// <summary>
        /// If true, get result of GetPingResult() asynchronous (avoids UI lock)
        /// </summary>
        public bool IsPingResultAsync { get; set; }

        /// <summary>
        /// Runs the asynchronous ping; it is recreated on each async attempt and cancelled and
        /// disposed when the form closes.
        /// </summary>
        BackgroundWorker _bckWork;

        /// <summary>
        /// Fills the USB and serial lists before restoring the stored selections, so the restored
        /// texts are applied to populated lists.
        /// </summary>
        public ConnectionDlg()
        {
            InitializeComponent();

            //set default button settings
            rbnEthernetUdp.Checked = true;

            //get usb ports
            cmbUSBPorts.Items.Clear();
            List<string> all;

            // TelvilorDevicesOnly is still its initializer value here, so setting it after
            // construction affects only the Refresh Ports button.
            if (TelvilorDevicesOnly)
                all = SerialDevice.GetTelvilorSerialDevices();
            else
                all = SerialDevice.GetGeneralSerialDevices();

            foreach (string dev in all)
                cmbUSBPorts.Items.Add(dev);

            // The placeholder guarantees that Items[0] exists for the next line.
            if (cmbUSBPorts.Items.Count == 0)
            {
                cmbUSBPorts.Items.Add(_NOUSB);
            }

            cmbUSBPorts.Text = cmbUSBPorts.Items[0].ToString();

            //get serial ports
            cmbxSerialPort.Items.Clear();
            // Lists the COM port names currently known to the system.
            foreach (string sp in SerialPort.GetPortNames())
                cmbxSerialPort.Items.Add(sp);

            tb_udpAddress.EditText = Settings.Default.udpAddress;
            tb_udpPort.EditText = Settings.Default.udpPort;
            cmbxSerialPort.Text = Settings.Default.serialPort;
            cmbxSerialBaudRate.Text = Settings.Default.serialBaud;
            cmbUSBPorts.Text = Settings.Default.usbPort;
            // saveProperties stores one of "UDP", "TCP", "USB" or "RS232". Each radio is set
            // independently, so any other value leaves all four unchecked, and DoConnect then
            // takes the UDP path.
            string lastSelected = Settings.Default.connectionSelected;
            rbnEthernetUdp.Checked = lastSelected.Equals("UDP");
            rbnEthernetTcp.Checked = lastSelected.Equals("TCP");
            rbnUSB.Checked = lastSelected.Equals("USB");
            rbnSerial.Checked = lastSelected.Equals("RS232");

            // UDP and TCP share one port box but keep separate stored ports, so the box shows the
            // port for the restored mode.
            if (rbnEthernetUdp.Checked) tb_udpPort.EditText = Settings.Default.udpPort;
            else if (rbnEthernetTcp.Checked) tb_udpPort.EditText = Settings.Default.tcpPort;

            // Disposing the worker raises its Disposed handler. If the wait panel is still up,
            // that handler disconnects and mutes errors, so closing during an async ping drops the
            // pending connection.
            this.FormClosing += (object o, FormClosingEventArgs e) =>
            {
                if (_bckWork != null)
                {
                    _bckWork.CancelAsync();
                    _bckWork.Dispose();
                }
            };
        }

        /// <summary>
        /// Show a message and try to disconnect if time out no response.
        /// </summary>
        private void connect_ConnectionError()
        {
            // Disconnects before the modal error is shown. While a ping has muted ShowErrors this
            // does nothing, and GetPingResult calls it again once errors are unmuted.
            if (ShowErrors)
            {
                ErrorDialog err = new ErrorDialog("Connection time out", true);
                connect.Disconnect();
                err.ShowDialog();
            }
        }
        /// <summary>
        /// Lets protocol_dataReceived re-queue itself on the UI thread.
        /// </summary>
        private delegate void protocol_dataReceivedDelegate(string[] data, string type, int kid);

        /// <summary>
        /// Force close at first response.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="type"></param>
        /// <param name="kid"></param>
        private void protocol_dataReceived(string[] data, string type, int kid)
        {
            // Protocol callbacks arrive off the UI thread, and BeginInvoke queues the call without
            // blocking the receiver.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new protocol_dataReceivedDelegate(protocol_dataReceived), data, type, kid);
            }
            else
            {
                Console.WriteLine("DATA " + data[0]);
                // A HANDSHAKE reply closes the dialog; the P2000, PLUMEN and LIGHTWARE protocols
                // are wired to this handler.
                if (type == "HANDSHAKE")
                {
                    this.Close();
                }
            }
        }

        private void btn_connect_Click(object sender, EventArgs e)
        {
            DoConnect();
        }

        /// <summary>
        /// Sequence: drop any earlier connection, save the settings, build the parameters and the
        /// connection, attach the protocol, send an optional wake command, connect, verify, then
        /// run the model check. The settings are saved even when the attempt later fails.
        /// </summary>
        private void DoConnect()
        {
            //Close the connection from the last time it was opened.
            if (connect != null)
                connect.Disconnect();

            //Save last configurations
            saveProperties();

            ConnectionParams parms;

            //create the proper connection parameters and the connection
            if (rbnSerial.Checked || rbnUSB.Checked)
            {
                ConnectionParamSerial sp = new ConnectionParamSerial();

                if (rbnUSB.Checked)
                {
                    // Blocks connecting when only the placeholder is listed.
                    if (cmbUSBPorts.Text == _NOUSB)
                    {
                        ErrorDialog err = new ErrorDialog("No USB devices were found.", true);
                        err.ShowDialog();
                        return;
                    }

                    sp.Port = cmbUSBPorts.Text;
                    sp.connection_type = CONNECTION_TYPE.USB;
                }
                else
                {
                    sp.Port = cmbxSerialPort.Text;
                    // An empty or non-numeric baud text keeps the parameters' default rate.
                    if (int.TryParse(cmbxSerialBaudRate.Text, out int baud))
                        sp.baud = baud;
                    sp.connection_type = CONNECTION_TYPE.COM;
                }

                parms = sp;

                ConnectionSerial cs = new ConnectionSerial();
                // Serial and USB connections always get the error handler, whatever the protocol.
                cs.ConnectionError += new Connection.ConnectionErrorHandler(connect_ConnectionError);
                connect = cs;

                cs.swithToP3k(sp.Port);
            }
            else
            {
                IsUDP = !rbnEthernetTcp.Checked;
                if (IsUDP == true)
                {
                    ConnectionParamsUDP udp = new ConnectionParamsUDP();
                    // getIpValue supplies the address text for parsing.
                    udp.ipAddress = IPAddress.Parse(tb_udpAddress.getIpValue());

                    try
                    {
                        // A non-numeric port falls back to 50000 and is written back into the box;
                        // the TCP branch below falls back to 5000 without touching the box.
                        udp.port = int.Parse(tb_udpPort.EditText);
                    }
                    catch
                    {
                        tb_udpPort.EditText = "50000";
                        udp.port = 50000;
                    }

                    udp.connection_type = CONNECTION_TYPE.ETH_UDP;
                    parms = udp;
                    ConnectionUDP con_udp = new ConnectionUDP();
                    // PK connections get no ConnectionError handler, so connect_ConnectionError is
                    // not wired to them.
                    if (protocol != ProtocolName.PK) con_udp.ConnectionError += new Connection.ConnectionErrorHandler(connect_ConnectionError);
                    connect = con_udp;
                }
                else
                {
                    ConnectionParamsTCP tcp = new ConnectionParamsTCP();
                    tcp.ipAddress = IPAddress.Parse(tb_udpAddress.getIpValue());

                    try
                    {
                        tcp.port = int.Parse(tb_udpPort.EditText);
                    }
                    catch
                    {
                        tcp.port = 5000;
                    }

                    tcp.connection_type = CONNECTION_TYPE.ETH_TCP;
                    parms = tcp;
                    ConnectionTCP con_tcp = new ConnectionTCP();
                    // As with UDP, PK gets no ConnectionError handler here.
                    if (protocol != ProtocolName.PK) con_tcp.ConnectionError += new Connection.ConnectionErrorHandler(connect_ConnectionError);
                    connect = con_tcp;
                }
            }


            //set the protocol of the connection
            switch (protocol)
            {
                // The default case leaves the protocol the new connection object already has.
                case ProtocolName.p3001:
                    connect.protocol = new Protocol3001();
                    break;
                case ProtocolName.p3000:
                    connect.protocol = new Protocol3000(false);
                    break;
                case ProtocolName.VSII:
                    connect.protocol = new ProtocolLuments(ProtocolName.VSII);
                    break;
                case ProtocolName.MV5:
                    connect.protocol = new ProtocolMV5(ProtocolName.MV5);
                    break;
                case ProtocolName.MV5K:
                    connect.protocol = new ProtocolLuments(ProtocolName.MV5K);
                    break;

                case ProtocolName.p2000:
                    Protocol2000 p4 = new Protocol2000();
                    // Subscribing lets a HANDSHAKE reply close the dialog.
                    p4.dataReceived += new Protocol2000.dataReceivedHandler(protocol_dataReceived);
                    connect.protocol = p4;
                    break;
                case ProtocolName.PK:
                    connect.protocol = new ProtocolRFC();
                    // The fixed local port is bound only by a UDP connection.
                    if (connect is ConnectionUDP)
                        ((ConnectionUDP)connect).LocalPort = 11000;
                    break;
                case ProtocolName.PLUMEN:
                    PLumensNative p7 = new PLumensNative(ProtocolName.PLUMEN);
                    p7.dataReceived += new PLumensNative.dataReceivedHandler(protocol_dataReceived);
                    connect.protocol = p7;

                    // The casts rely on rbnSerial meaning the connection and parameters are the
                    // serial types. When the baud selection is hidden, 115200 overrides the
                    // restored baud text.
                    if (rbnSerial.Checked)
                    {
                        ((ConnectionSerial)connect).DataEndByte = 62; //'>'
                        if (serialShowBaudRateSelection == false)
                            ((ConnectionParamSerial)parms).baud = 115200; //default baud rate
                    }

                    break;

                case ProtocolName.LIGHTWARE:
                    PLumensNative p8 = new PLumensNative(ProtocolName.LIGHTWARE);
                    p8.dataReceived += new PLumensNative.dataReceivedHandler(protocol_dataReceived);
                    connect.protocol = p8;

                    // LIGHTWARE over serial always uses 9600, even when the user picked another
                    // rate.
                    if (rbnSerial.Checked)
                    {
                        ((ConnectionSerial)connect).DataEndByte = 62; //'>'
                        ((ConnectionParamSerial)parms).baud = 9600; //default baud rate
                    }

                    break;
                default:
                    break;
            }

            // Must be set before the parameters are handed to the connection.
            parms.hasReceiveThread = true;
            connect.addConnectionParams(parms);

            // Any exception from connecting or pinging is shown as a message, and execution
            // continues to the model check.
            try
            {
                //some switchers need to press a button in order to enter to control mode
                if (protocol == ProtocolName.VSII || protocol == ProtocolName.MV5K)
                {
                    Connection con_temp;
                    // parms_temp refers to the same parameter object as parms, so its baud change
                    // also reaches the main connection. That is why chosenBaud is kept: a serial
                    // choice of 19200 is sent at 9600 and then restored to 19200. For USB the
                    // 115200 stays.
                    ConnectionParams parms_temp = parms;
                    int chosenBaud = rbnSerial.Checked ? ((ConnectionParamSerial)parms).baud : 0;

                    if (rbnSerial.Checked)
                    {
                        con_temp = new ConnectionSerial();
                        ((ConnectionParamSerial)parms_temp).baud = 9600;
                    }
                    else if (rbnUSB.Checked)
                    {
                        con_temp = new ConnectionSerial();
                        ((ConnectionParamSerial)parms_temp).baud = 115200;
                    }
                    else
                    {
                        con_temp = new ConnectionUDP();
                    }

                    con_temp.addConnectionParams(parms_temp);
                    con_temp.Connect();

                    if (rbnSerial.Checked)
                        ((ConnectionSerial)con_temp)._isConnected = true;

                    // Waits 500 ms after opening before the fixed command string is sent on the
                    // temporary link.
                    Thread.Sleep(500);
                    con_temp.Send("Y 0 750 0\r");
                    con_temp.Disconnect();

                    if (rbnSerial.Checked)
                        ((ConnectionParamSerial)parms_temp).baud = chosenBaud; //restores original baud rate
                }

                // PK is accepted as soon as Connect returns, with no ping, login or model check.
                if (protocol == ProtocolName.PK)
                {
                    //sets ok
                    connect.Connect(); //bind connection thread
                    this.DialogResult = DialogResult.OK;
                    return;
                }

                //connect and wait for a response
                connect.Connect();
                if (connect is ConnectionSerial)
                {
                    ((ConnectionSerial)connect)._isConnected = true;
                }

                // Returns at once; the DialogResult is set later by RunWorkerCompleted, so the
                // model check below runs before the ping result is known.
                if (IsPingResultAsync)
                {
                    GetPingResultAsync();
                }
                else if (!doHandShake || GetPingResult())
                {
                    // A login cancelled on a secured device yields Cancel and leaves the
                    // connection closed.
                    if (UpdateSecurityActivated())
                        this.DialogResult = DialogResult.OK;
                    else
                        this.DialogResult = DialogResult.Cancel;
                }
            }
            catch (Exception ex) // Timeout
            {
                MessageDialog.ShowDialog(ex.Message, false);
            }

            //Checks model name, only on a connection that is still open
            if (_expectModelName != string.Empty && connect.isConnected())
            {
                string _modelName = connect.SendCommandWaitResponse("MODEL_NAME", true);
                if (_modelName != string.Empty && !_modelName.Contains(_expectModelName))
                {
                    ErrorDialog error = new ErrorDialog("This program can't control the " + _modelName.Trim() + " device", true);
                    connect.Disconnect();
                    error.ShowDialog();
                    this.DialogResult = DialogResult.None;
                }
            }
        }

        /// <summary>
        /// Returns true if connection went well, at least for P3000 and P3001
        /// </summary>
        /// <returns></returns>
        private bool GetPingResult()
        {
            // Errors are muted so that a failed first ping raises no dialog; a single error is
            // shown at the end if the result is still false.
            bool saveStatus = this.ShowErrors;
            this.ShowErrors = false;

            //sends a ping to get something back
            this.Cursor = Cursors.WaitCursor;
            bool res = connect.ping();

            // For UDP, COM and USB (not TCP), a failed ping is retried once with the connection
            // marked connected and AvoidSwitchToP2KInPing set. That flag stays set on the
            // connection afterwards.
            if (res == false && !connect.AvoidSwitchToP2KInPing &&
                    ((connect.getConnectionParams().connection_type == CONNECTION_TYPE.ETH_UDP
                    || connect.getConnectionParams().connection_type == CONNECTION_TYPE.COM) || connect.getConnectionParams().connection_type == CONNECTION_TYPE.USB))
            {
                connect.SetIsConnected(true);
                Debug.Print("Second attempt");
                connect.AvoidSwitchToP2KInPing = true;
                res = connect.ping();
            }

            this.Cursor = Cursors.Default;
            this.ShowErrors = saveStatus;

            if (!res)
            {
                connect_ConnectionError();
            }
            return res;
        }

        /// <summary>
        /// DoWork runs on a pool thread, so every UI change inside it goes through BeginInvoke. The
        /// captured res is written there and read in RunWorkerCompleted.
        /// </summary>
        private void GetPingResultAsync()
        {
            bool savedShowErrors = this.ShowErrors;
            this.ShowErrors = false;

            bool res = false;

            // The connect button stays disabled while a ping is pending, so the worker disposed
            // here has normally finished; its Disposed handler does nothing once the wait panel is
            // hidden.
            if (_bckWork != null)
            {
                _bckWork.Dispose();
            }
            _bckWork = new BackgroundWorker() { WorkerSupportsCancellation = true };

            //Worker function

            this._bckWork.DoWork += (object o, DoWorkEventArgs e) =>
            {
                this.BeginInvoke(new Action(() => this.Cursor = Cursors.WaitCursor));
                this.pnlWait.BeginInvoke(new Action(() => this.pnlWait.Visible = true));

                pnl_ethernet.BeginInvoke(new Action(() => pnl_ethernet.Enabled = false));
                pnl_serial.BeginInvoke(new Action(() => pnl_serial.Enabled = false));
                pnl_usb.BeginInvoke(new Action(() => pnl_usb.Enabled = false));

                this.btn_connect.BeginInvoke(new Action(() => this.btn_connect.Enabled = false));

                res = connect.ping();
            };

            _bckWork.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs e) =>
            {
                // Restored also after a cancelled ping, whose Disposed handler muted the errors.
                this.ShowErrors = savedShowErrors;

                //Do not continue if connection was cancel
                if (pnlWait.Visible)
                {
                    // pnlWait.Visible is the shared "still waiting" flag. Whichever of the
                    // completion or Disposed handlers runs first hides it, so the other one does
                    // nothing.
                    StopWaiting();
                    if (res)
                    {
                        if (UpdateSecurityActivated())
                            this.DialogResult = DialogResult.OK;
                        else
                            this.DialogResult = DialogResult.Cancel;
                    }
                    else
                    {
                        connect_ConnectionError();
                    }

                }
            };

            this._bckWork.Disposed += (o, e) =>
            {
                //If dialog is close or ping result async cancel successfully
                if (pnlWait.Visible)
                {
                    // Runs when the worker is disposed mid-ping, as on form close: it drops the
                    // connection and mutes errors so the later completion shows nothing.
                    StopWaiting();
                    connect.Disconnect();
                    ShowErrors = false;
                }
            };

            _bckWork.RunWorkerAsync();
        }

        /// <summary>
        /// Restore UI after ping result async.
        /// </summary>
        private void StopWaiting()
        {
            // Undoes each UI change made at the start of DoWork.
            this.Cursor = Cursors.Default;
            this.pnlWait.Visible = false;

            pnl_ethernet.Enabled = true;
            pnl_serial.Enabled = true;
            pnl_usb.Enabled = true;

            this.btn_connect.Enabled = true;
        }

        /// <summary>
        /// If safer is activated, shows log in screen and update param. Returns false if connection should be aborted.
        /// </summary>
        private bool UpdateSecurityActivated()
        {
            // Asks the device through the open connection. A secured device must pass the modal
            // login; cancelling it shows an error, disconnects and returns false.
            securityActivated = connect.isSecure();
            if (securityActivated)
            {
                LogInDialog log = new LogInDialog(connect);
                log.onlyAdmin = onlyAdminIfSecure;
                log.ShowDialog();
                log.BringToFront();
                if (log.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                {
                    ErrorDialog err = new ErrorDialog("Security is activated on this device.", true);
                    // Restores and raises the dialog so the error appears over it after the login
                    // closes.
                    this.WindowState = FormWindowState.Normal;
                    this.BringToFront();
                    this.Focus();
                    err.ShowDialog();
                    connect.Disconnect();
                    return false;
                }
                return true;
            }
            else return true;
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            // The dialog closes before the optional disconnect; without DisposeByCanceling, any
            // open connection is left to the caller.
            this.Close();
            if (DisposeByCanceling && connect != null)
            {
                connect.Disconnect();
                connect = null;
            }
        }

        /// <summary>
        /// Refreshes the list of USB Ports.
        /// </summary>
        private void btnRefreshPorts_Click(object sender, EventArgs e)
        {
            // Repeats the constructor's listing with the current TelvilorDevicesOnly value, and
            // selects the first entry rather than the stored USB port.
            cmbUSBPorts.Items.Clear();
            List<string> items;

            if (TelvilorDevicesOnly)
                items = SerialDevice.GetTelvilorSerialDevices();
            else
                items = SerialDevice.GetGeneralSerialDevices();

            foreach (string dev in items)
            {
                cmbUSBPorts.Items.Add(dev);
            }

            if (cmbUSBPorts.Items.Count == 0)
                cmbUSBPorts.Items.Add(_NOUSB);

            cmbUSBPorts.Text = cmbUSBPorts.Items[0].ToString();
        }

        /// <summary>
        /// Sets factory default IP address and port.
        /// </summary>
        private void btnFactoryDefaultAddress_Click(object sender, EventArgs e)
        {
            // defaultPort wins when set. Otherwise UDP gets 50000 and TCP gets 5000, and with
            // neither radio checked the port box is left as it is.
            tb_udpAddress.EditText = "192.168.1.39";
            if (string.IsNullOrEmpty(this.defaultPort))
            {
                if (rbnEthernetUdp.Checked) tb_udpPort.EditText = "50000";
                else if (rbnEthernetTcp.Checked) tb_udpPort.EditText = "5000";
            }
            else tb_udpPort.EditText = this.defaultPort;
        }

        /// <summary>
        /// Switches between selecting USB/Serial/Ethernet
        /// </summary>
        private void selectionChange_Click(object sender, EventArgs e)
        {
            // The Serial and USB radios sit in separate panels from the Ethernet ones, so Windows
            // Forms does not uncheck them automatically; all four are cleared before the sender is
            // checked. Switching Ethernet mode then replaces any unsaved text in the port box with
            // that mode's stored port.
            rbnEthernetUdp.Checked = false;
            rbnSerial.Checked = false;
            rbnUSB.Checked = false;
            rbnEthernetTcp.Checked = false;
            ((RadioButton)sender).Checked = true;

            if (rbnEthernetUdp.Checked) tb_udpPort.EditText = Settings.Default.udpPort;
            else if (rbnEthernetTcp.Checked) tb_udpPort.EditText = Settings.Default.tcpPort;
        }

        /// <summary>
        /// Saves the last connection settings.
        /// </summary>
        private void saveProperties()
        {
            // isTcp is written here, but the constructor restores the choice from
            // connectionSelected instead.
            Settings.Default.udpAddress = tb_udpAddress.getText();
            Settings.Default.serialPort = cmbxSerialPort.Text;
            Settings.Default.usbPort = cmbUSBPorts.Text;
            Settings.Default.serialBaud = cmbxSerialBaudRate.Text;
            Settings.Default.isTcp = rbnEthernetTcp.Checked;

            // Only the active Ethernet mode's port is saved from the shared port box.
            if (rbnEthernetUdp.Checked)
            {
                Settings.Default.connectionSelected = "UDP";
                Settings.Default.udpPort = tb_udpPort.EditText;
            }
            else if (rbnEthernetTcp.Checked)
            {
                Settings.Default.connectionSelected = "TCP";
                Settings.Default.tcpPort = tb_udpPort.EditText;                
            }
            else if (rbnUSB.Checked)
            {
                Settings.Default.connectionSelected = "USB";
            }
            else
            {
                Settings.Default.connectionSelected = "RS232";
            }

            Settings.Default.Save();
        }

        /// <summary>
        /// Sets default IP address
        /// </summary>
        /// <param name="ip"></param>
        public void setDefaultIP(string ip)
        {
            // Changes only the in-memory setting; the current address box keeps its text, and a
            // dialog constructed later reads the new value.
            Settings.Default.udpAddress = ip;
        }

        private void ConnectionDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void ConnectionDlg_Load(object sender, EventArgs e)
        {
            // Runs after the constructor, so a non-empty defaultPort overrides the stored UDP or
            // TCP port.
            if (!String.IsNullOrEmpty(defaultPort))
                tb_udpPort.EditText = defaultPort;
        }

        private void tb_udpPort_Leave(object sender, EventArgs e)
        {
            try
            {
                // Valid ports are 1 to 65535. The box takes at most 5 digits, so 70000 can be
                // typed and is reverted here. A value that fails to parse reverts without
                // refocusing.
                int number = int.Parse(tb_udpPort.EditText);

                if (number <= 0 || number > 65535)
                {
                    tb_udpPort.EditText = tb_udpPort.OldString;
                    tb_udpPort.Focus();
                }
            }
            catch
            {
                tb_udpPort.EditText = tb_udpPort.OldString;
            }
        }

        string oldBaudrate = "";

        private void cmbxSerialBaudRate_Enter(object sender, EventArgs e)
        {
            // Kept so that cmbxSerialBaudRate_Leave can revert to the value shown on entry.
            oldBaudrate = cmbxSerialBaudRate.Text;
        }

        private void cmbxSerialBaudRate_Leave(object sender, EventArgs e)
        {
            string k = cmbxSerialBaudRate.Text;

            // Only these ten rates are accepted; anything else, including empty text, reverts to
            // the entry value and keeps focus.
            if (k != "600" && k != "1200" && k != "2400" && k != "4800" && k != "9600" && k != "14400"
                && k != "19200" && k != "38400" && k != "56000" && k != "115200")
            {
                cmbxSerialBaudRate.Text = oldBaudrate;
                cmbxSerialBaudRate.Focus();
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape closes the dialog without any disconnect, even when DisposeByCanceling is
            // set.
            if (keyData == Keys.Escape)
            {
                this.Close();
                return true;
            }
            else if (keyData == Keys.Enter)
            {
                // Enter anywhere in the dialog connects, as the Connect button does, so not while
                // an async ping has the button disabled.
                if (btn_connect.Enabled)
                    DoConnect();
                // Returning true consumes Enter, so the focused control does not also handle it.
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
