/*
 * Runs kUploadMain the way Start shows it against a TestDevice, and checks what its controls show
 * and what the device holds after connecting, editing, saving, logging and closing. Controls are
 * found by name through Find. Each connection goes through a ConnectionDlg that ConnectTo fills in
 * for the chosen transport, and any other form is passed on to a further handler. btn_connect
 * connects, and clicked again it disconnects; most tests end with that second click before closing
 * the window.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using KComm;
using KCommDialogs;
using kUpload;
using Xunit;
using ZalroNo;
using ZalroNo.KControls;

namespace Tests
{
    public class KUploadTests
    {
        public static T Find<T>(Control form, string name) where T : Control
        {
            // First throws InvalidOperationException when no control has the name, and the cast
            // throws when the match is of another type; when names repeat, the first match wins.
            return (T)Ui.All(form).First(c => c.Name == name);
        }

        /// <summary>
        /// Answers the connection dialog: the transport chosen, pointed at the device on this machine.
        /// </summary>
        public static Func<Form, bool> ConnectTo(TestDevice device, string transport = "UDP", Func<Form, bool> other = null)
        {
            return form =>
            {
                // Forms other than ConnectionDlg go to other, or are declined when none is given.
                var dlg = form as ConnectionDlg;
                if (dlg == null)
                    return other != null && other(form);
                // USB and RS232 both use device.SerialPort, typed into the USB list or the serial
                // box; any other transport text but TCP means UDP.
                if (transport == "USB" || transport == "RS232")
                {
                    Ui.Click(transport == "USB" ? dlg.rbnUSB : dlg.rbnSerial);
                    if (transport == "USB")
                        dlg.cmbUSBPorts.Text = device.SerialPort;
                    else
                        dlg.cmbxSerialPort.Text = device.SerialPort;
                }
                else
                {
                    Ui.Click(transport == "TCP" ? dlg.rbnEthernetTcp : dlg.rbnEthernetUdp);
                    dlg.tb_udpAddress.EditText = "127.0.0.1";
                    // The port follows the transport: TcpPort for TCP, UdpPort otherwise.
                    dlg.tb_udpPort.EditText = (transport == "TCP" ? device.Device.TcpPort : device.Device.UdpPort).ToString();
                }
                Ui.Click(Ui.Button(dlg, "Connect"));
                // Returns true once Connect is clicked, whatever the connect result.
                return true;
            };
        }

        /// <summary>
        /// The main window as Program.Main creates it, shown.
        /// </summary>
        public static kUploadMain Start()
        {
            var main = new kUploadMain();
            main.Show();
            // DoEvents lets the new window handle its pending messages before the test reads its
            // controls.
            Application.DoEvents();
            return main;
        }

        [Fact]
        public void StartsConnectsOverEachTransportAndDisconnects()
        {
            Ui.Run(() =>
            {
                var link = "/dev/ttyUSB" + new Random().Next(40, 99);
                using (var device = new TestDevice(link))
                {
                    var main = Start();
                    Assert.Equal("K-UPLOAD", main.Text);
                    Assert.Equal("Not connected", Find<Label>(main, "lb_connection").Text);
                    // Until a device is connected the unit name cannot be edited.
                    Assert.False(Find<KEdit>(main, "ed_unitname").ControlEnable);

                    foreach (var transport in new[] { "UDP", "TCP", "RS232", "USB" })
                    {
                        // The Dialogs instance is disposed right after the click, so each
                        // transport gets its own ConnectTo handler.
                        using (new Dialogs(ConnectTo(device, transport)))
                            Ui.Click(Find<KButton>(main, "btn_connect"));
                        // Ethernet transports show the loopback address and serial ones the link,
                        // for example "USB on /dev/ttyUSB57".
                        var where = transport == "UDP" || transport == "TCP" ? "127.0.0.1" : link;
                        Assert.Equal(transport + " on " + where, Find<Label>(main, "lb_connection").Text);
                        Assert.Equal("VS-42UHD", Find<KEdit>(main, "ed_unitmodel").EditText);
                        Assert.Equal("Room-1", Find<KEdit>(main, "ed_unitname").EditText);
                        // The machine number is shown with two digits, 1 as "01".
                        Assert.Equal("01", Find<KEdit>(main, "ed_kid").EditText);
                        // ed_udp_local shows the device's UDP port on every transport, including
                        // serial and USB.
                        Assert.Equal(device.Device.UdpPort.ToString(), Find<KEdit>(main, "ed_udp_local").EditText);
                        Assert.Equal("192.168.1.254", Find<KEditIp>(main, "ed_gateway").EditText);
                        Assert.Equal("1.10", Find<KEdit>(main, "ed_version").EditText);
                        Assert.True(Find<KEdit>(main, "ed_unitname").ControlEnable);

                        // The second click disconnects, empties the values and locks the fields
                        // again.
                        Ui.Click(Find<KButton>(main, "btn_connect"));
                        Assert.Equal("Not connected", Find<Label>(main, "lb_connection").Text);
                        Assert.Equal("", Find<KEdit>(main, "ed_unitmodel").EditText);
                        Assert.False(Find<KEdit>(main, "ed_unitname").ControlEnable);
                    }
                    main.Close();
                }
            });
        }

        [Fact]
        public void UserLoginShowsTheAdminOnlyNotice()
        {
            Ui.Run(() =>
            {
                using (var device = new TestDevice(secure: true))
                {
                    var main = Start();
                    // The handler logs in as user with password user, which the secured device
                    // grants as LOGIN_USER, a read-only login.
                    Func<Form, bool> login = form =>
                    {
                        if (!(form is LogInDialog))
                            return false;
                        Find<KEdit>(form, "edUser").EditText = "user";
                        Find<TextBox>(form, "tbPassword").Text = "user";
                        Ui.Click(Ui.Button(form, "OK"));
                        return true;
                    };
                    using (new Dialogs(ConnectTo(device, "UDP", login)))
                        Ui.Click(Find<KButton>(main, "btn_connect"));
                    // The read-only login shows lb_adminuser and keeps the fields locked.
                    Assert.True(Find<Label>(main, "lb_adminuser").Visible);
                    Assert.False(Find<KEdit>(main, "ed_unitname").ControlEnable);
                    Ui.Click(Find<KButton>(main, "btn_connect"));
                    main.Close();
                }
            });
        }

        [Fact]
        public void SaveChecksAndSendsTheChangesAndCancelReadsThemBack()
        {
            Ui.Run(() =>
            {
                using (var device = new TestDevice())
                using (var dialogs = new Dialogs(ConnectTo(device)))
                {
                    var main = Start();
                    Ui.Click(Find<KButton>(main, "btn_connect"));

                    // A unit name starting with '-' shows the error icon at once, and Save refuses
                    // it with a message, so the device keeps Room-1.
                    Ui.Type(Find<KEdit>(main, "ed_unitname"), "-bad");
                    Assert.True(Find<PictureBox>(main, "pb_unitName_error").Visible);
                    Ui.Click(Find<KButton>(main, "btn_save"));
                    Assert.Contains("Unit Name can not start with character ' - '", dialogs.Texts.Last());
                    Assert.Equal("Room-1", device.Device.State.UnitName);

                    // Cancel reads the device's values back, which restores Room-1 and hides the
                    // icon.
                    Ui.Click(Find<KButton>(main, "btn_cancel"));
                    Assert.Equal("Room-1", Find<KEdit>(main, "ed_unitname").EditText);
                    Assert.False(Find<PictureBox>(main, "pb_unitName_error").Visible);

                    Ui.Type(Find<KEdit>(main, "ed_unitname"), "Studio-3");
                    Ui.Type(Find<KEditIp>(main, "ed_ipaddress"), "10.0.0.20");
                    Ui.Type(Find<KEditIp>(main, "ed_gateway"), "10.0.0.1");
                    Ui.Type(Find<KEditIp>(main, "ed_netmask"), "255.255.0.0");
                    Ui.Type(Find<KEdit>(main, "ed_tcp_local"), "5005");
                    // "07" typed as the machine number reaches the device as 7.
                    Ui.Type(Find<KEdit>(main, "ed_kid"), "07");
                    Ui.Click(Find<KButton>(main, "btn_save"));
                    // The machine number and TCP port land after the save returns, so the test
                    // waits for both before checking the rest.
                    Ui.WaitFor(() => Find<KEdit>(main, "ed_kid").EditText == "07" && device.Device.State.TcpPort == 5005);
                    Assert.Equal("Studio-3", device.Device.State.UnitName);
                    Assert.Equal("10.0.0.20", device.Device.State.Ip);
                    Assert.Equal("10.0.0.1", device.Device.State.Gateway);
                    Assert.Equal("255.255.0.0", device.Device.State.Mask);
                    Assert.Equal(5005, device.Device.State.TcpPort);
                    Assert.Equal(7, device.Device.State.MachineNumber);
                    Ui.Click(Find<KButton>(main, "btn_connect"));
                    main.Close();
                }
            });
        }

        [Fact]
        public void ValidationRules()
        {
            Ui.Run(() =>
            {
                using (var device = new TestDevice())
                using (var dialogs = new Dialogs(ConnectTo(device)))
                {
                    var main = Start();
                    Ui.Click(Find<KButton>(main, "btn_connect"));
                    Func<string, bool> shown = name => Find<PictureBox>(main, name).Visible;
                    Action<string, string> set = (name, value) => Ui.Type(Find<KEdit>(main, name), value);

                    set("ed_unitname", "abcdefghijklmno");
                    // Fifteen letters are too long, a trailing '-' is refused as a leading one is,
                    // and "Name_1" passes.
                    Assert.True(shown("pb_unitName_error"));
                    set("ed_unitname", "name-");
                    Assert.True(shown("pb_unitName_error"));
                    set("ed_unitname", "Name_1");
                    Assert.False(shown("pb_unitName_error"));

                    set("ed_udp_local", "70000");
                    // 70000 is above 65535, and an empty port is flagged too.
                    Assert.True(shown("pb_udp_error"));
                    set("ed_udp_local", "");
                    Assert.True(shown("pb_udp_error"));
                    set("ed_udp_local", "50000");
                    set("ed_kid", "100");
                    // 100 is flagged, 99 passes and an empty number is flagged.
                    Assert.True(shown("pb_knet_error"));
                    set("ed_kid", "");
                    Assert.True(shown("pb_knet_error"));
                    set("ed_kid", "99");
                    // Both icons are checked together once valid values are in place.
                    Assert.False(shown("pb_knet_error") || shown("pb_udp_error"));

                    set("ed_ipaddress", "127.0.0.1");
                    main.ValidateFields(false);
                    Assert.True(shown("pbIpError"));
                    set("ed_ipaddress", "224.1.1.1");
                    main.ValidateFields(false);
                    Assert.True(shown("pbIpError"));
                    set("ed_ipaddress", "192.168.1.39");
                    main.ValidateFields(false);
                    set("ed_gateway", "192.168.1.255");
                    main.ValidateFields(false);
                    Assert.True(shown("pbGatewayError"));
                    set("ed_gateway", "255.255.255.0");
                    main.ValidateFields(false);
                    Assert.True(shown("pbGatewayError"));
                    set("ed_gateway", "192.168.1.254");
                    main.ValidateFields(false);
                    set("ed_netmask", "255.0.255.0");
                    main.ValidateFields(false);
                    Assert.True(shown("pbMaskError"));
                    set("ed_netmask", "0.0.0.0");
                    main.ValidateFields(false);
                    Assert.True(shown("pbMaskError"));
                    set("ed_netmask", "255.255.255.0");
                    main.ValidateFields(false);
                    // With every field valid, ValidateFields(true) returns true.
                    Assert.True(main.ValidateFields(true));
                    Ui.Click(Find<KButton>(main, "btn_connect"));
                    main.Close();
                }
            });
        }

        static void ClickMenu(Form main, string text)
        {
            // Only items one level below the strip's top items are searched, and Cast throws if a
            // top item is not a ToolStripMenuItem.
            var strip = Find<KMenuStrip>(main, "kMenuStrip1");
            var item = strip.Items.Cast<ToolStripMenuItem>().SelectMany(i => i.DropDownItems.OfType<ToolStripMenuItem>()).First(i => i.Text == text);
            item.PerformClick();
            Application.DoEvents();
        }

        [Fact]
        public void LogFileIsWrittenClearedAndDeleted()
        {
            Ui.Run(() =>
            {
                using (var device = new TestDevice())
                using (var dialogs = new Dialogs(ConnectTo(device)))
                {
                    var main = Start();
                    // A new GUID in the name keeps each run's log file apart in the temp folder.
                    var log = Path.Combine(Path.GetTempPath(), "log_" + Guid.NewGuid().ToString("N") + ".txt");
                    // LogFilePath is set before the box is checked, and lblLogPath then shows that
                    // path.
                    Utils.LogFilePath = log;
                    Find<CheckBox>(main, "cb_logfile").Checked = true;
                    Assert.True(Find<Panel>(main, "pnlLogPath").Visible);
                    Assert.Equal(log, Find<LinkLabel>(main, "lblLogPath").Text);
                    Ui.Click(Find<KButton>(main, "btn_connect"));
                    // Utils.Log writes the time, the direction and the line with \r and \n
                    // escaped, so the reply to MODEL_NAME, sent with '_' as '-', shows up as "RX
                    // ~01@MODEL-NAME VS-42UHD".
                    Assert.Contains("RX ~01@MODEL-NAME VS-42UHD", File.ReadAllText(log));

                    var clear = Find<LinkLabel>(main, "lblClearLog");
                    // The clear link's handler is run through OnLinkClicked with the label's first
                    // link, and the file must be gone afterwards.
                    Ui.Raise(clear, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(clear.Links[0]));
                    Assert.False(File.Exists(log));

                    // Cancel reads the values back from the device; that traffic is logged and
                    // File.AppendAllText creates the file again.
                    Ui.Click(Find<KButton>(main, "btn_cancel"));
                    Assert.True(File.Exists(log));
                    ClickMenu(main, "Delete Log File");
                    Assert.False(File.Exists(log));
                    // Logging is turned off before the disconnect.
                    Find<CheckBox>(main, "cb_logfile").Checked = false;
                    Ui.Click(Find<KButton>(main, "btn_connect"));
                    main.Close();
                }
            });
        }

        [Fact]
        public void HelpShowsAboutAndTheUpdateCheck()
        {
            Ui.Run(() =>
            {
                string about = null, update = null;
                // The handler records the label texts and closes About or the update dialog, and
                // declines every other form.
                Func<Form, bool> answer = form =>
                {
                    if (form is About)
                        about = string.Join("|", Ui.All(form).OfType<Label>().Select(l => l.Text));
                    else if (form is ZalroNo.Publish.AppVersionUpdaterDialog)
                        update = Ui.All(form).OfType<Label>().First().Text;
                    else
                        return false;
                    form.Close();
                    return true;
                };
                using (new Dialogs(answer))
                {
                    var main = Start();
                    ClickMenu(main, "About K-UPLOAD");
                    // About's labels, joined by '|', start with the title, the version and the
                    // release date label.
                    Assert.StartsWith("K-UPLOAD|Version 1.0.0|Release date ", about);
                    ClickMenu(main, "Check for updates");
                    // Only that the update dialog showed a label is checked, not what the label
                    // says.
                    Assert.NotNull(update);
                    main.Close();
                }
            });
        }

        [Fact]
        public void ClosingWithUnsavedChangesAsks()
        {
            Ui.Run(() =>
            {
                using (var device = new TestDevice())
                {
                    string answer = "Cancel";
                    int asked = 0;
                    Func<Form, bool> box = form =>
                    {
                        // '&' marks a mnemonic in button text, so it is removed before comparing
                        // with answer.
                        var button = Ui.All(form).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == answer);
                        if (button == null)
                            return false;
                        asked++;
                        button.PerformClick();
                        return true;
                    };
                    using (new Dialogs(ConnectTo(device, "UDP", box)))
                    {
                        var main = Start();
                        Ui.Click(Find<KButton>(main, "btn_connect"));
                        Ui.Type(Find<KEdit>(main, "ed_unitname"), "Changed");
                        // With an unsaved unit name, Cancel in the question keeps the window open.
                        Ui.Click(Find<KButton>(main, "btn_exit"));
                        Assert.Equal(1, asked);
                        Assert.True(main.Visible);

                        // Answering No closes the window without saving, so the device keeps
                        // Room-1.
                        answer = "No";
                        ClickMenu(main, "Exit");
                        Assert.Equal(2, asked);
                        Assert.False(main.Visible);
                        Assert.Equal("Room-1", device.Device.State.UnitName);
                    }
                }
            });
        }
    }
}
