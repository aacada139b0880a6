/*
 * A popup that pages through help text loaded from content, with page-specific pictures, an
 * animated demo of two meters, and a browsable grid of power-ups. HandleInput moves between pages
 * and, on the power-up pages, moves a selection over a 6 by 2 grid. Update reads the page and
 * selection to advance the meters and place effects, and Draw renders the same state. Closing
 * stops the screen's effects, removes it and, when a start level was given, loads gameplay for
 * that level. The constructor flags decide which button closes it and whether a "Don't show again"
 * option exists.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Sybetra.Interface;
using ProjectMercury;
using ItzaData;
#endregion

namespace Itza
{
  /// <summary>
  /// The screen displays help information;
  /// </summary>
  class HelpScreen : WideInfoScreen
  {
    /// <summary>
    /// The power-up grid is 6 columns by 2 rows, 12 cells per page, so pages 5 and 6 together show
    /// power-ups 0–23.
    /// </summary>
    const int MAX_POWERUP_COLS = 6;
    const int MAX_POWERUP_ROWS = 2;

    ContentManager    content;
    List<Texture2D>   pics = new List<Texture2D>();
    #region Controlling Player
    /// <summary>
    /// Passed on to the gameplay screen created when the screen closes with a start level.
    /// </summary>
    PlayerIndex?      player1, player2;

    #endregion

    #region Rules Data
    /// <summary>
    /// Static, so the rules are loaded once by the first instance that loads content and are shared
    /// by all later instances.
    /// </summary>
    static List<HelpPage> helpRules;
    /// <summary>
    /// Zero-based page index, kept between 0 and helpRules.Count - 1 by HandleInput.
    /// </summary>
    int                   page;
    #endregion

    #region Button and Images
    Texture2D back, tip;
    Button    buttonB;
    Button    buttonLS;
    Button    buttonX;
    #endregion

    #region Meters
    /// <summary>
    /// Both meters run only on page 4, where Update fills them one step at a time and restarts them
    /// when full.
    /// </summary>
    PowerUpMeter powerupMeter;
    PowerUpMeter tilesMeter;
    float tilesTimer;
    /// <summary>
    /// Milliseconds between steps: the tiles meter (max 50) takes a bit over 50 × 375 ms ≈ 19 s per
    /// cycle, and the power-up meter (max 20) takes a bit over 10 s.
    /// </summary>
    float tilesDelay = 375;
    float powerupTimer;
    float powerupDelay = 500;
    #endregion



    #region Flash In Start Level
    bool      fadeInButtonA;
    bool      fadeInButtonB;
    /// <summary>
    /// When true, the A button closes the screen instead of B, and the X option to turn the help
    /// screen off becomes available.
    /// </summary>
    bool      showSkipButton;
    /// <summary>
    /// The level to start on close; zero or less closes without starting gameplay.
    /// </summary>
    int       startlevel;
    #endregion

    #region Power Ups
    List<PowerUp> powerUps = new List<PowerUp>();
    int curCol;
    int curRow;
    /// <summary>
    /// Row-major index of the selected cell within the page, from 0 to 11; row 1, column 2 gives 1
    /// × 6 + 2 = 8.
    /// </summary>
    int Current { get { return curRow * MAX_POWERUP_COLS + curCol; } }
    #endregion

    #region Rects
    Rectangle safeArea;
    /// <summary>
    /// Top-left of the title-safe area, 2 pixels down; every drawn element and effect position is
    /// an offset from it.
    /// </summary>
    Vector2 backPosition;
    #endregion

    #region Particles
    PlantManager plants;
    #endregion



    /// <summary>
    /// Constructor.
    /// </summary>
    public HelpScreen(
      bool fadeInButtonA,
      bool fadeInButtonB,
      bool showSkipButton,
      int startLevel,
      PlayerIndex? player1,
      PlayerIndex? player2) :
      base("How to Play")
    {
      this.IsPopup = true;
      this.fadeInButtonA = fadeInButtonA;
      this.fadeInButtonB = fadeInButtonB;
      this.showSkipButton = showSkipButton;
      this.startlevel = startLevel;
      this.player1 = player1;
      this.player2 = player2;

      // Starts on the first page with the first grid cell selected.
      SetupMenu();
    }

    /// <summary>
    /// Puts the screen in our normal state.
    /// </summary>
    private void SetupMenu()
    {
      page = 0;
      curCol = 0;
      curRow = 0;
    }

    /// <summary>
    /// Load graphics content for the screen.
    /// </summary>
    public override void LoadContent()
    {
      SpriteFont font = SpriteManager.Fonts[(int)FontsEnum.ButtonFont];

      // The content manager is created once per screen, and it is what UnloadContent releases.
      if (content == null)
      {
        content = new ContentManager(
          ScreenManager.Game.Services, "Content");
      }

      if (helpRules == null)
      {
        helpRules = content.Load<List<HelpPage>>(
          "UI\\\\Help\\\\help_rules");
      }

      if (back == null)
      {
        back = content.Load<Texture2D>("UI\\Help\\helpscreen");
      }

      if (tip == null)
      {
        tip = content.Load<Texture2D>("UI\\Help\\exclamation");
      }

      // With the skip button shown, the closing button is A labelled "Continue"; otherwise it is B
      // labelled "Back". This matches which of select or cancel HandleInput accepts.
      if (!showSkipButton)
      {
        buttonB = new Button(content, font, Buttons.B, "Back");
      }
      else
      {
        buttonB = new Button(content, font, Buttons.A, "Continue");
      }
      
      buttonB.UseScreenFade = fadeInButtonB;

      buttonX = new Button(content, font, 
        Buttons.X, "Don't show again");
      buttonX.UseScreenFade = fadeInButtonB;

      // The left-stick button has no label here; HandleInput sets its text to the page count every
      // frame.
      buttonLS = new Button(content, font, Buttons.LeftStick);

      Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
      safeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
      backPosition = new Vector2(safeArea.X, safeArea.Y + 2);

      // Clearing first keeps the list at these eight pictures if content is loaded again. Draw
      // indexes them by page: 0 on page 0, 1–2 on page 1, 3–4 on page 2, 5–6 on page 3, and 7 on
      // page 4.
      pics.Clear();
      pics.Add(content.Load<Texture2D>("UI\\Help\\Pics\\help0_1"));
      pics.Add(content.Load<Texture2D>("UI\\Help\\Pics\\help1_1"));
      pics.Add(content.Load<Texture2D>("UI\\Help\\Pics\\help1_2"));
      pics.Add(content.Load<Texture2D>("UI\\Help\\Pics\\help2_1"));
      pics.Add(content.Load<Texture2D>("UI\\Help\\Pics\\help2_2"));
      pics.Add(content.Load<Texture2D>("UI\\Help\\Pics\\help3_1"));
      pics.Add(content.Load<Texture2D>("UI\\Help\\Pics\\help3_2"));
      pics.Add(content.Load<Texture2D>("UI\\Help\\Pics\\help4_1"));

      // The blue power-up meter fills in 20 steps, and the green tiles meter fills in 50.
      powerupMeter = new PowerUpMeter(SpriteManager.PowerUpFillBlue, 20);
      tilesMeter = new PowerUpMeter(SpriteManager.PowerUpFillGreen, 50);

      // Adds one display power-up per type in type order, so a list index equals the type value;
      // page 6 reads up to index 23.
      for (byte i = 0; i < SpriteManager.MAX_POWERUPS; i++)
      {
        powerUps.Add(new PowerUp("", (PowerUpType)i));
      }

      // The plants are sized to the whole viewport rather than the safe area.
      plants = new PlantManager(viewport);

      base.LoadContent();
    }

    /// <summary>
    /// Unload graphics content used by the screen.
    /// </summary>
    public override void UnloadContent()
    {
      content.Unload();
    }

    /// <summary>
    /// Responds to user input, changing the selected entry and accepting
    /// or cancelling the menu.
    /// </summary>
    public override void HandleInput(InputState input)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      PlayerIndex playerIndex;

      // With the skip button shown, cancel does nothing; the return also ends input handling for
      // this frame, so paging and the page label are not processed.
      if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
      {
        if (showSkipButton == true)
        {
          return;
        }
        Instance.PlaySound(AudioEffects.Fire);
        CloseScreen();
      }

      // Mirrors the cancel case: select closes the screen only when the skip button is shown.
      if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
      {
        if (showSkipButton == false)
        {
          return;
        }
        Instance.PlaySound(AudioEffects.Fire);
        CloseScreen();
      }

      // "Don't show again" works only alongside the skip button. It stores a changed copy of the
      // settings with ShowHelpScreen off, saves them, and closes the screen the same way Continue
      // does, including starting the level.
      if (input.IsNewKeyPress(Keys.X, ControllingPlayer, out playerIndex) ||
        input.IsNewButtonPress(Buttons.X, ControllingPlayer, out playerIndex))
      {
        if (showSkipButton == false)
        {
          return;
        }
        Instance.PlaySound(AudioEffects.Click);
        Settings settings = Options.Settings.Copy();
        settings.ShowHelpScreen = false;
        Options.Settings = settings.Copy();
        Options.Save(ScreenManager);

        CloseScreen();
      }

      // Paging right stops at the last page with a cancel sound. A real page change stops the grid
      // highlight effect so it does not linger at the old cell. Either way, the selection resets
      // to the first cell.
      if (input.IsMenuRight(ControllingPlayer, out playerIndex))
      {
        page++;
        if (page > helpRules.Count - 1)
        {
          page = helpRules.Count - 1;
          Instance.PlaySound(AudioEffects.MenuCancel);
        }
        else
        {
          Instance.PlaySound(AudioEffects.MenuMove);
          SpriteManager.PowerUps[3].Terminate();
        }
        curCol = 0;
        curRow = 0;
      }

      // Same as paging right, but stopping at page 0.
      if (input.IsMenuLeft(ControllingPlayer, out playerIndex))
      {
        page--;
        if (page < 0)
        {
          page = 0;
          Instance.PlaySound(AudioEffects.MenuCancel);
        }
        else
        {
          Instance.PlaySound(AudioEffects.MenuMove);
          SpriteManager.PowerUps[3].Terminate();
        }
        curCol = 0;
        curRow = 0;
      }

      // The right stick or the I/J/K/L keys move the selection only on the two power-up pages. At
      // an edge, the value is clamped and the highlight keeps running, but the move sound still
      // plays.
      if (page == 5 || page == 6)
      {
        if (input.IsNewButtonPress(Buttons.RightThumbstickRight, ControllingPlayer, out playerIndex) ||
          input.IsNewKeyPress(Keys.L, ControllingPlayer, out playerIndex))
        {
          Instance.PlaySound(AudioEffects.MenuMove);
          curCol++;
          if (curCol > MAX_POWERUP_COLS - 1)
          {
            curCol = MAX_POWERUP_COLS - 1;
          }
          else
          {
            SpriteManager.PowerUps[3].Terminate();
          }
        }
        if (input.IsNewButtonPress(Buttons.RightThumbstickLeft, ControllingPlayer, out playerIndex) ||
          input.IsNewKeyPress(Keys.J, ControllingPlayer, out playerIndex))
        {
          Instance.PlaySound(AudioEffects.MenuMove);
          curCol--;
          if (curCol < 0)
          {
            curCol = 0;
          }
          else
          {
            SpriteManager.PowerUps[3].Terminate();
          }
        }
        if (input.IsNewButtonPress(Buttons.RightThumbstickUp, ControllingPlayer, out playerIndex) ||
          input.IsNewKeyPress(Keys.I, ControllingPlayer, out playerIndex))
        {
          Instance.PlaySound(AudioEffects.MenuMove);
          curRow--;
          if (curRow < 0)
          {
            curRow = 0;
          }
          else
          {
            SpriteManager.PowerUps[3].Terminate();
          }
        }
        if (input.IsNewButtonPress(Buttons.RightThumbstickDown, ControllingPlayer, out playerIndex) ||
          input.IsNewKeyPress(Keys.K, ControllingPlayer, out playerIndex))
        {
          Instance.PlaySound(AudioEffects.MenuMove);
          curRow++;
          if (curRow > MAX_POWERUP_ROWS - 1)
          {
            curRow = MAX_POWERUP_ROWS - 1;
          }
          else
          {
            SpriteManager.PowerUps[3].Terminate();
          }
        }
      }
      
      // The label shows a one-based page number; for example, index 2 of 7 pages gives "Page 3 of
      // 7".
      int pageNumber = page + 1;
      buttonLS.Text = "Page " + pageNumber.ToString() + " of " + helpRules.Count.ToString();
    }

    /// <summary>
    /// Stops the plant and highlight effects before removing the screen. Then, for a positive start
    /// level, it hands both player indexes to a new gameplay screen loaded through the loading
    /// screen.
    /// </summary>
    private void CloseScreen()
    {
      if (plants != null)
      {
        plants.Terminate();
      }
      SpriteManager.PowerUps[3].Terminate();

      ScreenManager.RemoveScreen(this);
      if (startlevel > 0)
      {
        LoadingScreen.Load(ScreenManager,
          false,
          base.ControllingPlayer,
          new GameplayScreen(startlevel, player1, player2));
      }
    }

    #region Update and Draw

    /// <summary>
    /// Updates the menu.
    /// </summary>
    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
      // On page 4, elapsed milliseconds accumulate per meter. Once a timer passes its delay, the
      // meter goes up by one and the timer restarts from zero, dropping any overshoot.
      if (page == 4)
      {
        if (tilesMeter != null)
        {
          tilesTimer += gameTime.ElapsedGameTime.Milliseconds;
          if (tilesTimer > tilesDelay)
          {
            tilesMeter.Current += 1;
            tilesTimer = 0;

            // Reaching the maximum wraps the tiles meter straight back to empty.
            if (tilesMeter.Current >= tilesMeter.Max)
            {
              tilesMeter.Current = 0;
            }
          }
        }
        if (powerupMeter != null)
        {
          powerupTimer += gameTime.ElapsedGameTime.Milliseconds;
          if (powerupTimer > powerupDelay)
          {
            powerupMeter.Current += 1;
            powerupTimer = 0;

            // When the power-up meter fills, effect 2 is triggered 250 times at the medal, then
            // the meter restarts. The point is 37 pixels right of and 35 pixels below the medal
            // position that Draw uses (+90 here against +55 there).
            if (powerupMeter.Current >= powerupMeter.Max)
            {
              Vector2 position = new Vector2(
                backPosition.X + (back.Width - SpriteManager.PowerUpMedal.Width) / 2 + 37.0f,
                backPosition.Y + (back.Height - SpriteManager.PowerUpMedal.Height) / 2 + 90.0f);
              for (int j = 0; j < 250; j++)
              {
                SpriteManager.PowerUps[2].Trigger(position);
              }
              powerupMeter.Current = 0;
            }
          }
        }
      }
      else if (page == 5 || page == 6)
      {
        // Places the highlight effect on the selected cell, using the same 80-pixel spacing and
        // 295/240 offsets as the grid in Draw; column 2, row 1 gives backPosition + (455, 320). It
        // is triggered every frame while a power-up page is shown.
        Vector2 position = new Vector2(
          backPosition.X + curCol * 80 + 295.0f, 
          backPosition.Y + curRow * 80 + 240.0f);
        SpriteManager.PowerUps[3].Trigger(position);
      }

      if (plants != null)
      {
        plants.Update(gameTime);
      }
      // The plants and the shared sprite manager advance on every page.
      SpriteManager.Update(gameTime);

      base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
    }

    /// <summary>
    /// Draws the help screen. This darkens down the background
    /// behind it, and then draws the current page.
    /// </summary>
    public override void Draw(GameTime gameTime)
    {
      // Darkens whatever lies behind the popup by 4/7 of the screen's transition alpha.
      ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 4 / 7);

      SpriteFont font = SpriteManager.Fonts[(int)FontsEnum.HelpFont];
      // All text and images share the transition alpha, so they fade in and out with the screen.
      Color white = new Color(255, 255, 255, (int)TransitionAlpha);
      Color black = new Color(0, 0, 0, (int)white.A);
      Color yellow = new Color(255, 255, 0, (int)white.A);
      SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

      spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
      spriteBatch.Draw(back, backPosition, white);
      spriteBatch.Draw(SpriteManager.HelpBorder, Vector2.Zero, white);

      // draw help text
      HelpPage curPage = null;
      // If page is outside the loaded rules, the index throws, curPage stays null, and no rules
      // text is drawn.
      try { curPage = helpRules[page]; }
      catch {}
      if (curPage != null)
      {
        foreach (HelpText text in curPage.Text)
        {
          HelperFunctions.DrawText(
            spriteBatch,
            font,
            text.Text,
            Vector2.Add(backPosition, text.Position),
            text.Color,
            black);
        }
      }

      // Each page adds its own pictures at fixed offsets from backPosition, on top of the rules
      // text.
      switch (page)
      {
        case 0:
          // draw help pic
          spriteBatch.Draw(pics[0],
            new Vector2(backPosition.X + 700, backPosition.Y + 180),
            white);
          break;

        case 1:
          // draw help pics
          spriteBatch.Draw(pics[1],
            new Vector2(backPosition.X + 120, backPosition.Y + 240),
            white);
          spriteBatch.Draw(pics[2],
            new Vector2(backPosition.X + 620, backPosition.Y + 240),
            white);
          // draw exclamation point
          spriteBatch.Draw(tip,
            new Vector2(backPosition.X + 25, backPosition.Y + 463),
            white);
          break;

        case 2:
          // draw help pic
          spriteBatch.Draw(pics[3],
            new Vector2(backPosition.X + 110, backPosition.Y + 257),
            white);
          // draw help pic
          spriteBatch.Draw(pics[4],
            new Vector2(backPosition.X + 600, backPosition.Y + 250),
            white);
          break;

        case 3:
          spriteBatch.Draw(pics[5],
            new Vector2(backPosition.X + 110, backPosition.Y + 175),
            white);
          // draw help pic
          spriteBatch.Draw(pics[6],
            new Vector2(backPosition.X + 600, backPosition.Y + 210),
            white);
          break;

        case 4:
          // draw help pic
          Vector2 medalPosition = new Vector2(
            backPosition.X + (back.Width - SpriteManager.PowerUpMedal.Width) / 2,
            backPosition.Y + (back.Height - SpriteManager.PowerUpMedal.Height) / 2 + 55);
          spriteBatch.Draw(
            SpriteManager.PowerUpMedal,
            medalPosition,
            Color.White);

          // draw meters
          if (tilesMeter != null)
          {
            // PowerUpMeter.Draw adds 50 to X, so the tiles meter is centred 10 pixels left of the
            // medal's left edge and the power-up meter 88 pixels to its right.
            tilesMeter.Draw(
              spriteBatch, 
              new Vector2(medalPosition.X - 60, medalPosition.Y + 40));
          }
          if (powerupMeter != null)
          {
            powerupMeter.Draw(
              spriteBatch, 
              new Vector2(medalPosition.X + 38, medalPosition.Y + 40));
          }

          // draw tip
          spriteBatch.Draw(pics[7],
            new Vector2(backPosition.X + 295, backPosition.Y + 200),
            white);
          break;

        case 5:
          // count steps through the 12 cells in row-major order, so it equals the cell's index. It
          // matches Current on the selected cell, which is drawn at scale 1.2 instead of 0.9.
          int count = 0;
          float scale;
          for (int i = 0; i < MAX_POWERUP_ROWS; i++)
          {
            for (int j = 0; j < MAX_POWERUP_COLS; j++)
            {
              if (count == Current)
              {
                scale = 1.2f;
              }
              else
              {
                scale = 0.9f;
              }
              PowerUp powerUp = powerUps[count];
              // Each power-up's position is rewritten here before drawing, so the same list serves
              // both grid pages.
              powerUp.Position = new Vector2(
                backPosition.X + j * 80 + 295,
                backPosition.Y + i * 80  + 240);
              powerUp.Draw(spriteBatch, scale);
              count++;
            }
          }

          // draw name
          HelperFunctions.DrawText(
            spriteBatch,
            font,
            powerUps[Current].Settings.Name,
            new Vector2(backPosition.X + 270, backPosition.Y + 370),
            yellow,
            black);
          // draw description
          HelperFunctions.DrawText(
            spriteBatch,
            font,
            powerUps[Current].Settings.Description,
            new Vector2(backPosition.X + 270, backPosition.Y + 395),
            white,
            black);

          // draw exclamation point
          spriteBatch.Draw(tip,
            new Vector2(backPosition.X + 25, backPosition.Y + 463),
            white);
          break;

        case 6:
          // The second page starts at power-up 12, and the selected one is Current + 12; row 1,
          // column 2 selects power-up 20.
          count = 12;
          for (int i = 0; i < MAX_POWERUP_ROWS; i++)
          {
            for (int j = 0; j < MAX_POWERUP_COLS; j++)
            {
              if (count == Current + 12)
              {
                scale = 1.2f;
              }
              else
              {
                scale = 0.9f;
              }
              PowerUp powerUp = powerUps[count];
              powerUp.Position = new Vector2(
                backPosition.X + j * 80 + 295,
                backPosition.Y + i * 80 + 240);
              powerUp.Draw(spriteBatch, scale);
              count++;
            }
          }

          // draw name
          HelperFunctions.DrawText(
            spriteBatch,
            font,
            powerUps[Current + 12].Settings.Name,
            new Vector2(backPosition.X + 270, backPosition.Y + 370),
            yellow,
            black);
          // draw description
          HelperFunctions.DrawText(
            spriteBatch,
            font,
            powerUps[Current + 12].Settings.Description,
            new Vector2(backPosition.X + 270, backPosition.Y + 395),
            white,
            black);

          // draw exclamation point
          spriteBatch.Draw(tip,
            new Vector2(backPosition.X + 25, backPosition.Y + 463),
            white);
          break;

        default:
          break;
      }
      
      {
        #region Button Strip
        // A 40-pixel gradient strip along the bottom of the background, inset 15 pixels on the
        // left and 14 on the right.
        Rectangle buttonStripRect = new Rectangle(
          (int)(backPosition.X + 15),
          (int)(backPosition.Y + back.Height - 50),
          back.Width - 29, 40);
        spriteBatch.Draw(SpriteManager.BottomGradient, buttonStripRect, white);

        // The close button is right-aligned 25 pixels inside the background. X sits 20 pixels to
        // its left, and the page label sits at the left end of the same row.
        buttonB.Position = new Vector2(
          backPosition.X + back.Width - buttonB.Size.X - 25,
          backPosition.Y + back.Height - 40);
        buttonB.Draw(spriteBatch, TransitionAlpha);

        if (showSkipButton == true)
        {
          buttonX.Position = new Vector2(
            buttonB.Position.X - buttonX.Size.X - 20,
            buttonB.Position.Y);
          buttonX.Draw(spriteBatch, TransitionAlpha);
        }

        buttonLS.Position = new Vector2(backPosition.X + 25, buttonB.Position.Y);
        buttonLS.Draw(spriteBatch, TransitionAlpha);
        #endregion

        // draw plants last
        if (plants != null)
        {
          // Drawn last in the batch, so the plants sit over the panel and the buttons.
          plants.Draw(spriteBatch);
        }
      }

      spriteBatch.End();

      // Called after the batch ends, outside its Begin/End pair.
      SpriteManager.Draw();

      base.Draw(gameTime);
    }

    #endregion Update and Draw
  }
}
