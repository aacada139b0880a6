using System;

using Microsoft.Xna.Framework;

using Sybetra.Interface;

using ItzaData;

namespace Itza
{
    /// <summary>
    /// Popup that lets the players start from any level they have reached: left and right choose
    /// the level, select starts it (through the help screen when it is switched on), cancel goes
    /// back to the screen below.
    /// </summary>
    class SelectLevelScreen : BoxScreen
    {
        #region Fields

        private PlayerIndex? player1;
        private PlayerIndex? player2;

        /// <summary>
        /// Levels run from 1 to maxLevel; players is the row of SpriteManager.Levels to show.
        /// </summary>
        private int level;
        private int maxLevel;
        private int players;

        #endregion

        #region Initialization

        public SelectLevelScreen(PlayerIndex? player1, PlayerIndex? player2)
            : base("Select Level", "Play", true, true, (int)FontsEnum.ComboFont, Color.Yellow)
        {
            this.player1 = player1;
            this.player2 = player2;

            // Progress is kept apart for one and two players. It is 0 before the first game, and
            // the level after the last one counts as the last one.
            if (player2 == null)
            {
                players = 1;
                maxLevel = MathHelper.Clamp(SavedGame.Settings.CurrentLevel1P, 1, Instance.MaxLevels1Player);
            }
            else
            {
                players = 2;
                maxLevel = MathHelper.Clamp(SavedGame.Settings.CurrentLevel2P, 1, Instance.MaxLevels2Player);
            }
            level = maxLevel;
        }

        #endregion

        #region Handle Input

        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            PlayerIndex playerIndex;

            if (input.IsMenuLeft(ControllingPlayer, out playerIndex))
            {
                if (level > 1)
                {
                    level--;
                    Instance.PlaySound(AudioEffects.MenuMove);
                }
            }
            else if (input.IsMenuRight(ControllingPlayer, out playerIndex))
            {
                if (level < maxLevel)
                {
                    level++;
                    Instance.PlaySound(AudioEffects.MenuMove);
                }
            }

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                Instance.PlaySound(AudioEffects.MenuConfirm);
                StartLevel(playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                Instance.PlaySound(AudioEffects.MenuCancel);
                ExitScreen();
            }
        }

        /// <summary>
        /// Starts the chosen level the way the menus start level 1.
        /// </summary>
        private void StartLevel(PlayerIndex playerIndex)
        {
            if (Options.Settings.ShowHelpScreen)
            {
                ExitScreen();
                ScreenManager.AddScreen(
                    new HelpScreen(true, true, true, level, player1, player2),
                    playerIndex);
            }
            else
            {
                LoadingScreen.Load(
                    ScreenManager, false, playerIndex,
                    new GameplayScreen(level, player1, player2));
            }
        }

        #endregion

        #region Draw

        /// <summary>
        /// The level shown, with arrows to the sides it can still move to.
        /// </summary>
        protected override string Text
        {
            get
            {
                Level shown = SpriteManager.Levels[players - 1, level - 1];
                return (level > 1 ? "<  " : "   ") + shown.Stage + ": " + shown.Title +
                    (level < maxLevel ? "  >" : "   ");
            }
        }

        #endregion
    }
}
