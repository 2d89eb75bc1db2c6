// Replacement for the maker's KComm library (not to be had), written from its callers: the parameters of a
// device connection.
using System.Net;

namespace KComm.Parameters
{
    public enum CONNECTION_TYPE
    {
        USB,
        COM,
        ETH_UDP,
        ETH_TCP
    };

    public class ConnectionParams
    {
        public CONNECTION_TYPE connection_type;

        /// <summary>
        /// With a receive thread, replies that nobody waits for reach the protocol's event as they
        /// come; without one, replies are read only while a call waits for its own.
        /// </summary>
        public bool hasReceiveThread = false;
    }

    public class ConnectionParamSerial : ConnectionParams
    {
        public string Port = "";
        public int baud = 115200;
    }

    public class ConnectionParamsUDP : ConnectionParams
    {
        public IPAddress ipAddress = IPAddress.Loopback;
        public int port = 50000;
    }

    public class ConnectionParamsTCP : ConnectionParams
    {
        public IPAddress ipAddress = IPAddress.Loopback;
        public int port = 5000;
    }
}
