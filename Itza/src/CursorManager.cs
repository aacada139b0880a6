using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Sybetra.Interface;

namespace Itza
{
	/// <summary>
	/// The cursors on one player's board. Power-ups switch them all at once: IsEnabled is false
	/// while they are held, and IsSwitched reverses their left and right.
	/// </summary>
	public class CursorManager : List<Cursor>
	{
		#region Fields

		private GraphicsDevice graphicsDevice;
		private int playerNumber;

		/// <summary>
		/// False while Grasp of Cizin holds the cursors: they neither move nor act.
		/// </summary>
		public bool IsEnabled;

		/// <summary>
		/// True while Serpent Bite reverses the cursors' left and right.
		/// </summary>
		public bool IsSwitched;

		#endregion

		#region Constructor

		public CursorManager( GraphicsDevice graphicsDevice, int playerNumber )
		{
			this.graphicsDevice = graphicsDevice;
			this.playerNumber = playerNumber;
			this.IsEnabled = true;
			this.IsSwitched = false;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Moves the cursors with the keyboard's arrow keys; the keyboard counts as PlayerIndex.One.
		/// Pads are read by Player.HandleInput.
		/// </summary>
		public void HandleInput( Player player, InputState input )
		{
			PlayerIndex playerIndex;
			foreach ( Cursor cursor in this )
			{
				if ( cursor == null || cursor.ToRemove || cursor.ToSkip ) continue;
				if ( input.IsNewKeyPress( Keys.Left, cursor.PlayerIndex, out playerIndex ) )
					cursor.Move( Cursor.DirectionEnum.Left, player.Tiles, false );
				else if ( input.IsNewKeyPress( Keys.Right, cursor.PlayerIndex, out playerIndex ) )
					cursor.Move( Cursor.DirectionEnum.Right, player.Tiles, false );
			}
		}

		public void MoveToValidTile( Tile[ , ] tiles )
		{
			foreach ( Cursor cursor in this ) cursor.MoveToValidTile( tiles );
		}

		/// <summary>
		/// Puts every cursor, with nothing selected, on the start tile of a new grid; maxColRow
		/// holds the last column and row.
		/// </summary>
		public void Reset( Tile startTile, Vector2 maxColRow )
		{
			foreach ( Cursor cursor in this )
			{
				cursor.First = null;
				cursor.Second = null;
				cursor.Col = 0;
				cursor.Row = (int)maxColRow.Y;
				cursor.Tile = startTile;
			}
		}

		/// <summary>
		/// The cursors whose cell is the tile's cell.
		/// </summary>
		public CursorManager CursorsOnTile( Tile tile )
		{
			CursorManager cursors = new CursorManager( graphicsDevice, playerNumber );
			foreach ( Cursor cursor in this )
			{
				if ( cursor.Col == tile.Col && cursor.Row == tile.Row ) cursors.Add( cursor );
			}
			return cursors;
		}

		/// <summary>
		/// The cursors whose tile overlaps the rectangle.
		/// </summary>
		public CursorManager Intersects( Rectangle rect )
		{
			CursorManager cursors = new CursorManager( graphicsDevice, playerNumber );
			foreach ( Cursor cursor in this )
			{
				if ( cursor.ToRemove || cursor.Tile == null ) continue;
				Rectangle bounds = new Rectangle( (int)cursor.Tile.Position.X, (int)cursor.Tile.Position.Y,
					SpriteManager.TILE_WIDTH, SpriteManager.TILE_HEIGHT );
				if ( bounds.Intersects( rect ) ) cursors.Add( cursor );
			}
			return cursors;
		}

		/// <summary>
		/// Whether a cursor holds the tile as its First or Second selection.
		/// </summary>
		public bool IsSelected( Tile tile )
		{
			foreach ( Cursor cursor in this )
			{
				if ( cursor.First == tile || cursor.Second == tile ) return true;
			}
			return false;
		}

		#endregion

		#region Update and Draw

		/// <summary>
		/// Drops conceded cursors and keeps each cursor's Tile on the tile in its cell.
		/// </summary>
		public void Update( GameTime gameTime, Tile[ , ] tiles )
		{
			// Walks backwards so RemoveAt does not shift the cursors still to visit.
			for ( int i = this.Count - 1; i >= 0; i-- )
			{
				Cursor cursor = this[ i ];
				if ( cursor == null || cursor.ToRemove )
				{
					RemoveAt( i );
					continue;
				}

				cursor.Update( gameTime );
				if ( tiles[ cursor.Col, cursor.Row ] != null ) cursor.Tile = tiles[ cursor.Col, cursor.Row ];
			}
		}

		/// <summary>
		/// Draws the selected tiles, which Player.Draw leaves out, on top of the board, then the
		/// cursors, faded while tiles move.
		/// </summary>
		public void Draw( SpriteBatch spriteBatch, Viewport viewport, bool tilesMoving, bool isTutorial )
		{
			foreach ( Cursor cursor in this )
			{
				if ( cursor.First != null ) cursor.First.Draw( spriteBatch );
				if ( cursor.Second != null ) cursor.Second.Draw( spriteBatch );
			}
			foreach ( Cursor cursor in this ) cursor.Draw( spriteBatch, tilesMoving ? 0.5F : 1.0F );
		}

		#endregion
	}
}
