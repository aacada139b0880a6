using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Sybetra.Interface;

namespace Itza
{
    /// <summary>
    /// Medal icon drawn horizontally centred in a viewport at a caller-given height.
    /// </summary>
    public class PowerUpMedal
    {
        // Position
        private Vector2 position;
        private Vector2 center;

        // Texture info
        private Texture2D sprite;
        private float width;
        private float height;

        // Properties
        /// <summary>
        /// Position of the power up medal
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
        }

        /// <summary>
        /// Constructor - Just load the sprite
        /// </summary>
        public PowerUpMedal()
        {
            // Load sprite
            sprite = SpriteManager.PowerUpMedal;
            // Size is taken from the shared sprite once; the draw origin is its centre, so
            // positions below add center back to mean top-left placement.
            width = sprite.Width;
            height = sprite.Height;

            // Offsets
            center = new Vector2(width / 2.0f, height / 2.0f);
        }

        /// <summary>
        /// Draw - Center the spot on screen
        /// </summary>
        public void Draw(Viewport viewport, Vector2 position, SpriteBatch spriteBatch)
        {
            // Assign our position
            this.position = new Vector2(viewport.X + center.X + (viewport.Width - width) / 2,
                                        position.Y + center.Y + 3);

            // Draw the icon
            spriteBatch.Draw(sprite, this.position, null, Color.White, 0.0f, center, 1.0f, SpriteEffects.None, 0.0f);
        }
    }
}
