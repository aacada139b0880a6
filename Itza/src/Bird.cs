/*
 * Animates a bird sprite that flies from a given point to a random spot just off the left or right
 * edge of the viewport, in its upper half. It waits for a start delay before moving, plays its
 * sound once when that delay ends, and stays hidden until then. After the delay, Update hands
 * movement to the base class and steps through 18 frames laid out as two rows of nine on one
 * sprite sheet. Draw cuts the current frame out of that sheet, using the column and row that
 * Update stores.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Sybetra.Interface;
using ItzaData;
using ProjectMercury;

namespace Itza
{
    public class Bird : BezierSprite
    {
        #region Constants

        /// <summary>
        /// Equals the nine columns times two rows that the constructor divides the sheet into.
        /// </summary>
        private const int MAX_FRAMES = 18;

        #endregion

        #region Fields

        private int width, height;
        private int currentFrame;
        private int currentCol;
        private int currentRow;
        private TimerValues frame;
        private TimerValues start;
        private Rectangle sourceRect;
        private SpriteEffects spriteEffects;

        #endregion

        #region Properties

        public float Speed
        {
            get { return movementSpeed; }
            set { movementSpeed = value; }
        }

        #endregion

        #region Constructor

        // Constructor
        public Bird(Vector2 from, Viewport viewport, float start)
        {
            // Gives the size of one frame, and the origin set below centres each frame on the
            // position.
            width = SpriteManager.Bird.Width / 9;
            height = SpriteManager.Bird.Height / 2;
            origin = new Vector2(width / 2, height / 2);
            
            // Determine flip (direction)
            int isFlipped = HelperFunctions.Random.Next(0, 10);

            // Values 0 to 4 leave the bird unflipped and aimed one frame width past the viewport's
            // left edge. Values 5 to 9 flip it and aim it past the right edge.
            if (isFlipped < 5)
                spriteEffects = SpriteEffects.None;
            else
                spriteEffects = SpriteEffects.FlipHorizontally;

            // Determine from (left-right)
            float x = spriteEffects == SpriteEffects.None ? viewport.X - width : viewport.X + viewport.Width + width;
            
            // Determine y position
            float y = HelperFunctions.RandomFloat(viewport.Y, viewport.Y + (viewport.Height / 2));

            this.from = from;
            this.to = new Vector2(x, y);
            this.p1 = new Vector2(from.X, to.Y);
            this.p2 = new Vector2(to.X, from.Y);
            this.color = Color.White;
            this.timer = 0;
            this.movementSpeed = 0.4F;
            // A random starting frame puts birds created together out of step with each other.
            this.currentFrame = HelperFunctions.Random.Next(0, MAX_FRAMES);
            this.frame.Interval = 20;
            this.frame.Timer = 0.0F;
            // The delay is in milliseconds, because Update adds ElapsedGameTime milliseconds to
            // the timer.
            this.start.Interval = start;
            this.start.Timer = 0.0F;
            this.toRemove = false;
        }

        #endregion

        #region Methods

        // Update
        public override void Update(GameTime gameTime)
        {
            // Wait for the start delay, then play the sound once
            if (start.Interval > 0)
            {
                start.Timer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (start.Timer < start.Interval)
                    return;

                // Zeroing the interval ends the wait, so this block and the sound run only once.
                // Draw also checks this value to show the bird.
                start.Interval = 0;
                Instance.PlaySound(AudioEffects.Bird);
            }

            base.Update(gameTime);

            // Update frame
            frame.Timer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // A frame advances only after more than 20 ms have built up. The timer then resets to
            // zero, so leftover time is dropped.
            if (frame.Timer <= frame.Interval)
                return;

            currentFrame++;
            if (currentFrame > MAX_FRAMES - 1)
                currentFrame = 0;

            frame.Timer = 0;
            // Frames 0 to 8 map to row 0 and frames 9 to 17 to row 1. For example, frame 12 gives
            // column 3, row 1.
            currentCol = (currentFrame < 9) ? currentFrame : currentFrame - 9;
            currentRow = (currentFrame > 8) ? 1 : 0;
        }

        // Draw
        public override void Draw(SpriteBatch spriteBatch)
        {
            // The bird is not drawn while it waits for its start delay, nor once it is marked for
            // removal.
            if (toRemove || start.Interval > 0)
                return;

            // Column and row stay 0 until the first frame change, so frame 0 is drawn until then,
            // whatever currentFrame started at.
            sourceRect = new Rectangle(currentCol * width, 
                                       currentRow * height, width, height);
            spriteBatch.Draw(SpriteManager.Bird, position, sourceRect, color, 
                             0.0F, origin, 1.0F, spriteEffects, 0.0F);
        }

        #endregion
    }
}
