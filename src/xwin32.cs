/*
 * Declares two user32 imports: finding a window by class and title under a parent after a given
 * child, and setting a window's text.
 */
using System;
using System.Runtime.InteropServices;

namespace g
{
    static class xwin32
    {
        [DllImport("user32.dll", EntryPoint = "FindWindowEx", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(IntPtr parent, IntPtr child_after, string class_name, string window_name);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool SetWindowText(IntPtr hwnd, string text);
    }
}
