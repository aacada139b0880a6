using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Sybetra.Interface;

using ItzaData;

namespace Itza
{
    /// <summary>
    /// Popup that lets the players start from any level they have reached: left and right choose
    /// the level, select starts it (through the help screen when it is switched on), cancel goes
    /// back to the screen below.
    /// </summary>
    class SelectLevelScreen : InfoScreen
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

        private Texture2D back;
        private Button buttonA;
        private Button buttonB;

        #endregion

        #region Initialization

        public SelectLevelScreen(PlayerIndex? player1, PlayerIndex? player2)
            : base("Select Level")
        {
            IsPopup = true;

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

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            SpriteFont font = SpriteManager.Fonts[7];

            back = content.Load<Texture2D>("UI\\Help\\helpbox");

            buttonA = new Button(content, font, Buttons.A, "Play");
            buttonA.UseScreenFade = true;
            buttonB = new Button(content, font, Buttons.B, "Back");
            buttonB.UseScreenFade = true;

            base.LoadContent();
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

        public override void Draw(GameTime gameTime)
        {
            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 4 / 7);

            Rectangle viewPort = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Color color = new Color(255, 255, 255, (int)TransitionAlpha);
            Color titleColor = new Color(255, 255, 0, (int)TransitionAlpha);
            Color shadowColor = new Color(0, 0, 0, (int)TransitionAlpha);

            // The box is laid out as in the controller screen: centred, reaching 51 pixels above
            // and 52 below the texture, with a button strip along its bottom.
            Vector2 position = new Vector2(viewPort.X + (viewPort.Width - back.Width) / 2, viewPort.Y + (viewPort.Height - back.Height) / 2);
            Rectangle backDestination = new Rectangle((int)position.X + 1, (int)position.Y - 51, back.Width + 1, back.Height + 103);
            Rectangle gradientDestination = new Rectangle(backDestination.X + 11,
                backDestination.Y + backDestination.Height - 52, backDestination.Width - 21, 40);

            Level shown = SpriteManager.Levels[players - 1, level - 1];
            string levelName = (level > 1 ? "<  " : "   ") + shown.Stage + ": " + shown.Title +
                (level < maxLevel ? "  >" : "   ");
            SpriteFont levelFont = SpriteManager.Fonts[11];
            Vector2 levelSize = levelFont.MeasureString(levelName);
            Vector2 levelPosition = new Vector2(position.X + (back.Width - levelSize.X) / 2,
                position.Y + (back.Height - levelSize.Y) / 2);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            {
                spriteBatch.Draw(back, backDestination, color);
                spriteBatch.Draw(SpriteManager.OptionsBorder, Vector2.Zero, color);

                HelperFunctions.DrawText(spriteBatch, levelFont, levelName, levelPosition, titleColor, shadowColor);

                spriteBatch.Draw(SpriteManager.BottomGradient, gradientDestination, color);
                buttonA.Position = new Vector2(position.X + back.Width - buttonA.Size.X - 25, gradientDestination.Y + 12);
                buttonA.Draw(spriteBatch, TransitionAlpha);
                buttonB.Position = new Vector2(buttonA.Position.X - buttonB.Size.X - 20, buttonA.Position.Y);
                buttonB.Draw(spriteBatch, TransitionAlpha);
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }

        #endregion
    }
}
