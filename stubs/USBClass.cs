// Stand-in for USB.USBClass (USB device enumeration): reports the simulated USB devices of the run, listed in the file
// named by the environment variable PETREADER_USB_DEVICES, one a line: "vid pid class port" with hex ids, e.g.
// "25E5 0010 Ports COM7"; for a "HIDClass" bootloader the last field is the file its firmware is written to.
using System;
using System.IO;

namespace USB
{
    public static class USBClass
    {
        public struct DeviceProperties
        {
            public string COMPort;
        }

        public static bool GetUSBDevice(uint vid, uint pid, ref DeviceProperties properties, bool getCOMPort, string deviceClass = null)
        {
            string line = Find(vid, pid, deviceClass);
            if (line != null && getCOMPort) properties.COMPort = Fields(line)[3];
            return line != null;
        }

        internal static string DevicesFile { get { return Environment.GetEnvironmentVariable("PETREADER_USB_DEVICES"); } }

        internal static string[] Fields(string line)
        {
            return line.Trim().Split(new[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);
        }

        // The line of the device with these ids (and class, when one is given), or null.
        internal static string Find(long vid, long pid, string deviceClass)
        {
            if (string.IsNullOrEmpty(DevicesFile) || !File.Exists(DevicesFile)) return null;
            foreach (string line in File.ReadAllLines(DevicesFile))
            {
                string[] d = Fields(line);
                if (d.Length == 4 && Convert.ToInt64(d[0], 16) == vid && Convert.ToInt64(d[1], 16) == pid && (deviceClass == null || d[2] == deviceClass))
                    return line;
            }
            return null;
        }
    }
}
