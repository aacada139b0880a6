/*
 * Shows a paged high-score table for one difficulty at a time. The player pages left and right,
 * cycles the difficulty with Y, and cycles between the full list, their own rank and the friends
 * list with X. LoadContent builds the buttons, reads the controlling player's gamertag and fills
 * the first page. HandleInput then changes listIndex, filterIndex and pageIndex and refills the
 * shared page array through the mScores calls, and Draw reads that same state every frame. Input
 * and the table body wait until the borders have arrived, and a failed or empty load sets
 * noScoreboards, which swaps the rows for a message.
 */
using Sybetra.Interface;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Itza
{
    internal class ScoreboardsScreen : WideInfoScreen
    {
        // Private data
        private Button buttonB;
        private Button buttonLS;
        private Button buttonY;
        private Button buttonX;
        private Texture2D back;
        private Texture2D field;
        private Borders borders;
        private bool fadeIn;
        /// <summary>
        /// Set by each list load when there are no scores, the list is empty or the load throws;
        /// Draw then shows a message in place of the rows.
        /// </summary>
        private bool noScoreboards;   
        /// <summary>
        /// The controlling player's gamertag, which stays null when no profile is found. Rows whose
        /// gamertag matches it are highlighted, and the My Rank filter searches for it.
        /// </summary>
        private string gamerTag;

        /// <summary>
        /// Indexed by listIndex, so listIndex must stay within 0 to 2; the Y handler cycles it
        /// inside that range.
        /// </summary>
        private static string[] difficultyText = new string[] { "Easy", "Normal", "Hard" };
        /// <summary>
        /// Indexed by filterIndex: 0 pages the full list, 1 loads the page holding the player, 2
        /// loads the friends list.
        /// </summary>
        private static string[] filterText = new string[] { "All Players", "My Rank", "My Friends" };

        // Data used by current page
        private SpynDoctor.TopScoreEntry[] page;
        private int filterIndex = 0;
        /// <summary>
        /// Starts on the difficulty from the saved options; the byte cast relies on that value
        /// fitting 0 to 2 so it can index difficultyText.
        /// </summary>
        private int listIndex = (byte)Options.Settings.Difficulty;
        private int pageIndex = 0;
        /// <summary>
        /// Zero-based index of the final page, derived from maxSize by each list load.
        /// </summary>
        private int lastPageIndex;
        private int maxSize;
        /// <summary>
        /// Row index of the player's own entry on the drawn page; reset to 0 on each load and set
        /// during Draw when a row matches gamerTag.
        /// </summary>
        private int curEntry;

        public const int MAX_PAGE_SIZE = 10;

        public ScoreboardsScreen() : base("Scoreboards")
        {
            IsPopup = true;
        }

        /// <summary>
        /// fadeIn only decides whether the Back button fades with the screen; the Y and X buttons
        /// always fade.
        /// </summary>
        public ScoreboardsScreen(bool fadeIn) : base("Scoreboards")
        {
            IsPopup = true;
            this.fadeIn = fadeIn;
        }

        /// <summary>
        /// First time textures are loaded
        /// </summary>
        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            SpriteFont font = SpriteManager.Fonts[(int)ItzaData.FontsEnum.ButtonFont];

            // Background
            back = content.Load<Texture2D>("UI\\scoreboards");
            field = content.Load<Texture2D>("UI\\Help\\options_field");

            // Borders
            borders = new Borders(ScreenManager.Game.GraphicsDevice.Viewport);

            // Initialize buttons
            buttonB = new Button(content, font, Buttons.B, "Back");
            buttonB.UseScreenFade = fadeIn;

            buttonY = new Button(content, font, Buttons.Y, "Difficulty");
            buttonY.UseScreenFade = true;

            buttonX = new Button(content, font, Buttons.X, "Filter");
            buttonX.UseScreenFade = true;

            // Built with an empty label; Draw writes the page counter into it each frame.
            buttonLS = new Button(content, font, Buttons.LeftShoulder, "", Sybetra.Interface.Button.TextAlign.Right);

            // Get the name of the player that's playing
            try
            {
                // Any exception from the profile lookup is swallowed, so gamerTag stays null and
                // My Rank then searches for null.
                Profile profile = ScreenManager.GetProfile(ControllingPlayer);
                if (profile != null)
                    gamerTag = profile.Gamertag;
            }
            catch {}

            // Load score list
            GetScoreList();

            base.LoadContent();
        }

        /// <summary>
        /// Fills the current page of the full list for listIndex and recomputes maxSize and
        /// lastPageIndex. A new array is made on each call so entries from a longer earlier page
        /// don't linger in unused slots. When mScores is null the page array isn't replaced; in
        /// that case, or when the list is empty or any call throws, noScoreboards is set.
        /// </summary>
        private void GetScoreList()
        {
            noScoreboards = false;
            if (Instance.mScores != null)
            {
                // For filling on the page
                page = new SpynDoctor.TopScoreEntry[MAX_PAGE_SIZE];
                curEntry = 0;

                try
                {
                    // First fill the page
                    Instance.mScores.fillPageFromFullList(listIndex, pageIndex, page);

                    // Get the number of entries
                    maxSize = Instance.mScores.getFullListSize(listIndex);
                    // A size of zero or less counts as no scoreboards; for 25 entries,
                    // lastPageIndex becomes (25 - 1) / 10 = 2.
                    if (maxSize > 0)
                    {
                        // 10 entries gives 0, 11 gives 1.
                        lastPageIndex = (maxSize - 1) / MAX_PAGE_SIZE;
                    }
                    else
                        noScoreboards = true;
                }
                catch (Exception)
                {
                    noScoreboards = true;
                }
            }
            else
                noScoreboards = true;
        }

        /// <summary>
        /// Works like GetScoreList, but pages the list filtered for the gamer signed in at
        /// ControllingPlayer. When no gamer is signed in at that index, or the lookup throws,
        /// noScoreboards is set.
        /// </summary>
        private void GetFilteredScoreList()
        {
            noScoreboards = false;
            if (Instance.mScores != null)
            {
                // For filling on the page
                page = new SpynDoctor.TopScoreEntry[MAX_PAGE_SIZE];
                curEntry = 0;

                try
                {
                    // Get the signed in gamer
                    SignedInGamer gamer = Gamer.SignedInGamers[(PlayerIndex)ControllingPlayer];

                    // First fill the page
                    if (gamer != null)
                    {
                        Instance.mScores.fillPageFromFilteredList(listIndex, pageIndex, page, gamer);
                        // Get the number of entries
                        maxSize = Instance.mScores.getFilteredListSize(listIndex, gamer);
                        if (maxSize > 0)
                        {
                            lastPageIndex = (maxSize - 1) / MAX_PAGE_SIZE;
                        }
                        else
                            noScoreboards = true;
                    }
                    else
                        noScoreboards = true;
                }
                catch (Exception)
                {
                    noScoreboards = true;
                }
            }
            else
                noScoreboards = true;
        }

        /// <summary>
        /// Steps back one page and then either refills page in place from the full list or reloads
        /// the friends list, which also recomputes its sizes. At page 0 only the error sound plays.
        /// Failures while refilling are ignored, so the array keeps whatever it already held.
        /// </summary>
        private void MovePreviousPage()
        {
            // Change to the previous page
            if (pageIndex > 0)
            {
                Instance.PlaySound(AudioEffects.MenuUpDown);

                pageIndex--;
                if (pageIndex < 0)
                {
                    pageIndex = 0;
                }
                try
                {
                    // The friends filter pages its own list; All Players and My Rank page the full list.
                    if (filterIndex == 2)
                        GetFilteredScoreList();
                    else
                        Instance.mScores.fillPageFromFullList(listIndex, pageIndex, page);
                }
                catch { }
                curEntry = 0;
            }
            else
                Instance.PlaySound(AudioEffects.MenuError);
        }

        /// <summary>
        /// Steps forward one page, clamped to lastPageIndex, whenever more than one page exists;
        /// with a single page (lastPageIndex 0) only the error sound plays.
        /// </summary>
        private void MoveNextPage()
        {
            // Get the next page
            if (lastPageIndex > 0)
            {
                Instance.PlaySound(AudioEffects.MenuUpDown);

                pageIndex++;
                if (pageIndex > lastPageIndex)
                {
                    pageIndex = lastPageIndex;
                }
                try
                {
                    if (filterIndex == 2)
                        GetFilteredScoreList();
                    else
                        Instance.mScores.fillPageFromFullList(listIndex, pageIndex, page);
                }
                catch { }
                // Cleared here; Draw sets it again only if the new page holds the player's row.
                curEntry = 0;
            }
            else
                Instance.PlaySound(AudioEffects.MenuError);
        }
        
        // Handle input -
        //      Left/Right - Change page
        //      Y - Change difficulty, X - Change filter
        //      B - Return to previous menu
        public override void HandleInput(InputState input)
        {
            // Don't allow touch until it's fully loaded
            if (!borders.Arrived)
                return;
            
            if (input == null)
                throw new ArgumentNullException("input");

            // The checks below are independent ifs, so one call can act on several inputs, and
            // removing the screen doesn't stop the rest of this method.
            PlayerIndex playerIndex;

            // Back button
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                Instance.PlaySound(AudioEffects.MenuBack);
                ScreenManager.RemoveScreen(this);
            }
            
            // Page right
            if (input.IsMenuRight(ControllingPlayer, out playerIndex))
            {
                MoveNextPage();
            }

            // Page left
            if (input.IsMenuLeft(ControllingPlayer, out playerIndex))
            {
                MovePreviousPage();
            }
            
            // Change difficulties
            if (input.IsNewKeyPress(Keys.Y, ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.Y, ControllingPlayer, out playerIndex))
            {
                Instance.PlaySound(AudioEffects.MenuSelect);

                // Changing difficulty resets to page 0 and the full list, with its filter.
                pageIndex = 0;
                filterIndex = 0;
                // Cycles 0 → 1 → 2 → 0, matching the three difficultyText entries.
                if (listIndex < 2)
                    listIndex += 1;
                else
                    listIndex = 0;
                
                GetScoreList();
            }
            
            // Scroll through filters
            if (input.IsNewKeyPress(Keys.X, ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.X, ControllingPlayer, out playerIndex))
            {
                Instance.PlaySound(AudioEffects.MenuSelect);

                pageIndex = 0;
                // Cycles 0 → 1 → 2 → 0 through filterText.
                if (filterIndex < 2)
                    filterIndex += 1;
                else
                    filterIndex = 0;

                switch (filterIndex)
                {
                    // All Players
                    case 0:
                        GetScoreList();
                        break;
                    // My Rank
                    case 1:
                        try
                        {
                            // My Rank takes its page index from the page that holds this gamertag;
                            // maxSize and lastPageIndex stay from the previous load.
                            pageIndex = Instance.mScores.fillPageThatContainsGamertagFromFullList(listIndex, page, gamerTag);
                        }
                        catch { }
                        // My Rank fills page directly without touching noScoreboards, so the flag
                        // left by the previous load still decides whether rows are drawn.
                        curEntry = 0;
                        break;
                    // My Friends
                    case 2:
                        GetFilteredScoreList();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Updates the menu screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Scroll borders on the screen
            borders.Update(gameTime);

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Draws the scoreboards screen
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Fade the previous screens some before drawing
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 4 / 7);

            // Get drawing tools
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // The help font is used for all table text; the buttons keep the font they were built
            // with.
            SpriteFont font = SpriteManager.Fonts[(int)ItzaData.FontsEnum.HelpFont];

            // Alpha for fading in/out
            Color white = new Color(255, 255, 255, (int)TransitionAlpha);
            // Black and yellow take the white color's alpha, so text and its shadow fade together
            // with the screen transition.
            Color black = new Color(0, 0, 0, (int)white.A);
            Color yellow = new Color(255, 255, 0, (int)white.A);

            // Safe area
            Rectangle area = borders.SafeArea;
            Vector2 xy = new Vector2(area.X, area.Y);

            // Draw scoreboard -------------------------------------
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            // The background is stretched over the safe area, but the text below is centered using
            // back.Width, the texture's own width.
            spriteBatch.Draw(back, area, white);

            borders.Draw(spriteBatch);

            // Until the borders have slid in, only the background and borders are drawn, matching
            // the input gate in HandleInput.
            if (borders.Arrived)
            {
                // Difficulty
                string diffText = "Difficulty: " + difficultyText[listIndex];
                // Centered across the background's width: for a 1000-pixel texture and 200-pixel
                // text, x is area.X + 400.
                Vector2 textSize = font.MeasureString(diffText);
                HelperFunctions.DrawText(spriteBatch, font,
                    diffText,
                    new Vector2(xy.X + ((back.Width - textSize.X) / 2.0f), xy.Y + 80),
                    yellow, black);

                // Filter
                string filtText = "Filter: " + filterText[filterIndex];
                textSize = font.MeasureString(filtText);
                HelperFunctions.DrawText(spriteBatch, font,
                    filtText,
                    new Vector2(xy.X + ((back.Width - textSize.X) / 2.0f), xy.Y + 110),
                    yellow, black);

                // Column headers
                HelperFunctions.DrawText(spriteBatch, font,
                    "Rank", new Vector2(xy.X + 100f, xy.Y + 145),
                    yellow, black);
                HelperFunctions.DrawText(spriteBatch, font,
                    "Gamertag", new Vector2(xy.X + 220f, xy.Y + 145),
                    yellow, black);
                HelperFunctions.DrawText(spriteBatch, font,
                    "Score", new Vector2(xy.X + 600f, xy.Y + 145),
                    yellow, black);
                HelperFunctions.DrawText(spriteBatch, font,
                    "Level", new Vector2(xy.X + 725f, xy.Y + 145),
                    yellow, black);
                HelperFunctions.DrawText(spriteBatch, font,
                    "Streak", new Vector2(xy.X + 850f, xy.Y + 145),
                    yellow, black);

                if (noScoreboards)
                {
                    string noScoresText = "No scoreboards available!";
                    textSize = font.MeasureString(noScoresText);
                    HelperFunctions.DrawText(spriteBatch, font,
                        noScoresText,
                        new Vector2(area.X + ((area.Width - textSize.X) / 2.0f),
                                    area.Y + ((area.Height - textSize.Y) / 2.0f)),
                        white, black);
                }
                else
                {
                    // Prepare alignment information
                    Vector2 rankTitle = font.MeasureString("Rank");
                    // Header widths are used to center the rank, level and streak values under
                    // their titles.
                    Vector2 streakTitle = font.MeasureString("Streak");
                    Vector2 levelTitle = font.MeasureString("Level");

                    Color curColor;
					if (page != null)
					{
						// inx counts only non-null entries, so rows pack upward with no gaps for
						// empty slots; each row sits 30 pixels below the last (the third drawn row
						// is at y + 235).
						int inx = 0;
						foreach (SpynDoctor.TopScoreEntry theTopScore in page)
						{
							if (theTopScore != null)
							{
								// The entry matching the player's gamertag is drawn in yellow over
								// the field texture, which is placed 3 pixels above its text row.
								if (theTopScore.Gamertag == gamerTag)
								{
									curColor = yellow;
									curEntry = inx;

									// Draw shader to indicate area
									spriteBatch.Draw(field, new Rectangle((int)xy.X + 20, (int)xy.Y + 172 + (curEntry * 30),
										back.Width - 40, field.Height - 10), white);
								}
								else
									curColor = white;

								// Get rank at the time of last fill
								int rank = theTopScore.RankAtLastPageFill;
								string rankText = rank.ToString();
								Vector2 rankSize = font.MeasureString(rankText);
								// With a 50-pixel "Rank" header and a 10-pixel number, the indent
								// is (50 - 10) / 2 = 20; a value wider than its header gets a
								// negative indent.
								float rankIndent = (rankTitle.X - rankSize.X) / 2.0f;
								// Draw info
								HelperFunctions.DrawText(spriteBatch, font,
									rankText,
									new Vector2(xy.X + 100f + rankIndent, xy.Y + 175 + (inx * 30)),
									curColor, black);
								// Gamertag and score are left-aligned at their header's x instead
								// of centered.
								HelperFunctions.DrawText(spriteBatch, font,
									theTopScore.Gamertag,
									new Vector2(xy.X + 220f, xy.Y + 175 + (inx * 30)),
									curColor, black);
								HelperFunctions.DrawText(spriteBatch, font,
									theTopScore.Score.ToString(),
									new Vector2(xy.X + 600f, xy.Y + 175 + (inx * 30)),
									curColor, black);

								string levelText = theTopScore.Level;
								Vector2 levelSize = font.MeasureString(levelText);
								float levelIndent = (levelTitle.X - levelSize.X) / 2.0f;

								HelperFunctions.DrawText(spriteBatch, font,
									levelText,
									new Vector2(xy.X + 725f + levelIndent, xy.Y + 175 + (inx * 30)),
									curColor, black);

								String streakText = theTopScore.Streak.ToString();
								Vector2 streakSize = font.MeasureString(streakText);
								float streakIndent = (streakTitle.X - streakSize.X) / 2.0f;

								HelperFunctions.DrawText(spriteBatch, font,
									streakText,
									new Vector2(xy.X + 850f + streakIndent, xy.Y + 175 + (inx * 30)),
									curColor, black);
								inx++;
							}
						}
					}
                }

                // Scoreboard controls
                Rectangle buttonStrip = new Rectangle((int)(xy.X + 14.0f), (int)(xy.Y + back.Height - 48.0f),
                    back.Width - 25, 40);
                // A gradient strip 48 pixels up from the bottom of the background holds the
                // controls.
                spriteBatch.Draw(SpriteManager.BottomGradient, buttonStrip, white);
                // Back
                buttonB.Position = new Vector2(xy.X + back.Width - buttonB.Size.X - 25.0f,
                    buttonStrip.Y + 12);
                // Back sits at the right edge of the strip, and the other buttons are placed
                // leftward from it.
                buttonB.Draw(spriteBatch, TransitionAlpha);
                {
                    // Page counter shows only when entries exist; values are 1-based, so
                    // lastPageIndex 2 reads "of 3".
                    if (maxSize > 0)
                    {
                        // Current page
                        int curPage = pageIndex + 1,
                            numPage = lastPageIndex + 1;
                        buttonLS.Text = "Page " + curPage + " of " + numPage;
                        buttonLS.Position = new Vector2(xy.X + 25f, buttonB.Position.Y);
                        buttonLS.Draw(spriteBatch, TransitionAlpha);
                    }
                    // Difficulty
                    buttonY.Position = new Vector2(buttonB.Position.X - buttonY.Size.X - 20.0f,
                        buttonB.Position.Y);
                    // Y and X are each placed 20 pixels left of the button before, using their
                    // measured sizes, all on the Back button's line.
                    buttonY.Draw(spriteBatch, TransitionAlpha);
                    // Filter
                    buttonX.Position = new Vector2(buttonY.Position.X - buttonX.Size.X - 20.0f,
                        buttonB.Position.Y);
                    buttonX.Draw(spriteBatch, TransitionAlpha);
                }
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
