using System;
using Microsoft.Xna.Framework;
using Sybetra.Interface;
using Microsoft.Xna.Framework.Graphics;

namespace Itza
{
    /// <summary>
    /// Healing keeps track if a new pickup should occur for a specific character.
    /// </summary>
    public class Healing
    {
        /// <summary>
        /// The event to trigger when enough healing has been obtained.
        /// </summary>
        public static event EventHandler<HealingEventArgs> MaxHealingReached;

        private PlayerIndex playerIndex;
        private Cursor cursor;
        private int max;
        private int current;

        /// <summary>
        /// Gets the maximum healing value.
        /// </summary>
        public int Max
        {
            get { return max; }
        }

        /// <summary>
        /// Gets or sets the current healing value. Fires MaxHealingReached event when
        /// the maximum threshold has been reached.
        /// </summary>
        public int Current
        {
            get { return current; }
            set
            {
                current = value;
                // Subtracting max instead of resetting to zero keeps any overflow, so with max 10
                // setting 12 leaves 2. Only one event fires per set, even if value reaches two or
                // more multiples of max.
                if (current >= max)
                {
                    current -= max;
                    // Copying the static event to a local first means a handler removed on another
                    // thread between the null check and the call cannot cause a null reference.
                    EventHandler<HealingEventArgs> handler = Healing.MaxHealingReached;
                    if (handler != null)
                    {
                        handler(this, new HealingEventArgs(this.playerIndex, this.cursor));
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="playerIndex">The player index associated with the healing instance.</param>
        /// <param name="max">The maximum healing value.</param>
        public Healing(PlayerIndex playerIndex, int max)
        {
            this.playerIndex = playerIndex;
            this.max = max;
            current = 0;
        }

        /// <summary>
        /// Increments the healing by 1.
        /// </summary>
        /// <param name="cursor">The cusor in GamePlayScreen</param>
        public void Increment(Cursor cursor)
        {
            // The cursor is stored so the event raised by the setter can pass it to handlers; it
            // stays until the next Increment.
            this.cursor = cursor;
            Current += 1;
        }
    }
}
