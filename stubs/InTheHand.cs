// Stand-in for the Bluetooth radio library (InTheHand.Net): a radio with simulated nearby devices, listed in the
// file named by BLUETOOTH_DEVICES ("name,address,PIN" a line). Pairings are kept in the registry like a real stack's
// (BTHPORT\Parameters\Devices). A device's serial port service is a socat pty pair "COMn" / "COMn.dev" in the
// current folder, the device end served by a ReaderSimulator, registered as \Device\BthModemN in SERIALCOMM and
// under Enum\BTHENUM. Ports of paired devices come back when the radio is first used in a later run.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using InTheHand.Net.Bluetooth;
using Microsoft.Win32;
using Stubs;

namespace InTheHand.Net
{
    public sealed class BluetoothAddress
    {
        readonly ulong value;

        BluetoothAddress(ulong value) { this.value = value; }

        public static BluetoothAddress Parse(string text)
        {
            return new BluetoothAddress(ulong.Parse(text.Replace(":", ""), NumberStyles.HexNumber));
        }

        public override string ToString() { return value.ToString("X12"); }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }

    public static class BluetoothSecurity
    {
        public static bool PairRequest(BluetoothAddress device, string pin)
        {
            string[] d = Radio.Find(device.ToString());
            if (d == null || d[2] != pin) return false;
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Radio.Paired + "\\" + d[1])) k.SetValue("Name", d[0]);
            return true;
        }

        public static bool RemoveDevice(BluetoothAddress device)
        {
            string address = device.ToString();
            if (!Radio.IsPaired(address)) return false;
            Radio.Close(address);
            Registry.LocalMachine.DeleteSubKeyTree(Radio.Paired + "\\" + address);
            return true;
        }
    }

    static class Radio
    {
        public const string Paired = @"SYSTEM\CurrentControlSet\Services\BTHPORT\Parameters\Devices";
        const string SerialComm = @"HARDWARE\DEVICEMAP\SERIALCOMM";
        const string Services = @"SYSTEM\CurrentControlSet\Enum\BTHENUM\{00001101-0000-1000-8000-00805f9b34fb}_LOCALMFG&0000";
        static readonly Dictionary<string, Process> links = new Dictionary<string, Process>();
        static readonly Dictionary<string, ReaderSimulator> readers = new Dictionary<string, ReaderSimulator>();

        static Radio()
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Services))
                if (k != null)
                    foreach (string instance in k.GetSubKeyNames())
                        Link((string)k.OpenSubKey(instance + @"\Device Parameters").GetValue("PortName"));
        }

        /// <summary>
        /// The nearby devices as { name, address, PIN }.
        /// </summary>
        public static IEnumerable<string[]> Nearby()
        {
            string file = Environment.GetEnvironmentVariable("BLUETOOTH_DEVICES");
            if (file == null || !File.Exists(file)) return new string[0][];
            return File.ReadAllLines(file).Select(l => l.Split(',').Select(f => f.Trim()).ToArray()).Where(f => f.Length == 3)
                .Select(f => new[] { f[0], BluetoothAddress.Parse(f[1]).ToString(), f[2] }).ToList();
        }

        public static string[] Find(string address) { return Nearby().FirstOrDefault(d => d[1] == address); }

        public static bool IsPaired(string address) { return Name(address) != null; }

        /// <summary>
        /// The name a paired device was remembered by, else null.
        /// </summary>
        public static string Name(string address)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Paired + "\\" + address)) return k == null ? null : (string)k.GetValue("Name");
        }

        static string Instance(string address) { return Services + @"\8&0&" + address + "_C00000000"; }

        public static string PortOf(string address)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Instance(address) + @"\Device Parameters"))
                return k == null ? null : (string)k.GetValue("PortName");
        }

        /// <summary>
        /// Installs the device's serial port: the next free COMn, its link and its registry entries.
        /// </summary>
        public static void Open(string address)
        {
            if (PortOf(address) != null) return;
            RegistryKey comm = Registry.LocalMachine.CreateSubKey(SerialComm);
            List<string> used = comm.GetValueNames().Select(v => comm.GetValue(v) as string).ToList();
            int n = 1, m = 0;
            while (used.Contains("COM" + n) || File.Exists("COM" + n)) n++;
            while (comm.GetValue(@"\Device\BthModem" + m) != null) m++;
            string port = "COM" + n;
            Link(port);
            comm.SetValue(@"\Device\BthModem" + m, port);
            comm.Close();
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Instance(address) + @"\Device Parameters")) k.SetValue("PortName", port);
        }

        public static void Close(string address)
        {
            string port = PortOf(address);
            if (port == null) return;
            using (RegistryKey comm = Registry.LocalMachine.CreateSubKey(SerialComm))
                foreach (string n in comm.GetValueNames())
                    if (n.StartsWith(@"\Device\BthModem") && (comm.GetValue(n) as string) == port) comm.DeleteValue(n);
            Registry.LocalMachine.DeleteSubKeyTree(Instance(address));
            if (readers.ContainsKey(port)) { readers[port].Dispose(); readers.Remove(port); }
            if (links.ContainsKey(port)) { links[port].StandardInput.Close(); links[port].WaitForExit(); links.Remove(port); }
        }

        /// <summary>
        /// The serial link: a pty pair in the current folder, the device end answered by a simulated reader.
        /// socat ends (and removes its links) when its shell's input closes, at the latest when this process ends.
        /// </summary>
        static void Link(string port)
        {
            Process socat = Process.Start(new ProcessStartInfo("sh", "-c 'socat -d -d pty,raw,echo=0,link=" + port + " pty,raw,echo=0,link=" + port + ".dev & read x; kill $!; wait'")
                { UseShellExecute = false, RedirectStandardError = true, RedirectStandardInput = true });
            string line;
            while ((line = socat.StandardError.ReadLine()) != null && !line.Contains("starting data transfer loop")) { }
            links[port] = socat;
            readers[port] = new ReaderSimulator(Path.GetFullPath(port + ".dev"));
            readers[port].Start();
        }
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(BluetoothAddress address)
        {
            DeviceAddress = address;
            string[] d = Radio.Find(address.ToString());
            DeviceName = Radio.Name(address.ToString()) ?? (d == null ? address.ToString() : d[0]);
        }

        public BluetoothAddress DeviceAddress { get; private set; }
        public string DeviceName { get; private set; }

        /// <summary>
        /// Turning on the serial port service of a paired device in range installs its COM port.
        /// </summary>
        public void SetServiceState(Guid service, bool state)
        {
            string address = DeviceAddress.ToString();
            if (service != BluetoothService.SerialPort || !Radio.IsPaired(address) || (state && Radio.Find(address) == null))
                throw new InvalidOperationException("The device's service can't be set");
            if (state) Radio.Open(address); else Radio.Close(address);
        }
    }

    public class BluetoothClient
    {
        /// <summary>
        /// Paired devices count as authenticated and remembered, those in range and not paired as unknown.
        /// </summary>
        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices, bool authenticated, bool remembered, bool unknown)
        {
            List<string> addresses = new List<string>();
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Radio.Paired))
                if (k != null && (authenticated || remembered)) addresses.AddRange(k.GetSubKeyNames().Select(a => a.ToUpperInvariant()));
            if (unknown) addresses.AddRange(Radio.Nearby().Select(d => d[1]).Where(a => !addresses.Contains(a)));
            return addresses.Take(maxDevices).Select(a => new BluetoothDeviceInfo(BluetoothAddress.Parse(a))).ToArray();
        }
    }
}
