/*
 * A first start registers a player and reaches the title, and a second start with the same data
 * folder checks the saved player's status instead of registering again.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace FreeTheFruit.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartRegistersAndShowsTitleThenSecondStartLogsIn()
        {
            using (var run = new GameRun())
            {
                // The app goes to the background and back while the splash shows.
                var first = run.Play("pause", "resume", "wait 6", "scene");
                // A single OnCreate shows that the pause and resume during the splash did not
                // create the activity again.
                Assert.Single(Regex.Matches(first, "MainActivity: OnCreate"));
                Assert.Contains("TitleScene", first);
                Assert.Contains("btn_play", first);
                Assert.Contains("POST /api/players -> 200", first);
                var second = run.Play("wait 6");
                Assert.Contains("/api/players/status -> 200", second);
                Assert.DoesNotContain("POST /api/players -> 200", second);
            }
        }
    }
}
