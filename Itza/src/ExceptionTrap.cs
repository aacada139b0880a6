using System;
using System.Collections;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Sybetra.Interface;

namespace Itza
{
    /// <summary>
    /// Runs after an exception has escaped the game: shows its message until Escape or Back is
    /// pressed.
    /// </summary>
    public class ExceptionTrap : Game
    {
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private Exception exception;

        public ExceptionTrap(Exception exception)
        {
            this.exception = exception;
            // The failed game's GL context went with its window, but MonoGame still holds it for
            // deletion on this game's first frame, which would crash there.
            ((IList)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Content.Load<SpriteFont>(@"Fonts\ExceptionFont");
        }

        protected override void Update(GameTime gameTime)
        {
            bool back = Keyboard.GetState().IsKeyDown(Keys.Escape);
            for (PlayerIndex player = PlayerIndex.One; player <= PlayerIndex.Four; player++)
                back |= GamePad.GetState(player).Buttons.Back == ButtonState.Pressed;

            if (back)
                Exit();

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            Rectangle safeArea = GraphicsDevice.Viewport.TitleSafeArea;
            string text = HelperFunctions.WrapText(font, exception.Message, safeArea.Width - 100);

            spriteBatch.Begin();
            spriteBatch.DrawString(font, text, new Vector2(safeArea.X + 50, safeArea.Y + 50), Color.White);
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
