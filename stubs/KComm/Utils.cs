// Replacement for the maker's KComm library (not to be had), written from its callers: the traffic log and
// address arithmetic.
using System;
using System.IO;
using System.Net;

namespace KComm
{
    public static class Utils
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// The file the connections append what they send and receive to while _LOG_FILE_ACTIVE is set.
        /// </summary>
        public static string LogFilePath = "log.txt";

        public static bool _LOG_FILE_ACTIVE = false;

        internal static void Log(string direction, string text)
        {
            if (!_LOG_FILE_ACTIVE || string.IsNullOrEmpty(LogFilePath))
                return;
            try
            {
                lock (logLock)
                {
                    File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + direction + " "
                        + text.Replace("\r", "\\r").Replace("\n", "\\n") + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes the log file; logging starts it again.
        /// </summary>
        public static void cleanLogFile()
        {
            lock (logLock)
            {
                if (File.Exists(LogFilePath))
                    File.Delete(LogFilePath);
            }
        }

        /// <summary>
        /// The address with every host bit set: 192.168.1.39 with 255.255.255.0 gives 192.168.1.255.
        /// </summary>
        public static IPAddress GetBroadcastAddress(IPAddress address, IPAddress subnetMask)
        {
            byte[] ip = address.GetAddressBytes();
            byte[] mask = subnetMask.GetAddressBytes();
            if (ip.Length != mask.Length)
                throw new ArgumentException("The address and the mask are of different lengths.");
            byte[] broadcast = new byte[ip.Length];
            for (int i = 0; i < ip.Length; i++)
                broadcast[i] = (byte)(ip[i] | (mask[i] ^ 255));
            return new IPAddress(broadcast);
        }
    }
}
