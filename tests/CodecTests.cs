/*
 * Checks the JSON text codec, the binary request codec and the XML lookup helper. Each fact builds
 * input inline, runs it through parse or serialise, and asserts on what the opt readers return.
 * The binary tests also compare exact bytes and read them back. No state is shared between facts.
 */
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

public class CodecTests
{
    [Fact]
    public void JsonObjectParsesAndSerialises()
    {
        // The input covers each JSON value kind, including a nested object inside an array and a
        // null.
        JSONObject j = JSONObject.Parse("{\"a\":1,\"b\":\"x\",\"c\":[1,2,{\"d\":true}],\"e\":2.5,\"f\":null}");
        Assert.Equal(1, j.optInt("a"));
        Assert.Equal("x", j.optString("b"));
        Assert.Equal(3, j.optJSONArray("c").Count);
        Assert.True(j.optJSONArray("c").optJSONObject(2).optBoolean("d"));
        Assert.Equal(2.5, j.optDouble("e"));
        // A JSON null reads back through optString as null, the same as a missing key.
        Assert.Null(j.optString("f"));
        j.optJSONArray("c")[0] = 7;
        // Element 0 keeps the int 7 that was just assigned, while the parsed element 1 comes back
        // as a long, so the comparison expects 2L.
        Assert.Equal(new object[] { 7, 2L }, j.optJSONArray("c").Take(2));
        Assert.Equal(0, j.optInt("missing"));
        Assert.Null(j.optString("missing"));
        JSONObject back = JSONObject.Parse(j.ToString());
        // Re-parsing the serialised text and serialising again must give identical text, even
        // after the edit to element 0.
        Assert.Equal(j.ToString(), back.ToString());
    }

    [Fact]
    public void OptBooleanReadsOnlyBoolsAndOptIntRejectsFractions()
    {
        JSONObject j = JSONObject.Parse("{\"one\":1,\"t\":\"true\",\"f\":1.5}");
        // optBoolean does not convert the number 1 to true, but the string "true" does read as
        // true.
        Assert.False(j.optBoolean("one"));
        Assert.True(j.optBoolean("t"));
        // A fractional number like 1.5 gives 0 from optInt rather than being truncated to 1.
        Assert.Equal(0, j.optInt("f"));
    }

    [Fact]
    public void JsonReadsNestedArraysBlanksAndEscapedBackslashes()
    {
        // The C# literal becomes JSON text with doubled backslashes, which parses to C:\new\ with
        // a trailing backslash; the spaces around the first colon must be skipped.
        JSONObject j = JSONObject.Parse("{\"a\" : [[1,2],3], \"p\":\"C:\\\\new\\\\\"}");
        Assert.Equal("[[1,2],3]", j.optJSONArray("a").ToString());
        Assert.Equal("C:\\new\\", j.optString("p"));
    }

    [Fact]
    public void BinaryRequestMatchesTheWireFormatAndRoundTrips()
    {
        JSONObject jData = new JSONObject();
        jData.Add("acc_id", 300);
        jData.Add("token", "ab");
        jData.Add("score", 5);
        JSONObject jBody = new JSONObject();
        jBody.Add("target", "Login.rankScore");
        jBody.Add("data", jData);

        byte[] ba = new JSSerializer().serialize(jBody);
        // The expected wire bytes are pinned exactly, so any change to the encoding of types,
        // lengths or key order fails here.
        Assert.Equal("01 0F 4C 6F 67 69 6E 2E 72 61 6E 6B 53 63 6F 72 65 0A 06 61 63 63 5F 69 64 04 82 2C 05 74 6F 6B 65 6E 08 02 61 62 05 73 63 6F 72 65 04 05 00",
            System.BitConverter.ToString(ba).Replace("-", " "));

        JSONObject jRead = new JSDeserializer().deserialize(ba);
        Assert.Equal("Login.rankScore", jRead.optString("target"));
        Assert.Equal(300, jRead.optJSONObject("data").optInt("acc_id"));
        Assert.Equal("ab", jRead.optJSONObject("data").optString("token"));
    }

    [Fact]
    public void BinaryValuesKeepTheirTypes()
    {
        JSONArray jArr = new JSONArray();
        jArr.Add(-1);
        jArr.Add(1 << 29);
        jArr.Add(1.25);
        jArr.Add(null);
        JSONObject jIn = new JSONObject();
        jIn.Add("t", true);
        jIn.Add("f", false);
        jIn.Add("arr", jArr);

        byte[] ba = new JSSerializer().serializeData(jIn);
        Assert.Contains((byte)0x02, ba);
        JSONObject jOut = new JSDeserializer().deserializeData(ba);
        Assert.True(jOut.optBoolean("t"));
        Assert.False(jOut.optBoolean("f"));
        JSONArray jArrOut = jOut.optJSONArray("arr");
        Assert.Equal(-1, jArrOut.optInt(0));
        // 1 << 29 is 536870912, read back through optLong.
        Assert.Equal(1 << 29, jArrOut.optLong(1));
        Assert.Equal(1.25, jArrOut.optDouble(2));
        // A null array entry survives the round trip as a null element, not as a missing one.
        Assert.Null(jArrOut[3]);
    }

    [Fact]
    public void XmlManagerFindsEntriesByIdAndAttribute()
    {
        XMLManager xml = new XMLManager();
        xml.loadXml("t", new TextAsset("<t><e id=\"1\" kind=\"a\"/><e id=\"2\" kind=\"b\"/></t>"));
        Assert.Equal("b", xml.getElementById("t", "2").Attributes["kind"].Value);
        Assert.Equal("1", xml.getElementByAttr("t", "kind", "a").Attributes["id"].Value);
        Assert.Null(xml.getElementById("t", "9"));
        // Asking for a document name that was never loaded throws rather than returning null.
        Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => xml.getElement("nope"));
        // Loading by name alone, with no asset, still registers a document whose root element is
        // named after the name.
        xml.loadXml("obb");
        Assert.Equal("obb", xml.getElement("obb").Name);
    }
}
