/*
 * Moves small icons along a curved path and draws them, and carries the data for power-up events.
 * BezierSprite holds the shared state: a start, an end, two control points, a timer and a removal
 * flag. Each Update moves the timer forward by elapsed seconds times movementSpeed and places the
 * sprite on a cubic Bezier curve. Once the sprite sits exactly on its end point, it marks itself
 * for removal. Action picks random control points from its start position and chooses an icon by
 * action type. ActionManager only draws its actions; it neither updates nor removes them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sybetra.Interface;

namespace Itza
{
    public class ActionManager : List<Action>
    {
        public void Draw(SpriteBatch spriteBatch)
        {
            ForEach(action => action.Draw(spriteBatch));
        }
    }

    public abstract class BezierSprite
    {
        protected Vector2 origin;
        protected Vector2 from;
        protected Vector2 to;
        protected Vector2 position;
        protected Vector2 p1;
        protected Vector2 p2;
        protected float timer;
        protected float movementSpeed;
        protected float length;
        protected bool toRemove;
        protected Color color;

        public bool ToRemove
        {
            get { return toRemove; }
        }

        public float Length
        {
            get { return length; }
        }

        public abstract void Draw(SpriteBatch spriteBatch);

        public BezierSprite()
        {
            // set default value of length
            length = 0f;
        }

        /// <summary>
        /// Cubic Bezier point by repeated linear interpolation: t of 0 gives p0, 1 gives p3 to within float rounding, and
        /// the control points p1 and p2 only bend the path.
        /// </summary>
        protected Vector2 BezierPoint(float t, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            Vector2 a = Vector2.Lerp(p0, p1, t);
            Vector2 b = Vector2.Lerp(p1, p2, t);
            Vector2 c = Vector2.Lerp(p2, p3, t);

            Vector2 ab = Vector2.Lerp(a, b, t);
            Vector2 bc = Vector2.Lerp(b, c, t);

            return Vector2.Lerp(ab, bc, t);
        }

        public float CalculateLength(int steps)
        {
            length = 0f;
            float fraction;
            Vector2 currentPoint;
            Vector2 lastPoint = Vector2.Zero;

            for (int i = 0; i <= steps; i++)
            {
                // The curve is sampled at evenly spaced fractions; steps of 4 gives 0, 0.25, 0.5,
                // 0.75 and 1. If steps is zero or negative, no segment is added and the result is
                // 0.
                fraction = (float)i / steps;
                currentPoint = BezierPoint(fraction, from, p1, p2, to);

                if (i > 0)
                {
                    double deltaX = currentPoint.X - lastPoint.X;
                    double deltaY = currentPoint.Y - lastPoint.Y;

                    // The sum of straight chords between samples slightly underestimates the curve
                    // length, and more steps bring it closer. The total is also stored for the
                    // Length property.
                    length += (float)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                }

                lastPoint = currentPoint;
            }

            return length;
        }

        public virtual void Update(GameTime gameTime)
        {
            // balk if toRemove is true
            if (toRemove)
                return;

            // An exact vector comparison is enough here, because the line below assigns `to`
            // itself once the timer reaches 1. The flag is set on the Update after arrival, so the
            // end point is drawn for at least one frame.
            if (position.Equals(to))
            {
                toRemove = true;
                return;
            }

            timer += (float)gameTime.ElapsedGameTime.TotalSeconds * movementSpeed;
            // Clamping lets a long frame land exactly on 1 instead of overshooting. With
            // movementSpeed 0.5 the trip takes two seconds of game time.
            timer = MathHelper.Clamp(timer, 0f, 1f);

            position = (timer < 1f) ? BezierPoint(timer, from, p1, p2, to) : to;
        }
    }

    public class Action : BezierSprite
    {
        private int amount;
        private String text;

        private ActionTypeEnum actionType;
        private Texture2D sprite;

        public ActionTypeEnum ActionType
        {
            get { return actionType; }
        }
        public int Amount
        {
            get { return amount; }
        }

        public Action(ActionTypeEnum actionType, int amount, Vector2 from, Vector2 to)
        {
            this.actionType = actionType;
            this.amount = amount;
            text = "+" + amount.ToString();
            this.from = from;
            // The control points scale with the start coordinates, so the arc's bend depends on
            // where it starts. For a start of (100, 200), p1 falls roughly within X 10 to 150 and
            // Y 20 to 100, and p2 roughly within X 50 to 200 and Y 100 to 200.
            this.p1 = new Vector2(from.X * HelperFunctions.RandomFloat(0.1f, 1.5f), from.Y * HelperFunctions.RandomFloat(0.1f, 0.5f));
            this.p2 = new Vector2(from.X * HelperFunctions.RandomFloat(0.5f, 2f), from.Y * HelperFunctions.RandomFloat(0.5f, 1f));
            this.to = to;

            if (actionType == ActionTypeEnum.Swap)
            {
                this.sprite = SpriteManager.PowerUpSettings[(int)ItzaData.PowerUpType.ActionSwap].Texture;
            }
            else
            {
                this.sprite = SpriteManager.PowerUpSettings[(int)ItzaData.PowerUpType.ActionShift].Texture;
            }

            // The origin is in texture space, so the icon is drawn about its centre at any scale.
            this.origin = new Vector2(this.sprite.Width / 2, this.sprite.Height / 2);
            // An alpha of 191 out of 255 draws the icon about three quarters opaque.
            this.color = new Color(255, 255, 255, 191);

            this.timer = 0;
            this.movementSpeed = 0.5f;
            this.toRemove = false;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (toRemove)
                return;

            // The icon is drawn at half scale, centred on position; finished actions are skipped.
            spriteBatch.Draw(sprite, position, null, color, 0f, origin, 0.5f, SpriteEffects.None, 0f);

            // The "+amount" label is placed just to the right of the icon and slightly above its
            // centre.
            HelperFunctions.DrawText(spriteBatch, SpriteManager.Fonts[(int)ItzaData.FontsEnum.HelpFont], this.text, new Vector2(position.X + 26, position.Y - 7), Color.White, Color.Black);
        }
    }

    public class PowerUpEventArgs : EventArgs
    {
        public PowerUpEventArgs(PowerUp powerUp, string playerID)
        {
            this.PowerUp = powerUp;
            this.PlayerID = playerID;
        }

        public PowerUp PowerUp
        {
            get;
            private set;
        }

        public string PlayerID
        {
            get;
            private set;
        }
    }
}
