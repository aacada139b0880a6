#region Using Statements
using System;
using System.Collections.Generic;
using Sybetra;
using Sybetra.Interface;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Itza
{
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry, or cancel to back out of the screen.
    /// </summary>
    abstract class InfoScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Info entries are only drawn. Only menu entries can be selected.
        /// </summary>
        List<MenuEntry> menuEntries = new List<MenuEntry>();
        List<InfoEntry> infoEntries = new List<InfoEntry>();
        int selectedEntry = 0;
        string menuTitle;

        #endregion
        #region Properties

        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }
        protected IList<InfoEntry> InfoEntries
        {
            get { return infoEntries; }
        }

        protected string Title
        {
            get { return menuTitle; }
            set { menuTitle = value; }
        }

        #endregion
        #region Initialization

        public InfoScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            // Both transitions last half a second.
            TransitionOnTime = TimeSpan.FromSeconds(.5);
            TransitionOffTime = TimeSpan.FromSeconds(.5);
        }

        public override void LoadContent()
        {
            base.LoadContent();
        }

        #endregion
        #region Handle Input

        public override void HandleInput(InputState input)
        {
            // Move to the previous menu entry?
            if (input.IsMenuUp(ControllingPlayer))
            {
                // Selection wraps around: up from the first entry goes to the last, and down from
                // the last goes to the first.
                selectedEntry--;
                if (selectedEntry < 0)
                {
                    selectedEntry = menuEntries.Count - 1;
                }
            }

            // Move to the next menu entry?
            if (input.IsMenuDown(ControllingPlayer))
            {
                selectedEntry++;
                if (selectedEntry >= menuEntries.Count)
                {
                    selectedEntry = 0;
                }
            }

            PlayerIndex pi;
            // Select wins over cancel, which is checked only when select was not pressed this
            // input pass.
            if (input.IsMenuSelect(ControllingPlayer, out pi))
            {
                OnSelectEntry(selectedEntry, pi);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out pi))
            {
                OnCancel(pi);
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


        #endregion
        #region Update and Draw

        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime,
                                                  bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // An entry is highlighted only when it is selected and this screen is active.
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntries[i].Update( isSelected, gameTime );
            }
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = SpriteManager.Fonts[(int)ItzaData.FontsEnum.InfoTitleFont];

            // TitleSafeArea keeps the layout inside the region a television is sure to show.
            Rectangle viewport = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            Vector2 infoPosition = new Vector2(viewport.X + 57, viewport.Y + 125);
            Vector2 menuPosition = new Vector2(viewport.X + 100, viewport.Y + 450);

            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            // Squaring eases the motion. At a TransitionPosition of 0.5 the offset is 0.25, which
            // is 64 pixels left while arriving or 128 pixels right while leaving.
            if (ScreenState == Sybetra.Interface.ScreenState.TransitionOn)
            {
                infoPosition.X -= transitionOffset * 256;
                menuPosition.X -= transitionOffset * 256;
            }
            else
            {
                infoPosition.X += transitionOffset * 512;
                menuPosition.X += transitionOffset * 512;
            }

            // Draw each menu entry in turn.
            spriteBatch.Begin();
            if (infoEntries != null)
            {
                for (int i = 0; i < infoEntries.Count; i++)
                {
                    infoEntries[i].Draw(this, infoPosition, gameTime);
                }
            }
            if (menuEntries != null)
            {
                for (int i = 0; i < menuEntries.Count; i++)
                {
                    MenuEntry menuEntry = menuEntries[i];
                    bool isSelected = IsActive && (i == selectedEntry);

                    menuEntry.Draw(this, menuPosition, isSelected, gameTime);

                    // Entries stack downward by each entry's own height.
                    menuPosition.Y += menuEntry.GetHeight(this);
                }
            }

            float scale = 1f;

            // make the menu title slide into place during transitions
            Vector2 size = font.MeasureString(menuTitle);
            // The title is centred horizontally in the safe area, 25 pixels from its top. During
            // transitions it moves up by as much as 100 pixels.
            Vector2 titlePosition = new Vector2(viewport.X + (viewport.Width - size.X) / 2, viewport.Y + 25);
            Color titleColor = new Color(255, 255, 0, (int)TransitionAlpha);
            // The shadow takes the title's alpha, so both fade together.
            Color titleShadowColor = new Color(0, 0, 0, (int)titleColor.A);

            titlePosition.Y -= transitionOffset * 100;

            HelperFunctions.DrawText(spriteBatch, font, menuTitle, titlePosition, titleColor, titleShadowColor, scale);

            spriteBatch.End();
        }

        #endregion
    }
}
