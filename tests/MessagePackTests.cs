/*
 * Checks the MessagePack codec by round trips and by hand-written bytes. Most tests pack a value,
 * unpack the result and compare both sides through Show, so a value may come back as another boxed
 * type and still pass. Others feed unpack byte arrays, Array objects or byte strings directly, and
 * the failure cases expect null rather than an exception.
 */
using System;
using System.Collections;
using System.Linq;
using Xunit;

public class MessagePackTests
{
    private readonly MessagePack codec = new MessagePack();

    private static UnityScript.Lang.Array List(params object[] items) => new UnityScript.Lang.Array(items);

    // Puts an unpacked value in a plain form: numbers as long, maps with their keys sorted.
    private static string Show(object value)
    {
        // Case order matters: maps and ArrayLists are caught before the numeric default, and a map
        // whose keys are not strings would throw in the cast.
        switch (value)
        {
            case null: return "nil";
            case string text: return "\"" + text + "\"";
            case bool flag: return flag ? "true" : "false";
            case IDictionary map: return "{" + string.Join(", ", map.Keys.Cast<string>().OrderBy(key => key, StringComparer.Ordinal).Select(key => key + ": " + Show(map[key]))) + "}";
            case ArrayList list: return "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]";
            default: return Convert.ToInt64(value).ToString();
        }
    }

    /// <summary>
    /// The integers sit at the edges of MessagePack's fixint, 8-, 16-, 32- and 64-bit forms, and
    /// the 40-character string is past the 31-byte fixstr limit.
    /// </summary>
    public static TheoryData<object> Values() => new TheoryData<object>
    {
        null, false, true, 0,
        127, 255, 65535, 4294967295L, long.MaxValue,
        -32, -127, -32767, -2147483647, -2147483648L, -3000000000L, long.MinValue,
        "short", new string('x', 40), "ça ‑ 火",
    };

    [Theory]
    [MemberData(nameof(Values))]
    public void PackedValuesUnpackToThemselves(object value)
    {
        Assert.Equal(Show(value), Show(codec.unpack(codec.pack(value))));
    }

    [Fact]
    public void NestedMapsAndArraysHoldingBoolsNilsAndLongKeysUnpackToThemselves()
    {
        Boo.Lang.Hash inner = new Boo.Lang.Hash { { "ok", false }, { "big", 70000 } };
        string longKey = new string('k', 40), hugeKey = new string('m', 70000);
        // The 70000-character key needs a length beyond 16 bits, and inner is placed twice, so one
        // Hash object is packed at two places.
        Hashtable map = new Hashtable { { "a", 1 }, { "e", true }, { "none", null }, { longKey, "v" }, { hugeKey, 0 },
            { "list", List(true, null, "s", -5, inner, new Hashtable { { "p", 2 } }) }, { "inner", inner } };
        Assert.Equal("{a: 1, e: true, inner: {big: 70000, ok: false}, " + longKey + ": \"v\", " +
            "list: [true, nil, \"s\", -5, {big: 70000, ok: false}, {p: 2}], " + hugeKey + ": 0, none: nil}",
            Show(codec.unpack(codec.pack(map))));
    }

    [Fact]
    public void AValueOfATypeTheCodecCannotWriteGivesNull()
    {
        // A single unwritable value, here a char, makes the whole pack return null, not just that
        // entry.
        Assert.Null(codec.pack(new Hashtable { { "letter", 'c' } }));
    }

    [Fact]
    public void InfinitiesUnpackWithTheirSign()
    {
        Assert.Equal(double.NegativeInfinity, Convert.ToDouble(codec.unpack(List(0xCA, 0xFF, 0x80, 0, 0))));
        Assert.Equal(double.NegativeInfinity, Convert.ToDouble(codec.unpack(List(0xCB, 0xFF, 0xF0, 0, 0, 0, 0, 0, 0))));
    }

    [Fact]
    public void AFloatPacksAsItsString()
    {
        Assert.Equal("\"1.5\"", Show(codec.unpack(codec.pack(1.5))));
    }

    [Fact]
    public void PackToStringGivesTheCommaJoinedBytes()
    {
        // Worked bytes: 129 is a one-entry map, 161 a one-byte string, 97 the letter a, and 205 a
        // 16-bit unsigned int whose bytes 1, 44 give 256 + 44 = 300.
        Assert.Equal("129,161,97,205,1,44", codec.pack(new Boo.Lang.Hash { { "a", 300 } }, true));
    }

    [Fact]
    public void TheByteStringHasACharacterPerByteAndUnpacksBack()
    {
        Hashtable map = new Hashtable { { "name", "火" }, { "big", -3000000000L }, { "list", List(200, true) } };
        string bytes = codec.byteArrayToByteString((UnityScript.Lang.Array)codec.pack(map));
        // Comparing each character's code with the comma-joined bytes shows that the string holds
        // exactly one character per byte.
        Assert.Equal(codec.pack(map, true), string.Join(",", bytes.Select(character => (int)character)));
        Assert.Equal("{big: -3000000000, list: [200, true], name: \"火\"}", Show(new MessagePack().unpack(bytes)));
    }

    [Fact]
    public void NestingPastTheDepthLimitOrAnUnknownTypeByteGivesNull()
    {
        // 600 nested one-element arrays go past the depth limit, and 0xC1 is a type byte that
        // MessagePack never assigns.
        Assert.Null(codec.unpack(List(Enumerable.Repeat<object>(0x91, 600).Append(0xC0).ToArray())));
        Assert.Null(codec.unpack(new byte[] { 0xC1 }));
    }

    [Fact]
    public void InitPrintsItsFixedLine()
    {
        Assert.Equal("123123", ScriptTests.Printed(codec.init).Trim());
    }
}
