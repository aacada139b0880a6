/*
 * A semi-transparent heart sprite travels from a start point to a target along a curve with two
 * randomised control points, each derived from the start coordinates. The BezierSprite base class
 * holds the shared movement fields that this constructor fills in, and Draw renders the heart
 * wherever the current position is.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using ItzaData;
using Sybetra.Interface;

namespace Itza
{
    public class Ixchel : BezierSprite
    {
        public Ixchel(Vector2 from, Vector2 to)
        {
            // Centre of the heart texture, so the sprite is drawn centred on its position rather
            // than from its top-left corner.
            origin = new Vector2(SpriteManager.Heart.Width / 2, SpriteManager.Heart.Height / 2);
            this.from = from;
            // Control points scale the start coordinates: for a start at (200, 400), p1.X falls in
            // 20–300 and p1.Y in 40–200.
            p1 = new Vector2(from.X * HelperFunctions.RandomFloat(0.1f, 1.5f), from.Y * HelperFunctions.RandomFloat(0.1f, 0.5f));
            p2 = new Vector2(from.X * HelperFunctions.RandomFloat(0.5f, 2), from.Y * HelperFunctions.RandomFloat(0.5f, 1));
            this.to = to;
            // White tint with alpha 191 of 255.
            color = new Color(255, 255, 255, 191);
            timer = 0;
            movementSpeed = 0.65f;
            toRemove = false;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Once flagged for removal, the heart is no longer drawn.
            if (toRemove)
                return;

            spriteBatch.Draw(SpriteManager.Heart, position, null, color, 0, origin, 1, SpriteEffects.None, 0);
        }
    }
}
