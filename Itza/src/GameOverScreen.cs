/*
 * Shows a popup menu once a game ends, offering to restart or to quit to the main menu. The
 * constructor records the player indexes of the players who took part and adds the Restart and
 * Quit entries. A cancel from one of those players, or the Quit entry, leads to QuitToMainMenu.
 * Restart opens level selection, or in trial mode loads level 1 directly. Draw darkens the screens
 * beneath and draws an A "Select" hint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sybetra;
using Sybetra.Interface;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

namespace Itza
{
    class GameOverScreen : MenuScreen
    {
        #region Fields

        /// <summary>
        /// Nullable because profile indexes are nullable; the list is used to accept cancels only
        /// from players in the ended game and to find the second player for a restart.
        /// </summary>
        private List<PlayerIndex?> playerIndexes = new List<PlayerIndex?>();
        private Button buttonA;

        #endregion

        #region Constructors

        public GameOverScreen(List<Player> Players)
            : base("")
        {
            foreach (Player player in Players)
            {
                playerIndexes.Add(player.Profile.PlayerIndex);
            }

            IsPopup = true;

            SpriteFont font = SpriteManager.Fonts[(int)ItzaData.FontsEnum.MenuFont];

            MenuEntry quitGameMenuEntry = new MenuEntry("Quit to Main Menu", font);
            MenuEntry restartGameMenuEntry = new MenuEntry("Restart Game", font);

            restartGameMenuEntry.Selected += RestartGameMenuEntrySelected;
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;

            // Adding order is menu order, so Restart is listed first.
            MenuEntries.Add(restartGameMenuEntry);
            MenuEntries.Add(quitGameMenuEntry);
        }

        #endregion

        #region Methods

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            SpriteFont font = SpriteManager.Fonts[(int)ItzaData.FontsEnum.ButtonFont];

            buttonA = new Button(content, font, Buttons.A, "Select");
            buttonA.UseScreenFade = true;

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // Cancels are checked on every pad (null controlling player) and then filtered by
            // playerIndexes; a cancel from a pad not in the game is swallowed and does not reach
            // the base menu either.
            if (input.IsMenuCancel(null, out playerIndex))
            {
                if (playerIndexes.Contains(playerIndex))
                {
                    QuitToMainMenu();
                }
            }
            else
            {
                base.HandleInput(input);
            }
        }

        /// <summary>
        /// Event handler for when the Restart Game menu entry is selected.
        /// </summary>
        void RestartGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The player who chose Restart becomes player one; the second recorded index is passed
            // on only when exactly two players took part.
            PlayerIndex? Player2 = null;

            if (playerIndexes.Count == 2)
            {
                Player2 = playerIndexes[1];
            }

            // Trial mode skips level selection and starts level 1 for the same players through the
            // loading screen.
            if (!Guide.IsTrialMode)
            {
                ScreenManager.AddScreen(new SelectLevelScreen(e.PlayerIndex, Player2), e.PlayerIndex);
            }
            else
            {
                LoadingScreen.Load(ScreenManager, false, ScreenManager.Profiles.ControllingPlayer, new GameplayScreen(1, e.PlayerIndex, Player2));
            }
        }


        /// <summary>
        /// Event handler for when the Quit Game menu entry is selected.
        /// </summary>
        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            QuitToMainMenu();
        }

        /// <summary>
        /// The loading screen exits the ended game too, and brings back the main menu over its
        /// background and title.
        /// </summary>
        private void QuitToMainMenu()
        {
            // The menu exits first; the loading screen then brings up the background, the title
            // and the main menu together.
            ExitScreen();
            LoadingScreen.Load(ScreenManager, false, ScreenManager.Profiles.ControllingPlayer, new BackgroundScreen(),
                new TitleScreen(0.5f), new MainMenuScreen(true, true));
        }

        public override void Draw(GameTime gameTime)
        {
            Rectangle viewPort = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Two thirds of the transition alpha, in integer arithmetic, so 255 gives 170.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            spriteBatch.Begin();
            {
                // Bottom-right corner of the title-safe area, raised by three button heights.
                buttonA.Position = new Vector2(viewPort.Right - buttonA.Size.X, viewPort.Bottom - buttonA.Size.Y * 3);
                buttonA.Draw(spriteBatch, TransitionAlpha);
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }

        #endregion
    }
}
