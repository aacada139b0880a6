/*
 * Holds Clock sprites as a plain list and draws every entry in list order with one shared
 * SpriteBatch.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sybetra.Interface;

namespace Itza
{
    public class ClockManager : List<Clock>
    {
        public void Draw(SpriteBatch spriteBatch)
        {
            ForEach(delegate(Clock clock)
            {
                clock.Draw(spriteBatch);
            });
        }
    }
}
