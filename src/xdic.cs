/*
 * String-keyed dictionary of objects. By default it compares keys case-insensitively under the
 * current culture, and it returns null for missing keys instead of throwing. Its typed getters
 * fall back to a default value when a key is absent, null or unparsable.
 */
using System;
using System.Collections.Generic;

namespace g
{
    class xdic : Dictionary<string, object>
    {
        public xdic() : this(true)
        {
        }

        public xdic(bool ignoreCase) : base(ignoreCase ? StringComparer.CurrentCultureIgnoreCase : StringComparer.CurrentCulture)
        {
        }

        public xdic(params object[] args) : this(true, args)
        {
        }

        /// <summary>
        /// Arguments alternate key and value, e.g. ("id", 5, "name", "a"). An odd count or a
        /// non-string key throws, and a repeated key keeps its last value.
        /// </summary>
        public xdic(bool ignoreCase, params object[] args) : this(ignoreCase)
        {
            if (args.Length % 2 != 0) throw new ArgumentOutOfRangeException();
            for (int i = 0; i < args.Length; i += 2)
            {
                if (!(args[i] is string)) throw new ArgumentException();
                this[args[i] as string] = args[i + 1];
            }
        }

        /// <summary>
        /// Hides the base indexer, so a missing key reads as null only when the variable is typed
        /// as xdic; through a Dictionary reference the base indexer still applies.
        /// </summary>
        public new object this[string key]
        {
            get
            {
                if (ContainsKey(key)) return base[key];
                return null;
            }
            set { base[key] = value; }
        }

        public string GetString(string name)
        {
            if (!ContainsKey(name)) return string.Empty;

            var val = base[name];
            if (val == null) return string.Empty;

            return val.ToString();
        }

        public int GetInt32(string name)
        {
            return GetValue<int>(name, 0, int.TryParse);
        }

        public DateTime GetDateTime(string name)
        {
            return GetValue<DateTime>(name, DateTime.MinValue, DateTime.TryParse);
        }

        public delegate bool TryParser<T>(string s, out T val);
        /// <summary>
        /// The stored value is turned into text and parsed again, so a stored int 5 or string "5"
        /// both give 5 from GetInt32, while "abc" gives the default 0.
        /// </summary>
        public T GetValue<T>(string name, T defval, TryParser<T> parser)
        {
            if (!ContainsKey(name)) return defval;

            var val = base[name];
            if (val == null) return defval;

            T ret;
            if (parser(val.ToString(), out ret)) return ret;
            return defval;
        }

    }
}
