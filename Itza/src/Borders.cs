using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using System.Collections.Generic;

using ProjectMercury.Emitters;

namespace Itza
{
	/// <summary>
	/// Handles the borders that surround the game
	/// </summary>
	public class Borders
	{
		#region Members

		private Rectangle safeArea;

		#endregion

		#region Properties

        /// <summary>
        /// Checks if all the borders are in their position
        /// </summary>
        public bool Arrived
        {
            get
            {
                bool value = true;
                foreach (Border border in borders)
                {
                    if (!border.Arrived)
                    {
                        value = false;
                        break;
                    }
                }

                return value;
            }
        }

		public Rectangle SafeArea
		{
			get { return safeArea; }
		}

		#endregion

		private List<Border> borders = new List<Border>();
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="viewport">The viewport to align the borders with</param>
		public Borders(Viewport viewport)
		{
			safeArea = viewport.TitleSafeArea;
            
			Border border = new Border(0)
			{
				Origin = new Vector2(-SpriteManager.Borders[0].Width, safeArea.Y),
				Destination = new Vector2(0, safeArea.Y)
			};
			borders.Add(border);

			border = new Border(1)
			{
				Origin = new Vector2(viewport.Width, safeArea.Y),
				Destination = new Vector2(safeArea.X + safeArea.Width + 3, safeArea.Y)
			};
			borders.Add(border);

			border = new Border(2)
			{
				Origin = new Vector2(0, -SpriteManager.Borders[2].Height),
				Destination = new Vector2(0, -2)
			};
			borders.Add(border);

			// Starts a full viewport height plus its own height below the top edge, so it slides
			// up from off screen.
			border = new Border(3)
			{
				Origin = new Vector2(0, viewport.Height + SpriteManager.Borders[3].Height),
				Destination = new Vector2(0, safeArea.Y + safeArea.Height + 1)
			};
			borders.Add(border);

            // Trimmed after the borders are placed, so the bottom border still uses the full
            // title-safe height while SafeArea reports 2 pixels less.
            safeArea.Height -= 2;
		}

		/// <summary>
		/// Updates the borders
		/// </summary>
		/// <param name="gameTime">Timing values</param>
		public void Update(GameTime gameTime)
		{
			if (!borders[0].Arrived || !borders[1].Arrived)
			{
                //We don't want them all to show up at once, just the left and right ones first, then the top and bottom...
				for (int i = 0; i <= 1; i++)
					borders[i].Update(gameTime);
			}

            // Checked again in the same call, so top and bottom can start moving on the update
            // where left and right arrive.
            if (borders[0].Arrived && borders[1].Arrived)
            {
                if (!borders[2].Arrived || !borders[3].Arrived)
                {
                    for (int i = 2; i <= 3; i++)
                        borders[i].Update(gameTime);
                }
            }
		}

		/// <summary>
		/// Draws the borders
		/// </summary>
		/// <param name="spriteBatch">The sprite batch to draw through</param>
		public void Draw(SpriteBatch spriteBatch)
		{
			// Position stays at zero until a border's first update, so borders that have not
			// started are skipped rather than drawn at the corner.
			foreach (Border border in borders)
                if (border.Arrived || border.Moving)
				    border.Draw(spriteBatch);
		}

        #region Border Inner Class
        private class Border
		{
			/// <summary>
			/// The origin point of the border
			/// </summary>
			public Vector2 Origin;

			/// <summary>
			/// The destination of the borders path
			/// </summary>
			public Vector2 Destination;

            public bool Moving;
			
			/// <summary>
			/// Has the border arrived to its destination
			/// </summary>
			public bool Arrived;

			private int number;
			private Vector2 position;

			private float timer;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="Number">The border number</param>
			public Border(int Number)
			{
				Arrived = false;
                Moving = false;
				number = Number;
				timer = 0.0f;
			}

			/// <summary>
			/// Updates the border
			/// </summary>
			/// <param name="gameTime">Timing values</param>
			public void Update(GameTime gameTime)
			{
				if (Arrived)
				{
                    Moving = false;
					return;
				}

                Moving = true;

                // Arrival is detected on the update after position reaches Destination, so the
                // sound plays and Arrived is set one update after the border stops.
                if (position == Destination)
                {
                    Instance.PlaySound(AudioEffects.Border);

                    Arrived = true;
                    return;
                }

                // Dividing by 0.75 makes each slide last 0.75 seconds. At 60 frames per second the
                // timer grows by about 0.022 per frame and reaches 1 after 45 frames.
                timer += (float)gameTime.ElapsedGameTime.TotalSeconds / 0.75f;
                
                timer = MathHelper.Clamp(timer, 0.0f, 1.0f);
                position = Vector2.SmoothStep(Origin, Destination, timer);
			}

			/// <summary>
			/// Draws the border
			/// </summary>
			/// <param name="spriteBatch">The sprite batch to draw through</param>
			public void Draw(SpriteBatch spriteBatch)
			{
				spriteBatch.Draw(SpriteManager.Borders[number], position, Color.White);
			}
        }
        #endregion
    }
}
