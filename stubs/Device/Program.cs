// Stand-in for a device: the command line that starts it (see Device.cs).
using System;
using System.Threading;

namespace Device
{
    public static class Program
    {
        const string USAGE = "Device [--udp PORT] [--tcp PORT] [--serial PATH] [--model NAME] [--name NAME] [--version V]\n"
            + "       [--id MACHINE_NUMBER] [--ip IP] [--secure] [--password ADMIN_PASSWORD] [--user-password USER_PASSWORD]";

        public static int Main(string[] args)
        {
            DeviceState state = new DeviceState();
            int udp = 50000;
            int tcp = 5000;
            string serial = null;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--udp": udp = int.Parse(args[++i]); break;
                        case "--tcp": tcp = int.Parse(args[++i]); break;
                        case "--serial": serial = args[++i]; break;
                        case "--model": state.Model = args[++i]; break;
                        case "--name": state.UnitName = args[++i]; break;
                        case "--version": state.Version = args[++i]; break;
                        case "--id": state.MachineNumber = int.Parse(args[++i]); break;
                        case "--ip": state.Ip = args[++i]; break;
                        case "--secure": state.Secure = true; break;
                        case "--password": state.AdminPassword = args[++i]; break;
                        case "--user-password": state.UserPassword = args[++i]; break;
                        default: throw new ArgumentException(args[i]);
                    }
                }
            }
            catch (Exception)
            {
                Console.Error.WriteLine(USAGE);
                return 2;
            }

            state.UdpPort = udp;
            state.TcpPort = tcp;
            Device device = new Device(state);
            device.Start(udp, tcp, serial);
            Console.WriteLine("Device " + state.Model + " listening on 127.0.0.1 UDP " + device.UdpPort + ", TCP " + device.TcpPort
                + (serial != null ? ", serial " + serial : ""));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
