/*
 * JSON serializer and recursive-descent parser built on xdic. Serialization dispatches on runtime
 * type: strings are escaped and quoted, DateTime is quoted in its default text, other value types
 * use invariant text, dictionaries become objects and other enumerables become arrays. Parsing
 * reads a StringReader, and every token reader reuses one scratch StringBuilder passed down the
 * call chain. Objects become case-insensitive xdic, arrays become object[] and numbers become
 * decimal. to_sql turns xdic rows into statement text.
 */
using System;
using System.Linq;
using System.Collections;
using System.Text;
using System.IO;
using System.Globalization;

namespace g
{
    static class xjson
    {

        public static string to_string(object obj)
        {
            // Only collections are accepted at the top level; nested values go through the other
            // overload, which also accepts scalars.
            if (!(obj is IEnumerable)) throw new ArgumentException();

            StringBuilder sb = new StringBuilder();
            to_string(sb, obj);
            return sb.ToString();
        }

        public static void to_string(StringBuilder sb, object obj)
        {

            if (obj is string)
            {
                sb.Append('"').Append(encode_string(obj as string)).Append('"');
            }
            else if (obj is DateTime)
            {
                sb.Append('"').Append(obj).Append('"');
            }
            else if (obj is bool)
            {
                sb.Append(((bool)obj) ? "true" : "false");
            }
            else if (obj is ValueType)
            {
                // Invariant culture keeps 1.5 as 1.5 where the current culture might write 1,5.
                sb.Append(Convert.ToString(obj, CultureInfo.InvariantCulture));
            }
            else if (obj == null || obj is System.DBNull)
            {
                // Type tests are false for null, so a null value reaches this branch after the
                // checks above.
                sb.Append("null");
            }
            else if (obj is IDictionary)
            {
                // Tested before IEnumerable because dictionaries are also enumerable.
                _to_string(sb, obj as IDictionary);
            }
            else if (obj is IEnumerable)
            {
                _to_string(sb, obj as IEnumerable);
            }
            else
            {
                throw new NotImplementedException(obj.GetType().ToString());
            }
        }

        public static object to_object(string text)
        {
            StringBuilder sbhelper = new StringBuilder();
            using (StringReader sr = new StringReader(text))
            {
                // Only the first value is read; any text after it is ignored.
                return _read_object(sr, sbhelper);
            }
        }

        public static xdic to_dic(string text)
        {
            var dic = new xdic();
            to_dic(dic, text);
            return dic;
        }

        public static void to_dic(xdic dic, string text)
        {
            StringBuilder sbhelper = new StringBuilder();
            using (StringReader sr = new StringReader(text))
            {
                // Entries are added to the given dictionary, and keys that already exist are
                // overwritten.
                _read_dic(dic, sr, sbhelper);
            }
        }

        public static object[] to_list(string text)
        {
            StringBuilder sbhelper = new StringBuilder();
            using (StringReader sr = new StringReader(text))
            {
                return _read_list(sr, sbhelper);
            }
        }

        /// <summary>
        /// Builds one line per row: as_option (default "insert") + " into " + as_table + (columns)
        /// values(values) + as_jw (default ";") + CRLF. Columns named in as_dropcolumn are skipped,
        /// and a non-empty as_includecolumn keeps only the names it lists. Both are comma-separated
        /// and matched case-insensitively. Example: row {id:1,name:"O'K"} with table t gives insert
        /// into t(id,name) values(1,'O''K');. An empty table name returns an empty string.
        /// </summary>
        public static string to_sql(object obj, string as_option, string as_table, string as_includecolumn, string as_dropcolumn, string as_jw)
        {
            string ls_sql = String.Empty;
            string ls_columns = String.Empty;   //插入的字段列表
            string ls_values = String.Empty;    //values包括的值列表?
            xdic[] dics = null;

            if (as_table == String.Empty)
            {
                return String.Empty;
            }

            if (obj is xdic[])  /******如果是xdic数组******/
            {
                dics = obj as xdic[];
            }
            else if (obj is System.Collections.Generic.List<xdic>)
            {
                dics = (obj as System.Collections.Generic.List<xdic>).ToArray();
            }
            else if (obj is xdic)     /******如果是xdic******/
            {
                dics = new xdic[1];
                dics[0] = obj as xdic;
            }
            else if (obj is object[])
            {
                object[] objs = obj as object[];
                dics = new xdic[objs.Length];
                for (int i = 0; i < objs.Length; i++)
                {
                    dics[i] = objs[i] as xdic;
                }
            }

            // Wrapping the list in commas makes matches whole-name: ",id," is found in ",a,id,"
            // but ",i," is not.
            as_dropcolumn = "," + as_dropcolumn + ",";

            if (as_includecolumn != String.Empty)
                as_includecolumn = "," + as_includecolumn + ",";

            if (as_option == String.Empty)
                as_option = "insert";

            if (as_jw == String.Empty)
                as_jw = ";";

            foreach (xdic x in dics)
            {
                ls_columns = String.Empty;
                ls_values = String.Empty;

                foreach (System.Collections.Generic.KeyValuePair<string, object> item in x)
                {
                    if (as_dropcolumn.ToLower().IndexOf("," + item.Key.ToLower() + ",") >= 0)
                    {
                        continue;//跳过了一次,下一个item
                    }

                    if (as_includecolumn != String.Empty && as_includecolumn.ToLower().IndexOf("," + item.Key.ToLower() + ",") < 0)
                    {
                        continue;//还是跳过了一次,下一个item
                    }

                    ls_columns = ls_columns + item.Key + ",";

                    // Null and DBNull become SQL null, strings are single-quoted with inner quotes
                    // doubled, DateTime is quoted in its current-culture text, and anything else
                    // uses its plain ToString.
                    if (item.Value is System.DBNull || item.Value == null)
                    {
                        ls_values = ls_values + "null,";
                    }
                    else if (item.Value is string)
                    {
                        ls_values = ls_values + "'" + item.Value.ToString().Replace("'", "''") + "',";
                    }
                    else if (item.Value is System.DateTime)
                    {
                        ls_values = ls_values + "'" + item.Value.ToString() + "',";
                    }
                    else
                    {
                        ls_values = ls_values + item.Value.ToString() + ",";
                    }
                }

                // Removes the trailing comma from each list.
                ls_columns = ls_columns.Substring(0, ls_columns.Length - 1);
                ls_values = ls_values.Substring(0, ls_values.Length - 1);

                ls_sql = ls_sql + as_option + " into " + as_table + "(" + ls_columns + ") values(" + ls_values + ")" + as_jw + "\r\n";
            }

            return ls_sql;
        }

        /// <summary>
        /// Parses a top-level JSON array; elements that are not objects become null entries.
        /// </summary>
        public static System.Collections.Generic.List<xdic> to_jsonlist(string text)
        {
            System.Collections.Generic.List<xdic> xdics = new System.Collections.Generic.List<xdic>();
            object[] list = to_list(text);

            foreach (object item in list)
            {
                xdics.Add(item as xdic);
            }

            return xdics;
        }

        /// <summary>
        /// Backslashes are escaped first, so the backslashes added for quotes and control
        /// characters are not doubled again; only these five characters are escaped.
        /// </summary>
        public static string encode_string(string text)
        {
            StringBuilder sbhelper = new StringBuilder(text);
            sbhelper.Replace("\\", "\\\\");
            sbhelper.Replace("\"", "\\\"");
            sbhelper.Replace("\n", "\\n");
            sbhelper.Replace("\r", "\\r");
            sbhelper.Replace("\t", "\\t");
            return sbhelper.ToString();
        }
        public static string decode_string(string text)
        {
            // Turns the five escape sequences written by encode_string back into characters.
            StringBuilder sbhelper = new StringBuilder(text);
            sbhelper.Replace("\\t", "\t");
            sbhelper.Replace("\\r", "\r");
            sbhelper.Replace("\\n", "\n");
            sbhelper.Replace("\\\"", "\"");
            sbhelper.Replace("\\\\", "\\");
            return sbhelper.ToString();
        }

        static void _skip_space(StringReader reader)
        {
            while (char.IsWhiteSpace((char)reader.Peek())) reader.Read();
        }

        /// <summary>
        /// Chooses the value type by its first non-space character. Any other character starts a
        /// number token, parsed as decimal in invariant culture, so "-12.5" gives -12.5m. A keyword
        /// that does not match exactly, an unparsable number or end of input throws
        /// ArgumentException.
        /// </summary>
        static object _read_object(StringReader reader, StringBuilder sbhelper)
        {
            _skip_space(reader);
            int c = reader.Peek();

            if (c == '"') // string
            {
                return _read_string(reader, sbhelper);
            }
            else if (c == '{') // dictionary
            {
                return _read_dic(reader, sbhelper);
            }
            else if (c == '[')  // array
            {
                return _read_list(reader, sbhelper);
            }
            else if (c == 't')  // true
            {
                if (_read_token(reader, sbhelper) == "true") return true;
            }
            else if (c == 'f') // false
            {
                if (_read_token(reader, sbhelper) == "false") return false;
            }
            else if (c == 'n') // null
            {
                if (_read_token(reader, sbhelper) == "null") return null;
            }
            else if (c != -1)  // number
            {
                string s = _read_token(reader, sbhelper);
                decimal d;
                if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d)) return d;
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Only the escapes \" \\ \t \r \n are accepted; any other escape, or a missing closing
        /// quote, throws. The text is copied out of sbhelper before returning because callers reuse
        /// the builder.
        /// </summary>
        static string _read_string(StringReader reader, StringBuilder sbhelper)
        {
            int c = reader.Read();
            if (c == -1 || c != '"') throw new ArgumentException();

            sbhelper.Clear();

            while (true)
            {
                c = reader.Read();
                if (c == -1) throw new ArgumentException();
                if (c == '"')
                {
                    break;
                }
                else if (c == '\\') // \"
                {
                    int c2 = reader.Read();
                    if (c2 == -1) throw new ArgumentException();
                    if (c2 == '"')
                    {
                        sbhelper.Append('"');
                    }
                    else if (c2 == '\\')
                    {
                        sbhelper.Append('\\');
                    }
                    else if (c2 == 't')
                    {
                        sbhelper.Append('\t');
                    }
                    else if (c2 == 'r')
                    {
                        sbhelper.Append('\r');
                    }
                    else if (c2 == 'n')
                    {
                        sbhelper.Append('\n');
                    }
                    else
                    {
                        throw new ArgumentException();
                    }
                }
                else
                {
                    sbhelper.Append((char)c);
                }
            }

            return sbhelper.ToString();
        }

        /// <summary>
        /// Collects lowercase letters, digits, '.' and '-', stopping at the first other character
        /// without consuming it. So "true," yields "true" and leaves the comma, and "1-2" throws
        /// because '-' appears after the first character.
        /// </summary>
        static string _read_token(StringReader reader, StringBuilder sbhelper)
        {
            sbhelper.Clear();

            while (true)
            {
                int c = reader.Peek();
                if (c == '-' && sbhelper.Length > 0) throw new ArgumentException();
                if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '.' || c == '-')
                {
                    reader.Read();
                    sbhelper.Append((char)c);
                }
                else
                {
                    break;
                }
            }

            return sbhelper.ToString();
        }

        static xdic _read_dic(StringReader reader, StringBuilder sbhelper)
        {
            var dic = new xdic();
            _read_dic(dic, reader, sbhelper);
            return dic;
        }

        /// <summary>
        /// After each item a comma continues the loop and anything else ends it, and the closing
        /// '}' is then required. Example: {"a":1,"b":[2]} yields a=1m and b=object[]{2m}. An
        /// immediate '}' gives an empty dictionary, and a comma just before '}' is accepted.
        /// </summary>
        static void _read_dic(xdic dic, StringReader reader, StringBuilder sbhelper)
        {
            _skip_space(reader);
            reader.Read();//read '{'
            while (true)
            {
                if (!_read_dic_item(dic, reader, sbhelper))
                {
                    break;
                }
                _skip_space(reader);
                if (reader.Peek() != ',')
                {
                    break;
                }
                reader.Read();//read ','
            }
            if (reader.Read() != '}') throw new ArgumentException();
        }

        static bool _read_dic_item(xdic dic, StringReader reader, StringBuilder sbhelper)
        {
            _skip_space(reader);
            if (reader.Peek() == '}') return false;

            string key = _read_string(reader, sbhelper);
            _skip_space(reader);
            if (reader.Read() != ':') throw new ArgumentException();

            object obj = _read_object(reader, sbhelper);
            // Duplicate keys keep the last value, and keys differing only in case collide because
            // xdic ignores case.
            dic[key] = obj;
            return true;
        }

        /// <summary>
        /// Uses the same comma-driven loop as objects: an immediate ']' gives an empty array, and a
        /// comma just before ']' is accepted.
        /// </summary>
        static object[] _read_list(StringReader reader, StringBuilder sbhelper)
        {
            _skip_space(reader);
            reader.Read();//read '['
            var list = new System.Collections.Generic.List<object>();
            while (true)
            {
                _skip_space(reader);
                if (reader.Peek() == ']') break;
                object obj = _read_object(reader, sbhelper);
                list.Add(obj);
                _skip_space(reader);
                if (reader.Peek() != ',')
                {
                    break;
                }
                reader.Read();//read ','
            }
            if (reader.Read() != ']') throw new ArgumentException();

            return list.ToArray();
        }

        /// <summary>
        /// Enumerating a non-generic IDictionary yields DictionaryEntry items, which are handled
        /// first. Otherwise each enumerated item is used as a key to look up its value. Keys are
        /// written through ToString and escaped.
        /// </summary>
        static void _to_string(StringBuilder sb, IDictionary dic)
        {
            sb.Append('{');

            bool first = true;
            foreach (object key in dic)
            {
                if (first) first = false;
                else
                    sb.Append(',');

                object k = null;
                object v = null;
                if (key is System.Collections.DictionaryEntry)
                {
                    System.Collections.DictionaryEntry entry = (System.Collections.DictionaryEntry)key;
                    k = entry.Key;
                    v = entry.Value;
                }
                else
                {
                    k = key;
                    v = dic[key];
                }

                sb.Append('"').Append(encode_string(k.ToString())).Append("\":");
                to_string(sb, v);//将当前的Value显示出来
            }
            sb.Append('}');
        }

        /// <summary>
        /// Items are separated by commas and each is serialized recursively, so nested collections
        /// become nested arrays or objects.
        /// </summary>
        static void _to_string(StringBuilder sb, IEnumerable e)
        {
            sb.Append('[');

            bool first = true;
            foreach (object item in e)
            {
                if (first) first = false;
                else
                    sb.Append(',');

                to_string(sb, item);
            }
            sb.Append(']');
        }
    }
}
