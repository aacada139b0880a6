/*
 * A panel shown in one player's viewport before a level, giving the level's stage and title, its
 * wrapped description and a Continue button. Show sizes the panel and prepares the text, and Draw
 * renders it only while it is visible. HandleInput raises GoNextLevel when that player presses
 * Enter or A; the caller reads the flag and calls Hide, which clears it.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using ItzaData;
using Sybetra.Interface;
#endregion

namespace Itza
{
  public class LevelStartScreen
  {
    Player player;
    #region Button and Images
    Button buttonA;
    Texture2D back;
    #endregion
    bool visible;
    Level level;
    bool goNextLevel;

    SpriteFont comboFont;
    SpriteFont helpFont;
    Rectangle backRect;
    string levelName;
    string levelDesc;

    /// <summary>
    /// Returns whether the screen is shown
    /// </summary>
    public bool IsVisible
    {
      get { return visible; }
    }

    public Level Level
    {
      get { return level; }
    }

    public bool GoNextLevel
    {
      get { return goNextLevel; }
    }

    /// <summary>
    /// The textures, fonts and button content come from the shared sprite manager.
    /// </summary>
    public LevelStartScreen(Player player)
    {
      this.player = player;
      this.back = SpriteManager.LevelStartBack;
      this.visible = false;
      this.comboFont = SpriteManager.Fonts[(int)FontsEnum.ComboFont];
      this.helpFont = SpriteManager.Fonts[(int)FontsEnum.HelpFont];
      this.buttonA = new Button(
        SpriteManager.Content,
        SpriteManager.Fonts[(int)FontsEnum.ButtonFont],
        Buttons.A,
        "Continue");
    }

    public void HandleInput(InputState input)
    {
      PlayerIndex pi;
      // Only input from this player's index counts, and the flag is set whether or not the panel
      // is visible.
      if (input.IsNewKeyPress(Keys.Enter, player.Profile.PlayerIndex, out pi) ||
        input.IsNewButtonPress(Buttons.A, player.Profile.PlayerIndex, out pi))
      {
        goNextLevel = true;
      }
    }

    public void Show(Level level)
    {
      // The panel fills the lower half of the viewport with 20-pixel margins; a 640×720 viewport
      // at the origin gives (20, 360, 600, 340).
      backRect = new Rectangle(
        player.Viewport.X + 20, 
        player.Viewport.Y + player.Viewport.Height / 2, 
        player.Viewport.Width - 40, 
        player.Viewport.Height / 2 - 20);

      this.level = level;
      levelName = level.Stage + ": " + level.Title;
      // Wrapped 80 pixels narrower than the panel (520 in the example above), leaving a margin on
      // both sides once centred.
      levelDesc = HelperFunctions.WrapText(
        helpFont, level.Description, backRect.Width - 80);
      this.visible = true;

    }

    public void Hide()
    {
      goNextLevel = false;
      this.visible = false;
    }

    public void Update(GameTime gameTime)
    {
      if (visible == false)
      {
        return;
      }
    }

    public void Draw(SpriteBatch spriteBatch)
    {
      if (visible == false)
      {
        return;
      }

      spriteBatch.Draw(back, backRect, Color.White);

      Vector2 strSize = comboFont.MeasureString(levelName);
      // The title is centred 15 pixels below the panel top, and the description is centred as a
      // block 35 pixels below the title.
      Vector2 textPos = new Vector2(
        backRect.X + (backRect.Width - strSize.X) / 2,
        backRect.Y + 15);
      HelperFunctions.DrawText(
        spriteBatch, comboFont, levelName, textPos, Color.Yellow, Color.Black);
      strSize = helpFont.MeasureString(levelDesc);
      textPos = new Vector2(
        backRect.X + (backRect.Width - strSize.X) / 2,
        textPos.Y + 35);
      HelperFunctions.DrawText(
        spriteBatch, helpFont, levelDesc, textPos, Color.LightGreen, Color.Black);

      // The Continue button is anchored 25 pixels from the right and 45 from the bottom, and drawn
      // at full alpha.
      buttonA.Position = new Vector2(
        backRect.X + backRect.Width - buttonA.Size.X - 25,
        backRect.Y + backRect.Height - 45);
      buttonA.Draw(spriteBatch, 255);
    }
  }
}
