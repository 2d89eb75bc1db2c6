// Replacement for the maker's KComm library (not to be had), written from its callers: connections to a
// device over UDP, TCP and serial ports (RS232 and USB), speaking the connection's protocol.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using KComm.Parameters;
using KComm.Protocols;

namespace KComm.Connections
{
    /// <summary>
    /// One of the device's settings, as DeviceDetails shows it.
    /// </summary>
    public class DeviceDetail
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public bool Editable { get; set; }
        public string GroupId { get; set; }

        internal string Command;
        internal string Prefix;
    }

    public abstract class Connection
    {
        public delegate void ConnectionErrorHandler();

        /// <summary>
        /// Raised, on the thread of the call, when the device does not answer in time or the link
        /// breaks; the connection is then no longer connected.
        /// </summary>
        public event ConnectionErrorHandler ConnectionError;

        /// <summary>
        /// Milliseconds a call waits for the device's reply.
        /// </summary>
        public const int REPLY_TIMEOUT = 2000;

        public Protocol protocol = new Protocol3000(false);
        public bool _isConnected = false;

        /// <summary>
        /// The byte that ends each frame the device sends.
        /// </summary>
        public byte DataEndByte = (byte)'\n';

        /// <summary>
        /// Text goes on the wire one byte a character, so binary data passes as it is.
        /// </summary>
        private static readonly Encoding wire = Encoding.GetEncoding(28591);

        public bool AvoidSwitchToP2KInPing { get; set; }

        protected ConnectionParams connectionParams;

        private Thread receiveThread;
        private volatile bool receiving = false;
        private readonly List<byte> received = new List<byte>();
        private readonly object transactLock = new object();
        private readonly object sync = new object();
        private readonly AutoResetEvent replyEvent = new AutoResetEvent(false);
        private bool awaiting = false;
        private string awaitedName = null;
        private string awaitedReply = null;

        protected abstract void Open();

        protected abstract void Close();

        protected abstract void Write(byte[] data);

        /// <summary>
        /// Reads what arrives within timeout milliseconds: the count of bytes, 0 when nothing
        /// came, -1 when the link is closed.
        /// </summary>
        protected abstract int Read(byte[] buffer, int timeout);

        public void addConnectionParams(ConnectionParams parameters)
        {
            connectionParams = parameters;
        }

        public ConnectionParams getConnectionParams()
        {
            return connectionParams;
        }

        public virtual void Connect()
        {
            Disconnect();
            Open();
            _isConnected = true;
            if (connectionParams.hasReceiveThread)
            {
                receiving = true;
                receiveThread = new Thread(ReceiveLoop);
                receiveThread.IsBackground = true;
                receiveThread.Name = "KComm receive";
                receiveThread.Start();
            }
        }

        public virtual void Disconnect()
        {
            _isConnected = false;
            receiving = false;
            try
            {
                Close();
            }
            catch (Exception)
            {
            }
            if (receiveThread != null && receiveThread != Thread.CurrentThread)
                receiveThread.Join(1000);
            receiveThread = null;
            lock (received)
                received.Clear();
        }

        public bool isConnected()
        {
            return _isConnected;
        }

        public void SetIsConnected(bool connected)
        {
            _isConnected = connected;
        }

        /// <summary>
        /// The handshake: true when the device answers it.
        /// </summary>
        public bool ping()
        {
            if (!_isConnected)
                return false;
            string line = Transact(protocol.Handshake, "", REPLY_TIMEOUT);
            if (line == null)
            {
                LostConnection();
                return false;
            }
            Dispatch(line);
            return true;
        }

        /// <summary>
        /// True when the device's security is on, so a login is needed.
        /// </summary>
        public bool isSecure()
        {
            return SendCommandWaitResponse("SECUR", true).Trim() == "1";
        }

        /// <summary>
        /// Logs in to a secured device; the rights it grants are kept in protocol.loginType.
        /// </summary>
        public bool logIn(string user, string password)
        {
            string reply = SendCommandWaitResponse("LOGIN", new string[] { user, password }, false, false).Trim();
            if (reply == "ADMIN")
                protocol.loginType = Protocol.LOGIN.LOGIN_NORMAL;
            else if (reply == "USER")
                protocol.loginType = Protocol.LOGIN.LOGIN_USER;
            else
                protocol.loginType = Protocol.LOGIN.LOGIN_NONE;
            return protocol.loginType != Protocol.LOGIN.LOGIN_NONE;
        }

        /// <summary>
        /// Sends text as it is, without waiting.
        /// </summary>
        public void Send(string text)
        {
            SendText(text);
        }

        /// <summary>
        /// Sends text as it is and returns the next line the device sends, or "" when none comes.
        /// </summary>
        public string SendWaitResponse(string text)
        {
            return SendWaitResponse(text, REPLY_TIMEOUT);
        }

        public string SendWaitResponse(string text, long timeOut)
        {
            if (!_isConnected)
                return "";
            string line = Transact(text, null, (int)timeOut);
            if (line == null)
                return "";
            Dispatch(line);
            return line;
        }

        public void SendCommand(string name, bool isQuery)
        {
            SendCommand(name, null, isQuery);
        }

        /// <summary>
        /// Sends a command without waiting; its reply reaches the protocol's event.
        /// </summary>
        public void SendCommand(string name, string[] parameters, bool isQuery)
        {
            if (_isConnected)
                SendText(protocol.BuildCommand(name, parameters, isQuery));
        }

        public string SendCommandWaitResponse(string name, bool isQuery)
        {
            return SendCommandWaitResponse(name, null, isQuery, false);
        }

        public string SendCommandWaitResponse(string name, bool isQuery, bool retry)
        {
            return SendCommandWaitResponse(name, null, isQuery, retry);
        }

        /// <summary>
        /// Sends a command and waits for its reply, which also reaches the protocol's event.
        /// Returns the reply's data ("ERR nnn" for a failed command), or "" when the device does not
        /// answer, after one more try when retry is set.
        /// </summary>
        public string SendCommandWaitResponse(string name, string[] parameters, bool isQuery, bool retry)
        {
            if (!_isConnected)
                return "";
            string command = protocol.BuildCommand(name, parameters, isQuery);
            string line = Transact(command, name, REPLY_TIMEOUT);
            if (line == null && retry && _isConnected)
                line = Transact(command, name, REPLY_TIMEOUT);
            if (line == null)
            {
                LostConnection();
                return "";
            }
            string[] data = Dispatch(line);
            return data == null ? "" : string.Join(",", data);
        }

        /// <summary>
        /// Sends a command and returns the next line the device sends within timeOut
        /// milliseconds, or "" when none comes; a missing reply is not taken for a lost connection.
        /// </summary>
        public string SendCommandWaitLine(string name, string[] parameters, bool isQuery, long timeOut)
        {
            return SendWaitResponse(protocol.BuildCommand(name, parameters, isQuery), timeOut);
        }

        private static readonly string[][] DETAILS =
        {
            // group, name, command, parameter before the value, editable
            new string[] { "Unit Info", "Unit Name", "UNIT_NAME", "", "yes" },
            new string[] { "Unit Info", "Model", "MODEL_NAME", "", "no" },
            new string[] { "Unit Info", "Firmware Version", "UNIT_VERSION", "", "no" },
            new string[] { "Unit Info", "Serial Number", "SERIAL_NUMBER", "", "no" },
            new string[] { "Unit Info", "Protocol Version", "PROTOCOL_VERSION", "", "no" },
            new string[] { "Connectivity", "IP Address", "NET_IP", "", "yes" },
            new string[] { "Connectivity", "Gateway", "NET_GATEWAY", "", "yes" },
            new string[] { "Connectivity", "Mask", "NET_MASK", "", "yes" },
            new string[] { "Connectivity", "UDP Port", "NET_PORT", "UDP", "yes" },
            new string[] { "Connectivity", "MAC Address", "NET_MAC", "", "no" },
            new string[] { "Connectivity", "DHCP", "NET_DHCP", "", "yes" },
        };

        /// <summary>
        /// Reads from the device the settings of a group: "Unit Info" or "Connectivity".
        /// </summary>
        public void retrieveDeviceDetailsByGroupID(ref List<DeviceDetail> details, string groupId)
        {
            foreach (string[] row in DETAILS)
            {
                if (row[0] != groupId)
                    continue;
                string value = SendCommandWaitResponse(row[2], row[3] == "" ? null : new string[] { row[3] }, true, false);
                if (row[3] != "" && value.StartsWith(row[3] + ","))
                    value = value.Substring(row[3].Length + 1);
                details.Add(new DeviceDetail() { GroupId = row[0], Name = row[1], Command = row[2], Prefix = row[3], Value = value, Editable = row[4] == "yes" });
            }
        }

        /// <summary>
        /// Sends the detail's value to the device and returns the device's reply.
        /// </summary>
        public string setDeviceDetail(DeviceDetail detail)
        {
            string[] parameters = string.IsNullOrEmpty(detail.Prefix) ? new string[] { detail.Value } : new string[] { detail.Prefix, detail.Value };
            string reply = SendCommandWaitResponse(detail.Command, parameters, false, false);
            return reply == "" ? "ERR no reply" : reply;
        }

        private void LostConnection()
        {
            _isConnected = false;
            ConnectionErrorHandler handler = ConnectionError;
            if (handler != null)
                handler();
        }

        private void SendText(string text)
        {
            Utils.Log("TX", text);
            try
            {
                Write(wire.GetBytes(text));
            }
            catch (Exception)
            {
                LostConnection();
            }
        }

        /// <summary>
        /// Sends text and waits for the reply to the command name (null: any line); returns the
        /// reply line, or null when none came in time. Lines that are not the awaited reply reach
        /// the protocol's event as they come.
        /// </summary>
        private string Transact(string text, string name, int timeout)
        {
            lock (transactLock)
            {
                lock (sync)
                {
                    awaiting = true;
                    awaitedName = name;
                    awaitedReply = null;
                    replyEvent.Reset();
                }
                SendText(text);

                if (receiveThread != null)
                {
                    replyEvent.WaitOne(timeout);
                }
                else
                {
                    byte[] buffer = new byte[4096];
                    DateTime end = DateTime.Now.AddMilliseconds(timeout);
                    while (_isConnected && DateTime.Now < end && !replyEvent.WaitOne(0))
                    {
                        int count = Read(buffer, Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds));
                        if (count < 0)
                            break;
                        Received(buffer, count);
                    }
                }

                lock (sync)
                {
                    awaiting = false;
                    return awaitedReply;
                }
            }
        }

        private void ReceiveLoop()
        {
            byte[] buffer = new byte[4096];
            while (receiving)
            {
                int count;
                try
                {
                    count = Read(buffer, 200);
                }
                catch (Exception)
                {
                    count = -1;
                }
                if (count < 0)
                {
                    if (receiving)
                        _isConnected = false;
                    break;
                }
                Received(buffer, count);
            }
        }

        /// <summary>
        /// Splits what arrived into frames ending with DataEndByte.
        /// </summary>
        private void Received(byte[] buffer, int count)
        {
            List<string> lines = new List<string>();
            lock (received)
            {
                for (int i = 0; i < count; i++)
                {
                    if (buffer[i] == DataEndByte)
                    {
                        lines.Add(wire.GetString(received.ToArray()).Trim('\r', '\n', '\0'));
                        received.Clear();
                    }
                    else
                        received.Add(buffer[i]);
                }
            }
            foreach (string line in lines)
            {
                if (line != "")
                    OnLine(line);
            }
        }

        private void OnLine(string line)
        {
            Utils.Log("RX", line);
            string name;
            string[] data;
            int kid;
            bool isReply = protocol.ParseReply(line, out name, out data, out kid);
            lock (sync)
            {
                if (awaiting && (awaitedName == null || (isReply && (name == awaitedName || (name == "" && data[0].StartsWith("ERR"))))))
                {
                    awaitedReply = line;
                    awaiting = false;
                    replyEvent.Set();
                    return;
                }
            }
            try
            {
                Dispatch(line);
            }
            catch (Exception)
            {
                // A failing handler must not stop the receiving.
            }
        }

        /// <summary>
        /// Hands a reply line to the protocol, which raises its event; returns the reply's data.
        /// </summary>
        private string[] Dispatch(string line)
        {
            string name;
            string[] data;
            int kid;
            if (!protocol.ParseReply(line, out name, out data, out kid))
                return null;
            if (name == "")
                protocol.OnHandshake(data, kid);
            else
                protocol.OnReply(data, name, kid);
            return data;
        }
    }

    public class ConnectionUDP : Connection
    {
        /// <summary>
        /// The local port the connection sends from and receives on; 0 takes a free one.
        /// </summary>
        public int LocalPort = 0;

        private Socket socket;
        private IPEndPoint remote;

        protected override void Open()
        {
            ConnectionParamsUDP parameters = (ConnectionParamsUDP)connectionParams;
            remote = new IPEndPoint(parameters.ipAddress, parameters.port);
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Bind(new IPEndPoint(IPAddress.Any, LocalPort));
        }

        protected override void Close()
        {
            if (socket != null)
                socket.Close();
            socket = null;
        }

        protected override void Write(byte[] data)
        {
            socket.SendTo(data, remote);
        }

        protected override int Read(byte[] buffer, int timeout)
        {
            Socket s = socket;
            if (s == null)
                return -1;
            if (!s.Poll(timeout * 1000, SelectMode.SelectRead))
                return 0;
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                return s.ReceiveFrom(buffer, ref from);
            }
            catch (SocketException)
            {
                return 0;
            }
        }
    }

    public class ConnectionTCP : Connection
    {
        private TcpClient client;

        protected override void Open()
        {
            ConnectionParamsTCP parameters = (ConnectionParamsTCP)connectionParams;
            client = new TcpClient();
            IAsyncResult result = client.BeginConnect(parameters.ipAddress, parameters.port, null, null);
            if (!result.AsyncWaitHandle.WaitOne(REPLY_TIMEOUT))
            {
                client.Close();
                throw new TimeoutException("Connection time out");
            }
            client.EndConnect(result);
            client.NoDelay = true;
        }

        protected override void Close()
        {
            if (client != null)
                client.Close();
            client = null;
        }

        protected override void Write(byte[] data)
        {
            client.GetStream().Write(data, 0, data.Length);
        }

        protected override int Read(byte[] buffer, int timeout)
        {
            TcpClient c = client;
            if (c == null || c.Client == null)
                return -1;
            if (!c.Client.Poll(timeout * 1000, SelectMode.SelectRead))
                return 0;
            int count = c.Client.Receive(buffer);
            return count == 0 ? -1 : count;
        }
    }

    public class ConnectionSerial : Connection
    {
        private SerialPort port;
        private TerminalLine terminal;
        private string switchPort = null;

        /// <summary>
        /// The device on this port may still speak Protocol 2000: the connection first sends it the
        /// instruction that switches it to Protocol 3000 when it opens the port.
        /// </summary>
        public void swithToP3k(string portName)
        {
            switchPort = portName;
        }

        protected override void Open()
        {
            ConnectionParamSerial parameters = (ConnectionParamSerial)connectionParams;
            port = new SerialPort(parameters.Port, parameters.baud, Parity.None, 8, StopBits.One);
            try
            {
                port.Open();
            }
            catch (IOException)
            {
                // A pseudo terminal has no modem lines, which SerialPort sets under Mono.
                port = null;
                terminal = new TerminalLine(parameters.Port);
            }
            if (parameters.Port == switchPort)
                Write(Protocol2000.SwitchToProtocol3000);
        }

        protected override void Close()
        {
            if (port != null)
                port.Close();
            if (terminal != null)
                terminal.Dispose();
            port = null;
            terminal = null;
        }

        protected override void Write(byte[] data)
        {
            if (terminal != null)
                terminal.Write(data);
            else
                port.Write(data, 0, data.Length);
        }

        protected override int Read(byte[] buffer, int timeout)
        {
            TerminalLine t = terminal;
            if (t != null)
                return t.Read(buffer, timeout);
            SerialPort p = port;
            if (p == null || !p.IsOpen)
                return -1;
            try
            {
                p.ReadTimeout = timeout;
                return p.Read(buffer, 0, buffer.Length);
            }
            catch (TimeoutException)
            {
                return 0;
            }
            catch (IOException)
            {
                return -1;
            }
            catch (InvalidOperationException)
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// A serial line without modem lines (a pseudo terminal, as socat makes for a cable), read and
    /// written through the C library.
    /// </summary>
    internal sealed class TerminalLine : IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc", SetLastError = true)]
        private static extern int poll([In, Out] PollFd[] fds, uint count, int timeout);

        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;
        private const short POLLIN = 1;

        private int fd;

        public TerminalLine(string path)
        {
            fd = open(path, O_RDWR | O_NOCTTY);
            if (fd < 0)
                throw new IOException("The port " + path + " cannot be opened.");
        }

        public void Write(byte[] data)
        {
            byte[] rest = data;
            while (rest.Length > 0)
            {
                long count = (long)write(fd, rest, (IntPtr)rest.Length);
                if (count <= 0)
                    throw new IOException("The port cannot be written.");
                rest = rest.Skip((int)count).ToArray();
            }
        }

        public int Read(byte[] buffer, int timeout)
        {
            if (fd < 0)
                return -1;
            PollFd[] fds = { new PollFd() { fd = fd, events = POLLIN } };
            if (poll(fds, 1, timeout) <= 0)
                return 0;
            long count = (long)read(fd, buffer, (IntPtr)buffer.Length);
            return count > 0 ? (int)count : -1;
        }

        public void Dispose()
        {
            if (fd >= 0)
                close(fd);
            fd = -1;
        }
    }
}
