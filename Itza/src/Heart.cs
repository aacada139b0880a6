using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Itza
{
    /// <summary>
    /// The lives icon in the score panel, beating once a second.
    /// </summary>
    public class Heart
    {
        private float timer;
        private float scale = 1;

        public void Update(GameTime gameTime)
        {
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Grows by up to a tenth and back once a second.
            scale = 1 + 0.1f * (float)Math.Abs(Math.Sin(timer * MathHelper.Pi));
        }

        /// <summary>
        /// Draws the heart centred on position, where Ixchel's heart lands.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 position)
        {
            Vector2 origin = new Vector2(SpriteManager.Heart.Width / 2, SpriteManager.Heart.Height / 2);
            spriteBatch.Draw(SpriteManager.Heart, position, null, Color.White, 0, origin, scale, SpriteEffects.None, 0);
        }
    }
}
