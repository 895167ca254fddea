/*
 * Implements several reader protocols on top of a shared connection object that sends text
 * commands or raw byte packets and collects the replies. The RS430 reader reads "ri" key/value
 * parameters, sets its clock and reflashes two boards: it sends a boot command, closes the port
 * and runs external flashing tools. Two small adapter classes pass its version queries and
 * reprogram calls to those methods. HPR readers exchange files in binary packets that start with a
 * 0x00 byte, are driven by reader-sent offsets and carry CRC16-checked data chunks. Its shared
 * stopwatch, buffer and progress fields keep state only for one transfer at a time. HPR Lite adds
 * filtered, translated configuration variables and a HID bootloader update, HPRLogger narrows
 * HPR's upload limits, and DataEntryList is a plain named list of strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace GarlaFen
{
    /// <summary>
    /// RS430 reader protocol. Reader parameters come from the text reply to "&gt;ri" and are kept
    /// in ri_values. Firmware updates hand the serial port to an external flashing program after a
    /// boot command has been sent.
    /// </summary>
    public class ValbelioRS430 : ValbelioRS4x0
    {
        public override string ProtocolName { get { return "Valbelio RS430"; } }


        readonly string[] unit_ids = new string[] { "UNITID(RS430)" };

        /// <summary>
        /// Hands the base class the identifier strings this model answers with; the list holds the
        /// single entry "UNITID(RS430)".
        /// </summary>
        protected override string[] UnitIds() { return unit_ids; }

        #region RI values - for bluetooth reader
        /// <summary>
        /// Time of the last successful "&gt;ri" download. DateTime.MinValue marks the cache as
        /// stale: the age measured from it is so large that any expiry makes refresh_ri_values
        /// query the reader again.
        /// </summary>
        DateTime last_ri_read = DateTime.MinValue;
        public String RfModuleFirmwareVersion() { return cached_ri_value("RF version"); }

        /// <summary>
        /// Picks the update target by connection type, testing in order. USB and ReaderCom
        /// connections get the RF board updater, ReaderOthers and Bluetooth get the main board
        /// updater, and any other connection gets an empty array, so nothing is offered for update.
        /// </summary>
        public override IReaderReprogram[] Updateables()
        {
            if (_connection is ValbelioRS430USB || _connection is ReaderCom)
                return new IReaderReprogram[] { new ValbelioRS430RfSwUpdate(this) };
            else if (_connection is ReaderOthers || _connection is ReaderBluetooth)
                return new IReaderReprogram[] { new ValbelioRS430SwUpdate(this) };
            else
                return new IReaderReprogram[] { };

        }

        /// <summary>
        /// Reflashes the RF board. It sends "boot rf -comm", waits, closes the connection and runs
        /// ezbl_comm.exe against the same port name, then deletes the log and the firmware file.
        /// The result is the outcome of sending the boot command. The tool's exit code is not read,
        /// so after cleanup the result only shows that the boot command went out. The connection
        /// stays closed when this returns.
        /// </summary>
        public bool ProgramRfFirmware(string artifact)
        {
            if (_connection == null)
                return false;

            // The port name is read before Close so that the external tool can open the same port
            // once this process has released it.
            string _port = _connection.Name;
            string _baud = "9600";
            string _timeout = "25000";
            string log = "";

            try
            {
                // The tool writes its log to a temporary file. If that file cannot be created, the
                // method returns before any command reaches the reader.
                log = System.IO.Path.GetTempFileName();
            }
            catch
            {
                return false;
            }

            bool ret = _connection.Send("boot rf -comm\r");
            System.Threading.Thread.Sleep(500);
            // The half-second pauses around Close let the reader act on the boot command and let
            // the OS release the port before the tool opens it.
            _connection.Close();
            System.Threading.Thread.Sleep(500);

            string flash_programmer = "ezbl_comm.exe";

            string args = "-com=" + _port +
                          " -baud=" + _baud +
                          " -timeout=" + _timeout +
                          " -log=\"" + log + "\"" +
                          " -artifact=\"" + artifact + "\"";

            try
            {
                // Blocks until the flashing tool exits; the only failure handled here is a failure
                // to start the process.
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(flash_programmer, args))
                    proc.WaitForExit();
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to program RF board. Error:" + e);
                System.IO.File.Delete(log);
                return false;
            }

            try
            {
                System.IO.File.Delete(log);
                // The artifact file is deleted too, so the caller's firmware file is consumed. A
                // failed delete returns false even though flashing has already run.
                System.IO.File.Delete(artifact);
            }
            catch
            {
                Console.WriteLine("Failed to remove RS430 RF tmp firmware and log file");
                return false;
            }

            return ret;
        }

        /// <summary>
        /// Reflashes the main board through the SAM-BA tools in the "sam-ba" folder next to the
        /// application. It sends "boot", closes the port, writes a Tcl script naming the firmware
        /// file, and waits up to about ten seconds for the bootloader's serial port to appear. It
        /// then runs program_firmware.bat with that port name. The result is the boot send result,
        /// which is set to false only if the batch file cannot be started.
        /// </summary>
        public bool ProgramFirmware(string firmwarePath)
        {
            bool ret = _connection.Send("boot\r");
            // Forward slashes are used because the path is embedded inside Tcl braces in the
            // generated script.
            firmwarePath = firmwarePath.Replace("\\", "/");
            System.Threading.Thread.Sleep(500);
            _connection.Close();


            string AppPath = AppDomain.CurrentDomain.BaseDirectory;

            string programpath = AppPath + @"sam-ba\program.tcl";
            string comPort = null;

            // The script names the firmware file as the source that send_file writes to Flash; the
            // file name is placed inside braces.
            string flashtcl = @"global target"
                 + Environment.NewLine + @"puts ""Beging flashing firmware..."""
                 + Environment.NewLine + @"send_file {Flash} {" + firmwarePath + @"} 0x02000 0"
                + Environment.NewLine + @"puts ""Finished programming firmware!"" ";

            // program.tcl is overwritten on every call, so the script always refers to the current
            // firmware file.
            System.IO.File.WriteAllText(programpath, flashtcl);

            //Begin reprogramming
            int timesToRefresh = 10;
            int refreshRateMilli = 1000;

            //After the current port is closed a bootloader serial port should open.  We need to get this port.
            for (int i = 0; i < timesToRefresh; i++)
            {
                System.Threading.Thread.Sleep(refreshRateMilli);
                try
                {
                    using (var searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort"))
                    {
                        string[] portnames = System.IO.Ports.SerialPort.GetPortNames();
                        var ports = searcher.Get().Cast<System.Management.ManagementBaseObject>().ToList();
                        //Just loop until we find it....
                        foreach (var port in ports)
                        {
                            string deviceId = port["DeviceID"].ToString();
                            string caption = port["Caption"].ToString();

                            if (caption.Contains("AT91 USB to Serial Converter"))
                            {
                                comPort = deviceId;
                                i = timesToRefresh;
                                break;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            
            // A null port means none of the ten polls found the converter caption. The user is
            // told in a message box and the firmware file is left in place.
            if(comPort == null)
            {
                string message = "Bootloader serial port could not be found. Failed to update RS430 firmware.";
                string title = "Firmware update failed";
                System.Windows.Forms.MessageBox.Show(message, title);
                return false;
            }

            //Now that we have the right comport start flashing...
            try
            {
                // The port name is passed as the batch file's single argument; the method waits
                // for the batch to finish.
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(AppPath + @"sam-ba\program_firmware.bat", comPort))
                    proc.WaitForExit();
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to program RF board. Error:" + e);
                ret = false;
            }

            
            try
            {
                // The firmware file is removed whether or not flashing worked; failing to delete
                // it is only logged and does not change the result.
                System.IO.File.Delete(firmwarePath);
            }
            catch
            {
                Console.WriteLine("Failed to remove RS430 tmp firmware file");
            }

            return ret;
        }
        

        /// <summary>
        /// Downloads "&gt;ri" and rebuilds ri_values unless the cache is younger than
        /// expiry_seconds. With expiry 60 and a read 20 s ago, 60 &gt; 20 and it returns true at
        /// once. The default of -1 can never exceed an age, so it always queries. quiet_time is
        /// passed on to Command together with the fixed 500.
        /// </summary>
        protected override bool refresh_ri_values(int expiry_seconds = -1, int quiet_time = 250)
        {
            string rxstr;
            // downloads reader parameters (ri values)
            if (expiry_seconds > DateTime.Now.Subtract(last_ri_read).TotalSeconds)
                return true;
            // The timestamp is reset and the dictionary cleared before the query, so a failed
            // command leaves an empty cache marked stale, and the next call retries.
            last_ri_read = DateTime.MinValue;
            ri_values.Clear();

            if (!_connection.Command(">ri\r", 500, out rxstr, quiet_time)) return false;
            // Replies are split on carriage returns, and only lines with exactly one colon are
            // kept. "RF version: 1.2" is stored under "RF version", while a value that itself
            // contains a colon makes three parts and the line is dropped.
            foreach (string line in rxstr.Split('\r'))
            {
                var sub = line.Split(':');
                if (sub.Length == 2) ri_values.Add(sub[0].Trim(), sub[1].Trim());
            }

            // The timestamp is set only after a successful parse, which is what the expiry test in
            // later calls measures against.
            last_ri_read = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Returns the raw "&gt;ri" reply text without parsing it, or null when there is no
        /// connection or the command fails. Its 3000 quiet time is longer than the 250 default used
        /// by refresh_ri_values.
        /// </summary>
        protected override String get_reader_info()
        {
            if (_connection == null) return null;
            send_task_message(Localization.Translations.Getting_reader_information);
            string rxstr;
            if (_connection.Command(">ri\r", 500, out rxstr, 3000))
            {
                return rxstr;
            }
            return null;
        }

        /// <summary>
        /// Sets the date first, then the time, each as a six-digit string (yyMMdd, then HHmmss on
        /// the 24-hour clock). Each step needs a reply containing "OK". A failure at either step
        /// calls connection_error and stops, so a failed time step leaves the new date already set.
        /// </summary>
        public override bool SetClock(System.DateTime dt)
        {
            string date_str = dt.ToString("yyMMdd");
            string time_str = dt.ToString("HHmmss");
            string result;
            if (!_connection.Command("set_date " + date_str + "\r", 1000, out result, 250) || !result.Contains("OK"))
            {
                connection_error();
                return false;
            }
            if (!_connection.Command("set_time " + time_str + "\r", 1000, out result, 250) || !result.Contains("OK"))
            {
                connection_error();
                return false;
            }
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Update adapter for the RS430 main board: version queries come from the reader's properties,
    /// and StartReprogram runs ProgramFirmware. Name and FolderName tell it apart from the RF board
    /// adapter.
    /// </summary>
    public class ValbelioRS430SwUpdate : IReaderReprogram
    {
        ValbelioRS430 reader = null;

        public ValbelioRS430SwUpdate(ValbelioRS430 unit)
        {
            reader = unit;
        }

        public string Name { get { return "MainFirmware"; } }
        public string FolderName { get { return "ValbelioRS430Mainboard"; } }

        public string GetCurrentBtVersion()
        {
            return reader.BluetoothVersion;
        }
        public string GetCurrentBtHw()
        {
            return reader.BluetoothHardware;
        }
        public string GetCurrentVersion()
        {
            return reader.SoftwareVersion;
        }

        public bool StartReprogram(string filename)
        {
            return reader.ProgramFirmware(filename);
        }

        public IComparer<string> VersionComparer()
        {
            return new VersionStringCompare();
        }
    }

    /// <summary>
    /// Update adapter for the RS430 RF board. Its current version is the cached "RF version" ri
    /// value, and StartReprogram runs ProgramRfFirmware.
    /// </summary>
    public class ValbelioRS430RfSwUpdate : IReaderReprogram
    {
        public string Name { get { return "Firmware"; } }
        public string FolderName { get { return "ValbelioRS430RfBoard"; } }

        ValbelioRS430 reader = null;

        public ValbelioRS430RfSwUpdate(ValbelioRS430 unit)
        {
            reader = unit;
        }

        public string GetCurrentVersion()
        {
            return reader.RfModuleFirmwareVersion();
        }
        public string GetCurrentBtVersion()
        {
            return reader.BluetoothVersion;
        }
        public string GetCurrentBtHw()
        {
            return reader.BluetoothHardware;
        }

        public IComparer<string> VersionComparer()
        {
            return new VersionStringCompare();
        }


        public bool StartReprogram(string filename)
        {
            return reader.ProgramRfFirmware(filename);
        }
    }



    /// <summary>
    /// HPR reader protocol. Text commands give identity and version, and binary packets list,
    /// fetch, delete and upload files. Every packet starts with 0x00, then 'f' for file operations;
    /// a file listing reply has 'l' as its second byte. Packet handlers return the number of bytes
    /// consumed, 0 for a packet they do not handle, or a negative value when more bytes are needed.
    /// </summary>
    public class HPR : ReaderProtocol, IReaderDeleteFile, IFileUpload
    {
        #region private variables
        /// <summary>
        /// Download state shared by get_file and its packet handlers: the announced size, the
        /// buffer that receives the data, and the flag that ends the receive loop.
        /// </summary>
        int file_length = 0;
        System.IO.MemoryStream getfile;
        bool get_file_done = false;
        /// <summary>
        /// Upload state shared by upload_file and file_put_continue: the bytes being sent and the
        /// completion flag.
        /// </summary>
        byte[] send_file;
        bool send_file_done = false;
        #endregion

        #region info variables
        public override string DeviceID { get { return String.Empty; } }

        /// <summary>
        /// Sends "rid" and returns the first line of the trimmed reply, or an empty string if the
        /// command fails.
        /// </summary>
        public override string DeviceName
        {
            get
            {
                string rxstr;
                if (!_connection.Command("rid\r", 500, out rxstr)) return String.Empty;
                rxstr = rxstr.Trim();
                int pos = rxstr.IndexOf('\r');
                if (pos > 0)
                    rxstr = rxstr.Substring(0, pos).Trim();
                return rxstr;
            }
        }

        public override string SoftwareVersion
        {
            get
            {
                string rxstr;
                if (!_connection.Command("rfv\r", 500, out rxstr)) return String.Empty;
                return rxstr.Trim();
            }
        }

        public override string BluetoothVersion { get { return String.Empty; } }
        #endregion

        #region connection
        public override string ProtocolName { get { return "HPR Reader"; } }
        /// <summary>
        /// Accepts the connection only if the "rut" reply starts with "HPR" and contains "-Reader";
        /// HPRLogger makes the same check for "-Logger".
        /// </summary>
        protected override bool test_connection(ReaderConnection connection)
        {
            string rxstr;
            if (!connection.Command("rut\r", 500, out rxstr)) return false;
            rxstr = rxstr.Trim();
            return rxstr.StartsWith("HPR") && rxstr.Contains("-Reader");
        }

        public override object CurrentFileID()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sends the "fl" request and parses the whole reply buffer. Each packet is 0x00 'l'
        /// followed by a type byte. 't' and 'a' entries become ReaderFile items, while 'f' entries
        /// are consumed but not added. Bytes before a 0x00 are discarded. Parsing stops at the
        /// first incomplete entry, and anything after it is ignored because no more data is read.
        /// </summary>
        public override ReaderFile[] GetFileList()
        {
            List<byte> rx = new List<byte>();
            List<ReaderFile> fileList = new List<ReaderFile>();
            if (!_connection.Command(new byte[] { 0x00, (byte)'f', (byte)'l' }, 1000, rx)) return fileList.ToArray();

            while (rx.Count > 0)
            {
                // remove any data before the next packet start
                while (rx.Count > 0 && rx[0] != 0x00) rx.RemoveAt(0);
                if (rx.Count < 3)
                {
                    // incomplete packet, leave until we receive more data
                    break;
                }

                // Only the first byte is dropped, so the scan can find a 0x00 that starts a real
                // packet further on.
                if (rx[1] != (byte)'l')
                {
                    // not a response to a 'fl' packet
                    rx.RemoveAt(0);
                    continue;
                }

                int offset;
                ReaderFile f;
                if (rx[2] == (byte)'t')
                {
                    offset = parse_filelisting_tag(rx, out f);
                    if (offset > 0) fileList.Add(f);
                }

                else if (rx[2] == (byte)'f')
                {
                    offset = parse_filelisting_file(rx);
                }

                else if (rx[2] == (byte)'a')
                {
                    offset = parse_filelisting_dorlavia_tag(rx, out f);
                    if (offset > 0) fileList.Add(f);
                }

                else
                {
                    rx.RemoveAt(0);
                    continue;
                }

                // A positive offset removes the parsed entry and continues; a negative offset
                // means the entry is cut off, so the listing ends there.
                if (offset > 0)
                {
                    rx.RemoveRange(0, offset);
                    continue;
                }
                else if (offset < 0)
                {
                    break;
                }
            }

            return fileList.ToArray();
        }

        /// <summary>
        /// Parses a 't' entry: a zero-terminated name followed by 40 bytes holding a creation time
        /// in milliseconds at bytes 8..15 and a tag count at bytes 32..39, both little-endian. For
        /// the name "A", the terminator sits at index 4 and i becomes 5. The method then needs 46
        /// bytes in all and returns 45.
        /// </summary>
        private int parse_filelisting_tag(List<byte> rx, out ReaderFile f)
        {
            // protocol: [00] [6c] [74] [0x00 terminated filename] [8 bytes] [u64 creation time (ms)] [16 bytes] [u64 tag count]
            if (rx.Count < 44)
            {
                f = default(ReaderFile);
                return -1;
            }

            int i = 3;
            String name = "";
            while (i < rx.Count && rx[i] != 0x00)
            {
                name += ((char)rx[i++]).ToString();
            }

            // Requiring 41 bytes from the terminator onward covers the terminator plus the 40
            // fixed bytes. If the name ran to the buffer's end, i equals Count and the entry is
            // reported as incomplete.
            if (rx.Count - i < 41)
            {
                f = default(ReaderFile);
                return -1;
            }
            i++;

            UInt64 created_time = 0;
            // Each loop reads from the highest index down while shifting left, so the
            // lowest-addressed byte ends up least significant (little-endian).
            for (int x = i + 15; x >= i + 8; x--) created_time = (created_time << 8) | rx[x];
            UInt64 tag_length = 0;
            for (int x = i + 39; x >= i + 32; x--) tag_length = (tag_length << 8) | rx[x];

            // Milliseconds are divided by 1000 in integer arithmetic, so the creation time is
            // truncated to whole seconds after 1970-01-01.
            DateTime created = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(created_time / 1000);

            f = new ReaderFile(name, name, created, (int)tag_length);
            return i + 40;
        }

        /// <summary>
        /// Parses an 'a' entry: two little-endian 32-bit counts followed by a zero-terminated name.
        /// The entry has no date, and the tag count becomes the file's count. The offset returned
        /// is the index where the name scan stopped.
        /// </summary>
        private int parse_filelisting_dorlavia_tag(List<byte> rx, out ReaderFile f)
        {
            // protocol: [00] [6c] [61] [u32 file count] [u32 tag count] [0x00 terminated filename]
            if (rx.Count < 12)
            {
                f = default(ReaderFile);
                return -1;
            }

            int i = 3;
            String name = "";
            UInt32 file_count = 0;
            UInt32 tag_count = 0;
            // Byte x of the count is shifted left by 8*x. For example, bytes 0x10 0x01 0x00 0x00
            // give 0x0110 = 272.
            for (int x = 0; x < 4; x++) file_count = file_count | ((UInt32)rx[i++] << 8 * x);
            for (int x = 0; x < 4; x++) tag_count = tag_count | ((UInt32)rx[i++] << 8 * x);

            while (i < rx.Count && rx[i] != 0x00) name += ((char)rx[i++]).ToString();

            f = new ReaderFile(name, name, null, (int)tag_count);
            return i;
        }

        /// <summary>
        /// Parses an 'f' entry. It reads a creation time in seconds and a tag count, both
        /// little-endian 32-bit, and finds the name's terminator. It returns the full entry length
        /// without building a ReaderFile.
        /// </summary>
        private int parse_filelisting_file(List<byte> rx)
        {
            // [00] [6c] [66] [u32 creation time (s)] [u32 tag count] [0x00 terminated filename]
            if (rx.Count < 12) return -1;

            // IndexOf returns -1 when no terminator has arrived yet, which makes length negative
            // and reports the entry as incomplete. A name "AB" at 11..12 with its terminator at 13
            // gives length 2 and returns 14.
            int length = rx.IndexOf(0x00, 11) - 11;
            if (length < 0) return -1;

            int i = 3;
            UInt32 fileCreated = 0;
            for (int x = i + 3; x >= i; x--) fileCreated = (fileCreated << 8) | rx[x];
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(fileCreated);
            UInt32 tag_count = 0;
            for (int x = i + 7; x >= i + 4; x--) tag_count = (tag_count << 8) | rx[x];

            // The name starts at index 11; the bytes consumed are the 11 in front of it, the name
            // and its terminator.
            String name = String.Empty;
            for (int x = 0; x < length; x++)
                name += ((char)rx[x + 11]).ToString();

            return length + 12;
        }

        public override TagRead[] GetFile(ReaderFile file)
        {
            return get_file(file, false);
        }

        /// <summary>
        /// Downloads one file from the reader, as binary records or as CSV text, and parses it into
        /// tag reads. The request is sent up to three times. Each attempt waits for the reader's
        /// start and data packets, which the handlers answer with continue requests until the
        /// announced size is reached. The result is null if no attempt completes, and an empty
        /// array if the file announced zero bytes.
        /// </summary>
        protected TagRead[] get_file(ReaderFile file, bool csvFormat)
        {
            System.Diagnostics.Stopwatch st = new System.Diagnostics.Stopwatch();
            String filename = (String)file.ID;
            List<byte> rx = new List<byte>();
            // The shared download fields are reset first, because the packet handlers update them
            // as packets arrive.
            file_length = 0;
            get_file_done = false;
            getfile = null;

            // download packet
            byte[] packet = new byte[5 + filename.Length];
            // Request layout: 0x00 'f' 'g', a format byte ('c' for CSV, 'b' for binary), the name,
            // and a terminating zero; hence 5 extra bytes beyond the name.
            packet[0] = 0x00;
            packet[1] = (byte)'f';
            packet[2] = (byte)'g';
            packet[3] = csvFormat ? (byte)'c' : (byte)'b';
            int i;
            for (i = 0; i < filename.Length; i++) packet[4 + i] = (byte)filename[i];
            packet[4 + i] = 0; // append a trailing 0 to the file name

            // The receive buffer is not cleared between attempts, so bytes left over from one
            // attempt are parsed in the next.
            for (int retries = 0; retries < 3; retries++)
            {
                _connection.Send(packet);

                st.Restart();

                // initial timeout depends on the tag count, then 1 second between each received packet
                int timeout = file.Count.HasValue ? (5 * file.Count.Value) + 1000 : 10000;
                // The first wait scales with the expected tag count: 200 tags give 5*200+1000 =
                // 2000 ms, and an unknown count gives 10000 ms. Each accepted packet restarts the
                // stopwatch with a 1000 ms limit.
                while (!get_file_done && st.ElapsedMilliseconds < timeout)
                {
                    // Received bytes are read while the access lock is held, and at most one 50 ms
                    // wait is made per pass. Parsing happens after the lock is released.
                    using (_connection.LockAccess())
                    {
                        if (_connection.ReceivedLength() < 1) System.Threading.Thread.Sleep(50);
                        if (_connection.ReceivedLength() < 1) continue;
                        rx.AddRange(_connection.ReceivedBytes());
                    }

                    while (rx.Count > 0)
                    {
                        // remove any data before the next packet start
                        while (rx.Count > 0 && rx[0] != 0x00) rx.RemoveAt(0);
                        if (rx.Count < 3)
                        {
                            // incomplete packet, leave until we receive more data
                            break;
                        }

                        if (rx[1] != (byte)'f')
                        {
                            // not a response to an 'f' packet
                            rx.RemoveAt(0);
                            continue;
                        }

                        // file_get_packet returns the bytes consumed (start or data packet), 0 for
                        // an unhandled 'f' packet, or a negative value for a partial packet.
                        int offset = file_get_packet(rx);
                        if (offset > 0)
                        {
                            rx.RemoveRange(0, offset);
                            st.Reset();
                            st.Start();
                            timeout = 1000;
                        }
                        else if (offset == 0)
                        {
                            // ignore packet [00] [66]
                            rx.RemoveAt(0);
                            continue;
                        }
                        else
                        {
                            // incomplete packet, leave until we receive more data
                            break;
                        }
                    }

                    activity();
                }

                // get_file_done is also set by a zero-length start packet, in which case no stream
                // exists and an empty array is returned.
                if (get_file_done)
                {
                    if (getfile != null)
                    {
                        getfile.Seek(0, System.IO.SeekOrigin.Begin);
                        // The stream is rewound because the data was written into it from the
                        // beginning. The parsers then read it in the format that was requested.
                        TagRead[] tags = csvFormat ? FromCSVFile(getfile).ToArray() : FromHPRFile(getfile).ToArray();
                        getfile.Dispose();
                        getfile = null;
                        return tags;
                    }

                    return new TagRead[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Dispatches 0x00 'f' 'd' packets: a fourth byte of 's' is a file start and 'd' is a data
        /// chunk. Any other 'f' packet returns 0, and the caller drops one byte.
        /// </summary>
        private int file_get_packet(List<byte> rx)
        {
            // check packet start
            if (rx.Count < 3) return -1;
            if (rx[2] == (byte)'d')
            {
                if (rx.Count < 4) return -1;

                if (rx[3] == (byte)'s')
                {
                    return packet_file_start(rx);
                }
                else if (rx[3] == (byte)'d')
                {
                    return packet_file_data(rx);
                }
            }

            // not a 'fd' packet
            return 0;
        }

        /// <summary>
        /// Handles a start packet: it reads the little-endian 32-bit file size, creates the buffer
        /// when the size is positive, and immediately asks for data from offset 0. Progress is
        /// reported as 0 of the size. The packet is always 8 bytes.
        /// </summary>
        private int packet_file_start(List<byte> rx)
        {
            System.Diagnostics.Debug.WriteLine("packet file start");

            // packet: [00] [66] [64] [73] [u32 file size]
            if (rx.Count < 8) return -1;

            file_length = 0;
            for (int i = 7; i >= 4; i--) file_length = (file_length << 8) | rx[i];

            if (file_length > 0)
            {
                getfile = new System.IO.MemoryStream();
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("file start, no content");
            }

            // With a size of zero, this call sets get_file_done at once, because offset 0 is
            // already at or beyond the length.
            file_get_continue(0);

            send_progress(0, file_length);

            return 8;
        }

        /// <summary>
        /// Handles a data chunk. Byte 8 is the length, bytes 9..10 are the CRC (low byte first) and
        /// the data starts at byte 11. A chunk whose CRC matches is appended, and the next offset
        /// is requested. A mismatch re-requests the same offset. Either way the packet is consumed.
        /// </summary>
        private int packet_file_data(List<byte> rx)
        {
            // packet: [00] [66] [64] [64] [u32 file offset] [u8 data length] [crc16] [data ...]
            // check for packet length
            if (rx.Count < 11) return -1;

            byte data_length = rx[8];
            // The data length is one byte, so a complete packet is between 11 and 266 bytes.
            if (rx.Count < 11 + data_length) return -1;

            UInt32 file_offset = 0;
            for (int i = 7; i >= 4; i--) file_offset = (file_offset << 8) | rx[i];
            UInt16 crc16 = (UInt16)((rx[10] << 8) | (rx[9]));

            byte[] data = new byte[data_length];
            Array.Copy(rx.ToArray(), 11, data, 0, data_length);
            CRC16 calc_crc16 = new CRC16();
            calc_crc16.Update(data);
            // Only a matching chunk advances the offset. For example, 50 good bytes at offset 100
            // lead to a request for 150, and if the file is 150 bytes long that request also marks
            // the download done.
            if (calc_crc16.Value == crc16)
            {
                getfile.Write(data, 0, data_length);
                file_offset += data_length;
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("file data crc failed");
                // crc error, get same packet again
            }

            file_get_continue(file_offset);

            send_progress((int)file_offset, file_length);

            return 11 + data_length;
        }

        /// <summary>
        /// Sends 0x00 'f' 'd' 'c' followed by the offset as four little-endian bytes, asking the
        /// reader to send data from that offset. The request is still sent after the done flag has
        /// been set.
        /// </summary>
        private void file_get_continue(uint offset)
        {
            if (offset >= file_length) get_file_done = true;

            byte[] tx = new byte[8];
            tx[0] = 0x00;
            tx[1] = (byte)'f';
            tx[2] = (byte)'d';
            tx[3] = (byte)'c';
            for (int i = 0; i < 4; i++)
            {
                tx[4 + i] = (byte)(offset & 0xff);
                offset >>= 8;
            }
            _connection.Send(tx);
        }

        //HPR ONLY METHOD
        public static List<TagRead> FromHPRFile(System.IO.Stream file)
        {
            List<TagRead> tags = new List<TagRead>();
            
            byte[] hdr = new byte[40];
            if (file.Read(hdr, 0, hdr.Length) != hdr.Length)
                throw new Exception("File too short");
            if (hdr[0] != 0x01 || hdr[1] != 0x00)
                throw new Exception("Unknown file format");

            // parse header
            UInt64 tag_count = 0;
            for (int i = 39; i >= 32; i--) tag_count = (tag_count << 8) | hdr[i];

            // parse data
            byte[] data = new byte[34];
            while (file.Position < file.Length)
            {
                if (file.Read(data, 0, data.Length) != data.Length) break;
                if (data[0] != 0xaa || data[1] != 0xab) throw new Exception("Invalid tag data");

                // tag country
                int country = (UInt16)((data[4] << 2) | (data[5] >> 6));

                // tag id
                UInt64 id = (UInt16)(data[5] & 0x3f);
                // The ID is 38 bits: the low six bits of byte 5 followed by bytes 6..9, most
                // significant byte first.
                for (int i = 6; i < 10; i++) id = (id << 8) | data[i];

                // tag read time
                UInt64 read_time = 0;
                // The read time is a 64-bit little-endian millisecond count at bytes 18..25,
                // truncated to whole seconds when the date is built.
                for (int i = 25; i >= 18; i--) read_time = (read_time << 8) | data[i];

                // store tag
                tags.Add(new TagRead(
                    new RFIDTag((UInt16)country, id, eTagType.Unknown),
                    new DateTime(1970, 1, 1).AddSeconds(read_time / 1000)
                ));
                tag_count--;
            }

            // The count must come back to exactly zero. With fewer records the count is still
            // positive, and with more records the unsigned count wraps, so both throw.
            if (tag_count != 0) throw new Exception("File data missing");
            return tags;
        }

        //CSV FILE METHOD
        public static List<TagRead> FromCSVFile(System.IO.Stream file)
        {
            List<TagRead> tags = new List<TagRead>();
            System.IO.StreamReader sr = new System.IO.StreamReader(file);
            //First line is headings
            sr.ReadLine();
            while (!sr.EndOfStream)
            {
                //Format should be Tag,Date[,fields]
                var line = sr.ReadLine();
                var splits = line.Split(',');
    
                if (splits.Length < 2)
                {
                    //Skip it
                    continue;
                }

                RFIDTag rtag = RFIDTag.FromString(splits[0], true);
                
                // DateTime.Parse uses the current culture, so the date column has to be in a
                // format that culture accepts.
                DateTime read_time = DateTime.Parse(splits[1]);

                //New version, with optional user fields
                string[] oFields = null;
                if (splits.Length > 2)
                {
                    oFields = new string[splits.Length - 2];
                    Array.Copy(splits, 2, oFields, 0, oFields.Length);
                }

                tags.Add(new TagRead(rtag, read_time, oFields));
            }

            return tags;
        }

        /// <summary>
        /// Sends "fea" and answers its prompt with "y". It returns true whenever the first command
        /// succeeds; the reply to the confirmation is not checked.
        /// </summary>
        public override bool ClearMemory()
        {
            string rxstr;
            if (!_connection.Command("fea\r", 500, out rxstr, 500)) return false;

            _connection.Command("y", 500, out rxstr);

            return true;
        }
        #endregion

        #region IReaderDeleteFiles
        /// <summary>
        /// Sends 0x00 'f' 'r' with the name and a terminating zero, then issues an empty command
        /// only to wait up to 500 ms for the reader's echo. It returns true on every path.
        /// </summary>
        public bool DeleteFile(ReaderFile file)
        {
            String filename = (String)file.ID;
            String rxstr;

            // delete packet
            byte[] packet = new byte[4 + filename.Length];
            packet[0] = 0x00;
            packet[1] = (byte)'f';
            packet[2] = (byte)'r';
            int i = 0;
            for (; i < filename.Length; i++) packet[3 + i] = (byte)filename[i];
            packet[3 + i] = 0; // append a trailing 0 to the file name
            _connection.Send(packet);
            _connection.Command("", 500, out rxstr); // wait for an echo of delete file cmd
            return true;
        }
        #endregion

        #region IFileUpload interface
        /// <summary>
        /// Limits reported to callers that build upload data; HPRLogger overrides them with tighter
        /// values.
        /// </summary>
        public virtual int UploadUserfieldsMax { get { return 4; } }
        public virtual int UploadUserfieldsMaxLength { get { return 30; } }
        public virtual int UploadFilenameMaxLength { get { return 30; } }
        public virtual bool CanCompareSessions { get { return true; } }

        /// <summary>
        /// Session comparison is not implemented here and always throws.
        /// </summary>
        public bool CompareSession(object file_id, CompareAction alert)
        {
            throw new Exception("CompareSession");
        }

        /// <summary>
        /// Builds one "tag,first field" line per read, with CRLF endings, leaving the field empty
        /// when a read has none. The lines are uploaded as ASCII. The file is always stored as
        /// names.txt, whatever name is passed, and only the first field of each read is sent.
        /// </summary>
        public virtual object UploadFile(string name, string[] field_names, TagRead[] tags)
        {
            // create the list of tags
            System.Text.StringBuilder tagList = new System.Text.StringBuilder();
            for (int i = 0; i < tags.Length; i++)
            {
                tagList.Append(tags[i].Tag.ToString());
                tagList.Append(",");
                if (tags[i].Fields.Length > 0)
                    tagList.Append(tags[i].Fields[0]);
                tagList.Append("\r\n");
            }

            return upload_file("names.txt", System.Text.Encoding.ASCII.GetBytes(tagList.ToString()));
        }

        /// <summary>
        /// Uploads bytes under the given name. Any old file is deleted first, a 0x00 'f' 'p'
        /// request is sent, and the method then answers each continue packet from the reader with
        /// the data at the offset it asks for. It returns the name once an empty final chunk has
        /// been sent, or null on timeout.
        /// </summary>
        protected object upload_file(string name, byte[] file)
        {
            System.Diagnostics.Stopwatch st = new System.Diagnostics.Stopwatch();
            List<byte> rx = new List<byte>();
            // send_file must be set before the request goes out, because file_put_continue reads
            // it when the first continue packet arrives.
            send_file = file;
            send_file_done = false;

            // Delete old file if it exists since there are no file options for overwrite
            if(!DeleteFile(new ReaderFile(name, name, null, null, null)))
            {
                return null;
            }

            // send file request
            byte[] packet = new byte[4 + name.Length];
            packet[0] = 0x00;
            packet[1] = (byte)'f';
            packet[2] = (byte)'p';
            // Name bytes are copied as ASCII and followed by a zero. Characters outside ASCII are
            // sent as '?', keeping one byte per character, so name.Length matches.
            System.Array.Copy(System.Text.Encoding.ASCII.GetBytes(name), 0, packet, 3, name.Length);
            packet[3 + name.Length] = 0;
            _connection.Send(packet);

            st.Start();
            // The stopwatch restarts after every pass of this loop, so the 5000 ms limit applies
            // to a single pass rather than to the whole upload.
            while (!send_file_done && st.ElapsedMilliseconds < 5000)
            {
                using (_connection.LockAccess())
                {
                    if (_connection.ReceivedLength() < 1) System.Threading.Thread.Sleep(50);
                    if (_connection.ReceivedLength() < 1) continue;
                    rx.AddRange(_connection.ReceivedBytes());
                }

                while (rx.Count > 0)
                {
                    // remove any data before the next packet start
                    while (rx.Count > 0 && rx[0] != 0x00) rx.RemoveAt(0);
                    if (rx.Count < 3)
                    {
                        // incomplete packet, leave until we receive more data
                        break;
                    }

                    if (rx[1] != (byte)'f')
                    {
                        // not a response to an 'f' packet
                        rx.RemoveAt(0);
                        continue;
                    }

                    int offset = file_send_packet(rx);
                    if (offset > 0)
                    {
                        rx.RemoveRange(0, offset);
                    }
                    else if (offset == 0)
                    {
                        // ignore packet [00] [66]
                        rx.RemoveAt(0);
                        continue;
                    }
                    else
                    {
                        // incomplete packet, leave until we receive more data
                        break;
                    }
                }

                st.Stop();
                st.Reset();
                st.Start();
                activity();
            }

            return (send_file_done ? name : null);
        }

        /// <summary>
        /// Only a 0x00 'f' 'd' 'c' continue packet is handled during upload; anything else returns
        /// 0 and is dropped one byte at a time.
        /// </summary>
        private int file_send_packet(List<byte> rx)
        {
            // check packet start
            if (rx.Count < 3) return -1;
            if (rx[2] == (byte)'d')
            {
                if (rx.Count < 4) return -1;
                if (rx[3] == (byte)'c')
                {
                    return packet_file_continue(rx);
                }
            }

            // not a 'fd' packet
            return 0;
        }

        /// <summary>
        /// Reads the requested offset as four little-endian bytes and replies with the data at that
        /// offset; the packet is always 8 bytes.
        /// </summary>
        private int packet_file_continue(List<byte> rx)
        {
            System.Diagnostics.Debug.WriteLine("packet file continue");

            // packet: [00] [66] [64] [63] [u32 file offset]
            if (rx.Count < 8) return -1;

            int file_offset = 0;
            for (int i = 0; i < 4; i++) file_offset += (rx[4 + i] << (8 * i));
            file_put_continue((uint)file_offset);

            return 8;
        }

        /// <summary>
        /// Sends up to 50 bytes starting at the requested offset and reports progress. For a
        /// 120-byte file, requests at 0, 50 and 100 get 50, 50 and 20 bytes. A request at 120 gives
        /// a length of zero, which marks the upload done and sends an empty data packet.
        /// </summary>
        private void file_put_continue(uint offset)
        {
            System.Diagnostics.Debug.WriteLine("file put continue from " + offset);

            int data_len = (int)Math.Min(50, send_file.Length - offset);
            send_progress((int)offset, send_file.Length);
            if (data_len <= 0)
            {
                // upload complete, no more data to send
                send_file_done = true;
                data_len = 0;

                System.Diagnostics.Debug.WriteLine("send file complete");
            }

            // create data packet for the next 50 bytes of the file
            // packet: [00] [66] [64] [64] [u8 data length] [u32 file offset] [crc16] [data ...]
            byte[] tx = new byte[11 + data_len];
            System.Array.Copy(send_file, offset, tx, 11, data_len);

            // calculate packet crc
            CRC16 crc16 = new CRC16();
            // The CRC covers only the data bytes from index 11, matching the check
            // packet_file_data makes on received chunks.
            crc16.Update(tx, 11, data_len);
            tx[0] = 0x00;
            tx[1] = (byte)'f';
            tx[2] = (byte)'d';
            tx[3] = (byte)'d';
            tx[4] = (byte)data_len;
            for (uint i = 5; i < 9; i++)
            {
                tx[i] = (byte)(offset & 0xff);
                offset >>= 8;
            }
            tx[9] = (byte)(crc16.Value & 0xff);
            tx[10] = (byte)(crc16.Value >> 8);
            _connection.Send(tx);
        }
        #endregion
    }

    /// <summary>
    /// HPR Lite reader protocol, built on the shared variable-based protocol: memory level,
    /// Bluetooth state, a filtered variable list and USB-only firmware update.
    /// </summary>
    public class HprLite : ValbelioProtocol, IReaderClock, IReaderDeleteFile, IReaderBluetooth, IReaderLocalizable
    {
        public override string ProtocolName { get { return "HPR Lite"; } }
        /// <summary>
        /// Reads the memory-level variable from the cached list, or from the reader when the list
        /// is empty. If its value does not contain "1", the method sends "memory" and, on an OK
        /// reply, returns the text between the first '(' and the first ')'; for example, "OK(42)"
        /// gives "42". Every other case returns an empty string.
        /// </summary>
        public override string MemoryLevel
        {
            get
            {
                string mem_level;
                if (vars == null || vars.Count < 1)
                {
                    if (!GetVariable((int)ValbelioDorlaviaReader.Variables.Memory_Level, out mem_level))
                        return String.Empty;
                }
                else
                {
                    // When a list is cached but has no memory-level entry, the method returns
                    // empty without querying the reader.
                    if(vars.Find(n => (int)n.ID == (int)ValbelioDorlaviaReader.Variables.Memory_Level) != null)
                    {
                        mem_level = vars.Find(n => (int)n.ID == (int)ValbelioDorlaviaReader.Variables.Memory_Level).Value;
                    }
                    else
                        return String.Empty;
                }

                if (!mem_level.Contains("1"))
                {
                    string data;
                    if (!_connection.Command("memory\r", 500, out data)) { connection_error(); return String.Empty; }
                    if (data.Contains("OK"))
                    {
                        return data.Substring(data.IndexOf('(') + 1, data.IndexOf(')') - data.IndexOf('(') - 1);
                    }
                }
                return String.Empty;
            }
        }
        
        readonly string[] unit_ids = new string[] { "UNITID(HPR-Lite)" };
        public override String[] Unit_Ids { get { return unit_ids; } }

        /// <summary>
        /// Queries with "vr 303" and returns true only if the reply contains "OK(1)". A failed
        /// command calls connection_error and returns false.
        /// </summary>
        public override bool BluetoothActive
        {
            get
            {
                string response;
                if (!_connection.Command("vr 303\r", 100, out response))
                {
                    connection_error();
                    return false;
                }
                else
                {
                    if (response.Contains("OK(1)"))
                        return true;
                    else
                        return false;
                }
            }
        }

        // protocol commands
        protected override bool test_connection(ReaderConnection connection)
        {
            string rxstr;
            // Sends "+++" before asking for "id"; the trimmed id reply must equal one of Unit_Ids
            // exactly.
            if (!connection.Command("+++\r", 100, out rxstr)) return false;
            if (!connection.Command("id\r", 500, out rxstr)) return false;
            return new List<string>(Unit_Ids).Contains(rxstr.Trim());
        }

        /// <summary>
        /// Variable IDs shown in the basic and advanced groups. A variable in neither list is left
        /// out of GetBasicVariables.
        /// </summary>
        private readonly List<int> basic_var_ids = new List<int>(new int[] { 1, 4, 303, 306, 338 });
        private readonly List<int> advanced_var_ids = new List<int>(new int[] { 92, 313, 342, 331, 309, 335, 330 });

        /// <summary>
        /// Returns only variables listed in the basic or advanced id lists, with translated labels.
        /// Enumerated values are shown as "key (label)". Cached vars must be DorlaviaConfigVariable.
        /// </summary>
        public override IList<ConfigVariable> GetBasicVariables()
        {
            // The full variable list is loaded on first use, then filtered each call without
            // reloading.
            if (vars == null || vars.Count < 1) GetVariables();

            List<ConfigVariable> list = new List<ConfigVariable>();
            foreach (DorlaviaConfigVariable v in vars)
            {
                string label;
                // Labels are applied to a copy, so the cached variables keep their reader names
                // and option texts.
                DorlaviaConfigVariable var = new DorlaviaConfigVariable(v);
                label = TranslationsWrapper.GetLabel("HprLite_Config" + var.ID);
                var.Name = label != null ? label : v.Name;

                // Each option label is looked up by variable and option key, falling back to the
                // reader's text. If the current value equals an option's original text, it is
                // replaced with a display form, so "Off" under key 0 becomes "0 (Off)" when no
                // translation exists.
                if (v.IsEnumerate)
                {
                    Dictionary<int, String> opts = new Dictionary<int, String>(v.Options);
                    //Clear options...
                    var.Options.Clear();
                    foreach (var pair in opts)
                    {
                        string l = TranslationsWrapper.GetLabel("HprLite_Config" + var.ID + "_Option" + pair.Key);
                        if (l == null)
                            l = pair.Value;
                        var.AddOption(pair.Key, l);

                        //Fix value display...
                        if(var.Value.Equals(pair.Value))
                            var.Value = pair.Key + " (" + l + ")";
                    }
                }
                // The basic list is checked first, so an ID placed in both lists ends up only in
                // the basic group.
                if(basic_var_ids.Contains((int)v.ID))
                    list.Add(DorlaviaConfigVariable.CopyToGroup(var, GarlaFen.Localization.Translations.HprLite_Group_Basic_Settings));
                else if(advanced_var_ids.Contains((int)v.ID))
                    list.Add(DorlaviaConfigVariable.CopyToGroup(var, GarlaFen.Localization.Translations.HprLite_Group_Advanced_Settings));
            }
            return list;
        }

        /// <summary>
        /// Firmware update is offered only over an HprLiteUSB connection; any other connection gets
        /// an empty array.
        /// </summary>
        public override IReaderReprogram[] Updateables() {
            if (_connection is HprLiteUSB)
            {
                return new IReaderReprogram[] { new HprLiteSWUpdate(this) };
            }
            else
                return new IReaderReprogram[0];
        }
    }

    public class HprLiteSWUpdate : ValbelioSWUpdate
    {
        public override string FolderName { get { return "HprLite"; } }

        /// <summary>
        /// The constants back both the instance VID/PID overrides and the static helpers, so all of
        /// them look for the same USB device.
        /// </summary>
        private const UInt32 m_vid = 0x25E5;
        private const UInt32 m_pid = 0x8139;
        internal override UInt32 VID { get { return m_vid; } }
        internal override UInt32 PID { get { return m_pid; } }

        public HprLiteSWUpdate(HprLite unit)
            : base(unit)
        {

        }

        /// <summary>
        /// Opens the HID bootloader dialog for this device with the given file and returns true
        /// only if the dialog closes with OK. The call blocks until the dialog is closed.
        /// </summary>
        public static bool ForceReprogram(string filename)
        {
            using (var form = new HIDBootLoader.Form1(m_vid, m_pid, true))
            {
                form.filename = filename;

                return form.ShowDialog() == System.Windows.Forms.DialogResult.OK;
            }
        }

        /// <summary>
        /// Returns whether a HID-class USB device with this vendor and product ID is currently
        /// present.
        /// </summary>
        public static bool ReadyToReprogram()
        {
            USB.USBClass.DeviceProperties device = new USB.USBClass.DeviceProperties();
            return USB.USBClass.GetUSBDevice(m_vid, m_pid, ref device, false, "HIDClass");
        }
    }

    /// <summary>
    /// HPR variant told apart by a "-Logger" identity. It keeps the HPR file protocol but reports
    /// tighter upload limits and no session comparison.
    /// </summary>
    public class HPRLogger : HPR
    {
        public override string ProtocolName { get { return "HPR Logger"; } }

        protected override bool test_connection(ReaderConnection connection)
        {
            string rxstr;
            if (!connection.Command("rut\r", 500, out rxstr)) return false;
            rxstr = rxstr.Trim();
            return rxstr.StartsWith("HPR") && rxstr.Contains("-Logger");
        }

        //HPR Logger changes...
        public override int UploadUserfieldsMax { get { return 1; } }
        public override int UploadUserfieldsMaxLength { get { return 30; } }
        /// <summary>
        /// A maximum filename length of 0 is reported, which matches upload always using the fixed
        /// name names.txt.
        /// </summary>
        public override int UploadFilenameMaxLength { get { return 0; } }
        public override bool CanCompareSessions { get { return false; } }

        //Uploading list of approved tags (tags with fields)
        public override object UploadFile(string name, string[] field_names, TagRead[] tags)
        {
            // create the list of tags
            System.Text.StringBuilder tagList = new System.Text.StringBuilder();
            for (int i = 0; i < tags.Length; i++)
            {
                tagList.Append(tags[i].Tag.ToString());
                tagList.Append(",");
                if (tags[i].Fields.Length > 0)
                    tagList.Append(tags[i].Fields[0]);
                tagList.Append("\r\n");
            }

            return upload_file("names.txt", System.Text.Encoding.ASCII.GetBytes(tagList.ToString()));
        }

    }


    /// <summary>
    /// A named list of string entries with an index, a short name and an active flag; the list
    /// object is created once, and only its contents can change from outside.
    /// </summary>
    public class DataEntryList
	{
		public DataEntryList (int index, string name)
		{
			Index = index;
			Active = false;
			Name = name;
			// The default short name is the first three characters in upper case, so "cattle"
			// gives "CAT" and "ox" gives "OX". name must not be null because its Length is read.
			if (name.Length > 3)
				ShortName = name.Substring (0, 3).ToUpper ();
			else
				ShortName = name.ToUpper ();
			DataEntries = new List<string> ();
		}
		public DataEntryList (int index, string name, string short_name) : this(index, name)
		{
			ShortName = short_name;
		}
		/// <summary>
		/// The chained constructors run in order: the defaults are set first, then the short name,
		/// then the active flag, each overriding the previous value.
		/// </summary>
		public DataEntryList (int index, string name, string short_name, bool is_active) : this(index, name, short_name)
		{
			Active = is_active;
		}

		public int Index { get; set; }

		public string Name { get; set; }

		public string ShortName { get; set; }

		public List<string> DataEntries { get; private set; }

		public bool Active { get; set; }
	}
}
