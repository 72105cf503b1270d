/*
 * Checks xdebug's two outputs: log lines sent to a route that can be replaced, and go blocks whose
 * open, step and close lines land in the daily log file with elapsed numbers.
 */
using System;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Xunit;

namespace g
{
    public class xdebug_test
    {
        [Fact]
        public void log_writes_time_thread_and_text_when_the_settings_turn_it_on()
        {
            var lines = new List<string>();
            // Routing output into a list lets the test read the exact lines produced.
            xdebug.log_route = lines.Add;
            xdebug.log("a", new object[] { 1, null }, 2);
            xdebug.log(',', "b", 3);
            xdebug.log((object)new Version(1, 2));
            xdebug.log_format("{0}-{1}", "c", 4);

            // Each line holds the time, the thread id right-aligned in four characters, and then
            // the text; cutting after this prefix leaves only the text to compare.
            string prefix = string.Format(" {0,4:d} ", Thread.CurrentThread.ManagedThreadId);
            Assert.Equal(new[] { "a 1 <null> 2", "b,3", "[System.Version] 1.2", "c-4" },
                lines.ConvertAll(l => l.Substring(l.IndexOf(prefix) + prefix.Length)));
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d\d\d ", lines[0]);
        }

        [Fact]
        public void go_writes_elapsed_lines_into_the_log_file()
        {
            // A step with no open block throws.
            Assert.Throws<InvalidOperationException>(() => xdebug.go("no block"));

            // A unique title picks only this run's lines out of the shared daily log.
            string title = "job" + Guid.NewGuid().ToString("N");
            xdebug.go(title, true);
            Thread.Sleep(20);
            xdebug.go("step {0}", 1);
            xdebug.go();

            string path = Path.Combine(xapi.logs_path, DateTime.Now.ToString("yyyyMMdd") + ".log");
            string[] lines = Array.FindAll(File.ReadAllLines(path), l => l.Contains(title));
            Assert.Equal(3, lines.Length);
            Assert.Matches(@" info  >> " + title + "$", lines[0]);
            Match step = Regex.Match(lines[1], @" info  -- " + title + @" +(\d+) step 1$");
            // The elapsed number on the step line must be at least 20, matching the 20 ms sleep.
            Assert.True(step.Success && int.Parse(step.Groups[1].Value) >= 20, lines[1]);
            Assert.Matches(@" info  << " + title + @" +\d+$", lines[2]);
        }
    }
}
