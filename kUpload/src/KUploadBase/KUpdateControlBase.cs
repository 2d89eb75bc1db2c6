/*
 * Lets the user pick a packet, checks it against the connected model and lists its files, then
 * uploads it from a background thread and reports back on the control's thread. OpenPacket owns
 * the packet field and deletes the extracted files of any packet it replaces; Upload copies the
 * reference and starts a thread that runs Transfer. The worker only reaches the UI through Status
 * and Finish, both posted with BeginInvoke, so the control's handle must exist while an upload
 * runs. The cancel flag is the one value written by the UI thread and read by the worker between
 * data packets, and inProcess blocks a second upload until Finish clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using KComm.Connections;
using KComm.Parameters;
using KComm.Protocols;
using kPacketRead;
using ZalroNo;

namespace KUploadBase
{
    /// <summary>
    /// Chooses a firmware packet and uploads it to the connected device in Protocol 3000's file
    /// load: "#LOAD name,size,crc" answered READY, numbered packets each carrying its CRC and
    /// answered by an acknowledgment, "#LOAD-DONE name" when the packet asks for it, then
    /// "#UPGRADE version". The transfer runs on a thread of its own; the outcome comes back on the
    /// control's thread through e_eventHasOcurred.
    /// </summary>
    public partial class KUpdateControlBase : UserControl
    {
        /// <summary>
        /// Reported through e_eventHasOcurred: only Ok and OkNoReset map to PROCCESS_OK; Error,
        /// Canceled and ConnectionLost all map to PROCCESS_ERROR.
        /// </summary>
        public enum EVENT_STATUS
        {
            PROCCESS_OK,
            PROCCESS_ERROR
        };

        public delegate void eventHasOcurredHandler(EVENT_STATUS status, string message);
        /// <summary>
        /// Raised from OnUploadFinished, which runs on the control's thread, so handlers may touch
        /// other controls directly.
        /// </summary>
        public event eventHasOcurredHandler e_eventHasOcurred;

        /// <summary>
        /// How an upload ended.
        /// </summary>
        protected enum UploadResult
        {
            /// <summary>
            /// Ok and OkNoReset both count as success; OkNoReset is returned when the packet's own
            /// settings made Transfer send RESET after the upgrade.
            /// </summary>
            Ok,
            OkNoReset,
            Error,
            /// <summary>
            /// Returned only from the cancel check made before each data packet, so a packet
            /// already being sent always completes first.
            /// </summary>
            Canceled,
            /// <summary>
            /// Chosen whenever the device's reply was empty, as opposed to Error for a reply that
            /// was there but refused.
            /// </summary>
            ConnectionLost
        };

        /// <summary>
        /// Shared with the worker thread while an upload runs; SetConnection is the only setter
        /// shown.
        /// </summary>
        protected Connection connection = null;
        /// <summary>
        /// Set only by OpenPacket after a successful read and model check, and null whenever no
        /// packet is accepted, which keeps Upload disabled.
        /// </summary>
        protected kPacketReader packet = null;
        private bool enableControl = true;
        /// <summary>
        /// Combined with enableControl and connected in UpdateButtons; setEnable and initControl
        /// write it.
        /// </summary>
        private bool buttonsEnabled = true;
        private bool connected = false;
        /// <summary>
        /// Written on the UI thread by the Cancel button and read on the worker thread, hence
        /// volatile.
        /// </summary>
        private volatile bool cancel = false;

        public KUpdateControlBase()
        {
            InitializeComponent();
            // An empty model name turns both the open-time and upload-time model checks off, since
            // both test IsNullOrEmpty first.
            ConnectedModelName = "";
        }

        /// <summary>
        /// True while an upload runs.
        /// </summary>
        [Browsable(false)]
        public bool inProcess { get; private set; }

        /// <summary>
        /// True while the device upgrades itself from the uploaded files.
        /// </summary>
        [Browsable(false)]
        public bool IsUpgrading { get; private set; }

        /// <summary>
        /// True once an upload has been started.
        /// </summary>
        [Browsable(false)]
        public bool UpdateProcesStarted { get; private set; }

        /// <summary>
        /// Why the last upload failed.
        /// </summary>
        [Browsable(false)]
        public string errorMessage { get; private set; }

        /// <summary>
        /// The model of the connected device; a packet must name it.
        /// </summary>
        public string ConnectedModelName { get; set; }

        public int KnetID
        {
            get
            {
                int id;
                // Anything that is not a number falls back to 1, e.g. "" gives 1 and "07" gives 7.
                return int.TryParse(ed_knetid.EditText, out id) ? id : 1;
            }
            set { ed_knetid.EditText = value.ToString(); }
        }

        /// <summary>
        /// Shows the K-NET ID; the upload's commands are then addressed to it.
        /// </summary>
        public bool KnetIDEnabled
        {
            // Visibility of the edit box doubles as the enabled flag that Transfer reads.
            get { return ed_knetid.Visible; }
            set
            {
                ed_knetid.Visible = value;
                lblKnetId.Visible = value;
            }
        }

        /// <summary>
        /// The connection is opened again after an upload.
        /// </summary>
        public bool MustReconnect { get; set; }

        /// <summary>
        /// Milliseconds to wait before each file is sent.
        /// </summary>
        public int WaitBeforeSendFileMlsInterval { get; set; }

        /// <summary>
        /// After the upgrade the device restarts: it is reconnected and handshaken before the upload counts as done.
        /// </summary>
        public bool WaitAndHandshakeAfterUploading { get; set; }

        /// <summary>
        /// The device answers the upgrade command only when it has upgraded; no answer is an error.
        /// </summary>
        public bool WaitToUpgradeOKAfterUploading { get; set; }

        [Browsable(false)]
        public bool AvoidSwitchToP2KInPing
        {
            // False while no connection has been set.
            get { return connection != null && connection.AvoidSwitchToP2KInPing; }
        }

        public bool EnableControl
        {
            get { return enableControl; }
            set
            {
                enableControl = value;
                UpdateButtons();
            }
        }

        [Browsable(false)]
        public bool unitConnected
        {
            get { return connected; }
            set
            {
                connected = value;
                UpdateButtons();
            }
        }

        /// <summary>
        /// The connection the upload goes over; a connected one makes the unit connected.
        /// </summary>
        public void SetConnection(Connection connection)
        {
            this.connection = connection;
            // Assigned through the property so the buttons are recomputed; a null connection
            // counts as not connected.
            unitConnected = connection != null && connection.isConnected();
        }

        public void setEnable(bool enable)
        {
            buttonsEnabled = enable;
            UpdateButtons();
        }

        /// <summary>
        /// Clears the progress of the last upload; the chosen packet stays. ready enables the
        /// control for another upload.
        /// </summary>
        public void initControl(bool ready)
        {
            // Clears any cancel left from the previous upload along with its progress and status.
            cancel = false;
            pb_progress.Value = 0;
            lb_status.Text = "";
            lb_status.ForeColor = Color.Black;
            setEnable(ready);
        }

        private void UpdateButtons()
        {
            // Browsing and uploading are locked while an upload runs and the Cancel button is only
            // live then; Upload also needs a connected unit and an accepted packet, e.g. with no
            // packet only Browse is enabled.
            bool enabled = enableControl && buttonsEnabled && !inProcess;
            btn_browse.ButtonEnabled = enabled;
            btn_upload.ButtonEnabled = enabled && connected && packet != null;
            btn_stop.ButtonEnabled = inProcess;
        }

        private void btn_browse_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog(this.FindForm()) == DialogResult.OK)
                OpenPacket(openFileDialog1.FileName);
        }

        /// <summary>
        /// Reads a packet and shows its model, version and files; a packet that cannot be read, or
        /// whose models do not name the connected model, is refused.
        /// </summary>
        public bool OpenPacket(string fileName)
        {
            // Everything from the previous packet is dropped before reading, so a failed open
            // leaves no packet and the Upload button disabled.
            if (packet != null)
                packet.deleteFiles();
            packet = null;
            ed_packet.EditText = "";
            lb_model.Text = "";
            lb_version.Text = "";
            lv_files.Items.Clear();
            UpdateButtons();

            kPacketReader reader;
            try
            {
                // A constructor exception, for instance from an unreadable file, turns into the
                // error message below instead of propagating.
                reader = new kPacketReader(fileName, Path.GetTempPath());
            }
            catch (Exception)
            {
                ShowError("The packet " + Path.GetFileName(fileName) + " can't be read.");
                return false;
            }
            if (!string.IsNullOrEmpty(ConnectedModelName) && !reader.checkModel(ConnectedModelName))
            {
                // The refused reader's files are deleted here because it never becomes the packet
                // field that OpenPacket would clean later.
                reader.deleteFiles();
                ShowError("This packet is for " + reader.info_model.Trim() + ".\r\nIt can't be uploaded to the connected " + ConnectedModelName + ".");
                return false;
            }

            packet = reader;
            ed_packet.EditText = Path.GetFileName(fileName);
            lb_model.Text = reader.info_model.Trim();
            lb_version.Text = reader.info_version;
            // files, types, sizes and crcs are read with the same index, so each must be at least
            // as long as files.
            for (int i = 0; i < reader.files.Length; i++)
                lv_files.Items.Add(new ListViewItem(new string[] { reader.files[i], reader.types[i], reader.sizes[i], reader.crcs[i] }));
            lb_status.Text = "";
            UpdateButtons();
            return true;
        }

        private void ShowError(string message)
        {
            lb_status.ForeColor = Color.Brown;
            // Only the text before the first '\r' goes on the status line, e.g. "This packet is
            // for X." while the dialog shows the whole message.
            lb_status.Text = message.Split('\r')[0];
            ErrorDialog.ShowDialog(this.FindForm(), message, true);
        }

        private void btn_upload_Click(object sender, EventArgs e)
        {
            Upload();
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            cancel = true;
        }

        /// <summary>
        /// Starts sending the chosen packet to the connected device.
        /// </summary>
        public void Upload()
        {
            // Ignored silently while an upload runs or without a packet or connection, so at most
            // one worker thread exists.
            if (inProcess || packet == null || connection == null)
                return;
            inProcess = true;
            UpdateProcesStarted = true;
            cancel = false;
            errorMessage = "";
            pb_progress.Value = 0;
            lb_status.ForeColor = Color.Black;
            lb_status.Text = "Uploading...";
            UpdateButtons();

            // The worker uses this reference rather than the field, so it keeps the packet it
            // started with.
            kPacketReader uploading = packet;
            Thread thread = new Thread(() =>
            {
                string message;
                UploadResult result;
                try
                {
                    // Any exception on the worker thread becomes an Error result carrying the
                    // exception's message.
                    result = Transfer(uploading, out message);
                }
                catch (Exception ex)
                {
                    result = UploadResult.Error;
                    message = ex.Message;
                }
                // Finish is posted to the control's thread, where it may update controls and raise
                // the event.
                BeginInvoke(new Action(() => Finish(result, message)));
            });
            // A background thread does not keep the process alive if the application exits
            // mid-upload.
            thread.IsBackground = true;
            thread.Start();
        }

        private void Finish(UploadResult result, string message)
        {
            inProcess = false;
            IsUpgrading = false;
            errorMessage = message;
            bool ok = result == UploadResult.Ok || result == UploadResult.OkNoReset;
            lb_status.ForeColor = ok ? Color.Green : Color.Brown;
            lb_status.Text = message;
            // The bar is filled only on success; after a failure it stays where the last Status
            // left it.
            if (ok)
                pb_progress.Value = pb_progress.Maximum;
            UpdateButtons();
            OnUploadFinished(result, message);
        }

        /// <summary>
        /// Tells of the outcome: an error in a dialog, then e_eventHasOcurred.
        /// </summary>
        protected virtual void OnUploadFinished(UploadResult result, string message)
        {
            bool ok = result == UploadResult.Ok || result == UploadResult.OkNoReset;
            // A canceled upload gets no dialog, but the event below still reports it as an error.
            if (!ok && result != UploadResult.Canceled)
                ErrorDialog.ShowDialog(this.FindForm(), message, true);
            if (e_eventHasOcurred != null)
                e_eventHasOcurred(ok ? EVENT_STATUS.PROCCESS_OK : EVENT_STATUS.PROCCESS_ERROR, message);
        }

        private void Status(string text, int percent)
        {
            // Called from the worker thread, so the update is posted; the percent is clamped to
            // the bar's 0 to 100, e.g. 120 shows as 100.
            BeginInvoke(new Action(() =>
            {
                lb_status.Text = text;
                pb_progress.Value = Math.Max(0, Math.Min(100, percent));
            }));
        }

        /// <summary>
        /// The upload settings of the connection's transport: the packet's own, else the defaults.
        /// </summary>
        private AdvancedParams TransportParams(kPacketReader p)
        {
            // The packet's own parameter set wins; only without one are defaults built, with a
            // numeric packet_size such as "512" applied to all four transports.
            AdvancedParamSet set = p.AdvancedParamSet;
            if (set == null)
            {
                set = new AdvancedParamSet();
                set.Init();
                int size;
                if (int.TryParse(p.packet_size, out size))
                    set.UdpParam.PacketSize = set.TcpParam.PacketSize = set.SerialParam.PacketSize = set.UsbParam.PacketSize = size;
            }
            // TCP, serial and USB connections get their own parameters; every other connection
            // type uses the UDP ones.
            switch (connection.getConnectionParams().connection_type)
            {
                case CONNECTION_TYPE.ETH_TCP:
                    return set.TcpParam;
                case CONNECTION_TYPE.COM:
                    return set.SerialParam;
                case CONNECTION_TYPE.USB:
                    return set.UsbParam;
                default:
                    return set.UdpParam;
            }
        }

        private static int ParseNumber(string text)
        {
            text = (text ?? "").Trim();
            // Hex with a "0x" prefix and plain decimal are both read, e.g. "0x1A2B" gives 6699 and
            // "1234" gives 1234; anything else throws, which the worker turns into an Error
            // result.
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToInt32(text.Substring(2), 16) : int.Parse(text);
        }

        /// <summary>
        /// The data of a reply line: "~01@LOAD a.kfw,10 READY" gives "a.kfw,10 READY".
        /// </summary>
        private static string ReplyData(string line)
        {
            int space = line.IndexOf(' ');
            // A line with no space yields "".
            return space < 0 ? "" : line.Substring(space + 1).Trim();
        }

        private UploadResult Transfer(kPacketReader p, out string message)
        {
            Protocol3000 protocol = connection.protocol as Protocol3000;
            // The protocol's addressing and K-Net ID are saved so the finally block can put them
            // back after the upload.
            bool addressing = protocol != null && protocol.UseKnetId;
            int knetId = protocol != null ? protocol.KnetId : 1;
            // Only a Protocol3000 connection with the K-Net ID shown is switched to addressed
            // commands with the user's ID.
            if (protocol != null && KnetIDEnabled)
            {
                protocol.UseKnetId = true;
                protocol.KnetId = KnetID;
            }
            try
            {
                // TransportParams runs inside the try, so the addressing is restored even if it
                // throws.
                return Transfer(p, TransportParams(p), out message);
            }
            finally
            {
                if (protocol != null)
                {
                    protocol.UseKnetId = addressing;
                    protocol.KnetId = knetId;
                }
            }
        }

        private UploadResult Transfer(kPacketReader p, AdvancedParams parameters, out string message)
        {
            // Checked again here because ConnectedModelName can be set at any time after
            // OpenPacket accepted the packet.
            if (!string.IsNullOrEmpty(ConnectedModelName) && !p.checkModel(ConnectedModelName))
            {
                message = "This packet can't be uploaded to the connected " + ConnectedModelName + ".";
                return UploadResult.Error;
            }
            if (parameters.AvoidUploading)
            {
                message = "This packet can't be uploaded over this connection.";
                return UploadResult.Error;
            }

            // Every file is checked against its size and CRC before anything is sent.
            List<byte[]> contents = new List<byte[]>();
            for (int i = 0; i < p.files.Length; i++)
            {
                // The path is concatenated directly, so workDirectory must end with a separator.
                string path = p.workDirectory + "kpt_temp\\" + p.files[i];
                byte[] content = File.Exists(path) ? File.ReadAllBytes(path) : null;
                // Each file must exist, be as long as its size entry and have the CRC its entry
                // gives; both entries are read with ParseNumber, so hex and decimal are accepted.
                if (content == null || content.Length != ParseNumber(p.sizes[i]) || new KCRC(0).ComputeChecksum(content) != ParseNumber(p.crcs[i]))
                {
                    message = "The file " + p.files[i] + " does not match its CRC.";
                    return UploadResult.Error;
                }
                contents.Add(content);
            }

            // The parameters are in seconds; the send calls take milliseconds.
            int ackTimeout = parameters.AcknowledgmentTimeOutInSec * 1000;
            // At least 1, so the packet count below never divides by zero.
            int packetSize = Math.Max(1, parameters.PacketSize);
            // At least 1, so progress never divides by zero when every file is empty.
            long total = Math.Max(1, contents.Sum(c => (long)c.Length));
            long sent = 0;
            string reply;

            // Formatting happens once, before the first file.
            if (p.fsformat)
            {
                Status("Formatting the file system...", 0);
                reply = connection.SendCommandWaitLine("FS_FORMAT", null, false, parameters.LoadOkTimeOutInSec * 1000);
                if (!IsAnswer(reply))
                    return Failed(reply, out message);
            }

            for (int i = 0; i < contents.Count; i++)
            {
                string name = p.files[i];
                byte[] content = contents[i];
                // The packet's pause goes between files, not before the first; the control's own
                // wait applies before every file.
                if (i > 0 && p.SleepBetweenFilesTimeSec > 0)
                    Thread.Sleep(p.SleepBetweenFilesTimeSec * 1000);
                if (WaitBeforeSendFileMlsInterval > 0)
                    Thread.Sleep(WaitBeforeSendFileMlsInterval);

                // Only the first parameter entry that applies to the file is used, for the erase
                // and likewise for the load address below.
                PacketFileParam erase = p.PacketFileParamList.FirstOrDefault(f => f.IsApplyEraseToFile(name));
                if (erase != null)
                {
                    Status("Erasing for " + name + "...", (int)(sent * 100 / total));
                    reply = connection.SendCommandWaitLine("ERASE", new string[] { erase.EraseStartBlock, erase.EraseNumberOfBlocks, erase.EraseMemoryDeviceNumber }, false, parameters.LoadOkTimeOutInSec * 1000);
                    if (!IsAnswer(reply))
                        return Failed(reply, out message);
                }

                // The CRC is sent in decimal whatever form the packet stores it in, e.g. "0x1A2B"
                // is sent as 6699.
                List<string> load = new List<string>() { name, content.Length.ToString(), ParseNumber(p.crcs[i]).ToString() };
                PacketFileParam where = p.PacketFileParamList.FirstOrDefault(f => f.IsApplyLoadToFile(name));
                if (where != null)
                    load.AddRange(new string[] { where.LoadStartAddress, where.LoadSize, where.LoadMemoryDeviceNumber });
                reply = connection.SendCommandWaitLine("LOAD", load.ToArray(), false, ackTimeout);
                // Any answer that is empty, contains ERR or does not end with READY stops the
                // upload.
                if (!IsAnswer(reply) || !reply.EndsWith("READY"))
                    return Failed(reply, out message);

                // Rounds up, e.g. 1000 bytes in 256-byte packets gives 4 packets, the last
                // carrying 232 bytes; an empty file sends none.
                int count = (content.Length + packetSize - 1) / packetSize;
                for (int n = 1; n <= count; n++)
                {
                    if (cancel)
                    {
                        message = "The upload was canceled.";
                        return UploadResult.Canceled;
                    }
                    int offset = (n - 1) * packetSize;
                    byte[] data = content.Skip(offset).Take(Math.Min(packetSize, content.Length - offset)).ToArray();
                    // With retries at least 1, each packet is sent at least twice before the
                    // upload gives up.
                    if (!SendPacket(n, data, ackTimeout, Math.Max(1, parameters.RetryNum), out reply))
                    {
                        message = reply == ""
                            ? "The device stopped answering while " + name + " was sent."
                            : "Packet " + n + " of " + name + " was refused: " + ReplyData(reply);
                        // An empty last reply means the device went silent; any other reply was a
                        // refusal.
                        return reply == "" ? UploadResult.ConnectionLost : UploadResult.Error;
                    }
                    sent += data.Length;
                    // Progress counts bytes over all files, e.g. 5000 of 20000 sent shows 25%.
                    Status("Uploading " + name + "... " + (sent * 100 / total) + "%", (int)(sent * 100 / total));
                }

                // Sent only when the packet asks for it, after the file's last data packet.
                if (p.IsLoadDoneSend)
                {
                    reply = connection.SendCommandWaitLine("LOAD_DONE", new string[] { name }, false, parameters.LoadOkTimeOutInSec * 1000);
                    if (!IsAnswer(reply))
                        return Failed(reply, out message);
                }
            }

            Status("Upgrading...", 100);
            // True only while the UPGRADE reply is awaited, so other threads can see the device is
            // upgrading.
            IsUpgrading = true;
            reply = connection.SendCommandWaitLine("UPGRADE", new string[] { p.info_version }, false, parameters.UpgradeOkTimeOutInSec * 1000);
            IsUpgrading = false;
            // Only an ERR reply fails, unless WaitToUpgradeOKAfterUploading also makes silence a
            // failure, which Failed reports as ConnectionLost.
            if (reply.Contains("ERR") || (WaitToUpgradeOKAfterUploading && reply == ""))
                return Failed(reply, out message);

            // Only the packet's own parameter set can ask for a restart; the defaults built in
            // TransportParams never do.
            bool restart = p.AdvancedParamSet != null && p.AdvancedParamSet.UploadFWAndRestart;
            if (restart)
                connection.SendCommand("RESET", false);

            // MustReconnect alone reopens the connection without a handshake; either handshake
            // flag adds one.
            if (MustReconnect || WaitAndHandshakeAfterUploading || parameters.IsWaitAndHandshakeAfterUploading)
            {
                Status("Reconnecting...", 100);
                // The upgrade timeout also bounds the time allowed for the device to come back.
                if (!Reconnect(parameters.UpgradeOkTimeOutInSec, WaitAndHandshakeAfterUploading || parameters.IsWaitAndHandshakeAfterUploading))
                {
                    message = "The device did not answer after the upgrade.";
                    return UploadResult.ConnectionLost;
                }
            }

            // The device's version is read again; its reply reaches the protocol's event.
            connection.SendCommandWaitLine("UNIT_VERSION", null, true, ackTimeout);
            message = "The upload has finished successfully.";
            // OkNoReset when RESET was sent above, Ok otherwise.
            return restart ? UploadResult.OkNoReset : UploadResult.Ok;
        }

        private static bool IsAnswer(string reply)
        {
            // An empty reply is treated as no answer, and any reply containing ERR as a refusal.
            return reply != "" && !reply.Contains("ERR");
        }

        private static UploadResult Failed(string reply, out string message)
        {
            // e.g. "~01@LOAD a.kfw ERR 003" gives "The device answered: a.kfw ERR 003".
            message = reply == "" ? "The device did not answer." : "The device answered: " + ReplyData(reply);
            return reply == "" ? UploadResult.ConnectionLost : UploadResult.Error;
        }

        /// <summary>
        /// Sends one numbered packet: number and length (two bytes each, high byte first), the
        /// data, and the data's CRC; sent again until acknowledged, at most retries more times.
        /// </summary>
        private bool SendPacket(int number, byte[] data, int timeout, int retries, out string reply)
        {
            // Only the low 16 bits of the checksum go into the frame.
            ushort crc = (ushort)new KCRC(0).ComputeChecksum(data);
            // Number and length keep only their low 16 bits; e.g. packet 3 with 4 data bytes
            // starts 00 03 00 04 and ends with the CRC's high and low bytes.
            byte[] frame = new byte[] { (byte)(number >> 8), (byte)number, (byte)(data.Length >> 8), (byte)data.Length }
                .Concat(data).Concat(new byte[] { (byte)(crc >> 8), (byte)crc }).ToArray();
            // Code page 28591 is ISO-8859-1, which maps each byte to the char of the same value,
            // so the string holds the frame one char per byte.
            string text = Encoding.GetEncoding(28591).GetString(frame);
            reply = "";
            // retries + 1 attempts in all; the reply of the last attempt is what the caller sees
            // on failure.
            for (int attempt = 0; attempt <= retries; attempt++)
            {
                reply = connection.SendWaitResponse(text, timeout);
                // Any reply without this packet's own "@LOAD n OK" counts as not acknowledged and
                // the packet is sent again.
                if (reply.Contains("@LOAD " + number + " OK"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the connection again, and with handshake waits until the device answers it.
        /// </summary>
        private bool Reconnect(int seconds, bool handshake)
        {
            // The window is at least one second, and the loop body runs at least once even when it
            // has already passed.
            DateTime end = DateTime.Now.AddSeconds(Math.Max(1, seconds));
            do
            {
                try
                {
                    // Disconnect, a 500 ms pause, then connect; an exception from any step just
                    // leads to another try until the window ends.
                    connection.Disconnect();
                    Thread.Sleep(500);
                    connection.Connect();
                    // The handshake is an empty command: any non-empty line within 1000 ms counts
                    // as the device answering.
                    if (!handshake || connection.SendCommandWaitLine("", null, false, 1000) != "")
                        return true;
                }
                catch (Exception)
                {
                }
            }
            while (DateTime.Now < end);
            return false;
        }
    }
}
