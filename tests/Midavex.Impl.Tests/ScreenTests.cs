/*
 * Checks the start flow with one notice in the infodesk data. Start must show a screen holding the
 * notice text and an OK button. The start callback fires only after OK is pressed, and the
 * screen's MidaVex_StartUI object is gone afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Midavex.Impl.Tests
{
    public class ScreenTests
    {
        public ScreenTests() { ImplTestHost.Init(); }

        [Fact]
        public void UnityStart_ShowsTheNoticesInTheStartUI_AndGoesOnWhenOkIsPressed()
        {
            ImplTestHost.Infodesk["notices"] = new[]
            {
                new Dictionary<string, object> { { "noticeId", "n1" }, { "msg", "Maintenance at 10:00" }, { "link", "https://example.test/n1" }, { "displayRule", "always" } },
            };
            try
            {
                NZResult result = null;
                Midavex.Impl.Unity.KGSession.Start((r, authorized) => result = r);
                Assert.True(ImplTestHost.Frames(() => StandInGUI.Controls.Any(c => c.kind == "button" && c.text == "OK")));
                Assert.Contains(StandInGUI.Controls, c => c.kind == "label" && c.text.Contains("Maintenance at 10:00"));
                // The condition is never true, so this only runs frames up to the limit of 100,
                // which gives an early callback the chance to show.
                ImplTestHost.Frames(() => false, 100);
                Assert.Null(result);                    // auto-login waits for the notices to be closed

                StandInGUI.Press("OK");
                Assert.True(ImplTestHost.Frames(() => result != null));
                Assert.Equal(200, result.code);
                Assert.Null(GameObject.Find("MidaVex_StartUI"));
            }
            finally
            {
                // ImplTestHost.Infodesk is reached through the type, so it is static; without this
                // reset the notice would stay for the tests that run later.
                ImplTestHost.Infodesk["notices"] = new object[0];
            }
        }
    }
}
