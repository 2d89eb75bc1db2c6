/*
 * Drives the upload user interface end to end against a TestDevice on the loopback address. It
 * exercises both the KUpload main window, through KUploadTests' helpers, and FirmwareUpdate with
 * its kUpdateControl on a UDP connection of its own. Every packet comes from
 * PacketReadTests.MakePacket, varied by its models, an adjust of the parameter set, or a CRC
 * offset. Each body runs through Ui.Run on the shared STA thread. A Dialogs instance answers the
 * modal dialogs and collects their texts, and the assertions check those texts along with the
 * device's state.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using kPacketRead;
using kUpload;
using KUploadBase;
using Xunit;
using ZalroNo;
using ZalroNo.KControls;

namespace Tests
{
    public class UploadTests
    {
        /// <summary>
        /// Each byte is i*7 truncated to a byte, so i = 40 gives 280 and therefore 24; the 300
        /// bytes exceed the UDP packet size of 64 that MakePacket sets.
        /// </summary>
        static readonly byte[] Firmware = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();

        /// <summary>
        /// Every call writes a password-protected .kpt with loose model matching into a new
        /// directory, and passes adjust and crcChange straight through.
        /// </summary>
        static string Packet(string models = "VS-42UHD", Action<AdvancedParamSet> adjust = null, int crcChange = 0)
        {
            var dir = Path.Combine(Path.GetTempPath(), "upload_" + Guid.NewGuid().ToString("N"));
            return PacketReadTests.MakePacket(dir, ".kpt", models, Firmware, false, adjust, crcChange);
        }

        /// <summary>
        /// A one-second acknowledgment timeout with a single retry keeps the time spent on a silent
        /// device short compared with WaitFor's limit.
        /// </summary>
        static void Fast(AdvancedParamSet set)
        {
            set.UdpParam.AcknowledgmentTimeOutInSec = 1;
            set.UdpParam.RetryNum = 1;
        }

        [Fact]
        public void KUploadUploadsThePacketAndReadsTheVersionAgain()
        {
            Ui.Run(() =>
            {
                using (var device = new TestDevice())
                using (var dialogs = new Dialogs(KUploadTests.ConnectTo(device)))
                {
                    var main = KUploadTests.Start();
                    Ui.Click(KUploadTests.Find<KButton>(main, "btn_connect"));
                    var upload = KUploadTests.Find<KUpdateControlBase>(main, "kUpdateControl1");

                    // The packet names models other than the connected VS-42UHD, so OpenPacket
                    // refuses it and the reason is shown as a dialog.
                    Assert.False(upload.OpenPacket(Packet("VP-440 VP-441")));
                    Assert.Contains("This packet is for VP-440 VP-441.\r\nIt can't be uploaded to the connected VS-42UHD.", dialogs.Texts);

                    // A file that is not a packet is refused.
                    var notPacket = Path.GetTempFileName();
                    // GetTempFileName creates an empty file, which cannot be read as a packet.
                    Assert.False(upload.OpenPacket(notPacket));
                    Assert.Contains("The packet " + Path.GetFileName(notPacket) + " can't be read.", dialogs.Texts);

                    Assert.True(upload.OpenPacket(Packet()));
                    Assert.True(KUploadTests.Find<KButton>(upload, "btn_upload").ButtonEnabled);
                    Ui.Click(KUploadTests.Find<KButton>(upload, "btn_upload"));
                    // The upload is still in process right after Click returns, so it runs on its
                    // own. The wait that follows needs both the end of the upload and the version
                    // being read again into ed_version.
                    Assert.True(upload.inProcess);
                    Ui.WaitFor(() => !upload.inProcess && KUploadTests.Find<KEdit>(main, "ed_version").EditText == "2.01");
                    Assert.Equal("2.01", device.Device.State.Version);
                    Assert.Equal("2.01", KUploadTests.Find<KEdit>(main, "ed_version").EditText);

                    // A file that does not match its CRC is not sent; the main window then disconnects.
                    Assert.True(upload.OpenPacket(Packet(crcChange: 1)));
                    Ui.Click(KUploadTests.Find<KButton>(upload, "btn_upload"));
                    Ui.WaitFor(() => !upload.inProcess);
                    // The dialog text is awaited separately, so it is not missed if the dialog
                    // opens after inProcess drops.
                    Ui.WaitFor(() => dialogs.Texts.Contains("The file main.kfw does not match its CRC."));
                    Assert.Contains("The file main.kfw does not match its CRC.", dialogs.Texts);
                    Assert.Equal("Not connected", KUploadTests.Find<Label>(main, "lb_connection").Text);
                    main.Close();
                }
            });
        }

        /// <summary>
        /// FirmwareUpdate as another program uses it, over a connection of its own.
        /// </summary>
        static FirmwareUpdate Firmware_Update(TestDevice device, out kUpdateControl control)
        {
            // The form uses its own UDP connection with a receive thread, and it is shown
            // modelessly so the test keeps running.
            var connection = device.Udp();
            var form = new FirmwareUpdate("VS-42UHD");
            form.ShowStatusMessages = true;
            form.setConnection(connection);
            form.Show();
            control = Ui.All(form).OfType<kUpdateControl>().Single();
            return form;
        }

        [Fact]
        public void FirmwareUpdateUploadsAndRestartsTheUnit()
        {
            Ui.Run(() =>
            {
                bool waited = false;
                using (var device = new TestDevice(secure: true))
                using (var dialogs = new Dialogs(f => waited |= f is WaitDialog))
                {
                    kUpdateControl control;
                    var form = Firmware_Update(device, out control);
                    // The secure device is logged in as ADMIN; Login going back to null is the
                    // sign the test waits for.
                    device.Device.State.Login = "ADMIN";
                    Assert.True(control.OpenPacket(Packet()));
                    Ui.Click(KUploadTests.Find<KButton>(control, "btn_upload"));
                    Ui.WaitFor(() => dialogs.Texts.Count > 0 && device.Device.State.Login == null);
                    // Without UploadFWAndRestart the upload ends with this prompt. Dialogs answers
                    // it with OK, after which the form's result is OK and it reports the process
                    // as started.
                    Assert.Equal("The upload has finished.\r\nPress OK to restart the unit now.", dialogs.Texts.Single());
                    Assert.Null(device.Device.State.Login);
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                    Assert.True(form.UpdateProcessStarted);

                    // A packet that restarts the unit itself: no prompt; the unit is given its time.
                    device.Device.State.Login = "ADMIN";
                    // Lowered to 100 so that the wait after the upload stays short.
                    control.timeToWaitOnFinalize = 100;
                    Assert.True(control.OpenPacket(Packet(adjust: set => set.UploadFWAndRestart = true)));
                    Ui.Click(KUploadTests.Find<KButton>(control, "btn_upload"));
                    Ui.WaitFor(() => waited && device.Device.State.Login == null);
                    Assert.True(waited);
                    Assert.Null(device.Device.State.Login);
                    // Texts still holds only the first upload's prompt.
                    Assert.Single(dialogs.Texts);
                }
            });
        }

        [Fact]
        public void FirmwareUpdateTellsOfAnErrorAndOfALostConnection()
        {
            Ui.Run(() =>
            {
                using (var device = new TestDevice())
                using (var dialogs = new Dialogs())
                {
                    kUpdateControl control;
                    var form = Firmware_Update(device, out control);
                    Assert.True(control.OpenPacket(Packet(crcChange: 1)));
                    Ui.Click(KUploadTests.Find<KButton>(control, "btn_upload"));
                    Ui.WaitFor(() => dialogs.Texts.Count > 0);
                    // The error shows a "Can't complete this operation" heading and a COD: prefix
                    // before the reason, and the form's result becomes Abort.
                    Assert.Equal("Can't complete this operation\r\nCOD:The file main.kfw does not match its CRC.", dialogs.Texts.Last());
                    Assert.Equal(DialogResult.Abort, form.DialogResult);

                    // SilentFromPacket set to 3 makes the device go quiet part-way through
                    // main.kfw, as errorMessage later confirms; Fast keeps the retries short.
                    device.Device.State.SilentFromPacket = 3;
                    Assert.True(control.OpenPacket(Packet(adjust: Fast)));
                    Ui.Click(KUploadTests.Find<KButton>(control, "btn_upload"));
                    Ui.WaitFor(() => dialogs.Texts.Count > 1);
                    Assert.Equal("Connection was lost\r\nPlease reconnect the unit.", dialogs.Texts.Last());
                    // The dialog shows a generic lost-connection text, while the control keeps the
                    // specific reason in errorMessage.
                    Assert.Equal("The device stopped answering while main.kfw was sent.", control.errorMessage);
                }
            });
        }

        [Fact]
        public void ALostAcknowledgmentIsSentAgain()
        {
            Ui.Run(() =>
            {
                using (var device = new TestDevice())
                using (var dialogs = new Dialogs())
                {
                    kUpdateControl control;
                    var form = Firmware_Update(device, out control);
                    // LoseAckOf makes the device lose an acknowledgment. Its return to 0, together
                    // with the new version, shows the upload went on and completed.
                    device.Device.State.LoseAckOf = 2;
                    Assert.True(control.OpenPacket(Packet(adjust: Fast)));
                    Ui.Click(KUploadTests.Find<KButton>(control, "btn_upload"));
                    Ui.WaitFor(() => dialogs.Texts.Count > 0);
                    Assert.Equal(0, device.Device.State.LoseAckOf);
                    Assert.Equal("2.01", device.Device.State.Version);
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                }
            });
        }

        [Fact]
        public void SendAndWaitDialogClosesWithTheReply()
        {
            Ui.Run(() =>
            {
                using (var device = new TestDevice())
                {
                    var connection = device.Udp();
                    // Sends the model query with a limit of 2000 and closes with OK once the reply
                    // arrives, leaving the reply in response.
                    var dialog = new SendAndWaitDialog("Reading the model", "#MODEL-NAME?\r", 2000, connection);
                    Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                    Assert.Equal("~01@MODEL-NAME VS-42UHD", dialog.response);
                    // Disconnected before the using block disposes the device.
                    connection.Disconnect();
                }
            });
        }
    }
}
