/*
 * Builds the main menu, loads its on-screen button hints and a panel for the controlling player,
 * and sends each menu choice to another screen through the ScreenManager. SetupMenu runs in the
 * constructors and fills MenuEntries. LoadContent creates the buttons, then calls
 * GetControllingPlayer, which lays out the player panel in profileStruct, and then saves the
 * settings. Update and Draw read that layout every frame. Update drops the Buy Now entry once the
 * game is no longer a trial, and Draw fades everything with TransitionAlpha. Confirming exit stops
 * the sync manager, when one is running, before the game exits.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Sybetra.Interface;
using SpynDoctor;
#endregion

namespace Itza
{
    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    class MainMenuScreen : MenuScreen
    {
        /// <summary>
        /// Cached in LoadContent and passed to each Button constructor.
        /// </summary>
        ContentManager content;
        Button buttonA;
        Button buttonX;
        Button buttonBack;
        /// <summary>
        /// Copied into buttonA.UseScreenFade. It stays false when the parameterless constructor is
        /// used.
        /// </summary>
        bool fadeInButtonA;
        /// <summary>
        /// Despite its name, this flag is copied into buttonX.UseScreenFade.
        /// </summary>
        bool fadeInButtonB;
        /// <summary>
        /// Kept as a field so Update can find and remove it from MenuEntries after a purchase.
        /// </summary>
        MenuEntry buyMenuEntry;
        MenuEntry twoPlayerMenuEntry;
        MenuEntry scoresMenuEntry;
        /// <summary>
        /// Filled by GetControllingPlayer and read by Draw. A null Main means no profile was found,
        /// so the panel is neither laid out nor drawn.
        /// </summary>
        private ProfileStruct profileStruct;

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public MainMenuScreen()
            : base(null)
        {
            // Runs before LoadContent and reads SpriteManager.Fonts, so the fonts must already be
            // loaded when this screen is constructed.
            SetupMenu();
        }
        public MainMenuScreen(bool fadeInButtonA, bool fadeInButtonB)
            : base(null)
        {
            this.fadeInButtonA = fadeInButtonA;
            this.fadeInButtonB = fadeInButtonB;
            SetupMenu();
        }

        /// <summary>
        /// Creates the entries and hooks up their handlers, but the order of the Add calls below,
        /// not the order of creation, sets the on-screen order.
        /// </summary>
        private void SetupMenu()
        {
            SpriteFont font = SpriteManager.Fonts[(int)ItzaData.FontsEnum.MenuFont];
            // Create our menu entries.
            MenuEntry playGameMenuEntry = new MenuEntry("Play Game", font);
            twoPlayerMenuEntry = new MenuEntry("Two Players", font);

            MenuEntry optionsMenuEntry = new MenuEntry("Help & Options", font);

            buyMenuEntry = new MenuEntry("Buy Now", font);
            scoresMenuEntry = new MenuEntry("Scoreboards", font);

            MenuEntry exitMenuEntry = new MenuEntry("Exit", font);

            // Hook up menu event handlers.
            playGameMenuEntry.Selected += OnePlayerMenuEntrySelected;
            twoPlayerMenuEntry.Selected += TwoPlayerMenuEntrySelected;
            optionsMenuEntry.Selected += SettingsMenuEntrySelected;
            buyMenuEntry.Selected += BuyMenuEntrySelected;
            scoresMenuEntry.Selected += ScoresMenuEntrySelected;
            exitMenuEntry.Selected += OnCancel;

            // Add entries to the menu.
            MenuEntries.Clear();
            // Resulting order in a trial is Play Game, Two Players, Scoreboards, Help & Options,
            // Buy Now, Exit. In the full version Buy Now is left out.
            MenuEntries.Add(playGameMenuEntry);
            MenuEntries.Add(twoPlayerMenuEntry);
            MenuEntries.Add(scoresMenuEntry);
            MenuEntries.Add(optionsMenuEntry);
            if (Guide.IsTrialMode)
                MenuEntries.Add(buyMenuEntry);
            MenuEntries.Add(exitMenuEntry);

            // Setup default volume
            MediaPlayer.Volume = Options.Settings.MusicVolume;
        }

        public override void LoadContent()
        {
            // Cache a reference to the application content manager
            content = ScreenManager.Game.Content;

            SpriteFont fontButton = SpriteManager.Fonts[(int)ItzaData.FontsEnum.ButtonFont];
            // Setup the button
            buttonA = new Button(content, fontButton, Buttons.A, "Select");
            buttonA.UseScreenFade = fadeInButtonA;
            buttonX = new Button(content, fontButton, Buttons.X, "Buy Now");
            buttonX.UseScreenFade = fadeInButtonB;
            buttonBack = new Button(content, fontButton,
                Buttons.Back, "Change", Button.TextAlign.AdjustableSize);
            buttonBack.UseScreenFade = true;

            // Must come after buttonBack is created, because the panel layout reads
            // buttonBack.Size and sets buttonBack.Position.
            GetControllingPlayer();

            // Save any pending settings
            // Writes the settings currently in memory to the controlling player's container each
            // time the menu loads. If no device or profile is available, Save returns without
            // writing.
            SavedGame.Save(ScreenManager, SavedGame.Settings);

            base.LoadContent();
        }

        /// <summary>
        /// Resolves the controlling player's profile, name, picture and controller label, then
        /// computes the screen position of every panel row once so Draw can reuse them.
        /// </summary>
        private void GetControllingPlayer()
        {
            #region Controlling Player
            //
            //  Get Controlling Profile 
            profileStruct = new ProfileStruct();
            profileStruct.Reset();
            // Any failure to get the profile is swallowed. Main then stays null and the whole
            // layout below is skipped.
            try
            {
                profileStruct.Main = ScreenManager.GetProfile(ScreenManager.Profiles.ControllingPlayer);
            }
            catch (Exception) { }

            if (profileStruct.Main != null)
            {
                // Gamer and picture lookups may throw. The finally block still completes the
                // struct with a picture and a controller label.
                try
                {
                    profileStruct.Gamer = profileStruct.Main.Gamer;
                    profileStruct.Main.GetGamerPicture(ScreenManager.GraphicsDevice);

                }
                catch (Exception) { }
                finally
                {
                    // Sometimes the gamer and/or the picture fails
                    //  So lets create a valid profile struct either way
                    if (profileStruct.Gamer == null || profileStruct.Main.GamerPicture == null)
                    {
                        // Falls back to a stock texture so the layout below and Draw still have a
                        // picture to measure and draw.
                        profileStruct.Main.GamerPicture = SpriteManager.GamertagNoProfile;
                    }

                    profileStruct.Picture = profileStruct.Main.GamerPicture;

                    // ctrlNum stays 0 for any PlayerIndex outside One to Four. For example,
                    // PlayerIndex.Two gives "Controller 2".
                    int ctrlNum = 0;
                    switch (profileStruct.Main.PlayerIndex)
                    {
                        case PlayerIndex.One:
                            ctrlNum = 1;
                            break;
                        case PlayerIndex.Two:
                            ctrlNum = 2;
                            break;
                        case PlayerIndex.Three:
                            ctrlNum = 3;
                            break;
                        case PlayerIndex.Four:
                            ctrlNum = 4;
                            break;
                    }
                    profileStruct.ControllerName = "Controller " + ctrlNum.ToString();
                }
                if (ScreenManager.AwardsComponent != null)
                {
                    string ctrlAwards = "(Awards " + ScreenManager.AwardsComponent.CurrentAwards.Count +
                                                " of " + ScreenManager.AwardsComponent.Awards.Count + ")";

                }

                //
                //  (End) Get Controlling Profile 
                #endregion

                Vector2 sName = SpriteManager.Fonts[(int)ItzaData.FontsEnum.HelpFont].MeasureString(profileStruct.Main.Gamertag);

                // Measured with the HelpFont, the same font Draw uses, so the measured sizes match
                // the drawn text.
                Vector2 sController = SpriteManager.Fonts[(int)ItzaData.FontsEnum.HelpFont].MeasureString(profileStruct.ControllerName);
                // Left at zero, so the awards row adds no height or width to the panel.
                Vector2 sAwards = Vector2.Zero;
                // The name height is counted twice. Example: name and controller heights of 20 and
                // a 64-pixel picture give 20*2 + 20 + 0 + 64 + 4 = 128.
                float panelHeight = sName.Y * 2 + sController.Y + sAwards.Y +
                    profileStruct.Picture.Height + 4;

                // Width is the widest of the name, controller label, awards row and Back button.
                // Example: widths of 150, 110, 0 and 120 give 150.
                float panelWidth = 0;
                panelWidth = sName.X;
                if (sController.X > panelWidth)
                    panelWidth = sController.X;
                if (sAwards.X > panelWidth)
                    panelWidth = sAwards.X;
                if (buttonBack.Size.X > panelWidth)
                    panelWidth = buttonBack.Size.X;

                Rectangle safeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;

                // Anchored 10 px in from the safe area's left edge, with its bottom 30 px above
                // the safe bottom. Example: a safe bottom of 684 and a height of 128 give Y = 526.
                Rectangle panel = new Rectangle(
                    safeArea.X + 10,
                    (int)(safeArea.Bottom - 30 - panelHeight),
                    (int)panelWidth,
                    (int)panelHeight);

                // Each row is centered horizontally in the panel, and the name sits at the panel's
                // top.
                profileStruct.NamePosition = new Vector2(
                    panel.X + (panel.Width - sName.X) / 2,
                    panel.Y);

                // Stacked 2 px below the name. With the example numbers, name Y 526 gives
                // controller Y 548.
                profileStruct.ControllerPosition = new Vector2(
                    panel.X + (panel.Width - sController.X) / 2,
                    profileStruct.NamePosition.Y + sName.Y + 2);

                // With sAwards at zero, this row adds no height, so the picture simply starts 2 +
                // 4 px below the controller row (550 then 574 in the example).
                profileStruct.AwardsPosition = new Vector2(
                    panel.X + (panel.Width - sAwards.X) / 2,
                    profileStruct.ControllerPosition.Y + sController.Y + 2);

                profileStruct.PicPosition = new Vector2(
                    panel.X + (panel.Width - profileStruct.Picture.Width) / 2,
                    profileStruct.AwardsPosition.Y + sAwards.Y + 4);

                // Placed 8 px below the picture. In the example, 574 + 64 + 8 gives 646.
                buttonBack.Position = new Vector2(
                    panel.X + (panel.Width - buttonBack.Size.X) / 2,
                    profileStruct.PicPosition.Y + profileStruct.Picture.Height + 8);
            }
        }

        #region Handle Input

        /// <summary>
        /// Event handler for when the Play Game menu entry is selected.
        /// </summary>
        void OnePlayerMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The mode is set before any screen is pushed, so every path below starts a
            // single-player game.
            Itza.Instance.GameMode = GameMode.SinglePlayer;
            bool newGame = true;
            // Only a full version with saved progress past level 1 goes to level select. Example:
            // CurrentLevel1P = 3 opens SelectLevelScreen, but the same save in a trial starts at
            // level 1.
            if (SavedGame.Settings.CurrentLevel1P > 1 && !Guide.IsTrialMode)
            {
                newGame = false;
            }
            if (!newGame)
            {
                ScreenManager.AddScreen(
                    new SelectLevelScreen(e.PlayerIndex, null),
                    e.PlayerIndex);
            }
            else if (Options.Settings.ShowHelpScreen)
            {
                ScreenManager.AddScreen(
                    new HelpScreen(true, true, true, 1, e.PlayerIndex, null),
                    e.PlayerIndex);
            }
            else
            {
                // Help is turned off, so gameplay loads directly, starting at level 1.
                LoadingScreen.Load(
                    ScreenManager, false, e.PlayerIndex,
                    new GameplayScreen(1, e.PlayerIndex, null));
            }
        }
        void TwoPlayerMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Two-player play is only for the full version. A trial gets the trial-ended screen
            // instead.
            if (!Guide.IsTrialMode)
            {
                ScreenManager.AddScreen(
                    new SelectPlayersScreen(),
                    e.PlayerIndex);
            }
            else
            {
                // Show trial expired screen
                ScreenManager.AddScreen(new TrialEndedScreen(true, true, false), e.PlayerIndex);
            }
        }

        void SettingsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Unlike the other entries, this one closes the main menu rather than stacking the new
            // screen on top of it.
            ExitScreen();
            ScreenManager.AddScreen(new SettingsScreen(), e.PlayerIndex);
        }

        void BuyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Does nothing in the full version. This guard covers both the menu entry and the X
            // button path in HandleInput.
            if (!Guide.IsTrialMode)
                return;
            
            Marketplace market = new Marketplace(this);
            market.Show(e.PlayerIndex);
        }

        void ScoresMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            if (!Guide.IsTrialMode)
            {
                ScreenManager.AddScreen(new ScoreboardsScreen(true), e.PlayerIndex);
            }
            else
            {
                // Show trial expired screen
                ScreenManager.AddScreen(new TrialEndedScreen(true, true, false), e.PlayerIndex);
            }
        }

        /// <summary>
        /// When the user cancels the main menu, ask if they want to exit the sample.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            const string message = "Are you sure you want to exit?\n";

            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(message);

            // Only acceptance is handled. Nothing here responds to a decline.
            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmExitMessageBox, playerIndex);
        }


        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to exit" message box.
        /// Sync any pending data and then exit
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Resume the system
            MediaPlayer.Volume = Options.SystemVolume;

            // Every branch ends in Game.Exit. When the sync manager is enabled and not already
            // stopping, exit waits for the stop callback. If stop throws, the game exits at once.
            if (Itza.Instance.mSyncManager != null)
            {
                if (!Itza.Instance.mSyncManager.isStopping() 
                    && Itza.Instance.mSyncManager.Enabled)
                {
                    try
                    {
                        Itza.Instance.mSyncManager.stop(() =>
                        {
                            ScreenManager.Game.Exit();
                        }, true);
                    }
                    catch
                    {
                        ScreenManager.Game.Exit();
                    }
                }
                else
                {
                    ScreenManager.Game.Exit();
                }
            }
            else
            {
                ScreenManager.Game.Exit();
            }
        }

        /// <summary>
        /// Respond to user input, changing selection.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // Look up inputs for selection and cancel.
            PlayerIndex playerIndex;

            // Check each input
            if (input.IsNewButtonPress(Buttons.X, ControllingPlayer, out playerIndex))
            {
                if (!Guide.IsTrialMode)
                    return;
                Itza.Instance.PlaySound(AudioEffects.Confirm);
                BuyMenuEntrySelected(null, new PlayerIndexEventArgs(playerIndex));
            }
            else if (input.IsNewButtonPress(Buttons.Back, ControllingPlayer, out playerIndex)
                || input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {

                ExitScreen();
                LoadingScreen.Load(ScreenManager, false, null,
                        new BackgroundScreen(),
                        new TitleScreen(1f),
                        new StartScreen(ScreenManager.Game)
                    );
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            { /* do nothing */ }
            else
            {
                // All other input goes to the base menu for moving and choosing the selected
                // entry.
                base.HandleInput(input);
            }
        }
        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime,
                                          bool otherScreenHasFocus,
                                          bool coveredByOtherScreen)
        {
            // Remove the purchase button if bought
            // Can't just use isTrialMode because it may have 
            // been turned off from the didPurchase notiication.
            if (!(bool)Guide.IsVisible)
            {
                // The Contains check makes removal happen once. Selection resets because the list
                // shrinks. Example: a trial list has 6 entries, and if Buy Now at index 4 was
                // selected, the remaining 5 start again at Play Game.
                if (!Guide.IsTrialMode && MenuEntries.Contains(buyMenuEntry))
                {
                    MenuEntries.Remove(buyMenuEntry);
                    SelectedEntry = 0;
                }
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            // The base draws the menu entries first, so the panel and buttons are drawn over them.
            base.Draw(gameTime);

            if (IsExiting)
                return;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Both colors take their alpha from TransitionAlpha, so the panel and text fade in and
            // out with the screen.
            Color drawColor = new Color(255, 255, 255, (int)TransitionAlpha);
            Color shadowColor = new Color(0, 0, 0, (int)TransitionAlpha);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            Rectangle safeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            // Matches GetControllingPlayer, which only sets panel positions when a profile was
            // found.
            if (profileStruct.Main != null)
            {
                HelperFunctions.DrawText(spriteBatch,
                     SpriteManager.Fonts[(int)ItzaData.FontsEnum.HelpFont],
                    profileStruct.Main.Gamertag,
                    profileStruct.NamePosition,
                    drawColor,
                    shadowColor);

                HelperFunctions.DrawText(spriteBatch,
                    SpriteManager.Fonts[(int)ItzaData.FontsEnum.HelpFont],
                    profileStruct.ControllerName,
                    profileStruct.ControllerPosition,
                    drawColor,
                    shadowColor);

                spriteBatch.Draw(profileStruct.Picture, profileStruct.PicPosition, drawColor);

                buttonBack.Draw(spriteBatch, TransitionAlpha);
            }

            // Draw the text
            buttonA.Position = new Vector2(
                (safeArea.Right) - buttonA.Size.X,
                (safeArea.Bottom) - (buttonA.Size.Y * 3));

            buttonA.Draw(spriteBatch, TransitionAlpha);
            if (Guide.IsTrialMode)
            {
                // Sits 5 px above the Select button. In the example, 594 - 30 - 5 gives 559. Drawn
                // only in a trial.
                buttonX.Position = new Vector2(
                    (safeArea.Right) - buttonX.Size.X,
                    buttonA.Position.Y - buttonA.Size.Y - 5);
                buttonX.Draw(spriteBatch, TransitionAlpha);
            }

            spriteBatch.End();
        }

        #endregion

        /// <summary>
        /// Holds the controlling player's profile, picture, controller label and the panel
        /// positions, which are computed once in LoadContent and reused by Draw.
        /// </summary>
        private struct ProfileStruct
        {
            public Profile Main;
            public Gamer Gamer;
            public Texture2D Picture;
            public string ControllerName;

            public Vector2 NamePosition;
            public Vector2 ControllerPosition;
            public Vector2 AwardsPosition;
            public Vector2 PicPosition;

            /// <summary>
            /// Nulls the references and zeroes every position, and sets ControllerName to an empty
            /// string rather than null.
            /// </summary>
            public void Reset()
            {
                this.Main = null;
                this.Gamer = null;
                this.Picture = null;
                this.ControllerName = "";
                this.AwardsPosition = Vector2.Zero;
                this.ControllerPosition = Vector2.Zero;
                this.NamePosition = Vector2.Zero;
                this.PicPosition = Vector2.Zero;
            }
        }
    }
}
