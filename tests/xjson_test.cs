/*
 * Round-trips xjson. It writes an xdic compactly with escapes, and reads it back with numbers as
 * decimal, arrays as object[] and objects as xdic with case-insensitive keys. It checks that
 * whitespace between tokens is allowed, that malformed text throws ArgumentException, and that
 * to_sql builds insert statements from records.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace g
{
    public class xjson_test
    {
        [Fact]
        public void writes_and_reads_back()
        {
            var dic = new xdic("name", "a\"b", "path", @"C:\new", "n", 12.5m, "ok", true, "none", null,
                "list", new object[] { 1, "x" }, "empty", new object[0], "sub", new xdic("k", false));
            string text = xjson.to_string(dic);
            // Output has no spaces, quotes and backslashes are escaped, and the decimal keeps its
            // written form 12.5.
            Assert.Equal("{\"name\":\"a\\\"b\",\"path\":\"C:\\\\new\",\"n\":12.5,\"ok\":true,\"none\":null,"
                + "\"list\":[1,\"x\"],\"empty\":[],\"sub\":{\"k\":false}}", text);

            xdic back = xjson.to_dic(text);
            Assert.Equal("a\"b", back["NAME"]);
            Assert.Equal(@"C:\new", back["path"]);
            Assert.Equal(12.5m, back["n"]);
            Assert.Equal(true, back["ok"]);
            Assert.Null(back["none"]);
            // Numbers come back as decimal, so 1 becomes 1m.
            Assert.Equal(new object[] { 1m, "x" }, back["list"]);
            Assert.Empty((object[])back["empty"]);
            Assert.Equal(false, (back["sub"] as xdic)["k"]);

            Assert.Equal(@"C:\new", ((object[])xjson.to_object(xjson.to_string(new object[] { @"C:\new" })))[0]);
            Assert.Empty(xjson.to_list("[]"));
            Assert.Empty(xjson.to_dic("{}"));

            // Line breaks, carriage returns, tabs and spaces are accepted between any tokens.
            xdic pretty = xjson.to_dic("\n{\n  \"a\" : [ 1 , \"x\" ],\r\n\t\"b\" : { }\n}\n");
            Assert.Equal(new object[] { 1m, "x" }, pretty["a"]);
            Assert.Empty((xdic)pretty["b"]);

            List<xdic> records = xjson.to_jsonlist("[{\"id\":1},{\"id\":2}]");
            Assert.Equal(2, records[1].GetInt32("ID"));
        }

        [Fact]
        public void text_that_is_not_json_is_refused()
        {
            // Each text fails at a different point: empty input, a bare word, an unfinished array,
            // a missing comma, a missing colon, an unclosed object, an unknown escape, a cut-off
            // literal and text left after a number.
            foreach (string text in new[] { "", "abc", "[1,", "[1 2]", "{\"a\"1}", "{\"a\":1", "\"a\\x\"", "tru", "1-2" })
            {
                Assert.Throws<ArgumentException>(() => xjson.to_object(text));
            }
            // to_string refuses a plain integer given directly.
            Assert.Throws<ArgumentException>(() => xjson.to_string(5));
        }

        [Fact]
        public void to_sql_makes_insert_statements()
        {
            var records = new List<xdic>();
            records.Add(new xdic("id", 1, "name", "O'Neil", "note", null, "secret", "x"));
            records.Add(new xdic("id", 2, "name", "Bo", "note", "n", "secret", "y"));

            // Columns follow the first record's keys with "secret" excluded; single quotes are
            // doubled, null is written unquoted, and each statement ends with ";" plus CRLF.
            Assert.Equal("insert into people(id,name,note) values(1,'O''Neil',null);\r\n"
                + "insert into people(id,name,note) values(2,'Bo','n');\r\n",
                xjson.to_sql(records, "", "people", "", "secret", ""));
            // A column list matches keys without regard to case, the verb replaces insert, and the
            // suffix " go" takes the place of ";".
            Assert.Equal("replace into people(name) values('O''Neil') go\r\n",
                xjson.to_sql(records[0], "replace", "people", "NAME,secret", "secret", " go"));
            // An empty table name gives empty output.
            Assert.Equal("", xjson.to_sql(records, "", "", "", "", ""));
        }
    }
}
