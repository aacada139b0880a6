using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Sybetra;
using Sybetra.Interface;

using ProjectMercury;

namespace Itza
{
    /// <summary>
    /// A screen meant to display data pertaining to 
    /// the game at large, with a title drawn at the top.
    /// </summary>
    abstract class WideInfoScreen : GameScreen
    {
        #region Declarations

        // The menu's title
        string menuTitle;

        protected string Title
        {
            get { return menuTitle; }
            set { menuTitle = value; }
        }

        #endregion

        #region Initialization

        public WideInfoScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            base.LoadContent();
        }

        public override void HandleInput(InputState input)
        {
            // back-button exits the screen
            PlayerIndex playerIndex;
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// When we get cancelled when the code should exit
        /// this screen.
        /// </summary>
        /// <param name="playerIndex"></param>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime,
                                    bool otherScreenHasFocus,
                                    bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // InfoTitleFont is the Chimichanga font, from the order of the adds in
            // SpriteManager.LoadContent, which must have run before the first Draw.
            SpriteFont font = SpriteManager.Fonts[(int)ItzaData.FontsEnum.InfoTitleFont];
            Rectangle titleSafeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            // Squaring the transition position eases the slide, so the title moves slowly near its
            // resting place and faster as it leaves.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            spriteBatch.Begin();

            float TextMultiplier = 1.0f;
            Vector2 TrueTextSize = font.MeasureString(menuTitle);
            // Centres the title horizontally within the title-safe area, 25 pixels below its top.
            Vector2 position = new Vector2(titleSafeArea.X + (titleSafeArea.Width - TrueTextSize.X) / 2,
                titleSafeArea.Y + 25);

            Color titleColor = new Color(255, 255, 0, (int)TransitionAlpha);
            Color shadowColor = new Color(0, 0, 0, (int)titleColor.A);
            // At full transition (position 1) the title sits 100 pixels above its resting place.
            position.Y -= transitionOffset * 100;

            HelperFunctions.DrawText(spriteBatch, font, menuTitle, position, titleColor, shadowColor, TextMultiplier);

            spriteBatch.End();

        }

        #endregion
    }
}
