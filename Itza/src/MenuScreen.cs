using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Sybetra.Interface;
using Microsoft.Xna.Framework.Content;

namespace Itza
{
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry, or cancel to back out of the screen.
    /// </summary>
    internal abstract class MenuScreen : GameScreen
    {
        protected IList<MenuEntry> MenuEntries { get { return this.menuEntries; } }
        List<MenuEntry> menuEntries = new List<MenuEntry>();
        List<Button> menuButtons = new List<Button>();

        private int selectedEntry = 0;
        /// <summary>
        /// Write-only clamp to the range 0 to Count-1. The low check returns early, so with an
        /// empty list any value of 0 or more leaves the index at -1.
        /// </summary>
        public int SelectedEntry { 
            set { 
                selectedEntry = value;
                if (selectedEntry < 0) {
                    selectedEntry = 0;
                    return;
                }
                if (selectedEntry > menuEntries.Count - 1)
                    selectedEntry = menuEntries.Count - 1;
            } 
        }
        private string menuTitle;

        /// <summary>
        /// Constructor.
        /// </summary>
        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;
            // Both transitions take half a second, and Draw's slide offsets scale with this.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        // Load graphics and initialize other data
        public override void LoadContent() {
            base.LoadContent();
        }

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Move to the previous menu entry?
            bool valid = false;
            if (input.IsMenuUp(base.ControllingPlayer)) {
                // Steps upward, skipping disabled entries and wrapping from the first entry to the
                // last. At least one entry must be enabled, because the loop only stops on an
                // enabled one.
                while (!valid) {
                    selectedEntry--;
                    if (selectedEntry < 0)
                        selectedEntry = menuEntries.Count - 1;
                    valid = menuEntries[selectedEntry].IsEnabled;
                }
                Instance.PlaySound(AudioEffects.ScrollMenu);
            }
            // Reset so the downward loop runs even if the upward one just ended on a valid entry.
            valid = false;
            // Move to the next menu entry?
            if (input.IsMenuDown(base.ControllingPlayer)) {
                // Same as above but downward, wrapping from the last entry back to 0.
                while (!valid) {
                    selectedEntry++;
                    if (selectedEntry >= menuEntries.Count)
                        selectedEntry = 0;
                    valid = menuEntries[selectedEntry].IsEnabled;
                }
                Instance.PlaySound(AudioEffects.ScrollMenu);
            }
            PlayerIndex playerIndex;

            // Accept or cancel the menu? We pass in our ControllingPlayer, which may
            // either be null (to accept input from any player) or a specific index.
            // If we pass a null controlling player, the InputState helper returns to
            // us which player actually provided the input. We pass that through to
            // OnSelectEntry and OnCancel, so they can tell which player triggered them.
            if (input.IsMenuSelect(base.ControllingPlayer, out playerIndex)) {
                Instance.PlaySound(AudioEffects.SelectMenu);
                OnSelectEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(base.ControllingPlayer, out playerIndex)) {
                Instance.PlaySound(AudioEffects.CancelMenu);
                OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            menuEntries[selectedEntry].OnSelectEntry(playerIndex);
        }

        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }


        /// <summary>
        /// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }

        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
 
            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++) {
                // Entries are only told they are selected while this screen is active.
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntries[i].Update(isSelected, gameTime);
            }

            foreach (Button b in menuButtons)
                b.Update(gameTime);
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime) {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            // Alpha follows TransitionAlpha, so the title fades along with the screen.
            Color gray = new Color(210, 210, 210, (int)TransitionAlpha);

            Rectangle safeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            // Entries are centred horizontally and start 270 px below the top of the title-safe
            // area.
            Vector2 position = new Vector2(safeArea.X + safeArea.Width / 2, 
                                           safeArea.Y + 270);

            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // Coming on, the menu slides in from the left by up to 256 px. Otherwise it moves
            // right by up to 512 px. For example, TransitionPosition 0.5 gives an offset of 0.25,
            // which is 64 px left when coming on.
            if (ScreenState == ScreenState.TransitionOn)
                position.X -= transitionOffset * 256;
            else
                position.X += transitionOffset * 512;

            // Start drawing the menu.
            spriteBatch.Begin();
            
            // Draw each menu entry in turn.
            for (int i = 0; i < menuEntries.Count; i++) {
                MenuEntry menuEntry = menuEntries[i];
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntry.Draw(this, position, isSelected, gameTime);
                // Each entry reports its own height, so entries stack with no fixed spacing.
                position.Y += menuEntry.GetHeight(this);
            }

            // An empty or null title draws nothing, as with SettingsScreen's "".
            if (menuTitle != null && menuTitle.Length > 0) {
                Vector2 titlePosition = new Vector2(safeArea.X + safeArea.Width / 2, safeArea.Y + 5);
                // The origin is at the text centre, so titlePosition is the title's centre.
                Vector2 titleOrigin = font.MeasureString(menuTitle) / 2;
                float titleScale = 1.5f;
                // The title slides up by up to 100 px during transitions.
                titlePosition.Y -= transitionOffset * 100;
                // A black copy offset by 1 px is drawn first, so the gray text sits on top as a
                // shadow.
                spriteBatch.DrawString(font, menuTitle, new Vector2(titlePosition.X + 1, titlePosition.Y + 1), Color.Black, 0f, titleOrigin, titleScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, menuTitle, titlePosition, gray, 0f, titleOrigin, titleScale, SpriteEffects.None, 0f);
            }
            // Make sure we draw before we end the sprite batch.
            spriteBatch.End();
        }
    }
}
