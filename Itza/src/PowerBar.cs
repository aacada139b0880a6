#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using Sybetra.Interface;
using ItzaData;
#endregion

namespace Itza
{
    /// <summary>
    /// A class that provides a HUD for the Player P.
    /// It keeps track of the P's Timers.
    /// </summary>
    public class PowerBar : IDisposable
    {
        #region Fields
        /// <summary>
        /// Power-ups earned from the meter and not yet removed. Update drops entries once they
        /// report ToRemove.
        /// </summary>
        List<PowerUp> powerUps;
        PowerUpTimerManager powerUpTimers;
        List<PowerUpParticle> powerUpParticles;
        PowerUpMedal powerUpMedal;
        PowerUpMeter powerUpMeter;
        PowerUpMeter tilesMeter;
        String playerID;

        // Tutorial Stuff
        String stage;
        int level;

        #endregion
        #region Properties
        public List<PowerUp> PowerUps
        {
            get { return powerUps; }
        }
        public PowerUpTimerManager Timers
        {
            get { return powerUpTimers; }
        }
        public List<PowerUpParticle> Particles
        {
            get { return powerUpParticles; }
        }
        public PowerUpMedal Medal
        {
            get { return powerUpMedal; }
        }
        public PowerUpMeter RemainingTiles
        {
            get { return tilesMeter; }
        }
        public int Max
        {
            get { return powerUpMeter.Max; }
            set { powerUpMeter.Max = value; }
        }
        public int Current
        {
            get { return powerUpMeter.Current; }
            // A full meter gives one power-up and keeps the overflow. With Max 100, setting 130
            // leaves 30 and adds one power-up. Only one is awarded per set, so setting 250 leaves
            // 150.
            set
            {
                powerUpMeter.Current = value;
                if (powerUpMeter.Current >= Max)
                {
                    powerUpMeter.Current -= Max;
                    NextPowerUp();
                }
            }
        }
        public int Level
        {
            get { return level; }
            set { level = value; }
        }
        public String Stage
        {
            get { return stage; }
            // The setter adds a prefix, so assigning "3" makes the getter return "Level 3".
            set { stage = "Level " + value; }
        }
        #endregion
        /// <constructor>
        /// ======================
        /// CONSTRUCTOR
        /// </constructor>
        /// <summary>
        /// Initializes a new instance of the PowerBar class.
        /// </summary>
        public PowerBar( String playerID, int max)
        {
            this.playerID = playerID;

            powerUps = new List<PowerUp>();
            powerUpTimers = new PowerUpTimerManager();
            powerUpParticles = new List<PowerUpParticle>();

            powerUpMedal = new PowerUpMedal();

            // The blue meter fills toward max and triggers NextPowerUp. The green tiles meter
            // starts with a Max of 0.
            powerUpMeter = new PowerUpMeter( SpriteManager.PowerUpFillBlue, max );
            tilesMeter = new PowerUpMeter( SpriteManager.PowerUpFillGreen, 0 );

            // These are static events, so every PowerBar receives every timer and particle
            // created. The events also hold this instance until Dispose removes the handlers.
            PowerUpTimer.Created += new EventHandler<PowerUpTimerEventArgs>(PowerUpTimer_Created);

            PowerUpParticle.Created += new EventHandler( PowerUpParticle_Created );
        }

        #region IDisposable Members
        ~PowerBar()
        {
            // Passing false means a finalizer never touches the events or lists. That work happens
            // only in Dispose(true).
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Free any other managed objects here.
                PowerUpTimer.Created -= new EventHandler<PowerUpTimerEventArgs>(PowerUpTimer_Created);

                PowerUpParticle.Created -= new EventHandler(PowerUpParticle_Created);

                // Clear stops timers and particles before the references are dropped, so nothing
                // keeps running after dispose.
                this.Clear();

                if (powerUps != null)
                {
                    powerUps = null;
                }
                if (powerUpTimers != null)
                {
                    powerUpTimers = null;
                }
                if (powerUpParticles != null)
                {
                    powerUpParticles = null;
                }
                if (powerUpMedal != null)
                {
                    powerUpMedal = null;
                }
                if (powerUpMeter != null)
                {
                    powerUpMeter = null;
                }
                if (tilesMeter != null)
                {
                    tilesMeter = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Clears all of the values in the array
        /// </summary>
        public void Clear()
        {
            if (powerUps != null)
            {
                try
                {
                    // If a Stop or indexer throws, the remaining entries are skipped. The finally
                    // still empties the list.
                    for (int i = powerUps.Count - 1; i >= 0; i--)
                    {
                        if (powerUps[i] != null)
                        {
                            powerUps[i] = null;
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    powerUps.Clear();
                }
            }
            if (powerUpTimers != null)
            {
                try
                {
                    for (int i = powerUpTimers.Count - 1; i >= 0; i--)
                    {
                        if (powerUpTimers[i] != null)
                        {
                            powerUpTimers[i].Stop();
                            powerUpTimers[i] = null;
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    powerUpTimers.Clear();
                }
            }
            if (powerUpParticles != null)
            {
                try
                {
                    for (int i = powerUpParticles.Count - 1; i >= 0; i--)
                    {
                        if (powerUpParticles[i] != null)
                        {
                            powerUpParticles[i].Stop();
                            powerUpParticles[i] = null;
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    powerUpParticles.Clear();
                }
            }
        }

        /// <summary>
        /// Fires the timer, on the event of a PowerUpTimer Created event
        /// </summary>
        /// <param name="Sender">Object doing the calling</param>
        /// <param name="e">PowerUpEventArgs containing the related info</param>
        private void PowerUpTimer_Created(Object Sender, PowerUpTimerEventArgs e)
        {
            // Timers from every player raise the same static event. Only timers whose PlayerID
            // matches this bar are kept and started.
            if (Sender == null || e.PlayerID != playerID)
            {
                return;
            }
            PowerUpTimer pt = (PowerUpTimer)Sender;
            if (pt != null)
            {
                // add the event to the list
                powerUpTimers.Add(pt);
                // start the event
                pt.Start();
            }
        }
        /// <summary>
        /// Adds the particle to the list, on the event of a PowerUpParticle Created event
        /// </summary>
        /// <param name="Sender">Object doing the calling</param>
        /// <param name="e">EventArgs of the event</param>
        private void PowerUpParticle_Created(Object Sender, EventArgs e)
        {
            // Only particles of power-ups from this bar's player are kept.
            if (Sender == null || ((PowerUpEventArgs)e).PlayerID != playerID)
            {
                return;
            }
            
            PowerUpParticle particle = (PowerUpParticle)Sender;
            if (particle != null)
            {
                // add the event to the list
                powerUpParticles.Add(particle);
            }
        }

        /// <summary>
        /// Adds a new powerUp to the list of powerUps if the meter is full
        /// </summary>
        private void NextPowerUp()
        {
            // One player looks at only the first 12 PowerUpSettings entries and two players at
            // 24. The index i is later cast to PowerUpType, so the settings order must match the
            // enum order.
            int max = SpriteManager.MAX_POWERUPS;
            if (Instance.GameMode == GameMode.SinglePlayer)
            {
                max = SpriteManager.MAX_POWERUPS_1PLAYER;
            }
            List<int> reRoll = new List<int>( max );
            // If PowerUpSettings has fewer entries than max, the exception ends the loop. The
            // indices already collected are still used.
            try
            {
                // Remove all the power ups not unlocked so they don't get picked
                for ( int i = 0; i < max; i++ )
                {
                    PowerUpSettings settings = SpriteManager.PowerUpSettings[i];
                    // UnlockLevel[0] applies to one player and UnlockLevel[1] to two players. An
                    // entry is eligible only when its value is below the current level: a value of
                    // 3 qualifies at level 4 but not at level 3.
                    if (Instance.GameMode == GameMode.SinglePlayer)
                    {
                        if (settings.UnlockLevel[0] < level)
                        {
                            reRoll.Add( i );
                        }
                    }
                    else
                    {
                        if (settings.UnlockLevel[1] < level)
                        {
                            reRoll.Add( i );
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            try
            {
                // If there are some unlocked powerup, randomly pick one
                if (reRoll.Count > 0)
                {
                    int which = HelperFunctions.Random.Next(0, reRoll.Count);
                    powerUps.Add(new PowerUp(playerID, (PowerUpType)reRoll[which]));

                    reRoll.Clear();
                }
            }
            catch (Exception)
            {
            }
        }

        #region Update and Draw
        /// <summary>
        /// Update the PowerUps, PowerUpTimers, and PowerUpParticles
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime, PlayerStatusEnum status)
        {
            // Any status other than Playing clears everything, stopping timers and particles. This
            // runs every frame until play resumes.
            if (status != PlayerStatusEnum.Playing)
            {
                this.Clear();
                return;
            }

            if ((powerUps.Count == 0 && powerUpTimers.Count == 0 && powerUpParticles.Count == 0))
            {
                return;
            }

            #region PowerUps
            // Each list has its own try, so an exception in one list does not stop the others. The
            // rest of the failing list goes without an update that frame.
            try
            {
                if (powerUps != null)
                {
                    // Walking backwards lets RemoveAt run without shifting entries that have not
                    // been visited yet.
                    for (int i = powerUps.Count - 1; i >= 0; i--)
                    {
                        PowerUp p = powerUps[i];
                        if (p == null || p.ToRemove)
                        {
                            powerUps.RemoveAt(i);
                            continue;
                        }
                        p.Update(gameTime);
                    }
                }
            }
            catch (Exception)
            {
            }
            #endregion
            #region PowerUpTimers
            try
            {
                if (powerUpTimers != null)
                {
                    for (int i = powerUpTimers.Count - 1; i >= 0; i--)
                    {
                        PowerUpTimer timer = powerUpTimers[i];
                        if (timer == null || timer.ToRemove)
                        {
                            powerUpTimers.RemoveAt(i);
                            continue;
                        }
                        timer.Update(gameTime);
                    }
                }
            }
            catch
            {
            }
            #endregion
            #region PowerUpParticles
            try
            {
                if (powerUpParticles != null)
                {
                    for (int i = powerUpParticles.Count - 1; i >= 0; i--)
                    {
                        PowerUpParticle particle = powerUpParticles[i];
                        if (particle == null || particle.ToRemove)
                        {
                            powerUpParticles.RemoveAt(i);
                            continue;
                        }
                        particle.Update(gameTime);
                    }
                }
            }
            catch
            {
            }
            #endregion
        }
        /// <summary>
        /// Draw the power up with the given spritebatch at the given location from the upper left.
        /// </summary>
        /// <param name="position">Position that the powerup will be drawn relative to the given one</param>
        /// <param name="spriteBatch"></param>
        public void Draw(Viewport viewport, Vector2 position, SpriteBatch spriteBatch)
        {
            // Draw the Power Ups
            if (powerUps != null)
            {
                // This is a foreach, so nothing called from Draw may add to or remove from
                // powerUps.
                foreach (PowerUp p in powerUps)
                {
                    if (p != null && !p.ToRemove)
                    {
                        p.Draw(spriteBatch);
                    }
                }
            }

            // Draw the Medal
            if (powerUpMedal != null)
            {
                powerUpMedal.Draw(viewport, position, spriteBatch);
            }

            // Draw the Meter
            if (powerUpMeter != null)
            {
                // Both meters are placed from the medal's Position. The tiles meter sits 96 pixels
                // to its left.
                powerUpMeter.Draw(spriteBatch, powerUpMedal.Position);
            }
            if (tilesMeter != null)
            {
                tilesMeter.Draw(spriteBatch, new Vector2( powerUpMedal.Position.X - 96, powerUpMedal.Position.Y ) );
            }
        }
        #endregion
    }
}
