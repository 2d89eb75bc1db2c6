/*
 * Drives ConnectionDlg, LogInDialog and DeviceDetails against a TestDevice on the loopback
 * address, then checks what the dialogs report, what they store and what the device ends up
 * holding. Each test builds its connection dialog through Dialog, which offers every transport and
 * fills in the address and port. The test then clicks buttons and reads controls and the messages
 * collected in dialogs.Texts. Handlers passed to Dialogs, such as the one LogIn builds, answer the
 * forms that open during a click and return false for forms they do not take.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using KComm.Connections;
using KComm.Protocols;
using KCommDialogs;
using Xunit;
using ZalroNo;
using ZalroNo.KControls;

namespace Tests
{
    public class KCommDialogsTests
    {
        /// <summary>
        /// A connection dialog pointed at the device on this machine, shown as the program shows it.
        /// </summary>
        static ConnectionDlg Dialog(string address, int port, bool tcp = false)
        {
            var dlg = new ConnectionDlg();
            dlg.serialShowBaudRateSelection = true;
            // Every flag of enableConnectionType is true because the tests choose among UDP, TCP,
            // serial and USB on the same dialog.
            dlg.enableConnectionType(true, true, true, true);
            dlg.Show();
            Ui.Click(tcp ? dlg.rbnEthernetTcp : dlg.rbnEthernetUdp);
            dlg.tb_udpAddress.EditText = address;
            dlg.tb_udpPort.EditText = port.ToString();
            return dlg;
        }

        [Fact]
        public void ConnectsOverUdpAndTcpAndKeepsTheSettings()
        {
            Ui.Run(() =>
            {
                using (var device = new TestDevice())
                {
                    // The port comes from the device, so the dialog is pointed at wherever it
                    // listens on this machine.
                    var dlg = Dialog("127.0.0.1", device.Device.UdpPort);
                    Ui.Click(Ui.Button(dlg, "Connect"));
                    Assert.Equal(DialogResult.OK, dlg.DialogResult);
                    Assert.True(dlg.connect is ConnectionUDP && dlg.connect.isConnected());
                    // Protocol3000 puts MODEL_NAME on the wire as MODEL-NAME and files the reply
                    // under the caller's name through callerNames, so the model text comes back
                    // for MODEL_NAME.
                    Assert.Equal("VS-42UHD", dlg.connect.SendCommandWaitResponse("MODEL_NAME", true));
                    dlg.connect.Disconnect();
                    dlg.Close();

                    // A fresh dialog shows the transport, address and port of the last successful
                    // connection, so these settings outlive the dialog that made them.
                    var again = new ConnectionDlg();
                    Assert.True(again.rbnEthernetUdp.Checked);
                    Assert.Equal("127.0.0.1", again.tb_udpAddress.EditText);
                    Assert.Equal(device.Device.UdpPort.ToString(), again.tb_udpPort.EditText);

                    dlg = Dialog("127.0.0.1", device.Device.TcpPort, tcp: true);
                    Ui.Click(Ui.Button(dlg, "Connect"));
                    Assert.Equal(DialogResult.OK, dlg.DialogResult);
                    Assert.True(dlg.connect is ConnectionTCP && dlg.connect.isConnected());
                    dlg.connect.Disconnect();
                    dlg.Close();
                    // After the TCP connection the stored transport is TCP, so each successful
                    // connect replaces the saved choice.
                    Assert.True(new ConnectionDlg().rbnEthernetTcp.Checked);
                }
            });
        }

        [Fact]
        public void ConnectsOverSerialAndUsb()
        {
            Ui.Run(() =>
            {
                // Random.Next excludes its upper bound, so the link name runs from /dev/ttyUSB40
                // to /dev/ttyUSB98.
                var link = "/dev/ttyUSB" + new Random().Next(40, 99);
                using (var device = new TestDevice(link))
                {
                    var dlg = Dialog("127.0.0.1", 1);
                    // Emptying the list first means the link can only be there if Refresh Ports
                    // found it again.
                    dlg.cmbUSBPorts.Items.Clear();
                    Ui.Click(Ui.Button(dlg, "Refresh Ports"));
                    Assert.Contains(link, dlg.cmbUSBPorts.Items.Cast<string>());
                    Ui.Click(dlg.rbnUSB);
                    dlg.cmbUSBPorts.Text = link;
                    Ui.Click(Ui.Button(dlg, "Connect"));
                    Assert.Equal(DialogResult.OK, dlg.DialogResult);
                    Assert.True(dlg.connect is ConnectionSerial && dlg.connect.isConnected());
                    // SERIAL_NUMBER goes through the same '_' to '-' mapping and back as
                    // MODEL_NAME, here over the serial link.
                    Assert.Equal("34567890", dlg.connect.SendCommandWaitResponse("SERIAL_NUMBER", true));
                    dlg.connect.Disconnect();
                    dlg.Close();

                    // A list of baud rates without the saved one leaves no rate chosen.
                    dlg = Dialog("127.0.0.1", 1);
                    // 57600 is the only rate offered, yet the connect still succeeds and the
                    // parameters report the COM connection type.
                    dlg.setBaudRatesList(new[] { "57600" });
                    Ui.Click(dlg.rbnSerial);
                    dlg.cmbxSerialPort.Text = link;
                    Ui.Click(Ui.Button(dlg, "Connect"));
                    Assert.Equal(DialogResult.OK, dlg.DialogResult);
                    Assert.Equal(KComm.Parameters.CONNECTION_TYPE.COM, dlg.connect.getConnectionParams().connection_type);
                    dlg.connect.Disconnect();
                    dlg.Close();
                }
            });
        }

        [Fact]
        public void ChecksOfTheDialog()
        {
            Ui.Run(() =>
            {
                using (var device = new TestDevice())
                using (var dialogs = new Dialogs())
                {
                    // A port out of range reverts; Default sets the factory address and port.
                    var dlg = Dialog("127.0.0.1", 50000);
                    // 70000 is above 65535, the largest port number, so the typed text is refused
                    // and the previous 50000 is shown again.
                    Ui.Type(dlg.tb_udpPort, "70000");
                    Assert.Equal("50000", dlg.tb_udpPort.EditText);
                    Ui.Click(Ui.Button(dlg, "Default"));
                    Assert.Equal("192.168.1.39", dlg.tb_udpAddress.EditText);

                    // A baud rate outside the accepted ones reverts.
                    dlg.setBaudRatesList(new[] { "9600", "57600" });
                    var baud = KUploadTests.Find<ComboBox>(dlg, "cmbxSerialBaudRate");
                    baud.SelectedIndex = 0;
                    // The rate selected on entering (index 0, 9600) is the one left after leaving
                    // with index 1 selected.
                    Ui.Raise(baud, "OnEnter", EventArgs.Empty);
                    baud.SelectedIndex = 1;
                    Ui.Raise(baud, "OnLeave", EventArgs.Empty);
                    Assert.Equal("9600", baud.Text);

                    // Nothing answers.
                    var silent = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                    dlg.tb_udpAddress.EditText = "127.0.0.1";
                    // Binding to port 0 lets the system pick a free port; the socket receives but
                    // never replies, so the connect ends in the time out message.
                    dlg.tb_udpPort.EditText = ((IPEndPoint)silent.Client.LocalEndPoint).Port.ToString();
                    Ui.Click(Ui.Button(dlg, "Connect"));
                    silent.Close();
                    Assert.Contains("Connection time out", dialogs.Texts);
                    Assert.NotEqual(DialogResult.OK, dlg.DialogResult);
                    dlg.Close();

                    // The device is not the expected model.
                    dlg = Dialog("127.0.0.1", device.Device.UdpPort);
                    // The device reports VS-42UHD, so expecting VP-440 gives the refusal message
                    // and leaves DialogResult at None.
                    dlg.SetExpectModelName("VP-440");
                    Ui.Click(Ui.Button(dlg, "Connect"));
                    Assert.Contains("This program can't control the VS-42UHD device", dialogs.Texts);
                    Assert.Equal(DialogResult.None, dlg.DialogResult);
                    dlg.Close();

                    // A protocol the caller sets reaches its class; Protocol 2000 closes on the handshake.
                    dlg = Dialog("127.0.0.1", device.Device.UdpPort);
                    // ProtocolName picks the class the connection uses; p2000 gives Protocol2000,
                    // whose OnHandshake raises dataReceived with the type HANDSHAKE.
                    dlg.ProtocolName = ProtocolName.p2000;
                    Ui.Click(Ui.Button(dlg, "Connect"));
                    Assert.IsType<Protocol2000>(dlg.connect.protocol);
                    // The dialog is already hidden here, so only the connection is closed.
                    Assert.False(dlg.Visible);
                    dlg.connect.Disconnect();

                    // The asynchronous ping shows its wait panel until the device answers.
                    dlg = Dialog("127.0.0.1", device.Device.UdpPort);
                    dlg.IsPingResultAsync = true;
                    Ui.Click(Ui.Button(dlg, "Connect"));
                    // With IsPingResultAsync the result is polled instead of being read right
                    // after the click.
                    Ui.WaitFor(() => dlg.DialogResult == DialogResult.OK);
                    Assert.Equal(DialogResult.OK, dlg.DialogResult);
                    // pnlWait is looked up by name among all child controls and must be hidden
                    // once the answer came.
                    Assert.False(Ui.All(dlg).First(c => c.Name == "pnlWait").Visible);
                    dlg.connect.Disconnect();
                    dlg.Close();

                    // Enter while the asynchronous ping waits does not connect again, and the time
                    // out is then said.
                    silent = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                    dlg = Dialog("127.0.0.1", ((IPEndPoint)silent.Client.LocalEndPoint).Port);
                    dlg.IsPingResultAsync = true;
                    Ui.Click(Ui.Button(dlg, "Connect"));
                    var pinged = dlg.connect;
                    // Waiting until Connect is disabled makes the Enter below arrive while the
                    // ping is still waiting.
                    Ui.WaitFor(() => !Ui.Button(dlg, "Connect").Enabled);
                    // ProcessCmdKey is protected, so reflection calls it with an empty Message and
                    // Keys.Enter, the way a key press would reach it.
                    typeof(ConnectionDlg).GetMethod("ProcessCmdKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(dlg, new object[] { new Message(), Keys.Enter });
                    // Assert.Same proves the dialog still holds the connection from the first
                    // click and made no new one.
                    Assert.Same(pinged, dlg.connect);
                    // dialogs.Texts already holds one time out from the silent socket earlier in
                    // this test, so a count of two means this ping timed out once and Enter added
                    // none.
                    Ui.WaitFor(() => dialogs.Texts.Count(t => t == "Connection time out") == 2);
                    silent.Close();
                    Assert.Equal(2, dialogs.Texts.Count(t => t == "Connection time out"));
                    dlg.Close();

                    // Protocol PK over TCP connects without waiting for an answer.
                    dlg = Dialog("127.0.0.1", device.Device.TcpPort, tcp: true);
                    // PK gives ProtocolRFC, which keeps the Protocol 3000 framing with K-NET
                    // addressing off.
                    dlg.ProtocolName = ProtocolName.PK;
                    Ui.Click(Ui.Button(dlg, "Connect"));
                    Assert.Equal(DialogResult.OK, dlg.DialogResult);
                    Assert.IsType<ProtocolRFC>(dlg.connect.protocol);
                    dlg.connect.Disconnect();
                    dlg.Close();
                }
            });
        }

        [Fact]
        public void NoUsbDeviceIsSaid()
        {
            Ui.Run(() =>
            {
                using (var dialogs = new Dialogs())
                {
                    // Port 1 is never used because USB is chosen below.
                    var dlg = Dialog("127.0.0.1", 1);
                    Ui.Click(dlg.rbnUSB);
                    dlg.cmbUSBPorts.Items.Clear();
                    // The list holds only the placeholder, and the Equal against a one-item array
                    // proves the no-devices message is the only text shown.
                    dlg.cmbUSBPorts.Items.Add("NO USB DEVICES");
                    dlg.cmbUSBPorts.Text = "NO USB DEVICES";
                    Ui.Click(Ui.Button(dlg, "Connect"));
                    Assert.Equal(new[] { "No USB devices were found." }, dialogs.Texts);
                    dlg.Close();
                }
            });
        }

        /// <summary>
        /// Answers the login dialog with each password in turn, then with Cancel.
        /// </summary>
        static Func<Form, bool> LogIn(params string[] passwords)
        {
            // The queue is shared by every call of the returned handler, so each LogInDialog shown
            // takes the next password.
            var left = new Queue<string>(passwords);
            return form =>
            {
                if (!(form is LogInDialog))
                    return false;
                if (left.Count == 0)
                {
                    // Once the passwords run out, Cancel ends the login instead of leaving the
                    // dialog waiting.
                    Ui.Click(Ui.Button(form, "Cancel"));
                    return true;
                }
                // The password box is the TextBox whose PasswordChar is '*'.
                Ui.All(form).OfType<TextBox>().First(t => t.PasswordChar == '*').Text = left.Dequeue();
                Ui.Click(Ui.Button(form, "OK"));
                // A refused password leaves the dialog visible, so the result tells whether this
                // password closed it.
                return !form.Visible;
            };
        }

        [Fact]
        public void SecuredDeviceAsksForTheLogin()
        {
            Ui.Run(() =>
            {
                using (var device = new TestDevice(secure: true))
                {
                    // "wrong" is refused and "admin" accepted, giving LOGIN_NORMAL, the
                    // full-rights login.
                    using (var dialogs = new Dialogs(LogIn("wrong", "admin")))
                    {
                        var dlg = Dialog("127.0.0.1", device.Device.UdpPort);
                        Ui.Click(Ui.Button(dlg, "Connect"));
                        Assert.Equal(DialogResult.OK, dlg.DialogResult);
                        Assert.True(dlg.securityActivated);
                        Assert.Equal(Protocol.LOGIN.LOGIN_NORMAL, dlg.connect.protocol.loginType);
                        dlg.connect.Disconnect();
                        dlg.Close();
                    }

                    // "user" gives LOGIN_USER, which may only read; with onlyAdminIfSecure set the
                    // dialog refuses it, ends with Cancel and drops the connection.
                    using (var dialogs = new Dialogs(LogIn("user")))
                    {
                        var dlg = Dialog("127.0.0.1", device.Device.UdpPort);
                        dlg.onlyAdminIfSecure = true;
                        Ui.Click(Ui.Button(dlg, "Connect"));
                        Assert.Equal(DialogResult.Cancel, dlg.DialogResult);
                        Assert.Contains("Security is activated on this device.", dialogs.Texts);
                        Assert.False(dlg.connect.isConnected());
                        dlg.Close();
                    }
                }
            });
        }

        [Fact]
        public void DeviceDetailsShowAndSetTheDevicesValues()
        {
            Ui.Run(() =>
            {
                using (var device = new TestDevice())
                using (var dialogs = new Dialogs())
                {
                    // device.Udp() opens a connection without the connection dialog, which is
                    // handed straight to DeviceDetails.
                    var connection = device.Udp();
                    var details = new DeviceDetails();
                    details.SetConnection(connection);
                    details.SetEditable(true);
                    details.SetGroupIdsToPresent(new List<string> { "Unit Info", "Connectivity" });
                    details.Show();
                    // The edits appear only after the details are read, so the test waits until at
                    // least one KEdit exists.
                    Ui.WaitFor(() => Ui.All(details).OfType<KEdit>().Any());
                    // Each edit's Tag holds its DeviceDetail and the dictionary keys edits by the
                    // detail's Name; ToDictionary throws if two details share a name.
                    var edits = Ui.All(details).OfType<KEdit>().ToDictionary(e => ((DeviceDetail)e.Tag).Name);
                    Assert.Equal("VS-42UHD", edits["Model"].EditText);
                    // Model stays read only even though SetEditable(true) was called.
                    Assert.False(edits["Model"].Enabled);

                    Ui.Type(edits["Unit Name"], "Lab-7");
                    // A detail's Set button is the control after its edit in tab order, found with
                    // GetNextControl going forward.
                    var set = (KButton)edits["Unit Name"].Parent.GetNextControl(edits["Unit Name"], true);
                    Assert.True(set.Enabled);
                    Ui.Click(set);
                    Assert.Equal("Lab-7", device.Device.State.UnitName);
                    Assert.Contains("Change set successfully.", dialogs.Texts);

                    // 300 is above 255, so the text is not a valid mask address.
                    Ui.Type(edits["Mask"], "255.255.300.0");
                    Ui.Click(edits["Mask"].Parent.GetNextControl(edits["Mask"], true));
                    Assert.Contains("Illegal Mask Address.", dialogs.Texts);

                    Ui.Type(edits["IP Address"], "10.0.0.9");
                    Ui.Click(edits["IP Address"].Parent.GetNextControl(edits["IP Address"], true));
                    Assert.Equal("10.0.0.9", device.Device.State.Ip);
                    Assert.Contains("Please reconnect to device with new settings.", dialogs.Texts);

                    var dhcp = Ui.All(details).OfType<CheckBox>().Single();
                    // DoEvents lets the work the click started finish before the device state and
                    // the Gateway edit are checked.
                    Ui.Click(dhcp);
                    Application.DoEvents();
                    Assert.True(device.Device.State.Dhcp);
                    // With DHCP on, the gateway can no longer be edited.
                    Assert.False(edits["Gateway"].Enabled);
                    details.Close();
                    connection.Disconnect();
                }
            });
        }
    }
}
