/*
 * Talks to a Valbelio AFX-100 reader over the legacy text protocol inherited from
 * ValbelioLegacyProtocol, and adds clock, configuration-variable and firmware-update support.
 * Clock access goes through the base GetParam/SetParam single-letter commands. Configuration
 * values are read and written with "+vr"/"+vw" commands and cached in the shared vars list.
 * GetVariables rebuilds that cache before GetBasicVariables groups it. ValbelioAFX100SWUpdate puts
 * the reader into its bootloader, drops the connection and then hands the file to the HID
 * bootloader dialog.
 */
using GarlaFen.Localization;
using HIDBootLoader;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace GarlaFen
{
    /// <summary>
    /// Legacy protocol for reading input from a serial port and translating this to TagReads
    /// </summary>
    public class ValbelioAFX100 : ValbelioLegacyProtocol, IReaderClock, IReaderConfig
    {
        public override string ProtocolName { get { return "Valbelio AFX-100"; } }

        /// <summary>
        /// Sends the version query "V" and accepts the port only if the reply text contains the
        /// model name. A failed or timed-out command counts as no match.
        /// </summary>
        protected override bool test_connection(ReaderConnection connection)
        {
            string data;
            if (!connection.Command("V\r", 500, out data, 250)) return false;
            else if (data.Contains("Valbelio AFX-100")) return true;
            else return false;
        }

        /// <summary>
        /// Reads the file ID of the file currently being written to.
        /// </summary>
        public override object CurrentFileID()
        {
            return null;
        }

        /// <summary>
        /// Sends "+Serial" and returns the reply with any leading and trailing '-' characters
        /// trimmed off. It returns null when the command fails or the reply has no '-' at all.
        /// </summary>
        public override string DeviceID
        {
            get
            {
                string data;
                if (!_connection.Command("+Serial\r", 500, out data, 250)) return null;
                else if (data.Contains("-")) return data.Trim(new char[] { '-' });
                else return null;
            }
        }

        public override string DeviceName { get { return @"Valbelio AFX-100"; } }


        /// <summary>
        /// Reads the date ("d") and time ("t") as text, strips '/' and ':' and parses fixed
        /// two-digit fields. Date fields are yy, MM, dd and time fields are HH, mm, ss. The year is
        /// always placed in 2000–2099 by prefixing "20". Returns false, leaving dt untouched, if
        /// either value is empty or shorter than six digits. Non-digit characters would make
        /// int.Parse throw.
        /// </summary>
        public bool GetClock(ref DateTime dt)
        {
            string ds = GetParam("d");
            string ts = GetParam("t");
            if (ts == string.Empty || ds == string.Empty) return false;
            ds = ds.Trim().Replace("/", "");
            if (ds.Length < 6) return false;
            ts = ts.Replace(":", "");
            if (ts.Length < 6) return false;
            dt = new DateTime(int.Parse("20" + ds.Substring(0, 2)), int.Parse(ds.Substring(2, 2)), int.Parse(ds.Substring(4, 2)), int.Parse(ts.Substring(0, 2)), int.Parse(ts.Substring(2, 2)), int.Parse(ts.Substring(4, 2)));
            return true;
        }

        /// <summary>
        /// Writes the date as yyMMdd with "D" and the time as HHmmss with "T". Each write counts as
        /// successful only when the echoed value, with separators removed, equals what was sent. On
        /// the first mismatch it reports a connection error and returns false without writing the
        /// time.
        /// </summary>
        public bool SetClock(DateTime dt)
        {
            string ds = dt.ToString("yyMMdd");
            string ts = dt.ToString("HHmmss");
            if (SetParam("D", ds).Replace("/", "") != ds) { connection_error(); return false; }
            if (SetParam("T", ts).Replace(":", "") != ts) { connection_error(); return false; }
            return true;
        }

        /// <summary>
        /// Cache of variables read from the unit, shared by GetVariables, both GetVariable
        /// overloads, SetVariable and GetBasicVariables.
        /// </summary>
        protected List<ConfigVariable> vars = new List<ConfigVariable>();
        protected Dictionary<string, string> group_names = null;


        /// <summary>
        /// Reads the unit's basic configuration variables
        /// </summary>
        public virtual IList<ConfigVariable> GetVariables()
        {
            // A fresh list is needed because GetVariable(int, out string) answers from this cache
            // first. An old entry would otherwise be returned instead of a new device read.
            if (vars != null) { vars.Clear(); }
            vars = new List<ConfigVariable>();
            group_names = new Dictionary<string, string>();
            string response;
            // Each call appends the parsed variable to vars. The response text itself is discarded
            // here.
            foreach (int varId in basic_var_ids)
            {
                GetVariable(varId, out response);
            }
            return vars;
        }

        private readonly List<int> basic_var_ids = new List<int>(new int[] { 4, 200, 201, 202, 204, 205, 206 });
        private readonly List<int> bluetooth_var_ids = new List<int>(new int[] { });

        /// <summary>
        /// Fills the cache if it is empty, then returns group-tagged copies so the cached entries
        /// keep their own group. Only variables whose ID appears in basic_var_ids or
        /// bluetooth_var_ids are included. The cast in the foreach assumes every cached entry is an
        /// AFX100ConfigVariable.
        /// </summary>
        public IList<ConfigVariable> GetBasicVariables()
        {
            if (vars == null || vars.Count < 1) GetVariables();
            List<ConfigVariable> basic = new List<ConfigVariable>();

            foreach (AFX100ConfigVariable var in vars)
            {
                if (basic_var_ids.Contains((int)var.ID))
                    basic.Add(AFX100ConfigVariable.CopyToGroup(var, Translations.AFX100_ReaderSettings));
                else if (bluetooth_var_ids.Contains((int)var.ID))
                    basic.Add(AFX100ConfigVariable.CopyToGroup(var, Translations.AFX100_BluetoothSettings));
            }
            return basic;
        }

        /// <summary>
        /// Repopulates the value of the ConfigVariablesupplied as an argument
        /// </summary>        
        public bool GetVariable(ConfigVariable var)
        {
            string response;
            string cmd = "+vr " + var.ID.ToString() + "\r";                        
            try
            {
                // Replies look like "OK(value)". Remove(0, 3) drops "OK(" and the ')' trim removes
                // the closing bracket, so "OK(15)" becomes "15". Any other reply leaves var
                // unchanged and returns false.
                if (_connection.Command(cmd, 2000,out response, 250))
                {
                    if (response.Trim().StartsWith("OK"))
                    {
                        var.Value = response.Trim().Remove(0, 3).Trim(new char[] { ')' });
                        return true;
                    }
                }
            }
            catch (Exception ex) { connection_error(); throw new Exception("GetVariable() response error " + ex.Message); }
            return false;
        }

        /// <summary>
        /// Sends a "get variable" command and returns the value from the response
        /// uses a cache if there is one
        /// </summary>
        /// <param name="value">value output</param>
        /// <returns>false if error or variable not supported</returns>
        public bool GetVariable(int varId, out string value)
        {
            string response;
            string cmd = "+vr " + varId.ToString() + "\r";

            // A cached entry wins, so a value changed on the device after caching is not seen
            // until GetVariables rebuilds the list.
            if (vars != null)
            {
                ConfigVariable v = vars.Find(n => (int)n.ID == varId);
                if (v != null)
                {
                    value = v.Value;
                    return true;
                }
            }
            try
            {
                if (_connection.Command(cmd, 2000, out response, 250))
                {
                    response = response.Trim();
                    if (response.StartsWith("OK"))
                    {
                        // A successful read is added to vars, so later calls for the same ID are
                        // answered from the cache.
                        AFX100ConfigVariable var = new AFX100ConfigVariable(varId, response.Remove(0, 3).Trim(new char[] { ')' }));
                        value = var.Value;
                        vars.Add(var);
                        return true;
                    }
                }
            }
            catch (Exception ex) { connection_error(); throw new Exception("GetVariable() response error " + ex.Message); }
            value = string.Empty;
            return false;
        }


        public bool SetVariable(ConfigVariable var)
        {
            string response;
            string value = var.Value;
            // For enumerated variables the value may carry a label such as "2 (On)". Only the
            // first run of digits ("2") is sent; a value without digits is sent as it stands.
            if (var.Type == ConfigVariableType.Enumerate)
            {                
                Regex digit = new Regex("([0-9]{1,})");
                Match m = digit.Match(var.Value);
                if (digit.IsMatch(var.Value)) value = m.Groups[0].Value;
            }
            string cmd = "+vw " + var.ID.ToString() + " " + value + "\r";

            // The cached copy is updated with the full display value before the write is sent. It
            // therefore changes even if the device later rejects the write.
            if (vars != null && vars.Count > 0)
            {
                int pos = -1;
                foreach (ConfigVariable va in vars) { if (va.ID == var.ID) { pos = vars.IndexOf(va); } }
                if (pos != -1) { vars[pos].Value = var.Value; }
            }
            try
            {
                // The write counts as accepted only if the trimmed reply starts with "OK".
                if (_connection.Command(cmd, 2000, out response, 500)) return response.Trim().StartsWith("OK");
            }
            catch (Exception ex) { connection_error(); throw new Exception("SetVariable() response error " + ex.Message); }
            return false;
        }


        public string GroupName(string group_id)
        {
            throw new NotImplementedException("groupName");
        }



        public string Serialise(ConfigVariable var)
        {
            return null;
        }        

        public ConfigVariable Deserialise(string txt)
        {
            return null;
        }

        /// <summary>
        /// Only the predefined ISO time format is offered.
        /// </summary>
        public ConfigIdCodeFormat[] GetAvailableFormats()
        {
            return new ConfigIdCodeFormat[] { PredefinedConfigs._iso_time() };
        }

        /// <summary>
        /// Only the factory-defaults format is handled; it sends "+Default" and returns true
        /// whatever the reply. Every other format returns false without contacting the unit.
        /// </summary>
        public bool ApplyFormat(ConfigIdCodeFormat id)
        {
            if (id == PredefinedConfigs.FactoryDefaults())
            {
                string data;
                _connection.Command("+Default\r", 1500, out data, 250);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Firmware update is offered only when the connection is the USB variant. Other
        /// connections get an empty array.
        /// </summary>
        public override IReaderReprogram[] Updateables()
        {
            if (_connection is ValbelioAFX100USB)
            {
                return new IReaderReprogram[] { new ValbelioAFX100SWUpdate(this), };
            }
            return new IReaderReprogram[0];
        }

        /// <summary>
        /// Fire-and-forget: no reply is read, because the unit leaves its normal command mode.
        /// </summary>
        public void EnterBootloader()
        {
            _connection.Send(">Boot\r");
        }
    }

    #region ValbelioAFX100SWUpdate

    /// <summary>
    /// Reprograms the AFX-100 through the HID bootloader dialog, which finds the device by the
    /// VID/PID pair below.
    /// </summary>
    public class ValbelioAFX100SWUpdate : IReaderReprogram
    {
        private const int VID = 0x04D8;
        private const int PID = 0xFBCA;

        public string Name { get { return "Firmware"; } }

        /// <summary>
        /// The name firmware data is stored under in the registry.
        /// </summary>
        public string FolderName { get { return "AFX-100"; } }

        private ValbelioAFX100 reader = null;

        public ValbelioAFX100SWUpdate(ValbelioAFX100 unit) { reader = unit; }

        /// <summary>
        /// Return the current firmware version as a string
        /// </summary>
        public string GetCurrentVersion() { return reader.SoftwareVersion; }
        /// <summary>
        /// These delegate directly to the reader's properties, so the reader must have been
        /// supplied in the constructor.
        /// </summary>
        public string GetCurrentBtVersion() { return reader.BluetoothVersion; }
        public string GetCurrentBtHw() { return reader.BluetoothHardware; }

        public System.Collections.Generic.IComparer<string> VersionComparer()
        {
            return new VersionStringCompare(0);
        }

        public bool StartReprogram(string filename)
        {
            // Sends the reader into its bootloader and drops the connection before the dialog opens,
            // since the device leaves its normal mode during reprogramming.
            if (reader != null) { reader.EnterBootloader(); reader.Disconnect(false); }
            using (Form1 form = new Form1(VID, PID, true))
            {
                form.filename = filename;
                return (form.ShowDialog() == DialogResult.OK);
            }
        }

        /// <summary>
        /// Runs the bootloader dialog without first sending the reader to its bootloader. The
        /// device must therefore already be in bootloader mode.
        /// </summary>
        public static bool ForceReprogram(string filename)
        {
            using (Form1 form = new Form1(VID, PID, true))
            {
                form.filename = filename;
                return (form.ShowDialog() == DialogResult.OK);
            }
        }

        /// <summary>
        /// Reports whether a HID-class USB device with this VID/PID is currently present, which
        /// indicates the unit is in its bootloader.
        /// </summary>
        public static bool ReadyToReprogram()
        {
            USB.USBClass.DeviceProperties dev = new USB.USBClass.DeviceProperties();
            return USB.USBClass.GetUSBDevice(VID, PID, ref dev, false, "HIDClass");
        }
    }
    #endregion

}
