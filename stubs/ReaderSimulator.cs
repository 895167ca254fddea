// Stand-in for the reader device: serves the device end of a serial link (a pty) and answers the
// reader's text commands from its own state (identity, variable table, stored sessions).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class ReaderSimulator : IDisposable
    {
        public class Variable
        {
            public int Id, Type;
            public long Min, Max;
            public string Location, Name, Default, Value;
            public string[] Options;
        }

        public readonly List<Variable> Variables = new List<Variable>();
        public readonly SortedDictionary<int, List<string>> Sessions = new SortedDictionary<int, List<string>>();
        public string Model { get; private set; }
        public TextWriter Log;

        readonly Dictionary<string, Func<string, string>> commands = new Dictionary<string, Func<string, string>>();
        readonly Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
        readonly string path;
        string unit_id, info;
        FileStream rx, tx;
        Thread thread;
        volatile bool stopped;

        public ReaderSimulator(string device_path, string model = "LPR")
        {
            path = device_path;
            Model = model;
            switch (model)
            {
                case "LPR": lpr(); break;
                default: throw new ArgumentException("Unknown reader model " + model);
            }
        }

        void lpr()
        {
            unit_id = "UNITID(LPR)";
            info = "Serial: 10012345\r\nModel: LPR\r\nFW version: 1.2.3\r\nP/N: 900-0100-01\r\nBT FW: 7.1.15-c\r\nBT HW: BT121";
            text_commands();
            add(1, "Reader.Basic", 1, 0, 1, "Use Field Names", "0");
            add(4, "Reader.Basic", 3, 0, 60, "Auto Off Time", "10");
            add(16, "Reader.Basic", 1, 0, 1, "Buzzer", "1");
            add(92, "Reader.Basic", 1, 0, 1, "Vibrator", "1");
            add(124, "Reader.Format", 7, 0, 0, "ID Code Format", "15 Digits", "15 Digits", "16 Digits", "ISO 24631-6", "Hex");
            add(300, "Reader.Output", 7, 0, 0, "Language", "English", "English", "French", "Spanish", "Portuguese");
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
            Sessions[1] = new List<string> { "982000123456789,260105093000", "982000123456790,260105093512" };
        }

        /// <summary>
        /// The command set shared by the readers that speak text commands.
        /// </summary>
        void text_commands()
        {
            commands["+++"] = a => "OK";
            commands["id"] = a => unit_id;
            commands["ri"] = a => info;
            commands["vt"] = a => string.Concat(Variables.Select(vt_lines)) + "OK";
            commands["vr"] = a => { Variable v = find(a); return v == null ? "ERR (10)" : "OK(" + shown(v, false) + ")"; };
            commands["vw"] = write_variable;
            commands["load_defaults"] = a => { Variables.ForEach(v => v.Value = v.Default); return "OK"; };
            commands["memory"] = a => "OK(" + Sessions.Values.Sum(s => s.Count) + "/5000)";
            commands["clear_session"] = clear_session;
            commands["read_session"] = a =>
            {
                int n;
                if (!int.TryParse(a, out n) || !Sessions.ContainsKey(n)) return "ERR (10)";
                return string.Concat(Sessions[n].Select(t => t + "\r\n")) + "OK";
            };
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

        string clear_session(string arg)
        {
            int n;
            if (arg.Trim() == "all") foreach (List<string> s in Sessions.Values) s.Clear();
            else if (int.TryParse(arg, out n) && Sessions.ContainsKey(n)) Sessions[n].Clear();
            else return "ERR (10)";
            return "OK";
        }

        /// <summary>
        /// Answers one command line (without its "\r"); the reply has no line end.
        /// </summary>
        public string Answer(string line)
        {
            string[] parts = line.Trim().Split(new char[] { ' ' }, 2);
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
                    foreach (char c in latin1.GetString(buffer, 0, count))
                    {
                        if (c == '\n') continue;
                        if (c != '\r') { line.Append(c); continue; }
                        string command = line.ToString();
                        line.Clear();
                        if (stopped || command.Trim().Length == 0) continue;
                        string reply = Answer(command);
                        if (Log != null) Log.WriteLine("> " + command + "\n< " + reply);
                        byte[] bytes = latin1.GetBytes(reply + "\r\n");
                        tx.Write(bytes, 0, bytes.Length);
                        tx.Flush();
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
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
