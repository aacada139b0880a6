/*
 * Runs timed power-up effects on one player. The constructor draws a random delay and duration
 * from the power-up's settings and raises Created. Start applies the effect by type, changing the
 * rain fall rate, fall mode, points timer or cursors and saving the prior value in oldValue.
 * Update counts seconds after Start, triggers the chosen effect at the trigger position, and calls
 * Stop once the duration is reached; Stop restores the saved state and marks ToRemove.
 * PowerUpTimerManager holds the timers and can drop those bound to a tile.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Sybetra.Interface;
using ProjectMercury;

namespace Itza
{
    public class PowerUpTimerManager : List<PowerUpTimer>
    {
        /// <summary>
        /// Removes the specified tile. This should be used if a tile with a starting
        /// power up is removed before the power up has been activated.
        /// </summary>
        /// <param name="tile">The tile.</param>
        public void Remove(Tile tile)
        {
            if (tile == null)
                return;

            try
            {
                // Walks backwards so RemoveAt does not shift entries not yet visited. Null entries
                // are dropped along with matches.
                for (int i = this.Count - 1; i >= 0;  --i)
                {
                    if (this[i] == null ||
                        (this[i] != null && this[i].Tile == tile))
                    {
                        this.RemoveAt(i);
                    }
                }
            }
            catch { }
        }
    }

    public class PowerUpTimerEventArgs : EventArgs
    {
        public string PlayerID { get; private set; }

        public PowerUpTimerEventArgs(string playerID)
        {
            this.PlayerID = playerID;
        }
    }

    public class PowerUpTimer
    {
        #region Fields
        Player player;
        Tile tile;
        bool toRemove;

        ItzaData.PowerUpType powerUpType;

        float timer;      //the amount of time the power up is in effect (in seconds)
        /// <summary>
        /// interval is the effect's duration in seconds, compared against timer. delay is the
        /// amount added to or subtracted from the fall interval, or used to bound the fall tile
        /// count.
        /// </summary>
        float interval;
        float delay;

        /// <summary>
        /// Boxed float or bool depending on the type. Stop unboxes it with the matching cast.
        /// </summary>
        object oldValue;

        bool started;

        ParticleEffect pe;
        Vector2 triggerPos;
        #endregion

        #region Events
        public static event EventHandler<PowerUpTimerEventArgs> Created;
        #endregion

        #region Properties
        public bool ToRemove
        {
            get { return toRemove; }
        }

        public Tile Tile
        {
            get { return tile; }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// These overloads leave Tile null, so the manager's Remove(Tile) never matches them.
        /// </summary>
        public PowerUpTimer(Player player, PowerUp powerUp)
        {
            SetProperties(player, null, powerUp, Vector2.Zero);
        }
        public PowerUpTimer(Player player, PowerUp powerUp, Vector2 triggerPosition)
        {
            SetProperties(player, null, powerUp, triggerPosition);
        }
        public PowerUpTimer(Player player, Tile tile, PowerUp powerUp, 
            Vector2 triggerPosition)
        {
            SetProperties(player, tile, powerUp, triggerPosition);
        }

        private void SetProperties(Player player, 
            Tile tile, PowerUp powerUp, 
            Vector2 triggerPosition)
        {
            this.player = player;
            this.tile = tile;

            this.powerUpType = powerUp.Settings.PowerUpType;

            // Random.Next excludes its maximum, so the +1 makes MaximumDelay reachable: settings 2
            // and 4 yield 2, 3 or 4.
            this.delay = HelperFunctions.Random.Next(
                powerUp.Settings.MinimumDelay,
                powerUp.Settings.MaximumDelay + 1);

            this.interval = HelperFunctions.Random.Next(
                powerUp.Settings.MinimumInterval,
                powerUp.Settings.MaximumInterval + 1);

            this.timer = 0;
            this.toRemove = false;
            this.started = false;
            this.pe = null;
            this.triggerPos = triggerPosition;

            // Raised from the constructor, before Start, with only the owning player's ID.
            if (Created != null)
                Created(this, new PowerUpTimerEventArgs(player.ID));
        }
        #endregion
        
        #region Update
        /// <summary>
        /// ZipacnaArrogance only picks an effect, and types not listed do nothing. Every type still
        /// starts the clock, so Stop eventually runs for each.
        /// </summary>
        public void Start()
        {
            switch (powerUpType)
            {
                case ItzaData.PowerUpType.JadeOfCacoch:
                    StartJadeOfCacoch();
                    break;
                case ItzaData.PowerUpType.ObsidianCover:
                    StartObsidianCover();
                    break;
                case ItzaData.PowerUpType.DivineItzamna:
                    StartDivineItzamna();
                    break;
                case ItzaData.PowerUpType.PumaStride:
                    StartPumaStride();
                    break;
                case ItzaData.PowerUpType.ZipacnaArrogance:
                    StartZipacnaArrogance();
                    break;
                case ItzaData.PowerUpType.GraspOfCizin:
                    StartGraspOfCizin();
                    break;
                case ItzaData.PowerUpType.SerpentBite:
                    StartSerpentBite();
                    break;
                default:
                    break;
            }

            // Set even if the chosen start method swallowed an exception.
            started = true;
        }

        /// <summary>
        /// Undoes the effect for each type. Any failure, such as a missing effect or oldValue never
        /// having been set, is swallowed, and the finally block still marks the timer for removal.
        /// </summary>
        public void Stop()
        {
            try
            {
                switch (powerUpType)
                {
                    case ItzaData.PowerUpType.JadeOfCacoch:
                        SpriteManager.Effects[player.Number][6].Terminate();
                        player.RainMode.FallRate.Interval = (float)oldValue;
                        break;
                    case ItzaData.PowerUpType.ObsidianCover:
                        SpriteManager.Effects[player.Number][7].Terminate();
                        // When fall mode is back on, the ambient sound is restarted.
                        player.RainMode.DoFallMode = (bool)oldValue;
                        if (player.RainMode.DoFallMode)
                            player.Board.StartAmbientSound();
                        break;
                    case ItzaData.PowerUpType.DivineItzamna:
                        // Re-enabled unconditionally rather than restored from a saved value.
                        player.Points.TimerEnabled = true;
                        break;
                    case ItzaData.PowerUpType.PumaStride:
                        player.RainMode.FallRate.Interval = (float)oldValue;
                        break;
                    case ItzaData.PowerUpType.GraspOfCizin:
                        player.Cursors.IsEnabled = true;
                        break;
                    case ItzaData.PowerUpType.SerpentBite:
                        player.Cursors.IsSwitched = false;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception) { }
            finally
            {
                // Only covers types that assigned the field pe. JadeOfCacoch and ObsidianCover use
                // a local effect, which the switch above terminates.
                if (pe != null)
                {
                    pe.Terminate();
                }
                timer = 0;
                toRemove = true;
                started = false;
            }
        }

        /// <summary>
        /// Sizes each line emitter to the viewport width. Their second Initialise argument steps by
        /// 2 from interval - 3: with interval 10, the emitters get 7, 9, 11 and so on.
        /// </summary>
        private void StartJadeOfCacoch()
        {
            try
            {
                ParticleEffect pe =
                    SpriteManager.Effects[player.Number][6];
                float intervalOffset = 3;
                foreach (ProjectMercury.Emitters.LineEmitter emitter in pe)
                {
                    emitter.Length = player.Viewport.Width;
                    emitter.Initialise(emitter.Budget, interval - intervalOffset);
                    intervalOffset -= 2;
                }

                // Finds the highest tile Y: for each column, the first non-null tile from row 0
                // down, then the minimum over columns. A column with no tile leaves tileY at 0,
                // which then becomes topTile.
                float topTile = 1000;
                float tileY;
                for (int x = 0; x < player.Tiles.GetLength(0) - 1; ++x)
                {
                    tileY = 0;
                    for (int y = 0; y < player.Tiles.GetLength(1) - 1; ++y)
                    {
                        Tile tempTile = player.Tiles[x, y];
                        if (tempTile != null)
                        {
                            tileY = tempTile.Position.Y;
                            break;
                        }
                    }
                    if (tileY < topTile)
                        topTile = tileY;
                }

                // Triggers the effect ten times at the viewport's horizontal center on that top
                // row.
                for (int i = 0; i < 10; ++i)
                { pe.Trigger(new Vector2(
                    player.Viewport.X + player.Viewport.Width / 2, 
                    topTile)); }

                // Saves the interval, then raises it by delay: 1.5 plus a delay of 3 gives 4.5.
                oldValue = player.RainMode.FallRate.Interval;
                player.RainMode.FallRate.Interval += delay;
            }
            catch (Exception) { }
        }

        private void StartObsidianCover()
        {
            try
            {
                ParticleEffect pe =
                    SpriteManager.Effects[player.Number][7];
                // The same emitter setup as JadeOfCacoch, but stepping from interval - 5, so 10
                // gives 5, 7, 9.
                float intervalOffset = 5;
                foreach (ProjectMercury.Emitters.LineEmitter emitter in pe)
                {
                    emitter.Length = player.Viewport.Width;
                    emitter.Initialise(emitter.Budget, interval - intervalOffset);
                    intervalOffset -= 2;
                }

                float topTile = 1000;
                float tileY;
                for (int x = 0; x < player.Tiles.GetLength(0) - 1; ++x)
                {
                    tileY = 0;
                    for (int y = 0; y < player.Tiles.GetLength(1) - 1; ++y)
                    {
                        Tile tempTile = player.Tiles[x, y];
                        if (tempTile != null)
                        {
                            tileY = tempTile.Position.Y;
                            break;
                        }
                    }
                    if (tileY < topTile)
                        topTile = tileY;
                }

                for (int i = 0; i < 10; ++i)
                { pe.Trigger(new Vector2(
                    player.Viewport.X + player.Viewport.Width / 2,
                    topTile)); }


                // Saves and switches off fall mode. The ambient sound call runs only if fall mode
                // had been on.
                oldValue = player.RainMode.DoFallMode;
                player.RainMode.DoFallMode = false;
                if ((bool)oldValue)
                    player.Board.StartAmbientSound();
            }
            catch (Exception) { }
        }

        private void StartDivineItzamna()
        {
            try
            {
                player.Points.TimerEnabled = false;
                pe = SpriteManager.PowerUps[(byte)ItzaData.PowerUpType.DivineItzamna];
            }
            catch (Exception) { }
        }

        private void StartPumaStride()
        {
            try
            {
                // Only the first emitter is sized to the viewport; it must be a LineEmitter for
                // the cast.
                pe = SpriteManager.Effects[player.Number][8];
                ProjectMercury.Emitters.LineEmitter emitter =
                    (ProjectMercury.Emitters.LineEmitter)pe[0];
                emitter.Length = player.Viewport.Width;

                // Lowers the interval by delay. Only an exact 0 is bumped to 1: 3 minus a delay of
                // 3 gives 0, then 1.
                oldValue = player.RainMode.FallRate.Interval;
                player.RainMode.FallRate.Interval -= delay;
                if (player.RainMode.FallRate.Interval == 0)
                    player.RainMode.FallRate.Interval += 1;
                
                // When no fall tiles remain, it picks between 0 and delay inclusive, with delay
                // truncated to an int.
                if (player.RainMode.FallTilesRemaining == 0)
                { 
                    player.RainMode.FallTilesRemaining = 
                        HelperFunctions.Random.Next(0, (int)delay + 1); 
                }
            }
            catch (Exception) { }
        }

        private void StartZipacnaArrogance()
        {
            try
            {
                // Only selects an effect; Update triggers it at the trigger position until the
                // duration ends.
                pe = SpriteManager.PowerUps[13];
            }
            catch (Exception) { }
        }

        private void StartGraspOfCizin()
        {
            try
            {
                // Stop turns the cursors back on.
                player.Cursors.IsEnabled = false;
                pe = SpriteManager.PowerUps[16];
            }
            catch (Exception) { }
        }

        private void StartSerpentBite()
        {
            try
            {
                // Stop sets IsSwitched back to false.
                player.Cursors.IsSwitched = true;
                pe = SpriteManager.PowerUps[17];
            }
            catch (Exception) { }
        }
        #endregion

        #region Update
        /// <summary>
        /// Runs only between Start and Stop. The effect is triggered on every frame, including the
        /// one where timer reaches interval: with interval 5, Stop runs on the first frame at or
        /// past 5 s.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (toRemove || !started)
                return;

            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (pe != null)
                pe.Trigger(triggerPos);

            if (timer >= interval)
            {
                Stop();
            }
        }
        #endregion
    }
}
