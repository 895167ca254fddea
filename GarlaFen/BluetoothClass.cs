using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace GarlaFen
{
    /// <summary>
    /// Bluetooth devices seen by the radio, each as "name µ port µ address" (address as 12 hex digits,
    /// port empty while the device has no serial port).
    /// </summary>
    public static class BluetoothClass
    {
        public static IList<string> GetDevicesBluetooth()
        {
            return DeviceList(new BluetoothClient().DiscoverDevices(255, true, true, true), ReaderBluetooth.AvailableConnections());
        }

        public static IList<string> GetRememberedDevicesBluetooth(List<string> ports)
        {
            return DeviceList(new BluetoothClient().DiscoverDevices(255, true, true, false), ports);
        }

        static IList<string> DeviceList(BluetoothDeviceInfo[] devices, IList<string> ports)
        {
            List<string> list = new List<string>();
            foreach (BluetoothDeviceInfo device in devices)
            {
                string address = device.DeviceAddress.ToString();
                list.Add(device.DeviceName + "µ" + PortOf(address, ports) + "µ" + address);
            }
            return list;
        }

        /// <summary>
        /// The Bluetooth stack keeps each serial port service it installs under Enum\BTHENUM, in an
        /// instance key that ends with the device address and holds the port name.
        /// </summary>
        static string PortOf(string address, IList<string> ports)
        {
            RegistryKey bthenum = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\BTHENUM");
            if (bthenum == null) return "";
            foreach (string service in bthenum.GetSubKeyNames())
            {
                if (!service.StartsWith("{" + BluetoothService.SerialPort, StringComparison.OrdinalIgnoreCase)) continue;
                RegistryKey instances = bthenum.OpenSubKey(service);
                foreach (string instance in instances.GetSubKeyNames())
                {
                    if (instance.IndexOf("&" + address + "_", StringComparison.OrdinalIgnoreCase) < 0) continue;
                    RegistryKey parameters = instances.OpenSubKey(instance + @"\Device Parameters");
                    string port = parameters == null ? null : parameters.GetValue("PortName") as string;
                    if (port != null && ports.Contains(port)) return port;
                }
            }
            return "";
        }

        public static bool Pairbluetooth(string address, string pin)
        {
            return BluetoothSecurity.PairRequest(BluetoothAddress.Parse(address), pin);
        }

        /// <summary>
        /// Enables the device's serial port service, which makes the stack install its COM port.
        /// </summary>
        public static bool Connect(string address)
        {
            try
            {
                new BluetoothDeviceInfo(BluetoothAddress.Parse(address)).SetServiceState(BluetoothService.SerialPort, true);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Bluetooth connect error " + ex.Message);
                return false;
            }
        }

        public static bool RemoveDevice(string address)
        {
            return BluetoothSecurity.RemoveDevice(BluetoothAddress.Parse(address));
        }
    }
}
