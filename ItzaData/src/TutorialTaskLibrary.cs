/*
 * Content types for tutorial steps, each pairing a task kind with a grid cell and its text.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ItzaData
{
    public enum TutorialTaskEnum : byte { Move, SelectFirst, SelectSecond, Swap, Shift, Completed,
        /// <summary>
        /// The aliases reuse earlier values, so SkipTutorial, Finished and Completed are all 5 and
        /// cannot be told apart by value.
        /// </summary>
        SelectTile = SelectFirst, SelectSecondTile = SelectSecond, SwapTilesVertically = Swap, SwapTilesHorizontally = Shift, SkipTutorial = Completed, Finished = Completed };

    public class TutorialTask
    {
        public TutorialTaskEnum Task;
        public Cell Location;
        public string Text;
    }
}
