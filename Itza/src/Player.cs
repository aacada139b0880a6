using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using ItzaData;
using Sybetra.Interface;

namespace Itza
{
	/// <summary>
	/// Owns one player's grid of gem tiles, the cursors that act on it and its points; several
	/// players can share one Board, and the static Tile and PowerUp events are filtered by ID so
	/// each player reacts only to its own tiles.
	/// </summary>
	public class Player : IDisposable
	{
		// Classes, Structs and Enums
		public class RainModeValues
		{
			public bool DoFallMode;
			public bool FallStarted;
			public int FallTilesRemaining;
			public TimerValues FallStart;
			public TimerValues FallRate;
			public TimerValues NextEffect;
			public TimerValues Thunder;
			public ProjectMercury.ParticleEffect Effect;
			public RainModeValues( int playerNumber ) { Effect = SpriteManager.Effects[ playerNumber ][ 5 ]; }
			public void Reset( ItzaData.Level level ) {
				// When the level has no fall tiles, every value keeps its default,
				// FallTilesRemaining stays 0 and IsInRainMode stays false.
				if ( level.FallTiles > 0 ) {
					FallStarted = false;
					FallTilesRemaining = level.FallTiles;
					FallStart.Timer = 0F;
					FallStart.Interval = level.FallStart;
					FallRate.Timer = 0F;
					FallRate.Interval = level.FallRate;
					NextEffect.Timer = 0F;
					// NextEffect counts milliseconds, because Update adds TotalMilliseconds to it;
					// FallStart, FallRate and Thunder count seconds.
					NextEffect.Interval = 50F;
					Thunder.Timer = 0F;
					// Thunder is timed no more often than every 10 seconds. For example, a
					// FallRate of 4 gives a Thunder interval of 10, and a FallRate of 15 gives 15.
					Thunder.Interval = level.FallRate < 10F ? 10F : level.FallRate;
				}
			}
		}
		private struct ComboColumnCell
		{
			public int column;
			public int type;
			public ComboColumnCell(int column, int type) { this.column = column; this.type = type; }
			/// <summary>
			/// -1 marks an empty cell. The default struct value (0, 0) counts as having a value, so
			/// Reset must run before a cell is relied on.
			/// </summary>
			public bool HasValue { get { return (column > -1 && type > -1); } }
			public void Reset() { this.column = this.type = -1; }
		}
		private struct ComboColumns
		{
			public ComboColumnCell first, second;
			public bool HasValue { get { return first.HasValue && second.HasValue; } }
			public void Set( Tile first, Tile second ) {
				this.Reset();
				if ( first != null ) this.first = new ComboColumnCell( first.Col, first.Type );
				if ( second != null ) this.second = new ComboColumnCell( second.Col, second.Type );
			}
			/// <summary>
			/// A Vector2 that is already listed, or a column that is already listed, is skipped, so
			/// adding the same tile twice does not double the combo count or points.
			/// </summary>
			public void Add( Tile tile, ref List<Vector2> posList, ref List<int> centerList ) {
				Vector2 vec = new Vector2( tile.Position.X, tile.Center.Y );
				if ( !posList.Contains( vec ) ) posList.Add( vec );
				if ( !centerList.Contains( tile.Col ) ) centerList.Add( tile.Col );
			}
			public void Reset() { first.Reset(); second.Reset(); }
		}
		private struct ShiftColumn
		{
			public int Col;
			public bool IncrementPowerBar;
			public ShiftColumn( int col, bool incrementPowerBar ) { Col = col; IncrementPowerBar = incrementPowerBar; }
		}
		class ShiftColumns : List<ShiftColumn>
		{
			/// <summary>
			/// Matches on column only, ignoring IncrementPowerBar.
			/// </summary>
			public bool Contains( int col ) {
				bool contains = false;
				foreach ( ShiftColumn shiftCol in this ) {
					if ( shiftCol.Col == col ) { contains = true; break; }
				}
				return contains;
			}
		}

		// Variables
		private string id;
		private int number;
		private Board board;
		private ItzaData.Level level;								// Level being currently played
		private Profile profile;									// Player profile (gamertag etc.)
		private Viewport viewport;
		private LevelStartScreen levelStart;						// Stage number before level begins
		private LevelCompleteScreen levelComplete;					// Stage score at end of each level
		private PlayerStatusEnum status;							// Values indicate game is still playing or complete
		private Points points;
		private Tile[ , ] tiles;									// Array storing jewel tiles
		private Vector2[ , ] tilePositions;
		private CursorManager cursors;
		private TextAnimationManager textAnimation;					// Level text animation management
		private bool tilesMoving;									// Flag indicates if tiles are still moving
		private bool tilesExploding;
		private bool conceded;
		private bool isClearing;
		private bool isCreatingTiles;
		private Vector2 startPos;
		private ComboColumns comboColumns;
		private ShiftColumns shiftColumns;
		private RainModeValues rainMode;
		private Tutorial tutorial;

		// Properties
		public string ID { get { return this.id; } }
		public int Number { get { return this.number; } }
		public Profile Profile { get { return this.profile; } }		// Profile for the player
		/// <summary>
		/// Returns the other player when at least two players are on the board, and the player
		/// itself when playing alone.
		/// </summary>
		public Player Opponent {									// Opponent profile for the player
			get {
				if ( board.Players.Count > 1 ) {
					if ( profile.PlayerIndex == board.Players[ 0 ].Profile.PlayerIndex )
						return board.Players[ 1 ];
					return board.Players[ 0 ];
				}
				return this;
			}
		}
		public CursorManager Cursors { get { return this.cursors; } }
		public Points Points { get { return this.points; } }
		public Tile[ , ] Tiles { get { return this.tiles; } }
		public Vector2[ , ] TilePositions { get { return this.tilePositions; } }
		public TextAnimationManager TextAnimationManager { get { return this.textAnimation; } }
		public bool HasConceded { get { return ( conceded || points.Lives == 0 ); } }
		public Viewport Viewport {
			get { return this.viewport; }
			set {
				this.viewport = value;
				if ( profile != null ) profile.Viewport = viewport;
				if ( points != null ) points.Viewport = viewport;
				// The rain effect's first emitter is assumed to be a LineEmitter; its length
				// tracks the viewport width so the rain spans the whole board.
				if ( RainMode.Effect != null ) {
					((ProjectMercury.Emitters.LineEmitter)RainMode.Effect[ 0 ]).Length = viewport.Width;
				}
			}
		}
		public LevelStartScreen LevelStart { get { return this.levelStart; } }
		public LevelCompleteScreen LevelComplete { get { return this.levelComplete; } }
		/// <summary>
		/// A column is in play while its bottom-row cell holds a tile, because DoShiftDown always
		/// packs tiles toward the bottom row.
		/// </summary>
		public int RemainingCols {									// Gets the number of columns in play
			get {
				int cols = 0;
				for ( int i = 0; i <= MaxCols; i++ ) {
					if ( tiles[ i, MaxRows ] != null ) cols++;
				}
				return cols;
			}
		}
		public int UniqueTiles {									// Returns the number of gem types for the level
			get {
				if ( board == null ) return 0;
				if ( level == null ) return 0;
				return level.UniqueTiles[ (byte)board.Difficulty ];
			}
		}
		/// <summary>
		/// Reports Playing while anything is still animating or being built, so a won or lost
		/// result only shows once the board has settled. RealStatus gives the raw value.
		/// </summary>
		public PlayerStatusEnum Status {							// Status of the tiles in play
			get {
				if ( tilesMoving || tilesExploding || textAnimation.Count > 0 ||
					points.IsIncrementing || points.IsMoving || isCreatingTiles || isClearing )
					return PlayerStatusEnum.Playing;
				return this.status;
			}
		}
		public PlayerStatusEnum RealStatus { get { return this.status; } }
		public bool IsWaitingToFinish {								// Gets whether the board is waiting for animations to complete...
			get {
				int activeParticles = SpriteManager.Effects[ number ][ (int)Sprite.StarExplosion ].ActiveParticlesCount;
				return ( Status != PlayerStatusEnum.Playing && activeParticles > 0 );
			}
		}
		public bool IsInRainMode {
			// The single & is a non-short-circuit logical AND. The result is the same as with &&,
			// because all the operands are plain bools with no side effects.
			get { return ( rainMode.DoFallMode && status == PlayerStatusEnum.Playing & rainMode.FallTilesRemaining > 0 ); }
		}
		public RainModeValues RainMode { get { return this.rainMode; } set { this.rainMode = value; } }
		public ItzaData.Level Level { get { return this.level; } }
		public Board Board { get { return this.board; } }
		private int MaxCols { get { return level.Cols - 1; } }
		private int MaxRows { get { return level.Rows - 1; } }
		private bool ShiftingColumns { get { return shiftColumns.Count > 0; } }

		// Is tiles moving
		public bool IsTilesMoving { get { return this.tilesMoving; } }
			
		// Constructor
		public Player( Board Board, Profile Profile ) {
			// The ID joins the gamertag, two random numbers and the player index. Event handlers
			// compare it with e.PlayerID, so it must be unique among the players on the board.
			this.id = Profile.Gamertag + HelperFunctions.Random.Next( 0, Environment.TickCount ) +
				HelperFunctions.Random.Next( 0, Environment.TickCount ) + Profile.PlayerIndex.ToString();
			// The player number is the count of players already on the board, so a Player must be
			// built before it is added to Board.Players. It indexes the per-player effect arrays
			// in SpriteManager.
			this.number = Board.Players.Count;
			this.board = Board;
			this.profile = Profile;
			this.points = new Points( this, Points.ACTIONS_MAX, Points.ACTIONS_MAX );							// Start with 9 swaps and shifts
			this.levelStart = new LevelStartScreen( this );
			this.levelComplete = new LevelCompleteScreen( this );
			this.textAnimation = new TextAnimationManager();
			this.tilesMoving = true;
			this.tilesExploding = false;
			this.isClearing = false;
			this.status = PlayerStatusEnum.Playing;
			this.conceded = false;
			this.isCreatingTiles = true;
			this.RainMode = new RainModeValues( number );
			this.tutorial = null;
			this.cursors = new CursorManager( board.Screen.ScreenManager.GraphicsDevice, number );
			this.cursors.Add( new Cursor( this ) );
			// These are static events, so every Player subscribes to them. Dispose must
			// unsubscribe, or a disposed player stays referenced and keeps receiving events.
			Tile.Arrived += new EventHandler<TileEventArgs>( Tile_Arrived );
			Tile.Exploded += new EventHandler<TileEventArgs>( Tile_Exploded );
			PowerUp.Created += new EventHandler<PowerUpEventArgs>( PowerUp_Created );
			PowerUp.Arrived += new EventHandler<PowerUpEventArgs>( PowerUp_Arrived );
		}

		// Destructor
		~Player() { Dispose( false ); }

		/// <summary> How we tell the garbage collector to get rid of this
		/// object and free up resources.  Gets called by the screen
		/// manager, and the destructor if we aren't disposed. </summary>
		public void Dispose() {
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary> When disposing is true, we're getting disposed by someone (the
		/// screen manager), which is normal.  When disposing is false, we're getting
		/// put in the object queue to be disposed later on (runtime). </summary>
		/// <param name="disposing">Dispose by someone (true) or someone forgot (false).</param>
		protected virtual void Dispose( bool disposing ) {
			if ( disposing ) {
				// Unregister event handlers
				Tile.Arrived -= new EventHandler<TileEventArgs>( Tile_Arrived );
				Tile.Exploded -= new EventHandler<TileEventArgs>( Tile_Exploded );
				PowerUp.Created -= new EventHandler<PowerUpEventArgs>( PowerUp_Created );
				PowerUp.Arrived -= new EventHandler<PowerUpEventArgs>( PowerUp_Arrived );

				// Now we can dispose locally
				if ( points != null ) {
					points.Dispose();
					points = null;
				}
				if ( textAnimation != null ) {
					textAnimation.Clear();
					textAnimation = null;
				}
				if ( shiftColumns != null ) {
					shiftColumns.Clear();
					shiftColumns = null;
				}
				if ( RainMode.Effect != null ) {
					RainMode.Effect.Terminate();
					// RainMode is set to null here, so the Viewport setter and Update must not be
					// called after Dispose.
					RainMode = null;
				}
				board = null;
				cursors = null;
				level = null;
				profile = null;
				levelStart = null;
				levelComplete = null;
				tiles = null;
				tilePositions = null;
			}
		}

		// Give the player a chance to handle input handles touch/windows gestures, keyboard input and gamepad input
		public void HandleInput( InputState input ) {
			cursors.HandleInput( this, input );

			// Look for any cursor keyboard activity
			PlayerIndex playerIndex;
			foreach ( Cursor cursor in cursors ) {
				if ( cursor == null ) continue;
				if ( cursor.ToRemove ) continue;
				if ( cursor.ToSkip ) continue;

				// Move Cursor
				if ( input.IsNewButtonPress( Buttons.DPadLeft, cursor.PlayerIndex, out playerIndex ) ) cursor.Move( Cursor.DirectionEnum.Left, tiles, false );
				else if ( input.IsNewButtonPress( Buttons.DPadRight, cursor.PlayerIndex, out playerIndex ) ) cursor.Move( Cursor.DirectionEnum.Right, tiles, false );
				else {
					// Check if we need to pan the cursor - helps due to the hover/focus issue on Windows Phone
					GamePadState state = input.CurrentGamePadStates[ (int)cursor.PlayerIndex ];
					// A dead zone of ±0.1 on the left stick stops small stick drift from moving
					// the cursor.
					if ( state.ThumbSticks.Left.X < -0.1f ) cursor.Move( Cursor.DirectionEnum.Left, tiles, true );
					else if ( state.ThumbSticks.Left.X > 0.1f ) cursor.Move( Cursor.DirectionEnum.Right, tiles, true );
				}

				// Swap tiles
				if ( input.IsNewKeyPress( Keys.S, cursor.PlayerIndex, out playerIndex )
					|| input.IsNewButtonPress( Buttons.Y, cursor.PlayerIndex, out playerIndex ) )
					SwapTiles( cursor, true );
				if ( input.IsNewKeyPress( Keys.D, cursor.PlayerIndex, out playerIndex )
					|| input.IsNewButtonPress( Buttons.X, cursor.PlayerIndex, out playerIndex ) )
					SwapTiles( cursor, false );

				// Deselect tiles
				if ( input.IsNewKeyPress( Keys.Back, cursor.PlayerIndex, out playerIndex )
					|| input.IsNewButtonPress( Buttons.B, cursor.PlayerIndex, out playerIndex ) ) {
					Instance.PlaySound( AudioEffects.Cancel );
					ClearSelections( cursor );
				}
				// Undo selection
				if ( input.IsNewKeyPress( Keys.Enter, cursor.PlayerIndex, out playerIndex )
					|| input.IsNewButtonPress( Buttons.A, cursor.PlayerIndex, out playerIndex ) )
					SelectUndo( cursor );
				// Concede
				if ( input.IsNewKeyPress( Keys.C, cursor.PlayerIndex, out playerIndex )
					|| input.IsNewButtonPress( Buttons.Start, cursor.PlayerIndex, out playerIndex ) ) {
					// Only the cursor that belongs to the profile owner concedes the whole board;
					// any other cursor concedes on its own.
					if ( cursor.PlayerIndex == profile.PlayerIndex )
						Concede();
					else cursor.Concede();
				}
			}
		}

		// Manually concede the game
		public void Concede() {
			if ( conceded ) return;
			if ( levelStart.IsVisible || levelComplete.IsVisible ) return;
			// Status is Playing while anything is animating, so the Lost check reads the settled
			// result only.
			if ( Status == PlayerStatusEnum.Lost || isClearing ) return;
			conceded = true;
			CheckRemainingTiles();
		}

		// Create a tile
		public Tile CreateTile( int rndTileType, int col, int row ) { return CreateTile( rndTileType, col, row, false ); }
		public Tile CreateTile( int rndTileType, int col, int row, bool fallMode ) {
			// The type is zero-based and stored one-based: the Type - 1 indexing in CanRemoveTiles
			// relies on this offset.
			Tile tile = new Tile( this, col, row, rndTileType + 1 );
			// Only the two bottom rows are shown; tiles above them stay hidden until they are
			// shifted down.
			tile.IsHidden = ( row >= level.Rows - 2 ? false : true );
			tile.Position = tilePositions[ col, row ];
			// The tile starts above the screen, higher for each column further right. For example,
			// column 2 starts at y = -480 and column 0 at y = 0, so the columns arrive one after
			// another.
			tile.Move( new Vector2( tile.Position.X, -( SpriteManager.TILE_HEIGHT * col * 4 ) ), tile.Position, 0.65F );
			// TilesRemoved goes down for each created tile and up for each explosion, so it tracks
			// the net count.
			points.TilesRemoved--;
			return tile;
		}

		// Create the grid of tiles
		public void CreateTiles( ItzaData.Level Level, bool Random ) {
			this.level = Level;
			CreateTilesStart();
		}

		// Update tile and cursor positions in the event the screen size changes in, out or on into a snapped state (i.e. Windows 8/Phone)
		public void SwapViewport() {
			ClearSelections();
			// Each tile is 64 by 60 with a 3-pixel gap, giving a 67 by 63 pitch. The grid is
			// centred horizontally and sits 10 pixels above the bottom of the viewport.
			int width = level.Cols * SpriteManager.TILE_WIDTH, height = level.Rows * SpriteManager.TILE_HEIGHT;
			startPos = new Vector2( viewport.X + ( viewport.Width - width - ( ( level.Cols - 1 ) * SpriteManager.TILE_SPACER_X ) ) / 2,
				viewport.Y + ( viewport.Height - height - ( ( level.Rows - 1 ) * SpriteManager.TILE_SPACER_Y ) - 10 ) );
			for ( int row = 0; row < Level.Rows; row++ ) {
				for ( int col = 0; col < Level.Cols; col++ ) {
					tilePositions[ col, row ] = new Vector2( startPos.X + ( col * 67 ), startPos.Y + ( row * 63 ) );
					Tile tile = tiles[ col, row ];
					if ( tile != null ) {
						Vector2 oldPos = tile.Position;
						tile.Position = tilePositions[ col, row ];
						tile.Move( oldPos, tile.Position, 0.65F );
					}
				}
			}
			cursors.MoveToValidTile( tiles );
			SpriteManager.Effects[ this.number ][ (int)Sprite.SparkleBlue ].Terminate();
		}

		// Returns whether the bottom rows have 2 of the same tile type for clearing
		public bool CanRemoveTiles( int secondRow ) {
			bool canRemove = false;
			int[] uniques = new int[ UniqueTiles ];
			for ( int i = 0; i < UniqueTiles; i++ ) uniques[ i ] = 0;	// Initially set all columns to empty
			for ( int row = MaxRows; row >= MaxRows - secondRow; row-- ) {
				for ( int col = 0; col <= MaxCols; col++ ) {
					Tile tile = tiles[ col, row ];
					if ( tile != null ) uniques[ tile.Type - 1 ]++;
				}
			}
			for ( int i = 0; i < UniqueTiles; i++ ) {
				if ( uniques[ i ] >= 2 ) {
					canRemove = true;
					break;
				}
			}
			return canRemove;
		}

		public void ShiftDown( int col, bool incrementPowerBar ) {
			bool contains = false;
			foreach ( ShiftColumn shiftCol in shiftColumns ) {
				if ( shiftCol.Col == col ) { contains = true; break; }
			}
			// A column that is already queued is not added again, so a column is shifted at most
			// once per queue, and the IncrementPowerBar flag from the first request is kept.
			if ( !contains ) shiftColumns.Add( new ShiftColumn( col, incrementPowerBar ) );
		}

		// Event handler for the animation stops on the tiles
		private void Tile_Arrived( Object Sender, TileEventArgs e ) {
			if ( Sender == null ) return;
			if ( e.PlayerID != this.ID ) return;
			if ( status == PlayerStatusEnum.Lost ) return;
			Tile tile = (Tile)Sender;
			points.PowerBar.Timers.Remove( tile );
			// The collide sound plays when a tile lands on the bottom row or a rain tile lands.
			// FromRainMode is cleared so the sound only plays once for each falling tile.
			if ( tile.Row == MaxRows || tile.FromRainMode ) {
				if ( tile.FromRainMode ) tile.FromRainMode = false;
				Instance.PlaySound( AudioEffects.Collide );
			}
		}

		// Event handler for the tile exploding
		private void Tile_Exploded( Object Sender, TileEventArgs e ) {
			if ( Sender == null ) return;
			if ( e.PlayerID != this.ID ) return;
			Tile tile = null;
			Cursor cursor = null;
			RumbleValues values;
			bool doExplosionRumble = false;
			// The cast and the event args are read inside the try block. If any of it fails, a
			// default rumble is used and tile stays null, so the rest of the handler is skipped.
			try {
				tile = (Tile)Sender;
				values = tile.RumbleValues;
				cursor = e.Cursor;
				doExplosionRumble = e.DoExplosionRumble;
			}
			catch {
				values = new RumbleValues( 0.25F, 0.1F, 250 );
				cursor = null;
				tile = null;
				doExplosionRumble = false;
			}
			if ( tile != null ) {
				// Up the score
				CursorManager cursors = null;
				bool explode = true;
				if ( !isClearing ) {
					if ( status == PlayerStatusEnum.Playing ) {
						points.TilesRemoved++;
						points.Increment( tile.Points );
					}
					if ( tile.Row == MaxRows )	// Capture any cursors on the selected tile
						cursors = this.cursors.CursorsOnTile( tile );
				}
				else {
					points.TilesRemoved++;
					// While clearing, TilesRemoved has just been incremented, so only every other
					// tile plays an explosion rumble and sound.
					explode = ( points.TilesRemaining % 2 == 0 );	// For clearing tiles
				}

				// Rumble
				if ( explode ) {
					if ( doExplosionRumble ) {
						try {
							if ( Options.Settings.Vibrations && cursor != null ) cursor.Rumble( values );
							Instance.PlaySound( AudioEffects.Explode );
						}
						catch ( Exception ) { }
					}
				}

				// Remove the exploded tile
				try {
					tiles[ tile.Col, tile.Row ] = null;
					// The cursors only move when the tile above the exploded one is also empty. A
					// tile in row 0 makes Row - 1 negative, and the catch below swallows that
					// index error.
					if ( !isClearing && cursors != null && cursors.Count > 0 && tiles[ tile.Col, tile.Row - 1 ] == null )
						cursors.MoveToValidTile( tiles );
				}
				catch ( Exception ) { }
			}
		}

		// Event handler for a power up being created
		private void PowerUp_Created( Object Sender, PowerUpEventArgs e ) {
			if ( Sender == null ) return;
			if ( e.PlayerID != this.ID ) return;
			if ( status == PlayerStatusEnum.Lost ) return;
			List<Tile> validTiles = new List<Tile>();
			Tile tile;
			for ( int col = 0; col <= MaxCols; col++ ) {
				tile = tiles[ col, MaxRows ];
				if ( tile != null ) validTiles.Add( tile );
			}
			if ( validTiles.Count > 0 ) {
				// The power-up goes to a random tile in the bottom row. If the bottom row is
				// empty, the power-up is dropped from the power bar.
				int rnd = HelperFunctions.Random.Next( 0, validTiles.Count );
				tile = validTiles[ rnd ];
				Vector2 source = points.PowerBar.Medal.Position;
				Vector2 target = new Vector2( tile.Center.X, tile.Center.Y );
				e.PowerUp.Player = this;
				e.PowerUp.Move( source, target );
				for ( int i = 0; i < (int)MaxActiveParticles.StarExplosion; i++ )
					SpriteManager.PowerUps[ (int)PowerUpEnum.SingleClear ].Trigger( points.PowerBar.Medal.Position );
			}
			else points.PowerBar.PowerUps.Remove( e.PowerUp );
		}

		// Event handler for a power up reaching its destination
		private void PowerUp_Arrived( Object Sender, PowerUpEventArgs e ) {
			if ( Sender == null ) return;
			if ( e.PlayerID != this.ID ) return;
			if ( status == PlayerStatusEnum.Lost ) return;
			// The power-up acts on the first cursor it overlaps. If no cursor overlaps it, only
			// the denied sound plays.
			CursorManager cursors = this.cursors.Intersects( e.PowerUp.BoundingRect );
			if ( cursors.Count == 0 ) {
				// Sound here!
				Instance.PlaySound( AudioEffects.Denied );
				return;
			}
			e.PowerUp.DoAction( cursors[ 0 ] );
			cursors.MoveToValidTile( tiles );
		}

		// Progressively create the start of the level
		private void CreateTilesStart() {
			this.isCreatingTiles = true;
			if ( Options.Settings.ShowTutorial && Instance.GameMode == GameMode.SinglePlayer && level.Number == 1 )
				tutorial = new Tutorial( this );
			else tutorial = null;
			int width = Level.Cols * SpriteManager.TILE_WIDTH, height = Level.Rows * SpriteManager.TILE_HEIGHT;
			this.startPos = new Vector2( viewport.X + ( viewport.Width - width - ( ( Level.Cols - 1 ) * SpriteManager.TILE_SPACER_X ) ) / 2,
				viewport.Y + ( viewport.Height - height - ( ( Level.Rows - 1 ) * SpriteManager.TILE_SPACER_Y ) - 10 ) );
			int totalCount = Level.Cols * Level.Rows;
			List<int> tilesRemaining = new List<int>( totalCount );

			// Get a random distribution of gems for the level
			if ( tutorial == null ) {
				// Each gem type gets an even count so that every tile can be paired. For example,
				// 40 cells and 4 types give 10 per type. The first three types each get an even
				// count of about 8 to 10, and the last type gets whatever is left, so the total is
				// always exactly 40.
				int totalPerGemInit = totalCount / UniqueTiles;	// Get initial number of gems per gem type
				if ( totalPerGemInit % 2 != 0 ) totalPerGemInit++;	// Make to even number
				int totalRemaining = 0;
				for ( int unique = 1; unique < UniqueTiles; unique++ ) {
					int min = totalPerGemInit - HelperFunctions.Random.Next( 1, 4 );
					if ( min < 1 ) min = 1;
					int totalPerGem = HelperFunctions.Random.Next( min, totalPerGemInit + 1 );	// random number of gems for the level
					if ( totalPerGem % 2 != 0 ) totalPerGem++;	// Make to even number
					tilesRemaining.Add( totalPerGem );
					totalRemaining += totalPerGem;
				}
				// The remainder can be odd or zero, and it can be negative when the earlier types
				// have taken more than the total.
				tilesRemaining.Add( totalCount - totalRemaining ); // Add total gems to the last tile type
			}
			this.tiles = new Tile[ Level.Cols, Level.Rows ];
			this.tilePositions = new Vector2[ Level.Cols, Level.Rows ];
			
			// Create our tiles
			for ( int row = 0; row < Level.Rows; row++ ) {
				for ( int col = 0; col < Level.Cols; col++ ) {
					// Work out a random gem type to the assign to the tile
					int rndTileType;
					if ( tutorial == null ) {
						rndTileType = HelperFunctions.Random.Next( 0, UniqueTiles );	// determine random icon for the column
						// Keeps picking random types until it finds one with stock left. This
						// relies on the counts adding up exactly to the number of cells.
						while ( tilesRemaining[ rndTileType ] == 0 )
							rndTileType = HelperFunctions.Random.Next( 0, UniqueTiles );	// determine random icon for the column
						tilesRemaining[ rndTileType ]--;
					}
					else rndTileType = tutorial.Tiles[ col, row ];

					// Create the tile and store its position and gem type
					tilePositions[ col, row ] = new Vector2( startPos.X + ( col * 67 ), startPos.Y + ( row * 63 ) );
					Tile tile = CreateTile( rndTileType, col, row );
					tiles[ col, row ] = tile;
				}
			}

			// continue set up of the level...
			cursors.Reset( tiles[ 0, MaxRows ], new Vector2( MaxCols, MaxRows ) );
			points.Reset( this.level );
			this.status = PlayerStatusEnum.Playing;
			RainMode = new RainModeValues( number );
			if ( Instance.GameMode == GameMode.SinglePlayer )
				RainMode.DoFallMode = Options.Settings.SinglePlayerRainMode;
			else RainMode.DoFallMode = true;	// Always do Multiplayer rain mode
			RainMode.Reset( this.level );
			shiftColumns = new ShiftColumns();
			comboColumns.Reset();
			this.tilesMoving = false;
			this.tilesExploding = false;
			this.isClearing = false;

			// Show the level text
			textAnimation.Add( new TextAnimation( TextEffectsEnum.LevelStart, "Level " + level.Stage, Vector2.Zero, viewport ) );
			SpriteManager.Effects[ number ][ (int)Sprite.SparkleBlue ].Terminate();
			if ( tutorial != null ) tutorial.Start();
			// Clearing this flag last lets Update run only once the whole grid and all state have
			// been built.
			this.isCreatingTiles = false;
		}

		// Shift the remaining tiles of a column down to the bottom rows
		private void DoShiftDown( ShiftColumn shiftColumn ) {
			ClearSelections();
			int col = shiftColumn.Col;
			bool incrementPowerBar = shiftColumn.IncrementPowerBar;
			List<Tile> colTiles = new List<Tile>();
			for ( int row = MaxRows; row >= 0; row-- ) {
				if ( tiles[ col, row ] != null ) {
					// Copies are taken before the column is blanked, so the positions below still
					// hold the old screen locations to animate from.
					colTiles.Add( new Tile(tiles[col, row], tilePositions[col, row]) );
				}
			}
			if ( colTiles.Count == 0 ) return;	// nothing to move
			for ( int row = 0; row <= MaxRows; row++ ) tiles[ col, row ] = null;	// blank out column
			for ( int i = 0; i < colTiles.Count; i++ ) {
				// Tiles are packed from the bottom upward, keeping their order, so every gap in
				// the column is closed.
				int row = MaxRows - i;
				Vector2 oldPos = colTiles[ i ].Position;	// get old tile vector
				tiles[ col, row ] = new Tile( colTiles[ i ], col, row, tilePositions[ col, row ] );
				tiles[ col, row ].Move( oldPos, tilePositions[ col, row ], 1.35F );
			}
			if ( tiles[ col, MaxRows ] != null ) tiles[ col, MaxRows ].IsHidden = false;
			if ( tiles[ col, MaxRows - 1 ] != null ) {
				tiles[ col, MaxRows - 1 ].IsHidden = false;
				// The tile that has just moved into the second row becomes visible and fades in.
				tiles[ col, MaxRows - 1 ].IsFading = true;
			}
			SpriteManager.Effects[ number ][ (int)Sprite.SparkleBlue ].Terminate();
			if ( incrementPowerBar )
				points.PowerBar.Current++;
		}

		// Clear tiles, either by going to the board, or exiting
		private void ClearTiles() {
			isClearing = true;
			ClearSelections();
			// Stop sparkles
			SpriteManager.Effects[ number ][ (int)Sprite.SparkleBlue ].Terminate();
			// Explode tiles
			float addon = 0.0F;
			for ( int col = 0; col <= MaxCols; col++ ) {
				for ( int row = 0; row <= MaxRows; row++ ) {
					Tile tile = tiles[ col, row ];
					if ( tile != null ) {
						// The two bottom rows explode one after another, each 75 ms later than the
						// one before; the hidden rows above move off the viewport instead.
						if ( row >= MaxRows - 1 ) {
							addon += 75F;
							tile.Explode( addon, new RumbleValues( 0.25F, 0.0F, 75 ), cursors[ 0 ], true, true );
						}
						else tile.Move( viewport, tile.Position );
					}
				}
			}
		}

		// Add the extra fall tiles to the top of the board every so often
		private void AddFallTiles( bool doThunder ) {
			if ( rainMode.FallTilesRemaining == 0 ) return;// Out of fall tiles (0)...
			List<int> cols = new List<int>();
			for ( int i = 0; i <= MaxCols; i++ ) {
				// Only columns with an empty top cell that are not waiting to shift can take a
				// rain tile.
				if ( tiles[ i, 0 ] == null && !shiftColumns.Contains( i ) ) cols.Add( i );
			}
			// Rain tiles always come as a same-type pair, so that they can be cleared. With fewer
			// than two free columns none are added.
			if ( cols.Count < 2 ) return;	// Out of available columns... return
			int rndTileType = HelperFunctions.Random.Next( 0, UniqueTiles );	// determine random icon for the column
			for ( int i = 0; i < 2; i++ ) {
				int index = HelperFunctions.Random.Next( 0, cols.Count );
				int col = cols[ index ];
				int fallRow = 0;
				// The tile is placed in the lowest empty cell, scanning up from the bottom, and
				// falls into place from above.
				for ( int row = MaxRows; row >= 0; row-- ) {
					if ( tiles[ col, row ] == null ) {
						fallRow = row;
						break;
					}
				}
				Tile tile = CreateTile( rndTileType, col, fallRow, true );
				tile.FromRainMode = true;
				tiles[ col, fallRow ] = tile;
				cols.RemoveAt( index );
				rainMode.FallTilesRemaining--;
			}
			if ( rainMode.FallTilesRemaining == 0 && RainMode.Effect != null && RainMode.Effect.ActiveParticlesCount > 0 )
				RainMode.Effect.Terminate();
			if ( doThunder ) Instance.PlaySound( AudioEffects.Thunder );
		}

		// Check for status of level completion and set the outcome to won or lost
		private void CheckRemainingTiles() {
			// The checks run from the best outcome to the worst: no columns left is a win, one
			// column left is a loss, no pairs in the bottom two rows is a loss, and no pair in the
			// bottom row with no swaps left is a loss. Running out of time always loses.
			if ( !conceded ) {
				if ( status != PlayerStatusEnum.Playing ) return;
				int cols = RemainingCols;
				if ( cols == 0 ) {			// done, player completed the level
					status = PlayerStatusEnum.Won;
				}
				else if ( cols == 1 ) {		// game over (player lost) as only have 1 col left
					status = PlayerStatusEnum.Lost;
				}
				else {
					if ( !CanRemoveTiles( 1 ) ) {		// done, game over, not a great deal we could do
						status = PlayerStatusEnum.Lost;
					}
					else if ( !CanRemoveTiles( 0 ) && points.MaxSwaps == 0 ) {
						status = PlayerStatusEnum.Lost;	// done, game over, can't swap columns any more
					}
				}
				if ( points.Timer <= 0.0F ) status = PlayerStatusEnum.Lost;
			}
			else status = PlayerStatusEnum.Lost;
			if ( status != PlayerStatusEnum.Playing ) {
				if ( status == PlayerStatusEnum.Lost ) {
					points.Subtract();
					ClearTiles();
					// Lives never go below zero, and HasConceded is true once they reach zero.
					if ( points.Lives > 0 ) points.Lives--;
				}
				else { points.Add(); points.Hide(); }
				points.StopIncrementing( !isClearing );
				SetLevelText();	// Add text to the level start - either Game Over or Complete
			}
		}

		// Deselect all selections for each cursor
		private void ClearSelections() {
			foreach ( Cursor cursor in cursors ) ClearSelections( cursor );
		}

		// Deselect all selections for a cursor
		private void ClearSelections( Cursor cursor ) {
			if ( cursor.First != null ) {
				if ( tutorial != null ) {
					// If the first selected tile is the required tile for the tutorial, return and don't deselect
					if ( cursor.First == tutorial.RequiredTile || cursor.First == tutorial.FirstTile ) return;
				}
				// The grid can hold a newer Tile object than the cursor for the same cell, because
				// swaps and shifts build new Tile objects, so the selection is cleared on the
				// grid's tile.
				Tile tile = tiles[ cursor.First.Col, cursor.First.Row ];	// Tile is the one stored in the grid, NOT cursor.First
				if ( tile != null ) tile.Status = Tile.TileStatusEnum.Idle;	// Deselect the tile from the first cursor selection
				cursor.First = null;
			}
			cursor.Second = null;	// Clear if a second tile was selected
		}

		// Handle logic for both selecting and undoing a first and/or second selection from the current user cursor position
		private void SelectUndo( Cursor cursor ) {
			if ( tutorial != null ) {
				if ( tutorial.CurrentTask == TutorialTaskEnum.SkipTutorial ) {
					Settings settings = Options.Settings.Copy();
					settings.ShowTutorial = false;
					Options.Settings = settings.Copy();
					Options.Save( board.Screen.ScreenManager );
					tutorial = null;
					return;
				}
				if ( tutorial.CurrentTask != TutorialTaskEnum.SelectTile &&
					tutorial.CurrentTask != TutorialTaskEnum.SelectSecondTile ) return;
				Tile tile = tiles[ cursor.Col, cursor.Row ];
				// During the tutorial, only the tile the tutorial asks for can be selected, and it
				// cannot be selected twice.
				if ( tile == null || tile != tutorial.RequiredTile || tile == cursor.First ) return;
			}

			// If this is the first selection
			if ( cursor.First == null ) {
				Tile tile = tiles[ cursor.Col, cursor.Row ];
				if ( tile != null && tile.IsInPosition ) {			// not moving around the board currently
					Instance.PlaySound( AudioEffects.Select );		// Play selection sound
					tile.Status = Tile.TileStatusEnum.Selected;		// Flag selection on chosen tile
					cursor.First = tile;							// Store first tile
				}
			}
			    
			// If this is the second selection
			else {
				Tile tile = tiles[ cursor.Col, cursor.Row ];
				if ( tile != null ) {
					if ( tile.Equals( cursor.First ) ) {		//  Undo first selection
						Instance.PlaySound( AudioEffects.Cancel );
						tile.Status = Tile.TileStatusEnum.Idle;	// Clear selection on the chosen tile
						cursor.First = null;					// Clear first selection
					}
					else {
						tile.Status = Tile.TileStatusEnum.Selected;
						cursor.Second = tile;					// Store second selection
					}
				}

				// Check the gem types - do they match?
				if ( cursor.First != null && cursor.Second != null ) {
					int firstType = cursor.First.Type;
					int secondType = cursor.Second.Type;
					if ( firstType.Equals( secondType ) ) {		// gem types match
						try {
							tiles[ cursor.First.Col, cursor.First.Row ].Explode( cursor, true, true );
							tiles[ cursor.Second.Col, cursor.Second.Row ].Explode( cursor, true, false );
						}
						catch { }
						// Animate the earned points
						textAnimation.Add( new TextAnimation( TextEffectsEnum.Mouse,
							cursor.First.Points.ToString(), cursor.First, viewport ) );
						textAnimation.Add( new TextAnimation( TextEffectsEnum.Mouse,
							cursor.Second.Points.ToString(), cursor.Second, viewport ) );

						// Check for combo mode
						comboColumns.Set( tiles[ cursor.First.Col, MaxRows - 1 ], tiles[ cursor.Second.Col, MaxRows - 1 ] );

						// Shift all columns down a place on the grid
						ShiftDown( cursor.First.Col, true );
						ShiftDown( cursor.Second.Col, true );

						// Reset cursor values
						cursor.First = null; cursor.Second = null; cursor.Tile = null;
					}
					else {
						Instance.PlaySound( AudioEffects.Cancel );
						cursor.Second.Status = Tile.TileStatusEnum.Idle;
					}
				}
			}
		}

		// Show the level score text
		private void SetLevelText() {
			textAnimation.Clear();
			string text;
			if ( status == PlayerStatusEnum.Won ) text = "   Level\nComplete!";
			else text = "You Lost!";
			TextAnimation anim = new TextAnimation( TextEffectsEnum.LevelEnd, text, Vector2.Zero, viewport );
			textAnimation.Add( anim );
			if ( status == PlayerStatusEnum.Lost && !CanRemoveTiles( 0 ) && points.MaxSwaps == 0 ) {
				text = "(No swaps available)";
				anim = new TextAnimation( TextEffectsEnum.LevelNotice, text, Vector2.Zero, viewport );
				textAnimation.Add( anim );
			}

			if ( status == PlayerStatusEnum.Won ) {
				points.Streak++;
				for ( float x = anim.Source.X + 30F; x < anim.Source.X + 280F; x += 5F )
					SpriteManager.Effects[ number ][ (int)Sprite.CircleGreen ].Trigger( new Vector2( x, anim.Source.Y ) );
				Instance.PlaySound( AudioEffects.Fanfare );
			}
			else { points.Streak = 0; Instance.PlaySound( AudioEffects.GameOver ); }
		}

		// Swap up or down - returns false if the swap wasn't allowed (i.e. already 3 swaps)
		private bool SwapTiles( Cursor cursor, bool UpDown ) {
			ClearSelections();
			if ( UpDown ) {		// swap tiles cursor.Col in the bottom rows ( up and down )
				if ( tutorial != null ) {
					Tile tile = tiles[ cursor.Col, cursor.Row ];
					if ( tile == null || tile != tutorial.RequiredTile || tutorial.CurrentTask != TutorialTaskEnum.SwapTilesVertically )
						return false;
				}
				if ( this.points.MaxSwaps == 0 ) return false;
				Tile tile1 = tiles[ cursor.Col, MaxRows ], tile2 = tiles[ cursor.Col, MaxRows - 1 ];
				if ( tile1 == null || tile2 == null ) return false;
				if ( tile1.Status != Tile.TileStatusEnum.Idle || tile2.Status != Tile.TileStatusEnum.Idle ) return false;
				tiles[ cursor.Col, MaxRows ] = new Tile( tile2, cursor.Col, MaxRows, tile1.Position );
				tiles[ cursor.Col, MaxRows - 1 ] = new Tile( tile1, cursor.Col, MaxRows - 1, tile2.Position );
				tile1 = tiles[ cursor.Col, MaxRows ]; tile2 = tiles[ cursor.Col, MaxRows - 1 ];
				// A swap or shift costs the average of the two tiles' points, using integer
				// division. For example, tiles worth 25 and 30 cost -27.
				int points = ( -( ( tile1.Points + tile2.Points ) / 2 ) );
				this.points.Increment( points );
				textAnimation.Add( new TextAnimation( TextEffectsEnum.Mouse, points.ToString(), tile1, viewport ) );
				tile1.Move(); tile2.Move();
				this.points.SwapUsed();
				Instance.PlaySound( AudioEffects.Move );
			}
			else {				// shift tiles cursor.Row in the bottom row ( left and right )
				if ( tutorial != null ) {
					Tile tile = tiles[ cursor.Col, cursor.Row ];
					if ( tile == null || tile != tutorial.RequiredTile || tutorial.CurrentTask != TutorialTaskEnum.SwapTilesHorizontally )
						return false;
				}
				if ( this.points.MaxShifts == 0 ) return false;
				Tile tile1 = tiles[ cursor.Col, MaxRows ], tile2 = null;
				int index = 0;
				// The shift swaps with the next occupied bottom-row cell to the right. When there
				// is none, it uses the nearest one to the left, so empty columns are skipped.
				for ( int col = cursor.Col + 1; col <= MaxCols; col++ ) {	// WorkUp
					if ( tiles[ col, MaxRows ] != null ) { index = col; tile2 = tiles[ col, MaxRows ]; break; }
				}
				if ( tile2 == null ) {
					index = 0;
					for ( int col = cursor.Col - 1; col >= 0; col-- ) {		// Work Down
						if ( tiles[ col, MaxRows ] != null ) { index = col; tile2 = tiles[ col, MaxRows ]; break; }
					}
				}
				if ( tile1 == null || tile2 == null ) return false;
				if ( tile1.Status != Tile.TileStatusEnum.Idle || tile2.Status != Tile.TileStatusEnum.Idle ) return false;
				tiles[ cursor.Col, MaxRows ] = new Tile( tile2, cursor.Col, MaxRows, tile1.Position );
				tiles[ index, MaxRows ] = new Tile( tile1, index, MaxRows, tile2.Position );
				tile1 = tiles[ cursor.Col, MaxRows ];
				tile2 = tiles[ index, MaxRows ];
				int points = ( -( ( tile1.Points + tile2.Points ) / 2 ) );
				this.points.Increment( points );
				textAnimation.Add( new TextAnimation( TextEffectsEnum.Mouse, points.ToString(), tile1, viewport ) );
				tile1.Move(); tile2.Move();
				this.points.ShiftUsed();
				Instance.PlaySound( AudioEffects.Shift );
			}
			cursor.MoveToValidTile( tiles );
			CheckRemainingTiles();	// See if swapping has caused points to change
			return true;
		}

		// Check for combo mode - if combo mode is on
		private void CheckForCombos() {
			if ( !Options.Settings.ComboMode ) return;
			if ( !level.AllowComboMode ) return;
			if ( !comboColumns.HasValue ) {
				return;
			}
			List<Tile> validTiles = new List<Tile>();
			if ( comboColumns.first.HasValue ) {
				Tile tile = tiles[ comboColumns.first.column, MaxRows ];
				if ( tile != null ) validTiles.Add( tile );
			}
			if ( comboColumns.second.HasValue ) {
				Tile tile = tiles[ comboColumns.second.column, MaxRows ];
				if ( tile != null ) validTiles.Add( tile );
			}
			bool isAdjacent = false;
			if ( validTiles.Count == 2 ) {
				try {
					isAdjacent = ( validTiles[ 0 ].IsAdjacent( validTiles[ 1 ] ) && validTiles[ 0 ].IsSameType( validTiles[ 1 ] ) );
				}
				catch {;}
				List<Vector2> posList = new List<Vector2>();
				List<int> centerList = new List<int>();	// all the columns that were centered
				if ( isAdjacent ) {
					comboColumns.Add( validTiles[ 0 ], ref posList, ref centerList );
					comboColumns.Add( validTiles[ 1 ], ref posList, ref centerList );
				}
				else {
					foreach ( Tile tile in validTiles ) {
						Tile leftTile = null, rightTile = null;
						bool isMatch = false;
						if ( tile.Col > 0 ) leftTile = tiles[ tile.Col - 1, MaxRows ];
						if ( tile.Col < MaxCols ) rightTile = tiles[ tile.Col + 1, MaxRows ];
						if ( tile.IsAdjacent( leftTile ) && tile.IsSameType( leftTile ) ) {
							comboColumns.Add( leftTile, ref posList, ref centerList );
							isMatch = true;
						}
						else if ( tile.IsAdjacent( rightTile ) && tile.IsSameType( rightTile ) ) {
							comboColumns.Add( rightTile, ref posList, ref centerList );
							isMatch = true;
						}
						if ( isMatch ) comboColumns.Add( tile, ref posList, ref centerList );
					}
				}

				// Only an even count of columns is cleared, meaning whole pairs. The combo
				// multiplier is half the number of columns; each tile scores 100 and adds 2 to the
				// power bar.
				if ( centerList.Count > 0 && centerList.Count % 2 == 0 ) {	// 2 or 4 columns (at least 3 tiles in a contiguous row needed)
					int count = 0;
					foreach ( int col in centerList ) {
						count++;
						Tile tile = tiles[ col, MaxRows ];
						// Every second tile in the combo is passed true as the last argument to
						// Explode, and every other tile is passed false.
						if ( tile != null ) tile.Explode( cursors[ 0 ], true, count % 2 == 0 );
						ShiftDown( col, true );
					}
					int tilePoints = 100;
					float minX = (float)viewport.Width / 2, maxX = minX;
					for ( int i = 0; i < posList.Count; i++ ) {
						Vector2 pos = posList[ i ];
						if ( i == 0 ) minX = maxX = pos.X;
						if ( pos.X < minX ) minX = pos.X;
						else if ( pos.X > maxX ) maxX = pos.X;
						points.Increment( tilePoints );
						points.PowerBar.Current += 2;
					}
					if ( posList.Count > 0 ) {
						// Animate the earned points
						int combo = centerList.Count / 2;
						int totalPoints = tilePoints * posList.Count;
						textAnimation.Add( new TextAnimation( TextEffectsEnum.Single, "Combo x" + combo.ToString() + "\n   +" + totalPoints.ToString(),
							new Vector2( minX + ( ( maxX - minX ) / 2 ), posList[ 0 ].Y - 30 ), viewport ) );
					}
				}
			}
			comboColumns.Reset();
			cursors.MoveToValidTile( tiles );
		}

		// Sparkly tiles give you extra powerups
		private void ShineTile() {
			int col = HelperFunctions.Random.Next( 0, MaxCols + 1 );
			int row = HelperFunctions.Random.Next( 0, MaxRows + 1);
			int value = HelperFunctions.Random.Next( 1, 100 );
			// A random value from 1 to 99 is a multiple of 88 only when it is 88. So roughly once
			// in 99 frames a random cell is picked, and it sparkles only if it is an idle tile in
			// the bottom two rows.
			if ( value % 88 == 0 ) {
				if ( row >= MaxRows - 1 ) {
					Tile tile = tiles[ col, row ];
					if ( tile != null && tile.Status == Tile.TileStatusEnum.Idle ) {
						for ( int i = 0; i < (int)MaxActiveParticles.SparkleBlue; i++ )
							SpriteManager.Effects[ number ][ (int)Sprite.SparkleBlue ].Trigger(
							new Vector2( tile.Position.X + 10, tile.Position.Y + 6 ) );
					}
				}
			}
		}
			
		// Update the elements on screen
		public void Update( GameTime gameTime ) {
			if ( isCreatingTiles ) return;	// Don't update anything while we're still creating everything
			if ( tutorial != null ) tutorial.Update( gameTime );
			// Shift down
			if ( !isClearing ) {
				if ( shiftColumns != null && shiftColumns.Count > 0 ) {
					int count = shiftColumns.Count;
					// The loop runs backwards so RemoveAt(i) leaves the indexes of the entries
					// still to be visited unchanged.
					for ( int i = shiftColumns.Count - 1; i >= 0; i-- ) {
						ShiftColumn shiftCol = shiftColumns[ i ];
						bool shift = false;
						for ( int row = 0; row <= MaxRows; row++ ) {
							Tile tile = tiles[ shiftCol.Col, row ];
							// A column still holding an exploding tile is kept in the queue, so it
							// is only shifted once every explosion in it has finished.
							if ( tile != null && tile.Status == Tile.TileStatusEnum.Exploding ) {
								shift = true;
								break;	// don't check for anything else, don't shift yet
							}
						}
						if ( !shift ) {
							// free to shift down
							DoShiftDown( shiftCol );
							shiftColumns.RemoveAt( i );
						}
					}
					if ( shiftColumns.Count != count ) cursors.MoveToValidTile( tiles );	// move columns back up
					// Win or loss is only checked once every queued shift has finished, so the
					// board is settled when it is judged.
					if ( shiftColumns.Count == 0 ) CheckRemainingTiles();					// check if we've completed the level
				}

				// Points counter
				if ( points.Timer <= 0.0F && status == PlayerStatusEnum.Playing ) CheckRemainingTiles();
				if ( IsInRainMode ) {
					if ( !rainMode.FallStarted ) {
						rainMode.FallStart.Timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
						if ( rainMode.FallStart.Timer >= rainMode.FallStart.Interval ) {
							board.StartRainSound();
							textAnimation.Add( new TextAnimation( TextEffectsEnum.LevelStart, "Rain Mode!", Vector2.Zero, viewport ) );
							rainMode.FallStarted = true;
							AddFallTiles( true );
						}
					}
					if ( rainMode.FallStarted ) {
						rainMode.FallRate.Timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
						if ( rainMode.FallRate.Timer >= rainMode.FallRate.Interval ) {
							bool doThunder = false;
							// The seconds since the last fall batch count towards the thunder.
							rainMode.Thunder.Timer += rainMode.FallRate.Timer;
							if ( rainMode.Thunder.Timer >= rainMode.Thunder.Interval ) {
								doThunder = true;
								rainMode.Thunder.Timer = 0F;
							}
							AddFallTiles( doThunder );
							rainMode.FallRate.Timer = 0F;
						}
						rainMode.NextEffect.Timer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
						if ( rainMode.NextEffect.Timer >= rainMode.NextEffect.Interval ) {
							// The rain is triggered just above the top edge of the viewport.
							if ( RainMode.Effect != null ) RainMode.Effect.Trigger( new Vector2( viewport.X + viewport.Width / 2, viewport.Y - 10 ) );
							rainMode.NextEffect.Timer = 0F;
						}
					}
				}
			}

			// Tiles
			tilesMoving = false; tilesExploding = false;
			for ( int row = 0; row <= MaxRows; row++ ) {
				for ( int col = 0; col <= MaxCols; col++ ) {
					Tile tile = tiles[ col, row ];	// get tile from column grid
					if ( tile != null ) {
						tile.Update( gameTime );	// moves tile
						if ( tile.Status == Tile.TileStatusEnum.Moving ) tilesMoving = true;
						if ( tile.Status == Tile.TileStatusEnum.Exploding ) tilesExploding = true;
					}
				}
			}

			// Check if we should stop showing the points
			if ( isClearing && !tilesMoving && !tilesExploding ) {
				points.Hide();
				isClearing = false;
			}

			// Animation text
			if ( textAnimation != null ) textAnimation.Update( gameTime );

			// Points
			if ( points != null ) {
				if ( !conceded || points.IsMoving )
					points.Update( gameTime, status );
				else {
					points.StopIncrementing( !isClearing );
					points.PowerBar.Clear();
				}
			}

			// Logic
			if ( !isClearing ) {
				ShineTile();
				// Combos are only checked while no tile is moving, so the bottom row has settled
				// when it is read.
				if ( !tilesMoving ) CheckForCombos();
			}

			// Cursors
			cursors.Update( gameTime, tiles );
		}

		// Draw the tiles to the screen
		public void Draw( SpriteBatch spriteBatch ) {
			Color color = new Color( 255, 255, 255, (int)board.Screen.TransitionAlpha );
			bool draw = true;
			if ( points != null ) draw = ( !points.IsMoving );
			if ( draw ) {
				// Tutorial
				if ( tutorial != null && status == PlayerStatusEnum.Playing ) tutorial.Draw( spriteBatch );

				// Tiles
				if ( tiles != null ) {
					for ( int row = 0; row <= MaxRows; row++ ) {
						for ( int col = 0; col <= MaxCols; col++ ) {
							Tile tile = tiles[ col, row ];
							// Selected tiles are skipped here; the comment on this line says they
							// have to be drawn on top.
							if ( tile != null && !cursors.IsSelected( tile ) )	// don't draw selected, need to draw on top
								tile.Draw( spriteBatch );
						}
					}
				}

				// Cursors
				if ( cursors != null && status == PlayerStatusEnum.Playing ) cursors.Draw( spriteBatch, viewport, tilesMoving, ( tutorial != null ) );
			}

			// Create the level text
			if ( textAnimation != null ) textAnimation.Draw(spriteBatch);

			// Points
			if ( points != null ) points.Draw( spriteBatch, color.A );
		}
	}
}
