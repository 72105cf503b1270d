/*
 * Provides a string-keyed dictionary whose indexer hands back a new T for a missing key without
 * storing it.
 */
using System.Collections.Generic;

namespace g
{
    class xdic<T> : Dictionary<string, T> where T : new()
    {
        public new T this[string key]
        {
            get
            {
                if (ContainsKey(key)) return base[key];

                return new T();
            }
            set
            {
                base[key] = value;
            }
        }
    }
}
