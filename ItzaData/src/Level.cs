/*
 * Content type describing one level, loaded through the XNA content pipeline. Fields marked
 * optional may be absent from the source file and then keep their initializer or zero default,
 * while unmarked fields must appear in the content.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ItzaData
{
    public class Level
    {
        public int Number;
        public int Rows;
        public int Cols;
        public int Shuffles;
        public int Shifts;
        public int Bonus;
        [ContentSerializer(Optional = true)]
        public int FallTiles;
        [ContentSerializer(Optional = true)]
        public float FallStart;
        [ContentSerializer(Optional = true)]
        public float FallRate;
        [ContentSerializer(Optional = true)]
        public int Backdrop;
        [ContentSerializer(Optional = true)]
        public string Stage = "";
        [ContentSerializer(Optional = true)]
        public string Title = "";
        [ContentSerializer(Optional = true)]
        public string Description = "";
        /// <summary>
        /// This field is not optional, so content must supply it; the three-element array is only
        /// the default for instances created in code.
        /// </summary>
        public int[] UniqueTiles = new int[3];
        /// <summary>
        /// Swaps is required in content despite its initializer of 1, unlike Time below, which
        /// falls back to 300 when omitted.
        /// </summary>
        public int Swaps = 1;
        [ContentSerializer(Optional = true)]
        public int Time = 300;
        [ContentSerializer(Optional = true)]
        public bool AllowComboMode = true;
        [ContentSerializer(Optional = true)]
        public string GameWonTitle = "";
        [ContentSerializer(Optional = true)]
        public string GameWonDesc = "";
    }
}
