/*
 * Builds configuration variables for one device model from a fixed static table keyed by variable
 * id. The id constructor copies a table row's type, range and name into the base fields and, for
 * enumerated variables, fills the option list and rewrites a bare index value into "index (label)"
 * form. The copy constructor and CopyToGroup produce a new instance whose group can differ from
 * the source's.
 */
using System;
using System.Collections.Generic;

namespace GarlaFen
{
    public class AFX100ConfigVariable : ConfigVariable
    {
        protected string _location;
        public string Location
        {
            get
            {
                return _location;
            }
        }

        /// <summary>
        /// One table row; options is set only on Enumerate rows, where max is the last valid option
        /// index.
        /// </summary>
        protected struct VarInfo
        {
            public int varId;
            public string name;
            public ConfigVariableType type;
            public long min;
            public long max;
            public string[] options;
        };

        protected static readonly string[] languages = { "English", "Français", "Espanõl", "Português" };
        protected static readonly string[] keypad = { "Right-handed", "Left-handed" };
        protected static readonly string[] temperature_unit = { "°F", "°C" };
        protected static readonly string[] id_code_format = { "ISO 24631-6 with timestamp", "ISO 24631-6 without timestamp", "15 Digits" };

        /// <summary>
        /// Rows are found by varId, not by position, so their order carries no meaning; each id
        /// appears once.
        /// </summary>
        protected static readonly List<VarInfo> AFX100_VAR_LIST = new List<VarInfo>(new VarInfo[]
        {
            new VarInfo(){varId = 4, name = "Buzzer", type = ConfigVariableType.Boolean, min = 0, max = 1},
            new VarInfo(){varId = 200, name = "Vibrator", type = ConfigVariableType.Boolean, min = 0, max = 1},
            new VarInfo(){varId = 201, name = "Keypad", type = ConfigVariableType.Enumerate, min = 0, max = 1, options = keypad},
            new VarInfo(){varId = 202, name = "Language", type = ConfigVariableType.Enumerate, min = 0, max = 3, options = languages},
            new VarInfo(){varId = 203, name = "Wireless Sync", type = ConfigVariableType.Boolean, min = 0, max = 1},
            new VarInfo(){varId = 204, name = "ID Code Format", type = ConfigVariableType.Enumerate, min = 0, max = 2, options = id_code_format},
            new VarInfo(){varId = 205, name = "Temperature Transmission", type = ConfigVariableType.Boolean, min = 0, max = 1},
            new VarInfo(){varId = 206, name = "Temperature Unit", type = ConfigVariableType.Enumerate, min = 0, max = 1, options = temperature_unit},
        });

        public AFX100ConfigVariable(int varId, string value)
        {
            // An id missing from the table gives -1 here, and the indexer on the next line then
            // throws ArgumentOutOfRangeException.
            int index = AFX100_VAR_LIST.FindIndex(n => n.varId == varId);
            VarInfo vi = AFX100_VAR_LIST[index];

            _id = varId;
            _location = string.Empty;	// 空文字にしておく
            _group = string.Empty;		// 空文字にしておく
            _type = vi.type;
            _min = vi.min;
            _max = vi.max;
            _name = vi.name;
            // Value and old value start equal.
            _value = _oldvalue = value;

            if (_type == ConfigVariableType.Enumerate)
            {
                _options = new Dictionary<int, string>();
                // Options must be filled before the formatting below, which looks labels up by
                // index 0..n-1.
                for (int i = 0; i < vi.options.Length; i++) AddOption(i, vi.options[i]);

                // A value with both parentheses is kept as given; otherwise it must parse as an
                // integer option index, e.g. Language "1" becomes "1 (Français)". A non-numeric
                // value throws FormatException, and an index with no option throws
                // KeyNotFoundException.
                if (!value.Contains("(") || !value.Contains(")"))
                {
                    // Valに順番が入ってくるので、Valuesから項目名を取得して表記を完成させる
                    int i = int.Parse(value);
                    _value = _oldvalue = value + " (" + _options[i] + ")";
                }
            }
        }

        public AFX100ConfigVariable(AFX100ConfigVariable src)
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
        /// Returns a new instance, leaving the source's group unchanged.
        /// </summary>
        public static AFX100ConfigVariable CopyToGroup(AFX100ConfigVariable src, string group)
        {
            var dst = new AFX100ConfigVariable(src);
            dst._group = group;
            return dst;
        }

        /// <summary>
        /// Has no effect for non-Enumerate variables, and an index already present keeps its first
        /// label.
        /// </summary>
        public void AddOption(int Index, string Option)
        {
            if (_type == ConfigVariableType.Enumerate)
            {
                if (!_options.ContainsKey(Index))
                    _options.Add(Index, Option);
            }
        }
    }
}
