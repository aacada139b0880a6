using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Sybetra.Interface;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Itza.Tests
{
    /// <summary>
    /// The one running game that the game tests share: SpriteManager keeps its content for the
    /// whole run, so a second game in the process would draw with the first one's textures.
    /// Frames are driven by hand and key presses go to the focused screen as the ScreenManager
    /// hands them on.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public readonly Itza Game;
        public readonly ScreenManager Manager;
        public readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "itza-tests-" + Guid.NewGuid());
        TimeSpan total;

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveFolder);
            Game = new Itza();
            Game.RunOneFrame();
            Manager = Game.Components.OfType<ScreenManager>().Single();
        }

        /// <summary>
        /// Runs frames of the given length through the screens.
        /// </summary>
        public void Frames(int count, double seconds = 0.05)
        {
            TimeSpan elapsed = TimeSpan.FromSeconds(seconds);
            for (int i = 0; i < count; i++)
            {
                total += elapsed;
                GameTime gameTime = new GameTime(total, elapsed);
                Manager.Update(gameTime);
                Manager.Draw(gameTime);
            }
        }

        /// <summary>
        /// Runs frames until the condition holds; fails after the given number of frames.
        /// </summary>
        public void RunUntil(Func<bool> condition, int maxFrames = 400)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                Frames(1);
            Assert.True(condition(), "the game did not get there in " + maxFrames + " frames");
        }

        /// <summary>
        /// Presses keys on the keyboard (player one) and pad buttons on the given pad, for one frame.
        /// </summary>
        public void Press(params Keys[] keys)
        {
            Press(PlayerIndex.One, keys, new Buttons[0]);
        }

        public void Press(PlayerIndex player, params Buttons[] buttons)
        {
            Press(player, new Keys[0], buttons);
        }

        void Press(PlayerIndex player, Keys[] keys, Buttons[] buttons)
        {
            InputState input = Manager.Input;
            int i = (int)player;
            input.LastKeyboardStates[i] = new KeyboardState();
            input.LastGamePadStates[i] = new GamePadState();
            input.CurrentKeyboardStates[i] = new KeyboardState(keys);
            input.CurrentGamePadStates[i] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons);
            Focused.HandleInput(input);
            Frames(1);
        }

        /// <summary>
        /// The screen that gets the input: the top one that is on or coming on.
        /// </summary>
        public GameScreen Focused
        {
            get
            {
                return Manager.GetScreens().Last(s => s.ScreenState == ScreenState.TransitionOn
                    || s.ScreenState == ScreenState.Active);
            }
        }

        /// <summary>
        /// Reads a private field, for state that nothing public shows.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public T Screen<T>() where T : GameScreen
        {
            return Manager.GetScreens().OfType<T>().LastOrDefault();
        }

        /// <summary>
        /// Clears the screens and starts again from the start screen, as the game opens.
        /// </summary>
        public void Restart()
        {
            foreach (GameScreen screen in Manager.GetScreens())
                Manager.RemoveScreen(screen);
            Manager.AddScreen(new BackgroundScreen(), null);
            Manager.AddScreen(new TitleScreen(1f), null);
            Manager.AddScreen(new StartScreen(Game), null);
            RunUntil(() => Focused is StartScreen && Focused.ScreenState == ScreenState.Active);
        }

        /// <summary>
        /// From the start screen, Enter opens the main menu.
        /// </summary>
        internal MainMenuScreen ToMainMenu()
        {
            Restart();
            Press(Keys.Enter);
            RunUntil(() => Focused is MainMenuScreen && Focused.ScreenState == ScreenState.Active);
            return (MainMenuScreen)Focused;
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("Itza")]
    public class ItzaCollection : ICollectionFixture<GameFixture>
    {
    }
}
