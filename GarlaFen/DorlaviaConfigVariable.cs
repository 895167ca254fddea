/*
 * Turns one tab-separated line into a config variable and writes it back in the same form through
 * ToString. The full location is kept, and the group is cut to at most the first two dot-separated
 * parts. String values are stored without their surrounding quotes and get them back when read
 * through ConfigValue. Enumerate variables also carry indexed options, added after construction
 * through AddOption and written out as extra EnumData lines.
 */
using GarlaFen;
using System;
using System.Collections.Generic;

namespace GarlaFen
{
    public class DorlaviaConfigVariable : ConfigVariable
    {
        protected string _location;

        public string Location
        {
            get
            {
                return _location;
            }
        }

        public override string ConfigValue
        {
            get
            {
                // String values are quoted when read, so ToString writes them back in quoted form.
                if (_type == ConfigVariableType.String)
                    return "\"" + _value + "\"";
                else
                    return _value;
            }
            set
            {
                // Trim removes every leading and trailing quote character, so "\"abc\"" is stored
                // as abc.
                if (_type == ConfigVariableType.String)
                    _value = value.Trim('"');
                else
                    _value = value;
            }
        }

        #region Construction

        /// <summary>
        /// Fields in order are id, location, type code, min, max, name and value, and any fields
        /// after the seventh are ignored. A non-numeric id, type, min or max makes Parse throw.
        /// </summary>
        public DorlaviaConfigVariable(string vtline)
        {
            string[] values = vtline.Split('\t');
            if (values.Length < 7)
                throw new FormatException("Invalid input line - not enough tab seperated parameters");

            _id = int.Parse(values[0]);
            _location = values[1];    // Save our original location
            _group = values[1];
            // Given "a.b.c.d", index is 1 and index2 is 3, so the group becomes "a.b". "a.b" and
            // "a" stay unchanged, and a location that starts with a dot is kept whole.
            int index = _group.IndexOf('.');
            if (index > 0)
            {
                int index2 = _group.IndexOf('.', index + 1);
                if (index2 > 0)
                    _group = _group.Remove(index2);
            }
            _type = (ConfigVariableType)int.Parse(values[2]);
            _min = long.Parse(values[3]);
            _max = long.Parse(values[4]);
            _name = values[5];
            // This must run after _type is set, because the setter strips quotes only for String
            // variables.
            ConfigValue = values[6];
            _oldvalue = _value;

            // Only Enumerate variables get a dictionary, so AddOption and ToString touch _options
            // only for that type.
            if (_type == ConfigVariableType.Enumerate)
                _options = new Dictionary<int, string>();
        }

        public override string ToString()
        {
            string output = _id.ToString() + "\t" + _location + "\t" + ((int)_type).ToString() + "\t" + _min.ToString() + "\t" + _max.ToString() + "\t" + _name + "\t" + ConfigValue;
            if (_type == ConfigVariableType.Enumerate)
            {
                foreach (KeyValuePair<int, string> pair in _options)
                {
                    // Each option becomes its own EnumData line after the main line, repeating
                    // location, limits and name with the option index as id.
                    output += ("\n" + pair.Key.ToString() + "\t" + _location + "\t" + ((int)ConfigVariableType.EnumData).ToString() + "\t" + _min.ToString() + "\t" + _max.ToString() + "\t" + _name + "\t" + pair.Value);
                }
            }
            return output;
        }

        public DorlaviaConfigVariable(DorlaviaConfigVariable src)
        {
            _group = src._group;
            _id = src._id;
            _location = src._location;
            _max = src._max;
            _min = src._min;
            _name = src._name;
            _oldvalue = src._oldvalue;
            _options = src.Options;
            _type = src._type;
            _value = src._value;
        }

        /// <summary>
        /// Only the group changes, so the copy's ToString output matches the source's.
        /// </summary>
        public static DorlaviaConfigVariable CopyToGroup(DorlaviaConfigVariable src, string group)
        {
            DorlaviaConfigVariable dst = new DorlaviaConfigVariable(src);
            dst._group = group;
            return dst;
        }
        #endregion Construction

        #region Enumerate Config Variable

        /// <summary>
        /// Calls on non-Enumerate variables are ignored, and if an index is repeated the first
        /// option added is kept.
        /// </summary>
        public void AddOption(int Index, string Option)
        {
            if (_type == ConfigVariableType.Enumerate)
            {
                if (!_options.ContainsKey(Index))
                    _options.Add(Index, Option);
            }
        }


        #endregion Enumerate Config Variable
    }
}
