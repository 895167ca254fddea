// Example of the GarlaFen library's calls: finds the reader on a serial port the way the program does,
// then prints its identity, clock, configuration and stored sessions. mono ReaderExample.exe COM7
using System;
using System.IO;
using System.Linq;
using GarlaFen;

namespace ReaderExample
{
    static class Program
    {
        static int Main(string[] args)
        {
            // The reader classes to try, in order; the first whose identification succeeds is used.
            ReaderProtocol[] protocols = { new ValbelioLpr(), new HprLite(), new ValbelioGprPlus(), new ValbelioRS430(), new Dorlavia9000(),
                new ValbelioAFX100(), new ValbelioRS320(), new HPR(), new HPRLogger(), new DorlaviaNXM() };

            // The library writes its own trace lines to the console; keep them out of the example's output.
            TextWriter output = Console.Out;
            Console.SetOut(TextWriter.Null);

            ReaderCom link = new ReaderCom(args.Length > 0 ? args[0] : "COM7", 9600);
            if (!link.Open())
            {
                output.WriteLine("Cannot open " + link.Name);
                return 1;
            }
            ReaderProtocol reader = protocols.FirstOrDefault(p => p.Connect(link));
            if (reader == null)
            {
                output.WriteLine("No reader answers on " + link.Name);
                link.Close();
                return 1;
            }

            output.WriteLine(reader.ProtocolName + ": " + reader.DeviceName + ", id " + reader.DeviceID);
            output.WriteLine("Software " + reader.SoftwareVersion + ", hardware " + reader.HardwareVersion + ", Bluetooth " + reader.BluetoothVersion + " " + reader.BluetoothHardware);
            output.WriteLine("Memory " + reader.MemoryLevel);
            DateTime clock = DateTime.MinValue;
            if (reader is IReaderClock && ((IReaderClock)reader).GetClock(ref clock))
                output.WriteLine("Clock " + clock.ToString("yyyy-MM-dd HH:mm:ss"));

            if (reader is IReaderConfig)
            {
                output.WriteLine("Configuration:");
                foreach (ConfigVariable v in ((IReaderConfig)reader).GetVariables())
                    output.WriteLine("  " + v.ID + " " + v.Name + " = " + v.Value);
            }

            foreach (ReaderFile file in reader.GetFileList())
            {
                output.WriteLine("Session " + file.ID + " \"" + file.Name + "\", " + file.Count + " tags" + (file.CreatedDate.HasValue ? ", " + file.CreatedDate.Value.ToString("yyyy-MM-dd HH:mm") : ""));
                foreach (TagRead tag in reader.GetFile(file))
                    output.WriteLine("  " + tag.Tag.ToString(RfidDisplayFormat._15Digit) + "  " + (tag.Timestamp.HasValue ? tag.Timestamp.Value.ToString("yyyy-MM-dd HH:mm:ss") : "") + "  " + string.Join(" ", tag.Fields ?? new string[0]));
            }
            reader.Disconnect();
            return 0;
        }
    }
}
