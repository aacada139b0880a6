/*
 * Holds one player's head-up display state: lives, remaining swaps and shifts, the level timer,
 * the score, and bonuses still flying across the screen. Reset prepares each level and slides the
 * bar in. IncrementTime, AddSwaps, AddShifts and the healing event create clocks, actions or an
 * Ixchel that fly from the cursor's tile to their counter. Update lands those bonuses, adding
 * their value, counts the timer down, animates the slide and feeds the score in steps of 10. Add
 * and Subtract first settle any bonus still flying, then queue end-of-level score. Draw renders
 * the top bar.
 */
using System;
using System.Collections.Generic;
using ItzaData;
using Sybetra.Interface;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Itza
{
    public class Points : IDisposable
    {
        #region Constants

        /// <summary>
        /// Extra swaps and shifts granted per level after a life is lost, by difficulty;
        /// ACTIONS_MAX is what a player starts with.
        /// </summary>
        public const byte ACTIONS_MAX = 9;
        public const byte ACTIONS_EASY = 6;
        public const byte ACTIONS_NORMAL = 3;
        public const byte ACTIONS_HARD = 1;

        #endregion

        #region Fields

        /// <summary>
        /// True while a Show or Hide slide runs; Update clears it once position reaches
        /// destination.
        /// </summary>
        public bool IsMoving;
        public Viewport Viewport;
        public PowerBar PowerBar;
        public Healing Healing;

        public float Scale = 1.0f;
        public bool TimerEnabled = true;

        /// <summary>
        /// Score earned in the current level, fed by the increment queue; Draw shows Total plus
        /// Current.
        /// </summary>
        public int Current;
        public int Total;

        public int Streak;

        public int SwapsUsed;
        public int ShiftsUsed;

        public int LevelBonus;
        public int CompletionBonus;

        public float Timer;
        public float LevelTime;

        /// <summary>
        /// The lives and action counts are set through their properties so that the cached "x"
        /// strings Draw uses stay in step.
        /// </summary>
        private int lives;
        private int maxSwaps;
        private int maxShifts;

        private string livesText;
        private string maxSwapsText;
        private string maxShiftsText;

        /// <summary>
        /// Milliseconds gathered since the last score step was applied; a step is applied once this
        /// passes incrementDelay (20).
        /// </summary>
        private float incrementTimer;
        private float visibleTimer;

        /// <summary>
        /// Queue of pending score steps, each +10 or -10, applied one at a time by Update.
        /// </summary>
        private List<int> increments = new List<int>();
        private float incrementDelay = 20f;

        private Player player;
        private PlayerIndex playerIndex;

        private Heart heart;

        /// <summary>
        /// Bar offset animated by Update from source to destination with SmoothStep over one
        /// second.
        /// </summary>
        private Vector2 position;
        private Vector2 source;
        private Vector2 destination;

        #region Ixchel and Healing

        private Ixchel ixchel;
        private ClockManager clocks;
        private ActionManager actions;

        #endregion

        #region When to Add More Actions

        /// <summary>
        /// Indexed by (int)Options.Settings.Difficulty in Reset, so the order Easy, Normal, Hard is
        /// what maps a difficulty to its extra actions.
        /// </summary>
        private List<byte> maxActions;
        /// <summary>
        /// Set when lives drop and consumed by the next Reset, which then grants the extra actions
        /// once.
        /// </summary>
        private bool addActions;

        #endregion

        #endregion

        #region Properties

        public int Lives
        {
            get { return lives; }
            set 
            { 
                // True only when the new value is below the old one; any later set that does not
                // lower lives clears it again, e.g. a heart landing before the next Reset.
                addActions = (value < lives);
                lives = value; 
                livesText = "x" + lives;
            }
        }
        public int MaxSwaps
        {
            get { return maxSwaps; }
            set { maxSwaps = value; maxSwapsText = "x" + maxSwaps; }
        }
        public int MaxShifts
        {
            get { return maxShifts; }
            set { maxShifts = value; maxShiftsText = "x" + maxShifts; }
        }
        public int TilesRemaining
        {
            // RemainingTiles.Current counts tiles removed, so this is tiles left, e.g. Max 48 and
            // Current 30 gives 18.
            get { return PowerBar.RemainingTiles.Max - PowerBar.RemainingTiles.Current; }
        }
        public int TilesRemoved
        {
            get { return PowerBar.RemainingTiles.Current; }
            set { PowerBar.RemainingTiles.Current = value; }
        }
        public bool IsIncrementing
        {
            get { return (increments.Count > 0); }
        }
        public Vector2 Position
        {
            get { return position; }
        }

        #endregion

        #region Constructors

        public Points(Player player, int maxSwaps, int maxShifts)
        {
            this.player = player;
            heart = new Heart();
            // Value requires the profile to have a player index; a null index throws here.
            playerIndex = player.Profile.PlayerIndex.Value;

            clocks = new ClockManager();
            actions = new ActionManager();
            addActions = false;

            PowerBar = new PowerBar(player.ID, 20);
            Healing = new Healing(playerIndex, 10);
            // Set through the property; 3 is above the initial 0, so addActions stays false.
            Lives = 3;
            Current = 0;
            Total = 0;
            MaxSwaps = maxSwaps;
            MaxShifts = maxShifts;

            maxActions = new List<byte>(3);
            maxActions.Add(ACTIONS_EASY);
            maxActions.Add(ACTIONS_NORMAL);
            maxActions.Add(ACTIONS_HARD);

            // Unsubscribed in Dispose(true) before Healing is released.
            Healing.MaxHealingReached += Healing_MaxHealingReached;
        }

        #endregion

        #region Terminators

        /// <summary>
        /// Dispose(false) does nothing here; all cleanup is in the disposing branch.
        /// </summary>
        ~Points()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Show()
        {
            Instance.PlaySound(AudioEffects.PauseIn);

            IsMoving = true;
            // Starts the slide from just above the viewport, one gradient height plus 10 pixels
            // up, down to the viewport top; resetting visibleTimer restarts the one-second
            // interpolation.
            source = new Vector2(
                Viewport.X,
                Viewport.Y - SpriteManager.TopGradient.Height - 10
                );
            destination = new Vector2(
                Viewport.X,
                Viewport.Y
                );
            position = Vector2.Zero;
            visibleTimer = 0.0f;
        }

        public void Hide()
        {
            Instance.PlaySound(AudioEffects.PauseIn);

            IsMoving = true;
            // Reverses the slide from wherever the bar is now back to the start point that Show
            // used, so Show must have run first.
            destination = source;
            source = position;
            position = Vector2.Zero;
            visibleTimer = 0.0f;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Healing.MaxHealingReached -= Healing_MaxHealingReached;

                if (PowerBar != null)
                {
                    PowerBar.Dispose();
                    PowerBar = null;
                }

                if (Healing != null)
                {
                    Healing = null;
                }
                if (heart != null)
                {
                    heart = null;
                }

                if (increments != null)
                {
                    increments.Clear();
                    increments = null;
                }

                if (clocks != null)
                {
                    clocks.Clear();
                    clocks = null;
                }
                if (actions != null)
                {
                    actions.Clear();
                    actions = null;
                }
                if (ixchel != null)
                {
                    ixchel = null;
                }

                player = null;
            }
        }

        #endregion

        #region Methods

        #region Timers

        /// <summary>
        /// Swaps and shifts carry over and gain the level's amounts, e.g. 4 left plus Level.Swaps 5
        /// gives 9; after a lost life on Normal, 3 more gives 12.
        /// </summary>
        public void Reset(ItzaData.Level Level)
        {
            PowerBar.Level = Level.Number;
            PowerBar.Stage = Level.Stage;
            PowerBar.RemainingTiles.Max = Level.Cols * Level.Rows;

            // Bonuses still flying from the previous level are dropped without being applied.
            clocks.Clear();
            actions.Clear();

            TilesRemoved = 0;
            MaxSwaps += Level.Swaps;
            MaxShifts += Level.Shifts;
            SwapsUsed = 0;
            ShiftsUsed = 0;
            LevelBonus = Level.Bonus;
            Current = 0;
            CompletionBonus = 0;
            Timer = Level.Time;

            LevelTime = Timer;

            increments = new List<int>();
            incrementTimer = 0;

            // The extra actions apply only when a life was lost since the last Reset and all three
            // difficulty entries exist.
            if (addActions && maxActions != null && maxActions.Count == 3)
            {
                MaxSwaps += maxActions[(int)Options.Settings.Difficulty];
                MaxShifts += maxActions[(int)Options.Settings.Difficulty];
                addActions = false;
            }

            Show();
        }

        /// <summary>
        /// Reacts only to healing for this player; the heart flies from the cursor's tile to the
        /// lives slot drawn in Draw, and Update adds the life when it lands.
        /// </summary>
        private void Healing_MaxHealingReached(object Sender, HealingEventArgs e)
        {
            if (Sender == null)
            {
                return;
            }

            if (e.PlayerIndex != playerIndex)
            {
                return;
            }

            Instance.PlaySound(AudioEffects.Healing);

            // A cursor off the board is moved onto a valid tile first; if none is found, no Ixchel
            // is created and the life is not granted.
            if (e.Cursor.Tile == null)
            {
                e.Cursor.MoveToValidTile(player.Tiles);
            }

            if (e.Cursor.Tile != null)
            {
                ixchel = new Ixchel(
                    e.Cursor.Tile.Center,
                    new Vector2(
                        Viewport.X + Viewport.Width - 134,
                        position.Y + SpriteManager.Swap.Height * 0.33f + 8
                    )
                );
            }
        }

        /// <summary>
        /// Zero time is ignored; like the healing handler, nothing is added when the cursor cannot
        /// be placed on a tile. The clock flies to the timer text and adds its time when it lands.
        /// </summary>
        public void IncrementTime(Cursor cursor, PowerUpParticleEffectsEnum powerUpEffect, int time)
        {
            if (time == 0)
            {
                return;
            }

            if (cursor.Tile == null)
            {
                cursor.MoveToValidTile(player.Tiles);
            }
            if (cursor.Tile != null)
            {
                Clock clock = new Clock(powerUpEffect, time, cursor.Tile.Center,
                    new Vector2(
                        Viewport.X + 90,
                         position.Y + 27
                        )
                    );
                clocks.Add(clock);
            }
        }

        /// <summary>
        /// Flies to the swaps counter row (position.Y + 8); AddShifts targets the row 30 pixels
        /// lower, matching the two rows in Draw.
        /// </summary>
        public void AddSwaps(Cursor cursor, int amount)
        {
            if (amount == 0)
            {
                return;
            }

            if (cursor.Tile == null)
            {
                cursor.MoveToValidTile(player.Tiles);
            }
            if (cursor.Tile != null)
            {
                Action action = new Action(ActionTypeEnum.Swap, amount, cursor.Tile.Center,
                    new Vector2(
                        Viewport.X + Viewport.Width - 60,
                        position.Y + 8
                        )
                    );
                actions.Add(action);
            }
        }

        public void AddShifts(Cursor cursor, int amount)
        {
            if (amount == 0)
            {
                return;
            }

            if (cursor.Tile == null)
            {
                cursor.MoveToValidTile(player.Tiles);
            }
            if (cursor.Tile != null)
            {
                Action action = new Action(ActionTypeEnum.Shift, amount, cursor.Tile.Center,
                    new Vector2(
                        Viewport.X + Viewport.Width - 60,
                        position.Y + 38
                        )
                    );
                actions.Add(action);
            }
        }

        /// <summary>
        /// Settles flying bonuses first so they count toward the bonus, e.g. LevelBonus 50, Timer
        /// 12.7, 3 swaps and 2 shifts give 500 + 120 + 30 + 20 = 670, queued as 67 steps of +10.
        /// </summary>
        public void Add()
        {
            AddRemainingActions();
            CompletionBonus = (LevelBonus * 10) + ((int)Timer * 10) + (MaxSwaps * 10) + (MaxShifts * 10);
            Increment(CompletionBonus);
        }

        public void Subtract()
        {
            AddRemainingActions();
            // The cast applies to the whole sum, e.g. Timer 5.5 with 2 swaps and 1 shift used
            // gives 8.5, truncated to 8, so -80, queued as 8 steps of -10.
            Increment(-((int)(Timer + SwapsUsed + ShiftsUsed) * 10));
        }

        /// <summary>
        /// Splits points into steps of 10 and drops any remainder below 10, e.g. 675 gives 67 steps
        /// and -25 gives two steps of -10; zero queues nothing.
        /// </summary>
        public void Increment(int points)
        {
            const int INCREMENTOR = 10;

            int sign = (Math.Sign(points) < 0 ? -1 : 1);
            int subCount = Math.Abs(points / INCREMENTOR);

            for (int i = 0; i < subCount; i++)
            {
                increments.Add(INCREMENTOR * sign);
            }
        }

        /// <summary>
        /// Applies every queued step at once and clamps at zero, unlike Update, which stops when a
        /// single step goes negative.
        /// </summary>
        public void StopIncrementing(bool doSoundEffect)
        {
            if (increments == null)
            {
                return;
            }

            foreach (int value in increments)
            {
                Current += value;
            }

            if (Current < 0)
            {
                Current = 0;
            }

            increments.Clear();
        }

        /// <summary>
        /// MaxSwaps is the count still available, while SwapsUsed feeds the penalty in Subtract;
        /// ShiftUsed works the same way for shifts.
        /// </summary>
        public void SwapUsed()
        {
            MaxSwaps -= 1;
            SwapsUsed++;
        }

        public void ShiftUsed()
        {
            MaxShifts -= 1;
            ShiftsUsed++;
        }

        /// <summary>
        /// Completes bonuses still flying: a pending heart gives one life and each action adds its
        /// Amount, as a landing in Update does.
        /// </summary>
        private void AddRemainingActions()
        {
            // A pending heart counts as landed, giving one life through the Lives setter.
            if (ixchel != null)
            {
                Lives += 1;
                ixchel = null;
            }

            if (clocks != null && clocks.Count > 0)
            {
                // Every flying clock's time is added at once and the clocks are cleared.
                clocks.ForEach(delegate(Clock clock) { Timer += clock.Time; });
                clocks.Clear();
            }

            if (actions != null && actions.Count > 0)
            {
                foreach (Action action in actions)
                {
                    if (action.ActionType == ActionTypeEnum.Swap)
                    {
                        MaxSwaps += action.Amount;
                    }
                    else
                    {
                        MaxShifts += action.Amount;
                    }
                }

                actions.Clear();
            }
        }

        #endregion

        /// <summary>
        /// Order per frame: heart and power bar, landing Ixchel, landing clocks, landing actions,
        /// timer countdown, the slide, then at most one score step.
        /// </summary>
        public void Update(GameTime gameTime, PlayerStatusEnum status)
        {
            // Heart
            if (heart != null)
            {
                heart.Update(gameTime);
            }
            if (PowerBar != null)
            {
                PowerBar.Update(gameTime, status);
            }
            // Ixchel
            if (ixchel != null)
            {
                if (ixchel.ToRemove)
                {
                    Lives++;
                    ixchel = null;
                }
                else
                {
                    ixchel.Update(gameTime);
                }
            }
            // Clocks
            if (clocks != null && clocks.Count > 0)
            {
                // Iterates backwards so that RemoveAt does not shift entries that are still to be
                // visited.
                for (int i = clocks.Count - 1; i >= 0; i--)
                {
                    Clock clock = clocks[i];
                    if (clock == null || clock.ToRemove)
                    {
                        // Trigger a particle effect for frame of the clock
                        ProjectMercury.ParticleEffect particleEffect = SpriteManager.PowerUps[(int)clock.PowerUpEffect];
                        // Triggers the clock's particle effect at 90 points one pixel apart along
                        // the timer row, x + 70 to x + 159.
                        for (int j = 0; j < 90; j++)
                        {
                            particleEffect.Trigger(new Vector2(
                                player.Viewport.X + 70 + j, 
                                player.Points.Position.Y + 39
                                ));
                        }
                        Timer += clock.Time;
                        clocks.RemoveAt(i);
                    }
                    else
                    {
                        clock.Update(gameTime);
                    }
                }
            }
            // Actions
            if (actions != null && actions.Count > 0)
            {
                for (int i = actions.Count - 1; i >= 0; i--)
                {
                    Action action = actions[i];
                    if (action == null || action.ToRemove)
                    {
                        if (action.ActionType == ActionTypeEnum.Swap)
                        {
                            MaxSwaps += action.Amount;
                        }
                        else
                        {
                            MaxShifts += action.Amount;
                        }

                        actions.RemoveAt(i);
                    }
                    else
                    {
                        action.Update(gameTime);
                    }
                }
            }

            // Callers turn TimerEnabled off to freeze the countdown; it never goes below zero.
            if (TimerEnabled)
            {
                Timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (Timer < 0)
                {
                    Timer = 0;
                }
            }

            if (IsMoving)
            {
                visibleTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Clamped so the SmoothStep weight stays within 0 to 1; at 1 position equals
                // destination and the slide ends, about one second after it started.
                visibleTimer = MathHelper.Clamp(visibleTimer, 0.0f, 1.0f);
                position = Vector2.SmoothStep(source, destination, visibleTimer);

                if (position == destination)
                {
                    IsMoving = false;
                }
            }

            // Together with the next check, Update returns here whenever the queue is null or
            // empty, whatever Scale is.
            if (increments == null ||
                (increments.Count == 0) &&
                Scale == 1.0f)
            {
                return;
            }

            if (increments.Count == 0)
            {
                return;
            }

            // Applies at most one step per frame; at about 16 ms a frame, 32 ms passes the 20 ms
            // delay, so a step lands roughly every second frame.
            incrementTimer += gameTime.ElapsedGameTime.Milliseconds;
            if (incrementTimer > incrementDelay)
            {
                Current += increments[0];

                // A step that would take the score below zero clamps it at 0 and discards the rest
                // of the queue.
                if (Current >= 0)
                {
                    increments.RemoveAt(0);

                    incrementTimer = 0;
                }
                else
                {
                    Current = 0;
                    increments.Clear();
                }
            }
        }

        /// <summary>
        /// The bar width is adjusted by a few pixels per side when two players share the screen.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, byte transitionAlpha)
        {
            Color color = new Color(255, 255, 255, (int)transitionAlpha);
            Color fontShadow = new Color(0, 0, 0, (int)color.A);
            Color yellow = new Color(255, 255, 0, (int)color.A);

            Rectangle destination = new Rectangle(
                Viewport.X + 1,
                (int)position.Y,
                Viewport.Width + 1,
                SpriteManager.TopGradient.Height);
            if (player.Board.Players.Count == 2)
            {
                if (player.Number == (byte)PlayerIndex.One)
                {
                    destination = new Rectangle(
                        Viewport.X + 1,
                        (int)position.Y,
                        Viewport.Width - 1,
                        SpriteManager.TopGradient.Height);
                }
                else
                {
                    destination = new Rectangle(
                        Viewport.X + 1,
                        (int)position.Y,
                        Viewport.Width + 4,
                        SpriteManager.TopGradient.Height);
                }
            }

            spriteBatch.Draw(SpriteManager.TopGradient, destination, color);

            // Text starts right of the 64-pixel gamer picture at x + 5; when one board has two
            // cursors and the second picture exists, the text moves past that second picture to
            // 143.
            int textX = 74;
            CursorManager cursors = player.Cursors;
            if (cursors != null)
            {
                if (cursors.Count >= 1)
                {
                    if (cursors[0].GamerPicture != null)
                    {
                        spriteBatch.Draw(
                            cursors[0].GamerPicture,
                            new Rectangle(Viewport.X + 5, (int)position.Y + 4, 64, 64),
                            color);
                    }
                }

                if (player.Board.Players.Count == 1 && cursors.Count == 2)
                {
                    if (cursors[1].GamerPicture != null)
                    {
                        spriteBatch.Draw(
                                        cursors[1].GamerPicture,
                                        new Rectangle(Viewport.X + textX, (int)position.Y + 4, 64, 64),
                            color);
                        textX = 143;
                    }
                }
            }

            // Level and time
            HelperFunctions.DrawText(
                spriteBatch,
                SpriteManager.Fonts[(int)FontsEnum.HelpFont],
                PowerBar.Stage,
                new Vector2(
                    Viewport.X + textX,
                    position.Y + 2
                ),
                color,
                fontShadow);
            Color timerColor;
            // Timer colour warns as time runs out: red at 2 seconds or less, orange up to 4,
            // yellow up to 6, otherwise the normal colour.
            if (Timer <= 2)
            {
                timerColor = new Color(255, 0, 0, (int)color.A);
            }
            else if (Timer <= 4)
            {
                timerColor = new Color(255, 165, 000, (int)color.A);
            }
            else if (Timer <= 6)
            {
                timerColor = yellow;
            }
            else
            {
                timerColor = color;
            }
            // Shown as hh:mm:ss with the seconds truncated, e.g. 75.9 seconds reads 00:01:15.
            HelperFunctions.DrawText(
                spriteBatch,
                SpriteManager.Fonts[(int)FontsEnum.HelpFont],
                FormatTimeSpan(TimeSpan.FromSeconds(Timer)),
                new Vector2(
                    Viewport.X + textX,
                    position.Y + 24
                ),
                timerColor,
                fontShadow);
            // Score
            int score = Total + Current;
            HelperFunctions.DrawText(
                spriteBatch,
                SpriteManager.Fonts[(int)FontsEnum.HelpFont],
                score.ToString(),
                new Vector2(
                    Viewport.X + textX,
                    position.Y + 46
                ),
                color,
                fontShadow);

            // Clocks
            if (clocks != null && clocks.Count > 0)
            {
                clocks.Draw(spriteBatch);
            }
            if (PowerBar != null)
            {
                PowerBar.Draw(Viewport, position, spriteBatch);
            }

            // Swaps are drawn at position.Y + 8 and shifts at position.Y + 38, the same rows
            // AddSwaps and AddShifts fly to.
            int offsetY = 38;

            // Actions
            spriteBatch.Draw(
                SpriteManager.Swap,
                new Vector2(
                    Viewport.X + Viewport.Width - 70,
                    position.Y + offsetY - 30
                ),
                          null,
                          Color.White,
                          0.0f,
                          Vector2.Zero,
                          0.33f,
                          SpriteEffects.None,
                          0.0f
            );
            HelperFunctions.DrawText(
                spriteBatch,
                SpriteManager.Fonts[(int)FontsEnum.HelpFont],
                maxSwapsText,
                new Vector2(
                    Viewport.X + Viewport.Width - 40,
                    position.Y + offsetY - 30
                ),
                color,
                fontShadow);

            spriteBatch.Draw(
                SpriteManager.Shift,
                new Vector2(
                    Viewport.X + Viewport.Width - 70,
                    position.Y + offsetY
                ),
                          null,
                          Color.White,
                          0.0f,
                          Vector2.Zero,
                          0.33f,
                          SpriteEffects.None,
                          0.0f
            );
            HelperFunctions.DrawText(
                spriteBatch,
                SpriteManager.Fonts[(int)FontsEnum.HelpFont],
                maxShiftsText,
                new Vector2(
                    Viewport.X + Viewport.Width - 40,
                    position.Y + offsetY
                ),
                color,
                fontShadow);

            // Lives
            if (heart != null)
            {
                // Same point the Ixchel created in the healing handler flies to.
                heart.Draw(spriteBatch,
                    new Vector2(
                        Viewport.X + Viewport.Width - 134,
                        position.Y + SpriteManager.Swap.Height * 0.33f + 8
                        )
                    );
            }
            HelperFunctions.DrawText(
                spriteBatch,
                SpriteManager.Fonts[(int)FontsEnum.HelpFont],
                livesText,
                new Vector2(
                    Viewport.X + Viewport.Width - 105,
                    position.Y + offsetY - 30 + 24 - 8
                ),
                color,
                fontShadow);

            // Ixchel
            if (ixchel != null)
            {
                ixchel.Draw(spriteBatch);
            }

            // Actions
            if (actions != null && actions.Count > 0)
            {
                actions.Draw(spriteBatch);
            }
        }

        /// <summary>
        /// Uses only the hours, minutes and seconds components, so fractions of a second are
        /// dropped.
        /// </summary>
        private static string FormatTimeSpan(TimeSpan span)
        {
            return span.Hours.ToString("00") + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
        }

        #endregion
    }
}
