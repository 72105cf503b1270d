/*
 * Reads the JSON file named by the first argument into records, prints them back as JSON, then
 * prints insert statements for the table named by the second argument, with xdebug logging and
 * timing each step.
 */
using System;
using System.IO;
using System.Collections.Generic;
using g;

namespace example
{
    static class program
    {
        // example.exe <json文件> <表名>
        static void Main(string[] args)
        {
            xerr.catch_unhandled_exception();
            xdebug.go("example", true);

            string text = File.ReadAllText(args[0]);
            xdebug.log("read", args[0], text.Length);
            List<xdic> records = xjson.to_jsonlist(text);
            xdebug.log("records", records.Count);
            xdebug.go("read");

            Console.WriteLine(xjson.to_string(records));
            Console.Write(xjson.to_sql(records, "", args[1], "", "", ""));
            xdebug.log("done");
            xdebug.go();
        }
    }
}
