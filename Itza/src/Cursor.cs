using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sybetra.Interface;

namespace Itza
{
	/// <summary>
	/// A player's cursor on the bottom row of the board. It selects the First and Second tiles of
	/// a pair, marks the column that swaps and shifts act on, and is the spot that power-ups land
	/// on and act from.
	/// </summary>
	public class Cursor
	{
		#region Enums

		/// <summary>
		/// The way a cursor moves along its row.
		/// </summary>
		public enum DirectionEnum : byte
		{
			Left,
			Right,
		}

		#endregion

		#region Constants

		/// <summary>
		/// Milliseconds between two steps while the thumbstick is held.
		/// </summary>
		private const float PAN_INTERVAL = 150.0F;

		#endregion

		#region Fields

		private Player player;
		private Profile profile;
		private PlayerIndex playerIndex;
		private RumbleHelper rumble;
		private Tile tile;
		private Tile first;
		private Tile second;
		private int col;
		private int row;
		private Vector2 position;
		private bool hasPosition;
		private bool toRemove;
		private bool isTutorial;
		private float panTimer;
		private float pulseTimer;

		#endregion

		#region Properties

		/// <summary>
		/// The pad that drives this cursor; the keyboard counts as PlayerIndex.One.
		/// </summary>
		public PlayerIndex PlayerIndex
		{
			get { return playerIndex; }
		}

		/// <summary>
		/// The picture of the gamer who owns the cursor, or null.
		/// </summary>
		public Texture2D GamerPicture
		{
			get { return profile.GamerPicture; }
		}

		/// <summary>
		/// The tile under the cursor. Setting a tile also moves the cursor onto its cell.
		/// </summary>
		public Tile Tile
		{
			get { return tile; }
			set
			{
				tile = value;
				if ( tile != null )
				{
					col = tile.Col;
					row = tile.Row;
					position = tile.Position;
					hasPosition = true;
				}
			}
		}

		/// <summary>
		/// The first tile selected for a pair.
		/// </summary>
		public Tile First
		{
			get { return first; }
			set { first = value; }
		}

		/// <summary>
		/// The second tile selected for a pair.
		/// </summary>
		public Tile Second
		{
			get { return second; }
			set { second = value; }
		}

		/// <summary>
		/// The column of the cursor in the board's tiles[col, row].
		/// </summary>
		public int Col
		{
			get { return col; }
			internal set { col = value; }
		}

		/// <summary>
		/// The row of the cursor: the bottom row of the board.
		/// </summary>
		public int Row
		{
			get { return row; }
			internal set { row = value; }
		}

		/// <summary>
		/// True once the cursor has conceded; its manager drops it on the next update.
		/// </summary>
		public bool ToRemove
		{
			get { return toRemove; }
		}

		/// <summary>
		/// True while the player's cursors are disabled, so the cursor takes no input.
		/// </summary>
		public bool ToSkip
		{
			get { return !player.Cursors.IsEnabled; }
		}

		/// <summary>
		/// A tutorial cursor only points at the tile of the current task.
		/// </summary>
		public bool IsTutorial
		{
			get { return isTutorial; }
			set { isTutorial = value; }
		}

		#endregion

		#region Constructor

		public Cursor( Player player )
		{
			this.player = player;
			this.profile = player.Profile;
			this.playerIndex = (PlayerIndex)player.Profile.PlayerIndex;
			this.rumble = new RumbleHelper( playerIndex );
			this.toRemove = false;
			this.isTutorial = false;
			this.panTimer = PAN_INTERVAL;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Moves to the next tile along the row, skipping empty columns; the cursor stays put at
		/// the end of the row. A pan (thumbstick held) steps at most once every PAN_INTERVAL.
		/// </summary>
		public void Move( DirectionEnum direction, Tile[ , ] tiles, bool pan )
		{
			if ( pan && panTimer < PAN_INTERVAL ) return;
			panTimer = 0.0F;

			// Serpent Bite reverses the controls
			if ( player.Cursors.IsSwitched )
				direction = ( direction == DirectionEnum.Left ? DirectionEnum.Right : DirectionEnum.Left );

			int step = ( direction == DirectionEnum.Left ? -1 : 1 );
			for ( int c = col + step; c >= 0 && c < tiles.GetLength( 0 ); c += step )
			{
				if ( tiles[ c, row ] != null )
				{
					Tile = tiles[ c, row ];
					SpriteManager.Effects[ player.Number ][ 0 ].Trigger( tile.Center );
					return;
				}
			}
		}

		/// <summary>
		/// Keeps the cursor on the tile in its cell, or moves it to the nearest column that still
		/// holds a tile in the cursor's row (right before left). With no tile left, Tile is null.
		/// </summary>
		public void MoveToValidTile( Tile[ , ] tiles )
		{
			int cols = tiles.GetLength( 0 );
			for ( int d = 0; d < cols; d++ )
			{
				if ( col + d < cols && tiles[ col + d, row ] != null )
				{
					Tile = tiles[ col + d, row ];
					return;
				}
				if ( col - d >= 0 && tiles[ col - d, row ] != null )
				{
					Tile = tiles[ col - d, row ];
					return;
				}
			}
			tile = null;
		}

		/// <summary>
		/// A cursor that is not the board owner's leaves the board; its selection is dropped.
		/// </summary>
		public void Concede()
		{
			if ( first != null ) first.Status = Tile.TileStatusEnum.Idle;
			first = null;
			second = null;
			toRemove = true;
		}

		/// <summary>
		/// Rumbles the pad that drives this cursor.
		/// </summary>
		public void Rumble( RumbleValues values )
		{
			rumble.RumbleController( values );
		}

		#endregion

		#region Update and Draw

		public void Update( GameTime gameTime )
		{
			float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			panTimer += elapsed;
			pulseTimer += elapsed;
			// A pulse lasts a second
			if ( pulseTimer >= 1000.0F ) pulseTimer -= 1000.0F;
		}

		public void Draw( SpriteBatch spriteBatch )
		{
			Draw( spriteBatch, 1.0F );
		}

		/// <summary>
		/// Draws the cursor frame around its cell, growing and shrinking with the pulse. A tutorial
		/// cursor uses the selection texture.
		/// </summary>
		public void Draw( SpriteBatch spriteBatch, float alpha )
		{
			if ( !hasPosition || toRemove ) return;
			Texture2D texture = ( isTutorial ? SpriteManager.Cursor : SpriteManager.GameCursor );
			// The frame grows from 2 to 6 pixels around the tile and back over one pulse.
			int pad = 4 + (int)Math.Round( 2.0 * Math.Sin( pulseTimer / 1000.0 * MathHelper.TwoPi ) );
			Rectangle rect = new Rectangle( (int)position.X - pad, (int)position.Y - pad,
				SpriteManager.TILE_WIDTH + pad * 2, SpriteManager.TILE_HEIGHT + pad * 2 );
			spriteBatch.Draw( texture, rect, Color.White * alpha );
		}

		#endregion
	}
}
