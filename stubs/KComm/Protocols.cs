// Replacement for the maker's KComm library (not to be had), written from its callers: the protocols a
// connection speaks. Protocol3000 is the text protocol the devices here speak; the other protocol classes
// that ConnectionDlg offers stand in over the same framing, with only the differences their callers show.
using System.Collections.Generic;

namespace KComm.Protocols
{
    public enum ProtocolName
    {
        p3000,
        p3001,
        p2000,
        VSII,
        MV5,
        MV5K,
        PK,
        PLUMEN,
        LIGHTWARE
    };

    public abstract class Protocol
    {
        public enum LOGIN
        {
            LOGIN_NONE,
            LOGIN_NORMAL,
            LOGIN_USER
        };

        public int protocol_ver_mayor = 0;
        public int protocol_ver_minor = 0;

        /// <summary>
        /// The rights of the last login: LOGIN_NORMAL is full rights, LOGIN_USER may only read.
        /// </summary>
        public LOGIN loginType = LOGIN.LOGIN_NONE;

        /// <summary>
        /// The text that asks the device to answer without a command.
        /// </summary>
        internal abstract string Handshake { get; }

        internal abstract string BuildCommand(string name, string[] parameters, bool isQuery);

        /// <summary>
        /// Splits a reply line into the caller's command name ("" for the handshake reply), the
        /// data and the machine number; false when the line is not a reply.
        /// </summary>
        internal abstract bool ParseReply(string line, out string name, out string[] data, out int kid);

        internal abstract void OnReply(string[] data, string type, int kid);

        internal virtual void OnHandshake(string[] data, int kid)
        {
        }
    }

    /// <summary>
    /// Protocol 3000: commands "#NAME params\r" and queries "#NAME? params\r", parameters separated
    /// by ','; replies "~NN@NAME params\r\n" with NN the machine number, "ERR nnn" as the
    /// parameters of a failed command; the handshake "#\r" is answered "~NN@ OK". A name's '_' goes
    /// on the wire as '-', and each reply comes back under the name the caller sent.
    /// </summary>
    public class Protocol3000 : Protocol
    {
        public delegate void dataReceivedHandler(string[] data, string type, int kid);
        public event dataReceivedHandler dataReceived;

        /// <summary>
        /// When set, each command is addressed to KnetId ("#NN@NAME").
        /// </summary>
        public bool UseKnetId;
        private readonly Dictionary<string, string> callerNames = new Dictionary<string, string>();

        /// <summary>
        /// The machine number that commands are addressed to when K-NET addressing is on.
        /// </summary>
        public int KnetId = 1;

        public Protocol3000(bool useKnetId)
        {
            UseKnetId = useKnetId;
        }

        internal override string Handshake
        {
            get { return "#\r"; }
        }

        internal override string BuildCommand(string name, string[] parameters, bool isQuery)
        {
            string wire = name.Replace('_', '-');
            lock (callerNames)
                callerNames[wire] = name;
            string text = "#" + (UseKnetId ? KnetId.ToString("00") + "@" : "") + wire + (isQuery ? "?" : "");
            if (parameters != null && parameters.Length > 0)
                text += " " + string.Join(",", parameters);
            return text + "\r";
        }

        internal override bool ParseReply(string line, out string name, out string[] data, out int kid)
        {
            name = "";
            data = new string[] { "" };
            kid = 0;
            line = line.Trim();
            int at = line.IndexOf('@');
            if (!line.StartsWith("~") || at < 0 || !int.TryParse(line.Substring(1, at - 1), out kid))
                return false;

            string rest = line.Substring(at + 1);
            if (rest.StartsWith("ERR"))
            {
                data = new string[] { rest };
                return true;
            }

            int space = rest.IndexOf(' ');
            string wire = space < 0 ? rest : rest.Substring(0, space);
            string parameters = space < 0 ? "" : rest.Substring(space + 1).Trim();
            lock (callerNames)
            {
                if (!callerNames.TryGetValue(wire, out name))
                    name = wire.Replace('-', '_');
            }
            data = parameters.StartsWith("ERR") ? new string[] { parameters } : parameters.Split(',');
            return true;
        }

        internal override void OnReply(string[] data, string type, int kid)
        {
            if (type == "PROTOCOL_VERSION")
            {
                string[] version = data[0].Split('.');
                int.TryParse(version[0], out protocol_ver_mayor);
                if (version.Length > 1)
                    int.TryParse(version[1], out protocol_ver_minor);
            }
            RaiseDataReceived(data, type, kid);
        }

        protected void RaiseDataReceived(string[] data, string type, int kid)
        {
            dataReceivedHandler handler = dataReceived;
            if (handler != null)
                handler(data, type, kid);
        }
    }

    public class Protocol3001 : Protocol3000
    {
        public Protocol3001() : base(false)
        {
        }
    }

    /// <summary>
    /// Stands in for Protocol 2000 over the Protocol 3000 framing; the handshake reply is reported
    /// through dataReceived with the type "HANDSHAKE".
    /// </summary>
    public class Protocol2000 : Protocol3000
    {
        /// <summary>
        /// The Protocol 2000 instruction that switches a device to Protocol 3000.
        /// </summary>
        internal static readonly byte[] SwitchToProtocol3000 = { 0x38, 0x80, 0x83, 0x81 };

        public Protocol2000() : base(false)
        {
        }

        internal override void OnHandshake(string[] data, int kid)
        {
            RaiseDataReceived(data, "HANDSHAKE", kid);
        }
    }

    public class ProtocolLuments : Protocol3000
    {
        public readonly ProtocolName Name;

        public ProtocolLuments(ProtocolName name) : base(false)
        {
            Name = name;
        }
    }

    public class ProtocolMV5 : ProtocolLuments
    {
        public ProtocolMV5(ProtocolName name) : base(name)
        {
        }
    }

    public class ProtocolRFC : Protocol3000
    {
        public ProtocolRFC() : base(false)
        {
        }
    }

    /// <summary>
    /// Stands in for the native protocols of other makers' devices over the Protocol 3000 framing;
    /// like Protocol2000 it reports the handshake reply as "HANDSHAKE".
    /// </summary>
    public class PLumensNative : ProtocolLuments
    {
        public PLumensNative(ProtocolName name) : base(name)
        {
        }

        internal override void OnHandshake(string[] data, int kid)
        {
            RaiseDataReceived(data, "HANDSHAKE", kid);
        }
    }
}
