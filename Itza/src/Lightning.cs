using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Itza
{
    /// <summary>
    /// A bolt from one point to another that strikes after a delay and fades out. The texture,
    /// SpriteManager.Lightning[type], lies left to right and is stretched to reach.
    /// </summary>
    public class Lightning
    {
        // How long a strike shows, in milliseconds.
        private const float Duration = 150f;

        private Texture2D texture;
        private Vector2 from;
        private Vector2 origin;
        private Vector2 scale;
        private float rotation;
        private float delay;
        private float timer;

        /// <summary>
        /// Strikes after delay milliseconds, counted as Tile.Explode counts them.
        /// </summary>
        public Lightning(int type, Vector2 from, Vector2 to, float delay)
        {
            texture = SpriteManager.Lightning[type];
            this.from = from;
            this.delay = delay;

            Vector2 bolt = to - from;
            rotation = (float)Math.Atan2(bolt.Y, bolt.X);
            scale = new Vector2(bolt.Length() / texture.Width, 1);
            origin = new Vector2(0, texture.Height / 2);
        }

        /// <summary>
        /// True once the strike has faded out.
        /// </summary>
        public bool IsFinished
        {
            get { return timer >= delay + Duration; }
        }

        public void Update(GameTime gameTime)
        {
            timer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (timer < delay || IsFinished)
                return;

            float alpha = 1 - (timer - delay) / Duration;
            spriteBatch.Draw(texture, from, null, Color.White * alpha, rotation, origin, scale, SpriteEffects.None, 0);
        }
    }
}
