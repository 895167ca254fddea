/*
 * Talks to a family of readers over a text command link: each request is a command string ending
 * in a carriage return, sent through _connection.Command with a timeout, and most replies are
 * trimmed and checked for "OK". ValbelioProtocol first identifies the unit in test_connection. It
 * then serves device details from cached_ri_value, the tag count from MemoryLevel, session
 * clearing, the clock, language and Bluetooth settings, and factory defaults. Language, Bluetooth
 * power and timestamp share the vars list: when it is empty they read one variable from the
 * reader, and the setters fill it with GetVariables before changing an entry and writing it back
 * with SetVariable. ValbelioSWUpdate wraps one such reader, sends it to its bootloader and
 * disconnects it, then opens a HID bootloader dialog on the subclass's VID and PID.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Collections.Generic;
using InTheHand.Net.Bluetooth;
using System.Threading;
using System.Text.RegularExpressions;
using GarlaFen.Localization;

namespace GarlaFen
{
    /// <summary>
    /// Base for the Valbelio readers that share the command set. Subclasses provide Unit_Ids, and
    /// with the default null the check in test_connection throws.
    /// </summary>
    public abstract class ValbelioProtocol : DorlaviaProtocolBasic, IReaderConfig
    {
        #region Public properties

        /// <summary>
        /// Serial, model, firmware version and part number each come from cached_ri_value under a
        /// fixed key, with HardwareVersion served from the "P/N" entry. Each key is passed as
        /// written, so its spelling and spaces are part of the lookup.
        /// </summary>
        public override string DeviceID { get { return cached_ri_value("Serial"); } }
        public override string DeviceName { get { return cached_ri_value("Model"); } }

        public override string SoftwareVersion { get { return cached_ri_value("FW version"); } }
        public override string HardwareVersion { get { return cached_ri_value("P/N"); } }
        public override string BluetoothVersion
        {
            get
            {
                string bt_fw = cached_ri_value("BT FW");
                // Keeps the first six characters; a shorter BT firmware string is kept whole.
                if (string.IsNullOrEmpty(bt_fw)) return bt_fw; else return bt_fw.Substring(0, Math.Min(6, bt_fw.Length));
            }
        }
        public override string BluetoothHardware
        {
            get
            {
                string bt_hw = cached_ri_value("BT HW");
                // Unlike BluetoothVersion, a null value becomes an empty string here, so this
                // property never returns null.
                if (string.IsNullOrEmpty(bt_hw)) return string.Empty; else return bt_hw;
            }
        }

        #endregion

        #region Protocol implementation

        /// <summary>
        /// Compared with the trimmed "id" reply by List.Contains, which uses ordinal,
        /// case-sensitive string equality, so each entry must match the reader's text character for
        /// character.
        /// </summary>
        public virtual string[] Unit_Ids { get { return null; } }

        protected override bool test_connection(ReaderConnection connection)
        {
            string id;
            // Unlike ValbelioLpr, a failed "+++" here rejects the connection.
            if (!connection.Command("+++\r", 200, out id, 250))
            {
                return false;
            }
            // The same id variable receives both replies, and only this second one is compared.
            // Trimming lets a reply such as "ABC\r\n" match an entry "ABC".
            if (!connection.Command("id\r", 500, out id, 250)) return false;
            return new List<string>(Unit_Ids).Contains(id.Trim());
        }

        #endregion

        #region IReaderReprogram compatible
        /// <summary>
        /// No reply is read, since Send is used rather than Command. StartReprogram calls this and
        /// then disconnects the reader.
        /// </summary>
        public void EnterBootloader()
        {
            _connection.Send("boot\r");
        }
        #endregion

        #region Files/memory

        /// <summary>
        /// Takes the number before the '/' in MemoryLevel, so "120/5000" gives 120. An empty or
        /// unparsable value gives 0.
        /// </summary>
        private int GetTagCount()
        {
            int value = 0;
            try
            {
                // The bare catch turns any failure into 0, including a null MemoryLevel or a
                // number too large for int. A value with no '/' is parsed whole.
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
            // The reader is shown as a single session with ID "1", whose count comes from the
            // memory level. The file cache is cleared each time this list is rebuilt.
            files.Add(new ReaderFile("Session 1", "1", count: GetTagCount()));
            file_cache.Clear();

            return files.ToArray();
        }

        public override bool ClearMemory()
        {
            string response;
            // Clearing all sessions can take a long time, so the timeout here is two minutes.
            if (!_connection.Command("clear_session all\r", 120000, out response, 250))
            {
                connection_error();
                return false;
            }
            else
            {
                // Only a failed exchange reports connection_error. A reply that arrives but does
                // not start with OK after trimming just gives false.
                response = response.Trim();
                if (!response.StartsWith("OK")) return false; else return true;
            }
        }

        /// <summary>
        /// Always grants access, and no command is sent to the reader.
        /// </summary>
        public override bool GetAuth()
        {
            return true;
        }

        #endregion

        #region Clock

        /// <summary>
        /// Date reply is read as yyMMdd with the century fixed to 20, so "240315" gives 2024-03-15.
        /// Time is read as HHmmss. A shorter reply gives false; digits that are not numbers throw.
        /// </summary>
        public virtual bool GetClock(ref DateTime dt)
        {
            string dt_response, tm_response;
            // Both queries must succeed before either reply is parsed, and a failure on either one
            // reports connection_error.
            if (!_connection.Command("get_date\r", 500, out dt_response, 250))
            {
                connection_error();
                return false;
            }
            if (!_connection.Command("get_time\r", 500, out tm_response, 250))
            {
                connection_error();
                return false;
            }
            // Only the first six characters of each reply are read, so text after the digits is
            // ignored. For example, a time reply "093015" gives 09:30:15.
            dt_response = dt_response.Trim();
            if (dt_response.Length < 6) return false;
            tm_response = tm_response.Trim();
            if (tm_response.Length < 6) return false;
            // Impossible values, such as month 13 or hour 25, make the DateTime constructor throw
            // ArgumentOutOfRangeException.
            dt = new DateTime(int.Parse("20" + dt_response.Substring(0, 2)), int.Parse(dt_response.Substring(2, 2)), int.Parse(dt_response.Substring(4, 2)),
                int.Parse(tm_response.Substring(0, 2)), int.Parse(tm_response.Substring(2, 2)), int.Parse(tm_response.Substring(4, 2)));
            return true;
        }

        /// <summary>
        /// Sets the date and then the time. A failure on the time leaves the new date already
        /// applied.
        /// </summary>
        public virtual bool SetClock(DateTime dt)
        {
            string response;
            // The year has two digits: 2024-03-15 14:05:09 is sent as "set_date 240315" and then
            // "set_time 140509".
            string sdt = dt.ToString("yyMMdd");
            string stm = dt.ToString("HHmmss");
            // Here a reply without OK also reports connection_error, unlike ClearMemory and
            // DeleteFile. The test is Contains rather than StartsWith.
            if (!_connection.Command("set_date " + sdt + "\r", 500, out response, 250) || !response.Contains("OK"))
            {
                connection_error();
                return false;
            }
            if (!_connection.Command("set_time " + stm + "\r", 500, out response, 250) || !response.Contains("OK"))
            {
                connection_error();
                return false;
            }
            return true;
        }

        public bool TimeStamp
        {
            get
            {
                // The reader is only queried when vars is null or empty. A cached list that lacks
                // the id gives false without asking the reader, and only the exact text "1" counts
                // as enabled.
                if ((vars == null) || (vars.Count < 1))
                {
                    string ts_enable;
                    if (GetVariable((int)ValbelioDorlaviaReader.Variables.Timestamp, out ts_enable))
                    {
                        return ts_enable.Equals("1");
                    }
                    else return false;
                }
                else
                {
                    if (vars.Find(x => (int)x.ID == (int)ValbelioDorlaviaReader.Variables.Timestamp) != null)
                    {
                        // Uses the same predicate as the Find above, so the index is valid
                        // whenever Find returned an entry.
                        int index = vars.FindIndex(x => (int)x.ID == (int)ValbelioDorlaviaReader.Variables.Timestamp);
                        return vars[index].Value.Equals("1");
                    }
                    else return false;
                }
            }
        }

        #endregion

        #region Language

        /// <summary>
        /// Maps the language text to a code and falls back to "en" if none matches. Portuguese
        /// gives "pr".
        /// </summary>
        public string GetLanguage()
        {
            string lang, lang_test;
            // A failed read returns an empty string, which is distinct from the "en" fallback
            // given for unrecognised text.
            if (!GetVariable((int)ValbelioDorlaviaReader.Variables.Output_Language, out lang)) return string.Empty;
            lang_test = lang.ToLower();
            // Matching is done on lower-case text, so "English (EN)" contains "(en" and gives
            // "en". Portuguese is matched by "por" rather than by a bracketed code.
            if (lang_test.Contains("(en")) lang = "en";
            else if (lang_test.Contains("(fr")) lang = "fr";
            else if (lang_test.Contains("(es")) lang = "es";
            else if (lang_test.Contains("por")) lang = "pr";
            else lang = "en";
            return lang;
        }

        public void SetLanguage(string language)
        {
            string current;
            ConfigVariable var = null;

            // The current code comes from a live read, and nothing is sent if it already equals
            // the request. An empty string from a failed read only equals an empty request, so
            // otherwise the write goes ahead.
            current = GetLanguage();
            if (current == language) return;

            // vars is filled only when it is empty, so an existing cache is edited in place and
            // reused.
            if ((vars == null) || (vars.Count < 1))
            {
                GetVariables();
            }

            // If the language variable is not in the list, the method returns with nothing
            // written.
            if (vars.Find(x => (int)x.ID == (int)ValbelioDorlaviaReader.Variables.Output_Language) != null)
            {
                var = vars.Find(x => (int)x.ID == (int)ValbelioDorlaviaReader.Variables.Output_Language);
            }
            else return;

            // Portuguese is taken as "pt" and as "pr", the code GetLanguage returns. Any other code
            // leaves the value as it is, yet it is still written to the reader.
            switch (language)
            {
                case "en":
                    // Values 1 to 4 are written for English, French, Spanish and Portuguese in
                    // that order.
                    var.Value = "1";
                    break;
                case "fr":
                    var.Value = "2";
                    break;
                case "es":
                    var.Value = "3";
                    break;
                case "pt":
                case "pr":
                    var.Value = "4";
                    break;
            }
            SetVariable(var);
        }

        #endregion

        #region Files

        public bool DeleteFile(ReaderFile file)
        {
            string response;
            // Clears a single session by ID, with a short half-second timeout.
            string command = "clear_session " + file.ID.ToString() + "\r";
            // A failed exchange reports connection_error. A reply that, once trimmed, does not
            // start with OK gives false on its own.
            if (!_connection.Command(command, 500, out response, 250))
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

        /// <summary>
        /// No file is tracked as current, so null is returned on every call.
        /// </summary>
        public override object CurrentFileID()
        {
            return null;
        }

        #endregion

        #region Bluetooth

        /// <summary>
        /// Each read sends "bt_addr" with no caching. The first six-pair, colon-separated hex
        /// address in the reply is returned, so "Addr: 00:11:22:33:44:55" gives
        /// "00:11:22:33:44:55". A reply without one gives an empty string.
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
            // Both the result of Command and its reply are ignored, so this method reports nothing
            // about whether the reset took place.
            _connection.Command(">bt_reset\r", 100, out response, 250);
        }

        /// <summary>
        /// Returns a map from address to name. Returns null if discovery does not start or if 60 s
        /// pass with no incoming data.
        /// </summary>
        public Dictionary<string, string> BluetoothDiscover()
        {
            string response;
            Dictionary<string, string> dict = new Dictionary<string, string>();

            this.send_task_message("Starting Bluetooth discovering...");
            _connection.Command("bt_discover\r", 1000, out response, 250);
            // Only the reply text is checked, not the boolean result of Command. Discovery goes on
            // only if that text contains "Discovering".
            if (!response.Trim().Contains("Discovering"))
            {
                this.send_task_message("Failed to Bluetooth discovering");
                return null;
            }

            // The reply is cleared so that only data received after the start acknowledgement is
            // scanned for OK.
            response = string.Empty;
            this.send_task_message("Discovering...");

            // Holds the connection lock so other commands cannot take the discovery output.
            using (_connection.LockAccess())
            {
                // The 60 s limit counts from here, but it is only checked when no data is waiting,
                // so steadily arriving data keeps the loop going. Each empty poll sleeps 500 ms.
                Stopwatch sw = new Stopwatch();
                sw.Start();
                while (!response.Contains("OK"))
                {
                    if (_connection.ReceivedLength() > 0)
                    {
                        // Data is appended as it arrives, so an OK split across two reads is still
                        // found.
                        response += _connection.ReceivedString();
                    }
                    else
                    {
                        if (sw.ElapsedMilliseconds > 60000)
                        {
                            this.send_task_message("No response from reader");
                            return null;
                        }
                        Thread.Sleep(500);
                    }
                }
            }

            // Lines are split on CR and LF with empty entries dropped. A line such as
            // 00:11:22:33:44:55,"Sensor" maps that address to Sensor with the quotes trimmed.
            // Lines without an address, such as the closing OK, are skipped.
            string[] lines = response.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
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
                // Same lookup as TimeStamp: the cached entry is used when vars has items,
                // otherwise one live read is made, and "1" means on.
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
                string current;
                ConfigVariable var = null;

                // Reads the live value first and writes only on a change; throws if the variable
                // cannot be read or found.
                if (!GetVariable((int)ValbelioDorlaviaReader.Variables.Bluetooth_Power, out current)) throw new InvalidOperationException("Cannot read variable 303");
                // Any text other than "1", including an empty string, counts as off.
                bool bt_status = current == "1";
                if (bt_status == value) return;

                if ((vars == null) || (vars.Count < 1))
                {
                    GetVariables();
                }

                // The cache has already been filled at this point, so a missing entry means the
                // variable is absent. Callers of the setter can get either ArgumentException or
                // InvalidOperationException.
                if (vars.Find(x => (int)x.ID == (int)ValbelioDorlaviaReader.Variables.Bluetooth_Power) != null)
                {
                    var = vars.Find(x => (int)x.ID == (int)ValbelioDorlaviaReader.Variables.Bluetooth_Power);
                }
                else
                {
                    throw new ArgumentException("Cannot find the variable 303 and read its value");
                }

                // Only this entry's Value changes before SetVariable sends it to the reader.
                var.Value = value ? "1" : "0";
                SetVariable(var);
            }
        }

        #endregion

        #region Configuration

        public override ConfigIdCodeFormat[] GetAvailableFormats()
        {
            // Lists twelve formats, though ApplyFormat acts only on factory defaults.
            return new ConfigIdCodeFormat[]
            {
                PredefinedConfigs.FactoryDefaults(),
                PredefinedConfigs._15digit(),
                PredefinedConfigs._16digit(),
                PredefinedConfigs._iso_time(),
                PredefinedConfigs._iso_notime(),
                PredefinedConfigs._rs3x0_default(),
                PredefinedConfigs._computer(),
                PredefinedConfigs._tru_test15(),
                PredefinedConfigs._tru_test16(),
                PredefinedConfigs._zebra_printer(),
                PredefinedConfigs._country_uruguay(),
                PredefinedConfigs._country_us()
            };
        }

        /// <summary>
        /// Only factory defaults is applied, true when the reader answers OK; other formats return false.
        /// </summary>
        public override bool ApplyFormat(ConfigIdCodeFormat id)
        {
            // The match uses ==, so whether a format from GetAvailableFormats is accepted depends
            // on ConfigIdCodeFormat's equality or on FactoryDefaults returning the same object on
            // each call.
            if (id == PredefinedConfigs.FactoryDefaults())
            {
                string response;
                return _connection.Command("load_defaults\r", 1000, out response, 250) && response.Trim().StartsWith("OK");
            }
            else return false;
        }

        #endregion
    }

    /// <summary>
    /// Subclasses give the USB VID/PID of their bootloader device.
    /// </summary>
    public abstract class ValbelioSWUpdate : IReaderReprogram
    {
        /// <summary>
        /// Identify the USB device that the bootloader form opens once the reader has restarted.
        /// </summary>
        abstract internal uint VID { get; }
        abstract internal uint PID { get; }

        public string Name { get { return "Firmware"; } }
        public virtual string FolderName { get { return string.Empty; } }

        /// <summary>
        /// The reader whose versions are reported and which StartReprogram sends to the bootloader.
        /// When it is null, StartReprogram goes straight to the dialog, but the version getters
        /// throw NullReferenceException.
        /// </summary>
        ValbelioProtocol reader = null;

        public ValbelioSWUpdate(ValbelioProtocol unit)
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

        /// <summary>
        /// A new comparer is created on each call.
        /// </summary>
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
            // The form is disposed when the using block ends. The result is true only when the
            // dialog closes with OK.
            using (HIDBootLoader.Form1 f = new HIDBootLoader.Form1((int)VID, (int)PID, true))
            {
                // The file name must be set before ShowDialog, because the dialog runs the
                // transfer while it is open.
                f.filename = filename;
                return f.ShowDialog() == DialogResult.OK;
            }
        }
    }

    /// <summary>
    /// Variable ids that the text-command readers share.
    /// </summary>
    public static class ValbelioDorlaviaReader
    {
        /// <summary>
        /// These numbers are reader variable ids and are cast to int in every lookup. 303 is the id
        /// named in the Bluetooth power exceptions.
        /// </summary>
        public enum Variables
        {
            Output_Language = 300,
            Bluetooth_Power = 303,
            Memory_Level = 306,
            Timestamp = 313
        }
    }
}
