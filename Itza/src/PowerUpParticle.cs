/*
 * Moves a particle effect for one power-up from one point to another. SetProperties picks a shared
 * ParticleEffect by power-up type and, when one is found, raises the static Created event. Update
 * first waits out a delay in milliseconds. It then advances a 0–1 progress by interval per second
 * and eases the position with SmoothStep, triggering the effect there on each frame. On arrival it
 * marks ToRemove, and Stop terminates the effect.
 */
using System;
using Microsoft.Xna.Framework;
using Sybetra.Interface;
using ProjectMercury;

namespace Itza
{
    public class PowerUpParticle
    {
        #region Fields
        ItzaData.PowerUpType powerUpType;

        Vector2 from;
        Vector2 to;
        Vector2 position;

        float timer;
        float interval;
        float delayTimer;
        float delay;
        bool toRemove;

        ParticleEffect pe;
        #endregion

        #region Events
        /// <summary>
        /// Static, so it fires for every particle of every player. It is raised only when an effect
        /// was found, with the power-up and its PlayerID.
        /// </summary>
        public static event EventHandler Created;
        #endregion

        #region Properties
        public bool ToRemove
        {
            get { return toRemove; }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Constructors without endpoints use Vector2.Zero for both. Since position also starts at
        /// zero, the first Update finds it already at to and marks it for removal without
        /// triggering.
        /// </summary>
        public PowerUpParticle(PowerUp powerUp)
        {
            SetProperties(powerUp, Vector2.Zero, Vector2.Zero, 0.0f);
        }

        public PowerUpParticle(PowerUp powerUp, float startDelay)
        {
            SetProperties(powerUp, Vector2.Zero, Vector2.Zero, startDelay);
        }

        public PowerUpParticle(PowerUp powerUp, Vector2 from, Vector2 to)
        {
            SetProperties(powerUp, from, to, 0.0f);
        }

        public PowerUpParticle(PowerUp powerUp, Vector2 from, Vector2 to, float startDelay)
        {
            SetProperties(powerUp, from, to, startDelay);
        }

        private void SetProperties(PowerUp powerUp, Vector2 from, Vector2 to, float startDelay)
        {
            this.powerUpType = powerUp.Settings.PowerUpType;

            // In milliseconds, because Update compares it against TotalMilliseconds. It is the
            // setting's delay plus the caller's extra start delay.
            this.delay = powerUp.Settings.ParticleDelay + startDelay;
            this.interval = powerUp.Settings.ParticleInterval;

            this.from = from;
            this.to = to;

            this.delayTimer = 0;
            this.timer = 0;
            this.toRemove = false;

            // Only these five types map to an effect. Any other type leaves pe null, which skips
            // the Created event and makes Update return at once.
            switch (powerUpType)
            {
                case ItzaData.PowerUpType.JaguarLeap:
                    pe = SpriteManager.PowerUps[(byte)ItzaData.PowerUpType.JaguarLeap];
                    break;
                case ItzaData.PowerUpType.PlumedSerpent:
                    pe = SpriteManager.PowerUps[(byte)ItzaData.PowerUpType.PlumedSerpent];
                    break;
                case ItzaData.PowerUpType.CabrakanWish:
                    pe = SpriteManager.PowerUps[7];
                    break;
                case ItzaData.PowerUpType.ChaakhRain:
                    pe = SpriteManager.PowerUps[8];
                    break;
                case ItzaData.PowerUpType.CoyopaRevenge:
                    pe = SpriteManager.PowerUps[14];
                    break;
                default:
                    break;
            }

            if (pe == null)
                return;

            if (Created != null)
                Created(this, new PowerUpEventArgs(powerUp, powerUp.PlayerID));
        }
        #endregion

        #region Update/Draw
        public void Stop()
        {
            if (pe != null)
            {
                pe.Terminate();
            }
        }

        public void Update(GameTime gameTime)
        {
            if (toRemove || pe == null)
                return;

            // Checked before moving, so removal happens on the update after the particle reaches
            // to.
            if (this.position == this.to)
            {
                toRemove = true;
                return;
            }

            if (this.delay > 0)
            {
                this.delayTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (delayTimer < delay)
                    return;
            }

            // interval is progress per second: with interval 2, the trip takes 0.5 s. Clamping to
            // 1 makes SmoothStep return exactly to, which the equality check above relies on.
            this.timer += (float)gameTime.ElapsedGameTime.TotalSeconds * this.interval;
            this.timer = MathHelper.Clamp(this.timer, 0, 1);
            this.position = Vector2.SmoothStep(from, to, timer);
            this.pe.Trigger(position);
        }
        #endregion
    }
}
