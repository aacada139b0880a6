/*
 * Content type for one text fact, paired with a flag that exists only at runtime.
 */
using Microsoft.Xna.Framework.Content;

namespace ItzaData
{
    public class MayanFact
    {
        public string Text;
        /// <summary>
        /// This flag is excluded from serialization, so it starts false after loading.
        /// </summary>
        [ContentSerializerIgnore]
        public bool IsShown;
    }
}
