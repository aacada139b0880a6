using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using Sybetra.Interface;

using ItzaData;

namespace Itza
{
	/// <summary>
	/// The entire game board, keeps track of each <see cref="Player">players</see>, the entire level of 
	/// individual <see cref="Tile">tiles</see>, etc.
	/// </summary>
	public class Board
	{
		#region Varibales
		private GameplayScreen game = null;
		private DifficultyLevel difficulty;
		private List<Player> players;
		private Viewport viewport;

		private bool isGameEnded;
		private bool isTrialEnded;

		private int startLevel;

		private int defaultAmbientIndex;
		private int defaultRainIndex;

		private Texture2D back;

        private SpriteBatch spriteBatch = null;

        private Rectangle fullscreen;

        private Borders borders;
		#endregion

		#region Properties

		/// <summary>
		/// Current game
		/// </summary>
		public GameplayScreen Screen
		{
			get { return game; }
		}

		/// <summary>
		/// Current viewport
		/// </summary>
		public Viewport Viewport
		{
			get { return viewport; }
		}
		/// <summary>
		/// Difficulty of game
		/// </summary>
		public DifficultyLevel Difficulty
		{
			get { return difficulty; }
		}

		/// <summary>
		/// Players in the game
		/// </summary>
		public List<Player> Players
		{
			get { return players; }
		}

		/// <summary>
		/// Returns true is all players have either chosen exit, or who all have completed game
		/// </summary>
		public bool IsGameEnded
		{
			get { return isGameEnded; }
		}

		/// <summary>
		/// Used for checking if it's the trialmode, but they've reached end of the game
		/// </summary>
		public bool IsTrialEnded
		{
			get { return isTrialEnded; }
		}
		#endregion

		#region Initialization

		/// <summary>
		/// Constructs a new board
		/// </summary>
		public Board(GameplayScreen curGame)
		{
			game = curGame;
		}

		/// <summary>
		/// Starts a new game
		/// </summary>
		public void NewGame(DifficultyLevel difficulty, int startLevel, PlayerIndex? player1, PlayerIndex? player2)
		{
			//Store the difficulty and starting level
			this.difficulty = difficulty;

            this.startLevel = startLevel;
						
			isGameEnded = false;
			isTrialEnded = false;
			players = new List<Player>();

			#region Create a viewport and players based on number of active players
			if (player1 != null)
			{
				players.Add(new Player(this, Screen.ScreenManager.GetProfile((PlayerIndex)player1)));
			}

			if (player2 != null)
			{
				players.Add(new Player(this, Screen.ScreenManager.GetProfile((PlayerIndex)player2)));
			}

			CreateViewports();

			foreach (Player p in players)
			{
				NextLevel(p, false);
			}
			#endregion

            spriteBatch = game.ScreenManager.SpriteBatch;

			fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

			borders = new Borders(viewport);

			// StopSounds below ends every sound, so the stored indices are cleared first and
			// StartAmbientSound then starts the ambient loop afresh.
			defaultAmbientIndex = -1;
			defaultRainIndex = -1;

			Instance.StopSounds();
			StartAmbientSound();
		}

		public void StartAmbientSound()
		{
			try
			{
				bool normalSound = true;
				// With one player ambient sound always resumes. With two it resumes only when
				// neither is in rain mode, and it stays normal if reading rain mode throws.
				if (players.Count == 2)
				{
					try
					{
						normalSound = ((!players[0].IsInRainMode) && (!players[1].IsInRainMode));
					}
					catch { }
				}

				if (normalSound)
				{
					if (defaultRainIndex != -1)
					{
						Instance.StopSound(defaultRainIndex);
						defaultRainIndex = -1;
					}
					// Starts the loop only when none is playing, so repeated calls do not stack
					// copies.
					if (defaultAmbientIndex == -1) defaultAmbientIndex = Instance.PlaySound(AudioEffects.DefaultAmbient, true);
				}
			}
			catch { }
		}

		public void StartRainSound()
		{
			try
			{
				if (defaultAmbientIndex != -1)
				{
					Instance.StopSound(defaultAmbientIndex);
					defaultAmbientIndex = -1;
				}

				if (defaultRainIndex == -1)
					defaultRainIndex = Instance.PlaySound(AudioEffects.Rain, true);
			}
			catch { }
		}

		/// <summary>
		/// Creates the viewports depending on the number of players
		/// </summary>
		private void CreateViewports()
		{
			viewport = Screen.ScreenManager.GraphicsDevice.Viewport;

			Rectangle safe = viewport.TitleSafeArea;
			int width = safe.Width / 2;

			if (players.Count == 1)
			{
				players[0].Viewport = new Viewport(safe);
			}
			else if (players.Count == 2)
			{
				// Two players split the title-safe width with a gap. For a width of 1152 each half
				// is 576, giving 574 pixels at safe.X and 572 pixels starting at safe.X + 576.
				players[0].Viewport = new Viewport(safe.X, safe.Y, width - 2, safe.Height);
				players[1].Viewport = new Viewport(safe.X + players[0].Viewport.Width + 2, safe.Y, width - 4, safe.Height);
			}
		}

		/// <summary>
		/// Goes to the next level, or restarts it
		/// </summary>
		private bool NextLevel(Player player, bool restartLevel)
		{
			if (player == null) return false;

			bool status = false;
			// A player with no level yet starts at startLevel. Otherwise a restart keeps the level
			// number and advancing adds one.
			int newLevel = startLevel; //Reset levels to start level if reset level is set
			//Else go to next level
			if (player.Level != null)
			{
				if (restartLevel == false)
					newLevel = player.Level.Number + 1;
				else
					newLevel = player.Level.Number;
			}

			#region Keep track of last progress settings
            // Progress is saved only outside trial mode, only for the controlling player, and only
            // when the new level exceeds the stored one. One player uses the one-player slot and
            // two players use the two-player slot.
            if (!Guide.IsTrialMode)
			{
                if (player.Profile.PlayerIndex == Screen.ScreenManager.Profiles.ControllingPlayer)
                {
				SavedGameSettings settings = SavedGame.Settings;

				//Make sure the player completed the level in order to get to the new level
                if (Instance.GameMode == GameMode.SinglePlayer)
                {
				if (newLevel > SavedGame.Settings.CurrentLevel1P)
					settings.CurrentLevel1P = newLevel;
                }
                else
                {
                    if (newLevel > SavedGame.Settings.CurrentLevel2P)
                        settings.CurrentLevel2P = newLevel;
                }

				SavedGame.Settings = settings;
                }
			}
			else
			{
                    // In trial mode, reaching level 6 with one or two players ends both the game
                    // and the trial, and no level is loaded.
                    bool isLevel6 = ((players.Count == 1) && (newLevel == 6)) || ((players.Count == 2) && (newLevel == 6));
				if (isLevel6)
				{
					isGameEnded = true;
					isTrialEnded = true;

					return false;
				}
            }
			#endregion

            int maxLevels = players.Count == 1 ? Instance.MaxLevels1Player : Instance.MaxLevels2Player;

			// Beyond the last level nothing is loaded and the method returns false.
			if (newLevel <= maxLevels)
			{
				try
				{
					//If rain is set, sound fades out gracefully
					if (player.RainMode.Effect != null) player.RainMode.Effect.Terminate();
				}
				catch { }
				StartAmbientSound();

				// Levels are indexed by player count and level, both counted from one, so two
				// players on level 3 read [1, 2].
				Level level = SpriteManager.Levels[players.Count - 1, newLevel - 1];

				ChangeBackdrop(level);

				bool showLevelStartScreen = false;
                // The level start screen appears only to one player, never on a restart, and only
                // when the level has a description.
                if (Instance.GameMode == GameMode.SinglePlayer)
					showLevelStartScreen = (!restartLevel) && (level.Description.Length > 0);

				if (showLevelStartScreen)
				{
					player.LevelStart.Show(level);
				}
				else
				{
					player.CreateTiles(level, false);
				}

				status = true;
			}

			return status;
		}

		/// <summary>
		/// Load a backdrop to go behind the tiles
		/// </summary>
		private void ChangeBackdrop(Level level)
		{
            // Two players always use backdrop 0, which also serves as the fallback
            // when a backdrop fails to load.
            int backdrop = 0;
            if (Instance.GameMode == GameMode.SinglePlayer)
                backdrop = level.Backdrop;
			try
			{
				back = SpriteManager.Content.Load<Texture2D>(@"Backdrops\backdrop" + backdrop);
			}
			catch
			{
				back = SpriteManager.Content.Load<Texture2D>(@"Backdrops\backdrop0");
			}
		}

		/// <summary>
		/// Removes a player from the final screen
		/// </summary>
		/// <param name="player">The player to remove</param>
		/// <returns>True if succeeded, False if failed.</returns>
		private bool RemovePlayer(Player player)
		{
			// Returns true even when nothing is removed, so the caller still rebuilds viewports.
			if (players == null || player == null) return true;

			players.Remove(player);
			player.Dispose();
			player = null;

			return true;
		}
		#endregion

		#region Core

		#region Input
		public void HandleInput(InputState input)
		{
            // Input is ignored until the borders have finished sliding in.
            if (!borders.Arrived)
                return;

			foreach (Player thisPlayer in players)
			{
				if (thisPlayer != null)
				{
					if (thisPlayer.LevelStart.IsVisible)
					{
						thisPlayer.LevelStart.HandleInput(input);
					}
					else if (thisPlayer.LevelComplete.IsVisible)
					{
						thisPlayer.LevelComplete.HandleInput(input);
					}
					else
					{
						thisPlayer.HandleInput(input);
					}
				}
			}
		}
		#endregion

		#region Update
		/// <summary>
		/// Handles the game
		/// </summary>
		/// <param name="gameTime">Timing values</param>
		public void Update(GameTime gameTime)
		{
			try
			{
				//Update the borders
				if (borders != null) borders.Update(gameTime);

                //Only continue updating the level when the borders have arrived
                if (!borders.Arrived)
                    return;

				bool refresh = false;
				// Runs backwards because RemovePlayer and RemoveAt shrink the list during the
				// loop.
				for (int i = players.Count - 1; i >= 0; i--)
				{
					Player thisPlayer = players[i];
					if (thisPlayer != null)
					{
						#region Level start screen, start the level when done
						if (thisPlayer.LevelStart.IsVisible)
						{
							if (thisPlayer.LevelStart.GoNextLevel)
							{
								thisPlayer.LevelStart.Hide();

								thisPlayer.CreateTiles(thisPlayer.LevelStart.Level, false);
							}
							else
							{
								thisPlayer.LevelStart.Update(gameTime);
							}
						}
						#endregion

						#region Update level and handle user conceding
						else if (thisPlayer.Status == PlayerStatusEnum.Playing || thisPlayer.IsWaitingToFinish)
						{
							thisPlayer.Update(gameTime);
						}
						#endregion

						#region Finished a level, update leveldone screen
						else if (thisPlayer.LevelComplete.IsVisible)
						{
							//If go to next screen, goto next level
							if (thisPlayer.LevelComplete.GoNextLevel)
							{
								if (thisPlayer.LevelComplete.HasWon == false)
								{
									thisPlayer.LevelComplete.Hide();

									NextLevel(thisPlayer, false);
								}
								else
								{
									refresh = RemovePlayer(thisPlayer);
								}
							}
							else
							{	//Or keep updating the level finished screen
								thisPlayer.LevelComplete.Update(gameTime);
							}
						}
						#endregion

						#region Hide the current level and show next level
						else
						{
							//If player finished level, then show LevelComplete screen
                            int maxLevels = players.Count == 1 ? Instance.MaxLevels1Player : Instance.MaxLevels2Player;
							if (thisPlayer.Status == PlayerStatusEnum.Won)
							{
								// Winning the last level shows the final screen, and dismissing it
								// removes the player.
								bool hasWon = (thisPlayer.Level.Number == maxLevels);
								thisPlayer.LevelComplete.Show(hasWon);
							}
							else
							{
								if (!thisPlayer.HasConceded)
                                    NextLevel(thisPlayer, true);
							}

                            // Scores are saved after each finished, failed or conceded level, only
                            // outside trial mode, in Normal mode, and when the profile has a
                            // gamer.
                            if ((!Guide.IsTrialMode) && Instance.GameMode == GameMode.Normal)
                            {
                                if(thisPlayer.Profile.Gamer != null)
                                    SavedGame.SaveScore(Screen.ScreenManager, thisPlayer);
                            }

                            // A conceded player is removed once the score is saved.
                            if (thisPlayer.Status != PlayerStatusEnum.Won && thisPlayer.HasConceded)
                                refresh = RemovePlayer(thisPlayer);
						}
						#endregion
					}
					else
					{
						players.RemoveAt(i);
						refresh = true;
					}
				}

				if (players.Count == 0) isGameEnded = true;

				// After a removal the viewports are rebuilt, so a remaining player gets the whole
				// title-safe area.
				if (refresh)
				{
					CreateViewports();

					foreach (Player thisPlayer in players)
					{
						thisPlayer.SwapViewport();
					}
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region Draw
		/// <summary>
		/// Draws all the players in the game, each on their own viewport
		/// </summary>
		public void Draw(GameScreen screen)
		{
            Color white = new Color(255, 255, 255, (int)screen.TransitionAlpha);

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
			try
			{
				if (back != null) spriteBatch.Draw(back, fullscreen, white);

				if (borders.Arrived)
				{
					//Start Draw backgrounds
					Screen.ScreenManager.GraphicsDevice.Viewport = viewport;
					foreach (Player thisPlayer in players)
					{
						if (thisPlayer != null)
						{
							Screen.ScreenManager.GraphicsDevice.Viewport = thisPlayer.Viewport;
							if (thisPlayer.LevelStart.IsVisible)
							{
								thisPlayer.LevelStart.Draw(spriteBatch);
							}
							else if (thisPlayer.LevelComplete.IsVisible)
							{
								thisPlayer.LevelComplete.Draw(spriteBatch);
							}
							else
							{
								thisPlayer.Draw(spriteBatch);
							}
						}
					}
				}
			}
			catch { }
			finally
			{
				// Restored in finally so the divider and the end of the batch use the full
				// viewport even if a player's draw throws.
				Screen.ScreenManager.GraphicsDevice.Viewport = viewport;
				// The 4 pixel divider is centred on the screen, so with a width of 1280 it covers
				// x 638 to 641.
				if (players.Count > 1) spriteBatch.Draw(SpriteManager.Pixel, new Rectangle(viewport.Width / 2 - 2, 0, 4, viewport.Height), white);
				spriteBatch.End();
			}

            SpriteManager.Draw();

            // Borders get their own batch after SpriteManager.Draw so they are drawn over it.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            try { borders.Draw(spriteBatch); }
            catch { }
            finally { spriteBatch.End(); }
		}
		#endregion

		#endregion

	}
}
