/*
 * Models a board tile that moves between screen points, can be hidden, faded in, selected or
 * exploded, and reports finished moves and explosions through two static events. Move sets an
 * origin and target and switches to Moving; each Update advances a timer scaled by speed and
 * interpolates the drawn point in movement by SmoothStep or a cubic Bezier, and once movement
 * equals the target it raises Arrived for straight moves and goes Idle. Explode stores an interval
 * that Update counts down in milliseconds before ExplodeStop triggers effects once and raises
 * Exploded. Draw picks source cell and scale from status and the hidden and fading flags.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sybetra.Interface;

namespace Itza
{
    /// <summary>
    /// Event data for Tile.Arrived and Tile.Exploded; the three values are fixed at construction.
    /// </summary>
    public class TileEventArgs : EventArgs
    {
        public TileEventArgs(string playerID, Cursor cursor, bool doExplosionRumble)
        { 
            PlayerID = playerID;
            Cursor = cursor;
            DoExplosionRumble = doExplosionRumble;
        }

        public string PlayerID { get; private set; }
        public Cursor Cursor { get; private set; }
        public bool DoExplosionRumble { get; private set; }
    }

    /// <summary>
    /// Grid coordinates (col, row) are kept apart from screen coordinates: position is the rest or
    /// target point, origin where a move starts, and movement the point drawn while moving.
    /// </summary>
    public class Tile
    {
        #region Enums
        /// <summary>
        /// Tile Status
        /// </summary>
        public enum TileStatusEnum : byte
        {
            /// <summary>
            /// Inactive
            /// </summary>
            Idle,
            /// <summary>
            /// Currently Moving
            /// </summary>
            Moving,
            /// <summary>
            /// Currently Exploding
            /// </summary>
            Exploding,
            /// <summary>
            /// Currently Exploded
            /// </summary>
            Exploded,
            /// <summary>
            /// Selected by The Cursor
            /// </summary>
            Selected,
        };
        #endregion

        #region Fields
        /// <summary>
        /// playerID goes into event args; playerNum indexes the per-player effect lists in
        /// ExplodeStop.
        /// </summary>
        private string playerID;
        private int playerNum;
        /// <summary>
        /// type picks the sprite column and sets Points, and for colored tiles indexes Explosions
        /// at type - 1, so that lookup needs type of at least 1.
        /// </summary>
        private int type;
        private int row;
        private int col;
        private Vector2 position;
        private Vector2 origin;
        private Vector2 movement;
        /// <summary>
        /// isHidden draws the blank cell instead of the face; isFading cross-fades from blank to
        /// face during a move.
        /// </summary>
        private bool isHidden;
        private bool isFading;
        private bool fromRainMode;
        private bool showExplosionEffects;
        private bool doExplosionRumble;
        /// <summary>
        /// Milliseconds counted toward explodeInterval; an interval of 0 makes Explode finish at
        /// once.
        /// </summary>
        private float explodeTimer;
        private float explodeInterval;
        /// <summary>
        /// Move progress, clamped to 0..1 after each step.
        /// </summary>
        private float timer;
        /// <summary>
        /// While fading, alpha follows the unclamped timer and Draw scales Color.White by it;
        /// otherwise it is 255 and Draw does not read it.
        /// </summary>
        private float alpha;
        private float movementSpeed;
        private Rectangle rect;
        /// <summary>
        /// The blank face is the sheet's top-left cell.
        /// </summary>
        private Rectangle blankRect;
        private RumbleValues rumbleValues;
        private TileStatusEnum status;
        private Cursor cursor;
        /// <summary>
        /// Control points for the curved move set by Move(Viewport, Vector2); isBezier selects that
        /// path in Update and suppresses Arrived.
        /// </summary>
        private Vector2 p1;
        private Vector2 p2;
        private bool isBezier;
        #endregion

        #region Properties
        
        public int Type
        {
            get { return type; }
            set
            {
                type = value;
                // The cell is fixed when Type is set: column from type, row from the byte value of
                // the current tile-type setting, so a later setting change reaches this tile only
                // when Type is set again. Type 3 on setting row 1 reads (3 * TILE_WIDTH,
                // TILE_HEIGHT).
                rect = new Rectangle(SpriteManager.TILE_WIDTH * type, SpriteManager.TILE_HEIGHT * (byte)Options.Settings.TileType, SpriteManager.TILE_WIDTH, SpriteManager.TILE_HEIGHT);
                blankRect = new Rectangle(0, 0, SpriteManager.TILE_WIDTH, SpriteManager.TILE_HEIGHT);
            }
        }
        
        /// <summary>
        /// Number of Points This Tile is Worth
        /// </summary>
        public int Points
        { get { return 10 * type; } }

        /// <summary>
        /// The Row This Tile is On
        /// </summary>
        public int Row
        { get { return row; } }

        /// <summary>
        /// The Column This Tile is On
        /// </summary>
        public int Col
        { get { return col; } set { col = value; } }

        /// <summary>
        /// On-Screen Position of The Tile
        /// </summary>
        public Vector2 Position
        { get { return position; } set { position = value; } }

        /// <summary>
        /// Movement of The Tile
        /// </summary>
        public Vector2 Movement
        { get { return movement; } set { movement = value; } }

        /// <summary>
        /// Fixed (32, 30) offset from position; ExplodeStop triggers effects at this point.
        /// </summary>
        public Vector2 Center
        { get { return Vector2.Add(position, new Vector2(32, 30)); } }

        /// <summary>
        /// Whether this tile should be hidden.
        /// </summary>
        public bool IsHidden
        { get { return isHidden; } set { isHidden = value; } }

        /// <summary>
        /// Whether this tile should fade in.
        /// </summary>
        public bool IsFading
        { get { return isFading; } set { isFading = value; if (isFading) { alpha = 0; } else { alpha = 255; } } }

        /// <summary>
        /// Tile Status
        /// </summary>
        public TileStatusEnum Status
        { get { return status; } set { status = value; } }

        /// <summary>
        /// Has This Tile Arrived to The Position
        /// </summary>
        public bool IsInPosition
        {
            get
            {
                // A tile still marked Moving reports false even once movement equals position,
                // until the next Update sets it Idle.
                return movement.Equals(position) && (status == TileStatusEnum.Idle || status == TileStatusEnum.Selected);
            }
        }

        public RumbleValues RumbleValues
        { get { return rumbleValues; } }

        /// <summary>
        /// Tile Movement Speed
        /// </summary>
        public float Speed
        { get { return movementSpeed; } set { movementSpeed = value; } }

        public bool FromRainMode
        { get { return fromRainMode; } set { fromRainMode = value; } }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Static, so one handler receives events from every tile; the sender is the tile and the
        /// args carry its player ID.
        /// </summary>
        public static event EventHandler<TileEventArgs> Arrived;
        public static event EventHandler<TileEventArgs> Exploded;
        #endregion

        #region Move & Explode Methods
        /// <summary>
        /// New tiles start hidden and Idle with speed 1.25 and no cursor; position and movement
        /// keep their defaults until set.
        /// </summary>
        public Tile(Player Player, int Col, int Row, int Type)
    	{
            playerID = Player.ID;
            playerNum = Player.Number;
            // Set through the property so rect and blankRect are built.
            this.Type = Type;
            this.row = Row;
            this.col = Col;
            this.isHidden = true;
            this.timer = 0.0f;
            this.movementSpeed = 1.25f;
            this.status = TileStatusEnum.Idle;
            this.isBezier = false;
            this.isFading = false;
            this.fromRainMode = false;
            this.showExplosionEffects = true;
            this.doExplosionRumble = false;
            this.alpha = 255;
            this.cursor = null;
        }

        /// <summary>
        /// The new tile rests at NewPosition and its origin is the source's current point, ready
        /// for Move().
        /// </summary>
        public Tile(Tile Tile, Vector2 NewPosition)
        {
            Copy(Tile, NewPosition);
        }

        public Tile(Tile Tile, int Col, int Row, Vector2 NewPosition)
        {
            Copy(Tile, NewPosition);
            this.col = Col;
            this.row = Row;
        }

        private void Copy(Tile Tile, Vector2 NewPosition)
        {
            playerID = Tile.playerID;
            playerNum = Tile.playerNum;
            // Through the property, so the copy's rect uses the tile-type setting as it is now.
            Type = Tile.Type;
            this.col = Tile.Col;
            this.row = Tile.Row;
            this.isHidden = Tile.IsHidden;
            this.position = NewPosition;
            this.origin = Tile.Position;
            this.movementSpeed = Tile.movementSpeed;
            this.timer = 0.0f;
            this.isBezier = false;
            this.isFading = false;
            this.showExplosionEffects = true;
            this.doExplosionRumble = false;
            this.status = Tile.Status;
            this.alpha = 255;
            this.cursor = null;

            // A source still in flight gives its last drawn point as the origin instead of its
            // rest point.
            if (status == TileStatusEnum.Moving)
            {
                this.origin = Tile.Movement;
            }
        }

        /// <summary>
        /// A cubic Bezier built by repeated Lerp (de Casteljau's method). t = 0 gives p0 and t = 1
        /// gives p3 only to within float rounding.
        /// </summary>
        Vector2 BezierPoint(float t, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            Vector2 a = Vector2.Lerp(p0, p1, t);
            Vector2 b = Vector2.Lerp(p1, p2, t);
            Vector2 c = Vector2.Lerp(p2, p3, t);

            Vector2 d = Vector2.Lerp(a, b, t);
            Vector2 e = Vector2.Lerp(b, c, t);

            return Vector2.Lerp(d, e, t);
        }

        /// <summary>
        /// Move Tile From Origin to Position
        /// </summary>
        public void Move()
        {
            // At 60 frames per second, speed 1.35 grows timer by about 0.0225 a frame, reaching 1
            // after about 45 frames, roughly 0.74 seconds.
            Move(origin, position, 1.35f);
        }

        /// <summary>
        /// Move Tile to Position
        /// </summary>
        public void Move(Vector2 From, Vector2 To, float Speed)
        {
            this.origin = From;
            this.position = To;
            // Starting movement at (-100, -100) keeps the first Update from finding it equal to
            // the target, unless the target is that exact point.
            this.movement = new Vector2(-100, -100);
            this.movementSpeed = Speed;
            this.timer = 0.0f;
            this.status = TileStatusEnum.Moving;
            // Straight moves raise Arrived; Move(Viewport, Vector2) sets isBezier to true again
            // after calling this.
            this.isBezier = false;
        }

        /// <summary>
        /// Move Tile to Position
        /// </summary>
        public void Move(Viewport Viewport, Vector2 From)
        {
            // Keeps the old rest point to scale the control points before the target is replaced.
            Vector2 p = position;
            // The Zero target is replaced on the next line.
            Move(From, Vector2.Zero, 1.1f);
            // Target is a random X across the viewport, shifted left by one tile width, and a Y 10
            // pixels below the viewport bottom plus the height of Borders[3].
            position = new Vector2(Viewport.X + HelperFunctions.Random.Next(0, Viewport.X + Viewport.Width) - SpriteManager.TILE_WIDTH, Viewport.Y + Viewport.Height + SpriteManager.Borders[3].Height + 10);

            // Control points scale the old rest point by random factors: p1 by 0.1–1.5 in X and
            // 0.1–0.5 in Y, p2 by 0.5–2.0 and 0.5–1.0.
            p1 = new Vector2(p.X * HelperFunctions.RandomFloat(0.1f, 1.5f), p.Y * HelperFunctions.RandomFloat(0.1f, 0.5f));
            p2 = new Vector2(p.X * HelperFunctions.RandomFloat(0.5f, 2.0f), p.Y * HelperFunctions.RandomFloat(0.5f, 1.0f));
            // Set after Move, which clears it.
            isBezier = true;
        }

        /// <summary>
        /// Stores effect options and cursor for ExplodeStop; with a positive interval Update
        /// finishes the explosion after that many milliseconds.
        /// </summary>
        public void Explode(float interval, RumbleValues rumbleValues, Cursor cursor, bool showExplosionEffects, bool doExplosionRumble)
        {
            this.explodeTimer = 0.0f;
            this.explodeInterval = interval;
            this.status = TileStatusEnum.Exploding;
            this.rumbleValues = rumbleValues;
            this.showExplosionEffects = showExplosionEffects;
            this.doExplosionRumble = doExplosionRumble;
            this.cursor = cursor;

            if (interval == 0)
            {
                ExplodeStop();
            }
        }

        public void Explode(Cursor cursor, bool showExplosionEffects, bool doExplosionRumble)
        {
            // Immediate explosion with fixed rumble values.
            Explode(0, new RumbleValues(0.5f, 0.1f, 250), cursor, showExplosionEffects, doExplosionRumble);
        }

        private void ExplodeStop()
        {
            // Effects and Exploded fire once per tile even if ExplodeStop is reached twice.
            if (status == TileStatusEnum.Exploded)
            {
                return;
            }

            status = TileStatusEnum.Exploded;

            if (showExplosionEffects)
            {
                SpriteManager.Effects[playerNum][(int)Sprite.StarExplosion].Trigger(Center);
                
                 // Normal tiles use a per-player effect; colored tiles use the explosion for their
                 // type.
                 if (Options.Settings.TileType == TileType.Normal)
                 {
                     SpriteManager.Effects[playerNum][2].Trigger(Center);
                 }
                 else
                 {
                     SpriteManager.Explosions[type - 1].Trigger(Center);
                 }
            }

            if (Exploded != null)
            {
                Exploded(this, new TileEventArgs(playerID, cursor, doExplosionRumble));
            }
        }
        #endregion

        #region Utility Methods

        /// <summary>
        /// True when the other tile's column differs by exactly one; rows are not compared.
        /// </summary>
        public bool IsAdjacent(Tile tile)
        {
            if (tile == null) return false;
            return (col - 1 == tile.col || col + 1 == tile.col);
        }

        public bool IsSameType(Tile tile)
        {
            if (tile == null) return false;
            return type.Equals(tile.type);
        }
        #endregion

        #region Update & Draw
        /// <summary>
        /// Update Tile
        /// </summary>
        /// <param name="gameTime">GameTime</param>
        public void Update(GameTime gameTime)
        {
            // alpha reaches 1 when the move timer does, which ends fading and sets alpha back to
            // 255.
            if (isFading && alpha >= 1)
            {
                isFading = false;
                alpha = 255;
            }

            // Once the interval passes, ExplodeStop runs and the return skips movement for this
            // frame; the Exploded status stops further counting.
            if (explodeInterval > 0 && status != TileStatusEnum.Exploded)
            {
                explodeTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (explodeTimer >= explodeInterval)
                {
                    ExplodeStop();

                    return;
                }
            }

            if (status == TileStatusEnum.Moving)
            {
                // Arrival is seen one Update after movement lands on position.
                if (movement.Equals(position))
                {
                    if (Arrived != null && !isBezier)
                    {
                        Arrived(this, new TileEventArgs(playerID, cursor, false));
                    }

                    status = TileStatusEnum.Idle;
                }
                else
                {
                    // Seconds times speed; alpha takes the value before clamping.
                    timer += (float)gameTime.ElapsedGameTime.TotalSeconds * movementSpeed;
                    alpha = timer;
                    timer = MathHelper.Clamp(timer, 0, 1);

                    if (!isBezier)
                    {
                        movement = Vector2.SmoothStep(origin, position, timer);
                    }
                    else
                    {
                        // At timer 1 the Bezier path assigns position directly, so the equality
                        // test above succeeds exactly.
                        movement = (timer < 1) ? BezierPoint(timer, origin, p1, p2, position) : position;
                    }
                }
            }
        }

        internal void Draw(SpriteBatch spriteBatch)
        {
            // Tiles whose drawn point is more than a tile height above the top are skipped,
            // whatever their status.
            if (movement.Y < -SpriteManager.TILE_HEIGHT)
            {
                return;
            }

            if (status == TileStatusEnum.Moving)
            {
                if (!isFading)
                {
                    spriteBatch.Draw(SpriteManager.Tiles, movement, isHidden ? blankRect : rect, Color.White);
                }
                else
                {
                    // Blank cell opaque underneath, face on top scaled by alpha, so the face fades
                    // in over the move.
                    spriteBatch.Draw(SpriteManager.Tiles, movement, blankRect, Color.White);
                    Color c = Color.White;
                    c *= alpha;
                    spriteBatch.Draw(SpriteManager.Tiles, movement, rect, c);
                }
            }
            else if (status == TileStatusEnum.Selected)
            {
                // Selected tiles draw at 1.2 scale, shifted 5 pixels up and left.
                spriteBatch.Draw(SpriteManager.Tiles, new Vector2(position.X - 5, position.Y - 5), rect, Color.White, 0.0f, new Vector2(0, 0), 1.2f, SpriteEffects.None, 0);
            }
            else
            {
                // Idle, Exploding and Exploded tiles draw at their rest point.
                if (isHidden)
                {
                    spriteBatch.Draw(SpriteManager.Tiles, position, blankRect, Color.White);
                }
                else
                {
                    spriteBatch.Draw(SpriteManager.Tiles, position, rect, Color.White);
                }
            }
        }
        #endregion
    }
}
