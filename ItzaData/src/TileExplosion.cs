/*
 * Content type holding only the color used for a tile explosion.
 */
using Microsoft.Xna.Framework;

namespace ItzaData
{
    public class TileExplosion
    {
        public Color Color;
    }
}
