using System;
using System.Text;
using System.Diagnostics;

namespace g
{
    static partial class xdebug
    {

        static StringBuilder _f_text = null;
        static Process _f_proc = null;
        static IntPtr _f_edit = IntPtr.Zero;

        [Conditional("XDEBUG")]
        public static void print(string text)
        {
            p(text);
        }

        [Conditional("XDEBUG")]
        public static void print(string format, params object[] args)
        {
            p(string.Format(format, args));
        }

        [Conditional("XDEBUG")]
        public static void print(object obj)
        {
            p(xapi.get_object_text(obj));
        }

        static void p(string text)
        {
            var str = string.Format("X {0} {1}", DateTime.Now.ToString("HH:mm:ss.fff"), text);
            if (Debugger.IsAttached)
            {
                Debug.Print(str);
            }
            else
            {
                if (xapi.app_run_type == app_run_type_enum.console)
                {
                    Console.WriteLine(str);
                }
                else if (xapi.app_run_type == app_run_type_enum.form)
                {
                    if (_f_text == null)
                    {
                        _f_text = new StringBuilder();
                    }
                    if (_f_proc == null || _f_proc.HasExited)
                    {
                        _f_text.Clear();
                        _f_proc = Process.Start("notepad.exe");
                        while (_f_proc.MainWindowHandle == IntPtr.Zero) _f_proc.Refresh();
                        _f_edit = xwin32.FindWindow(_f_proc.MainWindowHandle, IntPtr.Zero, "EDIT", null);
                    }
                    _f_text.AppendLine(text);
                    xwin32.SetWindowText(_f_edit, _f_text.ToString());
                }
                else throw new InvalidOperationException();
            }
        }
    }
}
