using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Sybetra;
using Sybetra.Interface;

namespace Itza
{
    /// <summary>
    /// The loading screen coordinates transitions between the menu system and the
    /// game itself normally you would use this to load game specific content as the Game class
    /// can be used as a shared class between multiple screens
    /// </summary>
    internal class LoadingScreen : GameScreen
    {
        private bool loadingIsSlow;
        private bool otherScreensAreGone;
        private bool keepBackground;

        /// <summary>
        /// Screens added once the previous screens have gone; null entries are skipped.
        /// </summary>
        private GameScreen[] screensToLoad;

        /// <summary>
        /// The constructor is private: loading screens should
        /// be activated via the static Load method instead
        /// </summary>
        private LoadingScreen(ScreenManager screenManager, bool loadingIsSlow,
            GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// The constructor is private: loading screens should
        /// be activated via the static Load method instead
        /// </summary>
        private LoadingScreen(ScreenManager screenManager, bool loadingIsSlow, bool keepBackground,
            GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;

            this.keepBackground = keepBackground;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Activates the loading screen
        /// </summary>
        public static void Load(ScreenManager screenManager, bool loadingIsSlow,
                                PlayerIndex? controllingPlayer, params GameScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            // Create and activate the loading screen
            LoadingScreen loadingScreen = new LoadingScreen(screenManager, loadingIsSlow, screensToLoad);

            screenManager.AddScreen(loadingScreen, controllingPlayer);
        }

        /// <summary>
        /// Activates the loading screen
        /// </summary>
        public static void Load(ScreenManager screenManager, bool loadingIsSlow, bool keepBackground,
                                PlayerIndex? controllingPlayer, params GameScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off
            foreach (GameScreen screen in screenManager.GetScreens())
            {
                // With keepBackground, BackgroundScreen instances stay on the stack and everything
                // else is told to exit.
                if (keepBackground)
                {
                    if (screen.GetType() != typeof(BackgroundScreen))
                        screen.ExitScreen();
                }
                else
                    screen.ExitScreen();
            }

            // Create and activate the loading screen
            LoadingScreen loadingScreen = new LoadingScreen(screenManager, loadingIsSlow, keepBackground, screensToLoad);

            screenManager.AddScreen(loadingScreen, controllingPlayer);
        }


        /// <summary>
        /// Updates the loading screen
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // If all the previous screens have finished transitioning
            // off, it is time to actually perform the load
            if (otherScreensAreGone)
            {
                // The loading screen removes itself before adding the new screens, so it is never
                // drawn alongside them.
                ScreenManager.RemoveScreen(this);

                foreach (GameScreen screen in screensToLoad)
                {
                    if (screen != null)
                    {
                        // New screens inherit the player who controlled the loading screen.
                        ScreenManager.AddScreen(screen, ControllingPlayer);
                    }
                }

                // Once the load has finished, we use ResetElapsedTime to tell
                // the  game's timing mechanism that we have just finished
                // a very long frame, and that it should not try to catch up
                ScreenManager.Game.ResetElapsedTime();
            }
        }


        /// <summary>
        /// Draws the loading screen
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // If we are the only active screen, that means all the previous screens
            // must have finished transitioning off. We check for this in the Draw
            // method, rather than in Update, because it isn't enough just for the
            // screens to be gone: in order for the transition to look good we must
            // have actually drawn a frame without them before we perform the load
            if (!keepBackground)
            {
                // When only this screen is left, the old screens are gone.
                if ((ScreenState == ScreenState.Active) &&
                    (ScreenManager.GetScreens().Length == 1))
                {
                    otherScreensAreGone = true;
                }
            }
            else
            {
                // With a kept background the count is expected to be 3: this screen plus two
                // retained screens. A different number of kept screens would stop the load from
                // ever starting.
                if ((ScreenState == ScreenState.Active) &&
                    (ScreenManager.GetScreens().Length == 3))
                {
                    otherScreensAreGone = true;
                }
            }

            // The gameplay screen takes a while to load, so we display a loading
            // message while that is going on, but the menus load very quickly, and
            // it would look silly if we flashed this up for just a fraction of a
            // second while returning from the game to the menus. This parameter
            // tells us how long the loading is going to take, so we know whether
            // to bother drawing the message.
            if (loadingIsSlow)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                SpriteFont font = ScreenManager.Font;

                Rectangle titleSafeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
                Vector2 titleDimensions = new Vector2(titleSafeArea.Width, titleSafeArea.Height);
                Vector2 titleLocation = new Vector2(titleSafeArea.X, titleSafeArea.Y);

                string message = "Loading...";

                // Center the text in the viewport.
                Vector2 textSize = font.MeasureString(message);
                // Centres the text in the title-safe area. For example, a width of 1152 and a text
                // width of 152 give an X offset of (1152 - 152) / 2 = 500.
                Vector2 position = titleLocation + (titleDimensions - textSize) / 2;

                // Alpha follows TransitionAlpha, so the message fades with the screen's
                // transition.
                Color color = new Color(255, 255, 255, (int)TransitionAlpha);

                // Draw the text.
                spriteBatch.Begin();
                spriteBatch.DrawString(font, message, position, color);
                spriteBatch.End();
            }
        }
    }
}
