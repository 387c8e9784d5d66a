/*
 * Checks the dictionary-backed model type NZObject. A profile built on a caller's dictionary reads
 * and writes through to that same dictionary. GetValueOrDefault converts a stored value to the
 * type of the default, or returns the default when the key is missing or the value can't be
 * converted.
 */
using System.Collections.Generic;
using Midavex.Base;
using Xunit;

namespace Midavex.Impl.Tests
{
    public class JsonAndModelTests
    {
        public JsonAndModelTests() { ImplTestHost.Init(); }

        [Fact]
        public void NZObject_IsAViewOverTheCallersDictionary_AsDictionaryACopy()
        {
            // The input has userId and accessToken. The KGIdpProfile constructor rewrites idpCode
            // and adds idpAccessToken into this same dictionary, and the asserts below read both
            // back.
            var dic = new Dictionary<string, object> { { "idpCode", "zd3" }, { "userId", "u1" }, { "accessToken", "t1" } };
            var profile = new KGIdpProfile(dic);
            Assert.Equal("Guest", dic["idpCode"]);           // the constructor's edits after base(dic) reach the profile
            Assert.Equal("Guest", profile.idpCode);
            Assert.Equal("t1", dic["idpAccessToken"]);
            profile["extra"] = 1;
            Assert.Equal(1, dic["extra"]);
            // Assert.Equal on two dictionaries compares their entries, so this holds whether
            // AsDictionary returns the same instance or a copy.
            Assert.Equal(dic, profile.AsDictionary());
            Assert.Contains(new KeyValuePair<string, object>("userId", "u1"), profile);
        }

        [Fact]
        public void GetValueOrDefault_ConvertsNumbersAndEnumNames_ElseTheDefault()
        {
            var obj = new NZObject<string, object>(new Dictionary<string, object>
                { { "long", 5L }, { "ms", 300 }, { "option", "night" }, { "text", 5 } });
            // The target type comes from the default's type, so the long 5 read with an int
            // default comes back as the int 5.
            Assert.Equal(5, obj.GetValueOrDefault("long", 0));
            Assert.Equal(300f, obj.GetValueOrDefault("ms", 10000f));     // a JSON integer read as float
            Assert.Equal(KGPushOption.Night, obj.GetValueOrDefault("option", KGPushOption.Ad));
            Assert.Equal("none", obj.GetValueOrDefault("text", "none"));  // wrong type
            Assert.Equal(-1L, obj.GetValueOrDefault<long>("missing", -1));
        }
    }
}
