/*
 * Content type for one piece of help text, placed at a two-dimensional position.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ItzaData
{
    public class HelpText { public Vector2 Position;
        
public string Text;
        /// <summary>
        /// When the content file leaves this out, the color keeps its white default.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public Color Color = Color.White;
    }
}
