// A campaign round with its walkthrough and pause, and the match, move and round rules it
// rests on, through the game's own classes.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using FreeTheFruit.Core;
using Xunit;

namespace FreeTheFruit.Tests
{
    /// <summary>
    /// Tests at two levels: a launched game driven by typed commands through GameRun, whose one
    /// combined log is searched step by step, and the Core match, move and stage classes run
    /// directly on boards built by Board.
    /// </summary>
    public class CampaignTests
    {
        [Fact]
        public void FirstPlayRunsComicMapAndWalkthroughIntoARoundThatPausesAndResumes()
        {
            // Each string is one command line for the game: wait and frames let time pass, tap and
            // swipe give screen points, and scene and views print a dump that later checks find
            // after the echoed "> scene" or "> views".
            var commands = new List<string> { "wait 5", "frames 120", "tap 187 620", "frames 400",
                "tap 328 620", "frames 200", "tap 328 620", "frames 300",
                // Walkthrough: three taps, a swap that makes no match, then the Round1_Match3 swap.
                "tap 187 200", "frames 100", "tap 187 200", "frames 100", "tap 187 200", "frames 100",
                "swipe 101 359 155 359", "frames 60", "swipe 209 359 209 413", "frames 200", "scene",
                "tap 187 200", "frames 100", "swipe 182 332 182 386", "frames 200",
                "swipe 182 386 236 386", "frames 200", "tap 187 200", "frames 700",
                // The round: pause, back resumes, then every sideways swap on its 6x7 board at (20,271).
                "tap 329 46", "frames 30", "views", "back", "frames 30", "views" };
            // Seven rows of five pairs make 35 swipes, each from a cell to its right neighbour 54
            // points away; row 0, column 0 gives "swipe 20 271 74 271", and column 4 ends at 290,
            // the sixth column's point.
            for (int row = 0; row < 7; row++)
                for (int col = 0; col < 5; col++)
                    commands.AddRange(new[] { $"swipe {20 + col * 54} {271 + row * 54} {74 + col * 54} {271 + row * 54}", "frames 40" });
            // The moves counter is read from this last scene dump.
            commands.Add("scene");
            // Disposing the run kills the server and deletes its data folder, even when an
            // assertion fails.
            using (var run = new GameRun())
            {
                var log = run.Play(commands.ToArray());
                Assert.Contains("JumpToScreen: ComicIntro", log);
                Assert.Contains("JumpToScreen: LevelIntro", log);
                // Each After keeps only what follows the first hit of its marker, so every later
                // check sees only what came after that step, and a missing marker fails the test
                // there.
                var walkthrough = After(log, "JumpToScreen: Round1Walkthrough");
                Assert.Contains("Game_SwipeError", walkthrough);
                // The first scene command comes after the Round1_Match3 swap, so this dump shows
                // the board just after the walkthrough's match.
                var matched = After(walkthrough, "> scene");
                Assert.Contains("label=Round1_GreatJob", matched);
                // The target counter reads "3/9": digit frames 1-9 are 1-9, 10 is 0 and 11 the slash.
                Assert.Equal("3 11 9", Digits(matched, "DigitViewRouter"));
                var round = After(walkthrough, "ec=start_game_stage1_round1 ea=LimitType el=Moves");
                // The views dump after the pause tap must list the play button, and the dump after
                // back must not, up to the first swipe.
                var paused = After(round, "> views");
                Assert.Contains("#playButton", paused.Substring(0, paused.IndexOf("> back")));
                var resumed = After(paused, "> views");
                Assert.DoesNotContain("#playButton", resumed.Substring(0, resumed.IndexOf("> swipe")));
                // At least one of the 35 swaps must make a three- or four-tile match, logged under
                // one of these names.
                Assert.Matches("Game_(3Combo_3A|4Combo_opt1)", resumed);
                // Each match spends one of the 10 moves (digits "1 10"), unless the moves already ended the round.
                var limit = Digits(After(resumed, "> scene"), "DigitViewPlump");
                // A single frame of 1-9, or 10 for zero, means at least one move was spent; the
                // untouched "1 10" fails unless the log shows the round already ended by game over
                // or reaching the target.
                Assert.True(Regex.IsMatch(limit, "^([1-9]|10)$") || Regex.IsMatch(resumed, "GameScene: --- (Game over|Target reached)"), limit);
                Assert.DoesNotContain("Unhandled exception", log);
            }
        }

        [Fact]
        public void ARunOfThreeOfOneKindMatchesButTwoEmptyOrAnvilTilesDoNot()
        {
            // Row 0 holds the apple run at x 0-2; the run of none tiles in row 2 and the anvil run
            // in row 3 must not count.
            var tiles = Board("AAAS", "OBWS", "NNNW", "VVVO");
            var tester = new MatchTester(tiles, false);
            Assert.True(tester.MatchesFound);
            Assert.Equal(new[] { "0,0", "1,0", "2,0" }, Matched(tiles));
            // Without flagging (the move test's way) the run is still found but no tile changes.
            tiles = Board("AAAS", "OBWS");
            Assert.True(new MatchTester(tiles, false, false).MatchesFound);
            Assert.Empty(Matched(tiles));
            // Two apples before a blueberry, two strawberries in the last column and a run of none
            // tiles give no match.
            Assert.False(new MatchTester(Board("AABS", "OBWS", "NNNO"), true).MatchesFound);
        }

        [Fact]
        public void AMovedTileMakingFourBecomesALinePowerUpAndACrossingTileACrossPowerUp()
        {
            // Row 1 holds four apples; tiles[2][1] is passed as the moved tile, so it becomes the
            // power-up and the other three are only matched.
            var tiles = Board("OBOB", "AAAA", "BOBO");
            new MatchTester(tiles, true, true, tiles[2][1]);
            Assert.Equal(TileState.NewRowPowerUp, tiles[2][1].State);
            Assert.Equal(new[] { "0,1", "1,1", "3,1" }, Matched(tiles));
            // Column 1 holds four apples from top to bottom, so the moved tile at (1,0) gets the
            // column kind.
            tiles = Board("BA", "OA", "BA", "OA");
            new MatchTester(tiles, true, true, tiles[1][0]);
            Assert.Equal(TileState.NewColumnPowerUp, tiles[1][0].State);
            // Row 1 and column 1 each hold three apples crossing at (1,1); with no moved tile
            // given, that crossing tile becomes one of the two cross kinds.
            tiles = Board("BAO", "AAA", "OAB");
            new MatchTester(tiles, true);
            Assert.Contains(tiles[1][1].State, new[] { TileState.NewCrossPowerUp, TileState.NewXCrossPowerUp });
        }

        [Fact]
        public void ARowPowerUpCaughtInAMatchClearsItsWholeRow()
        {
            var tiles = Board("OAAAB", "BOBOA");
            // Only the state changes, so the tile is still an apple and joins the run at x 1-3;
            // its firing also takes the orange at x 0 and the blueberry at x 4, while row 1 stays
            // as it was.
            tiles[2][0].State = TileState.RowPowerUp;
            var tester = new MatchTester(tiles, true);
            Assert.True(tester.HasTriggeredPowerUps);
            Assert.Equal(new[] { "0,0", "1,0", "2,0", "3,0", "4,0" }, Matched(tiles));
        }

        [Fact]
        public void MoveTesterFindsTheSwapsLeftLeavesTheBoardAsItWasAndOffersSkullsLast()
        {
            // Swapping the blueberry at (1,0) with the apple below it makes three apples in row 0,
            // so either tile may be offered.
            var tiles = Board("ABA", "BAB", "OOB");
            // The tiles in column-major order as they stand, compared afterwards to show each
            // trial swap was put back.
            var before = tiles.SelectMany(c => c).ToList();
            var moves = new MoveTester(tiles);
            Assert.True(moves.IsMovePossible);
            Assert.False(moves.IsOnlyEnemyMovePossible);
            Assert.Contains(moves.GetAMoveableTile(), new[] { tiles[1][0], tiles[1][1] });
            Assert.Equal(before, tiles.SelectMany(c => c).ToList());

            // The test expects that no neighbour swap here makes three of a kind, and so that no
            // tile is offered.
            moves = new MoveTester(Board("ABO", "OAB", "BOA"));
            Assert.False(moves.IsMovePossible);
            Assert.Null(moves.GetAMoveableTile());

            // Moving the middle skull up makes three skulls in row 0, and the test expects no
            // fruit swap to make a run, so that skull is the tile offered.
            tiles = Board("KAK", "AKB", "OBO");
            moves = new MoveTester(tiles);
            Assert.True(moves.IsOnlyEnemyMovePossible);
            Assert.Same(tiles[1][1], moves.GetAMoveableTile());
        }

        [Fact]
        public void EveryFirstRoundCountsOnlyItsDrawnTargetFruitAndAlternatesMovesAndTime()
        {
            var stages = new StagesData();
            stages.Restart();
            // The loop starts after Restart and takes one stage per LevelUp until IsGameComplete,
            // with i counting stages from 0.
            for (int i = 0; !stages.IsGameComplete; i++, stages.LevelUp())
            {
                var rules = stages.CurrentStage.Round1Rules;
                Assert.Equal(ScoringMode.TargetTiles, rules.ScoringMode);
                // Stage 0 is limited by moves, stage 1 by time, stage 2 by moves again, and so on.
                Assert.Equal(i % 2 == 0 ? LimitType.Moves : LimitType.Time, rules.LimitType);
                // Take keeps the first TargetTileTypes of the two target fields.
                var targets = new[] { rules.TargetTileType1, rules.TargetTileType2 }.Take(rules.TargetTileTypes).ToList();
                // Sorted, the tile set must equal the targets plus the base set, so each tile type
                // is either a target or a base type, with none left over.
                Assert.Equal(rules.TileSet.OrderBy(t => t), targets.Concat(rules.BaseTileSet).OrderBy(t => t));
                Assert.Equal(targets.Count, targets.Distinct().Count());
                Assert.True(rules.IsTileTargetType1(rules.TargetTileType1));
                Assert.All(rules.BaseTileSet, t => Assert.False(rules.IsTileTargetType1(t) || rules.IsTileTargetType2(t)));
                // None must not count as a second target in any stage, even one with a single
                // target.
                Assert.False(rules.IsTileTargetType2(TileType.None));
            }
        }

        /// <summary>Rows of letters, one a tile: A apple, B blueberry, O orange, S strawberry,
        /// W watermelon, K skull, V anvil, N none. Returns the game's tiles[column][row].</summary>
        static List<List<Tile>> Board(params string[] rows)
        {
            // A letter missing from this map throws KeyNotFoundException.
            var types = new Dictionary<char, TileType> { ['A'] = TileType.Apple, ['B'] = TileType.Blueberry,
                ['O'] = TileType.Orange, ['S'] = TileType.Strawberry, ['W'] = TileType.Watermelon,
                ['K'] = TileType.Skull, ['V'] = TileType.Anvil, ['N'] = TileType.None };
            var tiles = new List<List<Tile>>();
            // The outer list holds columns: x walks along each row string and y down the rows, so
            // every row must be at least as long as the first.
            for (int x = 0; x < rows[0].Length; x++)
            {
                tiles.Add(new List<Tile>());
                for (int y = 0; y < rows.Length; y++)
                    tiles[x].Add(new Tile(types[rows[y][x]]) { Coordinates = new Point(x, y) });
            }
            return tiles;
        }

        /// <summary>
        /// Gives each matched tile as "x,y", ordered by row and then column, so expected arrays
        /// read like the board.
        /// </summary>
        static string[] Matched(List<List<Tile>> tiles) =>
            tiles.SelectMany(c => c).Where(t => t.State == TileState.Matched)
                .OrderBy(t => t.Coordinates.Y).ThenBy(t => t.Coordinates.X)
                .Select(t => t.Coordinates.X + "," + t.Coordinates.Y).ToArray();

        static string After(string text, string marker)
        {
            // Only the first occurrence counts; later repeats of the marker stay in the returned
            // text.
            int i = text.IndexOf(marker);
            Assert.True(i >= 0, "missing: " + marker);
            return text.Substring(i + marker.Length);
        }

        /// <summary>
        /// The dump is cut at the first echoed command after it; each line naming the quoted sprite
        /// gives the number after its last "frame=", since the greedy .* stops at the line end, and
        /// the numbers are joined by spaces in order, e.g. "3 11 9".
        /// </summary>
        static string Digits(string dump, string digit) =>
            string.Join(" ", Regex.Matches(dump.Substring(0, dump.IndexOf("\n> ")), "\"" + digit + "\".*frame=(\\d+)")
                .Select(m => m.Groups[1].Value));
    }
}
