using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Sybetra.Interface;
using SpynDoctor;
using Xunit;

namespace Itza.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, which these need because they change static
    /// state such as Guide.SimulateTrialMode and Options.Settings.
    /// </summary>
    [Collection("Itza")]
    public class FullGameTests
    {
        readonly GameFixture game;

        public FullGameTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Moves down to a main menu entry and selects it.
        /// </summary>
        void Select(int entry)
        {
            // Entry 0 is chosen with Enter alone. Each higher entry adds one Down press, counted
            // from whichever entry is highlighted.
            for (int i = 0; i < entry; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
        }

        void RunUntilFocused<T>() where T : GameScreen
        {
            // Waiting for an Active ScreenState as well as the type sends the next presses only
            // once the screen is fully on, not just once it is on top.
            game.RunUntil(() => game.Focused is T && game.Focused.ScreenState == ScreenState.Active);
        }

        /// <summary>
        /// Behind the trial, with no help screen and no saved progress, runs the test and puts
        /// the trial, the options, the progress and the stored files back as they were.
        /// </summary>
        void BehindTheTrial(System.Action test)
        {
            // These references are taken before anything changes, so the finally block can restore
            // them.
            Settings options = Options.Settings;
            SavedGameSettings progress = SavedGame.Settings;
            TopScoreListContainer scores = Itza.Instance.mScores;
            Guide.SimulateTrialMode = false;
            try
            {
                game.ToMainMenu();
                // The test gets a copy, so the captured options object is left untouched for the
                // restore.
                Settings plain = options.Copy();
                plain.ShowHelpScreen = false;
                plain.ShowTutorial = false;
                Options.Settings = plain;
                SavedGame.Settings = new SavedGameSettings();
                test();
            }
            finally
            {
                game.ToMainMenu();
                Options.Settings = options;
                // The restored options, progress and scores are written out again, because the
                // tests save to the storage folder and a later start reads those files.
                Options.Save(game.Manager);
                SavedGame.Save(game.Manager, progress);
                Itza.Instance.mScores = scores;
                SavedGame.SaveScore(game.Manager);
                Guide.SimulateTrialMode = true;
                // Only the pad One profile is kept, so pads that joined in the two-player test do
                // not carry over.
                game.Manager.Profiles.RemoveAll(p => p.PlayerIndex != PlayerIndex.One);
            }
        }

        [Fact]
        public void ScoreboardsEndTheTrialAndBehindItPageAndFilterTheScoresThatFinishedLevelsSaved()
        {
            game.ToMainMenu();
            Select(2);
            RunUntilFocused<TrialEndedScreen>();
            game.Press(Keys.Escape);
            RunUntilFocused<MainMenuScreen>();

            BehindTheTrial(() =>
            {
                string me = game.Manager.GetProfile(PlayerIndex.One).Gamertag;
                int list = (int)Options.Settings.Difficulty;
                // The test relies on MAX_PAGE_SIZE being ten. Rivals score from 100000 to 100009,
                // and addEntry puts each before any lower score, so Rival 9 comes first. A null
                // sync manager is fine because addEntry does not use it.
                Itza.Instance.mScores = new TopScoreListContainer(Itza.Instance.MaxScoreLists, Itza.Instance.MaxScoresPerList);
                for (int i = 0; i < ScoreboardsScreen.MAX_PAGE_SIZE; i++)
                    Itza.Instance.mScores.addEntry(list, new TopScoreEntry("Rival " + i, 100000 + i, 1, "1"), null);

                // A conceded game is finished: the board saves the player's score before it goes.
                game.Press(Keys.Enter);
                game.RunUntil(() => game.Focused is GameplayScreen);
                game.Frames(60);
                game.Press(Keys.Enter);
                game.Frames(20);
                game.Press(Keys.C);
                // Eleven means the ten rivals plus the player's saved score, which is expected to
                // be below every rival and so at index 10.
                game.RunUntil(() => Itza.Instance.mScores.getFullListSize(list) == 11);

                // The next start reads the saved scores back.
                game.ToMainMenu();
                Select(2);
                RunUntilFocused<ScoreboardsScreen>();
                ScoreboardsScreen board = (ScoreboardsScreen)game.Focused;
                game.RunUntil(() => GameFixture.Field<Borders>(board, "borders").Arrived);
                // Eleven entries on pages of ten fill pages 0 and 1.
                Assert.Equal(1, GameFixture.Field<int>(board, "lastPageIndex"));
                Assert.Equal("Rival 9", GameFixture.Field<TopScoreEntry[]>(board, "page")[0].Gamertag);

                game.Press(Keys.Right);
                Assert.Equal(1, GameFixture.Field<int>(board, "pageIndex"));
                Assert.Equal(me, GameFixture.Field<TopScoreEntry[]>(board, "page")[0].Gamertag);
                // The rank is the entry's index in the full list plus one: 10 + 1 = 11.
                Assert.Equal(11, GameFixture.Field<TopScoreEntry[]>(board, "page")[0].RankAtLastPageFill);
                game.Press(Keys.Left);
                Assert.Equal(0, GameFixture.Field<int>(board, "pageIndex"));

                // My Rank goes to the player's page; the filter keeps the player's own entry.
                game.Press(Keys.X);
                // The player's entry at index 10 divided by the page length of 10 gives page 1.
                Assert.Equal(1, GameFixture.Field<int>(board, "pageIndex"));
                Assert.Equal(me, GameFixture.Field<TopScoreEntry[]>(board, "page")[0].Gamertag);
                game.Press(Keys.X);
                // The filter keeps only entries with the player's gamertag, and there is one.
                Assert.Equal(1, GameFixture.Field<int>(board, "maxSize"));
                Assert.Equal(me, GameFixture.Field<TopScoreEntry[]>(board, "page")[0].Gamertag);

                // The next difficulty's list is empty.
                game.Press(Keys.Y);
                // The new container filled only the current difficulty's list, so the next list
                // has nothing to show.
                Assert.Equal(0, GameFixture.Field<int>(board, "filterIndex"));
                Assert.True(GameFixture.Field<bool>(board, "noScoreboards"));
                game.Press(Keys.Escape);
                RunUntilFocused<MainMenuScreen>();
            });
        }

        [Fact]
        public void TwoPlayersEndTheTrialAndBehindItTwoPadsJoinGetReadyAndPlayOnTwoBoards()
        {
            game.ToMainMenu();
            Select(1);
            RunUntilFocused<TrialEndedScreen>();
            game.Press(Keys.Enter);
            RunUntilFocused<MessageBoxScreen>();
            game.Press(Keys.Escape);
            RunUntilFocused<TrialEndedScreen>();
            game.Press(Keys.Escape);
            RunUntilFocused<MainMenuScreen>();

            BehindTheTrial(() =>
            {
                Select(1);
                RunUntilFocused<SelectPlayersScreen>();
                GameScreen lobby = game.Focused;
                game.RunUntil(() => GameFixture.Field<Borders>(lobby, "borders").Arrived);
                game.Press(Keys.Enter);
                // Pad Two joins and readies, but the lobby stays until pad One also presses A.
                game.Press(PlayerIndex.Two, Buttons.Start);
                game.Press(PlayerIndex.Two, Buttons.A);
                Assert.Same(lobby, game.Focused);
                game.Press(PlayerIndex.One, Buttons.A);

                game.RunUntil(() => game.Focused is GameplayScreen);
                // A field-like event keeps its handlers in a private static field of the same
                // name. Null there means nothing subscribed to SignedIn.
                Assert.Null(typeof(SignedInGamer).GetField("SignedIn", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
                Board board = GameFixture.Field<Board>(game.Focused, "board");
                Assert.Equal(GameMode.TwoPlayer, Instance.GameMode);
                Assert.Equal(new PlayerIndex?[] { PlayerIndex.One, PlayerIndex.Two },
                    board.Players.Select(p => p.Profile.PlayerIndex));
                // Each player draws in a separate viewport.
                Assert.NotEqual(board.Players[0].Viewport.Bounds, board.Players[1].Viewport.Bounds);
                game.Frames(60);
                game.Press(Keys.Enter);
                game.Press(PlayerIndex.Two, Buttons.A);
                game.RunUntil(() => board.Players.All(p => p.Level != null && p.Tiles != null));
            });
        }

        [Fact]
        public void BuyNowInTheTrialAsksTheGamerToSignInToLive()
        {
            game.ToMainMenu();
            Select(4);
            RunUntilFocused<MessageBoxScreen>();
            Assert.StartsWith("You must be signed to Xbox Live", GameFixture.Field<string>(game.Focused, "message"));
            game.Press(Keys.Enter);
            RunUntilFocused<MainMenuScreen>();

            // X on pad One also brings up a message box from the main menu.
            game.Press(PlayerIndex.One, Buttons.X);
            RunUntilFocused<MessageBoxScreen>();
            game.Press(Keys.Escape);
            RunUntilFocused<MainMenuScreen>();
        }

        [Fact]
        public void BehindTheTrialTheLevelReachedAndTheOptionsAreReadBackAtTheNextStart()
        {
            BehindTheTrial(() =>
            {
                bool hard = Options.Settings.Difficulty == DifficultyLevel.Hard;
                // Right moves one step up the difficulty, for example Easy to Normal. From Hard,
                // Left is pressed and Normal is expected.
                DifficultyLevel chosen = hard ? DifficultyLevel.Normal : Options.Settings.Difficulty + 1;
                // Level 3 reached, as the board records it when level 2 is won.
                SavedGameSettings reached = new SavedGameSettings();
                reached.CurrentLevel1P = 3;
                SavedGame.Settings = reached;

                // Options: difficulty changed and confirmed; Back brings a main menu that saves.
                Select(3);
                RunUntilFocused<SettingsScreen>();
                game.Press(Keys.Enter);
                RunUntilFocused<OptionsScreen>();
                game.Press(hard ? Keys.Left : Keys.Right);
                game.Press(Keys.Enter);
                RunUntilFocused<SettingsScreen>();
                game.Press(Keys.Escape);
                RunUntilFocused<MainMenuScreen>();

                // The in-memory settings and progress are overwritten so that the values checked
                // after ToMainMenu can only come from the saved files.
                Options.Settings = new Settings().Default(false, false);
                Options.Settings.Difficulty = DifficultyLevel.Easy;
                SavedGame.Settings = new SavedGameSettings();
                game.ToMainMenu();
                Assert.Equal(chosen, Options.Settings.Difficulty);
                Assert.Equal(3, SavedGame.Settings.CurrentLevel1P);

                game.Press(Keys.Enter);
                RunUntilFocused<SelectLevelScreen>();
                // The highest selectable level follows the saved CurrentLevel1P of 3.
                Assert.Equal(3, GameFixture.Field<int>(game.Focused, "maxLevel"));
                game.Press(Keys.Escape);
                RunUntilFocused<MainMenuScreen>();
            });
        }
    }
}
