/*
 * Process-wide exception capture and reporting. catch_unhandled_exception hooks the AppDomain and
 * Windows Forms unhandled-exception events once. Each caught exception then passes the registered
 * filters, is saved and shown according to the chosen flags, and is finally handed to
 * response_handler. Saving writes one JSON file per distinct exception, named by the MD5 of that
 * JSON, plus one stat line per occurrence, so repeats can be counted without storing their details
 * again.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace g
{
    static class xerr
    {

        public delegate bool filter_delegate(Exception ex);
        /// <summary>
        /// If any subscriber returns true, the exception is ignorable and skips save, show and
        /// response_handler.
        /// </summary>
        public static event filter_delegate catch_filter = null;

        public delegate void response_delegate(Exception ex);
        public static event response_delegate response_handler = null;

        [Flags]
        public enum response_action
        {
            save = 1 << 0,
            show = 1 << 1,
        }

        static bool _init = false;
        /// <summary>
        /// Set only by the first catch_unhandled_exception call; later calls with other flags
        /// return early.
        /// </summary>
        static response_action _action = response_action.save;

        public static void catch_unhandled_exception()
        {
            catch_unhandled_exception(response_action.save | response_action.show);
        }

        public static void catch_unhandled_exception(response_action action)
        {
            if (_init) return;
            _init = true;
            _action = action;

            AppDomain.CurrentDomain.UnhandledException += (s, ex) => default_response_handler(ex.ExceptionObject as Exception);
            // CatchException sends UI-thread exceptions to Application.ThreadException rather than
            // letting them reach the AppDomain event; Windows Forms accepts this mode only before
            // windows are created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, ex) => default_response_handler(ex.Exception);
        }

        public static bool is_ignorable(Exception ex)
        {
            if (catch_filter == null) return false;
            // Each subscriber is called separately so that any true answer counts; invoking the
            // multicast delegate directly would return only the last subscriber's result.
            foreach (var d in catch_filter.GetInvocationList())
                if ((d as filter_delegate)(ex)) return true;
            return false;
        }

        public static string get_ex_text(Exception ex)
        {
            var sb = new StringBuilder();
            get_ex_text(ex, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Recurses before appending, so the innermost exception's block comes first and the
        /// outermost last. Each message is cut to 32768 characters and written on a single line.
        /// </summary>
        public static void get_ex_text(Exception ex, StringBuilder sb)
        {
            if (ex.InnerException != null)
            {
                get_ex_text(ex.InnerException, sb);
            }

            string text = xapi.left(ex.Message, 1024 * 32);
            sb.AppendFormat("Message: {0}", xapi.encode_single_line_string(text));

            if (ex is SocketException)
            {
                SocketException ex1 = ex as SocketException;
                sb.AppendFormat(" ({0}, {1})", ex1.SocketErrorCode, ex1.NativeErrorCode);
            }
            sb.AppendLine();
            sb.AppendFormat("Type: {0}", ex.GetType());
            sb.AppendLine();
            sb.AppendLine(ex.StackTrace);
        }

        public static string get_ex_json(Exception ex)
        {
            var sb = new StringBuilder();
            get_ex_json(ex, sb);
            return sb.ToString();
        }

        public static void get_ex_json(Exception ex, StringBuilder sb)
        {
            int depth = 0;
            get_ex_json(ex, sb, ref depth);
        }

        public static void save_exception(Exception ex)
        {
            if (is_ignorable(ex)) return;
            string logspath;
            // Web apps log under App_Data\logs below the base directory; other run types use
            // xapi.logs_path.
            if (xapi.app_run_type == app_run_type_enum.web)
            {
                logspath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"App_Data\logs");
            }
            else
            {
                logspath = xapi.logs_path;
            }

            string ex_json = get_ex_json(ex);
            // Identical exceptions give identical JSON and so the same hash. The detail file is
            // written only the first time, and later occurrences only add a stat line.
            string hash = xapi.md5(ex_json);
            string msg_name = "1-" + hash + ".xerr";
            string msg_path = Path.Combine(logspath, msg_name);

            // write msg
            if (!File.Exists(msg_path))
            {
                try
                {
                    write_ex_msg(msg_path, ex_json);
                }
                catch (DirectoryNotFoundException)
                {
                    // A missing log folder is created after the first failed write, and the write
                    // is tried once more.
                    Directory.CreateDirectory(logspath);
                    write_ex_msg(msg_path, ex_json);
                }
            }

            // write stat
            write_ex_stat(logspath, hash);
        }

        static void default_response_handler(Exception ex)
        {
            if (is_ignorable(ex)) return;

            if (_action.HasFlag(response_action.save))
            {
                save_exception(ex);
            }

            if (_action.HasFlag(response_action.show))
            {
                show_exception(ex);
            }

            if (response_handler != null)
            {
                response_handler(ex);
            }
        }

        /// <summary>
        /// Form apps show a message box only from foreground threads, console apps print the text,
        /// and other run types write it to xlog at error level. A failure while showing is saved
        /// instead of propagating.
        /// </summary>
        static void show_exception(Exception ex)
        {
            try
            {
                string text = get_ex_text(ex);
                if (xapi.app_run_type == app_run_type_enum.form)
                {
                    if (!Thread.CurrentThread.IsBackground)
                    {
                        xmsgbox.error(text);
                    }
                }
                else if (xapi.app_run_type == app_run_type_enum.console)
                {
                    Console.WriteLine(text);
                }
                else
                {
                    xlog.write(xloglevel.error, text);
                }
            }
            catch (Exception e)
            {
                save_exception(e);
            }
        }

        /// <summary>
        /// Writes inner exceptions first. Each level appends ,"outer": and then opens its own
        /// object, so every outer object nests inside the inner one. Only the top call (tdepth 0)
        /// writes closing braces, one per level. Example: one inner exception gives depth 1 after
        /// recursion, then 2, producing {inner fields,"outer":{outer fields}}.
        /// </summary>
        static void get_ex_json(Exception ex, StringBuilder sb, ref int depth)
        {
            int tdepth = depth;
            if (ex.InnerException != null)
            {
                depth++;
                get_ex_json(ex.InnerException, sb, ref depth);
                sb.Append(",\"outer\":");
            }

            sb.Append("{");
            string text = xapi.left(ex.Message, 1024 * 32);
            sb.Append("\"msg\":\"").Append(xjson.encode_string(text));
            // The socket error code and native code are written inside the msg string value, just
            // before its closing quote.
            if (ex is SocketException)
            {
                SocketException ex1 = ex as SocketException;
                sb.AppendFormat(" ({0}, {1})", ex1.SocketErrorCode, ex1.NativeErrorCode);
            }
            sb.Append("\",");
            sb.Append("\"type\":\"").Append(xjson.encode_string(ex.GetType().ToString())).Append("\",");
            sb.Append("\"stack\":\"").Append(xjson.encode_string(ex.StackTrace)).Append("\"");

            if (tdepth == 0)
            {
                depth++;
                for (int i = 0; i < depth; i++)
                {
                    sb.Append("}");
                }
            }
        }

        /// <summary>
        /// Serializes the file writes of this class across threads within the process.
        /// </summary>
        static object _write_locker = new object();

        static void write_ex_msg(string path, string text)
        {
            lock (_write_locker)
            {
                System.IO.File.WriteAllText(path, text);
            }
        }

        // 总是将这一次hash写入文件,因此可以统计出现的次数
        static void write_ex_stat(string logspath, string hash)
        {
            // One stat file per day and process id. Each line is tab-separated: 'E', hash,
            // executable name, timestamp, MAC address and host name.
            string statname = string.Format("0-{0}-{1}.xerr", DateTime.Now.ToString("yyyyMMdd"), xapi.app_proc_id);
            string statpath = Path.Combine(logspath, statname);
            StringBuilder sb = new StringBuilder();
            sb.Append('E');
            sb.Append('\t').Append(hash);
            sb.Append('\t').Append(Path.GetFileNameWithoutExtension(xapi.executable_path));
            sb.Append('\t').Append(DateTime.Now.ToString("yyyyMMddHHmmss"));
            sb.Append('\t').Append(xapi.get_mac_addr());
            sb.Append('\t').Append(xapi.get_host_name());
            sb.Append('\n');
            string str = sb.ToString();
            lock (_write_locker)
            {
                using (StreamWriter sw = File.AppendText(statpath))
                {
                    sw.Write(str);
                }
            }
        }


    }
}
