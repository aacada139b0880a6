using System;

using Microsoft.Xna.Framework;

using Sybetra.Interface;

namespace Itza
{
    /// <summary>
    /// Runs one game: builds the <see cref="Board"/> for the given players, opens the pause menu,
    /// and shows the game over or trial ended screen when the board says the game has ended.
    /// </summary>
    public class GameplayScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// LoadGameContent appends to SpriteManager's lists, so it runs only for the first game.
        /// </summary>
        private static bool gameContentLoaded;

        private int startLevel;
        private PlayerIndex? player1;
        private PlayerIndex? player2;

        private Board board;
        private bool gameEnded;

        /// <summary>
        /// Built when the game starts: the board disposes its players before the game ends, and
        /// the screen copies their pads at once.
        /// </summary>
        private GameOverScreen gameOver;

        #endregion

        #region Initialization

        /// <summary>
        /// Only stores the values: the screen has no ScreenManager until it is added, so the board
        /// is built in LoadContent.
        /// </summary>
        public GameplayScreen(int startLevel, PlayerIndex? player1, PlayerIndex? player2)
        {
            this.startLevel = startLevel;
            this.player1 = player1;
            this.player2 = player2;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            if (!gameContentLoaded)
            {
                SpriteManager.LoadGameContent();
                gameContentLoaded = true;
            }

            board = new Board(this);
            board.NewGame(Options.Settings.Difficulty, startLevel, player1, player2);

            gameOver = new GameOverScreen(board.Players);

            ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// Players, Points and PowerBar listen to static events, so the players still in the game
        /// are disposed here; the particles and looped sounds of the game stop with it.
        /// </summary>
        public override void UnloadContent()
        {
            foreach (Player player in board.Players)
                player.Dispose();

            SpriteManager.Terminate();
            Instance.StopSounds();
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Escape or pad Back from a player in the game opens the pause menu; Start already
        /// concedes in <see cref="Player.HandleInput"/>.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            PlayerIndex playerIndex;

            if (input.IsPauseGame(null, out playerIndex) && IsPlaying(playerIndex))
            {
                ScreenManager.AddScreen(new PauseMenuScreen(board.Players), playerIndex);
            }
            else
            {
                board.HandleInput(input);
            }
        }

        /// <summary>
        /// Whether a player still in the game uses this pad.
        /// </summary>
        private bool IsPlaying(PlayerIndex playerIndex)
        {
            foreach (Player player in board.Players)
            {
                if (player.Profile.PlayerIndex == playerIndex)
                    return true;
            }
            return false;
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// The board only runs while no popup has focus, so the pause menu holds the game.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (!IsActive || gameEnded)
                return;

            board.Update(gameTime);
            SpriteManager.Update(gameTime);

            if (board.IsGameEnded)
            {
                gameEnded = true;

                // Player 1 controls the end screens, so a restart starts with the same pads.
                if (board.IsTrialEnded)
                    ScreenManager.AddScreen(new TrialEndedScreen(true, true, true), player1);
                else
                    ScreenManager.AddScreen(gameOver, player1);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            board.Draw(this);
        }

        #endregion
    }
}
