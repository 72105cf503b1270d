/*
 * Exercises xerr on a two-level exception chain: its text and JSON forms, and save_exception. Each
 * distinct exception's JSON is written once under a file named by its MD5, and every call appends
 * a line to a per-day, per-process stat file, unless a catch filter matches.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Xunit;

namespace g
{
    public class xerr_test
    {
        /// <summary>
        /// Throwing and catching for real gives both exceptions stack traces, with the outer one
        /// wrapping the inner.
        /// </summary>
        static Exception thrown(string message)
        {
            try
            {
                try
                {
                    // Braces and quotes in the message check that neither formatting nor JSON
                    // escaping alters it.
                    throw new InvalidOperationException("inner {0} \"quoted\"");
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(message, ex);
                }
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        [Fact]
        public void text_and_json_carry_inner_exceptions()
        {
            Exception ex = thrown("outer\nline");
            string text = xerr.get_ex_text(ex);
            // The text lists the innermost exception first, and the line break in the outer
            // message appears as backslash n.
            Assert.True(text.IndexOf("Message: inner {0} \"quoted\"") < text.IndexOf("Message: outer\\nline"));
            Assert.Contains("Type: System.InvalidOperationException", text);

            // In the JSON the innermost exception sits at the top, with the wrapping one nested
            // under "outer".
            xdic dic = xjson.to_dic(xerr.get_ex_json(ex));
            Assert.Equal("inner {0} \"quoted\"", dic["msg"]);
            Assert.Equal("System.InvalidOperationException", dic["type"]);
            Assert.Equal("outer\nline", (dic["outer"] as xdic)["msg"]);
            // The outer stack names the helper where it was raised.
            Assert.Contains("thrown", (dic["outer"] as xdic).GetString("stack"));
        }

        [Fact]
        public void save_exception_writes_message_once_and_stat_each_time()
        {
            // A unique message gives a unique hash, so this run's message file cannot already
            // exist.
            Exception ex = thrown("saved " + Guid.NewGuid());
            string hash = xapi.md5(xerr.get_ex_json(ex));
            string msg_path = Path.Combine(xapi.logs_path, "1-" + hash + ".xerr");
            string stat_path = Path.Combine(xapi.logs_path, string.Format("0-{0:yyyyMMdd}-{1}.xerr", DateTime.Now, xapi.app_proc_id));
            // Other tests may already have written stat lines today, so counts are checked
            // relative to this start.
            int stat_lines = File.Exists(stat_path) ? File.ReadAllLines(stat_path).Length : 0;

            xerr.save_exception(ex);
            xerr.save_exception(ex);
            // After two saves the message file still holds exactly one copy of the JSON.
            Assert.Equal(xerr.get_ex_json(ex), File.ReadAllText(msg_path));
            string[] lines = File.ReadAllLines(stat_path);
            Assert.Equal(stat_lines + 2, lines.Length);
            // Each stat line starts with E, a tab and the hash.
            Assert.StartsWith("E\t" + hash + "\t", lines[lines.Length - 1]);

            // A connection-reset socket error is still saved and counted like any other.
            Exception reset = new SocketException((int)SocketError.ConnectionReset);
            xerr.save_exception(reset);
            Assert.True(File.Exists(Path.Combine(xapi.logs_path, "1-" + xapi.md5(xerr.get_ex_json(reset)) + ".xerr")));
            Assert.Equal(stat_lines + 3, File.ReadAllLines(stat_path).Length);

            Exception ignored = thrown("ignored " + Guid.NewGuid());
            xerr.filter_delegate filter = e => e.Message.StartsWith("ignored");
            // catch_filter is shared, so the filter is removed in finally to keep it from
            // affecting other tests.
            xerr.catch_filter += filter;
            try
            {
                xerr.save_exception(ignored);
            }
            finally
            {
                xerr.catch_filter -= filter;
            }
            // A matching filter stops both the message file and the stat line.
            Assert.False(File.Exists(Path.Combine(xapi.logs_path, "1-" + xapi.md5(xerr.get_ex_json(ignored)) + ".xerr")));
            Assert.Equal(stat_lines + 3, File.ReadAllLines(stat_path).Length);
        }
    }
}
