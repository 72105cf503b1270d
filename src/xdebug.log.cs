/*
 * Timestamped debug logging that is on only when the "debug.log" setting is 1. The setting is read
 * once and cached. When no route was assigned and a console exists, the first check sets the route
 * to Console.WriteLine. Each overload returns before formatting when logging is off. All paths end
 * in log(string), which adds the time and the managed thread id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace g
{
    static partial class xdebug
    {

        /// <summary>
        /// -1 means the setting has not been read yet; after the first read, any value other than 1
        /// keeps logging off.
        /// </summary>
        static int _enabled = -1;

        public delegate void log_delegate(string text);

        /// <summary>
        /// A route assigned before the first check takes precedence; otherwise enabled fills it in
        /// with Console.WriteLine.
        /// </summary>
        public static log_delegate log_route { get; set; }

        public static bool enabled { 
            get
            {
                if (_enabled == -1)
                {
                    _enabled = xcfg.Default.GetInt32("debug.log", 0);
                }
                if (_enabled != 1) return false;
                if (log_route == null)
                {
                    // With no console and no route, logging stays off, and this check repeats on
                    // every call because log_route remains null.
                    if (!xapi.hasConsole) return false;
                    log_route = Console.WriteLine;
                }
                return true;
            }
        }

        public static void log(string text)
        {
            if (!enabled) return;
            // Example output for thread 7: "12:03:45.120    7 hello".
            string str = string.Format("{0:HH:mm:ss.fff} {1,4:d} {2}", DateTime.Now, Thread.CurrentThread.ManagedThreadId, text);
            log_route(str);
        }

        public static void log(object obj)
        {
            if (!enabled) return;
            log(xapi.get_object_text(obj));
        }

        public static void log(params object[] args)
        {
            log(' ', args);
        }

        public static void log(char sep, params object[] args)
        {
            if (!enabled) return;

            var sb = new StringBuilder();
            append_args(sb, sep, args);
            log(sb.ToString());
        }

        /// <summary>
        /// Arrays are flattened recursively, so log(1, new[]{2,3}) gives "1 2 3", and a null item
        /// becomes "&lt;null&gt;". A separator is added only once the builder holds text, so a
        /// leading empty string gets no separator after it.
        /// </summary>
        static void append_args(StringBuilder sb, char sep, params object[] args)
        {
            foreach (var o in args)
            {
                if (o == null)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(sep);
                    }
                    sb.Append("<null>");
                }
                else if (o is Array)
                {
                    foreach (var eo in (Array)o)
                    {
                        append_args(sb, sep, eo);
                    }
                }
                else
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(sep);
                    }
                    sb.Append(o);
                }
            }
        }

        public static void log_format(string format, params object[] args)
        {
            if (!enabled) return;
            string text = string.Format(format, args);
            log(text);
        }



    }
}
