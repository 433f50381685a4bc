// The rules the boss battle and the unlock-code rewards rest on, through the game's own classes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using FreeTheFruit.Core;
using Xunit;

namespace FreeTheFruit.Tests
{
    public class BossTests
    {
        [Fact]
        public void EveryBossBattleIsAHealthLimitWithSkullsThatOnlyTheBossRoundSpawns()
        {
            var stages = new StagesData();
            stages.Restart();
            // Restart starts at stage1 and each LevelUp moves on one stage; the sixth sets
            // IsGameComplete with stage6 still current, so all six stages are checked before the
            // loop ends.
            while (!stages.IsGameComplete)
            {
                var boss = stages.CurrentStage.BossBattleRules;
                Assert.Equal(LimitType.Health, boss.LimitType);
                Assert.Equal(ScoringMode.AnyTiles, boss.ScoringMode);
                Assert.True(boss.IsTileFromEnemySet(TileType.Skull));
                // Skulls belong to the boss round only, so round one's enemy set must not hold
                // them.
                Assert.False(stages.CurrentStage.Round1Rules.IsTileFromEnemySet(TileType.Skull));
                Assert.Equal(MangoManActionType.SpawnRogue, boss.GetMangoManAction());
                // The damage must be strictly between 0 and the health limit, so no single timed
                // attack ends a battle on its own.
                Assert.True(boss.TimedAttackDamage > 0 && boss.TimedAttackDamage < boss.LimitValue);
                stages.LevelUp();
            }
        }

        [Fact]
        public void AWonBossBattleOpensTheNextStageAndTheLastOneCompletesTheGame()
        {
            var stages = new StagesData();
            stages.Restart();
            Assert.Equal("stage1", stages.CurrentStage.ID);
            stages.LevelUp();
            Assert.Equal("stage2", stages.CurrentStage.ID);
            Assert.Equal("stage1", stages.CompletedStages[0].ID);
            // LevelUps two to five reach stage6 with the game still on; the sixth completes it,
            // leaving stage6 current and six stages completed.
            for (int i = 0; i < 4; i++) stages.LevelUp();
            Assert.False(stages.IsGameComplete);
            stages.LevelUp();
            Assert.True(stages.IsGameComplete);
            Assert.Equal("stage6", stages.CurrentStage.ID);
            Assert.Equal(6, stages.CompletedStages.Count);
        }

        [Fact]
        public void AnUnlockedRewardIsPendingUntilARoundActivatesItAndCodesAreTimeGated()
        {
            var codes = new UnlockCodeViewModel(new MemoryCache());
            string message;
            Assert.False(codes.Unlock("NOTACODE", out message));
            Assert.False(codes.HasUnlockCode);
            // Entered lower-cased, the first code is still accepted, and its reward is one of the
            // two normal kinds.
            Assert.True(codes.Unlock(UnlockCodeViewModel.UnlockCodeValues[0].ToLower(), out message));
            Assert.Contains(codes.Current.Code, new[] { UnlockCodes.Supernovas, UnlockCodes.DoubleFruit });
            // A second code entered straight after is refused.
            Assert.False(codes.Unlock(UnlockCodeViewModel.UnlockCodeValues[1], out message));
            // Activated clears the pending reward and marks the stored code as activated.
            codes.Activated();
            Assert.False(codes.HasUnlockCode);
            Assert.True(codes.UnlockedCodes[0].IsActivated);
        }

        [Fact]
        public void ASeededPlayerWinsRoundOneMeetsTheBossAndItsTimedAttacksWinTheBattle()
        {
            using (var run = new GameRun())
            {
                run.Play("wait 5");
                // Saved progress: 100 rescued fruit (so Play opens the map) and both tutorials done.
                run.SaveRescuedFruit(100, "user.tutorialcomplete.round1", "user.tutorialcomplete.boss");

                using (var game = new LiveGame(run))
                {
                    // 187 620 is the Play tap, the same one the loop repeats after a lost round.
                    game.Do("wait 5", "frames 60", "tap 187 620", "frames 600");
                    // Round one is a random board: swipe the best match seen until the boss round
                    // starts; a lost round goes home from its summary and is played again.
                    for (int i = 0; i < 100 && !game.Log.ToString().Contains("ec=start_game_stage1_boss"); i++)
                    {
                        // Each pass reads the scene. A summary means round one was lost, so its
                        // button goes home and Play is tapped again; otherwise the best swipe is
                        // made, or 60 frames pass while tiles still move. The loop ends at the
                        // analytics event that starts stage1's boss round, or after 100 passes.
                        var scene = game.Do("scene");
                        if (scene.Contains("\"GameSummaryScene\""))
                            game.Do("tap 187 615", "wait 3", "frames 60", "tap 187 620", "frames 600");
                        else
                            game.Do(BestSwipe(scene) ?? "frames 60", "frames 240");
                    }
                    var boss = game.Do("frames 200", "scene");
                    // BossIntroScene plays its music before the boss round starts.
                    Assert.Contains("play BOOST_FTF_MUS_DramaticBossScreen_opt2", game.Log.ToString());
                    Assert.Contains("ImageDisplayObject \"HealthBarBGPlayer\"", boss);
                    Assert.Contains("ImageDisplayObject \"HealthBarBGEnemy\"", boss);
                    Assert.Contains("ImageDisplayObject \"attackTimer\"", boss);
                    Assert.Contains("ImageDisplayObject \"TileSkull\"", boss);
                    // Left alone, the boss's timed attacks (2 every 240 frames) take the shield and health.
                    var fight = game.Do("frames 3600", "scene");
                    Assert.Contains("play BOOST_FTF_SFX_BossSecurity_Hit", fight);
                    Assert.Contains("ec=end_game_fail_stage1_boss ea=HealthRemaining el=0", fight);
                    Assert.Contains("DisplayObject \"BossFailScene\"", fight);
                    Assert.Contains("label=Brisbane", fight);
                    // With no extra life the fail scene's button goes home.
                    Assert.Contains("JumpToScreen: Home", game.Do("tap 187 615", "frames 30"));
                    Assert.DoesNotContain("Unhandled exception", game.Log.ToString());
                }
            }
        }

        [Fact]
        public void AfterTwoNormalRewardsTheNextCodeUnlocksAGoldOneOnceTheDayHasPassed()
        {
            var cache = new MemoryCache();
            // 25 hours back puts the newest code past the one-day gate, which counts from the
            // newest unlock.
            var dayAgo = DateTime.UtcNow.AddHours(-25);
            cache.Set("unlockcodes", new List<UnlockCode>
            {
                new UnlockCode { Code = UnlockCodes.Supernovas, CodeType = UnlockCodeTypes.Normal, Unlocked = dayAgo.AddDays(-1), IsActivated = true },
                new UnlockCode { Code = UnlockCodes.DoubleFruit, CodeType = UnlockCodeTypes.Normal, Unlocked = dayAgo, IsActivated = true },
            }, DateTime.MaxValue);
            var codes = new UnlockCodeViewModel(cache);
            // Init loads the two codes from the cache; both are activated, so nothing is pending.
            codes.Init();
            Assert.False(codes.HasUnlockCode);
            string message;
            // With two normal rewards held, the third is a gold kind, and Unlock writes the list
            // of three back to the cache.
            Assert.True(codes.Unlock(UnlockCodeViewModel.UnlockCodeValues[2], out message));
            Assert.Contains(codes.Current.Code, new[] { UnlockCodes.FruitShower, UnlockCodes.ExtraLife });
            Assert.Equal(3, cache.Get<List<UnlockCode>>("unlockcodes").Count);
            // The gate now counts from this new code, so another is refused at once.
            Assert.False(codes.CanUnlockAnotherCode(out message));
        }

        [Theory]
        [InlineData(new[] { UnlockCodes.Supernovas, UnlockCodes.DoubleFruit, UnlockCodes.FruitShower }, UnlockCodes.ExtraLife)]
        [InlineData(new[] { UnlockCodes.Supernovas, UnlockCodes.DoubleFruit, UnlockCodes.DoubleFruit, UnlockCodes.FruitShower, UnlockCodes.ExtraLife }, UnlockCodes.Supernovas)]
        [InlineData(new[] { UnlockCodes.Supernovas, UnlockCodes.Supernovas, UnlockCodes.DoubleFruit, UnlockCodes.FruitShower, UnlockCodes.ExtraLife }, UnlockCodes.DoubleFruit)]
        [InlineData(new[] { UnlockCodes.Supernovas, UnlockCodes.Supernovas, UnlockCodes.DoubleFruit, UnlockCodes.DoubleFruit, UnlockCodes.FruitShower, UnlockCodes.ExtraLife, UnlockCodes.FruitShower }, UnlockCodes.ExtraMoves)]
        public void AfterTheGateARewardKeepsEachKindsShare(UnlockCodes[] history, UnlockCodes expected)
        {
            var codes = new UnlockCodeViewModel(new MemoryCache());
            foreach (var code in history)
                codes.UnlockedCodes.Add(new UnlockCode { Code = code, CodeType = code.CodeType(), Unlocked = DateTime.UtcNow.AddDays(-2), IsActivated = true });
            string message;
            Assert.True(codes.Unlock(UnlockCodeViewModel.UnlockCodeValues[0], out message));
            Assert.Equal(expected, codes.Current.Code);
        }

        [Fact]
        public void TheGateCountsFromTheNewestCode()
        {
            var codes = new UnlockCodeViewModel(new MemoryCache());
            codes.UnlockedCodes.Add(new UnlockCode { Code = UnlockCodes.Supernovas, Unlocked = DateTime.UtcNow.AddDays(-3) });
            codes.UnlockedCodes.Add(new UnlockCode { Code = UnlockCodes.DoubleFruit, Unlocked = DateTime.UtcNow.AddHours(-1) });
            string message;
            // The newest code is an hour old and the older one does not count. The wait left reads
            // 22:59 and some seconds: 24 hours less that hour, less the seconds the test has
            // taken.
            Assert.False(codes.CanUnlockAnotherCode(out message));
            Assert.Contains("22:59:", message);
        }

        /// <summary>The best swap on the shown board, as a swipe: the most tiles lined up, the round's
        /// target fruit counting ten times each; null while the board is not all in place.</summary>
        static string BestSwipe(string scene)
        {
            var lines = scene.Split('\n');
            var board = new Dictionary<(int X, int Y), string>();
            float ox = 0, oy = 0;
            // The bounds leave room to read each tile line's neighbour on both sides.
            for (int i = 1; i < lines.Length - 1; i++)
            {
                var m = Regex.Match(lines[i], @"DisplayObject ""Tile"" pos=\((-?[\d.]+),(-?[\d.]+)\)");
                if (!m.Success) continue;
                if (board.Count == 0)
                {
                    // The line before the first tile gives the board origin, which is added back
                    // when the swipe is built.
                    var o = Regex.Match(lines[i - 1], @"pos=\((-?[\d.]+),(-?[\d.]+)\)");
                    ox = float.Parse(o.Groups[1].Value, CultureInfo.InvariantCulture);
                    oy = float.Parse(o.Groups[2].Value, CultureInfo.InvariantCulture);
                }
                float x = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), y = float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                // Only tiles exactly on the 54-unit grid count, so a tile still moving is left out
                // and the size check below fails. For example, pos (108, 162) becomes cell (2, 3),
                // and its type is the first quoted word on the next line.
                if (x % 54 == 0 && y % 54 == 0) board[((int)x / 54, (int)y / 54)] = Regex.Match(lines[i + 1], "\"(\\w+)\"").Groups[1].Value;
            }
            if (board.Count < GameScene.COLUMNS * GameScene.ROWS) return null;
            // The target is the round icon's label prefixed with Fruit, which is compared with the
            // tile type names.
            var target = "Fruit" + Regex.Match(scene, @"""icon"" .*label=(\w+)").Groups[1].Value;
            string best = null;
            int bestScore = 0;
            foreach (var a in board.Keys.ToList())
            {
                // Pairing each cell with its right and lower neighbour tries every adjacent pair
                // once.
                foreach (var b in new[] { (X: a.X + 1, a.Y), (a.X, Y: a.Y + 1) })
                {
                    if (!board.ContainsKey(b)) continue;
                    var swapped = new Dictionary<(int X, int Y), string>(board) { [a] = board[b], [b] = board[a] };
                    int score = 0;
                    foreach (var c in new[] { a, b })
                    {
                        foreach (var (dx, dy) in new[] { (1, 0), (0, 1) })
                        {
                            int run = 1;
                            // A run grows both ways from the swapped cell until a different tile
                            // or the edge, where GetValueOrDefault gives null. A run of 3 or more
                            // scores its length, times 10 for target fruit, so three targets (30)
                            // beat five others (5).
                            for (int k = 1; swapped.GetValueOrDefault((c.X + dx * k, c.Y + dy * k)) == swapped[c]; k++) run++;
                            for (int k = 1; swapped.GetValueOrDefault((c.X - dx * k, c.Y - dy * k)) == swapped[c]; k++) run++;
                            if (run >= 3) score += run * (swapped[c] == target ? 10 : 1);
                        }
                    }
                    // Ties keep the first swap found; with no run of 3 anywhere, best stays null
                    // and the caller waits.
                    if (score > bestScore)
                    {
                        bestScore = score;
                        // Cells go back to scene positions, origin plus 54 per cell, printed with
                        // an invariant decimal point.
                        best = FormattableString.Invariant($"swipe {ox + a.X * 54} {oy + a.Y * 54} {ox + b.X * 54} {oy + b.Y * 54}");
                    }
                }
            }
            return best;
        }

        /// <summary>The game of a GameRun, typed to a batch at a time so a test can read the board before it moves.</summary>
        sealed class LiveGame : IDisposable
        {
            readonly Process game;
            /// <summary>
            /// Output and error lines share one queue, which Do takes from in order.
            /// </summary>
            readonly BlockingCollection<string> lines = new BlockingCollection<string>();
            public readonly StringBuilder Log = new StringBuilder();
            int batch;

            public LiveGame(GameRun run)
            {
                game = Process.Start(run.Game());
                game.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
                game.ErrorDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
                game.BeginOutputReadLine();
                game.BeginErrorReadLine();
            }

            /// <summary>Types the commands and returns what they printed.</summary>
            public string Do(params string[] commands)
            {
                // The numbered marker closes the batch: reading stops at its echo, leaving later
                // lines queued for the next Do, or when no line comes for 120 seconds.
                var end = "frames 0 #" + ++batch;
                game.StandardInput.Write(string.Join("\n", commands) + "\n" + end + "\n");
                game.StandardInput.Flush();
                var output = new StringBuilder();
                while (lines.TryTake(out var line, 120000) && line != "> " + end) output.AppendLine(line);
                Log.Append(output);
                return output.ToString();
            }

            public void Dispose()
            {
                game.StandardInput.Write("quit\n");
                game.StandardInput.Close();
                // After 10 seconds without an exit, the game and every process it started are
                // killed.
                if (!game.WaitForExit(10000)) game.Kill(true);
            }
        }
    }
}
