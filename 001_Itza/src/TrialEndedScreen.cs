using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Sybetra.Interface;

namespace Itza
{
    /// <summary>
    /// Popup telling the player that this needs the full game: A opens the marketplace, B goes
    /// back, which after a game means back to the main menu.
    /// </summary>
    class TrialEndedScreen : InfoScreen
    {
        #region Fields

        private Button buttonA;
        private Button buttonB;

        private Texture2D back;

        private bool fadeInButtonA;
        private bool fadeInButtonB;

        /// <summary>
        /// True when the game ended at the end of the trial, rather than a menu entry being closed
        /// to the trial.
        /// </summary>
        private bool fromGame;

        private string message;

        #endregion

        #region Initialization

        /// <summary>
        /// The flags choose whether the A and B prompts fade with the screen transition.
        /// </summary>
        public TrialEndedScreen(bool fadeInButtonA, bool fadeInButtonB, bool fromGame)
            : base("Trial Ended")
        {
            IsPopup = true;

            this.fadeInButtonA = fadeInButtonA;
            this.fadeInButtonB = fadeInButtonB;
            this.fromGame = fromGame;

            if (fromGame)
                message = "You have played every level of the trial.\nBuy the full game to play on.";
            else
                message = "This is part of the full game.\nBuy the full game to play it.";
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            SpriteFont font = SpriteManager.Fonts[7];

            back = content.Load<Texture2D>("UI\\Help\\helpbox");

            buttonA = new Button(content, font, Buttons.A, "Buy Now");
            buttonA.UseScreenFade = fadeInButtonA;
            buttonB = new Button(content, font, Buttons.B, "Back");
            buttonB.UseScreenFade = fadeInButtonB;

            base.LoadContent();
        }

        #endregion

        #region Handle Input

        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            PlayerIndex playerIndex;

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                Instance.PlaySound(AudioEffects.Confirm);
                new Marketplace(this).Show(playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                Instance.PlaySound(AudioEffects.MenuCancel);
                OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// After a game, back leaves the ended game for the main menu, as the pause menu's quit
        /// does.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();

            if (fromGame)
            {
                LoadingScreen.Load(ScreenManager, false,
                    ScreenManager.Profiles.ControllingPlayer, new BackgroundScreen(),
                    new TitleScreen(0.5f), new MainMenuScreen(true, true));
            }
        }

        #endregion

        #region Draw

        public override void Draw(GameTime gameTime)
        {
            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 4 / 7);

            Rectangle viewPort = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Color color = new Color(255, 255, 255, (int)TransitionAlpha);
            Color shadowColor = new Color(0, 0, 0, (int)TransitionAlpha);

            // The box is laid out as in the controller screen: centred, reaching 51 pixels above
            // and 52 below the texture, with a button strip along its bottom.
            Vector2 position = new Vector2(viewPort.X + (viewPort.Width - back.Width) / 2, viewPort.Y + (viewPort.Height - back.Height) / 2);
            Rectangle backDestination = new Rectangle((int)position.X + 1, (int)position.Y - 51, back.Width + 1, back.Height + 103);
            Rectangle gradientDestination = new Rectangle(backDestination.X + 11,
                backDestination.Y + backDestination.Height - 52, backDestination.Width - 21, 40);

            SpriteFont font = SpriteManager.Fonts[5];
            Vector2 messageSize = font.MeasureString(message);
            Vector2 messagePosition = new Vector2(position.X + (back.Width - messageSize.X) / 2,
                position.Y + (back.Height - messageSize.Y) / 2);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            {
                spriteBatch.Draw(back, backDestination, color);
                spriteBatch.Draw(SpriteManager.OptionsBorder, Vector2.Zero, color);

                HelperFunctions.DrawText(spriteBatch, font, message, messagePosition, color, shadowColor);

                spriteBatch.Draw(SpriteManager.BottomGradient, gradientDestination, color);
                buttonA.Position = new Vector2(position.X + back.Width - buttonA.Size.X - 25, gradientDestination.Y + 12);
                buttonA.Draw(spriteBatch, TransitionAlpha);
                buttonB.Position = new Vector2(buttonA.Position.X - buttonB.Size.X - 20, buttonA.Position.Y);
                buttonB.Draw(spriteBatch, TransitionAlpha);
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }

        #endregion
    }
}
