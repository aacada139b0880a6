#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Sybetra.Interface
{
    /// <summary>
    /// A single entry of a menu: a line of text that is highlighted while it is selected and
    /// raises Selected when it is chosen.
    /// </summary>
    public class MenuEntry
    {
        #region Fields

        string text;
        SpriteFont font;

        /// <summary>
        /// Fades the highlight in while the entry is selected and out when it is not, from 0
        /// (plain) to 1 (fully highlighted).
        /// </summary>
        float selectionFade;

        #endregion

        #region Properties

        /// <summary>
        /// A disabled entry is skipped when the selection moves.
        /// </summary>
        public bool IsEnabled { get; protected set; } = true;

        #endregion

        #region Events

        /// <summary>
        /// Raised when the entry is chosen.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;

        /// <summary>
        /// Raises the Selected event.
        /// </summary>
        public virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        #endregion

        #region Initialization

        public MenuEntry(string text, SpriteFont font)
        {
            this.text = text;
            this.font = font;
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Moves the highlight towards the selected or plain look, over a quarter second.
        /// </summary>
        public virtual void Update(bool isSelected, GameTime gameTime)
        {
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
        }

        /// <summary>
        /// Draws the entry centred on position.X with its top at position.Y, inside the
        /// caller's Begin and End, faded with the screen. A selected entry is gold and pulses.
        /// </summary>
        public virtual void Draw(GameScreen screen, Vector2 position, bool isSelected, GameTime gameTime)
        {
            Color color = Color.Lerp(Color.White, Color.Gold, selectionFade);
            color.A = screen.TransitionAlpha;
            Color shadowColor = new Color(0, 0, 0, (int)screen.TransitionAlpha);

            float scale = 1;
            if (isSelected)
            {
                double time = gameTime.TotalGameTime.TotalSeconds;
                scale += (float)(Math.Sin(time * 6) + 1) * 0.05f * selectionFade;
            }

            Vector2 origin = new Vector2(font.MeasureString(text).X / 2, 0);

            HelperFunctions.DrawText(screen.ScreenManager.SpriteBatch, font, text,
                                     position, color, shadowColor, scale, origin);
        }

        /// <summary>
        /// The height the entry takes in the menu.
        /// </summary>
        public virtual int GetHeight(GameScreen screen)
        {
            return font.LineSpacing;
        }

        #endregion
    }
}
