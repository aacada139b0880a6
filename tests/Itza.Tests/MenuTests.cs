/*
 * Walks the main menu's Help & Options branch and its Exit with key presses on the shared game.
 * The tests check options edits, saving and loading through storage, help paging and the exit
 * confirmation. ToHelpAndOptions resets the settings and opens the settings menu. Open presses
 * keys and asserts which screen has focus, and Back presses Escape and waits until the closed
 * screen has left the manager. The settings in force when each test class instance is built are
 * restored and saved by Dispose. ExceptionTrapTests belongs to another collection and makes games
 * of its own: one that throws while loading, then an ExceptionTrap whose frame is scanned for the
 * message.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Sybetra.Interface;
using Xunit;

namespace Itza.Tests
{
    /// <summary>
    /// Help &amp; Options and Exit, reached from the main menu with key presses.
    /// </summary>
    [Collection("Itza")]
    public class MenuTests : IDisposable
    {
        readonly GameFixture game;
        /// <summary>
        /// Read when xUnit builds the instance, once for each test.
        /// </summary>
        readonly Settings before = Options.Settings;

        public MenuTests(GameFixture game)
        {
            this.game = game;
        }

        public void Dispose()
        {
            Options.Settings = before;
            // Saved as well, because the tests write options to storage.
            Options.Save(game.Manager);
        }

        SettingsScreen ToHelpAndOptions()
        {
            game.ToMainMenu();
            // Fresh defaults give each test a known starting point; three Downs from the first
            // entry reach Help & Options.
            Options.Settings = new Settings().Default(true, true);
            game.Press(Keys.Down);
            game.Press(Keys.Down);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            game.RunUntil(() => game.Focused is SettingsScreen);
            return (SettingsScreen)game.Focused;
        }

        T Open<T>(params Keys[] keys) where T : GameScreen
        {
            foreach (Keys key in keys)
                game.Press(key);
            Assert.IsType<T>(game.Focused);
            return (T)game.Focused;
        }

        static int Page(HelpScreen help)
        {
            return GameFixture.Field<int>(help, "page");
        }

        void Back<T>(GameScreen closing) where T : GameScreen
        {
            game.Press(Keys.Escape);
            // Focus alone is not enough, because the closing screen stays in the manager's list
            // while it transitions off.
            game.RunUntil(() => game.Focused is T && game.Focused.ScreenState == ScreenState.Active
                && Array.IndexOf(game.Manager.GetScreens(), closing) < 0);
        }

        [Fact]
        public void HelpAndOptionsOpensEachPageAndOptionsChangedAreSavedAndBackReturns()
        {
            SettingsScreen menu = ToHelpAndOptions();

            // Enter opens the options, each Down moves to the next row and Left or Right changes
            // that row's value. The values read back below are what these presses set.
            Open<OptionsScreen>(Keys.Enter, Keys.Right, Keys.Down, Keys.Right, Keys.Down, Keys.Right,
                Keys.Down, Keys.Left, Keys.Down, Keys.Left, Keys.Down, Keys.Right, Keys.Down, Keys.Right);
            // Enter saves and closes the options. The settings are then reset and read back from
            // storage, so the asserts test the saved file.
            game.Press(Keys.Enter);
            Assert.Same(menu, game.Focused);
            Options.Settings = new Settings().Default(true, true);
            Options.Load(game.Manager);
            Settings s = Options.Settings;
            Assert.Equal(DifficultyLevel.Hard, s.Difficulty);
            Assert.True(s.SinglePlayerRainMode);
            Assert.False(s.ComboMode);
            Assert.Equal(0.9f, s.EffectsVolume, 3);
            Assert.Equal(0.9f, s.MusicVolume, 3);
            Assert.False(s.Vibrations);
            Assert.Equal(TileType.Colored, s.TileType);

            HelpScreen help = Open<HelpScreen>(Keys.Down, Keys.Enter, Keys.Right, Keys.Right);
            // Two Rights from page 0 reach page 2.
            Assert.Equal(2, Page(help));
            game.Press(Keys.Left);
            Assert.Equal(1, Page(help));
            Back<SettingsScreen>(help);

            // The settings menu keeps its selected row, so each Down then Enter opens the entry
            // after the last one.
            Back<SettingsScreen>(Open<ControllerScreen>(Keys.Down, Keys.Enter));
            Back<SettingsScreen>(Open<CreditsScreen>(Keys.Down, Keys.Enter));
            Back<MainMenuScreen>(menu);
        }

        [Fact]
        public void OptionsStopAtTheFirstAndLastRowAndAtEachValuesEnds()
        {
            ToHelpAndOptions();
            // These presses go past the first row and past each value's ends, which must leave the
            // values at their limits.
            Open<OptionsScreen>(Keys.Enter, Keys.Right, Keys.Right, Keys.Up, Keys.Left, Keys.Left, Keys.Left,
                Keys.Down, Keys.Down, Keys.Down, Keys.Right, Keys.Down);
            // Eleven Lefts take the music volume down to 0. MediaPlayer.Volume follows at once, as
            // the assert below shows.
            for (int i = 0; i < 11; i++)
                game.Press(Keys.Left);
            Open<OptionsScreen>(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Left, Keys.Right, Keys.Right);
            game.Press(Keys.Enter);

            Settings s = Options.Settings;
            Assert.Equal(DifficultyLevel.Easy, s.Difficulty);
            Assert.Equal(1f, s.EffectsVolume);
            Assert.Equal(0f, s.MusicVolume);
            Assert.Equal(0f, MediaPlayer.Volume);
            Assert.True(s.Vibrations);
            Assert.Equal(TileType.Colored, s.TileType);
        }

        [Fact]
        public void CancelDiscardsTheEditsAndDefaultsKeepTheHelpAndTutorialFlags()
        {
            ToHelpAndOptions();
            Settings edited = new Settings().Default(false, true);
            edited.Difficulty = DifficultyLevel.Hard;
            edited.ComboMode = false;
            Options.Settings = edited;
            Options.Save(game.Manager);

            // After Y, Escape cancels: the same edited object stays in use, and storage still
            // holds Hard.
            Open<OptionsScreen>(Keys.Enter, Keys.Y);
            game.Press(Keys.Escape);
            Assert.Same(edited, Options.Settings);
            Options.Load(game.Manager);
            Assert.Equal(DifficultyLevel.Hard, Options.Settings.Difficulty);

            Open<OptionsScreen>(Keys.Enter, Keys.Y);
            // Y then Enter saves defaults: Normal difficulty and combos on, while the help and
            // tutorial flags of edited (false and true) are kept.
            game.Press(Keys.Enter);
            // Put back before loading, so only what is read from storage can change the values
            // asserted.
            Options.Settings = edited;
            Options.Load(game.Manager);
            Settings s = Options.Settings;
            Assert.Equal(DifficultyLevel.Normal, s.Difficulty);
            Assert.True(s.ComboMode);
            Assert.False(s.ShowHelpScreen);
            Assert.True(s.ShowTutorial);
        }

        [Fact]
        public void StorageAndLoadReadTheSavedOptionsAndKeepTheOnesInUseWhenTheFileIsDamaged()
        {
            ToHelpAndOptions();
            Settings saved = new Settings().Default(true, true);
            saved.Difficulty = DifficultyLevel.Easy;
            Options.Settings = saved;
            Options.Save(game.Manager);
            Options.Settings = new Settings().Default(true, true);

            // X reads the saved options, bringing back the Easy difficulty.
            Open<OptionsScreen>(Keys.Enter, Keys.X);
            Assert.Equal(DifficultyLevel.Easy, Options.Settings.Difficulty);
            game.Press(Keys.Escape);
            Settings inUse = Options.Settings;

            // Opens the container named from the game and player one's gamertag, then overwrites
            // Options.xml with a single '<' byte, which is not a whole XML document. Load must
            // then keep the same settings object in use.
            string name = Itza.Instance.GameName + "_" + game.Manager.GetProfile(PlayerIndex.One).Gamertag;
            using (StorageContainer container = game.Manager.Device.OpenContainer(name))
            using (Stream stream = container.OpenFile("Options.xml", FileMode.Create))
                stream.WriteByte((byte)'<');
            Options.Load(game.Manager);
            Assert.Same(inUse, Options.Settings);
        }

        [Fact]
        public void HowToPlayPagesStopAtBothEndsAndOnlyBackClosesIt()
        {
            ToHelpAndOptions();
            // Left on page 0 stays put, and ten Rights stop on page 6, the last page.
            HelpScreen help = Open<HelpScreen>(Keys.Down, Keys.Enter, Keys.Left);
            Assert.Equal(0, Page(help));
            for (int i = 0; i < 10; i++)
                game.Press(Keys.Right);
            Assert.Equal(6, Page(help));

            // Enter and X leave the help screen open (Open asserts it) and do not change the
            // show-help flag.
            Open<HelpScreen>(Keys.Enter, Keys.X);
            Assert.True(Options.Settings.ShowHelpScreen);
            Back<SettingsScreen>(help);
        }

        [Fact]
        public void ExitAsksFirstAndOnlyYesClosesTheGame()
        {
            int exiting = 0;
            // The handler counts exit requests and cancels them, so the shared game keeps running
            // for the other tests.
            EventHandler<ExitingEventArgs> onExiting = (sender, e) => { exiting++; e.Cancel = true; };
            game.Game.Exiting += onExiting;
            try
            {
                game.ToMainMenu();
                // Up from the first entry reaches Exit, which opens a confirmation instead of
                // exiting.
                Open<MessageBoxScreen>(Keys.Up, Keys.Enter);
                game.Press(Keys.Escape);
                game.RunUntil(() => game.Focused is MainMenuScreen);
                // One game frame, in which any pending exit request would raise Exiting; none did,
                // so Escape declined.
                game.Game.RunOneFrame();
                Assert.Equal(0, exiting);

                // After Escape, the menu is still on Exit, so Enter asks again and a second Enter
                // confirms.
                Open<MessageBoxScreen>(Keys.Enter);
                game.Press(Keys.Enter);
                game.Game.RunOneFrame();
                Assert.Equal(1, exiting);
            }
            finally
            {
                game.Game.Exiting -= onExiting;
            }
        }
    }

    /// <summary>
    /// ExceptionTrap is a game of its own, so it runs with the other tests that make their own game.
    /// </summary>
    [Collection("Game")]
    public class ExceptionTrapTests
    {
        /// <summary>
        /// Used as both the exception's text and the string whose size the font measures.
        /// </summary>
        const string Message = "Level 7 could not be read";

        /// <summary>
        /// A game that fails as it starts.
        /// </summary>
        class FailingGame : Game
        {
            /// <summary>
            /// Building the GraphicsDeviceManager gives the game a device, so Run gets as far as
            /// LoadContent, which throws.
            /// </summary>
            public FailingGame() { new GraphicsDeviceManager(this); }

            protected override void LoadContent() { throw new InvalidOperationException(Message); }
        }

        /// <summary>
        /// Has the trap draw its frame into a target of the window's size, reads it back and ends
        /// the trap.
        /// </summary>
        class Capture : DrawableGameComponent
        {
            public Color[] Pixels;
            RenderTarget2D target;

            public Capture(Game game) : base(game) { }

            public override void Update(GameTime gameTime)
            {
                // The 1280 by 720 target is made once. It is set in every Update, so that frame's
                // drawing goes into it instead of the window.
                if (target == null)
                    target = new RenderTarget2D(GraphicsDevice, 1280, 720);
                GraphicsDevice.SetRenderTarget(target);
            }

            public override void Draw(GameTime gameTime)
            {
                // The target is taken off the device before its pixels are read back. Exit then
                // ends the trap's Run after this frame.
                GraphicsDevice.SetRenderTarget(null);
                Pixels = new Color[1280 * 720];
                target.GetData(Pixels);
                Game.Exit();
            }
        }

        /// <summary>
        /// As Program does: the failed game is disposed, then the trap runs with its exception.
        /// </summary>
        [Fact]
        public void AnExceptionEscapingTheGameIsShownByTheTrap()
        {
            // Stays null if Run does not throw; the trap is then given null.
            Exception escaped = null;
            try
            {
                using (FailingGame failing = new FailingGame())
                    failing.Run();
            }
            catch (Exception e)
            {
                escaped = e;
            }

            using (ExceptionTrap trap = new ExceptionTrap(escaped))
            {
                Capture capture = new Capture(trap);
                trap.Components.Add(capture);
                trap.Run();

                // The message's size in the trap's font sets the box its pixels must fall in.
                Vector2 size = trap.Content.Load<SpriteFont>(@"Fonts\ExceptionFont").MeasureString(Message);
                // The limits start past opposite edges, so the first bright pixel sets both.
                int left = 1280, right = -1;
                for (int i = 0; i < capture.Pixels.Length; i++)
                {
                    // Pixels whose red channel is below 128 are skipped; the rest count as text.
                    // Each one must lie within the rows from 50 to 50 plus the text height.
                    if (capture.Pixels[i].R < 128)
                        continue;
                    int x = i % 1280, y = i / 1280;
                    Assert.InRange(y, 50, 50 + size.Y);
                    left = Math.Min(left, x);
                    right = Math.Max(right, x);
                }
                // The text must start between x = 50 and 55 and end within 10 pixels of 50 plus
                // its measured width.
                Assert.InRange(left, 50, 55);
                Assert.InRange(right, 50 + size.X - 10, 50 + size.X);
            }
        }
    }
}
