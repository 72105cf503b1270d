/*
 * Pins down xdic. Keys ignore case unless the constructor's first argument is false, missing keys
 * read as null, and typed getters fall back to "", 0 or DateTime.MinValue. Constructor arguments
 * must come as string key and value pairs. It also covers xdic<T> creating defaults for missing
 * keys and xdicstring reading null as "".
 */
using System;
using Xunit;

namespace g
{
    public class xdic_test
    {
        [Fact]
        public void lookups_and_typed_getters()
        {
            var dic = new xdic("Name", "bo", "age", "41", "born", "1980-02-03", "bad", "x", "none", null);
            Assert.Equal("bo", dic["NAME"]);
            Assert.Null(dic["missing"]);
            Assert.Equal("", dic.GetString("missing"));
            Assert.Equal("", dic.GetString("none"));
            Assert.Equal(41, dic.GetInt32("AGE"));
            Assert.Equal(0, dic.GetInt32("bad"));
            Assert.Equal(0, dic.GetInt32("none"));
            Assert.Equal(new DateTime(1980, 2, 3), dic.GetDateTime("born"));
            Assert.Equal(DateTime.MinValue, dic.GetDateTime("bad"));

            Assert.Null(new xdic(false, "Name", "bo")["NAME"]);
            // An odd number of arguments leaves a key without a value and throws
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => new xdic("a"));
            // A key that is not a string throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new xdic(1, 2));

            var lists = new xdic<xdic>();
            lists["a"] = new xdic("k", 1);
            Assert.Equal(1, lists["a"]["k"]);
            // The missing key gives an empty xdic but is not added, as the next assert shows.
            Assert.Empty(lists["b"]);
            Assert.False(lists.ContainsKey("b"));

            var strings = new xdicstring("Key", 5);
            Assert.Equal("5", strings["KEY"]);
            Assert.Equal("", strings["missing"]);
            strings["key"] = null;
            Assert.Equal("", strings["Key"]);
            Assert.Equal("", new xdicstring(false, "Key", 5)["KEY"]);
            // A null value is still stored under its key; it only reads back as "".
            var nulls = new xdicstring("k", null);
            Assert.True(nulls.ContainsKey("k"));
            Assert.Equal("", nulls["k"]);
        }
    }
}
