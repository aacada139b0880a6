/*
 * Shows an end-of-level panel over one player's viewport. Show sizes the panel from the viewport
 * and game mode, adds the level points to the total and formats the score strings, then picks what
 * fills the lower area: an unlocked power-up, a random fact, or the game-won text. Update reveals
 * the three score lines one at a time, playing a click for each, and animates the power-up and its
 * particle effect. Draw lays everything out relative to the panel, and HandleInput sets
 * GoNextLevel when the player confirms. The caller is expected to call Show first, poll
 * GoNextLevel, then call Hide, which clears the flag and the visibility.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Sybetra.Interface;
using ProjectMercury;

namespace Itza
{
    public class LevelCompleteScreen
    {
        #region Fields
        Player player = null;
        Button buttonA;

        Texture2D back = null;
        /// <summary>
        /// Milliseconds since the last score line was revealed; Update compares it against
        /// interval.
        /// </summary>
        float timer;
        /// <summary>
        /// Set to 200 ms in the constructor, so each line appears just over 200 ms after the
        /// previous one, because the test is strictly greater.
        /// </summary>
        float interval;
        bool visible;
        bool goNextLevel;
        bool won;

        SpriteFont gameTitleFont;
        SpriteFont comboFont;
        SpriteFont helpFont;

        string totalScoreText = "Total Score:";
        string levelScoreText = "Level Score:";
        string levelBonusText = "Level Bonus:";
        string powerUpUnlocked = "PowerUp Unlocked!";

        string levelTitle;

        string totalScore;
        string levelScore;
        string levelBonus;

        PowerUp powerUp;
        string mayanFact;
        string mayanFactTitle;
        string powerupDesc;

        /// <summary>
        /// Number of score lines Draw may show, from 0 to 3.
        /// </summary>
        int linesShown;
        /// <summary>
        /// Computed in Show from the player's viewport; every position in Draw is an offset from
        /// it.
        /// </summary>
        Rectangle backRect;
        #endregion

        #region Properties
        public bool IsVisible
        {
            get { return visible; }
        }

        public bool GoNextLevel
        {
            get { return goNextLevel; }
        }

        /// <summary>
        /// Holds the value last passed to Show(bool); calling Show() alone keeps the previous
        /// value.
        /// </summary>
        public bool HasWon
        {
            get { return won; }
        }
        #endregion

        #region Initialization
        public LevelCompleteScreen(Player player)
        {
            this.player = player;
            back = SpriteManager.LevelCompleteBack;
            interval = 200;
            visible = false;
            won = false;

            gameTitleFont = SpriteManager.Fonts[(int)ItzaData.FontsEnum.GameTitleFont];
            comboFont = SpriteManager.Fonts[(int)ItzaData.FontsEnum.ComboFont];
            helpFont = SpriteManager.Fonts[(int)ItzaData.FontsEnum.HelpFont];

            buttonA = new Sybetra.Interface.Button(SpriteManager.Content, SpriteManager.Fonts[(int)ItzaData.FontsEnum.ButtonFont], Buttons.A, "Continue");
        }
        #endregion

        #region Handle Input
        /// <summary>
        /// Only presses from the player's own PlayerIndex count. This method only raises
        /// goNextLevel and does not check visibility; Hide is what clears the flag.
        /// </summary>
        public void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            if (input.IsNewKeyPress(Keys.Enter, player.Profile.PlayerIndex, out playerIndex)
                || input.IsNewButtonPress(Buttons.A, player.Profile.PlayerIndex, out playerIndex))
            {
                goNextLevel = true;
            }
        }
        #endregion

        #region Screen Display
        public void Show(bool won)
        {
            this.won = won;
            Show();
        }

        public void Show()
        {
            // The panel starts as a copy of the viewport, and a negative Inflate shrinks each
            // side. For example, a 1280x720 viewport at 0,0 with Inflate(-150, -10) becomes X 150,
            // Y 10, width 980, height 700.
            backRect = new Rectangle(
                player.Viewport.X,
                player.Viewport.Y,
                player.Viewport.Width,
                player.Viewport.Height);

            if (Instance.GameMode == GameMode.SinglePlayer)
                { backRect.Inflate(-150, -10); }
            else
            {
                // If reading the board's player count throws, the layout falls back to the same
                // narrow-margin shape used for two players.
                try
                {
                    if (player.Board.Players.Count == 2)
                    {
                        backRect.Inflate(-10, -30);
                    }
                    else
                    {
                        backRect.Inflate(-150, -10);
                    }
                }
                catch
                {
                    backRect.Inflate(-10, -30);
                }
            }

            if (Instance.GameMode == GameMode.SinglePlayer)
            {
                levelTitle = player.Level.Stage + ": " + player.Level.Title;
            }
            else
            {
                levelTitle = "Level " + player.Level.Stage;
            }

            // Adds the level score, completion bonus included, to the running total. Each call adds
            // again, so Show must run once per completed level or the total is counted twice.
            player.Points.Total += player.Points.Current;
            levelScore = player.Points.Current.ToString();
            levelBonus = player.Points.CompletionBonus.ToString();
            totalScore = player.Points.Total.ToString();

            if (!won)
            {
                // Caps how many power-up settings are searched; single player uses its own smaller
                // limit.
                int numOfPowerUps = SpriteManager.MAX_POWERUPS;
                if (Instance.GameMode == GameMode.SinglePlayer)
                {
                    numOfPowerUps = SpriteManager.MAX_POWERUPS_1PLAYER;
                }

                // Picks the UnlockLevel column. Only TwoPlayer selects index 1, and every other
                // mode reads index 0.
                int modeIndex = 0; //one player
                if (Instance.GameMode == GameMode.TwoPlayer)
                {
                    modeIndex = 1;
                }

                powerUp = null;
                // The first setting whose unlock level exactly equals the current power bar level
                // wins. A level already passed is therefore not announced again.
                for (int i = 0; i < numOfPowerUps; ++i)
                {
                    ItzaData.PowerUpSettings p = SpriteManager.PowerUpSettings[i];
                    if (p.UnlockLevel[modeIndex] == player.Points.PowerBar.Level)
                    {
                        powerUp = new PowerUp(p.PowerUpType);
                        break;
                    }
                }

                // An empty string tells Draw there is no fact to show.
                mayanFact = "";
                if (powerUp == null)
                {
                    // Facts are only chosen when the board has one player. Otherwise the lower
                    // area stays empty unless a power-up unlocked.
                    if (player.Board.Players.Count == 1)
                    {
                        // Refills the shared pool when it runs out, so facts cycle without repeats
                        // until all have been shown.
                        if (Instance.MayanFacts.Count == 0)
                        {
                            foreach (ItzaData.MayanFact f in SpriteManager.MayanFacts)
                            {
                                Instance.MayanFacts.Add(f);
                            }
                        }

                        // Random.Next excludes its upper bound, so the index is always inside the
                        // pool. Removing the pick keeps it from coming up again this cycle.
                        int index = HelperFunctions.Random.Next(0, Instance.MayanFacts.Count);
                        ItzaData.MayanFact fact = Instance.MayanFacts[index];
                        Instance.MayanFacts.RemoveAt(index);

                        // Wrapping to 80 px less than the panel width leaves roughly a 40 px
                        // margin on each side.
                        mayanFact = HelperFunctions.WrapText(helpFont, fact.Text, backRect.Width - 80);
                        mayanFactTitle = "Mayan Fun Fact:";
                    }
                }
                else
                {
                    // Set only when a power-up unlocked; Draw reads it only in that case.
                    powerupDesc = HelperFunctions.WrapText(helpFont, powerUp.Settings.Description, backRect.Width - 80);
                }
            }
            else
            {
                // On a won game the game-won title and description reuse the fact fields, and no
                // power-up is shown in their place.
                powerUp = null;
                mayanFactTitle = player.Level.GameWonTitle;
                mayanFact = HelperFunctions.WrapText(helpFont, player.Level.GameWonDesc, backRect.Width - 80);
            }

            // Resetting linesShown to 0 hides all three score lines again, so the reveal restarts on
            // every Show.
            timer = 0;
            linesShown = 0;
            visible = true;
        }

        /// <summary>
        /// Terminates the same effect Update triggers at the power-up's position. Clearing
        /// goNextLevel keeps the next Show from being skipped at once.
        /// </summary>
        public void Hide()
        {
            SpriteManager.PowerUps[3].Terminate();
            goNextLevel = false;
            visible = false;
        }
        #endregion

        #region Update/Draw
        public void Update(GameTime gameTime)
        {
            if (!visible)
                return;

            // linesShown counts revealed lines from 0 to 3. Once it reaches 3 the timer stops and no
            // further clicks play.
            if (linesShown < 3)
            {
                timer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (timer > interval)
                {
                    ++linesShown;
                    timer = 0;
                    Instance.PlaySound(AudioEffects.MenuClick);
                }
            }

            // The effect is triggered at the Position that Draw set on the previous frame.
            // SpriteManager.Update then advances the particles.
            if (powerUp != null)
            {
                powerUp.Update(gameTime);

                SpriteManager.PowerUps[3].Trigger(powerUp.Position);
                SpriteManager.Update(gameTime);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (!visible)
                return;

            // The background texture is stretched to fill the whole panel.
            spriteBatch.Draw(back, backRect, Color.White);

            // Horizontal centering: left edge plus half the spare width. For a 980 px panel and a
            // 300 px title, the title starts 340 px in.
            Vector2 textSize = comboFont.MeasureString(levelTitle);
            Vector2 pos = new Vector2(
                backRect.X + (backRect.Width - textSize.X) / 2,
                backRect.Y + 30);
            HelperFunctions.DrawText(spriteBatch, comboFont, levelTitle, pos,
                Color.Yellow, Color.Black);

            if (linesShown >= 1)
            {
                // Each score row puts its label 140 px left of the panel center. Its value is
                // drawn 120 px right of center with an origin of the text width, so values are
                // right-aligned there. The rows sit at 90, 120 and 150 px below the top.
                HelperFunctions.DrawText(spriteBatch, helpFont, levelScoreText,
                    new Vector2(backRect.X + backRect.Width / 2 - 140, backRect.Y + 90),
                    Color.White, Color.Black, 1.0f);

                textSize = helpFont.MeasureString(levelScore);
                pos = new Vector2(
                    backRect.X + (backRect.Width - textSize.X) / 2,
                    backRect.Y + 30);
                HelperFunctions.DrawText(spriteBatch, helpFont, levelScore,
                    new Vector2(backRect.X + backRect.Width / 2 + 120, backRect.Y + 90),
                    Color.LightCyan, Color.Black, 1.0f, new Vector2(textSize.X, 0));
            }

            if (linesShown >= 2)
            {
                HelperFunctions.DrawText(spriteBatch, helpFont, levelBonusText,
                    new Vector2(backRect.X + backRect.Width / 2 - 140, backRect.Y + 120),
                    Color.White, Color.Black, 1.0f);

                textSize = helpFont.MeasureString(levelBonus);
                pos = new Vector2(
                    backRect.X + (backRect.Width - textSize.X) / 2,
                    backRect.Y + 30);
                HelperFunctions.DrawText(spriteBatch, helpFont, levelBonus,
                    new Vector2(backRect.X + backRect.Width / 2 + 120, backRect.Y + 120),
                    Color.LightCyan, Color.Black, 1.0f, new Vector2(textSize.X, 0));
            }

            if (linesShown >= 3)
            {
                HelperFunctions.DrawText(spriteBatch, helpFont, totalScoreText,
                    new Vector2(backRect.X + backRect.Width / 2 - 140, backRect.Y + 150),
                    Color.White, Color.Black);

                textSize = helpFont.MeasureString(totalScore);
                pos = new Vector2(
                    backRect.X + (backRect.Width - textSize.X) / 2,
                    backRect.Y + 30);
                HelperFunctions.DrawText(spriteBatch, helpFont, totalScore,
                    new Vector2(backRect.X + backRect.Width / 2 + 120, backRect.Y + 150),
                    Color.LightCyan, Color.Black, 1.0f, new Vector2(textSize.X, 0));
            }

            // The power-up block starts 220 px below the panel top: a heading, then the sprite 50
            // px lower, its name, and the wrapped description.
            if (powerUp != null)
            {
                textSize = helpFont.MeasureString(powerUpUnlocked);
                pos = new Vector2(
                    backRect.X + (backRect.Width - textSize.X) / 2,
                    backRect.Y + 220);
                HelperFunctions.DrawText(spriteBatch, helpFont, powerUpUnlocked, pos,
                    Color.Yellow, Color.Black);

                // The X works out to the panel's horizontal center, because adding half the
                // texture width cancels subtracting it, apart from integer rounding.
                powerUp.Position = new Vector2(
                    backRect.X + (backRect.Width - powerUp.Settings.Texture.Width) / 2 +
                    powerUp.Settings.Texture.Width / 2, pos.Y + textSize.Y + 50);
                powerUp.Draw(spriteBatch);

                // The name is placed one texture height below the power-up's Position.
                textSize = helpFont.MeasureString(powerUp.Settings.Name);
                pos = new Vector2(
                    backRect.X + (backRect.Width - textSize.X) / 2, 
                    powerUp.Position.Y + powerUp.Settings.Texture.Height);
                HelperFunctions.DrawText(spriteBatch, helpFont, powerUp.Settings.Name, pos,
                    Color.LightCyan, Color.Black);

                if (powerupDesc != "")
                {
                    textSize = helpFont.MeasureString(powerupDesc);
                    pos = new Vector2(
                        backRect.X + (backRect.Width - textSize.X) / 2,
                        pos.Y + 30);
                    HelperFunctions.DrawText(spriteBatch, helpFont, powerupDesc, pos,
                        Color.White, Color.Black);
                }
            }
            else if (mayanFact != "")
            {
                textSize = helpFont.MeasureString(mayanFact);
                pos = new Vector2(
                        backRect.X + (backRect.Width - textSize.X) / 2,
                        backRect.Y + backRect.Height - textSize.Y - 80);
                HelperFunctions.DrawText(spriteBatch, helpFont, mayanFact, pos,
                    Color.LightGreen, Color.Black);

                pos = new Vector2(
                    pos.X,
                    pos.Y - 30);
                HelperFunctions.DrawText(spriteBatch, helpFont, mayanFactTitle, pos,
                    Color.Yellow, Color.Black);
            }

            // The button is kept 25 px from the right edge and 45 px above the bottom, whatever
            // its size.
            buttonA.Position = new Vector2(
                backRect.X + backRect.Width - buttonA.Size.X - 25,
                backRect.Y + backRect.Height - 45);
            buttonA.Draw(spriteBatch, 255);
        }
        #endregion
    }
}
