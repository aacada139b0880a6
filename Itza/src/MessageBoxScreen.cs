#region File Description
//-----------------------------------------------------------------------------
// MessageBoxScreen.cs
//-----------------------------------------------------------------------------
#endregion
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Sybetra.Interface;
#endregion

namespace Itza
{
    /// <summary>
    /// A popup message box screen, used to display "are you sure?"
    /// confirmation messages.
    /// </summary>
    class MessageBoxScreen : GameScreen
    {
        #region Fields

        string message;
        Texture2D texture;
        Texture2D header;

        Button buttonA;
        Button buttonB;

        SpriteFont font;
        SpriteFont buttonFont;

        #endregion

        #region Properties

        public Button ButtonA
        {
            get { return buttonA; }
        }

        public Button ButtonB
        {
            get { return buttonB; }
        }

        #endregion

        #region Events

        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor automatically includes the standard "A=ok, B=cancel"
        /// usage text prompt.
        /// </summary>
        public MessageBoxScreen(string message) : this(message, null, null)
        { }

        /// <summary>
        /// Constructor lets the caller supply the buttons to show.
        /// </summary>
        public MessageBoxScreen(string message, Button buttonA, Button buttonB)
        {
            this.message = message;
            this.buttonA = buttonA;
            this.buttonB = buttonB;

            // As a popup, the screens beneath keep drawing and are only darkened, not hidden.
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        /// <summary>
        /// Loads graphics content for this screen. This uses the shared ContentManager
        /// provided by the SpriteManager, so the content will remain loaded forever.
        /// Whenever a subsequent MessageBoxScreen tries to load this same content,
        /// it will just get back another reference to the already loaded data.
        /// </summary>
        public override void LoadContent()
        {
            ContentManager content = SpriteManager.Content;
            // The button and text fonts come from the shared font table and must exist before this
            // screen loads.
            buttonFont = SpriteManager.Fonts[(int)ItzaData.FontsEnum.ButtonFont];
            font = SpriteManager.Fonts[(int)ItzaData.FontsEnum.TextFont];

            // Buttons passed to the constructor are kept as given; defaults are built only for a
            // null argument, and this happens here rather than in the constructor because it needs
            // loaded content.
            if (buttonA == null) buttonA = new Button(content, buttonFont,
                Buttons.A, "Yes", Button.TextAlign.Center);

            if (buttonB == null) buttonB = new Button(content, buttonFont,
                Buttons.B, "No", Button.TextAlign.Center);
            texture = content.Load<Texture2D>("UI\\msgbox");
            header = content.Load<Texture2D>("UI\\msgbox_header");
        }


        #endregion

        #region Handle Input

        /// <summary>
        /// Responds to user input, accepting or cancelling the message box.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // We pass in our ControllingPlayer, which may either be null (to
            // accept input from any player) or a specific index. If we pass a null
            // controlling player, the InputState helper returns to us which player
            // actually provided the input. We pass that through to our Accepted and
            // Cancelled events, so they can tell which player triggered them.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Enter is ignored while the accept button is hidden, so a box whose A button was
                // made invisible cannot be accepted and stays open.
                if (!ButtonA.Visible)
                    return;

                // The sound plays before the Accepted handlers run, so it is heard even if a
                // handler replaces or removes this screen.
                Instance.PlaySound(AudioEffects.Select);

                // Raise the accepted event, then exit the message box.
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));

                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                // A hidden B button blocks cancel, which makes a one-button "OK" box; the box then
                // only closes through accept.
                if (!ButtonB.Visible)
                    return;

                Instance.PlaySound(AudioEffects.Deselect);

                // Raise the cancelled event, then exit the message box.
                if (Cancelled != null)
                    Cancelled(this, new PlayerIndexEventArgs(playerIndex));

                ExitScreen();
            }
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime,
            bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            // Center the message text in the viewport.
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 textSize = font.MeasureString(message);
            Vector2 textPosition = (viewportSize - textSize) / 2;
            // The text is lifted by half a button height so the text and the button row are
            // centred together.
            textPosition.Y -= buttonA.Size.Y / 2;

            // The background includes a border somewhat larger than the text itself.
            const int hPad = 24;
            const int vPad = 10;

            // Fade the popup alpha during transitions.
            Color color = new Color(255, 255, 255, (int)TransitionAlpha);
            Color textColor = new Color(0, 0, 0, (int)TransitionAlpha);

            // The box height holds the text plus two button heights and padding; its top starts
            // two vPad above the text, leaving room under the header.
            Rectangle backgroundRectangle = new Rectangle((int)textPosition.X - hPad, (int)textPosition.Y - vPad - vPad, (int)textSize.X + hPad * 2, (int)textSize.Y + (int)(buttonA.Size.Y * 2) + vPad*2);

            // A sits at the bottom-right inside the padding, and B sits 20 pixels to its left on
            // the same row; e.g. a 400-wide box at X=100 with a 60-wide A puts A at X=416.
            buttonA.Position = new Vector2(
                backgroundRectangle.X + backgroundRectangle.Width - buttonA.Size.X - hPad,
                backgroundRectangle.Y + backgroundRectangle.Height - buttonA.Size.Y - vPad);

            buttonB.Position = new Vector2(
                buttonA.Position.X - buttonB.Size.X - 20, buttonA.Position.Y);

            spriteBatch.Begin();

            // Draw the background rectangle.
            spriteBatch.Draw(texture, backgroundRectangle, color);

            // Draw the header
            spriteBatch.Draw(header, new Vector2(
                backgroundRectangle.X + (backgroundRectangle.Width - header.Width) / 2,
                backgroundRectangle.Y - header.Height / 2 - 5), color);

            buttonA.Draw(spriteBatch, TransitionAlpha);
            buttonB.Draw(spriteBatch, TransitionAlpha);
            
            // Draw the message box text.
            
            HelperFunctions.DrawText(spriteBatch, font, message, textPosition, color, textColor);

            spriteBatch.End();
        }

        #endregion
    }
}
