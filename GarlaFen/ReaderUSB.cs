using System.Collections.Generic;

namespace GarlaFen
{
    /// <summary>
    /// Serial link to a reader's own USB port (its virtual COM port), found by the USB id of the
    /// reader model.
    /// </summary>
    public abstract class ReaderUSB : ReaderSerial
    {
        /// <summary>
        /// Every reader model here runs at 9600 baud with ISO-8859-1 text.
        /// </summary>
        protected ReaderUSB(string portName) : base(portName, 9600, "ISO-8859-1")
        {
        }

        /// <summary>
        /// Returns at most one port, the one GetUSBDevice finds for vid and pid. The list is empty
        /// when no device is found or it reports no COM port.
        /// </summary>
        protected static IList<string> find_ports(uint vid, uint pid)
        {
            List<string> ports = new List<string>();
            USB.USBClass.DeviceProperties properties = new USB.USBClass.DeviceProperties();
            if (USB.USBClass.GetUSBDevice(vid, pid, ref properties, true) && !string.IsNullOrEmpty(properties.COMPort))
                ports.Add(properties.COMPort);
            return ports;
        }
    }

    public class ValbelioLprUSB : ReaderUSB
    {
        public static IList<string> AvailableConnections() { return find_ports(0x25E5, 0x0010); }
        public ValbelioLprUSB(string portName) : base(portName) { }
    }

    public class ValbelioGprPlusUSB : ReaderUSB
    {
        public static IList<string> AvailableConnections() { return find_ports(0x25E5, 0x0011); }
        public ValbelioGprPlusUSB(string portName) : base(portName) { }
    }

    public class HprLiteUSB : ReaderUSB
    {
        public static IList<string> AvailableConnections() { return find_ports(0x25E5, 0x8138); }
        public HprLiteUSB(string portName) : base(portName) { }
    }

    public class ValbelioRS430USB : ReaderUSB
    {
        public static IList<string> AvailableConnections() { return find_ports(0x25E5, 0x0012); }
        public ValbelioRS430USB(string portName) : base(portName) { }
    }

    public class ValbelioAFX100USB : ReaderUSB
    {
        /// <summary>
        /// This model is found under a different vendor id from the others.
        /// </summary>
        public static IList<string> AvailableConnections() { return find_ports(0x04D8, 0xFBCB); }
        public ValbelioAFX100USB(string portName) : base(portName) { }
    }
}
