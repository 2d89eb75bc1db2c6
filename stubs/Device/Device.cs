// Stand-in for a device (none is on these machines): it speaks Protocol 3000 on 127.0.0.1 over UDP and TCP and
// on a serial port (the far end of a socat pty), answers from the state it holds, applies set commands and
// rejects bad values with ERR, supports security with a login, and prints what it receives.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Device
{
    public class DeviceState
    {
        public int MachineNumber = 1;
        public string UnitName = "Room-1";
        public string Model = "VS-42UHD";
        public string Version = "1.10";
        public string SerialNumber = "34567890";
        public string Mac = "00-1D-56-01-02-03";
        public string Ip = "192.168.1.39";
        public string Mask = "255.255.255.0";
        public string Gateway = "192.168.1.254";
        public int UdpPort = 50000;
        public int TcpPort = 5000;
        public bool Dhcp = false;
        public bool Secure = false;
        public string AdminPassword = "admin";
        public string UserPassword = "user";
        /// <summary>
        /// "ADMIN", "USER", or null when nobody is logged in.
        /// </summary>
        public string Login = null;
        /// <summary>
        /// The files received by the file load, by name, and whether each matched its CRC.
        /// </summary>
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public Dictionary<string, bool> FileOk = new Dictionary<string, bool>();
        /// <summary>
        /// Faults to try the program against: the acknowledgment of this packet number is lost
        /// once; from this packet number on the device answers nothing more.
        /// </summary>
        public int LoseAckOf = 0;
        public int SilentFromPacket = 0;
    }

    public class Device
    {
        // Protocol 3000 error codes.
        const string ERR_SYNTAX = "ERR 001";
        const string ERR_COMMAND = "ERR 002";
        const string ERR_RANGE = "ERR 003";
        const string ERR_NOT_AUTHORIZED = "ERR 004";
        const string ERR_CRC = "ERR 008";

        public readonly DeviceState State;
        public int UdpPort { get; private set; }
        public int TcpPort { get; private set; }

        private readonly object stateLock = new object();
        private readonly Dictionary<string, Session> udpSessions = new Dictionary<string, Session>();
        private Session current;
        private UdpClient udp;
        private TcpListener tcp;
        private SerialPort serial;
        private System.IO.Stream serialStream;
        private volatile bool running;
        private readonly List<IDisposable> open = new List<IDisposable>();

        public Device(DeviceState state)
        {
            State = state;
        }

        /// <summary>
        /// Listens on 127.0.0.1 on the UDP and TCP ports (0 takes a free one, -1 none) and on the
        /// serial port when one is named.
        /// </summary>
        public void Start(int udpPort, int tcpPort, string serialPort)
        {
            running = true;
            if (udpPort >= 0)
            {
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
                UdpPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
                Run(UdpLoop);
            }
            if (tcpPort >= 0)
            {
                tcp = new TcpListener(IPAddress.Loopback, tcpPort);
                tcp.Start();
                TcpPort = ((IPEndPoint)tcp.LocalEndpoint).Port;
                Run(TcpLoop);
            }
            if (!string.IsNullOrEmpty(serialPort))
            {
                serial = new SerialPort(serialPort, 115200, Parity.None, 8, StopBits.One);
                serial.ReadTimeout = 200;
                try
                {
                    serial.Open();
                    serialStream = serial.BaseStream;
                }
                catch (System.IO.IOException)
                {
                    // A pseudo terminal has no modem lines, which SerialPort sets under Mono.
                    serial = null;
                    serialStream = new System.IO.FileStream(serialPort, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite, 1);
                }
                Run(SerialLoop);
            }
        }

        public void Stop()
        {
            running = false;
            if (udp != null)
                udp.Close();
            if (tcp != null)
                tcp.Stop();
            if (serialStream != null)
                serialStream.Close();
            lock (open)
            {
                foreach (IDisposable d in open)
                    d.Dispose();
            }
        }

        private static void Run(ThreadStart loop)
        {
            Thread thread = new Thread(loop);
            thread.IsBackground = true;
            thread.Start();
        }

        private void UdpLoop()
        {
            try
            {
                while (running)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = udp.Receive(ref from);
                    Session session;
                    if (!udpSessions.TryGetValue(from.ToString(), out session))
                        udpSessions[from.ToString()] = session = new Session();
                    foreach (byte[] reply in Feed(session, "UDP", data, data.Length))
                        udp.Send(reply, reply.Length, from);
                }
            }
            catch (Exception)
            {
            }
        }

        private void TcpLoop()
        {
            try
            {
                while (running)
                {
                    TcpClient client = tcp.AcceptTcpClient();
                    lock (open)
                        open.Add(client);
                    Run(() => TcpClientLoop(client));
                }
            }
            catch (Exception)
            {
            }
        }

        private void TcpClientLoop(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                Session session = new Session();
                byte[] buffer = new byte[4096];
                int count;
                while (running && (count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    foreach (byte[] reply in Feed(session, "TCP", buffer, count))
                        stream.Write(reply, 0, reply.Length);
                }
            }
            catch (Exception)
            {
            }
            client.Close();
        }

        private void SerialLoop()
        {
            Session session = new Session();
            byte[] buffer = new byte[4096];
            while (running)
            {
                int count;
                try
                {
                    count = serialStream.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    return;
                }
                if (count <= 0)
                {
                    Thread.Sleep(50);
                    continue;
                }
                foreach (byte[] reply in Feed(session, "SERIAL", buffer, count))
                {
                    serialStream.Write(reply, 0, reply.Length);
                    serialStream.Flush();
                }
            }
        }

        /// <summary>
        /// What one sender is doing: typing a command, or sending a file's packets.
        /// </summary>
        private class Session
        {
            public readonly StringBuilder Line = new StringBuilder();
            public readonly List<byte> Frame = new List<byte>();
            public string LoadName = null;
            public int LoadSize;
            public int LoadCrc;
            public int NextPacket;
            public List<byte> Data;
            public bool LoadDone;
        }

        /// <summary>
        /// Takes what a sender sent: commands ending with CR, or, after LOAD, the file's packets;
        /// returns the replies. Bytes that are not text (a Protocol 2000 instruction) are dropped.
        /// </summary>
        private List<byte[]> Feed(Session session, string channel, byte[] buffer, int count)
        {
            List<byte[]> replies = new List<byte[]>();
            bool binary = false;
            for (int i = 0; i < count; i++)
            {
                byte b = buffer[i];
                if (session.LoadName != null)
                {
                    if (!(session.LoadDone && session.Frame.Count == 0 && b == '#'))
                    {
                        session.Frame.Add(b);
                        string reply = Packet(session);
                        if (reply != null)
                            replies.Add(Encoding.ASCII.GetBytes(reply));
                        continue;
                    }
                    // A command after the file's last packet ends the file load.
                    session.LoadName = null;
                }
                if (b >= 0x80)
                    binary = true;
                else if (b == '\r' || b == '\n')
                {
                    if (session.Line.Length > 0)
                    {
                        string reply = Handle(channel, session.Line.ToString(), session);
                        if (reply != "")
                            replies.Add(Encoding.ASCII.GetBytes(reply));
                    }
                    session.Line.Clear();
                }
                else
                    session.Line.Append((char)b);
            }
            if (binary)
                Console.WriteLine("(a Protocol 2000 instruction was received: the device speaks Protocol 3000)");
            return replies;
        }

        /// <summary>
        /// A file packet: number and length (two bytes each, high byte first), the data, and the
        /// data's CRC. Returns the acknowledgment once the packet is whole, else null.
        /// </summary>
        private string Packet(Session session)
        {
            List<byte> f = session.Frame;
            if (f.Count < 4 || f.Count < 6 + ((f[2] << 8) | f[3]))
                return null;
            int number = (f[0] << 8) | f[1];
            int length = (f[2] << 8) | f[3];
            byte[] data = f.Skip(4).Take(length).ToArray();
            int crc = (f[4 + length] << 8) | f[5 + length];
            f.Clear();

            string answer;
            lock (stateLock)
            {
                if (State.SilentFromPacket > 0 && number >= State.SilentFromPacket)
                {
                    Console.WriteLine("packet " + number + " of " + session.LoadName + ": not answered");
                    return null;
                }
                if (number == session.NextPacket - 1)
                    answer = "OK";
                else if (number != session.NextPacket || session.LoadDone)
                    answer = ERR_RANGE;
                else if (Crc(data) != crc)
                    answer = ERR_CRC;
                else
                {
                    session.Data.AddRange(data);
                    session.NextPacket++;
                    answer = "OK";
                    if (session.Data.Count >= session.LoadSize)
                    {
                        session.LoadDone = true;
                        byte[] file = session.Data.ToArray();
                        State.Files[session.LoadName] = file;
                        State.FileOk[session.LoadName] = file.Length == session.LoadSize && Crc(file) == session.LoadCrc;
                        Console.WriteLine("received " + session.LoadName + ": " + file.Length + " bytes, CRC "
                            + (State.FileOk[session.LoadName] ? "OK" : "does not match"));
                    }
                }
                Console.WriteLine("packet " + number + " of " + session.LoadName + " (" + length + " bytes): " + answer);
                if (State.LoseAckOf == number && answer == "OK")
                {
                    State.LoseAckOf = 0;
                    Console.WriteLine("  its acknowledgment is lost");
                    return null;
                }
                return "~" + State.MachineNumber.ToString("00") + "@LOAD " + number + " " + answer + "\r\n";
            }
        }

        /// <summary>
        /// CRC-16, polynomial 0x1021, starting from 0, most significant bit first.
        /// </summary>
        private static int Crc(byte[] data)
        {
            int crc = 0;
            foreach (byte b in data)
            {
                crc ^= b << 8;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
            }
            return crc;
        }

        /// <summary>
        /// Answers one command line; "" when the command is addressed to another machine.
        /// </summary>
        private string Handle(string channel, string line, Session session)
        {
            Console.WriteLine(channel + " < " + line);
            string reply;
            lock (stateLock)
            {
                current = session;
                reply = Answer(line);
                if (reply == null)
                    return "";
                reply = "~" + State.MachineNumber.ToString("00") + "@" + reply;
            }
            Console.WriteLine(channel + " > " + reply);
            return reply + "\r\n";
        }

        private string Answer(string line)
        {
            Match m = Regex.Match(line.Trim(), @"^#(?:(\d+)@)?([A-Za-z0-9_-]*)(\?)?(?:\s+(.*))?$");
            if (!m.Success)
                return ERR_SYNTAX;
            if (m.Groups[1].Success && int.Parse(m.Groups[1].Value) != State.MachineNumber)
                return null;

            string name = m.Groups[2].Value.ToUpper();
            bool query = m.Groups[3].Success;
            string[] p = m.Groups[4].Success ? m.Groups[4].Value.Split(',').Select(x => x.Trim()).ToArray() : new string[0];
            if (name == "")
                return " OK";

            string value = query ? Query(name, p) : Set(name, p);
            return name + " " + value;
        }

        private string Query(string name, string[] p)
        {
            switch (name)
            {
                case "PROTOCOL-VERSION": return "3.0";
                case "MODEL-NAME": return State.Model;
                case "UNIT-NAME": return State.UnitName;
                case "UNIT-VERSION": return State.Version;
                case "SERIAL-NUMBER": return State.SerialNumber;
                case "NET-MAC": return State.Mac;
                case "NET-IP": return State.Ip;
                case "NET-MASK": return State.Mask;
                case "NET-GATEWAY": return State.Gateway;
                case "NET-DHCP": return State.Dhcp ? "1" : "0";
                case "MACH-NUM": return State.MachineNumber.ToString();
                case "SECUR": return State.Secure ? "1" : "0";
                case "NET-PORT":
                    if (p.Length == 1 && p[0].ToUpper() == "UDP")
                        return "UDP," + State.UdpPort;
                    if (p.Length == 1 && p[0].ToUpper() == "TCP")
                        return "TCP," + State.TcpPort;
                    return ERR_RANGE;
            }
            return ERR_COMMAND;
        }

        private string Set(string name, string[] p)
        {
            switch (name)
            {
                case "LOGIN":
                    if (p.Length == 2 && p[0].ToLower() == "admin" && p[1] == State.AdminPassword)
                        State.Login = "ADMIN";
                    else if (p.Length == 2 && p[0].ToLower() == "user" && p[1] == State.UserPassword)
                        State.Login = "USER";
                    else
                        return ERR_NOT_AUTHORIZED;
                    return State.Login;
                case "LOGOUT":
                    State.Login = null;
                    return "OK";
                // In this stub RESET only logs out and answers OK, so the unit keeps running and
                // its connections stay open, unlike a real Protocol 3000 unit, which restarts on
                // RESET.
                case "RESET":
                    State.Login = null;
                    return "OK";
            }

            if (State.Secure && State.Login != "ADMIN")
                return ERR_NOT_AUTHORIZED;
            int size, crc;
            switch (name)
            {
                case "FS-FORMAT":
                    State.Files.Clear();
                    State.FileOk.Clear();
                    return "OK";
                case "ERASE":
                    return p.Length == 3 ? string.Join(",", p) + " OK" : ERR_SYNTAX;
                case "LOAD":
                    if (p.Length < 3 || !int.TryParse(p[1], out size) || size <= 0 || !int.TryParse(p[2], out crc))
                        return ERR_SYNTAX;
                    current.LoadName = p[0];
                    current.LoadSize = size;
                    current.LoadCrc = crc;
                    current.NextPacket = 1;
                    current.Data = new List<byte>();
                    current.LoadDone = false;
                    current.Frame.Clear();
                    return string.Join(",", p) + " READY";
                case "LOAD-DONE":
                    if (p.Length != 1 || !State.FileOk.ContainsKey(p[0]))
                        return ERR_RANGE;
                    return State.FileOk[p[0]] ? p[0] + " OK" : ERR_CRC;
                // UPGRADE here only takes the version from its first parameter, clears the loaded
                // files and answers OK, without restarting the unit or closing any connection,
                // unlike a real unit, which restarts to run the new firmware.
                case "UPGRADE":
                    if (State.Files.Count == 0)
                        return ERR_RANGE;
                    if (State.FileOk.Values.Any(ok => !ok))
                        return ERR_CRC;
                    if (p.Length > 0 && p[0] != "")
                        State.Version = p[0];
                    Console.WriteLine("upgraded to version " + State.Version + " from " + string.Join(", ", State.Files.Keys));
                    State.Files.Clear();
                    State.FileOk.Clear();
                    return "OK";
            }

            if (State.Secure && State.Login != "ADMIN")
                return ERR_NOT_AUTHORIZED;
            if (p.Length == 0)
                return ERR_SYNTAX;

            string ip;
            int number;
            switch (name)
            {
                case "UNIT-NAME":
                    if (!Regex.IsMatch(p[0], "^[A-Za-z0-9_-]{1,14}$") || p[0].StartsWith("-") || p[0].EndsWith("-"))
                        return ERR_RANGE;
                    return State.UnitName = p[0];
                case "NET-IP":
                    if ((ip = Address(p[0])) == null || ip == "0.0.0.0" || ip.StartsWith("127."))
                        return ERR_RANGE;
                    return State.Ip = ip;
                case "NET-GATEWAY":
                    if ((ip = Address(p[0])) == null)
                        return ERR_RANGE;
                    return State.Gateway = ip;
                case "NET-MASK":
                    if ((ip = Address(p[0])) == null || !IsMask(ip))
                        return ERR_RANGE;
                    return State.Mask = ip;
                case "NET-DHCP":
                    if (p[0] != "0" && p[0] != "1")
                        return ERR_RANGE;
                    State.Dhcp = p[0] == "1";
                    return p[0];
                case "NET-PORT":
                    if (p.Length != 2 || !int.TryParse(p[1], out number) || number < 1 || number > 65535)
                        return ERR_RANGE;
                    if (p[0].ToUpper() == "UDP")
                        State.UdpPort = number;
                    else if (p[0].ToUpper() == "TCP")
                        State.TcpPort = number;
                    else
                        return ERR_RANGE;
                    return p[0].ToUpper() + "," + number;
                case "MACH-NUM":
                    if (!int.TryParse(p[0], out number) || number < 0 || number > 99)
                        return ERR_RANGE;
                    State.MachineNumber = number;
                    return number.ToString();
                case "SECUR":
                    if (p[0] != "0" && p[0] != "1")
                        return ERR_RANGE;
                    State.Secure = p[0] == "1";
                    return p[0];
            }
            return ERR_COMMAND;
        }

        /// <summary>
        /// The plain form of an IPv4 address written with or without leading zeros, or null.
        /// </summary>
        private static string Address(string text)
        {
            string[] parts = text.Split('.');
            int part;
            if (parts.Length != 4 || parts.Any(x => !int.TryParse(x, out part) || part < 0 || part > 255))
                return null;
            return string.Join(".", parts.Select(x => int.Parse(x).ToString()));
        }

        private static bool IsMask(string mask)
        {
            uint bits = mask.Split('.').Aggregate(0u, (a, x) => (a << 8) | uint.Parse(x));
            return bits != 0 && ((~bits + 1) & ~bits) == 0;
        }
    }
}
