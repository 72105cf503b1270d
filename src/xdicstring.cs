/*
 * String-to-string counterpart of xdic: missing keys read as an empty string, and null values are
 * stored as empty strings, so reads through this indexer never yield null.
 */
using System;
using System.Collections.Generic;

namespace g
{
    class xdicstring : Dictionary<string, string>
    {
        public xdicstring() : this(true)
        {
        }

        public xdicstring(bool ignoreCase) : base(ignoreCase ? StringComparer.CurrentCultureIgnoreCase : StringComparer.CurrentCulture)
        {
        }

        public xdicstring(params object[] args) : this(true, args)
        {
        }

        public xdicstring(bool ignoreCase, params object[] args) : this(ignoreCase)
        {
            if (args.Length % 2 != 0) throw new ArgumentOutOfRangeException();
            for (int i = 0; i < args.Length; i += 2)
            {
                // Keys and values are converted to text. A null value becomes an empty string
                // through Convert.ToString, while a null key throws at ToString.
                this[args[i].ToString()] = Convert.ToString(args[i + 1]);
            }
        }

        public new string this[string key]
        {
            get
            {
                if (ContainsKey(key)) return base[key];
                return string.Empty;
            }
            set { if (value == null) { value = string.Empty; } base[key] = value; }
        }
    }
}
