/*
 * Starts levels through LoadingScreen with combos off and Normal difficulty, then plays them with
 * the keys. The tests cover the tutorial, pairs and power-ups, the costs of swaps and shifts,
 * level 5's bonus and trial end, action flights, the serpent's bite and bird drawing. Clear asks
 * Solve, a depth-first search over copies of the columns, for a winning first move each turn, and
 * MoveTo steers the cursor to it. Settle waits on the points, tile positions and the player's
 * private shiftColumns list. The settings found at construction are restored and saved in Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ItzaData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Itza.Tests
{
    /// <summary>
    /// Play Game and the rules of a level, played with the keys.
    /// </summary>
    [Collection("Itza")]
    public class PlayTests : IDisposable
    {
        readonly GameFixture game;
        readonly Settings saved = Options.Settings;

        public PlayTests(GameFixture game)
        {
            this.game = game;
        }

        // Restores the options, in storage too, as the tutorial's end saves them.
        public void Dispose()
        {
            Options.Settings = saved;
            Options.Save(game.Manager);
        }

        [Fact]
        public void PlayGameShowsHelpThenTheTutorialAndClearingLevelOneOpensLevelTwo()
        {
            game.ToMainMenu();
            Settings first = Options.Settings.Copy();
            first.ShowHelpScreen = first.ShowTutorial = true;
            Options.Settings = first;
            game.Press(Keys.Enter);
            game.RunUntil(() => game.Focused is HelpScreen);
            game.Press(Keys.Enter);
            Player p = Begin();
            Assert.Equal(1, p.Level.Number);

            Tutorial tutorial = GameFixture.Field<Tutorial>(p, "tutorial");
            // Moves to the column, presses the key, then waits for the tutorial to reach the next
            // task with the points done counting. Keys.None only waits.
            void Task(int col, Keys key, TutorialTaskEnum next)
            {
                MoveTo(p, col);
                game.Press(key);
                game.RunUntil(() => tutorial.CurrentTask == next && !p.Points.IsIncrementing);
            }
            Task(2, Keys.None, TutorialTaskEnum.SelectFirst);
            Task(2, Keys.Enter, TutorialTaskEnum.SelectSecond);
            Task(3, Keys.Enter, TutorialTaskEnum.Swap);
            // The tutorial's pair has scored 20 points.
            Assert.Equal(20, p.Points.Current);
            Task(0, Keys.S, TutorialTaskEnum.Shift);
            Task(3, Keys.D, TutorialTaskEnum.Completed);
            // After the tutorial's one swap and one shift, 11 of each are left.
            Assert.Equal(new[] { 11, 11 }, new[] { p.Points.MaxSwaps, p.Points.MaxShifts });
            game.Press(Keys.Enter);
            // The Enter that closes the finished tutorial turns ShowTutorial off.
            Assert.False(Options.Settings.ShowTutorial);

            Clear(p);
            game.RunUntil(() => p.LevelComplete.IsVisible);
            game.Press(Keys.Enter);
            game.RunUntil(() => p.Level.Number == 2 && !p.LevelComplete.IsVisible);
        }

        [Fact]
        public void APairScoresAndFillsThePowerBarForAPowerUpTheCursorCatchesButAMismatchOrRepeatDoesNot()
        {
            Player p;
            int[] types;
            int a, c;
            // Level 2 is restarted until the bottom row allows the test. a is the first of columns
            // 0 to 3 whose bottom type comes again to its right, and c is the first column with
            // another type. The loop repeats while c is -1, that is, while every bottom tile
            // matches.
            do
            {
                p = Play(2);
                types = Columns(p.Tiles).Select(col => col[0]).ToArray();
                a = Enumerable.Range(0, 4).First(col => Array.IndexOf(types, types[col], col + 1) > 0);
                c = Array.FindIndex(types, t => t != types[a]);
            }
            while (c < 0);
            // b is the column where a's bottom type comes again.
            int b = Array.IndexOf(types, types[a], a + 1);

            MoveTo(p, a);
            game.Press(Keys.Enter);
            Assert.NotNull(p.Cursors[0].First);
            // A second Enter on the selected tile clears the selection.
            game.Press(Keys.Enter);
            Assert.Null(p.Cursors[0].First);
            game.Press(Keys.Enter);
            MoveTo(p, c);
            game.Press(Keys.Enter);
            Settle(p);
            // A mismatched pair is not taken: both columns keep their 4 tiles and no points are
            // scored.
            Assert.Equal(new[] { 4, 4, 0 }, new[] { Columns(p.Tiles)[a].Count, Columns(p.Tiles)[c].Count, p.Points.Current });

            PowerBar bar = p.Points.PowerBar;
            // The bar is one short of full, so the next pair fills it and yields one power-up.
            bar.Current = bar.Max - 1;
            MoveTo(p, b);
            game.Press(Keys.Enter);
            game.RunUntil(() => bar.PowerUps.Count == 1 && !p.Points.IsIncrementing);
            // The pair removes one tile from each column and scores 20 times its type, so type 3
            // would give 60.
            Assert.Equal(new[] { 3, 3, 20 * types[a] }, new[] { Columns(p.Tiles)[a].Count, Columns(p.Tiles)[b].Count, p.Points.Current });

            PowerUp powerUp = bar.PowerUps[0];
            Assert.Equal(PowerUpType.IxchelHealing, powerUp.Settings.PowerUpType);
            // The power-up flies to its private target "to". The cursor moves to the column whose
            // tile x plus 32 equals that target, catches it and adds one healing.
            float x = GameFixture.Field<Vector2>(powerUp, "to").X;
            MoveTo(p, Enumerable.Range(0, types.Length).First(col => p.TilePositions[col, 0].X + 32 == x));
            game.RunUntil(() => bar.PowerUps.Count == 0);
            Assert.Equal(1, p.Points.Healing.Current);
        }

        [Fact]
        public void SwapsAndShiftsCostPointsAndAreSpentUntilNoneAreLeft()
        {
            Player p = Play(2);
            Points points = p.Points;
            // bottom is the index of the lowest row, since row 0 is at the top.
            int bottom = p.Tiles.GetLength(1) - 1, swaps = points.MaxSwaps, shifts = points.MaxShifts;
            int low = p.Tiles[0, bottom].Type, high = p.Tiles[0, bottom - 1].Type, next = p.Tiles[1, bottom].Type;
            // Points are set to 100 so the swap's cost can be read off.
            points.Current = 100;

            MoveTo(p, 0);
            game.Press(Keys.S);
            Settle(p);
            Assert.Equal(new[] { high, low }, new[] { p.Tiles[0, bottom].Type, p.Tiles[0, bottom - 1].Type });
            // A swap costs 10 times the integer mean of the two types: with 1 and 4, (1 + 4) / 2 =
            // 2, so 20 and 80 points remain.
            Assert.Equal(100 - 10 * ((low + high) / 2), points.Current);
            game.Press(Keys.D);
            Settle(p);
            // D exchanges column 0's bottom tile with column 1's. The swap had put high at the
            // bottom of column 0, so high moves to column 1. Each action lowers its Max by one and
            // raises its Used by one.
            Assert.Equal(new[] { next, high, swaps - 1, shifts - 1, 1, 1 }, new[] { p.Tiles[0, bottom].Type,
                p.Tiles[1, bottom].Type, points.MaxSwaps, points.MaxShifts, points.SwapsUsed, points.ShiftsUsed });

            // With none left, S and D change nothing, and both Used counts stay at 1.
            points.MaxSwaps = points.MaxShifts = 0;
            game.Press(Keys.S);
            game.Press(Keys.D);
            Settle(p);
            Assert.Equal(new[] { 1, 1 }, new[] { points.SwapsUsed, points.ShiftsUsed });
        }

        [Fact]
        public void ClearingLevelFiveCountsItsBonusOnceUnlocksAPowerUpAndEndsTheTrial()
        {
            Player p = Play(5);
            Points points = p.Points;
            // A stopped timer cannot run out and keeps a fixed value for the bonus check.
            points.TimerEnabled = false;
            MoveTo(p, 0);
            game.Press(Keys.S);
            Settle(p);
            game.Press(Keys.D);
            Settle(p);

            Clear(p);
            game.RunUntil(() => p.LevelComplete.IsVisible);
            // The bonus is 10 times the sum of the level bonus, whole seconds left, swaps left and
            // shifts left. For example, 50 + 120 + 4 + 3 = 177 gives 1770. Current equal to Total
            // shows it was added once.
            Assert.Equal(10 * (points.LevelBonus + (int)points.Timer + points.MaxSwaps + points.MaxShifts), points.CompletionBonus);
            Assert.Equal(points.Current, points.Total);
            Assert.Equal(PowerUpType.FlightOfQuetzal, GameFixture.Field<PowerUp>(p.LevelComplete, "powerUp").Settings.PowerUpType);

            game.Press(Keys.Enter);
            // Enter on the level 5 panel leads to the trial's end screen.
            game.RunUntil(() => game.Focused is TrialEndedScreen);
            Assert.True(p.Board.IsTrialEnded);

            // Winning the game on the panel's next showing tells of the win, not of that power-up.
            p.LevelComplete.Show(true);
            Assert.Null(GameFixture.Field<PowerUp>(p.LevelComplete, "powerUp"));
        }

        [Fact]
        public void AnActionBonusLandsOnItsCounterAndAddsItsAmountEvenWhenItsCurveEndsAHairOff()
        {
            Player p = Play(2);
            Points points = p.Points;
            int swaps = points.MaxSwaps;
            // Adding swaps launches a single flight toward the counter; Single fails if there is
            // not exactly one.
            points.AddSwaps(p.Cursors[0], 3);
            Action flight = GameFixture.Field<ActionManager>(points, "actions").Single();
            // A far control point leaves the curve's end a float-rounding hair beside the counter.
            typeof(BezierSprite).GetField("p2", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(flight, new Vector2(-1000.1f, -1000.1f));
            // Even off target, within 100 frames the counter rises by 3 and the flight is marked
            // for removal.
            game.RunUntil(() => points.MaxSwaps == swaps + 3, 100);
            Assert.True(flight.ToRemove);
        }

        [Fact]
        public void SerpentBiteSwitchesTheCursorsUntilItsTimeRunsOut()
        {
            Player p = Play(2);
            p.Points.TimerEnabled = false;
            // Building the PowerUpTimer applies the bite at once. The switch must end within 200
            // frames, that is 200 × 0.05 = 10 seconds.
            new PowerUpTimer(p, new PowerUp(PowerUpType.SerpentBite));
            Assert.True(p.Cursors.IsSwitched);
            game.RunUntil(() => !p.Cursors.IsSwitched, 200);
        }

        [Fact]
        public void ABirdIsDrawnOnlyOnceItsStartDelayHasPassed()
        {
            Player p = Play(2);
            GraphicsDevice device = game.Game.GraphicsDevice;
            // With a delay of 500, an update of 0.49 s draws nothing, and 0.02 s more (0.51 in
            // all) draws the bird.
            Bird bird = new Bird(new Vector2(50, 50), p.Board.Viewport, 500);
            int Drawn(double seconds)
            {
                // Only elapsed time is given; each call renders into a cleared, transparent 100 by
                // 100 target and counts the pixels with any alpha.
                bird.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));
                using (RenderTarget2D target = new RenderTarget2D(device, 100, 100))
                using (SpriteBatch batch = new SpriteBatch(device))
                {
                    device.SetRenderTarget(target);
                    device.Clear(Color.Transparent);
                    batch.Begin();
                    bird.Draw(batch);
                    batch.End();
                    device.SetRenderTarget(null);
                    Color[] pixels = new Color[100 * 100];
                    target.GetData(pixels);
                    return pixels.Count(c => c.A > 0);
                }
            }
            Assert.Equal(0, Drawn(0.49));
            Assert.NotEqual(0, Drawn(0.02));
        }

        /// <summary>
        /// Starts a level as level select does; combos off, so only the keys change the board.
        /// </summary>
        Player Play(int level)
        {
            game.ToMainMenu();
            Settings settings = Options.Settings.Copy();
            // With combos off, only the keys change the board, and Normal difficulty fixes the
            // action counts.
            settings.ComboMode = false;
            settings.Difficulty = DifficultyLevel.Normal;
            Options.Settings = settings;
            Instance.GameMode = GameMode.SinglePlayer;
            LoadingScreen.Load(game.Manager, false, PlayerIndex.One, new GameplayScreen(level, PlayerIndex.One, null));
            return Begin();
        }

        /// <summary>
        /// Passes the level's start panel with Enter and waits for the tiles.
        /// </summary>
        Player Begin()
        {
            game.RunUntil(() => game.Focused is GameplayScreen);
            Player p = GameFixture.Field<Board>(game.Focused, "board").Players[0];
            // Enter is pressed while the start panel shows, and otherwise a frame runs with no
            // key, until the tiles exist.
            game.RunUntil(() => { game.Press(p.LevelStart.IsVisible ? Keys.Enter : Keys.None); return p.Tiles != null; });
            Settle(p);
            return p;
        }

        /// <summary>
        /// Waits for the level's end, or every tile in place, no column to shift and no points to add.
        /// </summary>
        void Settle(Player p)
        {
            // && binds tighter than ||, so this holds once the level has ended, or else once the
            // points, tiles and shifts have all come to rest.
            game.RunUntil(() => p.RealStatus != PlayerStatusEnum.Playing || !p.Points.IsIncrementing
                && p.Tiles.Cast<Tile>().All(t => t == null || t.IsInPosition) && GameFixture.Field<IList>(p, "shiftColumns").Count == 0);
        }

        void MoveTo(Player p, int col)
        {
            // At most ten steps toward the column, then an assert that the cursor got there.
            for (int i = 0; i < 10 && p.Cursors[0].Col != col; i++)
                game.Press(p.Cursors[0].Col < col ? Keys.Right : Keys.Left);
            Assert.Equal(col, p.Cursors[0].Col);
        }

        /// <summary>
        /// Clears the board: each turn, the first move of a way to clear it.
        /// </summary>
        void Clear(Player p)
        {
            // Each turn solves the current board afresh. Kind 0 selects column a, then b, and
            // pairs them with Enter; kind 1 swaps column a with S; kind 2 shifts column a with D.
            while (p.RealStatus == PlayerStatusEnum.Playing)
            {
                // A fresh set of seen positions for each turn.
                int[] move = Solve(Columns(p.Tiles), p.Points.MaxSwaps, p.Points.MaxShifts, new HashSet<string>());
                Assert.NotNull(move);
                MoveTo(p, move[1]);
                if (move[0] == 0)
                {
                    game.Press(Keys.Enter);
                    MoveTo(p, move[2]);
                }
                game.Press(new[] { Keys.Enter, Keys.S, Keys.D }[move[0]]);
                Settle(p);
            }
            Assert.Equal(PlayerStatusEnum.Won, p.RealStatus);
        }

        /// <summary>
        /// Each column's tile types, bottom row first.
        /// </summary>
        static List<int>[] Columns(Tile[,] tiles)
        {
            // Index 0 of each list is the bottom tile; empty cells are skipped.
            int rows = tiles.GetLength(1);
            return Enumerable.Range(0, tiles.GetLength(0)).Select(col => Enumerable.Range(1, rows)
                .Select(i => tiles[col, rows - i]).Where(t => t != null).Select(t => t.Type).ToList()).ToArray();
        }

        /// <summary>
        /// The first move of a win by the board's rules (lost with one column left, no pair in the
        /// bottom two rows, or none in the bottom row and no swap): {0, a, b} pairs columns a and
        /// b, {1, a, a} swaps column a, {2, a, b} shifts it.
        /// </summary>
        static int[] Solve(List<int>[] cols, int swaps, int shifts, HashSet<string> seen)
        {
            // An empty board is a win, and its non-null empty array tells callers that a solution
            // was found.
            int n = cols.Length, left = cols.Count(c => c.Count > 0);
            if (left == 0)
                return new int[0];
            // Lost positions fail, and so does one already tried. The key joins every column and
            // the remaining counts, and it is only recorded after the loss checks pass.
            if (left == 1 || !HasPair(cols, 2) || !HasPair(cols, 1) && swaps == 0
                || !seen.Add(string.Join("|", cols.Select(c => string.Join(",", c))) + "|" + swaps + "/" + shifts))
                return null;
            for (int kind = 0; kind < 3; kind++)
                for (int a = 0; a < n; a++)
                    for (int b = 0; b < n; b++)
                    {
                        // Each move works on copies, so trying it leaves the caller's lists alone.
                        List<int>[] next = cols.Select(c => c.ToList()).ToArray();
                        if (next[a].Count == 0 || next[b].Count == 0)
                            continue;
                        // Pairs only for a below b with equal bottom types, so each pair is tried
                        // once; both bottom tiles are removed.
                        if (kind == 0 && a < b && next[a][0] == next[b][0])
                        {
                            next[a].RemoveAt(0);
                            next[b].RemoveAt(0);
                        }
                        else if (kind == 1 && a == b && swaps > 0 && next[a].Count > 1)
                            (next[a][0], next[a][1]) = (next[a][1], next[a][0]);
                        else if (kind == 2 && shifts > 0 && b == Enumerable.Range(a + 1, n - a - 1)
                            .Concat(Enumerable.Range(0, a).Reverse()).FirstOrDefault(c => cols[c].Count > 0, -1))
                            (next[a][0], next[b][0]) = (next[b][0], next[a][0]);
                        else
                            continue;
                        // Recurses with the counts lowered for the move's kind and returns the
                        // first move that leads to a win.
                        if (Solve(next, swaps - (kind == 1 ? 1 : 0), shifts - (kind == 2 ? 1 : 0), seen) != null)
                            return new[] { kind, a, b };
                    }
            return null;
        }

        static bool HasPair(List<int>[] cols, int rows)
        {
            // Takes the lowest rows of each column and looks for any type that appears twice; with
            // rows = 1 it checks the bottom row only.
            return cols.SelectMany(c => c.Take(rows)).GroupBy(t => t).Any(g => g.Count() > 1);
        }
    }
}
