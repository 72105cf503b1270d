/*
 * Process-level helpers. They find the running executable and the logs folder beside it, and
 * decide once whether the process is hosted as web, windowed or console, then keep that answer.
 * They also provide small utilities for reading lines from a stream, shortening and escaping text,
 * hashing, and looking up the host name, MAC address and object text.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

namespace g
{
    static class xapi
    {
        public delegate void progress_total_delegate(int bytes_now, int bytes_total);

        /// <summary>
        /// Stays null until app_run_type first runs; after that the cached answer is reused and the
        /// executable is never read again.
        /// </summary>
        static app_run_type_enum? _app_run_type = null;

        /// <summary>
        /// 正在运行的exe, 没有入口程序集时(web, 测试)用本库自己的路径
        /// </summary>
        public static string executable_path
        {
            get
            {
                Assembly asm = Assembly.GetEntryAssembly();
                if (asm != null) return asm.Location;
                // CodeBase is a file URI string, so Uri.LocalPath is needed to turn it into an
                // ordinary path.
                return new Uri(typeof(xapi).Assembly.CodeBase).LocalPath;
            }
        }

        public static string logs_path
        {
            // The logs folder sits beside the executable, for example C:\app\x.exe gives
            // C:\app\logs.
            get { return Path.Combine(Path.GetDirectoryName(executable_path), "logs"); }
        }

        public static bool hasConsole
        {
            get { return app_run_type == app_run_type_enum.console; }
        }

        public static app_run_type_enum app_run_type
        {
            get
            {
                if (_app_run_type == null)
                {
                    if (AppDomain.CurrentDomain.GetData(".appPath") != null) // asp.net的应用程序域
                    {
                        _app_run_type = app_run_type_enum.web;
                    }
                    else
                    {
                        // PE头的Subsystem: 2 = windows gui, 3 = console
                        using (BinaryReader br = new BinaryReader(File.OpenRead(executable_path)))
                        {
                            // Offset 0x3C of a PE file holds the offset of the PE header.
                            br.BaseStream.Position = 0x3C;
                            // Adding 4 skips the PE signature, 20 skips the COFF file header, and
                            // 68 reaches the Subsystem field of the optional header.
                            br.BaseStream.Position = br.ReadInt32() + 4 + 20 + 68;
                            // Every subsystem value except 2 counts as console.
                            _app_run_type = br.ReadUInt16() == 2 ? app_run_type_enum.form : app_run_type_enum.console;
                        }
                    }
                }
                return _app_run_type.Value;
            }
        }

        public static int app_proc_id
        {
            get { return Process.GetCurrentProcess().Id; }
        }

        /// <summary>
        /// Reads one byte at a time, so the stream is left just after the newline and a caller can
        /// go on reading a body from the same stream.
        /// </summary>
        public static string read_line(Stream s)
        {
            MemoryStream ms = new MemoryStream();
            int c;
            while ((c = s.ReadByte()) != -1 && c != '\n')
            {
                // Every carriage return is dropped, so both CRLF and LF end a line; a blank CRLF
                // line gives an empty string.
                if (c != '\r') ms.WriteByte((byte)c);
            }
            // Null means the stream ended before any byte was kept; a final line without a newline
            // is still returned.
            if (c == -1 && ms.Length == 0) return null;
            return Encoding.Default.GetString(ms.ToArray());
        }

        public static string left(string text, int n)
        {
            // Returns the first n characters, or the whole text when it is no longer than n.
            return text.Length > n ? text.Substring(0, n) : text;
        }

        public static string encode_single_line_string(string text)
        {
            // Backslashes are doubled first so the escapes added afterwards are not doubled again;
            // a line break followed by a backslash becomes \n followed by two backslashes.
            return text.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        public static string md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                // Gives 32 lower-case hex digits with no dashes.
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }

        public static string get_mac_addr()
        {
            // The first interface in the reported order that is up and not loopback wins; an empty
            // string means none qualified.
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    return ni.GetPhysicalAddress().ToString();
                }
            }
            return string.Empty;
        }

        public static string get_host_name()
        {
            return Environment.MachineName;
        }

        public static string get_object_text(object obj)
        {
            // Null becomes an empty string and a string is returned as it is; anything else gets
            // its type name in brackets, so a Version 1.2 becomes "[System.Version] 1.2".
            return obj == null ? string.Empty :
                obj is string ? obj as string : "[" + obj.GetType() + "] " + obj;
        }
    }
}
