/*
 * Checks JsonMapper/JsonData round trips, the setters that write Guid, DateTime and byte values,
 * and URIMap loading from a JSON file.
 */
using System;
using System.IO;
using WelroRa.URIResource;
using Xunit;

namespace Tests
{
    public class JsonTests
    {
        [Fact]
        public void JsonDocumentRoundTrip()
        {
            // The text holds every JSON kind once, and the round trip must keep key order and the
            // compact form exactly.
            string text = "{\"s\":\"text\",\"i\":-1,\"l\":5000000000,\"d\":1.5,\"b\":true,\"f\":false,\"n\":null,\"o\":{\"a\":[1,\"x\",[],{}]}}";
            JsonData doc = JsonMapper.ToObject(text);
            Assert.Equal(text, doc.ToJson());
            // 5000000000 is larger than int.MaxValue, so it is expected to be typed Long.
            Assert.Equal(JsonType.Long, doc["l"].GetJsonType());
            Assert.Equal("text", doc["s"].ToString());
            Assert.Equal("[1,\"x\",[],{}]", doc["o"]["a"].ToString());
            Assert.Equal("x", doc["o"]["a"][1].GetString());
        }

        [Fact]
        public void JsonDataSetMembersWriteGuidDateTimeBytes()
        {
            Guid id = Guid.NewGuid();
            JsonData g = new JsonData(), t = new JsonData(), b = new JsonData();
            g.SetGuid(id);
            t.SetDateTime(new DateTime(2020, 1, 2, 3, 4, 5));
            b.SetBytes(new byte[] { 1, 2, 3 });
            JsonData doc = JsonData.Empty;
            doc["g"] = g;
            doc["t"] = t;
            doc["b"] = b;
            // The Guid is written in its default string form, the DateTime without a zone, and
            // bytes { 1, 2, 3 } as Base64 "AQID".
            Assert.Equal("{\"g\":\"" + id + "\",\"t\":\"2020-01-02T03:04:05\",\"b\":\"AQID\"}", doc.ToJson());
        }

        [Fact]
        public void URIMapConfigFirstEntryWinsAnyCase()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "[{\"name\":\"MapSite\",\"url\":\"first\"},{\"name\":\"mapsite\",\"url\":\"second\"},{\"name\":\"MapOther\",\"url\":\"other\"}]");
            // The file is deleted right after Config, so Config must read it at once.
            URIMap.Instance.Config(file);
            File.Delete(file);
            // Names differing only in case count as one, the first entry wins, and lookups ignore
            // case.
            Assert.True(URIMap.Instance.Contains("MAPSITE"));
            Assert.Equal("first", URIMap.Instance["mApSiTe"]);
            Assert.Equal("other", URIMap.Instance["mapother"]);
            Assert.False(URIMap.Instance.Contains("mapnone"));
        }
    }
}
