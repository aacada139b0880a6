#region File Description
//-----------------------------------------------------------------------------
// PauseMenuScreen.cs
//
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Sybetra.Interface;
#endregion

namespace Itza
{
    /// <summary>
    /// The pause menu comes up over the top of the game,
    /// giving the player options to resume or quit.
    /// </summary>
    class PauseMenuScreen : MenuScreen
    {
        List<Player> players;
        List<PlayerIndex> playerIndexes = new List<PlayerIndex>();

        Button buttonA;

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public PauseMenuScreen(List<Player> Players) : base("")
        {
            players = Players;

            // Only the players in this match may use the menu; input from other controllers is
            // ignored by the handlers.
            foreach (Player player in players)
                playerIndexes.Add((PlayerIndex)player.Profile.PlayerIndex);

            IsPopup = true;

            SpriteFont font = SpriteManager.Fonts[(int)ItzaData.FontsEnum.MenuFont];

            // Create our menu entries.
            MenuEntry resumeGameMenuEntry = new MenuEntry("Resume", font);
            MenuEntry optionsMenuEntry = new MenuEntry("Options", font);
            MenuEntry helpMenuEntry = new MenuEntry("Help", font);
            MenuEntry concedeMenuEntry = new MenuEntry("Concede", font);
            MenuEntry quitGameMenuEntry = new MenuEntry("Quit", font);

            // Hook up menu event handlers.
            resumeGameMenuEntry.Selected += OnCancel;
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;
            helpMenuEntry.Selected += HelpMenuEntrySelected;
            concedeMenuEntry.Selected += ConcedeMenuEntrySelected;
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(resumeGameMenuEntry);
            MenuEntries.Add(optionsMenuEntry);
            MenuEntries.Add(helpMenuEntry);
            MenuEntries.Add(concedeMenuEntry);
            MenuEntries.Add(quitGameMenuEntry);
        }

        /// <summary>
        /// Loads graphics content for this screen. This uses the shared ContentManager
        /// provided by the Game class, so the content will remain loaded forever.
        /// Whenever a subsequent PauseMenuScreen tries to load this same content,
        /// it will just get back another reference to the already loaded data.
        /// </summary>
        public override void LoadContent()
        {
            Microsoft.Xna.Framework.Content.ContentManager content = ScreenManager.Game.Content;

            SpriteFont font = SpriteManager.Fonts[(int)ItzaData.FontsEnum.ButtonFont];

            buttonA = new Button(content, font,
                Buttons.A, "Select");

            buttonA.UseScreenFade = true;

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        /// <summary>
        /// Event handler for when the Options menu entry is selected.
        /// </summary>
        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            if (playerIndexes.Contains(e.PlayerIndex))
                ScreenManager.AddScreen(new OptionsScreen(true, true), 
                    e.PlayerIndex);
        }

        void HelpMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            if (playerIndexes.Contains(e.PlayerIndex))
                ScreenManager.AddScreen(new HelpScreen(true, true, false, 0, null, null), e.PlayerIndex);
        }

        void ConcedeMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            if (players == null) return;

            if (playerIndexes.Contains(e.PlayerIndex))
            {
                foreach (Player player in players)
                {
                    // Only the first player on the pressing controller concedes.
                    if (player.Profile.PlayerIndex.Equals(e.PlayerIndex))
                    {
                        player.Concede();
                        break;
                    }
                }

                // Remove the pause menu
                ExitScreen();
            }
        }

        /// <summary>
        /// Event handler for when the Quit Game menu entry is selected.
        /// </summary>
        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            if (playerIndexes.Contains(e.PlayerIndex))
            {
                MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen(
                    "Are you sure you want to quit?\n");

                confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;
                // The pause menu exits before the confirmation is added, so cancelling the box
                // returns straight to the game.
                ExitScreen();
                ScreenManager.AddScreen(confirmQuitMessageBox, e.PlayerIndex);
            }
        }

        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to quit" message box. This uses the loading screen to
        /// transition from the game back to the main menu screen.
        /// </summary>
        void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            Instance.AudioManager.StopAllSounds();
            // Sounds stop first so nothing keeps playing through the loading screen back to the
            // main menu.
            ExitScreen();
            LoadingScreen.Load(ScreenManager, false,
                ScreenManager.Profiles.ControllingPlayer, new BackgroundScreen(),
                new TitleScreen(0.5f), new MainMenuScreen(true, true));
        }

        #endregion

        #region Draw

        public override void Draw(GameTime gameTime)
        {
            Rectangle safeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            spriteBatch.Begin();

            // The Select prompt sits at the safe area's right edge, three button heights above its
            // bottom.
            buttonA.Position = new Vector2(safeArea.Right - buttonA.Size.X,
                safeArea.Bottom - buttonA.Size.Y * 3);

            buttonA.Draw(spriteBatch, TransitionAlpha);

            spriteBatch.End();

            base.Draw(gameTime);
        }

        #endregion
    }
}
