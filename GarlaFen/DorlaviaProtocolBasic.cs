using System;
using System.Collections.Generic;
using System.Globalization;

namespace GarlaFen
{
    /// <summary>
    /// Base of the readers that speak the text command set: reader information ("ri"), the
    /// variable table ("vt"), variable read/write ("vr"/"vw") and session download.
    /// </summary>
    public abstract class DorlaviaProtocolBasic : ReaderProtocol, IReaderConfig
    {
        /// <summary>
        /// vars is replaced by a new list on every GetVariables call, so a list handed out earlier
        /// is not updated.
        /// </summary>
        protected List<ConfigVariable> vars = new List<ConfigVariable>();
        protected Dictionary<string, string> ri_values = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by the file ID as text. This class only adds entries and never removes them.
        /// </summary>
        protected Dictionary<string, TagRead[]> file_cache = new Dictionary<string, TagRead[]>();

        public abstract bool GetAuth();

        #region Reader information

        // cache ri values for a minute
        private DateTime last_ri_read = DateTime.MinValue;

        /// <summary>
        /// Re-reads the "ri" key: value lines unless the cached copy is younger than expiry_seconds.
        /// </summary>
        protected virtual bool refresh_ri_values(int expiry_seconds = -1, int quiet_time = 250)
        {
            string rxstr;
            // With the default expiry of -1 this test never passes, so every call asks the reader.
            // cached_ri_value passes 60.
            if (expiry_seconds > DateTime.Now.Subtract(last_ri_read).TotalSeconds)
                return true;
            // Timestamp and table are cleared before asking. A failed read then leaves no stale
            // values, and the next call asks the reader again.
            last_ri_read = DateTime.MinValue;
            ri_values.Clear();

            if (!_connection.Command("ri\r", 500, out rxstr, quiet_time)) return false;
            foreach (string line in rxstr.Split('\r'))
            {
                int pos = line.IndexOf(':');
                // pos > 0 skips lines with no colon or an empty key. Only the first colon splits,
                // so a value may itself hold colons, and a repeated key keeps its last value.
                // Example: "Serial : 12:34" gives key "Serial", value "12:34".
                if (pos > 0) ri_values[line.Substring(0, pos).Trim()] = line.Substring(pos + 1).Trim();
            }

            last_ri_read = DateTime.Now;
            return true;
        }

        protected string cached_ri_value(string key)
        {
            // A failed read and an absent key both give an empty string.
            if (!refresh_ri_values(60)) return string.Empty;
            if (ri_values.ContainsKey(key))
                return ri_values[key];
            return string.Empty;
        }

        protected virtual string get_reader_info()
        {
            if (_connection == null) return null;
            send_task_message(Localization.Translations.Getting_reader_information);
            string rxstr;
            // Returns the raw reply, unparsed and outside the cache, with a longer quiet time. It
            // is null when there is no connection or the command fails.
            if (_connection.Command("ri\r", 500, out rxstr, 1000))
                return rxstr;
            return null;
        }

        #endregion

        #region IReaderConfig

        /// <summary>
        /// Reads the variable table: one tab separated line a variable, each option line of an
        /// enumerate following it.
        /// </summary>
        public virtual IList<ConfigVariable> GetVariables()
        {
            string rxstr;
            // The list is replaced before the auth check, so a failed auth or command returns an
            // empty list and drops the earlier table.
            vars = new List<ConfigVariable>();
            if (!GetAuth()) return vars;
            if (!_connection.Command("vt\r", 2000, out rxstr, 500))
            {
                connection_error();
                return vars;
            }

            DorlaviaConfigVariable last = null;
            foreach (string line in rxstr.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] values = line.Split('\t');
                // Lines with fewer than seven tab fields are dropped silently. A line whose
                // numbers do not parse is logged and skipped.
                if (values.Length < 7) continue;
                try
                {
                    // Field 2 is the type. An EnumData line is an option of the closest preceding
                    // variable, with its id in field 0 and its text in field 6. Options before any
                    // variable are dropped.
                    if (int.Parse(values[2]) == (int)ConfigVariableType.EnumData)
                    {
                        if (last != null) last.AddOption(int.Parse(values[0]), values[6]);
                        continue;
                    }
                    last = new DorlaviaConfigVariable(line);
                    vars.Add(last);
                }
                catch (FormatException)
                {
                    Console.WriteLine("Skipping variable line: " + line);
                }
            }
            return vars;
        }

        public abstract IList<ConfigVariable> GetBasicVariables();

        /// <summary>
        /// Reads one variable; the reply "OK(value)" gives value.
        /// </summary>
        public bool GetVariable(int id, out string value)
        {
            string rxstr;
            value = string.Empty;
            if (!_connection.Command("vr " + id.ToString() + "\r", 500, out rxstr, 250))
            {
                connection_error();
                return false;
            }
            rxstr = rxstr.Trim();
            // Example: "OK(42)" gives "42" and "OK()" gives an empty value. Any other reply leaves
            // value empty and returns false.
            if (!rxstr.StartsWith("OK(") || !rxstr.EndsWith(")")) return false;
            value = rxstr.Substring(3, rxstr.Length - 4);
            return true;
        }

        public bool GetVariable(ConfigVariable var)
        {
            string value;
            if (!GetVariable((int)var.ID, out value)) return false;
            var.ConfigValue = value;
            return true;
        }

        public bool SetVariable(ConfigVariable var)
        {
            string rxstr;
            if (!_connection.Command("vw " + var.ID.ToString() + " " + var.ConfigValue + "\r", 1000, out rxstr, 250))
            {
                connection_error();
                return false;
            }
            // Success means only that the trimmed reply begins with OK.
            return rxstr.Trim().StartsWith("OK");
        }

        public string GroupName(string group_id)
        {
            return group_id;
        }

        public string Serialise(ConfigVariable var)
        {
            // Only variables of this protocol serialise. Any other kind gives null.
            return (var is DorlaviaConfigVariable) ? var.ToString() : null;
        }

        public ConfigVariable Deserialise(string txt)
        {
            // The first line builds the variable. Each later line with at least seven tab fields
            // adds an option and shorter lines are ignored. A non-numeric option id throws.
            DorlaviaConfigVariable var = null;
            foreach (string line in txt.Split('\n'))
            {
                if (var == null)
                    var = new DorlaviaConfigVariable(line);
                else
                {
                    string[] values = line.Split('\t');
                    if (values.Length >= 7) var.AddOption(int.Parse(values[0]), values[6]);
                }
            }
            return var;
        }

        public abstract ConfigIdCodeFormat[] GetAvailableFormats();
        public abstract bool ApplyFormat(ConfigIdCodeFormat id);

        #endregion

        #region Files

        /// <summary>
        /// Downloads a session: "read_session id" answers one line a tag, "tag,yyMMddHHmmss,fields..",
        /// then "OK". A downloaded session is kept until the next file list.
        /// </summary>
        public override TagRead[] GetFile(ReaderFile file)
        {
            string key = file.ID.ToString();
            // A cached session is returned without contacting the reader, and every caller gets
            // the same array.
            if (file_cache.ContainsKey(key)) return file_cache[key];

            string rxstr;
            if (!_connection.Command("read_session " + key + "\r", 5000, out rxstr, 500))
            {
                connection_error();
                throw new Exception("Sending command failed");
            }
            rxstr = rxstr.Trim();
            // Only a reply ending in OK is accepted. Those two characters are cut before splitting
            // so the marker is not read as a tag.
            if (!rxstr.EndsWith("OK")) throw new Exception("Command response was incomplete");

            string[] lines = rxstr.Remove(rxstr.Length - 2).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            List<TagRead> tags = new List<TagRead>();
            foreach (string line in lines)
            {
                string[] vals = line.Trim().Split(',');
                DateTime ts;
                DateTime? timestamp = null;
                // The century is fixed at 20 in front of the yyMMddHHmmss stamp. A missing or
                // unparsable stamp gives a null timestamp, not an error.
                if (vals.Length > 1 && DateTime.TryParseExact("20" + vals[1].Trim(), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out ts))
                    timestamp = ts;
                // Fields are the values after tag and stamp, trimmed and unquoted. Example: a line
                // of four values gives two fields, and a line with only a tag gives none.
                string[] fields = new string[Math.Max(vals.Length - 2, 0)];
                for (int i = 0; i < fields.Length; i++) fields[i] = vals[i + 2].Trim().Trim('"');
                tags.Add(new TagRead(RFIDTag.FromString(vals[0]), timestamp, fields));
                // Progress counts against the lines left after the OK marker is cut.
                send_progress(tags.Count, lines.Length);
            }
            file_cache[key] = tags.ToArray();
            return file_cache[key];
        }

        #endregion
    }
}
