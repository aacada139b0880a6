/*
 * Carries the player index and cursor for a healing event; both are set once by the constructor
 * and read-only afterwards.
 */
using System;
using Microsoft.Xna.Framework;

namespace Itza
{
    public class HealingEventArgs : EventArgs
    {
        public HealingEventArgs(PlayerIndex playerIndex, Cursor cursor) {
            this.PlayerIndex = playerIndex;
            this.Cursor = cursor;
        }

        public PlayerIndex PlayerIndex { get; private set; }

        public Cursor Cursor { get; private set; }
    }
}
