/*
 * Pins how JSONObject's getters read a parsed reply: fractions are dropped, missing or null keys
 * give defaults, entities are unescaped once, and the string "false" still reads as true.
 */
using MiniJSON;
using Xunit;

public class JsonObjectTests
{
    [Fact]
    public void GettersGiveTheirDefaultsAndReadNumbersAsTheServerSendsThem()
    {
        JSONObject o = JSONObject.Parse("{\"n\":2.9,\"i\":-3,\"s\":\"a &amp;quot; b\",\"z\":null,\"bs\":\"false\",\"b0\":0,\"arr\":[1]}");

        // 2.9 comes back as 2, so GetInt drops the fraction rather than rounding up.
        Assert.Equal(2, o.GetInt("n"));
        Assert.Equal(-3L, o.GetLong("i"));
        Assert.Equal("a &quot; b", o.GetString("s"));
        Assert.Equal(string.Empty, o.GetString("missing"));
        Assert.Equal(0, o.GetInt("z"));
        Assert.True(o.GetBoolean("bs"));
        Assert.False(o.GetBoolean("b0"));
        Assert.Null(o.GetObject("missing"));
        Assert.Equal(0, o.GetObject("arr").Length);
        Assert.Equal(7, o.DefGetInt("missing", 7));
        // A key that holds null counts as present, so DefGetInt gives 0 there and falls back to 7
        // only for a key that is absent.
        Assert.Equal(0, o.DefGetInt("z", 7));
        Assert.False(o.DefGetBool("missing"));
    }
}
