// Stand-in for the reader device, second part: the models that speak the single-key legacy protocol
// (AFX-100, RS320). Their bytes are taken raw from the read loop, since commands are not all lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Stubs
{
    public partial class ReaderSimulator
    {
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;
        static readonly DateTime epoch = new DateTime(1970, 1, 1);
        Action<byte[], int> raw;
        readonly StringBuilder typed = new StringBuilder();
        TimeSpan clock = TimeSpan.Zero;

        /// <summary>
        /// Serves the reader on a link that is already open, such as a TCP connection.
        /// </summary>
        public void Start(Stream link)
        {
            rx = tx = link;
            thread = new Thread(serve) { IsBackground = true, Name = "reader_simulator" };
            thread.Start();
        }

        void send(IEnumerable<byte> bytes)
        {
            byte[] b = bytes.ToArray();
            tx.Write(b, 0, b.Length);
            tx.Flush();
        }

        void send(string text) { send(latin1.GetBytes(text)); }

        void sample_sessions()
        {
            Sessions[1] = new List<string> { "982000123456789,260105093000,412", "982000123456790,260105093512,398" };
            Sessions[2] = new List<string> { "982000123456791,260106101500,405" };
        }

        static DateTime read_time(string line)
        {
            return DateTime.ParseExact(line.Split(',')[1], "yyMMddHHmmss", inv);
        }

        static IEnumerable<byte> le(ulong value, int count)
        {
            return Enumerable.Range(0, count).Select(i => (byte)(value >> (8 * i)));
        }

        static ulong ms(DateTime t) { return (ulong)(t - epoch).TotalMilliseconds; }

        #region Legacy protocol (AFX-100, RS320)

        /// <summary>
        /// Lower-case keys are queries answered at once; other commands end at '\r'. Every command is
        /// echoed before its answer, and answers end in '\r' except those of the '+' commands.
        /// </summary>
        void legacy(string version, params string[] ping)
        {
            raw = legacy_bytes;
            sample_sessions();
            commands["V"] = a => version;
            commands["P"] = a => string.Join("\r", ping);
            commands["l"] = a => "L-" + memory_lines().Count().ToString("D4");
            commands["f"] = a => "F-" + (1000 - memory_lines().Count()).ToString("D4");
            commands["G"] = a => string.Join("\r", memory_lines());
            commands["C"] = a => { Sessions.Clear(); return "C-OK"; };
        }

        /// <summary>
        /// Each session's reads (tag, timestamp, extra fields), closed by an all-zero tag.
        /// </summary>
        IEnumerable<string> memory_lines()
        {
            return Sessions.Values.SelectMany(s => s.Select(t => t.Split(',')).Select(p => p[0] + " " + string.Join(",", p.Skip(1))).Concat(new[] { "000000000000000" }));
        }

        void afx100()
        {
            legacy("Valbelio AFX-100 V2.14", "Valbelio AFX-100", "SW-V2.14", "HW-V1.0");
            commands["+Serial"] = a => "-10077777-";
            commands["+vr"] = a => { Variable v = find(a); return v == null ? "ERR (10)" : "OK(" + v.Value + ")"; };
            commands["+vw"] = write_variable;
            commands["+Default"] = a => { Variables.ForEach(v => v.Value = v.Default); return "OK"; };
            commands["d"] = a => "D-" + DateTime.Now.Add(clock).ToString("yy/MM/dd", inv);
            commands["t"] = a => "T-" + DateTime.Now.Add(clock).ToString("HH:mm:ss", inv);
            commands["D"] = a => set_clock(a, "yyMMdd");
            commands["T"] = a => set_clock(a, "HHmmss");
            add(4, "", 1, 0, 1, "Buzzer", "1");
            add(200, "", 1, 0, 1, "Vibrator", "1");
            add(201, "", 3, 0, 1, "Keypad", "0");
            add(202, "", 3, 0, 3, "Language", "0");
            add(203, "", 1, 0, 1, "Wireless Sync", "0");
            add(204, "", 3, 0, 2, "ID Code Format", "0");
            add(205, "", 1, 0, 1, "Temperature Transmission", "0");
            add(206, "", 3, 0, 1, "Temperature Unit", "1");
        }

        /// <summary>
        /// Sets the date or the time of the reader's clock and answers with the new value.
        /// </summary>
        string set_clock(string value, string format)
        {
            DateTime t, now = DateTime.Now.Add(clock);
            if (!DateTime.TryParseExact(value.Trim(), format, inv, DateTimeStyles.None, out t)) return "?";
            bool date = format == "yyMMdd";
            clock = (date ? t.Date + now.TimeOfDay : now.Date + t.TimeOfDay) - DateTime.Now;
            return date ? commands["d"]("") : commands["t"]("");
        }

        void rs320()
        {
            legacy("Valbelio Stick Reader*RS320*10054321*3.07", "Valbelio Stick Reader RS320", "SW-V3.07", "HW-V2.0");
            commands["n"] = a => "N-20";
        }

        void legacy_bytes(byte[] buffer, int count)
        {
            foreach (char c in latin1.GetString(buffer, 0, count))
            {
                if (typed.Length == 0 && c >= 'a' && c <= 'z') legacy_answer(c.ToString(), c.ToString());
                else if (c == '\r' && typed.Length > 0) { legacy_answer(typed + "\r", typed.ToString()); typed.Clear(); }
                else if (c != '\r' && c != '\n') typed.Append(c);
            }
        }

        void legacy_answer(string echo, string command)
        {
            Func<string, string> f;
            string[] p = command.Split(new char[] { ' ' }, 2);
            string answer = commands.TryGetValue(p[0], out f) ? f(p.Length > 1 ? p[1] : "")
                : commands.TryGetValue(command.Substring(0, 1), out f) ? f(command.Substring(1)) : "?";
            if (Log != null) Log.WriteLine("> " + command + "\n< " + answer);
            send(echo + answer + (command.StartsWith("+") ? "" : "\r"));
        }

        #endregion
    }
}
