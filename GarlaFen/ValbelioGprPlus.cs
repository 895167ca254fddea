/*
 * Drives the Valbelio GPR+ reader on top of ValbelioProtocol, mainly adjusting memory reporting,
 * Bluetooth status, how configuration variables are labelled for display, and which firmware
 * updater applies. GetBasicVariables reads the shared variable cache, filling it first if needed.
 * It returns localized, grouped copies so the cached originals are never relabelled.
 * ValbelioGprPlusSWUpdate reuses the generic ValbelioSWUpdate flow and supplies only its USB IDs
 * and storage folder name; its static helpers let the bootloader run without a connected reader.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using GarlaFen.Localization;
using USB;
using HIDBootLoader;

namespace GarlaFen
{
    #region ValbelioGprPlus

    public class ValbelioGprPlus : ValbelioProtocol, IReaderClock, IReaderDeleteFile, IReaderBluetooth, IReaderLocalizable
    {
        public override string ProtocolName { get { return "Valbelio GPR+"; } }

        /// <summary>
        /// The Memory_Level variable comes from the cache when one is loaded, otherwise from a
        /// device read. When that variable cannot be found the result is empty. A "memory" query is
        /// sent only when the variable's value contains no '1'. From a reply such as "OK(12)" it
        /// returns the text between the first '(' and ')', here "12". All other outcomes give an
        /// empty string.
        /// </summary>
        public override string MemoryLevel
        {
            get
            {
                string mem_level = String.Empty;
                if (vars == null || vars.Count < 1)
                {
                    if (!GetVariable((int)ValbelioDorlaviaReader.Variables.Memory_Level, out mem_level)) return String.Empty;
                }
                else
                {
                    if (vars.Find(n => (int)n.ID == (int)ValbelioDorlaviaReader.Variables.Memory_Level) != null)
                        mem_level = vars.Find(n => (int)n.ID == (int)ValbelioDorlaviaReader.Variables.Memory_Level).Value;
                    else
                        return String.Empty;
                }
                
                if (!mem_level.Contains("1"))
                {
                    string data;
                    if (!_connection.Command("memory\r", 500, out data,250)) { connection_error(); return String.Empty; }
                    if (data.Contains("OK"))
                    {
                        return data.Substring(data.IndexOf('(') + 1, data.IndexOf(')') - data.IndexOf('(') - 1);
                    }
                }
                return String.Empty;
            }
        }


        /// <summary>
        /// Retrieves the unit's Id describing basic functions
        /// </summary>
        public override string[] Unit_Ids { get { return new string[] { "UNITID(GPR+)", "UNITID(UWSR+)" }; } }
        /// <summary>
        /// Reads variable 303 directly with a 100 ms timeout, bypassing the cache. Only the exact
        /// reply text "OK(1)" counts as active.
        /// </summary>
        public override bool BluetoothActive
        {
            get
            {
                string data;
                if (!_connection.Command("vr 303\r", 100, out data,250)) { connection_error(); return false; }
                else if (data.Contains("OK(1)")) return true; else return false;
            }
        }

        private readonly List<int> basic_var_ids = new List<int>(new int[] { 1, 4, 303, 306, 338 });

        private readonly List<int> advanced_var_ids = new List<int>(new int[] { 92, 313, 342, 331, 309, 335, 330 });


        /// <summary>
        /// Works on a copy of each cached variable so the translated labels never overwrite cached
        /// names or values. Names come from the "GprPlus_Config&lt;ID&gt;" translation key, falling
        /// back to the device-supplied name.
        /// </summary>
        public override IList<ConfigVariable> GetBasicVariables()
        {
            if (vars == null || vars.Count < 1) GetVariables();
            List<ConfigVariable> basic = new List<ConfigVariable>();

            foreach (DorlaviaConfigVariable var in vars)
            {
                DorlaviaConfigVariable c = new DorlaviaConfigVariable(var);
                c.Name = TranslationsWrapper.GetLabel("GprPlus_Config" + c.ID) ?? var.Name;
                if (var.IsEnumerate)
                {
                    // The options are copied before clearing, because they are rebuilt with
                    // translated labels.
                    Dictionary<int, string> old = new Dictionary<int, string>(var.Options);
                    c.Options.Clear();
                    foreach (KeyValuePair<int, string> it in old)
                    {
                        string option_label = TranslationsWrapper.GetLabel("GprPlus_Config" + c.ID?.ToString() + "_Option" + it.Key.ToString()) ?? it.Value;
                        c.AddOption(it.Key, option_label);
                        // When the current value matches an option's original text, it is
                        // rewritten as "key (label)", e.g. "0 (label)". SetVariable can then
                        // extract the number again.
                        if (c.Value.Equals(it.Value)) c.Value = it.Key.ToString() + " (" + option_label + ")";
                    }
                }
                // Variables in neither ID list are dropped from the result.
                if (basic_var_ids.Contains((int)var.ID))
                    basic.Add(DorlaviaConfigVariable.CopyToGroup(c, Translations.GprPlus_Group_Basic_Settings));
                else if (advanced_var_ids.Contains((int)var.ID))
                    basic.Add(DorlaviaConfigVariable.CopyToGroup(c, Translations.GprPlus_Group_Advanced_Settings));
            }
            return basic;
        }


        /// <summary>
        /// Firmware update is offered only over the USB connection variant.
        /// </summary>
        public override IReaderReprogram[] Updateables()
        {
            if (_connection is ValbelioGprPlusUSB)
            {
                return new IReaderReprogram[] { new ValbelioGprPlusSWUpdate(this), };
            }
            return new IReaderReprogram[0];
        }
    }
    #endregion

    #region ValbelioGprPlusSWUpdate

    /// <summary>
    /// Supplies the GPR+ USB identifiers and folder name to the shared ValbelioSWUpdate flow.
    /// </summary>
    public class ValbelioGprPlusSWUpdate : ValbelioSWUpdate
    {
        private const int m_vid = 0x25E5;
        private const int m_pid = 0x0001;

        /// <summary>
        /// The name firmware data is stored under in the registry.
        /// </summary>
        public override string FolderName { get { return "GprPlus"; } }

        internal override uint VID { get { return m_vid; } }
        internal override uint PID { get { return m_pid; } }

        public ValbelioGprPlusSWUpdate(ValbelioGprPlus unit) : base(unit) { }

        #region Static Functions

        /// <summary>
        /// Starts the bootloader dialog directly, for a unit that is already in bootloader mode
        /// without a live reader connection.
        /// </summary>
        public static bool ForceReprogram(string filename)
        {
            using (Form1 form = new Form1(m_vid, m_pid, true))
            {
                form.filename = filename;
                return (form.ShowDialog() == DialogResult.OK);
            }
        }

        
        /// <summary>
        /// Reports whether a HID-class USB device with the GPR+ VID/PID is attached.
        /// </summary>
        public static bool ReadyToReprogram()
        {
            USBClass.DeviceProperties dev = new USBClass.DeviceProperties();
            return USBClass.GetUSBDevice(m_vid, m_pid, ref dev, false, "HIDClass");
        }

        #endregion
    }
    #endregion

}
