/*
 * Debug printing that exists only when XDEBUG is defined, because the Conditional attribute
 * removes calls to print otherwise. print_text sends a timestamped line to the debugger output
 * when one is attached and to the console in console apps. In form apps it writes to a Notepad
 * window whose edit box is rewritten with all accumulated text.
 */
using System;
using System.Text;
using System.Diagnostics;

namespace g
{
    static partial class xdebug
    {

        /// <summary>
        /// Holds every line shown in the current Notepad instance, because SetWindowText replaces
        /// the whole contents on each call.
        /// </summary>
        static StringBuilder _notepad_text = null;
        static Process _notepad = null;
        static IntPtr _notepad_edit = IntPtr.Zero;

        [Conditional("XDEBUG")]
        public static void print(string text)
        {
            print_text(text);
        }

        [Conditional("XDEBUG")]
        public static void print(string format, params object[] args)
        {
            print_text(string.Format(format, args));
        }

        [Conditional("XDEBUG")]
        public static void print(object obj)
        {
            print_text(xapi.get_object_text(obj));
        }

        static void print_text(string text)
        {
            var str = string.Format("X {0} {1}", DateTime.Now.ToString("HH:mm:ss.fff"), text);
            if (Debugger.IsAttached)
            {
                Debug.Print(str);
            }
            else
            {
                // Any run type other than console or form throws when no debugger is attached.
                if (xapi.app_run_type == app_run_type_enum.console)
                {
                    Console.WriteLine(str);
                }
                else if (xapi.app_run_type == app_run_type_enum.form)
                {
                    if (_notepad_text == null)
                    {
                        _notepad_text = new StringBuilder();
                    }
                    // If Notepad was closed, a fresh instance starts with empty text; the loop
                    // refreshes until the process has a main window, whose EDIT child then
                    // receives the text.
                    if (_notepad == null || _notepad.HasExited)
                    {
                        _notepad_text.Clear();
                        _notepad = Process.Start("notepad.exe");
                        while (_notepad.MainWindowHandle == IntPtr.Zero) _notepad.Refresh();
                        _notepad_edit = xwin32.FindWindow(_notepad.MainWindowHandle, IntPtr.Zero, "EDIT", null);
                    }
                    _notepad_text.AppendLine(text);
                    xwin32.SetWindowText(_notepad_edit, _notepad_text.ToString());
                }
                else throw new InvalidOperationException();
            }
        }
    }
}
