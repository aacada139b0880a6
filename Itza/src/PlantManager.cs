/*
 * Background plants sway around a pivot, and a small set of cloud effects is repeatedly triggered.
 * Each Plant switches between awake and sleeping every 5–15 seconds. While awake, it changes its
 * rotation by one step every 150–200 ms and reverses direction when it passes randomly chosen
 * bounds. PlantManager builds seven plants anchored to the viewport edges, triggers three effects
 * at construction and again every 5 seconds, and passes Update and Draw on to each plant in list
 * order. Terminate stops those three effects.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sybetra.Interface;

namespace Itza
{
    public class Plant
    {
        private int number;
        private Vector2 position;
        private Vector2 center;
        private float rotation;
        private float timer;
        private float interval;
        private float maxRot;
        private float minRot;
        private float maxSpeed;
        private float sleepTimer;
        private float sleepInterval;
        private int direction;
        private bool sleeping;

        public Plant(int number, Vector2 position, Vector2 center)
        {
            this.number = number;
            this.position = position;
            this.center = center;
            direction = 1;
            rotation = 0;
            interval = 200;
            maxRot = 0.05f;
            minRot = -0.05f;
            maxSpeed = 0.01f;
            sleepInterval = HelperFunctions.RandomFloat(5, 15);
            // Starting partway into the first sleep period staggers the plants, so they do not all
            // toggle at the same moment.
            sleepTimer = HelperFunctions.RandomFloat(0, sleepInterval);
            sleeping = false;
        }

        public void Update(GameTime gameTime)
        {
            // A plant with a zero pivot never sways, so it keeps rotation 0 and is drawn still.
            if (center == Vector2.Zero)
                return;

            sleepTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (sleepTimer > sleepInterval)
            {
                // Awake and sleeping alternate, and each period gets a fresh random length.
                sleeping = !sleeping;
                sleepTimer = 0;
                sleepInterval = HelperFunctions.RandomFloat(5, 15);
            }
            if (sleeping)
                return;

            timer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (timer > interval)
            {
                // Bounds are checked before stepping, so rotation can overshoot a bound by up to
                // one step. For example, if rotation is -0.051 and minRot is -0.05, direction
                // becomes 0 and rotation then rises by maxSpeed.
                if (rotation < minRot)
                {
                    // Direction 0 increases rotation and direction 1 decreases it, as the step
                    // below shows.
                    direction = 0;
                    // Each reversal picks new bounds and a new speed, so the swing never repeats
                    // exactly.
                    maxRot = HelperFunctions.RandomFloat(0.02f, 0.08f);
                    minRot = HelperFunctions.RandomFloat(-0.02f, -0.08f);
                    maxSpeed = HelperFunctions.RandomFloat(0.005f, 0.03f);
                }
                else if (rotation > maxRot)
                {
                    direction = 1;
                    maxRot = HelperFunctions.RandomFloat(0.02f, 0.08f);
                    minRot = HelperFunctions.RandomFloat(-0.02f, -0.08f);
                    maxSpeed = HelperFunctions.RandomFloat(0.005f, 0.03f);
                }   

                // With maxSpeed 0.01 every ~175 ms, a swing from 0.05 down to -0.05 takes about 10
                // steps, or under 2 seconds.
                if (direction == 1)
                    rotation -= maxSpeed;
                else
                    rotation += maxSpeed;

                timer = 0;
                // The timer resets to 0, so any time past the interval is discarded rather than
                // carried over.
                interval = HelperFunctions.RandomFloat(150, 200);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // The texture is chosen by the plant's number, and rotation is applied about the pivot
            // given as the centre.
            spriteBatch.Draw(SpriteManager.Plants[number], position, null, Color.White, rotation, center, 1, SpriteEffects.None, 0);
        }
    }

    public class PlantManager
    {
        /// <summary>
        /// List order is draw order, because Draw walks the list front to back.
        /// </summary>
        private List<Plant> plants;
        private Viewport viewport;
        private float cloudTimer;
        private float cloudInterval;

        public PlantManager(Viewport viewport)
        {
            this.viewport = viewport;
            plants = new List<Plant>();
            // Plant 0 sits at the top-left with a zero pivot, which keeps it from swaying.
            plants.Add(new Plant(0, Vector2.Zero, Vector2.Zero));
            // Plants are placed beyond the viewport edges and pivot on their edge-side point.
            // Plant 1 sits 100 px left of the screen at half height and pivots on its left-middle
            // point, so it sways in from the left.
            plants.Add(new Plant(1, new Vector2(-100, viewport.Height / 2), new Vector2(0, SpriteManager.Plants[1].Height / 2)));
            plants.Add(new Plant(2, new Vector2(viewport.Width + 100, viewport.Height / 2 + 50), new Vector2(SpriteManager.Plants[2].Width, SpriteManager.Plants[2].Height / 2)));
            plants.Add(new Plant(3, new Vector2(viewport.Width + 20, viewport.Height + 20), new Vector2(SpriteManager.Plants[3].Width, SpriteManager.Plants[3].Height)));
            plants.Add(new Plant(4, new Vector2(viewport.Width / 2, viewport.Height + 170), new Vector2(SpriteManager.Plants[4].Width / 2, SpriteManager.Plants[4].Height)));
            // Index 6 is added before index 5, so plant 5 is drawn after plant 6.
            plants.Add(new Plant(6, new Vector2(-20, viewport.Height + 20), new Vector2(0, SpriteManager.Plants[6].Height)));
            plants.Add(new Plant(5, new Vector2(0, viewport.Height + 20), new Vector2(0, SpriteManager.Plants[5].Height)));
            cloudTimer = 0;
            cloudInterval = 5;

            // The effects are triggered immediately, so they appear at once instead of only after
            // the first 5-second interval.
            SpriteManager.Effects[0][10].Trigger(new Vector2(viewport.Width / 2, viewport.Height - 50));
            SpriteManager.Effects[0][11].Trigger(new Vector2(0, viewport.Height / 2));
            SpriteManager.Effects[0][12].Trigger(new Vector2(viewport.Width - 50, viewport.Height / 2));
        }

        /// <summary>
        /// Stops the three effects started by this manager. Without this call they stay active
        /// after the manager is no longer used.
        /// </summary>
        public void Terminate()
        {
            SpriteManager.Effects[0][10].Terminate();
            SpriteManager.Effects[0][11].Terminate();
            SpriteManager.Effects[0][12].Terminate();
        }

        public void Update(GameTime gameTime)
        {
            plants.ForEach(p => p.Update(gameTime));
            cloudTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The cloud timer counts seconds and resets to 0, so the effects fire about every 5
            // seconds.
            if (cloudTimer > cloudInterval)
            {
                SpriteManager.Effects[0][10].Trigger(new Vector2(viewport.Width / 2, viewport.Height - 50));
                SpriteManager.Effects[0][11].Trigger(new Vector2(0, viewport.Height / 2));
                SpriteManager.Effects[0][12].Trigger(new Vector2(viewport.Width - 50, viewport.Height / 2));
                cloudTimer = 0;
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            plants.ForEach(p => p.Draw(spriteBatch));
        }
    }
}
