#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Sybetra.Interface
{
    /// <summary>
    /// A line of text on an info screen. Unlike a MenuEntry it is only drawn, never selected.
    /// </summary>
    public class InfoEntry
    {
        string text;
        SpriteFont font;

        public InfoEntry(string text, SpriteFont font)
        {
            this.text = text;
            this.font = font;
        }

        /// <summary>
        /// Draws the text with its top-left at position, inside the caller's Begin and End,
        /// faded with the screen.
        /// </summary>
        public virtual void Draw(GameScreen screen, Vector2 position, GameTime gameTime)
        {
            Color color = new Color(255, 255, 255, (int)screen.TransitionAlpha);
            Color shadowColor = new Color(0, 0, 0, (int)screen.TransitionAlpha);

            HelperFunctions.DrawText(screen.ScreenManager.SpriteBatch, font, text,
                                     position, color, shadowColor);
        }
    }
}
