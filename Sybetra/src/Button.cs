#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Sybetra.Interface
{
    /// <summary>
    /// A controller button prompt: the glyph of a gamepad button with a label beside it. The
    /// glyph is as tall as a line of the label's font, both scaled by Scale.
    /// </summary>
    public class Button
    {
        /// <summary>
        /// Which side of the glyph the label stands on: Left puts it before the glyph, the
        /// others after it.
        /// </summary>
        public enum TextAlign
        {
            Left,
            Right,
            Center,
            AdjustableSize,
        }

        #region Fields

        /// <summary>
        /// Space between the glyph and the label, before scaling.
        /// </summary>
        const float Gap = 6;

        Texture2D glyph;
        SpriteFont font;
        TextAlign align;

        #endregion

        #region Properties

        /// <summary>
        /// The top-left corner of the whole prompt.
        /// </summary>
        public Vector2 Position { get; set; }

        public string Text { get; set; }

        public float Scale { get; set; } = 1;

        /// <summary>
        /// A hidden button draws nothing.
        /// </summary>
        public bool Visible { get; set; } = true;

        /// <summary>
        /// When true, Draw applies the alpha it is given; when false the prompt is drawn at
        /// full strength.
        /// </summary>
        public bool UseScreenFade { get; set; } = true;

        /// <summary>
        /// Width and height of glyph and label together, following Text and Scale.
        /// </summary>
        public Vector2 Size
        {
            get
            {
                Vector2 glyphSize = GlyphSize;
                Vector2 textSize = TextSize;
                float gap = textSize.X > 0 ? Gap * Scale : 0;

                return new Vector2(glyphSize.X + gap + textSize.X,
                                   Math.Max(glyphSize.Y, textSize.Y));
            }
        }

        Vector2 GlyphSize
        {
            get
            {
                float height = font.LineSpacing * Scale;
                return new Vector2(height * glyph.Width / glyph.Height, height);
            }
        }

        Vector2 TextSize
        {
            get
            {
                if (string.IsNullOrEmpty(Text))
                    return Vector2.Zero;
                return font.MeasureString(Text) * Scale;
            }
        }

        #endregion

        #region Initialization

        public Button(ContentManager content, SpriteFont font, Buttons button)
            : this(content, font, button, "")
        { }

        public Button(ContentManager content, SpriteFont font, Buttons button, string text)
            : this(content, font, button, text, TextAlign.Right)
        { }

        public Button(ContentManager content, SpriteFont font, Buttons button, string text, TextAlign align)
        {
            this.font = font;
            this.align = align;
            Text = text;
            glyph = content.Load<Texture2D>(GlyphAsset(button));
        }

        /// <summary>
        /// The asset name of a button's glyph, e.g. UI\Buttons\xboxControllerButtonA,
        /// UI\Buttons\xboxControllerStart or UI\Buttons\xboxControllerLeftThumbstick.
        /// </summary>
        static string GlyphAsset(Buttons button)
        {
            string name;
            switch (button)
            {
                case Buttons.A:
                case Buttons.B:
                case Buttons.X:
                case Buttons.Y:
                    name = "Button" + button;
                    break;
                case Buttons.LeftStick:
                    name = "LeftThumbstick";
                    break;
                case Buttons.RightStick:
                    name = "RightThumbstick";
                    break;
                default:
                    name = button.ToString();
                    break;
            }
            return Assets.ButtonGlyphs + name;
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// A prompt does not animate; menus update their buttons each frame all the same.
        /// </summary>
        public void Update(GameTime gameTime) { }

        /// <summary>
        /// Draws the prompt at Position in white over a black shadow, inside the caller's
        /// Begin and End.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, byte alpha)
        {
            Draw(spriteBatch, Position, alpha);
        }

        /// <summary>
        /// Draws the prompt at the given position, inside the caller's Begin and End.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 position, byte alpha)
        {
            DrawAt(spriteBatch, position, Color.White, Color.Black, alpha);
        }

        /// <summary>
        /// Draws the prompt at Position with the given label and shadow colours; the glyph
        /// takes the label colour's alpha.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Color textColor, Color shadowColor, byte alpha)
        {
            DrawAt(spriteBatch, Position, textColor, shadowColor, alpha);
        }

        void DrawAt(SpriteBatch spriteBatch, Vector2 position, Color textColor, Color shadowColor, byte alpha)
        {
            if (!Visible)
                return;

            if (UseScreenFade)
            {
                textColor.A = (byte)(textColor.A * alpha / 255);
                shadowColor.A = (byte)(shadowColor.A * alpha / 255);
            }

            Vector2 glyphSize = GlyphSize;
            Vector2 textSize = TextSize;
            float height = Math.Max(glyphSize.Y, textSize.Y);
            float gap = textSize.X > 0 ? Gap * Scale : 0;

            Vector2 glyphPosition = new Vector2(position.X, position.Y + (height - glyphSize.Y) / 2);
            Vector2 textPosition = new Vector2(position.X + glyphSize.X + gap,
                                               position.Y + (height - textSize.Y) / 2);
            if (align == TextAlign.Left)
            {
                textPosition.X = position.X;
                glyphPosition.X = position.X + textSize.X + gap;
            }

            Rectangle glyphRectangle = new Rectangle((int)glyphPosition.X, (int)glyphPosition.Y,
                                                     (int)glyphSize.X, (int)glyphSize.Y);
            spriteBatch.Draw(glyph, glyphRectangle, new Color(255, 255, 255, (int)textColor.A));

            if (textSize.X > 0)
                HelperFunctions.DrawText(spriteBatch, font, Text, textPosition,
                                         textColor, shadowColor, Scale);
        }

        #endregion
    }
}
