using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Device;
using KComm.Connections;
using KComm.Parameters;
using KComm.Protocols;

namespace Tests
{
    /// <summary>
    /// A device stand-in on free ports of 127.0.0.1, and a serial cable made of a socat pty pair.
    /// </summary>
    public sealed class TestDevice : IDisposable
    {
        public readonly Device.Device Device;
        private Process socat;
        public string SerialPort;

        /// <param name="serialLink">The cable's end for the program, for a device on a serial port too.</param>
        public TestDevice(string serialLink = null, bool secure = false)
        {
            string devicePort = null;
            if (serialLink != null)
            {
                SerialPort = serialLink;
                devicePort = Path.Combine(Path.GetTempPath(), "device_" + Guid.NewGuid().ToString("N"));
                socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + SerialPort + " pty,raw,echo=0,link=" + devicePort) { UseShellExecute = false });
                for (int i = 0; i < 50 && !(File.Exists(SerialPort) && File.Exists(devicePort)); i++)
                    Thread.Sleep(100);
            }
            var state = new DeviceState() { Secure = secure };
            Device = new Device.Device(state);
            Device.Start(0, 0, devicePort);
            state.UdpPort = Device.UdpPort;
            state.TcpPort = Device.TcpPort;
        }

        public void Dispose()
        {
            Device.Stop();
            // A SIGTERM lets socat remove its links; Kill would leave them for the next port list.
            if (socat != null && !socat.HasExited)
            {
                Process.Start(new ProcessStartInfo("kill", socat.Id.ToString()) { UseShellExecute = false }).WaitForExit();
                socat.WaitForExit(5000);
            }
        }

        public ConnectionUDP Udp(bool receiveThread = true)
        {
            var connection = new ConnectionUDP();
            connection.protocol = new Protocol3000(false);
            connection.addConnectionParams(new ConnectionParamsUDP() { ipAddress = IPAddress.Loopback, port = Device.UdpPort, connection_type = CONNECTION_TYPE.ETH_UDP, hasReceiveThread = receiveThread });
            connection.Connect();
            return connection;
        }
    }
}
