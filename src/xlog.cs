/*
 * Appends one line per call, holding time, level and message, to a file named after the current
 * day in the logs folder.
 */
using System;
using System.IO;

namespace g
{
    static class xlog
    {
        static object _write_locker = new object();

        public static void write(xloglevel level, string format, params object[] args)
        {
            // Plain text is used as it is when no arguments are given, so braces in it cannot
            // break string.Format.
            string text = args.Length > 0 ? string.Format(format, args) : format;
            string line = string.Format("{0:HH:mm:ss.fff} {1,-5} {2}{3}", DateTime.Now, level, text, Environment.NewLine);
            string logspath = xapi.logs_path;
            // The shared lock stops concurrent writers from interleaving while they create the
            // folder and append to it.
            lock (_write_locker)
            {
                Directory.CreateDirectory(logspath);
                File.AppendAllText(Path.Combine(logspath, DateTime.Now.ToString("yyyyMMdd") + ".log"), line);
            }
        }
    }
}
