using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Sybetra.Interface;

namespace Itza
{
    /// <summary>
    /// The game's title drawn over the background and kept drawn under the menus: full size under
    /// the start screen, half size above the main menu.
    /// </summary>
    class TitleScreen : GameScreen
    {
        private float scale;
        private SpriteFont titleFont;

        public TitleScreen(float scale)
        {
            this.scale = scale;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// The first title is added before StartScreen loads SpriteManager, so the font comes
        /// straight from the game's content manager.
        /// </summary>
        public override void LoadContent()
        {
            titleFont = ScreenManager.Game.Content.Load<SpriteFont>(@"Textures\Fonts\GameTitleFont");
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passing false for coveredByOtherScreen keeps the title on under the menus.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Rectangle safeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;

            Color color = new Color(255, 255, 0, (int)TransitionAlpha);
            Color shadow = new Color(0, 0, 0, (int)TransitionAlpha);

            // Centred 135 pixels below the top of the safe area, half way to the first main menu
            // entry, so the start prompt in the middle of the screen stays clear at full size.
            Vector2 size = titleFont.MeasureString(Itza.Instance.GameName) * scale;
            Vector2 position = new Vector2(safeArea.X + (safeArea.Width - size.X) / 2,
                safeArea.Y + 135 - size.Y / 2);

            spriteBatch.Begin();
            HelperFunctions.DrawText(spriteBatch, titleFont, Itza.Instance.GameName, position, color, shadow, scale);
            spriteBatch.End();
        }
    }
}
