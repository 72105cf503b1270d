/*
 * Nested stopwatch blocks. go(text, true) or go(text, level) pushes a block and logs its start.
 * Each later go(text) with text logs the milliseconds since the previous mark and restarts the
 * clock. A call with null text logs the time since the last mark and pops the block. All blocks
 * share one static stack, so they must close in reverse order of opening, and the log level is one
 * global value.
 */
using System;
using System.Collections.Generic;

namespace g
{
    static partial class xdebug
    {

        /// <summary>
        /// Shared by every open block; go(text, level) overwrites it for all of them, not only the
        /// new one.
        /// </summary>
        static xloglevel _go_level = xloglevel.info;
        class go_info
        {
            public string title = null;
            public long ticks = 0;
        }
        static Stack<go_info> _go_infos = null;


        /// <summary>
        /// 简单测速囧
        /// </summary>
        public static void go()
        {
            go(null);
        }

        public static void go(string text)
        {
            go(text, false);
        }

        public static void go(string text, bool newblock)
        {
            if (_go_infos == null)
            {
                _go_infos = new Stack<go_info>();
            }

            // Continuing or closing needs an open block, so calling go() or go(text) before any
            // block was opened throws.
            if (!newblock && _go_infos.Count == 0) throw new InvalidOperationException();

            go_info gi;
            if (newblock)
            {
                gi = new go_info();
                _go_infos.Push(gi);
            }
            else
            {
                gi = _go_infos.Peek();
            }

            // Zero ticks marks a freshly pushed block, so the first call on a block is always its
            // start mark.
            if (gi.ticks == 0)
            {
                gi.title = text;
                xlog.write(_go_level, ">> {0,-6}", gi.title);
                gi.ticks = DateTime.Now.Ticks;
            }
            else if (text != null)
            {
                // Example: a block opened at 0 ms and marked at 250 ms logs 250 and restarts its
                // clock, so a mark at 400 ms logs 150, not 400.
                xlog.write(_go_level, "-- {0,-8}{1,6} {2}", gi.title, (DateTime.Now.Ticks - gi.ticks) / TimeSpan.TicksPerMillisecond, text);
                gi.ticks = DateTime.Now.Ticks;
            }
            else
            {
                xlog.write(_go_level, "<< {0,-8}{1,6}", gi.title, (DateTime.Now.Ticks - gi.ticks) / TimeSpan.TicksPerMillisecond);
                _go_infos.Pop();
            }
        }

        public static void go(string text, xloglevel level)
        {
            _go_level = level;
            go(text, true);
        }

        public static void go(string format, params object[] args)
        {
            go(string.Format(format, args));
        }

    }
}
