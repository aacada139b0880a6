/*
 * Shows a popup that waits one second and then scrolls credit lines upward inside an inner
 * viewport over a framed background, with plants animating and a Back button. LoadContent builds
 * the layout and the line list. Update runs the wait and then the scroll, and Draw stops the
 * scroll once the last line reaches mid-height. Cancel input closes the screen.
 */
#region Using Statements
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Sybetra.Interface;
#endregion

namespace Itza
{
    class CreditsScreen : InfoScreen
    {
        /// <summary>
        /// One credits entry, built from a string whose first two characters pick its kind: "%3"
        /// loads a picture named by the rest of the string, and any other prefix makes a text line.
        /// </summary>
        class TextLine
        {
            public string Text;
            public Texture2D Texture;

            public Vector2 Size;
            Viewport viewport;

            SpriteFont font;
            Color color;

            public TextLine(Viewport viewport, SpriteFont font, string text)
            {
                this.viewport = viewport;

                // Substring throws for strings shorter than two characters, so every credits entry
                // needs its two-character prefix.
                string type = text.Substring(0, 2);

                // Is this a picture?
                if (String.Compare(type, "%3") == 0)
                {
                    // Pictures come from the shared SpriteManager content, not from this screen's
                    // own manager, so UnloadContent does not release them.
                    Texture = SpriteManager.Content.Load<Texture2D>(text.Substring(2));
                    this.font = null;
                    Text = "";
                    Size = new Vector2(Texture.Width, Texture.Height);
                    color = Color.White;
                }
                else // Must be Text
                {
                    Texture = null;
                    this.font = font;
                    Text = text.Substring(2);
                    Size = font.MeasureString(Text);

                    // Among text lines, "%1" makes a yellow line and any other prefix a white one.
                    if (String.Compare(type, "%1") == 0)
                        color = Color.Yellow;
                    else
                        color = Color.White;
                }
            }

            public void Draw(SpriteBatch spriteBatch, Color shadowColor, int position, float scrollY, out Vector2 scrollPosition)
            {
                // Lines are centred horizontally and placed 26 pixels apart from scrollY, whatever
                // their measured height; for example, scrollY 100 and index 3 give Y 178.
                Vector2 pos = new Vector2((viewport.Width - Size.X) / 2, scrollY + 26 * position);
                // The line keeps its own colour but takes the shadow colour's alpha, so it fades
                // with the screen transition.
                Color col = new Color(color.R, color.G, color.B, shadowColor.A);

                // Lines more than their own height outside the viewport are not drawn, but their
                // position is still reported so the caller can track the last line.
                if (pos.Y >= -Size.Y && pos.Y <= viewport.Height + Size.Y)
                {
                    if (Texture == null)
                        HelperFunctions.DrawText(spriteBatch, font, Text, pos, col, shadowColor);
                    else
                        spriteBatch.Draw(Texture, pos, col);
                }

                scrollPosition = pos;
            }
        }

        #region Fields

        ContentManager content;

        List<TextLine> credits;

        Texture2D back;

        Button buttonB;

        bool fadeInButtonA;
        bool fadeInButtonB;

        SpriteFont font;

        GraphicsDevice graphics;
        SpriteBatch spriteBatch;

        Rectangle safeArea;
        Vector2 backPosition;

        Viewport oldViewport;
        Viewport newViewport;

        // Delay
        float waitTimer;
        float waitDelay = 1000;
        bool waitComplete;


        // Scroll Position
        Vector2 scrollPos = Vector2.Zero;
        float scrollTimer; // Only decrease every X miliseconds
        /// <summary>
        /// scrollY drops one pixel each time more than 25 ms have gathered. At 60 frames per
        /// second, frames of about 16.7 ms pass 25 ms every second frame, which gives roughly 30
        /// pixels per second.
        /// </summary>
        float scrollDelay = 25;
        float scrollY;
        bool scrollComplete;

        PlantManager plants;

        #endregion

        #region Initialization

        public CreditsScreen() : base("Credits")
        {
            IsPopup = true;
        }

        public CreditsScreen(bool fadeInButtonA, bool fadeInButtonB) : base("Credits")
        {
            IsPopup = true;
            this.fadeInButtonA = fadeInButtonA;
            this.fadeInButtonB = fadeInButtonB;
        }

        public override void LoadContent()
        {
            SpriteFont buttonFont = SpriteManager.Fonts[(int)ItzaData.FontsEnum.ButtonFont];

            font = SpriteManager.Fonts[(int)ItzaData.FontsEnum.CreditsFont];

            // Create a new content manager to load content.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            if (back == null)
                back = content.Load<Texture2D>("UI\\Help\\helpbox");

            // Button
            buttonB = new Button(content, buttonFont, Buttons.B,
                "Back");

            // The second constructor's B flag decides whether the Back button follows the screen
            // fade.
            buttonB.UseScreenFade = fadeInButtonB;

            // Get the viewport
            graphics = ScreenManager.GraphicsDevice;
            spriteBatch = ScreenManager.SpriteBatch;
            safeArea = graphics.Viewport.TitleSafeArea;

            backPosition = new Vector2(
                safeArea.X + (safeArea.Width - back.Width) / 2,
                safeArea.Y + (safeArea.Height - back.Height) / 2);

            // Create the text at the center of the new viewport
            oldViewport = graphics.Viewport;
            // This inner viewport holds the scrolling text. It is inset 100 pixels left and 80
            // pixels top from the background, and is 200 pixels narrower and 90 pixels shorter;
            // TextLine positions are relative to it.
            newViewport = new Viewport(
                (int)backPosition.X + 100, 
                (int)backPosition.Y + 80, 
                back.Width - 200, 
                back.Height - 90);

            scrollY = 100;

            // Format the credits
            if (credits == null)
            {
                credits = new List<TextLine>();
                // Each string from the credits asset becomes one TextLine. The list is built only
                // once and keeps the inner viewport it was created with.
                foreach (string text in content.Load<List<string>>("UI\\\\Help\\\\credits"))
                    credits.Add(new TextLine(newViewport, font, text));
            }

            plants = new PlantManager(ScreenManager.GraphicsDevice.Viewport);

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            // Only assets loaded through this screen's own content manager are released here.
            content.Unload();
        }

        private void CloseScreen()
        {
            if (plants != null)
                plants.Terminate();

            ScreenManager.RemoveScreen(this);
        }

        #endregion

        #region Handle Input

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            if (input == null)
                throw new ArgumentNullException("input");

            // Cancel plays the deselect sound and closes the credits; this screen handles no other
            // input.
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                Instance.PlaySound(AudioEffects.Deselect);
                CloseScreen();
            }
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // In the first phase, elapsed time is added until it passes waitDelay; after that,
            // waitComplete stays true.
            if (waitComplete == false)
            {
                waitTimer += gameTime.ElapsedGameTime.Milliseconds;

                if (waitTimer > waitDelay)
                    waitComplete = true;
            }

            if (waitComplete == true && scrollComplete == false)
            {
                // The second phase runs only after the wait and until Draw sets scrollComplete,
                // and it moves the lines up.
                scrollTimer += gameTime.ElapsedGameTime.Milliseconds;
                
                if (scrollTimer > scrollDelay)
                {
                    scrollTimer = 0;
                    scrollY -= 1;
                }
            }

            if (plants != null)
                plants.Update(gameTime);
            
            SpriteManager.Update(gameTime);

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 4 / 7);

            // Fade the popup alpha during transitions.
            Color color = new Color(255, 255, 255, (int)TransitionAlpha);
            Color textColor = new Color(0, 0, 0, (int)TransitionAlpha);

            // Get the image
            Rectangle back_size = new Rectangle(
                (int)backPosition.X + 1,
                (int)backPosition.Y - 51, 
                back.Width + 1, 
                back.Height + 103);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // back_size stretches the background 51 pixels above backPosition and 52 pixels below
            // it, so a texture 300 pixels tall is drawn 403 pixels tall.
            spriteBatch.Draw(back, back_size, color);

            spriteBatch.Draw(SpriteManager.OptionsBorder, Vector2.Zero, color);

            // A 40-pixel strip inside the bottom of the stretched background holds the Back
            // button, right-aligned 25 pixels from the background edge.
            Rectangle gradientSize = new Rectangle(
                back_size.X + 11,
                back_size.Y + back_size.Height - 52,
                back_size.Width - 21,
                40);

            buttonB.Position = new Vector2(
                backPosition.X + back.Width - buttonB.Size.X - 25,
                gradientSize.Y + 12);

            spriteBatch.Draw(SpriteManager.BottomGradient, gradientSize, color);

            buttonB.Draw(spriteBatch, TransitionAlpha);

            if (plants != null)
                plants.Draw(spriteBatch);

            spriteBatch.End();

            // The viewport is switched before the second batch so that credit positions become
            // relative to the inner area and drawing is limited to it.
            graphics.Viewport = newViewport; // -- Change Viewport

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            if (scrollComplete == false)
            {
                for (int i = 0; i < credits.Count; i++)
                {
                    credits[i].Draw(spriteBatch, textColor, i, scrollY, out scrollPos);

                    // When the last line's Y reaches half the inner viewport height, scrolling
                    // ends and scrollY stays fixed from then on.
                    if (i == credits.Count - 1 && scrollPos.Y <= newViewport.Height / 2)
                        scrollComplete = true;
                }
            }
            else
            {
                // After scrolling ends, only the final seven entries are drawn, at the positions
                // where scrolling stopped.
                for (int i = credits.Count - 7; i < credits.Count; i++)
                {
                    credits[i].Draw(spriteBatch, textColor, i, scrollY, out scrollPos);
                }
            }

            spriteBatch.End();

            // The full viewport is restored before SpriteManager.Draw and base.Draw so that both
            // draw over the whole screen.
            graphics.Viewport = oldViewport; // -- Reset Viewport

            SpriteManager.Draw();

            base.Draw(gameTime);
        }

        #endregion
    }
}
