/*
 * Shows a clock image with a signed time amount beside it, and keeps the power-up effect and time
 * for callers to read. The constructor sets the path points and drawing state inherited from
 * BezierSprite. Draw renders the image and label until toRemove is set.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sybetra.Interface;

namespace Itza
{
    public class Clock : BezierSprite
    {
        string text;
        int time;

        PowerUpParticleEffectsEnum powerUpEffect;

        public int Time
        {
            get { return time; }
        }

        public PowerUpParticleEffectsEnum PowerUpEffect
        {
            get { return powerUpEffect; }
        }

        public Clock(PowerUpParticleEffectsEnum powerUpEffect, int time,
            Vector2 from, Vector2 to)
        {
            // The origin is a quarter of the texture's width and height, measured in unscaled
            // texture pixels.
            origin = new Vector2(SpriteManager.Clock.Width/4,
                SpriteManager.Clock.Height/4);

            this.powerUpEffect = powerUpEffect;
            this.time = time;
            // Negative values already carry their minus sign, so only zero and positive values get
            // "+": 5 gives "+5", 0 gives "+0", -3 gives "-3".
            this.text = (time < 0) ? time.ToString() : "+" + time.ToString();

            this.from = from;
            // The intermediate points are random multiples of from; from (200, 400) gives p1 X in
            // 20..300 and Y in 40..200.
            this.p1 = new Vector2(from.X * HelperFunctions.RandomFloat(0.1f, 1.5f),
                from.Y * HelperFunctions.RandomFloat(0.1f, 0.5f));
            this.p2 = new Vector2(from.X * HelperFunctions.RandomFloat(0.5f, 2),
                from.Y * HelperFunctions.RandomFloat(0.5f, 1));
            this.to = to;

            // Alpha 191 keeps the sprite partly transparent.
            color = new Color(255, 255, 255, 191);
            timer = 0;
            movementSpeed = 0.65f;
            toRemove = false;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (toRemove) return;

            spriteBatch.Draw(SpriteManager.Clock, position, null,
                color, 0, origin, 0.5f, SpriteEffects.None, 0);

            // The label sits 38 pixels right of and 2 pixels above the image position.
            HelperFunctions.DrawText(spriteBatch, SpriteManager.Fonts[(int)ItzaData.FontsEnum.HelpFont], text,
                new Vector2(position.X + 38, position.Y - 2), Color.White, Color.Black);
        }
    }
}
