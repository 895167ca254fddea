using System.Collections.Generic;

namespace GarlaFen
{
    public static class BluetoothClass
    {
        public static IList<string> GetDevicesBluetooth() { return new List<string>(); }
        public static IList<string> GetRememberedDevicesBluetooth(List<string> ports) { return new List<string>(); }
        public static bool Pairbluetooth(string address, string pin) { return false; }
        public static bool Connect(string address) { return false; }
        public static bool RemoveDevice(string address) { return false; }
    }
}
