/*
 * A sprite that flies along a cubic Bezier curve from a start point to an end point and turns to
 * face the way it is heading. The constructor builds the two inner control points by scaling the
 * start point by random factors. Update lets the base class advance along the curve, then samples
 * the curve just ahead of and just behind the current time to set the rotation that Draw uses.
 * Once flagged for removal, it draws nothing.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Sybetra.Interface;
#endregion

namespace Itza
{
  public class Bat : BezierSprite
  {
    private float rotation;

    /// <summary>
    /// A simple object that flies around.
    /// </summary>
    public Bat(Vector2 from, Vector2 to)
    {
      origin = new Vector2(
        SpriteManager.Bat.Width / 2, SpriteManager.Bat.Height / 2);

      this.from = from;
      // The control points scale the start coordinates, so the bend depends on where the bat
      // starts: a start of (400, 300) puts p1 X in 40–600 and Y in 30–150, and p2 X in 200–800 and
      // Y in 150–300.
      this.p1 = new Vector2(
        from.X * HelperFunctions.RandomFloat(0.1f, 1.5f),
        from.Y * HelperFunctions.RandomFloat(0.1f, 0.5f));
      this.p2 = new Vector2(
        from.X * HelperFunctions.RandomFloat(0.5f, 2.0f),
        from.Y * HelperFunctions.RandomFloat(0.5f, 1.0f));
      this.to = to;
      // Black at alpha 191, about three quarters opaque.
      this.color = new Color(0, 0, 0, 191);
      this.timer = 0.0f;
      this.movementSpeed = 0.5f;
      this.rotation = 0;
      this.toRemove = false;
    }

    /// <summary>
    /// Speed at which the bat flies.
    /// </summary>
    public float Speed
    {
      get { return this.movementSpeed; }
      set { this.movementSpeed = value; }
    }

    public override void Update(GameTime gameTime)
    {
      base.Update(gameTime);

      // Samples the curve at timer ± 0.02, clamped to 0–1 so that the ends of the path still give
      // two valid points; the chord between them is the heading.
      float interpolationTime = timer + 0.02f;
      interpolationTime = MathHelper.Clamp(interpolationTime, 0, 1);

      Vector2 interpolationPos = BezierPoint(
        interpolationTime, from, p1, p2, to);

      interpolationTime = timer - 0.02f;
      interpolationTime = MathHelper.Clamp(interpolationTime, 0, 1);

      Vector2 interpolationPos2 = BezierPoint(
        interpolationTime, from, p1, p2, to);

      // Atan2(dx, -dy) measures from straight up and turns clockwise in screen space, where Y
      // grows downward: moving right (dx > 0, dy = 0) gives π/2, and moving up gives 0.
      rotation = (float)Math.Atan2(
        interpolationPos.X - interpolationPos2.X,
        -(interpolationPos.Y - interpolationPos2.Y));
    }

    public override void Draw(SpriteBatch spriteBatch)
    {
      if (toRemove == true)
      {
        return;
      }

      // Draws at half scale, rotated about the texture centre that the constructor sets as the
      // origin.
      spriteBatch.Draw(
        SpriteManager.Bat, position, null,
        color, rotation, origin, .5f, SpriteEffects.None, 0f);
    }
  }
}
