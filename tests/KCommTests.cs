using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Device;
using KComm;
using KComm.Connections;
using KComm.Parameters;
using KComm.Protocols;
using Xunit;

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
            if (socat != null && !socat.HasExited)
                socat.Kill();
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

    public class KCommTests
    {
        [Fact]
        public void UdpQueriesAndSetsReachTheDeviceAndTheEvent()
        {
            using (var device = new TestDevice())
            {
                var log = Path.GetTempFileName();
                Utils.LogFilePath = log;
                Utils._LOG_FILE_ACTIVE = true;
                var connection = device.Udp();
                var events = new List<string>();
                ((Protocol3000)connection.protocol).dataReceived += (data, type, kid) => { lock (events) events.Add(type + "=" + string.Join(",", data) + "@" + kid); };
                try
                {
                    Assert.True(connection.ping());
                    Assert.Equal("VS-42UHD", connection.SendCommandWaitResponse("MODEL_NAME", true));
                    Assert.Equal("UDP," + device.Device.UdpPort, connection.SendCommandWaitResponse("NET_PORT", new[] { "UDP" }, true, true));
                    connection.SendCommandWaitResponse("PROTOCOL_VERSION", true, true);
                    Assert.Equal(3, connection.protocol.protocol_ver_mayor);

                    Assert.Equal("Lab-2", connection.SendCommandWaitResponse("UNIT_NAME", new[] { "Lab-2" }, false, false));
                    Assert.Equal("Lab-2", device.Device.State.UnitName);
                    Assert.Equal("ERR 003", connection.SendCommandWaitResponse("NET_MASK", new[] { "255.0.255.0" }, false, false));
                    Assert.Equal("255.255.255.0", device.Device.State.Mask);

                    // A reply nobody waits for reaches the event from the receive thread.
                    connection.SendCommand("NET_GATEWAY", true);
                    for (int i = 0; i < 50 && !events.Contains("NET_GATEWAY=192.168.1.254@1"); i++)
                        Thread.Sleep(20);
                    lock (events)
                    {
                        Assert.Contains("MODEL_NAME=VS-42UHD@1", events);
                        Assert.Contains("NET_GATEWAY=192.168.1.254@1", events);
                        Assert.Contains("NET_MASK=ERR 003@1", events);
                    }
                }
                finally
                {
                    Utils._LOG_FILE_ACTIVE = false;
                    connection.Disconnect();
                }
                var text = File.ReadAllText(log);
                Assert.Contains("TX #MODEL-NAME?\\r", text);
                Assert.Contains("RX ~01@MODEL-NAME VS-42UHD", text);
                Utils.LogFilePath = log;
                Utils.cleanLogFile();
                Assert.False(File.Exists(log));
            }
        }

        [Fact]
        public void TcpWithoutReceiveThreadReadsWhileWaiting()
        {
            using (var device = new TestDevice())
            {
                var connection = new ConnectionTCP();
                connection.addConnectionParams(new ConnectionParamsTCP() { ipAddress = IPAddress.Loopback, port = device.Device.TcpPort, connection_type = CONNECTION_TYPE.ETH_TCP });
                connection.Connect();
                Assert.True(connection.ping());
                Assert.Equal("192.168.1.39", connection.SendCommandWaitResponse("NET_IP", true));
                Assert.Equal("10.0.0.5", connection.SendCommandWaitResponse("NET_IP", new[] { "010.000.000.005" }, false, false));
                Assert.Equal("10.0.0.5", device.Device.State.Ip);
                Assert.StartsWith("~07@MACH-NUM 7", connection.SendWaitResponse("#MACH-NUM 7\r"));
                Assert.Equal(7, device.Device.State.MachineNumber);
                connection.Disconnect();
                Assert.False(connection.isConnected());
            }
        }

        [Fact]
        public void SerialPtyConnects()
        {
            using (var device = new TestDevice(Path.Combine(Path.GetTempPath(), "ttyUSB_" + Guid.NewGuid().ToString("N"))))
            {
                var connection = new ConnectionSerial();
                var parameters = new ConnectionParamSerial() { Port = device.SerialPort, baud = 115200, connection_type = CONNECTION_TYPE.COM, hasReceiveThread = true };
                connection.swithToP3k(parameters.Port);
                connection.addConnectionParams(parameters);
                connection.Connect();
                try
                {
                    Assert.True(connection.ping());
                    Assert.Equal("34567890", connection.SendCommandWaitResponse("SERIAL_NUMBER", true));
                    Assert.Equal("1", connection.SendCommandWaitResponse("NET_DHCP", new[] { "1" }, false, false));
                    Assert.True(device.Device.State.Dhcp);
                }
                finally
                {
                    connection.Disconnect();
                }
            }
        }

        [Fact]
        public void SilentDeviceFailsThePingAndRaisesConnectionError()
        {
            var silent = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var connection = new ConnectionUDP();
            connection.addConnectionParams(new ConnectionParamsUDP() { ipAddress = IPAddress.Loopback, port = ((IPEndPoint)silent.Client.LocalEndPoint).Port, hasReceiveThread = true });
            int errors = 0;
            connection.ConnectionError += () => errors++;
            connection.Connect();
            Assert.False(connection.ping());
            Assert.Equal(1, errors);
            Assert.False(connection.isConnected());
            Assert.Equal("", connection.SendCommandWaitResponse("MODEL_NAME", true));
            connection.Disconnect();
            silent.Close();
        }

        [Fact]
        public void SecuredDeviceNeedsTheAdminLogin()
        {
            using (var device = new TestDevice(secure: true))
            {
                var connection = device.Udp();
                Assert.True(connection.isSecure());
                Assert.Equal("ERR 004", connection.SendCommandWaitResponse("UNIT_NAME", new[] { "X" }, false, false));
                Assert.False(connection.logIn("admin", "wrong"));
                Assert.Equal(Protocol.LOGIN.LOGIN_NONE, connection.protocol.loginType);
                Assert.True(connection.logIn("user", "user"));
                Assert.Equal(Protocol.LOGIN.LOGIN_USER, connection.protocol.loginType);
                Assert.True(connection.logIn("admin", "admin"));
                Assert.Equal(Protocol.LOGIN.LOGIN_NORMAL, connection.protocol.loginType);
                Assert.Equal("X", connection.SendCommandWaitResponse("UNIT_NAME", new[] { "X" }, false, false));
                connection.Disconnect();
            }
        }

        [Fact]
        public void DeviceDetailsAreReadAndSetByGroup()
        {
            using (var device = new TestDevice())
            {
                var connection = device.Udp();
                var details = new List<DeviceDetail>();
                connection.retrieveDeviceDetailsByGroupID(ref details, "Connectivity");
                Assert.Equal(new[] { "IP Address", "Gateway", "Mask", "UDP Port", "MAC Address", "DHCP" }, details.Select(d => d.Name));
                var port = details.First(d => d.Name == "UDP Port");
                Assert.Equal(device.Device.UdpPort.ToString(), port.Value);
                Assert.False(details.First(d => d.Name == "MAC Address").Editable);
                port.Value = "5001";
                Assert.Equal("UDP,5001", connection.setDeviceDetail(port));
                Assert.Equal(5001, device.Device.State.UdpPort);
                port.Value = "70000";
                Assert.Contains("ERR", connection.setDeviceDetail(port));
                connection.Disconnect();
            }
        }

        [Fact]
        public void BroadcastAddressSetsTheHostBits()
        {
            Assert.Equal("192.168.1.255", Utils.GetBroadcastAddress(IPAddress.Parse("192.168.1.39"), IPAddress.Parse("255.255.255.0")).ToString());
            Assert.Equal("10.255.255.255", Utils.GetBroadcastAddress(IPAddress.Parse("10.1.2.3"), IPAddress.Parse("255.0.0.0")).ToString());
        }
    }
}
