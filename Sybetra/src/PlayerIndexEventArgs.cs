using System;
using Microsoft.Xna.Framework;

namespace Sybetra.Interface
{
    /// <summary>
    /// Event arguments that tell which player raised an event.
    /// </summary>
    public class PlayerIndexEventArgs : EventArgs
    {
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }
    }
}
