using System;

using Microsoft.Xna.Framework;

using Sybetra.Interface;

namespace Itza
{
    /// <summary>
    /// Popup telling the player that this needs the full game: A opens the marketplace, B goes
    /// back, which after a game means back to the main menu.
    /// </summary>
    class TrialEndedScreen : BoxScreen
    {
        #region Fields

        /// <summary>
        /// True when the game ended at the end of the trial, rather than a menu entry being closed
        /// to the trial.
        /// </summary>
        private bool fromGame;

        private string message;

        #endregion

        #region Initialization

        /// <summary>
        /// The flags choose whether the A and B prompts fade with the screen transition.
        /// </summary>
        public TrialEndedScreen(bool fadeInButtonA, bool fadeInButtonB, bool fromGame)
            : base("Trial Ended", "Buy Now", fadeInButtonA, fadeInButtonB, (int)ItzaData.FontsEnum.TextFont, Color.White)
        {
            this.fromGame = fromGame;

            if (fromGame)
                message = "You have played every level of the trial.\nBuy the full game to play on.";
            else
                message = "This is part of the full game.\nBuy the full game to play it.";
        }

        #endregion

        #region Handle Input

        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            PlayerIndex playerIndex;

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                Instance.PlaySound(AudioEffects.Confirm);
                new Marketplace(this).Show(playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                Instance.PlaySound(AudioEffects.MenuCancel);
                OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// After a game, back leaves the ended game for the main menu, as the pause menu's quit
        /// does.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();

            if (fromGame)
            {
                LoadingScreen.Load(ScreenManager, false,
                    ScreenManager.Profiles.ControllingPlayer, new BackgroundScreen(),
                    new TitleScreen(0.5f), new MainMenuScreen(true, true));
            }
        }

        #endregion

        #region Draw

        protected override string Text
        {
            get { return message; }
        }

        #endregion
    }
}
