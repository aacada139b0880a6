/*
 * Grid coordinate pair holding a column index and a row index as integers.
 */
using Microsoft.Xna.Framework;

namespace ItzaData
{
    public struct Cell { public int Col, Row; }
}
