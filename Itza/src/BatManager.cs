/*
 * A list of bats that updates and draws them as one group, dropping null or removal-flagged
 * entries during Update before they would be updated.
 */
#region Using Statements
using System.Collections.Generic;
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
  public class BatManager : List<Bat>
  {

    public void Update(GameTime gameTime)
    {
      // Walks backwards so that RemoveAt does not shift not-yet-visited entries and skip one.
      for (int j = this.Count - 1; j >= 0; j--)
      {
        Bat bat = this[j];
        if (bat == null || bat.ToRemove)
        {
          this.RemoveAt(j);
          continue;
        }

        bat.Update(gameTime);
      }
    }

    public void Draw(SpriteBatch spriteBatch)
    {
      // Draws in list order; entries flagged since the last Update are still listed, and Bat.Draw
      // skips them itself.
      this.ForEach((bat) => { bat.Draw(spriteBatch); });
    }
  }
}
