/*
 * Shows a popup help panel with a controller picture over the darkened screens beneath it, a B
 * "Back" hint and a plant effect, and removes itself when the controlling player cancels.
 * LoadContent loads the two textures once and builds the button and the PlantManager. Update
 * advances the plants and the shared SpriteManager each frame. Draw positions every element
 * relative to the centered help box. HandleInput leads to CloseScreen, which terminates the plants
 * before removing the screen.
 */
using System;
using Sybetra;
using Sybetra.Interface;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury;

namespace Itza
{
    class ControllerScreen : InfoScreen
    {
        #region Fields

        private Button buttonB;

        private Texture2D back;
        private Texture2D controller;

        private bool fadeInButtonA;
        /// <summary>
        /// Handed to the B button as UseScreenFade in LoadContent, so it decides whether that hint
        /// fades with the screen transition; it must be set before LoadContent runs.
        /// </summary>
        private bool fadeInButtonB;

        private PlantManager plants;

        #endregion

        #region Constructors

        public ControllerScreen()
            : base("Controller")
        {
            // Marked as a popup to match Draw, which darkens the screens drawn beneath rather than
            // covering them.
            IsPopup = true;
        }

        /// <summary>
        /// Same as the parameterless constructor, but also stores the fade flags that LoadContent
        /// reads later.
        /// </summary>
        public ControllerScreen(bool fadeInButtonA, bool fadeInButtonB)
            : base("Controller")
        {
            IsPopup = true;

            this.fadeInButtonA = fadeInButtonA;
            this.fadeInButtonB = fadeInButtonB;
        }

        #endregion

        #region Methods

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            SpriteFont font = SpriteManager.Fonts[(int)ItzaData.FontsEnum.ButtonFont];

            // Textures are loaded only when still null, so a repeated LoadContent keeps them,
            // while the button and the plants are rebuilt on every call.
            if (back == null)
            {
                back = content.Load<Texture2D>("UI\\Help\\helpbox");
            }
            if (controller == null)
            {
                controller = content.Load<Texture2D>("UI\\Help\\controller");
            }

            buttonB = new Button(content, font, Buttons.B, "Back");
            buttonB.UseScreenFade = fadeInButtonB;

            // The plant effect is sized from the viewport and is owned by this screen; CloseScreen
            // terminates it.
            plants = new PlantManager(ScreenManager.GraphicsDevice.Viewport);

            base.LoadContent();
        }

        /// <summary>
        /// Terminates the plants before removing the screen so their effect does not outlive the
        /// popup.
        /// </summary>
        private void CloseScreen()
        {
            if (plants != null)
            {
                plants.Terminate();
            }

            ScreenManager.RemoveScreen(this);
        }

        public override void HandleInput(InputState input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            PlayerIndex playerIndex;

            // Only a cancel from the controlling player counts; the cancel sound plays before the
            // screen is removed.
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                Instance.PlaySound(AudioEffects.Cancel);

                CloseScreen();
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (plants != null)
            {
                plants.Update(gameTime);
            }

            // The shared SpriteManager is advanced here each frame and drawn after this screen's
            // batch ends.
            SpriteManager.Update(gameTime);

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 4 / 7);

            // Center the message text in the viewport.
            Rectangle viewPort = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // TransitionAlpha sets this colour's alpha and also the backdrop fade above, which
            // uses 4/7 of it in integer arithmetic (255 gives 145), so the screens beneath stay
            // partly visible.
            Color color = new Color(255, 255, 255, (int)TransitionAlpha);

            // Centers the help box in the title-safe area, e.g. a safe area at X 64 and 1152 wide
            // with a 600-wide box gives X = 64 + 276 = 340.
            Vector2 position = new Vector2(viewPort.X + (viewPort.Width - back.Width) / 2, viewPort.Y + (viewPort.Height - back.Height) / 2);
            // The box is drawn stretched beyond its texture: it starts 51 pixels higher, one pixel
            // further right, one pixel wider and 103 pixels taller than the centered texture.
            Rectangle backDestination = new Rectangle(
                (int)position.X + 1,
                (int)position.Y - 51,
                back.Width + 1,
                back.Height + 103
                );
            // The controller is centered inside the unstretched box, then moved 30 pixels to the
            // right.
            Vector2 controllerPosition = new Vector2(position.X + (back.Width - controller.Width) / 2 + 30, position.Y + (back.Height - controller.Height) / 2);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            {
                spriteBatch.Draw(back, backDestination, color);
                spriteBatch.Draw(SpriteManager.OptionsBorder, Vector2.Zero, color);
                spriteBatch.Draw(controller, controllerPosition, color);

                // A 40-pixel strip sits 52 pixels above the stretched box's bottom edge, inset 11
                // pixels on the left and 10 on the right (width minus 21).
                Rectangle gradientDestination = new Rectangle(
                    backDestination.X + 11, 
                    backDestination.Y + backDestination.Height - 52, 
                    backDestination.Width - 21, 
                    40
                    );
                spriteBatch.Draw(SpriteManager.BottomGradient, gradientDestination, color);
                // The B hint is right-aligned 25 pixels inside the box's right edge and 12 pixels
                // below the strip's top; it is set every frame because it depends on the button's
                // measured size.
                buttonB.Position = new Vector2(
                    position.X + back.Width - buttonB.Size.X - 25,
                    gradientDestination.Y + 12
                    );
                buttonB.Draw(spriteBatch, TransitionAlpha);

                // Plants are drawn last in the batch, so they appear over the box and the button.
                if (plants != null)
                {
                    plants.Draw(spriteBatch);
                }
            }
            spriteBatch.End();

            // Called after End, outside this screen's sprite batch.
            SpriteManager.Draw();

            base.Draw(gameTime);
        }

        #endregion
    }
}
