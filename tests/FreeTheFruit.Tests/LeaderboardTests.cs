// The leaderboard with Facebook, the terms and the unlock code, from the title screen,
// and the rules they rest on.
using System;
using System.IO;
using System.Text.Json.Nodes;
using FreeTheFruit.Core;
using Xunit;

namespace FreeTheFruit.Tests
{
    /// <summary>
    /// Runs the title screen's leaderboard, terms and unlock code through launched games, and the
    /// file cache directly, all under a HOME folder made for this class.
    /// </summary>
    public class LeaderboardTests
    {
        static readonly string Home = Path.Combine(Path.GetTempPath(), "ftf-home-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The static constructor runs before any test here; HOME set in this process also reaches
        /// each launched game and server, since ProcessStartInfo starts from the current
        /// environment.
        /// </summary>
        static LeaderboardTests()
        {
            // The cache lies beside the Personal folder ($HOME/Documents), here a folder of its own.
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
        }

        [Fact]
        public void FacebookLoginOnTheLeaderboardAddsThePlayersOwnRankBelowTheTopTen()
        {
            using (var run = new GameRun())
            {
                // A first play registers the player, leaving saved server state for the edit below
                // to change.
                run.Play("wait 4");
                run.EditServerState(state =>
                {
                    // Twelve more players, ids 2 to 13, with scores from 980 down to 870, so the
                    // entry for player 1 with 5 points ranks 13th.
                    for (int id = 2; id <= 13; id++)
                    {
                        state["players"].AsArray().Add(new JsonObject { ["id"] = id, ["username"] = "u" + id, ["firstName"] = "Friend" + id });
                        state["entries"].AsArray().Add(new JsonObject { ["Item1"] = id, ["Item2"] = 1000 - id * 10, ["Item3"] = "2026-01-01T00:00:00Z" });
                    }
                    state["entries"].AsArray().Add(new JsonObject { ["Item1"] = 1, ["Item2"] = 5, ["Item3"] = "2026-01-01T00:00:00Z" });
                });

                var log = run.Play("wait 5", "frames 100", "facebook Ann Smith", "tap 251 620", "wait 3", "click customFacebookButton", "wait 3", "views");
                Assert.Contains("POST /api/players/facebook -> 200", log);
                Assert.Contains("GET /api/players/ranking?leaderboard=alltime -> 200", log);
                Assert.Contains("RelativeLayout #facebookLayout gone", log);
                // Ranks 1-10 fill the top ten and 11 never shows; the player's own row follows
                // with rank 13 and the first name from the login.
                Assert.Contains("TextView #rankLabel visible \"10\"", log);
                Assert.DoesNotContain("TextView #rankLabel visible \"11\"", log);
                // Carriage returns are dropped so the two-line match holds with either line
                // ending.
                Assert.Contains("TextView #rankLabel visible \"13\"\n          TextView #nameLabel visible \"Ann\"", log.Replace("\r", ""));
            }
        }

        [Fact]
        public void TermsOpenFromTheTitleWithTheirLinksAndBackClosesThem()
        {
            using (var run = new GameRun())
            {
                var log = run.Play("wait 5", "frames 100", "tap 110 46", "frames 5", "click privacyButton", "back", "frames 5", "views");
                Assert.Contains("JumpToScreen: Terms", log);
                Assert.Contains("StartActivity: android.intent.action.VIEW http://freethefruit.zestydrinks.example/privacy-policy.html", log);
                // Only the dump from the last views command is searched, so content shown earlier
                // in the log doesn't count.
                Assert.DoesNotContain("#contentLabel", log.Substring(log.LastIndexOf("> views")));
            }
        }

        [Fact]
        public void TheCodeButtonOpensTheFormWhereAValidCodeUnlocksARewardAndClosesTheGateAcrossARestart()
        {
            using (var run = new GameRun())
            {
                // The valid code is typed in lower case, yet the disabled field must show it as
                // stored in UnlockCodeValues.
                var log = run.Play("wait 5", "frames 100", "tap 174 46", "frames 5", "type codeField nope", "views",
                    "type codeField " + UnlockCodeViewModel.UnlockCodeValues[3].ToLower(), "views");
                Assert.Contains("JumpToScreen: UnlockCode", log);
                Assert.Contains(AppContent.UnlockCodeInvalid, log);
                // The accepted code is saved to the cache under unlockcodes, which the second play
                // reads back.
                Assert.Contains("SaveCacheData: unlockcodes", log);
                Assert.Contains("EditText #codeField visible disabled \"" + UnlockCodeViewModel.UnlockCodeValues[3] + "\"", log);
                // The code outlives a restart, and the gate with it.
                Assert.Contains("You can only enter a Zesty", run.Play("wait 5", "frames 100", "tap 174 46", "frames 5", "views"));
            }
        }

        [Fact]
        public void TheFileCacheKeepsValuesUnderHashedNamesUntilTheyExpire()
        {
            var directory = new CacheDirectoryManager();
            var cache = new FileCacheDataProvider(directory);
            // One key expires in two minutes, and the other expired a second ago.
            cache.Set("alltime", new[] { 3, 4 }, DateTime.Now.AddMinutes(2));
            cache.Set("lastweek", 7, DateTime.Now.AddSeconds(-1));
            Assert.Equal(new[] { 3, 4 }, cache.Get<int[]>("alltime"));
            Assert.True(directory.CacheFileExists("alltime", out var path));
            // Files go under $HOME/Library/Caches, beside Documents in the test HOME, and their
            // names don't contain the key.
            Assert.StartsWith(Path.GetFullPath(Path.Combine(Home, "Library", "Caches")), Path.GetFullPath(path));
            Assert.DoesNotContain("alltime", Path.GetFileName(path));

            // An expired entry still counts as present until it is read; the read returns the
            // default, 0, and removes it.
            Assert.True(cache.HasKey("lastweek"));
            Assert.Equal(0, cache.Get<int>("lastweek"));
            Assert.False(cache.HasKey("lastweek"));

            // After Purge even the unexpired key reads as null.
            directory.Purge();
            Assert.Null(cache.Get<int[]>("alltime"));
        }
    }
}
