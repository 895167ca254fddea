// Stand-in for the reader device, second part: the models that speak the single-key legacy protocol
// (AFX-100, RS320) and the ones that move files in binary packets checked by CRC-16 (HPR reader,
// HPR logger, NX-M). Their bytes are taken raw from the read loop, since commands are not all lines.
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
        /// <summary>
        /// Files uploaded to an HPR-family reader, by name, filled block by block as they come.
        /// </summary>
        public readonly Dictionary<string, List<byte>> Files = new Dictionary<string, List<byte>>();
        /// <summary>
        /// How many download blocks are still to go out with a damaged data byte under the right CRC.
        /// </summary>
        public int CorruptBlocks;
        /// <summary>
        /// How many bytes the file listing is cut short by, as a reply that stops early.
        /// </summary>
        public int CutListing;

        static readonly CultureInfo inv = CultureInfo.InvariantCulture;
        static readonly DateTime epoch = new DateTime(1970, 1, 1);
        Action<byte[], int> raw;
        readonly StringBuilder typed = new StringBuilder();
        readonly List<byte> input = new List<byte>();
        byte[] download;
        List<byte> upload;
        bool erase_asked;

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
            lock (tx)
            {
                tx.Write(b, 0, b.Length);
                tx.Flush();
            }
        }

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
            commands["d"] = a => "D-" + now().ToString("yy/MM/dd", inv);
            commands["t"] = a => "T-" + now().ToString("HH:mm:ss", inv);
            commands["D"] = a => set_clock(a, "yyMMdd", d => d.Date + now().TimeOfDay) == "OK" ? commands["d"]("") : "?";
            commands["T"] = a => set_clock(a, "HHmmss", t => now().Date + t.TimeOfDay) == "OK" ? commands["t"]("") : "?";
            add(4, "", 1, 0, 1, "Buzzer", "1");
            add(200, "", 1, 0, 1, "Vibrator", "1");
            add(201, "", 3, 0, 1, "Keypad", "0");
            add(202, "", 3, 0, 3, "Language", "0");
            add(203, "", 1, 0, 1, "Wireless Sync", "0");
            add(204, "", 3, 0, 2, "ID Code Format", "0");
            add(205, "", 1, 0, 1, "Temperature Transmission", "0");
            add(206, "", 3, 0, 1, "Temperature Unit", "1");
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

        #region HPR file packets (HPR reader, HPR logger, NX-M)

        /// <summary>
        /// Text commands end at '\r'; a packet starts with 0x00 'f'. The NX-M lists and sends its
        /// sessions as CSV files with field names, the HPR readers as binary files.
        /// </summary>
        void hpr(string type, string name, string version)
        {
            raw = hpr_bytes;
            sample_sessions();
            commands["rut"] = a => type;
            commands["rid"] = a => name;
            commands["rfv"] = a => version;
            commands["fea"] = a => { erase_asked = true; return "Erase all files? (y/n)"; };
        }

        void hpr_bytes(byte[] buffer, int count)
        {
            input.AddRange(buffer.Take(count));
            int used;
            while (input.Count > 0 && (used = hpr_command()) > 0) input.RemoveRange(0, used);
        }

        /// <summary>
        /// Handles the command at the start of the input; gives the bytes it took, 0 while incomplete.
        /// </summary>
        int hpr_command()
        {
            if (erase_asked)
            {
                erase_asked = false;
                if (input[0] == 'y') { Sessions.Clear(); Files.Clear(); send("OK\r\n"); return 1; }
            }
            if (input[0] != 0)
            {
                int end = input.IndexOf((byte)'\r');
                if (input[0] == '\n') return 1;
                if (end < 0) return 0;
                string line = latin1.GetString(input.ToArray(), 0, end);
                string answer = Answer(line);
                if (Log != null) Log.WriteLine("> " + line + "\n< " + answer);
                send(answer + "\r\n");
                return end + 1;
            }
            if (input.Count < 3) return 0;
            if (input[1] != 'f') return 1;
            if (input[2] == 'l') { send(listing()); return 3; }
            if (input[2] == 'd') return input.Count < 5 ? 0 : input[3] == 'c' ? download_block() : input[3] == 'd' ? upload_block() : 1;
            if ("grp".IndexOf((char)input[2]) < 0) return 1;
            int start = input[2] == 'g' ? 4 : 3, stop = input.Count > start ? input.IndexOf(0, start) : -1;
            if (stop < 0) return 0;
            string file = latin1.GetString(input.ToArray(), start, stop - start);
            if (Log != null) Log.WriteLine("> f" + (char)input[2] + " " + file);
            if (input[2] == 'g')
            {
                List<string> s = Sessions.Where(p => "SESSION" + p.Key == file).Select(p => p.Value).FirstOrDefault();
                download = s == null ? null : input[3] == 'c' ? latin1.GetBytes(csv_file(s)) : hpr_header(s).Concat(s.SelectMany(hpr_record)).ToArray();
                if (download != null) send(new byte[] { 0, (byte)'f', (byte)'d', (byte)'s' }.Concat(le((ulong)download.Length, 4)));
            }
            else if (input[2] == 'r')
            {
                Sessions.Remove(Sessions.Keys.FirstOrDefault(k => "SESSION" + k == file));
                Files.Remove(file);
                send(input.Take(stop + 1));
            }
            else if (input[2] == 'p')
            {
                Files[file] = upload = new List<byte>();
                send(continue_packet(0));
            }
            return stop + 1;
        }

        IEnumerable<byte> listing()
        {
            List<byte> packets = new List<byte>();
            foreach (KeyValuePair<int, List<string>> s in Sessions)
            {
                byte[] name = latin1.GetBytes("SESSION" + s.Key);
                if (Model == "NXM")
                {
                    string heading = csv_file(s.Value).Split('\r')[0];
                    packets.AddRange(new byte[] { 0, (byte)'l', (byte)'a' }.Concat(le((ulong)heading.Length, 4)).Concat(le((ulong)s.Value.Count, 4)).Concat(le(1, 4)));
                    packets.AddRange(latin1.GetBytes("Weight\0").Concat(name).Concat(new byte[1]));
                }
                else packets.AddRange(new byte[] { 0, (byte)'l', (byte)'t' }.Concat(name).Concat(new byte[1]).Concat(hpr_header(s.Value)));
            }
            foreach (KeyValuePair<string, List<byte>> f in Files)
                packets.AddRange(new byte[] { 0, (byte)'l', (byte)'f' }.Concat(le(ms(DateTime.Now) / 1000, 4)).Concat(le((ulong)f.Value.Count(b => b == '\n'), 4)).Concat(latin1.GetBytes(f.Key + "\0")));
            return packets.Take(packets.Count - CutListing);
        }

        static string csv_file(List<string> lines)
        {
            return "Tag,Date,Weight\r\n" + string.Concat(lines.Select(t => t.Split(',')[0] + "," + read_time(t).ToString("yyyy-MM-dd HH:mm:ss", inv) + "," + t.Split(',')[2] + "\r\n"));
        }

        /// <summary>
        /// The 40-byte header of a binary session file, also sent in the file listing: format 01 00,
        /// creation time (ms since 1970) at 8, tag count at 32, both little-endian.
        /// </summary>
        static IEnumerable<byte> hpr_header(List<string> lines)
        {
            return new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 }.Concat(le(lines.Count > 0 ? ms(read_time(lines[0])) : 0, 8)).Concat(new byte[16]).Concat(le((ulong)lines.Count, 8));
        }

        /// <summary>
        /// A 34-byte read: AA AB, the 10-bit country and 38-bit number from byte 4 (big-endian), the
        /// read time in ms since 1970 at byte 18 (little-endian).
        /// </summary>
        static IEnumerable<byte> hpr_record(string line)
        {
            ulong country = ulong.Parse(line.Substring(0, 3)), id = ulong.Parse(line.Substring(3, 12));
            byte[] r = new byte[34];
            r[0] = 0xaa;
            r[1] = 0xab;
            le(country << 38 | id, 6).Reverse().ToArray().CopyTo(r, 4);
            le(ms(read_time(line)), 8).ToArray().CopyTo(r, 18);
            return r;
        }

        static IEnumerable<byte> continue_packet(int offset)
        {
            return new byte[] { 0, (byte)'f', (byte)'d', (byte)'c' }.Concat(le((ulong)offset, 4));
        }

        /// <summary>
        /// [00 f d c] [u32 offset]: sends the file's block from there as [00 f d d] [u32 offset]
        /// [u8 length] [CRC-16] [data]; past the end the download is over.
        /// </summary>
        int download_block()
        {
            if (input.Count < 8) return 0;
            int offset = BitConverter.ToInt32(input.ToArray(), 4);
            if (download == null || offset >= download.Length) { download = null; return 8; }
            byte[] data = download.Skip(offset).Take(64).ToArray();
            IEnumerable<byte> crc = le(crc16(data), 2).ToArray();
            if (CorruptBlocks > 0) { CorruptBlocks--; data[data.Length - 1] ^= 1; }
            send(new byte[] { 0, (byte)'f', (byte)'d', (byte)'d' }.Concat(le((ulong)offset, 4)).Concat(new byte[] { (byte)data.Length }).Concat(crc).Concat(data));
            return 8;
        }

        /// <summary>
        /// [00 f d d] [u8 length] [u32 offset] [CRC-16] [data]: a block of an upload, kept when its CRC
        /// holds and it follows on; the next offset wanted is asked for. An empty block ends it.
        /// </summary>
        int upload_block()
        {
            int length = input[4];
            if (input.Count < 11 + length) return 0;
            byte[] packet = input.Take(11 + length).ToArray();
            int offset = BitConverter.ToInt32(packet, 5);
            if (length == 0) upload = null;
            else if (upload != null)
            {
                if (offset == upload.Count && crc16(packet.Skip(11)) == BitConverter.ToUInt16(packet, 9)) upload.AddRange(packet.Skip(11));
                send(continue_packet(upload.Count));
            }
            return 11 + length;
        }

        static readonly ushort[] crc_table = Enumerable.Range(0, 256).Select(n => (ushort)Enumerable.Range(0, 8).Aggregate(n << 8, (c, k) => (c & 0x8000) != 0 ? (c << 1) ^ 0x1021 : c << 1)).ToArray();

        /// <summary>
        /// CRC-16/XMODEM: polynomial 0x1021, initial value 0, not reflected, no final xor; by table.
        /// </summary>
        static ushort crc16(IEnumerable<byte> data)
        {
            return data.Aggregate((ushort)0, (c, b) => (ushort)((c << 8) ^ crc_table[(c >> 8) ^ b]));
        }

        #endregion
    }
}
