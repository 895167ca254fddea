/*
 * Abstract base holding one configurable setting: an id, group, type, long min/max range, name,
 * string value and an optional map of numbered option labels. Only the name and value can be
 * changed through the properties, while derived classes set the rest through the protected fields.
 */
using System;
using System.Collections.Generic;

namespace GarlaFen
{
    #region Basic Config Variable Class
    public abstract class ConfigVariable
    {
        protected object _id;
        protected string _group;
        protected ConfigVariableType _type;
        protected long _min;
        protected long _max;
        protected string _name;
        protected string _value;
        protected string _oldvalue;
        protected Dictionary<int, string> _options = null; /** Used for Radiobutton (Enumerate) or ComboBox **/

        #region Properties
        public bool IsEnumerate { get { return _type == ConfigVariableType.Enumerate; } }
        public object ID { get { return _id; } }
        public string Group { get { return _group; } }
        public ConfigVariableType Type { get { return _type; } }
        public long Min { get { return _min; } }
        public long Max { get { return _max; } }
        public string Name { get { return _name; } set { _name = value; } }
        public string OldValue { get { return _oldvalue; } }
        public string Value { get { return _value; } set { _value = value; } }
        /// <summary>
        /// ConfigValue reads and writes the same _value field as Value unless a derived class
        /// overrides it.
        /// </summary>
        public virtual string ConfigValue { get { return _value; } set { _value = value; } }
        public Dictionary<int, string> Options { get { return _options; } }
        #endregion
    }
    #endregion
}
