using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Sybetra.Interface;

namespace Itza
{
    /// <summary>
    /// Popup box laid out as in the controller screen, holding one centred text, with the A and
    /// B prompts along its bottom.
    /// </summary>
    abstract class BoxScreen : InfoScreen
    {
        #region Fields

        private Texture2D back;
        private Button buttonA;
        private Button buttonB;

        private string labelA;
        private bool fadeInButtonA;
        private bool fadeInButtonB;

        private int font;
        private Color textColor;

        #endregion

        #region Initialization

        /// <summary>
        /// The flags choose whether the A and B prompts fade with the screen transition; the text
        /// is drawn with SpriteManager.Fonts[font] in textColor.
        /// </summary>
        protected BoxScreen(string title, string labelA, bool fadeInButtonA, bool fadeInButtonB,
            int font, Color textColor)
            : base(title)
        {
            IsPopup = true;

            this.labelA = labelA;
            this.fadeInButtonA = fadeInButtonA;
            this.fadeInButtonB = fadeInButtonB;
            this.font = font;
            this.textColor = textColor;
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            SpriteFont buttonFont = SpriteManager.Fonts[(int)ItzaData.FontsEnum.ButtonFont];

            back = content.Load<Texture2D>("UI\\Help\\helpbox");

            buttonA = new Button(content, buttonFont, Buttons.A, labelA);
            buttonA.UseScreenFade = fadeInButtonA;
            buttonB = new Button(content, buttonFont, Buttons.B, "Back");
            buttonB.UseScreenFade = fadeInButtonB;

            base.LoadContent();
        }

        #endregion

        #region Draw

        /// <summary>
        /// The text shown in the middle of the box.
        /// </summary>
        protected abstract string Text { get; }

        public override void Draw(GameTime gameTime)
        {
            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 4 / 7);

            Rectangle viewPort = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Color color = new Color(255, 255, 255, (int)TransitionAlpha);
            Color fontColor = new Color(textColor.R, textColor.G, textColor.B, (int)TransitionAlpha);
            Color shadowColor = new Color(0, 0, 0, (int)TransitionAlpha);

            // The box is centred, reaching 51 pixels above and 52 below the texture, with a button
            // strip along its bottom.
            Vector2 position = new Vector2(viewPort.X + (viewPort.Width - back.Width) / 2, viewPort.Y + (viewPort.Height - back.Height) / 2);
            Rectangle backDestination = new Rectangle((int)position.X + 1, (int)position.Y - 51, back.Width + 1, back.Height + 103);
            Rectangle gradientDestination = new Rectangle(backDestination.X + 11,
                backDestination.Y + backDestination.Height - 52, backDestination.Width - 21, 40);

            string text = Text;
            SpriteFont textFont = SpriteManager.Fonts[font];
            Vector2 textSize = textFont.MeasureString(text);
            Vector2 textPosition = new Vector2(position.X + (back.Width - textSize.X) / 2,
                position.Y + (back.Height - textSize.Y) / 2);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            {
                spriteBatch.Draw(back, backDestination, color);
                spriteBatch.Draw(SpriteManager.OptionsBorder, Vector2.Zero, color);

                HelperFunctions.DrawText(spriteBatch, textFont, text, textPosition, fontColor, shadowColor);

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
