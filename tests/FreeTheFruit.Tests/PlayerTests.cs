/*
 * Checks player start-up through launched games, plus the Api helpers called directly: an old app
 * version under a comma-decimal locale gets the update alert, a token the server has dropped leads
 * to a fresh login, tampered saved values lead to a new player, and a missing server still leaves
 * the title usable.
 */
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using FreeTheFruit.Core;
using Xunit;

namespace FreeTheFruit.Tests
{
    public class PlayerTests
    {
        [Fact]
        public void RejectedTokenLogsInAgainAndOldVersionShowsTheUpdateAlert()
        {
            // Version 1.0 on a device whose locale writes decimals with a comma.
            using (var run = new GameRun(minVersion: "2.0") { Locale = "de_DE.UTF-8" })
            {
                var first = run.Play("wait 5", "click button1");
                Assert.Contains("[Android] Alert: Fresh is best!", first);
                Assert.Contains("StartActivity: android.intent.action.VIEW market://", first);
                // Emptying the server's tokens makes the saved token fail, so the next start must
                // log in again rather than register anew.
                run.EditServerState(state => state["tokens"] = new JsonObject());
                var second = run.Play("wait 5");
                Assert.Contains("/api/players/status -> 401", second);
                Assert.Contains("POST /api/players/login -> 200", second);
                Assert.DoesNotContain("POST /api/players -> 200", second);
            }
        }

        [Fact]
        public void SavedValuesThatNoLongerMatchTheirHashAreClearedForANewPlayerWhoOutlivesARestart()
        {
            using (var run = new GameRun())
            {
                run.Play("wait 5");
                // The fruit count is saved but its hash is not, as when a write is cut short.
                var file = Path.Combine(run.DataFolder, "settings.json");
                var settings = JsonNode.Parse(File.ReadAllText(file));
                settings["user.fruitblended"] = "500";
                File.WriteAllText(file, settings.ToJsonString());
                // The mismatch clears the saved player, so the next start registers a new one.
                Assert.Contains("POST /api/players -> 200", run.Play("wait 5"));
                // A third start must log that new player in without registering again.
                var third = run.Play("wait 5");
                Assert.Contains("/api/players/status -> 200", third);
                Assert.DoesNotContain("POST /api/players -> 200", third);
            }
        }

        [Fact]
        public void WithoutTheServerTheFailedCallsAreTrackedAndTheTitleStillShows()
        {
            // No server is started, so every call to the chosen port fails.
            using (var run = new GameRun(withServer: false))
            {
                // Blend asks for the campaign, and its connection alert is closed with back.
                var log = run.Play("wait 5", "frames 100", "tap 374 620", "wait 2", "back", "frames 100", "scene");
                Assert.Contains("Call failed", log);
                Assert.Contains("Alert: Connection error", log);
                // The play button must still be laid out and visible after the alert is closed.
                Assert.Contains("\"btn_play\" pos=(0,0) size=(64x64) visible=True", log);
                Assert.DoesNotContain("Unhandled exception", log);
            }
        }

        [Fact]
        public async Task ApiBuildsUrlsUnderTheBaseAndReadsOnlyJsonBodies()
        {
            Api.Configure("http", "127.0.0.1", 5080);
            Assert.Equal("http://127.0.0.1:5080/api/players/ranking", Api.Url("players/ranking").ToString());
            // An empty body, a JSON array and an HTML error page must each read as null instead of
            // throwing.
            foreach (var empty in new[] { "", "[]", "<html><body>502</body></html>" })
                Assert.Null(await new HttpResponseMessage { Content = new StringContent(empty) }.DeserializeJson<Player>());
            var player = await new HttpResponseMessage { Content = new StringContent("{\"id\":7,\"username\":\"ann\"}") }.DeserializeJson<Player>();
            Assert.Equal(7, player.id);
        }
    }
}
