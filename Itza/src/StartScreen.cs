/*
 * Shows a pulsing "Press Start" prompt and, once a gamertag is given, a loading line beneath it.
 * Update moves transPos back and forth between 0.75 and 1.0, and Draw turns it into the text
 * alpha. The first Start or menu-select press from any pad makes that pad the controlling player
 * and latches startPressed so later presses are ignored. It then either prompts for a storage
 * device or shows the main menu.
 */
using System;
using Sybetra.Interface;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Itza
{
    internal class StartScreen : GameScreen
    {
        // Position for start screen transitions
        private float transPos;
        /// <summary>
        /// True while transPos is falling; it flips at each end of the 0.75 to 1.0 range.
        /// </summary>
        private bool decrease;

        // Interface
        private Button buttonStart;
        private SpriteFont textFont;
        private Itza game;
        private bool startPressed;

        // Gamertag
        private string gamerTag = "";

        // Transition timing
        private TimeSpan fade = TimeSpan.FromSeconds(3);

        /// <summary>
        /// The game must be of the Itza type, since this cast throws otherwise.
        /// </summary>
        public StartScreen(Game game)
        {
            this.game = (Itza)game;
            decrease = true;
            startPressed = false;
        }

        public override void LoadContent()
        {
            // Loads the shared sprites and fonts before the fonts below are read from
            // SpriteManager.
            SpriteManager.LoadContent(ScreenManager, ScreenManager.Game.Content);

            SpriteFont font = SpriteManager.Fonts[(int)ItzaData.FontsEnum.ButtonFont];
            textFont = SpriteManager.Fonts[(int)ItzaData.FontsEnum.MenuTitleFont];

            // Create button for start
            buttonStart = new Button(ScreenManager.Game.Content, font, Buttons.Start, "")
            {
                Scale = 0.5f,
                UseScreenFade = false,
            };
        }

        /// <summary>
        /// Sets the gamertag shown under the prompt; an empty string hides that line.
        /// </summary>
        public void LoadingFor(string gamerTag)
        {
            this.gamerTag = gamerTag;
        }

        public override void HandleInput(InputState input)
        {
			// Don't allow multiple presses
			if (startPressed)
				return;

            if (input == null)
                throw new ArgumentNullException("input");

            PlayerIndex playerIndex;

            // Try to load the main menu.
            if (input.IsMenuSelect(null, out playerIndex) ||
                input.IsNewButtonPress(Buttons.Start, null, out playerIndex))
            {
                // Keep from pressing multiple times
                startPressed = true;

                // Fade out button and move to main menu
                buttonStart.UseScreenFade = true;

                // Passing null to the checks above accepts any pad, and the pad that pressed
                // becomes the controlling player.
                ScreenManager.Profiles.ControllingPlayer = playerIndex;
                Instance.ShowMainMenuScreen = true;

                try
                {
                    // This will prompt for a new device if the guide is not open.
                    if (!Guide.IsVisible)
                    {
                        ScreenManager.Device.PlayerToPrompt = 
                            playerIndex;
                        ScreenManager.Device.PromptForDevice();
                    }
                    // Load main menu
                    else
                    {
                        game.ShowMainMenuScreen(playerIndex);
                    }
                }
                catch
                {
                    // Ignore failures here
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            // The fraction of the 3-second fade that elapsed this frame, so transPos changes by
            // 1/3 per second and each 0.25 leg takes 0.75 seconds.
            float update = (float)(gameTime.ElapsedGameTime.TotalMilliseconds /
                                   fade.TotalMilliseconds);

            if (decrease)
            {
                // transPos starts at 0, so the first clamp lifts it to 0.75 and turns decrease
                // off. The clamp returns the bound exactly, which lets the equality checks detect
                // each end.
                transPos = MathHelper.Clamp(transPos - update, 0.75f, 1.0f);
                decrease = !(transPos == 0.75f);
            }
            else
            {
                transPos = MathHelper.Clamp(transPos + update, 0.75f, 1.0f);
                decrease = transPos == 1.0f;
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            // The blank gap in the string is where the Start button icon is drawn, 88 pixels from
            // the text's left edge.
            string pressStart = "Press     to start";

            // Get drawing tools
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

            // Align texts
            Vector2 pressStartSize = textFont.MeasureString(pressStart);
            Vector2 pressStartPosition = new Vector2(
                (viewportSize.X - pressStartSize.X) / 2,
                (viewportSize.Y - pressStartSize.Y) / 2);

            // Alpha for fading in/out
            Color color = new Color(255, 255, 255,
                (int)(255 * Math.Pow(transPos, 2)));
            // The alpha above is 255 times transPos squared: 0.75 gives about 143, and 1.0 gives
            // 255.
            Color shadow = new Color(0, 0, 0, (int)color.A);

            // Draw tagline
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            HelperFunctions.DrawText(spriteBatch, textFont,
                                     pressStart, pressStartPosition,
                                     color, shadow);
            buttonStart.Position = new Vector2(pressStartPosition.X + 88,
                pressStartPosition.Y);
            buttonStart.Draw(spriteBatch, color, shadow, TransitionAlpha);

            // Display gamertag if loading
            if (gamerTag != "")
            {
                pressStart = "Loading data for " + gamerTag;
                pressStartSize = textFont.MeasureString(pressStart);
                // The loading line is centered horizontally, 40 pixels below the prompt.
                pressStartPosition = new Vector2(
                    (viewportSize.X - pressStartSize.X) / 2,
                    pressStartPosition.Y + 40);

                HelperFunctions.DrawText(spriteBatch, textFont,
                                         pressStart, pressStartPosition,
                                         color, shadow);
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
