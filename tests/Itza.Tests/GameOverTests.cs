/*
 * Drives the shared fixture game from the main menu into level play and checks how play ends:
 * conceding, time running out over three lives, losing on the board's state, and the pause menu's
 * resume, options, help and quit paths. PlayGame and Play both reach a GameplayScreen, and each
 * then calls Begin. Begin presses Enter past the start panel, and Settle waits until text
 * animations stop and every tile is in place. Play swaps in an edited copy of Options.Settings and
 * keeps the original in saved, which Dispose restores. The Board property reads the gameplay
 * screen's private board by reflection, so it always shows the screen now in the manager.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Sybetra.Interface;
using Xunit;

namespace Itza.Tests
{
    /// <summary>
    /// Losing and conceding reach Game Over, and the pause menu during play, driven with the keys.
    /// </summary>
    [Collection("Itza")]
    public class GameOverTests : System.IDisposable
    {
        readonly GameFixture game;
        /// <summary>
        /// Stays null unless Play ran, so tests that go through PlayGame leave the settings alone
        /// when disposed.
        /// </summary>
        Settings saved;

        public GameOverTests(GameFixture game)
        {
            this.game = game;
        }

        public void Dispose()
        {
            if (saved != null)
                Options.Settings = saved;
        }

        [Fact]
        public void ConcedingAGameFromPlayGameEndsOnGameOverWhoseQuitReturnsToTheMainMenu()
        {
            PlayGame();

            // C ends the game from play; the board is marked as ended, but not as a trial end.
            game.Press(Keys.C);
            game.RunUntil(() => game.Focused is GameOverScreen);
            Assert.True(Board.IsGameEnded);
            Assert.False(Board.IsTrialEnded);

            // Down then Enter picks Game Over's second entry, which leads back to the main menu.
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            AtMainMenu();
        }

        [Fact]
        public void PauseResumesOpensOptionsAndHelpAndQuitsToTheMainMenuOnceConfirmed()
        {
            Player player = PlayGame();

            game.Press(Keys.Escape);
            game.RunUntil(() => game.Focused is PauseMenuScreen);
            // The timer is read while paused; twenty frames later it must be unchanged, and after
            // resuming two frames must lower it.
            float timer = player.Points.Timer;
            game.Frames(20);
            Assert.Equal(timer, player.Points.Timer);
            game.Press(Keys.Enter);
            game.RunUntil(() => game.Focused is GameplayScreen);
            game.Frames(2);
            Assert.True(player.Points.Timer < timer);

            // From the pause menu's first entry, one Down reaches the options.
            game.Press(Keys.Escape);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            game.RunUntil(() => game.Focused is OptionsScreen);
            game.Press(Keys.Escape);
            game.RunUntil(() => game.Focused is PauseMenuScreen);
            // The pause menu stays in the stack under the options screen and keeps its selection
            // there, so one more Down reaches help.
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            game.RunUntil(() => game.Focused is HelpScreen);
            game.Press(Keys.Escape);
            game.RunUntil(() => game.Focused is PauseMenuScreen);
            // Two more Downs reach quit, which asks for confirmation in a MessageBoxScreen before
            // leaving.
            game.Press(Keys.Down);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            game.RunUntil(() => game.Focused is MessageBoxScreen);
            game.Press(Keys.Enter);
            AtMainMenu();
        }

        [Fact]
        public void TimeRunningOutCostsALifeAndRestartsTheLevelWithExtraActionsUntilTheLastLifeEndsTheGame()
        {
            Player player = Play();
            int swaps = player.Points.MaxSwaps;
            // Indexed by the difficulty cast to int, so the array's order must follow the enum's
            // values.
            int extra = new[] { Points.ACTIONS_EASY, Points.ACTIONS_NORMAL, Points.ACTIONS_HARD }[(int)Options.Settings.Difficulty];

            for (int lives = 2; lives > 0; lives--)
            {
                // A timer of 1 runs out within a few frames. The wait ends once a life is gone and
                // the timer has been refilled above 299, so lives go from 3 to 2, then to 1.
                player.Points.Timer = 1;
                game.RunUntil(() => player.Points.Lives == lives && player.Points.Timer > 299);
                Assert.Equal(1, player.Level.Number);
                Assert.Same(player, Board.Players.Single());
            }
            // Each restart adds the level's swaps plus the difficulty's extra actions. With 10 to
            // start, 5 level swaps and 3 extra, two restarts give 10 + 2 * 8 = 26.
            Assert.Equal(swaps + 2 * (player.Level.Swaps + extra), player.Points.MaxSwaps);

            // The third run-out, with one life left, ends the game and empties the board's
            // players.
            player.Points.Timer = 1;
            game.RunUntil(() => game.Focused is GameOverScreen);
            Assert.Empty(Board.Players);
        }

        [Fact]
        public void ALoneColumnOrNoPairInTheBottomRowOnceTheLastSwapIsSpentLosesTheLevel()
        {
            Player player = Play();
            // Column 0 gets four tiles of type 1 and column 1 a single type 1; the rest is
            // cleared. Pairing the two bottom tiles leaves one column, which loses the level and
            // costs a life.
            Lay(player, "1111", "1");
            game.Press(Keys.Enter);
            game.Press(Keys.Right);
            game.Press(Keys.Enter);
            game.RunUntil(() => player.RealStatus == PlayerStatusEnum.Lost);
            game.RunUntil(() => player.Points.Lives == 2 && player.RealStatus == PlayerStatusEnum.Playing);
            Settle(player);

            // Shifting keeps the bottom row without a pair, but a swap is left to make one.
            Lay(player, "12", "21");
            // With only one swap left, the shift below keeps play going, and S spends that last
            // swap. With none left and still no pair in the bottom row, the level is lost at once,
            // within the same pressed frame.
            player.Points.MaxSwaps = 1;
            game.Press(Keys.D);
            Assert.Equal(PlayerStatusEnum.Playing, player.RealStatus);
            Settle(player);
            game.Press(Keys.S);
            Assert.Equal(PlayerStatusEnum.Lost, player.RealStatus);
        }

        [Fact]
        public void ConcedingFromThePauseMenuEndsTheGameAndRestartStartsLevelOneInTheTrialOrLevelSelectBehindIt()
        {
            Play();
            Board first = Board;
            game.Press(Keys.Escape);
            // Two Ups from the first pause entry reach the entry that concedes.
            game.Press(Keys.Up);
            game.Press(Keys.Up);
            game.Press(Keys.Enter);
            game.RunUntil(() => game.Focused is GameOverScreen);
            Assert.True(first.IsGameEnded);

            // Enter on Game Over restarts: a new Board, level 1 and three lives.
            game.Press(Keys.Enter);
            game.RunUntil(() => game.Focused is GameplayScreen && Board != first);
            Player player = Begin();
            Assert.Equal(new[] { 1, 3 }, new[] { player.Level.Number, player.Points.Lives });

            game.Press(Keys.C);
            game.RunUntil(() => game.Focused is GameOverScreen);
            // Out of trial mode, the same Enter opens level select instead. The finally block
            // turns trial mode back on for the shared game.
            Guide.SimulateTrialMode = false;
            try
            {
                game.Press(Keys.Enter);
                game.RunUntil(() => game.Focused is SelectLevelScreen);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void OnlyAPadInTheGamePausesAndCancellingTheQuitConfirmationReturnsToTheGame()
        {
            Player player = Play();
            GameplayScreen screen = game.Screen<GameplayScreen>();
            // Player two's pad Back leaves the gameplay screen focused, so no pause opens for a
            // pad that is not in the game.
            game.Press(PlayerIndex.Two, Buttons.Back);
            Assert.Same(screen, game.Focused);

            game.Press(Keys.Escape);
            game.Press(Keys.Up);
            game.Press(Keys.Enter);
            game.RunUntil(() => game.Focused is MessageBoxScreen);
            // Escape cancels the quit confirmation. The pause menu is gone too, so play resumes
            // and the timer runs again.
            game.Press(Keys.Escape);
            game.RunUntil(() => game.Focused == screen && screen.IsActive);
            Assert.Null(game.Screen<PauseMenuScreen>());
            float timer = player.Points.Timer;
            game.Frames(2);
            Assert.True(player.Points.Timer < timer);
        }

        /// <summary>
        /// From the main menu, Play Game (through the help screen when it shows) to level 1 in play.
        /// </summary>
        Player PlayGame()
        {
            game.ToMainMenu();
            game.Press(Keys.Enter);
            game.RunUntil(() => game.Focused is HelpScreen || game.Focused is GameplayScreen);
            if (game.Focused is HelpScreen)
                game.Press(Keys.Enter);
            return Begin();
        }

        /// <summary>
        /// Level 1 without its tutorial, started as LoadingScreen starts a game.
        /// </summary>
        Player Play()
        {
            game.ToMainMenu();
            // The original is kept for Dispose, and the copy takes the edit, so the shared object
            // is left unchanged.
            saved = Options.Settings;
            Options.Settings = saved.Copy();
            Options.Settings.ShowTutorial = false;
            Instance.GameMode = GameMode.SinglePlayer;
            // Loads level 1 straight away, without passing through the menus.
            LoadingScreen.Load(game.Manager, false, PlayerIndex.One, new GameplayScreen(1, PlayerIndex.One, null));
            return Begin();
        }

        /// <summary>
        /// Passes the level's start panel (read once the borders are in) and waits for the tiles.
        /// </summary>
        Player Begin()
        {
            game.RunUntil(() => game.Focused is GameplayScreen);
            Player player = Board.Players[0];
            // Enter is pressed until the panel hides, at most 100 times, since it is only read
            // once the borders are in.
            for (int i = 0; i < 100 && player.LevelStart.IsVisible; i++)
                game.Press(Keys.Enter);
            Settle(player);
            return player;
        }

        void Settle(Player player)
        {
            // The board is settled when no text animation is left and every tile, except empty
            // cells, is in position.
            game.RunUntil(() => player.TextAnimationManager.Count == 0
                && player.Tiles.Cast<Tile>().All(t => t == null || t.IsInPosition));
        }

        /// <summary>
        /// Leaves only the given columns of the full board, each its tile types from the bottom up.
        /// </summary>
        static void Lay(Player player, params string[] cols)
        {
            // Each character is a digit, turned into a type by subtracting '0', and row rows-1-i
            // counts up from the bottom. For example, "12" puts type 1 at the bottom and type 2
            // above it. Type is set on the tiles that are already there, so the board must be
            // full; every other cell is set to null.
            int rows = player.Tiles.GetLength(1);
            for (int col = 0; col < player.Tiles.GetLength(0); col++)
                for (int i = 0; i < rows; i++)
                {
                    if (col < cols.Length && i < cols[col].Length)
                        player.Tiles[col, rows - 1 - i].Type = cols[col][i] - '0';
                    else
                        player.Tiles[col, rows - 1 - i] = null;
                }
        }

        void AtMainMenu()
        {
            game.RunUntil(() => game.Focused is MainMenuScreen && game.Focused.ScreenState == ScreenState.Active);
            // The stack must hold exactly these three screens, so no gameplay, pause or Game Over
            // screen is left behind.
            Assert.Equal(new[] { typeof(BackgroundScreen), typeof(TitleScreen), typeof(MainMenuScreen) },
                game.Manager.GetScreens().Select(s => s.GetType()));
        }

        Board Board
        {
            get
            {
                // Reflection on the private field named board of the last GameplayScreen in the
                // manager.
                return GameFixture.Field<Board>(game.Screen<GameplayScreen>(), "board");
            }
        }
    }
}
