// Stand-in for the reader device: serves the device end of a serial link (a pty) and answers the
// text commands of one reader model (LPR, HPR-Lite, GPR+, RS430, 9000) from its own state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Stubs
{
    public partial class ReaderSimulator : IDisposable
    {
        public class Variable
        {
            public int Id, Type;
            public long Min, Max;
            public string Location, Name, Default, Value;
            public string[] Options;
        }

        /// <summary>
        /// What a reader that keeps sessions as files lists for each one.
        /// </summary>
        public class Header
        {
            public string Name;
            public string[] Fields;
            public DateTime Created;
        }

        public class EntryList
        {
            public string Name, ShortName;
            public bool Active;
            public readonly List<string> Items = new List<string>();
        }

        public readonly List<Variable> Variables = new List<Variable>();
        public readonly SortedDictionary<int, List<string>> Sessions = new SortedDictionary<int, List<string>>();
        public readonly Dictionary<int, Header> Headers = new Dictionary<int, Header>();
        public readonly SortedDictionary<int, List<string>> Cleared = new SortedDictionary<int, List<string>>();
        public readonly SortedDictionary<string, Dictionary<int, string>> Profiles = new SortedDictionary<string, Dictionary<int, string>>();
        public readonly SortedDictionary<int, EntryList> EntryLists = new SortedDictionary<int, EntryList>();
        public readonly List<string> SessionNames = new List<string> { "Pen 1", "Pen 2" };
        public readonly Dictionary<string, string> Nearby = new Dictionary<string, string> { { "00:07:80:12:34:56", "Scale 3000" }, { "00:1A:7D:DA:71:13", "Office PC" } };
        public string Model { get; private set; }
        public TextWriter Log;

        readonly Dictionary<string, Func<string, string>> commands = new Dictionary<string, Func<string, string>>();
        readonly Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
        readonly string path;
        string unit_id, info;
        TimeSpan clock;
        bool files;
        Stream rx, tx;
        Thread thread;
        volatile bool stopped;

        public ReaderSimulator(string device_path, string model = "LPR")
        {
            path = device_path;
            Model = model;
            switch (model)
            {
                case "LPR": lpr(); break;
                case "AFX100": afx100(); break;
                case "RS320": rs320(); break;
                case "HPR": hpr("HPR-Reader", "HPR 1200", "1.4.2"); break;
                case "HPRLogger": hpr("HPR-Logger", "HPR Logger 200", "2.0.1"); break;
                case "NXM": hpr("Dorlavia NX-M", "NX-M", "3.1.0"); break;
                case "HPR-Lite": valbelio("UNITID(HPR-Lite)", "Serial: 20034567\r\nModel: HPR Lite\r\nFW version: 2.3.1\r\nP/N: 900-0200-02\r\nBT FW: 7.2.13\r\nBT HW: BT121"); break;
                case "GPR+": valbelio("UNITID(GPR+)", "Serial: 30045678\r\nModel: GPR+\r\nFW version: 3.0.4\r\nP/N: 900-0300-01\r\nBT FW: 7.1.15-c\r\nBT HW: BT121"); break;
                case "RS430": rs430(); break;
                case "9000": dorlavia9000(); break;
                default: throw new ArgumentException("Unknown reader model " + model);
            }
        }

        void lpr()
        {
            unit_id = "UNITID(LPR)";
            info = "Serial: 10012345\r\nModel: LPR\r\nFW version: 1.2.3\r\nP/N: 900-0100-01\r\nBT FW: 7.1.15-c\r\nBT HW: BT121";
            text_commands();
            commands["boot"] = a => enter_bootloader("25E5 0001");
            valbelio_commands();
            add(1, "Reader.Basic", 1, 0, 1, "Use Field Names", "0");
            add(4, "Reader.Basic", 3, 0, 60, "Auto Off Time", "10");
            add(16, "Reader.Basic", 1, 0, 1, "Buzzer", "1");
            add(92, "Reader.Basic", 1, 0, 1, "Vibrator", "1");
            add(124, "Reader.Format", 7, 0, 0, "ID Code Format", "15 Digits", "15 Digits", "16 Digits", "ISO 24631-6", "Hex");
            add(300, "Reader.Output", 7, 0, 0, "Language", "English", "English", "French", "Espanol", "Portugues");
            add(301, "Reader.Security", 6, 1, 4, "Access Code", "0A0B");
            add(306, "Reader.Memory", 7, 0, 0, "Memory", "On", "Off", "On");
            add(313, "Reader.Output", 1, 0, 1, "Timestamp", "0");
            add(332, "Reader.Basic", 7, 0, 0, "RFID Repeats", "Off", "Off", "On");
            add(333, "Reader.Basic", 7, 0, 0, "Scan Mode", "Single", "Single", "Continuous", "Trigger");
            add(342, "Reader.Basic", 10, 0, 16, "Reader Name", "LPR-0001");
            add(303, "Bluetooth.Radio", 1, 0, 1, "Bluetooth", "1");
            add(309, "Bluetooth.Radio", 11, 6, 6, "Bluetooth MAC Address", "0011AABBCCDD");
            add(330, "Bluetooth.Radio", 1, 0, 1, "BLE Communication", "0");
            add(331, "Bluetooth.Radio", 7, 0, 0, "BLE TX Power", "High", "Low", "High");
            add(335, "Bluetooth.Radio", 4, 0, 3600, "Communication Inactivity Timeout", "300");
            Sessions[1] = new List<string> { "982000123456789,260105093000", "982000123456790,310105093512" };
        }

        /// <summary>
        /// The command set shared by the readers that speak text commands.
        /// </summary>
        void text_commands()
        {
            commands["vt"] = a => string.Concat(Variables.Select(vt_lines)) + "OK";
            commands["vr"] = a => { Variable v = find(a); return v == null ? "ERR (10)" : "OK(" + shown(v, false) + ")"; };
            commands["vw"] = write_variable;
            commands["load_defaults"] = a => { Variables.ForEach(v => v.Value = v.Default); return "OK"; };
            commands["clear_session"] = clear_session;
            commands["read_session"] = a =>
            {
                int n;
                List<string> tags;
                if (!int.TryParse(a, out n) || !(Sessions.TryGetValue(n, out tags) || Cleared.TryGetValue(n, out tags))) return "ERR (10)";
                return string.Concat(tags.Select(t => t + "\r\n")) + "OK";
            };
        }

        /// <summary>
        /// Identity, memory count and the Bluetooth radio of the LPR, HPR Lite and GPR+.
        /// </summary>
        void valbelio_commands()
        {
            commands["+++"] = a => "OK";
            commands["id"] = a => unit_id;
            commands["ri"] = a => info;
            commands["memory"] = a => "OK(" + Sessions.Values.Sum(s => s.Count) + "/5000)";
            commands["bt_addr"] = a => string.Join(":", Enumerable.Range(0, 6).Select(i => find("309").Value.Substring(2 * i, 2)));
            commands[">bt_reset"] = a => "OK";
            commands["bt_discover"] = a =>
            {
                if (find("303").Value != "1") return "ERR (20)";
                send("Discovering...\r\n");
                Thread.Sleep(1000);
                return string.Concat(Nearby.Select(d => d.Key + ",\"" + d.Value + "\"\r\n")) + "OK";
            };
        }

        void clock_commands()
        {
            commands["get_date"] = a => now().ToString("yyMMdd");
            commands["get_time"] = a => now().ToString("HHmmss");
            commands["set_date"] = a => set_clock("20" + a.Trim(), "yyyyMMdd", d => d.Date + now().TimeOfDay);
            commands["set_time"] = a => set_clock(a, "HHmmss", t => now().Date + t.TimeOfDay);
        }

        /// <summary>
        /// The reader shows up as its bootloader USB device in the run's USB devices file (see
        /// USBClass.cs); the flasher writes the firmware to flash.bin beside that file.
        /// </summary>
        string enter_bootloader(string ids)
        {
            string list = Environment.GetEnvironmentVariable("PETREADER_USB_DEVICES");
            if (string.IsNullOrEmpty(list)) return "ERR (1)";
            File.AppendAllText(list, ids + " HIDClass " + Path.Combine(Path.GetDirectoryName(Path.GetFullPath(list)), "flash.bin") + "\n");
            return "OK";
        }

        DateTime now()
        {
            return DateTime.Now + clock;
        }

        string set_clock(string value, string format, Func<DateTime, DateTime> combine)
        {
            DateTime t;
            if (!DateTime.TryParseExact(value.Trim(), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out t)) return "ERR (11)";
            clock = combine(t) - DateTime.Now;
            return "OK";
        }

        /// <summary>
        /// HPR Lite and GPR+: the LPR's commands with a clock, language and one memory session.
        /// </summary>
        void valbelio(string id, string ri)
        {
            unit_id = id;
            info = ri;
            text_commands();
            valbelio_commands();
            clock_commands();
            add(1, "Reader.Basic", 1, 0, 1, "Use Field Names", "0");
            add(4, "Reader.Basic", 3, 0, 60, "Auto Off Time", "15");
            add(92, "Reader.Basic", 1, 0, 1, "Vibrator", "1");
            add(300, "Reader.Output", 7, 0, 0, "Language", "English", "English", "French", "Espanol", "Portugues");
            add(303, "Bluetooth.Radio", 1, 0, 1, "Bluetooth", "1");
            add(306, "Reader.Memory", 7, 0, 0, "Memory", "On", "Off", "On");
            add(309, "Bluetooth.Radio", 11, 6, 6, "Bluetooth MAC Address", "0011AABBCCDD");
            add(313, "Reader.Output", 1, 0, 1, "Timestamp", "1");
            add(330, "Bluetooth.Radio", 1, 0, 1, "BLE Communication", "0");
            add(331, "Bluetooth.Radio", 7, 0, 0, "BLE TX Power", "High", "Low", "High");
            add(335, "Bluetooth.Radio", 4, 0, 3600, "Communication Inactivity Timeout", "300");
            add(338, "Reader.Basic", 7, 0, 0, "Beep Volume", "High", "Low", "High");
            add(342, "Reader.Basic", 10, 0, 16, "Reader Name", "Yard");
            session(1, "Session 1", new string[0], "982000123456789,260105093000", "982000123456790,260105093512", "982000123456791,260105094020");
        }

        /// <summary>
        /// RS430: sessions kept as files with headers, uploads, profiles, data-entry lists and session names.
        /// </summary>
        void rs430()
        {
            unit_id = "UNITID(RS430)";
            info = "Serial: 43000123\r\nModel: RS430\r\nFW version: 4.8.2\r\nRF version: 2.1.0\r\nBT FW: 7.1.15-c\r\nBT HW: BT121";
            text_commands();
            clock_commands();
            file_commands(false);
            commands["id"] = a => unit_id;
            commands[">ri"] = a => info + "\r\nUsed memory: " + Sessions.Values.Sum(s => s.Count) + "/5000";
            commands["read_headers_date"] = a => headers(Sessions, true);
            commands["read_profiles"] = a => string.Concat(Profiles.Keys.Select(p => p + "\r\n")) + "OK";
            commands["save_profile"] = a =>
            {
                string name = a.Trim().Trim('"');
                Profiles[name.Length > 0 ? name : "Profile " + (Profiles.Count + 1)] = Variables.ToDictionary(v => v.Id, v => v.Value);
                return "OK";
            };
            commands["open_profile"] = a =>
            {
                Dictionary<int, string> p;
                if (!Profiles.TryGetValue(a.Trim().Trim('"'), out p)) return "ERR (10)";
                Variables.ForEach(v => v.Value = p[v.Id]);
                return "OK";
            };
            commands["clear_profile"] = a => Profiles.Remove(a.Trim().Trim('"')) ? "OK" : "ERR (10)";
            commands["read_de_headers"] = a => string.Concat(EntryLists.Select(l => l.Key + ",\"" + l.Value.Name + "\",\"" + l.Value.ShortName + "\"," + (l.Value.Active ? 1 : 0) + "\r\n")) + "OK";
            commands["create_de_list"] = a =>
            {
                string[] q = a.Split('"');
                if (q.Length < 5 || EntryLists.Count >= 10) return "ERR (11)";
                EntryLists[Enumerable.Range(1, 10).First(i => !EntryLists.ContainsKey(i))] = new EntryList { Name = q[1], ShortName = q[3] };
                return "OK";
            };
            commands["add_de"] = a =>
            {
                string[] v = a.Split(new char[] { ' ' }, 2);
                int n;
                if (v.Length < 2 || !int.TryParse(v[0], out n) || !EntryLists.ContainsKey(n)) return "ERR (10)";
                if (EntryLists[n].Items.Count >= 16) return "ERR (11)";
                EntryLists[n].Items.Add(v[1].Trim().Trim('"'));
                return "OK";
            };
            commands["read_de_list"] = a =>
            {
                int n;
                if (!int.TryParse(a, out n) || !EntryLists.ContainsKey(n)) return "ERR (10)";
                List<string> items = EntryLists[n].Items;
                return string.Join(",", items.Concat(Enumerable.Repeat("", 16 - items.Count)).Select(i => "\"" + i + "\"")) + "\r\nOK";
            };
            commands["set_de_list"] = a =>
            {
                string[] active = a.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (KeyValuePair<int, EntryList> l in EntryLists) l.Value.Active = active.Contains(l.Key.ToString());
                return "OK";
            };
            commands["clear_de_lists"] = a => { EntryLists.Clear(); return "OK"; };
            commands["get_session_names"] = a => (SessionNames.Count > 0 ? string.Join(",", SessionNames.Select(n => "\"" + n + "\"")) + "\r\n" : "") + "OK";
            commands["add_session_name"] = a => { SessionNames.Add(a.Trim().Trim('"')); return "OK"; };
            commands["clear_session_names"] = a => { SessionNames.Clear(); return "OK"; };
            add(1, "Reader.Basic", 1, 0, 1, "Use Field Names", "1");
            add(300, "Reader.Output", 7, 0, 0, "Language", "English", "English", "French", "Espanol", "Portugues");
            add(303, "Bluetooth.Radio", 1, 0, 1, "Bluetooth", "1");
            add(306, "Reader.Interface", 7, 0, 0, "Interface Speed", "9600", "9600", "19200", "38400", "57600", "115200");
            add(309, "Bluetooth.Radio", 6, 6, 6, "Bluetooth MAC Address", "0011AABBCCEE");
            add(312, "Reader.Compare", 7, 0, 0, "Compare Alert", "Off", "Off", "Found", "Not Found", "Session");
            add(313, "Reader.Output", 1, 0, 1, "Timestamp", "1");
            add(329, "Reader.Basic", 1, 0, 1, "Automatic Download", "0");
            add(330, "Bluetooth.Radio", 1, 0, 1, "BLE Communication", "0");
            add(331, "Bluetooth.Radio", 7, 0, 0, "BLE TX Power", "High", "Low", "High");
            add(332, "Reader.Basic", 7, 0, 0, "RFID Repeats", "Off", "Off", "On");
            add(333, "Reader.Basic", 7, 0, 0, "Scan Mode", "Single", "Single", "Continuous", "Trigger");
            add(335, "Bluetooth.Radio", 4, 0, 3600, "Communication Inactivity Timeout", "300");
            add(336, "Reader.Basic", 3, 0, 240, "End Session On Inactivity", "30");
            add(344, "Reader.DataEntry", 1, 0, 1, "Data Entry", "0");
            session(1, "Pen 4", new[] { "Wgt", "Sex" }, "982000123456789,260105093000,\"312\",\"F\"", "982000123456790,260105093512,\"298\",\"M\"");
            session(2, "Sale Ring", new[] { "Lot" }, "982000123456795,260106141000,\"17\"", "982000123456796,260106141230,\"17\"", "982000123456797,260106141505,\"18\"");
        }

        /// <summary>
        /// 9000: "V" identifies it, "v"/"i" give version and serial, "auth" the admin code; the clock is
        /// "time" in 12-hour form and "time_set(seconds since 1970)"; sessions are listed by "read_headers".
        /// </summary>
        void dorlavia9000()
        {
            text_commands();
            file_commands(true);
            commands["V"] = a => "V02.10.05.123, 5/1/2026";
            commands["v"] = a => "Ver.: 06.123, 02.10.05.123";
            commands["i"] = a => "#90012345";
            commands["rmv"] = a => "903.02.A1B2";
            commands["auth"] = a => a.Trim() == "4500" ? "OK" : "ERR (12)";
            commands["time"] = a => "OK(" + now().ToString("hh:mm:sstt dd.MM.yyyy", CultureInfo.InvariantCulture) + ")";
            commands["time_set"] = a =>
            {
                DateTime t;
                if (!upload_time(a.TrimEnd(')'), true, out t)) return "ERR (11)";
                clock = t - DateTime.Now;
                return "OK";
            };
            commands["read_headers"] = a => a == "" ? headers(Sessions, false) : a == "cleared" ? headers(Cleared, false) : "ERR (11)";
            add(1, "Reader.Basic", 10, 0, 16, "Reader Name", "Default");
            add(4, "Reader.Basic", 3, 0, 60, "Auto Off Time", "10");
            add(22, "Reader.Compare", 4, 0, 9999, "Compare Session", "0");
            add(23, "Reader.Basic", 1, 0, 1, "Buzzer", "1");
            add(24, "Reader.Basic", 1, 0, 1, "Vibrator", "0");
            add(25, "Reader.Compare", 7, 0, 0, "Compare Alert", "Off", "Duplicate", "Found", "Not Found", "Off");
            add(29, "Reader.Output", 1, 0, 1, "Send To Scale", "0");
            add(95, "Reader.Output", 7, 0, 0, "Output Mode", "Off", "Off", "Printer", "Scale", "Computer");
            add(119, "Reader.Info", 10, 0, 16, "Model", "9030");
            add(124, "Reader.Format", 7, 0, 0, "ID Code Format", "15 Digits", "Compact", "27 Digits", "15 Digits", "16 Digits", "Hex", "ISO 24631-6", "ISO 24631-6 Time");
            session(1, "North Paddock", new[] { "Wgt", "Tx", "", "" }, "982000123456801,260103081500,\"455\",\"A\"", "982000123456802,260103081722,\"472\",\"B\"");
            session(2, "Drafting", new[] { "Gat", "", "", "" }, "982000123456811,260104160000,\"1\"", "982000123456812,260104160105,\"2\"");
        }

        /// <summary>
        /// Sessions kept as files (RS430, 9000): a header opens one, each tag line carries the sum of its
        /// characters as a checksum and the tag as the hex of its 64-bit number.
        /// </summary>
        void file_commands(bool epoch_seconds)
        {
            files = true;
            commands["write_header"] = a =>
            {
                string[] v = a.Split(',');
                int n;
                if (v.Length < 2 || !int.TryParse(v[0], out n)) return "ERR (11)";
                if (n == 0) n = Sessions.Keys.Concat(Cleared.Keys).DefaultIfEmpty(0).Max() + 1;
                Sessions[n] = new List<string>();
                Headers[n] = new Header { Name = v[1].Trim('"'), Fields = v.Skip(2).Select(f => f.Trim('"')).ToArray(), Created = now() };
                return "OK(" + n + ")";
            };
            commands["write_tag"] = a =>
            {
                int end = a.LastIndexOf(',');
                if (end < 0 || a.Substring(0, end + 1).Sum(c => (int)c).ToString("X4") != a.Substring(end + 1).Trim().ToUpper()) return "ERR (14)";
                string[] v = a.Substring(0, end).Split(',');
                int n;
                ulong tag;
                DateTime t;
                if (v.Length < 3 || !int.TryParse(v[0], out n) || !Sessions.ContainsKey(n) || !ulong.TryParse(v[1], NumberStyles.HexNumber, null, out tag)
                    || !upload_time(v[2], epoch_seconds, out t)) return "ERR (11)";
                string number = ((tag >> 38) & 0x3FF).ToString("d3") + (tag & 0x3FFFFFFFFF).ToString("d12");
                Sessions[n].Add(string.Join(",", new[] { number, t.ToString("yyMMddHHmmss") }.Concat(v.Skip(3).Select(f => f.Trim()))));
                return "OK";
            };
        }

        static bool upload_time(string text, bool epoch_seconds, out DateTime t)
        {
            long s;
            t = DateTime.MinValue;
            if (!epoch_seconds) return DateTime.TryParseExact("20" + text, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out t);
            if (!long.TryParse(text, out s)) return false;
            t = new DateTime(1970, 1, 1).AddSeconds(s);
            return true;
        }

        /// <summary>
        /// One line a session, "id,lot,count,"name",short name,[yyMMddHHmm,]fields", then OK; the 9000
        /// lists four fields and no date.
        /// </summary>
        string headers(SortedDictionary<int, List<string>> sessions, bool dated)
        {
            string reply = "";
            foreach (KeyValuePair<int, List<string>> s in sessions)
            {
                Header h = Headers[s.Key];
                string short_name = h.Name.Length > 3 ? h.Name.Substring(0, 3).ToUpper() : h.Name.ToUpper();
                IEnumerable<string> line = new[] { s.Key.ToString(), "0", s.Value.Count.ToString(), "\"" + h.Name + "\"", short_name };
                if (dated) line = line.Concat(new[] { h.Created.ToString("yyMMddHHmm") });
                reply += string.Join(",", line.Concat((dated ? h.Fields : h.Fields.Concat(Enumerable.Repeat("", 4)).Take(4)).Select(f => "\"" + f + "\""))) + "\r\n";
            }
            return reply + "OK";
        }

        void session(int id, string name, string[] fields, params string[] tags)
        {
            Sessions[id] = tags.ToList();
            Headers[id] = new Header { Name = name, Fields = fields, Created = DateTime.ParseExact("20" + tags[0].Split(',')[1], "yyyyMMddHHmmss", CultureInfo.InvariantCulture) };
        }

        /// <summary>
        /// An enumerate's options are numbered from 1 and its value is kept as the option number.
        /// </summary>
        void add(int id, string location, int type, long min, long max, string name, string value, params string[] options)
        {
            if (options.Length > 0)
            {
                min = 1;
                max = options.Length;
                value = (Array.IndexOf(options, value) + 1).ToString();
            }
            Variables.Add(new Variable { Id = id, Location = location, Type = type, Min = min, Max = max, Name = name, Default = value, Value = value, Options = options });
        }

        Variable find(string id)
        {
            int n;
            return int.TryParse(id.Trim(), out n) ? Variables.Find(v => v.Id == n) : null;
        }

        /// <summary>
        /// The table gives an enumerate's option text, a read gives "number (text)"; strings are quoted.
        /// </summary>
        string shown(Variable v, bool in_table)
        {
            if (v.Type == 7) return in_table ? v.Options[int.Parse(v.Value) - 1] : v.Value + " (" + v.Options[int.Parse(v.Value) - 1] + ")";
            return v.Type == 10 ? "\"" + v.Value + "\"" : v.Value;
        }

        string vt_lines(Variable v)
        {
            string line = string.Join("\t", v.Id, v.Location, v.Type, v.Min, v.Max, v.Name, shown(v, true)) + "\r\n";
            for (int i = 0; i < v.Options.Length; i++)
                line += string.Join("\t", i + 1, v.Location, 8, v.Min, v.Max, v.Name, v.Options[i]) + "\r\n";
            return line;
        }

        string write_variable(string args)
        {
            string[] a = args.Split(new char[] { ' ' }, 2);
            Variable v = find(a[0]);
            if (v == null) return "ERR (10)";
            string s = a.Length > 1 ? a[1].Trim() : "", value = null;
            long n;
            switch (v.Type)
            {
                case 7:
                    if (long.TryParse(s.Split(' ')[0], out n) && n >= 1 && n <= v.Options.Length) value = n.ToString();
                    break;
                case 10:
                    s = s.Trim('"');
                    if (s.Length >= v.Min && s.Length <= v.Max) value = s;
                    break;
                case 6:
                case 11:
                    s = s.Replace(":", "");
                    if (s.Length % 2 == 0 && s.Length >= v.Min * 2 && s.Length <= v.Max * 2 && s.All(Uri.IsHexDigit)) value = s.ToUpper();
                    break;
                default:
                    if (long.TryParse(s, out n) && n >= v.Min && n <= v.Max) value = n.ToString();
                    break;
            }
            if (value == null) return "ERR (11)";
            v.Value = value;
            return "OK";
        }

        /// <summary>
        /// A reader with one memory empties it; one that keeps files drops them (the 9000 still lists them as cleared).
        /// </summary>
        string clear_session(string arg)
        {
            int n;
            List<int> ids;
            if (arg.Trim() == "all") ids = Sessions.Keys.ToList();
            else if (int.TryParse(arg, out n) && Sessions.ContainsKey(n)) ids = new List<int> { n };
            else return "ERR (10)";
            foreach (int id in ids)
            {
                if (!files) { Sessions[id].Clear(); continue; }
                Cleared[id] = Sessions[id];
                Sessions.Remove(id);
            }
            return "OK";
        }

        /// <summary>
        /// Answers one command line (without its "\r"); the reply has no line end.
        /// </summary>
        public string Answer(string line)
        {
            string[] parts = line.Trim().Split(new char[] { ' ', '(' }, 2);
            Func<string, string> command;
            if (!commands.TryGetValue(parts[0], out command)) return "ERR (1)";
            return command(parts.Length > 1 ? parts[1] : "");
        }

        /// <summary>
        /// Opens the device end and answers on a background thread until disposed or the link closes.
        /// </summary>
        public void Start()
        {
            rx = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            tx = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            thread = new Thread(serve) { IsBackground = true, Name = "reader_simulator" };
            thread.Start();
        }

        public void Wait()
        {
            thread.Join();
        }

        void serve()
        {
            StringBuilder line = new StringBuilder();
            byte[] buffer = new byte[512];
            int count;
            try
            {
                while (!stopped && (count = rx.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (raw != null) { raw(buffer, count); continue; }
                    foreach (char c in latin1.GetString(buffer, 0, count))
                    {
                        if (c == '\n') continue;
                        if (c != '\r') { line.Append(c); continue; }
                        string command = line.ToString();
                        line.Clear();
                        if (stopped || command.Trim().Length == 0) continue;
                        string reply = Answer(command);
                        if (Log != null) Log.WriteLine("> " + command + "\n< " + reply);
                        send(reply + "\r\n");
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        void send(string text)
        {
            send(latin1.GetBytes(text));
        }

        /// <summary>
        /// A tag read at the reader: kept in its newest session and sent as a line on its own, as for live reading.
        /// </summary>
        public void Scan(string tag)
        {
            if (Sessions.Count > 0) Sessions.Values.Last().Add(tag + "," + now().ToString("yyMMddHHmmss"));
            send(tag + "\r\n");
        }

        /// <summary>
        /// Stops answering at once; the reading thread ends when the link closes or more bytes come.
        /// </summary>
        public void Dispose()
        {
            stopped = true;
            if (rx != null) rx.Dispose();
            if (tx != null) tx.Dispose();
        }
    }
}
