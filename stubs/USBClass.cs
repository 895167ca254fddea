// Stand-in for the USB device enumeration library: reports the simulated USB devices of the run.
namespace USB
{
    public static class USBClass
    {
        public struct DeviceProperties
        {
            public string FriendlyName;
            public string COMPort;
        }

        public static bool GetUSBDevice(uint vid, uint pid, ref DeviceProperties properties, bool getCOMPort, string deviceClass = null)
        {
            return false;
        }
    }
}
