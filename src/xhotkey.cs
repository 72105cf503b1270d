/*
 * System-wide hotkeys bound to a form through user32 RegisterHotKey. bind picks a random unused
 * id, stores the callback in a static table keyed by id, and registers the key with the form's
 * window handle. The form must pass its messages to dispatch, which finds the id carried in wParam
 * and calls the matching callback. Closing the form calls unbind.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace g
{
    sealed class xhotkey
    {

        const uint MOD_ALT = 0x0001;
        const uint MOD_CONTROL = 0x0002;
        const uint MOD_SHIFT = 0x0004;
        const uint MOD_WIN = 0x0008;
        const uint MOD_NOREPEAT = 0x4000;
        const int WM_HOTKEY = 0x0312;

        Form _form = null;
        /// <summary>
        /// Id of the latest bind call on this instance; unbind and the FormClosed handler act on
        /// this id only.
        /// </summary>
        int _hotkey_id = 0;

        static Dictionary<int, hotkey_delegate> _hotkey_ids = new Dictionary<int, hotkey_delegate>();

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, Keys vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        public enum Modifier : uint
        {
            None = 0,
            Alt = MOD_ALT,
            Ctrl = MOD_CONTROL,
            Shift = MOD_SHIFT,
            Win = MOD_WIN,
            NoRepeat = MOD_NOREPEAT,
        }

        public xhotkey(Form form)
        {
            _form = form;
            _form.FormClosed += (s, e) => unbind();
        }

        public delegate void hotkey_delegate();
        public bool bind(Modifier mod, Keys vk, hotkey_delegate onhotkey)
        {
            // 生成一个不重复的id
            do
            {
                // Ids fall in 1 to int.MaxValue - 1 and are drawn again while the shared table
                // already contains them.
                _hotkey_id = (new Random()).Next(1, int.MaxValue);
            } while (_hotkey_ids.ContainsKey(_hotkey_id));

            // The callback is stored before registration, so it stays in the table even when
            // RegisterHotKey fails and bind returns false.
            _hotkey_ids.Add(_hotkey_id, onhotkey);

            return RegisterHotKey(_form.Handle, _hotkey_id, (uint)mod, vk);
        }

        public bool unbind()
        {
            bool ret = UnregisterHotKey(_form.Handle, _hotkey_id);
            if (ret)
            {
                // The table entry is removed only after a successful unregister.
                _hotkey_ids.Remove(_hotkey_id);
            }
            return ret;
        }

        public static bool bind(Form form, Modifier mod, Keys vk, hotkey_delegate onhotkey)
        {
            // The new instance stays reachable through the FormClosed handler it attached, so the
            // hotkey is still unbound when the form closes.
            xhotkey hotkey = new xhotkey(form);
            return hotkey.bind(mod, vk, onhotkey);
        }

        public static void dispatch(ref Message msg)
        {
            // Messages other than WM_HOTKEY, and ids with no stored callback, are ignored; because
            // the table is static, one dispatch method serves every form.
            if (msg.Msg == WM_HOTKEY)
            {
                int i = msg.WParam.ToInt32();
                if (_hotkey_ids.ContainsKey(i))
                {
                    _hotkey_ids[i]();
                }
            }
        }
    }
}
