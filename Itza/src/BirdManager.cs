/*
 * Holds the active birds as a list: Update advances each bird once per frame and removes entries
 * that are null or flagged ToRemove, and Draw then renders whatever remains in list order.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sybetra.Interface;

namespace Itza
{
    public class BirdManager : List<Bird>
    {
        
        public void Update(GameTime gameTime)
        {
            // Looping backwards lets RemoveAt drop finished or null birds without skipping the
            // next one.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                Bird bird = this[i];
                
                // A flagged bird is removed without a final Update call.
                if (bird == null || bird.ToRemove == true)
                {
                    RemoveAt(i);
                    continue;
                }

                bird.Update(gameTime);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            ForEach(delegate(Bird bird)
            {
                bird.Draw(spriteBatch);
            });
        }
    }
}
