/*
 * A vertical meter that shows an integer count against a maximum as a fill texture rising inside a
 * frame sprite. Callers set Current and Max, and Draw derives the fill height and records where it
 * drew.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sybetra.Interface;
#endregion

namespace Itza
{
  public class PowerUpMeter
  {
    Vector2   position;
    Vector2   center;
    Texture2D sprite;
    Texture2D fill;
    float     width;
    float     height;
    int       max;
    int       current;

    #region Properties

    /// <summary>
    /// Max value.
    /// </summary>
    public int Max
    {
      get { return this.max; }
      set { this.max = value; }
    }

    /// <summary>
    /// Current value.
    /// </summary>
    public int Current
    {
      get { return this.current; }
      set { this.current = value; }
    }

    /// <summary>
    /// Physical position.
    /// </summary>
    public Vector2 Position
    {
      get { return this.position; }
    }

    #endregion Properties

    /// <summary>
    /// Gets a counter going up to the given maximum.
    /// </summary>
    public PowerUpMeter(Texture2D fill, int max)
    {
      this.max = max;
      this.fill = fill;
      this.sprite = SpriteManager.PowerUpMeter;
      this.width = sprite.Width;
      this.height = sprite.Height;
      center = new Vector2(width / 2, height / 2);
    }

    /// <summary>
    /// Draw the meter sprite and value.
    /// </summary>
    public void Draw(SpriteBatch spriteBatch, Vector2 point)
    {
      // The meter is centred 50 pixels right of the given point; Position reports this value after
      // the latest Draw.
      position = new Vector2(point.X + 50, point.Y);

      // Nothing is filled when current or max is zero or less, which also keeps the division below
      // away from zero.
      if (max > 0 && current > 0)
      {
        float h = sprite.Height - 8;
        // The fill height is current over max of an inner height 8 pixels shorter than the frame;
        // a frame of 68 pixels with max 20 and current 10 gives (600 + 1) / 20 = 30.05, which
        // truncates to 30 pixels.
        float newH = (h * current + 1) / max;
        // The fill is inset 4 pixels from the frame's sides and bottom and grows upward from
        // there.
        Rectangle meterFill = new Rectangle(
          (int)(position.X - sprite.Width / 2 + 4),
          (int)(position.Y - sprite.Height / 2 + sprite.Height - newH - 4),
          sprite.Width - 8,
          (int)newH);
        spriteBatch.Draw(fill, meterFill, Color.White);
      }

      spriteBatch.Draw(sprite, position, null, Color.White, 0, center,
        1, SpriteEffects.None, 0);


    }


  }
}
