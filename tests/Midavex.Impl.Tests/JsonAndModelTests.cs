using System.Collections.Generic;
using Midavex.Base;
using Xunit;

namespace Midavex.Impl.Tests
{
    public class JsonAndModelTests
    {
        public JsonAndModelTests() { ImplTestHost.Init(); }

        [Fact]
        public void JsonReader_GivesTheTypesJsonFxGives()
        {
            var dic = KGJson.JsonToObject<Dictionary<string, object>>(
                "{\"i\":7,\"l\":5000000000,\"d\":1.5,\"b\":true,\"s\":\"2024-01-01T00:00:00Z\",\"n\":null,\"o\":{\"k\":\"v\"}," +
                "\"ints\":[1,2],\"objs\":[{\"a\":1},{\"b\":2}],\"mixed\":[1,\"a\"],\"empty\":[]}");
            Assert.IsType<int>(dic["i"]);
            Assert.IsType<long>(dic["l"]);
            Assert.IsType<double>(dic["d"]);
            Assert.IsType<bool>(dic["b"]);
            Assert.IsType<string>(dic["s"]);
            Assert.Null(dic["n"]);
            Assert.Equal("v", ((Dictionary<string, object>)dic["o"])["k"]);
            Assert.IsType<int[]>(dic["ints"]);
            Assert.Equal(2, ((Dictionary<string, object>[])dic["objs"]).Length);
            Assert.IsType<object[]>(dic["mixed"]);
            Assert.IsType<object[]>(dic["empty"]);

            Assert.Equal(new List<object> { "a", 1 }, KGJson.JsonToObject<List<object>>("[\"a\",1]"));
            Assert.Equal("x", KGJson.JsonToObject<Dictionary<string, string>>("{\"t\":\"x\"}")["t"]);
        }

        [Fact]
        public void JsonWriter_WritesEnumsByName_AndPrettyPrintsOnRequest()
        {
            var value = new Dictionary<string, object> { { "option", KGPushOption.Night }, { "list", new[] { 1, 2 } }, { "n", null } };
            Assert.Equal("{\"option\":\"Night\",\"list\":[1,2],\"n\":null}", KGJson.ObjectToJson(value));
            Assert.Contains("\n", KGJson.ObjectToJson(value, true));
        }

        [Fact]
        public void NZObject_IsAViewOverTheCallersDictionary_AsDictionaryACopy()
        {
            var dic = new Dictionary<string, object> { { "idpCode", "zd3" }, { "userId", "u1" }, { "accessToken", "t1" } };
            var profile = new KGIdpProfile(dic);
            Assert.Equal("Guest", dic["idpCode"]);           // the constructor's edits after base(dic) reach the profile
            Assert.Equal("Guest", profile.idpCode);
            Assert.Equal("t1", dic["idpAccessToken"]);
            profile["extra"] = 1;
            Assert.Equal(1, dic["extra"]);
            Assert.Equal(dic, profile.AsDictionary());
            Assert.Contains(new KeyValuePair<string, object>("userId", "u1"), profile);
        }

        [Fact]
        public void GetValueOrDefault_ConvertsNumbersAndEnumNames_ElseTheDefault()
        {
            var obj = new NZObject<string, object>(new Dictionary<string, object>
                { { "long", 5L }, { "ms", 300 }, { "option", "night" }, { "text", 5 } });
            Assert.Equal(5, obj.GetValueOrDefault("long", 0));
            Assert.Equal(300f, obj.GetValueOrDefault("ms", 10000f));     // a JSON integer read as float
            Assert.Equal(KGPushOption.Night, obj.GetValueOrDefault("option", KGPushOption.Ad));
            Assert.Equal("none", obj.GetValueOrDefault("text", "none"));  // wrong type
            Assert.Equal(-1L, obj.GetValueOrDefault<long>("missing", -1));
        }
    }
}
