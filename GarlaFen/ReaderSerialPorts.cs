/*
 * Offers three ReaderSerial variants that differ only in which ports they list and in their
 * constructor defaults. Each AvailableConnections passes its own filter to GetAllPortList, which
 * fills a list of device names, then copies every entry in order into a new collection; an empty
 * list gives an empty collection. All constructors pass the ISO-8859-1 encoding name to the base.
 */
using InTheHand.Net.Bluetooth;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Management;


namespace GarlaFen
{
    public class ReaderBluetooth : ReaderSerial
    {
        public static IList<string> AvailableConnections()
        {
            Collection<string> ports = new Collection<string>();
            List<string> devices = new List<string>();

            // Only this one filter string is passed here, where the Com list passes three.
            string[] DEVICE_CLASS_FILTER = { "Bth" };
            GetAllPortList(devices, DEVICE_CLASS_FILTER);
            
            int count = devices.Count;
            int i = 0;
            // count runs down while i runs up, so entries keep the order GetAllPortList gave them.
            while (count>0)
            {
                ports.Add(devices[i]);
                i++; count--;
            }
            
            return ports;
        }


        /// <summary>
        /// Without a baud value the rate is 9600.
        /// </summary>
        public ReaderBluetooth(string portName) : base(portName, 9600, "ISO-8859-1")
        {
        }

        public ReaderBluetooth(string portName, int baud) : base(portName, baud, "ISO-8859-1")
        {
        }
    }

    public class ReaderCom : ReaderSerial
    {
        public static IList<string> AvailableConnections()
        {
            Collection<string> ports = null;
            List<string> devices = new List<string>();

            string[] DEVICE_CLASS_FILTER = { "Ser", "Pro","OXMF" };
            GetAllPortList(devices, DEVICE_CLASS_FILTER);
            int count = devices.Count;
            int i = 0;
            ports = new Collection<string>();
            while (count>0)
            {
                ports.Add(devices[i++]);
                count--;
            }
            return ports;
        }

        public ReaderCom(string portName, int baud) : base(portName, baud, "ISO-8859-1")
        {
        }
    }

    public class ReaderOthers : ReaderSerial
    {
        public static IList<string> AvailableConnections()
        {
            Collection<string> ports = null;
            List<string> devices = new List<string>();
            // A null filter is passed here in place of a filter array.
            GetAllPortList(devices,null);
            int count = devices.Count;
            int i = 0;
            ports = new Collection<string>();
            while (count > 0)
            {
                ports.Add(devices[i++]);
                count--;
            }
            return ports;
        }


        public ReaderOthers(string portName, int baud) : base(portName, baud, "ISO-8859-1")
        {
        }
    }
}
