// Replacement for the maker's KComm library (not to be had), written from its callers: the serial ports a
// device can be reached on.
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace KComm.Devices
{
    public static class SerialDevice
    {
        /// <summary>
        /// The serial ports of USB devices: USB serial adapters and USB modems (ttyUSB, ttyACM).
        /// </summary>
        public static List<string> GetTelvilorSerialDevices()
        {
            return GetGeneralSerialDevices().Where(p => p.Contains("USB") || p.Contains("ACM")).ToList();
        }

        public static List<string> GetGeneralSerialDevices()
        {
            return SerialPort.GetPortNames().Distinct().OrderBy(p => p).ToList();
        }
    }
}
