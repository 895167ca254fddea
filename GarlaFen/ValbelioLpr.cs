/*
 * Drives an LPR reader over a text command link: most requests are command strings ending in a
 * carriage return, sent through _connection.Command, and the reply is then trimmed, matched or cut
 * apart. Identity and version properties come from cached reader info. Memory level and Bluetooth
 * power prefer the cached vars list and fall back to reading a single variable from the reader.
 * Configuration variables are copied, given translated labels and sorted into reader and Bluetooth
 * groups by two fixed ID lists. A second class runs firmware updates: it sends the reader into its
 * bootloader, disconnects it and hands a file to a HID bootloader form.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using System.Text.RegularExpressions;
using System.Diagnostics;
using GarlaFen.Localization;

namespace GarlaFen
{
    #region LPR

    public class ValbelioLpr : DorlaviaProtocolBasic, IReaderConfig, IReaderBluetooth
    {
        /// <summary>
        /// test_connection accepts the reader only when the trimmed id reply equals one of these
        /// strings exactly.
        /// </summary>
        List<string> unit_ids = new List<string>() { "UNITID(LPR)", "UNITID(LPR_DROVERS)" };

        /// <summary>
        /// GetBasicVariables puts variables whose IDs are listed here into the reader settings
        /// group; IDs found in neither list are left out of its result.
        /// </summary>
        List<int> basic_var_ids = new List<int>(new int[]
                        { 1, 4, 301, 92, 16, 332, 333, 306, 124, 342 }
            );
        /// <summary>
        /// IDs that go into the Bluetooth settings group; the reader list is checked first, so an
        /// ID in both lists would land in the reader group.
        /// </summary>
        List<int> bluetooth_var_ids = new List<int>(new int[] { 303, 331, 309, 335, 330 });

        #region Public properties

        public override string ProtocolName { get {return "Valbelio LPR"; } }
        public override string DeviceID { get {return cached_ri_value("Serial"); } }
        public override string DeviceName {  get {return cached_ri_value("Model"); } }

        public override string SoftwareVersion { get { return cached_ri_value("FW version"); } }
        public override string HardwareVersion { get { return cached_ri_value("P/N"); } }
        public override string BluetoothVersion
        {
            get
            {
                string bt_fw = cached_ri_value("BT FW");
                // Keeps only the first six characters of the reported BT firmware string; a
                // shorter value is kept whole.
                if (string.IsNullOrEmpty(bt_fw)) return bt_fw; else return bt_fw.Substring(0, Math.Min(6, bt_fw.Length));
            }
        }
        public override string BluetoothHardware
        {
            get
            {
                string bt_hw = cached_ri_value("BT HW");
                if (string.IsNullOrEmpty(bt_hw)) return string.Empty; else return bt_hw;
            }
        }
        public override bool BluetoothActive
        {
            get
            {
                string bt_status;
                // Asks the reader on every read; the result is true only when the reply contains
                // OK(1), and a failed command also reports a connection error.
                if (!_connection.Command("vr 303\r", 100, out bt_status, 250))
                {
                    connection_error();
                    return false;
                }
                else if (bt_status.Contains("OK(1)"))
                {
                    return true;
                }
                else return false;
            }
        }

        public override string MemoryLevel
        {
            get
            {
                string value;
                // Uses the cached variable list when it has entries, otherwise reads the
                // memory-level variable from the reader; a missing or unreadable variable gives an
                // empty result.
                if ((vars == null) || (vars.Count < 1))
                {
                    if (!GetVariable((int)ValbelioDorlaviaReader.Variables.Memory_Level, out value)) return string.Empty;
                }
                else
                {
                    if (vars.Find(x => (int)x.ID == (int)ValbelioDorlaviaReader.Variables.Memory_Level) != null)
                    {
                        value = vars.Find(x => (int)x.ID == (int)ValbelioDorlaviaReader.Variables.Memory_Level).Value;
                    }
                    else return string.Empty;
                }
                // The memory command is sent only when the variable's value holds no '1';
                // otherwise the result is empty.
                if (!value.Contains("1"))
                {
                    string memory;
                    if (!_connection.Command("memory\r", 500, out memory, 250))
                    {
                        connection_error();
                        return string.Empty;
                    }
                    if (memory.Contains("OK"))
                    {
                        // Returns the text between the first '(' and the first ')', so a reply of
                        // OK(12/1000) gives 12/1000.
                        return memory.Substring(memory.IndexOf('(') + 1, memory.IndexOf(')') - memory.IndexOf('(') - 1);
                    }
                }

                return string.Empty;
            }
        }

        #endregion

        #region Protocol implementation

        protected override bool test_connection(ReaderConnection connection)
        {
            string id;
            // The reply to +++ is discarded; only the reply to id decides the result.
            connection.Command("+++\r", 100, out id, 250);
            if (connection.Command("id\r", 500, out id, 250))
            {
                return unit_ids.Contains(id.Trim());
            }
            else return false;
        }

        public override bool GetAuth()
        {
            return true;
        }

        private int GetTagCount()
        {
            int value = 0;
            try
            {
                // Takes the part before the first '/', so 12/1000 gives 12; an empty level or any
                // parse failure gives 0.
                value = int.Parse(MemoryLevel.Split(new char[] { '/' })[0]);
            }
            catch
            {
                value = 0;
            }
            return value;
        }

        public override ReaderFile[] GetFileList()
        {
            List<ReaderFile> files = new List<ReaderFile>();

            // The reader is always listed as one session with ID 1, whose count is the tag count
            // taken from the memory level.
            files.Add(new ReaderFile("Session 1", "1", count: GetTagCount()));
            file_cache.Clear();

            return files.ToArray();
        }

        public override bool ClearMemory()
        {
            string response;
            // Waits up to 120000 ms for the reply, far longer than the other commands; success
            // needs a trimmed reply that starts with OK.
            if (!_connection.Command("clear_session all\r", 120000, out response, 250))
            {
                connection_error();
                return false;
            }
            else
            {
                response = response.Trim();
                if (!response.StartsWith("OK")) return false; else return true;
            }
        }

        #endregion

        #region Bluetooth

        /// <summary>
        /// Returns the address, six colon-separated hex pairs found anywhere in the reply.
        /// </summary>
        public string BluetoothAddress
        {
            get
            {
                string response;
                if (!_connection.Command("bt_addr\r", 500, out response, 250))
                {
                    connection_error();
                    return string.Empty;
                }
                else
                {
                    response = response.Trim();
                    Regex regex = new Regex("[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}");
                    Match match = regex.Match(response);
                    if (regex.IsMatch(response))
                    {
                        return match.Value;
                    }
                    else return string.Empty;
                }
            }
        }

        public void BluetoothReset()
        {
            string response;
            // The reply is not checked, and the caller gets no result.
            _connection.Command(">bt_reset\r", 100, out response, 250);
        }

        public Dictionary<string, string> BluetoothDiscover()
        {
            string response;
            Dictionary<string, string> dict = new Dictionary<string, string>();

            this.send_task_message("Starting Bluetooth discovering...");
            _connection.Command("bt_discover\r", 1000, out response, 250);
            // Null is returned here when the start reply lacks Discovering, and also after the
            // timeout below; an empty dictionary means the scan finished without any address
            // lines.
            if (!response.Trim().Contains("Discovering"))
            {
                this.send_task_message("Failed to Bluetooth discovering");
                return null;
            }

            response = string.Empty;
            this.send_task_message("Discovering...");

            // Polls the raw received data while holding the connection's access lock, appending
            // chunks until the collected text contains OK.
            using (_connection.LockAccess())
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                while (!response.Contains("OK"))
                {
                    if (_connection.ReceivedLength() > 0)
                    {
                        response += _connection.ReceivedString();
                    }
                    else
                    {
                        // The 60000 ms limit counts from the start of polling and is checked only
                        // when no data is waiting, with a 500 ms sleep between checks.
                        if (sw.ElapsedMilliseconds > 60000)
                        {
                            this.send_task_message("No response from reader");
                            return null;
                        }
                        Thread.Sleep(500);
                    }
                }
            }

            string[] lines = response.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                // Each line of the form address,name gives a dictionary entry whose name is the
                // rest of the line with double quotes trimmed, so an address followed by ,"Scale"
                // maps to Scale.
                Regex regex = new Regex("([0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}:[0-9a-fA-F]{2}),(.*)");
                Match match = regex.Match(line);
                if (regex.IsMatch(line))
                {
                    // An address listed twice keeps the name of its last line.
                    dict[match.Groups[1].Value] = match.Groups[2].Value.Trim(new char[] { '"' });
                }
            }

            return dict;
        }

        public bool BluetoothPower
        {
            get
            {
                // Reads the variable from the reader only when no cached list exists; otherwise it
                // reports the cached value. The result is true only for the exact value 1.
                if ((vars == null) || (vars.Count < 1))
                {
                    string bt_on;
                    if (GetVariable((int)ValbelioDorlaviaReader.Variables.Bluetooth_Power, out bt_on))
                    {
                        return bt_on.Equals("1");
                    }
                    else return false;
                }
                else
                {
                    if (vars.Find(x => (int)x.ID == (int)ValbelioDorlaviaReader.Variables.Bluetooth_Power) != null)
                    {
                        int index = vars.FindIndex(x => (int)x.ID == (int)ValbelioDorlaviaReader.Variables.Bluetooth_Power);
                        return vars[index].Value.Equals("1");
                    }
                    else return false;
                }
            }
            set
            {
                string current = string.Empty;
                ConfigVariable var = null;

                // The setter compares against the value read from the reader, not the cache, and
                // returns without writing when it already matches; a failed read throws
                // InvalidOperationException.
                if (!GetVariable((int)ValbelioDorlaviaReader.Variables.Bluetooth_Power, out current)) throw new InvalidOperationException("Cannot read variable 303");
                bool bt_status = current == "1";
                if (bt_status == value) return;

                // Loads the variable list if it is empty so the write can reuse the cached
                // ConfigVariable object; if the variable is still absent, ArgumentException is
                // thrown.
                if ((vars == null) || (vars.Count < 1))
                {
                    GetVariables();
                }

                if (vars.Find(x => (int)x.ID == (int)ValbelioDorlaviaReader.Variables.Bluetooth_Power) != null)
                {
                    var = vars.Find(x => (int)x.ID == (int)ValbelioDorlaviaReader.Variables.Bluetooth_Power);
                }
                else
                {
                    throw new ArgumentException("Cannot find the variable 303 and read its value");
                }

                // Edits the cached object in place before sending it, so the cached list shows the
                // new value.
                var.Value = value ? "1" : "0";
                SetVariable(var);
            }
        }

        #endregion

        #region Files

        public override object CurrentFileID()
        {
            return null;
        }

        #endregion

        #region Private

        public override IList<ConfigVariable> GetBasicVariables()
        {
            // Fills the cache on first use; each variable is then copied so its name and value can
            // be rewritten without touching the cached list.
            if ((vars == null) || (vars.Count < 1)) GetVariables();
            List<ConfigVariable> group_vars = new List<ConfigVariable>();
            foreach (DorlaviaConfigVariable var in vars)
            {
                DorlaviaConfigVariable newvar = new DorlaviaConfigVariable(var);
                // The translation key is LPR_Config plus the ID; a null label falls back to the
                // name reported by the reader.
                string label = TranslationsWrapper.GetLabel("LPR_Config" + newvar.ID?.ToString());
                newvar.Name = label != null ? label : var.Name;
                if (var.IsEnumerate)
                {
                    Dictionary<int, string> options = new Dictionary<int, string>(var.Options);
                    newvar.Options.Clear();
                    foreach (KeyValuePair<int, string> kvp in options)
                    {
                        string lbl = TranslationsWrapper.GetLabel("LPR_Config" + newvar.ID?.ToString() + "_Option" + kvp.Key.ToString());
                        if (lbl == null) lbl = kvp.Value;
                        newvar.AddOption(kvp.Key, lbl);
                        // A value equal to an option's raw text is rewritten as the key plus the
                        // translated label; for example, value Off with option 0 Off translated as
                        // Aus becomes 0 (Aus).
                        if (newvar.Value.Equals(kvp.Value)) newvar.Value = kvp.Key.ToString() + " (" + lbl + ")";
                    }
                }
                if (basic_var_ids.Contains((int)var.ID)) group_vars.Add(DorlaviaConfigVariable.CopyToGroup(newvar, Translations.LPR_Group_Reader_Settings));
                else if (bluetooth_var_ids.Contains((int)var.ID)) group_vars.Add(DorlaviaConfigVariable.CopyToGroup(newvar, Translations.LPR_Group_Bluetooth_Settings));
            }
            return group_vars;
        }

        #endregion

        #region Configuration

        public override ConfigIdCodeFormat[] GetAvailableFormats()
        {
            return new ConfigIdCodeFormat[]
            {
                PredefinedConfigs.FactoryDefaults(),
                PredefinedConfigs._15digit(),
                PredefinedConfigs._16digit(),
                PredefinedConfigs._iso_notime()
            };
        }

        /// <summary>
        /// Only the factory-defaults format is sent to the reader; every other listed format
        /// returns false. It gives true only when the reader answers "load_defaults" with OK.
        /// </summary>
        public override bool ApplyFormat(ConfigIdCodeFormat id)
        {
            if (id == PredefinedConfigs.FactoryDefaults())
            {
                string response;
                return _connection.Command("load_defaults\r", 1000, out response, 250) && response.Trim().StartsWith("OK");
            }
            else return false;
        }

        #endregion

        #region Reprogram

        public override IReaderReprogram[] Updateables()
        {
            // Firmware update is offered only over a ValbelioLprUSB connection; other connections
            // get an empty array.
            if (_connection is ValbelioLprUSB)
            {
                return new IReaderReprogram[] { new ValbelioLprSWUpdate(this) };
            }
            else return new IReaderReprogram[] { };
        }

        public void EnterBootloader()
        {
            // Sent with Send rather than Command, so no reply is awaited.
            _connection.Send("boot\r");
        }

        #endregion
    }

    public class ValbelioLprSWUpdate : IReaderReprogram
    {
        /// <summary>
        /// USB vendor and product IDs used by both the bootloader form and the ReadyToReprogram
        /// device search.
        /// </summary>
        const int VID = 0x25E5;
        const int PID = 0x0001;

        public string Name { get { return "Firmware"; } }
        public string FolderName { get { return "Lpr"; } }

        /// <summary>
        /// Set by the constructor; StartReprogram skips the bootloader and disconnect steps when it
        /// is null.
        /// </summary>
        ValbelioLpr reader = null;

        public ValbelioLprSWUpdate(ValbelioLpr unit)
        {
            reader = unit;
        }

        public string GetCurrentVersion()
        {
            return reader.SoftwareVersion;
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

        /// <summary>
        /// Sends the reader into its bootloader and disconnects it, so the bootloader form can open
        /// the USB device.
        /// </summary>
        public bool StartReprogram(string filename)
        {
            if (reader != null) { reader.EnterBootloader(); reader.Disconnect(false); }
            // Blocks in a modal dialog and returns true only when the form closes with OK.
            using (HIDBootLoader.Form1 f = new HIDBootLoader.Form1(VID, PID, true))
            {
                f.filename = filename;
                return f.ShowDialog() == DialogResult.OK;
            }
        }

        public static bool ForceReprogram(string filename)
        {
            // Opens the same bootloader form without sending any command to a reader first.
            using (HIDBootLoader.Form1 f = new HIDBootLoader.Form1(VID, PID, true))
            {
                f.filename = filename;
                return f.ShowDialog() == DialogResult.OK;
            }
        }

        public static bool ReadyToReprogram()
        {
            USB.USBClass.DeviceProperties properties = default(USB.USBClass.DeviceProperties);
            // True when GetUSBDevice finds a HIDClass device with these IDs.
            return USB.USBClass.GetUSBDevice(VID, PID, ref properties, false, "HIDClass");
        }
    }

    #endregion
}
