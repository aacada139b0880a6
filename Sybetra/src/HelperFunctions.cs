#region Using Statements
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Sybetra.Interface
{
    /// <summary>
    /// Text drawing and random numbers shared by the screens.
    /// </summary>
    public static class HelperFunctions
    {
        /// <summary>
        /// How far down and right the shadow sits under the text.
        /// </summary>
        static readonly Vector2 ShadowOffset = new Vector2(2, 2);

        /// <summary>
        /// One random number generator for the whole game.
        /// </summary>
        public static readonly Random Random = new Random();

        /// <summary>
        /// A random value from min to max.
        /// </summary>
        public static float RandomFloat(float min, float max)
        {
            return min + (float)Random.NextDouble() * (max - min);
        }

        #region Text

        /// <summary>
        /// Draws text over a drop shadow, inside the caller's Begin and End.
        /// </summary>
        public static void DrawText(SpriteBatch spriteBatch, SpriteFont font, string text,
            Vector2 position, Color color, Color shadowColor)
        {
            DrawText(spriteBatch, font, text, position, color, shadowColor, 1f, Vector2.Zero);
        }

        /// <summary>
        /// Draws scaled text over a drop shadow, inside the caller's Begin and End.
        /// </summary>
        public static void DrawText(SpriteBatch spriteBatch, SpriteFont font, string text,
            Vector2 position, Color color, Color shadowColor, float scale)
        {
            DrawText(spriteBatch, font, text, position, color, shadowColor, scale, Vector2.Zero);
        }

        /// <summary>
        /// Draws scaled text over a drop shadow, placing the origin (in unscaled text pixels,
        /// as SpriteBatch.DrawString does) at the position.
        /// </summary>
        public static void DrawText(SpriteBatch spriteBatch, SpriteFont font, string text,
            Vector2 position, Color color, Color shadowColor, float scale, Vector2 origin)
        {
            spriteBatch.DrawString(font, text, position + ShadowOffset, shadowColor,
                                   0f, origin, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, position, color,
                                   0f, origin, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Breaks the text into lines at spaces so that no line is wider than maxLineWidth.
        /// Line breaks already in the text are kept; a single word wider than the line stands
        /// on a line of its own.
        /// </summary>
        public static string WrapText(SpriteFont font, string text, float maxLineWidth)
        {
            StringBuilder wrapped = new StringBuilder();
            float spaceWidth = font.MeasureString(" ").X;

            foreach (string line in text.Split('\n'))
            {
                if (wrapped.Length > 0)
                    wrapped.Append('\n');

                float lineWidth = 0;
                bool lineStart = true;

                foreach (string word in line.Split(' '))
                {
                    float wordWidth = font.MeasureString(word).X;

                    if (!lineStart && lineWidth + spaceWidth + wordWidth > maxLineWidth)
                    {
                        wrapped.Append('\n');
                        lineWidth = 0;
                        lineStart = true;
                    }

                    if (!lineStart)
                    {
                        wrapped.Append(' ');
                        lineWidth += spaceWidth;
                    }

                    wrapped.Append(word);
                    lineWidth += wordWidth;
                    lineStart = false;
                }
            }

            return wrapped.ToString();
        }

        #endregion
    }
}
