/*
 * Builds a four-entry settings menu on top of MenuScreen, where each entry opens its own screen
 * for the player who chose it. The constructors store two fade flags and fill the menu.
 * LoadContent then creates the A and B button prompts, so it must run before Draw. Cancelling
 * exits this screen and adds a main menu screen. The base class still handles navigation,
 * selection and sounds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Sybetra.Interface;

namespace Itza
{
    /// <summary>
    /// The options screen is brought up over the top of the main menu
    /// screen, and gives the user a chance to configure the game
    /// in various hopefully useful ways.
    /// </summary>
    internal class SettingsScreen : MenuScreen
    {
        /// <summary>
        /// Built in LoadContent and drawn in Draw, so it stays null until LoadContent has run.
        /// </summary>
        private Button buttonA;
        private Button buttonB;
        /// <summary>
        /// Copied into the button's UseScreenFade in LoadContent; the parameterless constructor
        /// leaves both fade flags false.
        /// </summary>
        private bool fadeInButtonA;
        private bool fadeInButtonB;

        #region Initialization

        /// <summary>
        /// The empty title makes MenuScreen.Draw skip drawing a title.
        /// </summary>
        public SettingsScreen() : base("") {
            // Create our menu entries.
            SetupMenu();
        }

        public SettingsScreen(bool fadeInButtonA, bool fadeInButtonB) : base("")
        {
            this.fadeInButtonA = fadeInButtonA;
            this.fadeInButtonB = fadeInButtonB;
            // Create our menu entries.
            SetupMenu();
        }

        private void SetupMenu()
        {
            // Menu entries use the menu font, while the button prompts in LoadContent use the
            // button font.
            SpriteFont font = SpriteManager.Fonts[(int)ItzaData.FontsEnum.MenuFont];
            MenuEntry optionsMenuEntry = new MenuEntry("Options", font);
            MenuEntry helpMenuEntry = new MenuEntry("How to Play", font);
            MenuEntry controllerMenuEntry = new MenuEntry("Controller", font);
            MenuEntry creditsMenuEntry = new MenuEntry("Credits", font);

            // Hook up menu event handlers.
            helpMenuEntry.Selected += HelpMenuEntrySelected;
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;
            controllerMenuEntry.Selected += ControllerMenuEntrySelected;
            creditsMenuEntry.Selected += CreditsMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(optionsMenuEntry);
            MenuEntries.Add(helpMenuEntry);
            MenuEntries.Add(controllerMenuEntry);
            MenuEntries.Add(creditsMenuEntry);
        }

        public override void LoadContent() {
            ContentManager content = ScreenManager.Game.Content;
            SpriteFont font = SpriteManager.Fonts[(int)ItzaData.FontsEnum.ButtonFont];

            buttonA = new Button(content, font, Buttons.A, "Select");
            buttonA.UseScreenFade = fadeInButtonA;
            buttonB = new Button(content, font, Buttons.B, "Back");
            buttonB.UseScreenFade = fadeInButtonB;
            base.LoadContent();
        }

        #endregion

        #region Handle Input

        void HelpMenuEntrySelected(object sender, PlayerIndexEventArgs e) {
            // Each handler opens its screen for the player index carried by the event, not for
            // ControllingPlayer.
            ScreenManager.AddScreen(new HelpScreen(true, true, false, 0, null, null), e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Options menu entry is selected.
        /// </summary>
        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e) {
            ScreenManager.AddScreen(new OptionsScreen(true, true), e.PlayerIndex);
        }

        void ControllerMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new ControllerScreen(true, true), e.PlayerIndex);
        }

        void CreditsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new CreditsScreen(true, true), e.PlayerIndex);
        }


        public override void HandleInput(InputState input) {
            // The null check comes before any use of input, including the base call below.
            if (input == null)
                throw new ArgumentNullException("input");

            // Look up inputs for the active player profile.
            PlayerIndex playerIndex;
            // The out parameter reports which player cancelled, so the new main menu screen is
            // tied to that player.
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex)) {
                ExitScreen();
                ScreenManager.AddScreen(new MainMenuScreen(false, true), playerIndex);
            }

            // Runs after the cancel check so that MenuScreen's up, down and select handling still
            // applies to this menu.
            base.HandleInput(input);
        }

        #endregion

        #region Update and Draw

        public override void Draw(GameTime gameTime) {
            Rectangle safeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // Uses a separate Begin/End pair because base.Draw opens and closes its own sprite
            // batch.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // Draw the button prompts
            buttonA.Position = new Vector2(safeArea.Right - buttonA.Size.X, safeArea.Bottom - buttonA.Size.Y * 3);
            buttonA.Draw(spriteBatch, TransitionAlpha);
            // B is placed 5 pixels below A, so in the same example it sits at Y 645.
            buttonB.Position = new Vector2(safeArea.Right - buttonB.Size.X, buttonA.Position.Y + buttonA.Size.Y + 5);
            buttonB.Draw(spriteBatch, TransitionAlpha);

            spriteBatch.End();

            // The menu entries are drawn after the prompts, in the base class's own batch.
            base.Draw(gameTime);
        }

        #endregion
    }
}
