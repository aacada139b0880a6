/*
 * Flies a power-up from a start point to a target along a cubic Bezier curve, then applies one of
 * many board effects to its own player or to that player's opponent. A caller assigns Player,
 * calls Move to fix the endpoints and control points, and drives Update and Draw each frame;
 * DoAction runs the effect for the power-up type and shows its name as typewriter text. Instances
 * with a non-empty player ID raise the static Created event when their settings load, and raise
 * the static Arrived event once the position reaches the target. They are flagged for removal when
 * they have arrived and their lightning, bat and bird animations have finished. Many effects
 * remove or add tiles in even counts, explode them with staggered delays and shift the affected
 * columns down afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Renderers;

using ItzaData;

using Sybetra.Interface;

namespace Itza
{
    /// <summary>
    /// Holds per-instance flight state (endpoints, control points, timers) and effect animations
    /// (lightning list, bat and bird managers), plus the board bounds cached by the Player setter;
    /// the two event delegates are static and shared by every instance.
    /// </summary>
    public class PowerUp
    {
        //***********************************************************************************
        //Member variables
        //***********************************************************************************
        private static EventHandler<PowerUpEventArgs> created;
        /// <summary>
        /// Static delegates behind the Created and Arrived events. created is invoked from
        /// SetProperties and arrived from Update, and in both places only for instances whose
        /// playerID is not empty.
        /// </summary>
        private static EventHandler<PowerUpEventArgs> arrived;

        /// <summary>
        /// Empty for the one-argument constructor; an empty ID turns off the events, the trail
        /// effect and the whole movement and animation branch of Update.
        /// </summary>
        private string playerID;
        /// <summary>
        /// Set by DoAction and passed to explosions, increments and timers as the place where
        /// effects are shown; null until DoAction runs.
        /// </summary>
        private Cursor cursor;
        private PowerUpType powerUpType;
        private Texture2D sprite;
        /// <summary>
        /// Texture size, used for BoundingRect; width is also the vertical offset of the trail in
        /// Update.
        /// </summary>
        private int width;
        private int height;
        /// <summary>
        /// Origin taken from the settings table; used as the draw origin and added to from to get
        /// the start point of lightning bolts.
        /// </summary>
        private Vector2 center;
        private Vector2 from;
        private Vector2 to;
        private Vector2 position;
        /// <summary>
        /// One full turn in radians; rotation is kept within it by the modulo in Update.
        /// </summary>
        private float circle = (float)(Math.PI * 2);
        /// <summary>
        /// Holds only the current frame's rotation step; Update resets it to zero after adding it
        /// to rotation.
        /// </summary>
        private float rotationTimer;
        private float rotation;
        /// <summary>
        /// Bezier parameter in the range 0 to 1, advanced by elapsed seconds divided by
        /// movementSpeed.
        /// </summary>
        private float movementTimer;
        /// <summary>
        /// Flight duration in seconds, drawn between 2 and 3 in Move; a larger value makes the
        /// power-up take longer to arrive.
        /// </summary>
        private float movementSpeed;
        /// <summary>
        /// Set by Update once the power-up has arrived and every animation list is empty; Update
        /// returns at once after that.
        /// </summary>
        private bool toRemove;
        /// <summary>
        /// Becomes true in Update on the frame after position equals to; it stops movement,
        /// rotation and drawing of the icon itself.
        /// </summary>
        private bool hasArrived;
        private Player player;
        /// <summary>
        /// Highest valid column and row indexes, not counts, of the player's and opponent's tile
        /// arrays; all four are zero when no player or opponent is set.
        /// </summary>
        private int maxCols;
        private int maxRows;
        private int oppMaxCols;
        private int oppMaxRows;
        /// <summary>
        /// Trail effect triggered at each step of the flight; stays null for ActionShift and
        /// ActionSwap and for power-ups without a player ID.
        /// </summary>
        private ParticleEffect effect;
        /// <summary>
        /// Inner Bezier control points computed by Move; from and to are the outer ones.
        /// </summary>
        private Vector2 p1;
        private Vector2 p2;
        /// <summary>
        /// Lightning strikes, bats and birds created by effects; Update advances them and the
        /// power-up is not removed until all three are empty.
        /// </summary>
        private List<Lightning> lightning = new List<Lightning>();
        private BatManager bats = new BatManager();
        private BirdManager birds = new BirdManager();

        //***********************************************************************************
        //Events
        //***********************************************************************************        
        public static event EventHandler<PowerUpEventArgs> Created 
        { 
            // Adds to the static delegate, so a handler attached here receives Created from every
            // later instance until it is removed.
            add { created += value; }
            remove { created -= value; }
        }

        /// <summary>
        /// Raised from Update when a power-up with a player ID reaches its target.
        /// </summary>
        public static event EventHandler<PowerUpEventArgs> Arrived
        {
            add { arrived += value; }
            remove { arrived -= value; }
        }

        //***********************************************************************************
        //Properties
        //***********************************************************************************
        public PowerUpSettings Settings
        {
            // Indexes the shared settings table by the integer value of the enum, so the table
            // must hold one entry per PowerUpType in enum order.
            get { return SpriteManager.PowerUpSettings[(int)powerUpType]; }
        }
        
        /// <summary>
        /// Write-only; caches the board bounds so the effects need not recompute them. Every bound
        /// is reset to zero first, so a null player or opponent leaves zeros rather than stale
        /// values from an earlier player.
        /// </summary>
        public Player Player
        {
            set
            {
                player = value;
                maxCols = 0;
                maxRows = 0;
                oppMaxCols = 0;
                oppMaxRows = 0;
                if (player != null)
                {
                    // Tiles is indexed [column, row]: for an 8 by 10 array maxCols becomes 7 and
                    // maxRows 9.
                    maxCols = player.Tiles.GetLength(0) - 1;
                    maxRows = player.Tiles.GetLength(1) - 1;

                    // Opponent bounds are only filled when an opponent exists; the opponent
                    // effects also check for a playing opponent before using them.
                    if (player.Opponent != null)
                    {
                        oppMaxCols = player.Opponent.Tiles.GetLength(0) - 1;
                        oppMaxRows = player.Opponent.Tiles.GetLength(1) - 1;
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the cursor saved by the last DoAction call, or null if DoAction has not run.
        /// </summary>
        public Cursor Cursor
        {
            get { return cursor; }
        }

        public string PlayerID
        {
            get { return playerID; }
        }
        
        /// <summary>
        /// Overwritten by Update on each frame of the flight, so a value set here only lasts until
        /// then.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        public bool ToRemove
        {
            get { return toRemove; }
        }

        public Rectangle BoundingRect
        {
            // Centred on position: a 64 by 60 sprite at (100, 200) gives the rectangle (68, 170,
            // 64, 60).
            get { return new Rectangle((int)this.position.X - width / 2, (int)this.position.Y - height / 2, width, height); }
        }

        //***********************************************************************************
        //Define a grid cell
        //***********************************************************************************
        private struct Cell
        {
            public int Row;
            public int Col;

            /// <summary>
            /// Takes the column first, matching the [column, row] order of the tile arrays.
            /// </summary>
            public Cell(int Col, int Row)
            {
                this.Col = Col;
                this.Row = Row;
            }
        }

        //***********************************************************************************
        //Constructor
        //***********************************************************************************
        public PowerUp(PowerUpType powerUpType)
        {
            // An empty player ID makes a display-only power-up: no Created event, no trail and no
            // movement in Update.
            this.playerID = "";
            this.SetProperties(powerUpType);
        }

        /// <summary>
        /// With a non-empty ID, SetProperties raises Created before the constructor returns.
        /// </summary>
        public PowerUp(string playerID, PowerUpType powerUpType)
        {
            this.playerID = playerID;
            this.SetProperties(powerUpType);
        }

        /// <summary>
        /// Resets all per-flight state from the settings entry for the type. The whole body is in a
        /// try, so an out-of-range type or a missing texture only writes the message to debug
        /// output; fields after the failing line keep their previous values and Created is not
        /// raised.
        /// </summary>
        private void SetProperties(PowerUpType powerUpType)
        {
            try
            {
                this.powerUpType = powerUpType;
                sprite = SpriteManager.PowerUpSettings[(int)powerUpType].Texture;
                center = SpriteManager.PowerUpSettings[(int)powerUpType].Center;
                // A null texture throws here and is caught below, leaving width and height
                // unchanged.
                width = sprite.Width;
                height = sprite.Height;

                toRemove = false;
                hasArrived = false;

                // Cleared before the conditional lookup so a reused object cannot keep a trail
                // from a previous type.
                effect = null;
                // The lists are emptied so animations from an earlier flight do not hold back
                // removal in Update.
                lightning.Clear();
                bats.Clear();
                birds.Clear();

                // Only power-ups owned by a player get a trail and raise Created.
                if (playerID != "")
                {
                    //Get particle effect so that we can trigger it along the line
                    try
                    {
                        // This inner try is separate so that a failed trail lookup leaves effect
                        // null without skipping the Created event.
                        if (powerUpType != PowerUpType.ActionShift && powerUpType != PowerUpType.ActionSwap)
                        {
                            //Action shift/swap powerups do not have a trail
                            effect = SpriteManager.Trails[(int)powerUpType];
                        }
                    }
                    catch { }

                    //Raise event that power up object was created
                    if (created != null)
                    {
                        // Raised from inside the constructor, before Player has been assigned or
                        // Move called, so handlers see an object with no path yet.
                        created(this, new PowerUpEventArgs(this, this.playerID));
                    }
                }
            }
            catch (Exception ex) 
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }
        
        //***********************************************************************************
        //Calculate the points along the bezier line
        //***********************************************************************************
        private Vector2 BezierPoint(float t, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            // De Casteljau evaluation of a cubic Bezier curve by three levels of linear
            // interpolation. For t = 0.5 and points (0,0), (0,100), (100,100), (100,0): qa=(0,50),
            // qb=(50,100), qc=(100,50), ra=(25,75), rb=(75,75), giving (50,75).
            Vector2 qa = Vector2.Lerp(p0, p1, t);
            Vector2 qb = Vector2.Lerp(p1, p2, t);
            Vector2 qc = Vector2.Lerp(p2, p3, t);

            Vector2 ra = Vector2.Lerp(qa, qb, t);
            Vector2 rb = Vector2.Lerp(qb, qc, t);
            
            return Vector2.Lerp(ra, rb, t);
        }

        //***********************************************************************************
        //Powerup movement
        //***********************************************************************************
        public void Move(Vector2 from, Vector2 to)
        {
            //From
            this.from = from;

            //To
            this.to = to;

            //Power up position
            position = from;

            //Timer
            movementTimer = 0f;
            
            //Speed
            movementSpeed = HelperFunctions.RandomFloat(2f, 3f);

            //Rotation set to zero
            rotationTimer = 0f;

            //Find points (p1 and p2) for the bezier line algorithm
            if (Math.Abs(from.X - to.X) <= 64)
            {
                //The power up is arriving close to the cursor, so position it closer
                float offset = 2 * 64.0f;
                // Control points are placed beyond the target on the side away from the start, so
                // the curve swings past the target and comes back: with to.X smaller than from.X
                // the offset becomes -128.
                if (to.X < from.X)
                {
                    offset = -offset;
                }

                // Example: from (300,500) to (340,100) has a horizontal gap of 40, so the offset
                // stays +128; p1 is (468, -300) and p2 is (372, -300), because both Y values are
                // three quarters of to.Y - from.Y.
                p1 = new Vector2(to.X + offset, (to.Y - from.Y) * 0.75f);
                // Only a quarter of the offset, so the second control point sits close to the
                // target's X and the curve comes back in near it.
                p2 = new Vector2(to.X + offset * 0.25f, (to.Y - from.Y) * 0.75f);
            }
            else
            {
                //The power up is arriving a distance to the cursor, so position it directly above the cursor                
                p1 = new Vector2(to.X, from.Y);
                // For a wider gap p1 keeps the start's Y at the target's X, so the path first
                // heads sideways toward the target column before turning toward it.
                p2 = new Vector2(to.X, (to.Y - from.Y) * 0.75f);
            }
        }

        //***********************************************************************************
        //Carry out the action for the power up
        //***********************************************************************************
        public void DoAction(Cursor cursor)
        {
            // Starts as true, so a type with no case here never triggers the failure animation.
            // Each effect returns false when its checks fail, for example when the player is not
            // playing.
            bool result = true;
            // Only IxchelHealing fills this; it is appended to the name shown as text.
            string extra = "";

            //Save cursor reference so that the success tile can be used to play the animation at the point
            //where any tiles are selected or moved
            this.cursor = cursor;

            //Perform the action of the power up
            switch (Settings.PowerUpType)
            {
                //Chac Mool
                case PowerUpType.IxchelHealing:
                    result = IxchelHealing(out extra);
                    break;

                //Number 1
                case PowerUpType.FlightOfQuetzal:
                    result = FlightOfQuetzal();
                    break;

                //Number 2
                case PowerUpType.RumbleOfCoyopa:
                    result = RumbleOfCoyopa();
                    break;

                //Number 3
                case PowerUpType.YalukLightning:
                    result = YalukLightning();
                    break;

                //Number 4 (A)
                case PowerUpType.GiftOfXamanEk:
                    result = GiftOfXamanEk();
                    break;

                //Number 5 
                case PowerUpType.CabrakanWish:
                    result = CabrakanWish();
                    break;

                //Number 6
                case PowerUpType.ChaakhRain:
                    result = ChaakhRain();
                    break;

                //Number 7
                case PowerUpType.JadeOfCacoch:
                    result = JadeOfCacoch();
                    break;

                //Number 8
                case PowerUpType.ObsidianCover:
                    result = ObsidianCover();
                    break;

                //Number 9 (I)
                case PowerUpType.DivineItzamna:
                    result = DivineItzamna();
                    break;

                //Number 10 (A)
                case PowerUpType.SunOfGukumatz:
                    result = SunOfGukumatz();
                    break;

                //Number 11
                case PowerUpType.JaguarLeap:
                    result = JaguarLeap();
                    break;

                //Number 12
                case PowerUpType.PlumedSerpent:
                    result = PlumedSerpent();
                    break;

                //Number 13
                case PowerUpType.BoltOfBitol:
                    result = BoltOfBitol();
                    break;

                //Number 14
                case PowerUpType.BatOfDeath:
                    result = BatOfDeath();
                    break;

                //Number 15 (I)
                case PowerUpType.ZipacnaArrogance:
                    result = ZipacnaArrogance();
                    break;

                //Number 16
                case PowerUpType.PumaStride:
                    result = PumaStride();
                    break;

                //Number 17
                case PowerUpType.CoyopaRevenge:
                    result = CoyopaRevenge();
                    break;

                //Number 18
                case PowerUpType.IxtabKiss:
                    result = IxtabKiss();
                    break;

                //Number 19
                case PowerUpType.GraspOfCizin:
                    result = GraspOfCizin();
                    break;

                //Number 20
                case PowerUpType.SerpentBite:
                    result = SerpentBite();
                    break;

                //Number 21 (T)
                case PowerUpType.ToltexAnger:
                    result = ToltexAnger();
                    break;

                //Number 22 (T)
                case PowerUpType.ToltexRage:
                    result = ToltexRage();
                    break;

                //Number 23 (T)
                case PowerUpType.ToltexWrath:
                    result = ToltexWrath();
                    break;

                //Gods Number 1 (I)
                case PowerUpType.ActionSwap:
                    result = ActionSwap();
                    break;

                //Gods Number 2 (T)
                case PowerUpType.ActionShift:
                    result = ActionShift();
                    break;
            }

            //If the power up action failed, and the player exists - play the failure animation around the cursor
            if (result == false && player != null && cursor != null && cursor.Tile != null)
            {
                // The failure effect is looked up per player number and shown at the centre of the
                // cursor's tile; all three null checks are needed because the effects can run
                // without a cursor.
                SpriteManager.Effects[player.Number][(int)AnimEffectsEnum.ExplodeFailure].Trigger(cursor.Tile.Center);
                Instance.PlaySound(AudioEffects.ExplodeFailure);
            }

            //Display the power up name for the opponent
            if (player != null)
            {
                //Get the max bottom position
                //Images longer take up additional height
                float posMaxY = 0f;
                TextAnimation textAnimation;
                // Walks the animations from newest to oldest and stops at the first live
                // typewriter text, so the new name is stacked under the most recent one.
                for (int i = player.TextAnimationManager.Count - 1; i >= 0; i--)
                {                    
                    textAnimation = player.TextAnimationManager[i];
                    if (textAnimation != null && !textAnimation.ToRemove && textAnimation.Effect == TextEffectsEnum.TypeWriter)
                    {
                        // Bottom edge of that text: for Y 100 and height 40 the new text must
                        // start below 140.
                        posMaxY = textAnimation.Position.Y + textAnimation.Size.Y;
                        break;
                    }
                }

                // The name is shown whether or not the action succeeded, as long as a player is
                // set.
                TextAnimation animation = new TextAnimation(TextEffectsEnum.TypeWriter, Settings.Name + extra, Vector2.Zero, player.Viewport);
                animation.Settings.ForeColor = Settings.TextColor;

                // Moved down only when it would overlap: with a bottom of 140 and a source Y of
                // 100, Source.Y becomes 145.
                if (animation.Source.Y <= posMaxY)
                {
                    animation.Source.Y = posMaxY + 5;
                }
                // Origin is copied after the adjustment so both hold the same shifted start point.
                animation.Origin = animation.Source;

                player.TextAnimationManager.Add(animation);
            }            
        }

        //***********************************************************************************
        //This function performs a basic tile removal with some tiles at the cursor location
        //Will ensure that an even number of tiles are removed
        //***********************************************************************************
        private bool RemoveTiles(int fromRow, int toRow, bool doLightning, bool doBirds)
        {
            // Picks one random tile type found in rows fromRow to toRow of every column, explodes
            // an even number of tiles of that type with staggered delays, optionally adds
            // lightning or birds, then shifts the touched columns down. Returns false when the
            // player is not playing, no tile is found or fewer than two tiles match.
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            //Keep track of the columns we need to iterate for a shift down, thus allowing the new tiles to fall out
            List<int> columns = new List<int>();

            //Keep track of the unique tile types we will use to select a random type
            List<int> types = new List<int>();

            //Keep track of selected tiles so we can remove them
            List<Tile> selected = new List<Tile>();

            //See if we can get any tiles
            try
            {
                //Iterate the columns
                for (int col = 0; col <= maxCols; col++)
                {
                    //Iterate the rows
                    for (int row = fromRow; row <= toRow; row++)
                    {
                        //Select tile
                        Tile tile = player.Tiles[col, row];

                        //If we have a tile, assuming any tile can be removed
                        if (tile != null)
                        {
                            //Store unique type
                            if (!types.Contains(tile.Type))
                            {
                                // types holds each tile type found once, so every type present has
                                // the same chance of being picked whatever its count.
                                types.Add(tile.Type);
                            }
                        }
                    }
                }

                // This return leaves the method; the empty catch only swallows exceptions from the
                // scan.
                if (types.Count == 0)
                {
                    return false;
                }
            }
            catch { }

            //Select tiles to remove
            try
            {
                //Get the random type
                int randomType = types[HelperFunctions.Random.Next(0, types.Count)];

                //Iterate the columns
                for (int col = 0; col <= maxCols; col++)
                {
                    //Iterate the rows
                    for (int row = fromRow; row <= toRow; row++)
                    {
                        //Select tile
                        Tile tile = player.Tiles[col, row];

                        //If we have a tile, assuming any tile can be removed
                        if (tile != null)
                        {
                            //If we selected the same tile, select it
                            if (tile.Type == randomType)
                            {
                                // If the scan above threw before finding a type, the type lookup
                                // here throws too and is swallowed, selected stays empty and the
                                // check below returns false.
                                selected.Add(tile);
                            }
                        }
                    }
                }
            }
            catch { }

            //Make sure we have enough tiles to remove
            if (selected.Count < 2)
            {
                return false;
            }

            //Ensure we have an even count
            if (selected.Count % 2 == 1)
            {
                // Drops the first match, which has the lowest column and then the lowest row: five
                // matches become four removed tiles.
                selected.RemoveAt(0);
            }

            //Iterate the tiles
            float delay;
            Bird bird;
            try
            {
                // Delay grows by 150 per tile, so tiles explode one after another at 150, 300, 450
                // and so on.
                delay = 0f;
                foreach (Tile tile in selected)
                {
                    if (tile != null)
                    {
                        //Explode the tile in a simple method allowing a delay
                        delay += 150;
                        // Each explosion is passed the saved cursor, which may be null if DoAction
                        // had none.
                        tile.Explode(delay, new RumbleValues(0.25f, 0f, 150), cursor, true, true);

                        //Discern the columns to shift
                        if (!columns.Contains(tile.Col))
                        {
                            // Columns are gathered once each so that every touched column is
                            // shifted exactly once below.
                            columns.Add(tile.Col);
                        }

                        //Determine if tile will have a lightning strike
                        if (doLightning)
                        {
                            // Each bolt runs from the start of the flight plus the sprite origin
                            // to the tile and begins 75 before its tile explodes: the second tile
                            // explodes at 300 and its bolt starts at 225.
                            lightning.Add(new Lightning(0, Vector2.Add(from, center), tile.Center, (delay - 75f)));
                        }

                        //Determine if tile will have a bird strike
                        if (doBirds)
                        {
                            // A bird is sent to each tile with the same delay as its explosion.
                            bird = new Bird(tile.Center, player.Board.Viewport, delay);
                            birds.Add(bird);
                        }
                    }
                }
            }
            catch { }

            //Shift down only required columns, done after blowing up all the tiles - so they are exploded in a timely fashion
            try
            { 
                // The shifts happen after all explosions are queued, so the delays set above still
                // control when each tile goes.
                foreach (int col in columns)
                {
                    //Force down
                    player.ShiftDown(col, false);
                }
            }
            catch {}

            //Indicate powerup carried out
            return true;
        }

        //***********************************************************************************
        //This function shuffles the tiles of the opponent
        //***********************************************************************************
        private bool ShuffleTiles(int fromRow, int toRow)
        {
            // fromRow is the lower row (larger index) and toRow the upper one, because the loop
            // below counts rows downward; callers pass, for example, oppMaxRows and oppMaxRows - 1
            // for the bottom two rows.
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }
            // Shuffling acts on the opponent's board, so both players must be playing.
            if (player.Opponent == null || player.Opponent.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            //Get opponent
            Player opponent = player.Opponent;

            //List of tiles to switch around
            List<Tile> tiles = new List<Tile>();
            // Parallel to tiles: entry i of each describes the same occupied cell.
            List<Cell> positions = new List<Cell>();

            //Iterate the columns
            for (int col = 0; col <= oppMaxCols; col++)
            {
                //Iterate the rows
                for (int row = fromRow; row >= toRow; row--)
                {
                    //Select tile
                    if (opponent.Tiles[col, row] != null)
                    {
                        //Add the tile
                        tiles.Add(opponent.Tiles[col, row]);

                        //Also add the (col, row) indices
                        positions.Add(new Cell(col, row));
                    }
                }
            }

            //Make sure we have enough tiles to shuffle
            if (positions.Count == 0)
            {
                // Empty only when the chosen rows hold no tiles, since a cell is added exactly
                // when a tile is.
                return false;
            }

            //Positions to shuffle
            List<Cell> shuffle = new List<Cell>();                        
            // Builds a random permutation by repeatedly taking a random remaining cell, so each
            // occupied cell appears in shuffle exactly once.
            while (positions.Count != 0)
            {
                //Select a random position
                int random = HelperFunctions.Random.Next(0, positions.Count);

                //Add the position to the shuffle list
                shuffle.Add(positions[random]);

                //Remove the position from the postion list
                positions.RemoveAt(random);
            }

            //Reverse shuffle positions again
            for (int count = 0; count < tiles.Count; count++)
            {
                //Select tile type
                Tile tile = tiles[count];

                //Select position
                Cell tileIndex = shuffle[count];

                //Only do this if tile index is different from current tile index
                if (tile.Col != tileIndex.Col || tile.Row != tileIndex.Row)
                {
                    //Get the target column
                    Vector2 p = opponent.TilePositions[tileIndex.Col, tileIndex.Row];

                    //Create tile and overwrite the existing tile
                    opponent.Tiles[tileIndex.Col, tileIndex.Row] = new Tile(tile, tileIndex.Col, tileIndex.Row, p);

                    //Move the tile
                    tile = opponent.Tiles[tileIndex.Col, tileIndex.Row];
                    // Only the bottom two rows of the level are visible: with Level.Rows of 10,
                    // rows 8 and 9 are shown and the others hidden.
                    tile.IsHidden = (tileIndex.Row >= opponent.Level.Rows - 2 ? false : true);
                    // tiles still holds the original objects captured before any overwrite, so
                    // each one is read once even when its old cell has already been replaced by
                    // another moved tile.
                    tile.Move();
                }
            }
            
            //Indicate powerup carried out
            return true;
        }

        //***********************************************************************************
        //Increment the healing points of the player
        //***********************************************************************************
        private bool IxchelHealing(out string extra)
        {
            // The out parameter must be set on every return path, so failure returns an empty
            // suffix.
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                extra = "";
                return false;
            }

            //Keep the current healing before incrementing
            int current = player.Points.Healing.Current;
            // The value is read before incrementing so the suffix below can depend on the previous
            // level.
            player.Points.Healing.Increment(cursor);

            //Build the text shown after the power up name
            if (current == 9)
            {
                // When the level was 9 before the increment the suffix is " !!"; otherwise the new
                // and maximum levels are shown, so 3 of 6 gives " 3 / 6".
                extra = " !!";
            }
            else
            {
                extra = " " + player.Points.Healing.Current.ToString() + " / " + player.Points.Healing.Max.ToString();
            }

            Instance.PlaySound(AudioEffects.IxchelHealing);
            return true;
        }

        //***********************************************************************************
        //Remove tiles from the bottom two rows with birds
        //***********************************************************************************
        private bool FlightOfQuetzal()
        {
            // Bottom two rows with birds: with maxRows 9 it covers rows 8 and 9.
            return RemoveTiles(maxRows - 1, maxRows, false, true);
        }

        //***********************************************************************************
        //Remove tiles from all rows except the bottom two and rumble the board
        //***********************************************************************************
        private bool RumbleOfCoyopa()
        {
            // Every row above the bottom two: with maxRows 9 it covers rows 0 to 7, so it does not
            // overlap FlightOfQuetzal.
            bool result = RemoveTiles(0, maxRows - 2, false, false);
            if (result)
            {
                ParticleEffect rumble = null;
                try
                {
                    // The lookup is guarded so a missing effect entry only skips the visual, not
                    // the tile removal.
                    rumble = SpriteManager.PowerUps[5];
                }
                catch { }

                if (rumble != null)
                {
                    //Stretch the emitters across the board
                    foreach (LineEmitter emitter in rumble)
                    {
                        // Each line emitter is stretched to the width of the player's board and
                        // the effect fires at its horizontal centre, 80 below the top of the
                        // viewport.
                        emitter.Length = player.Viewport.Width;
                    }
                    rumble.Trigger(new Vector2(player.Viewport.X + player.Viewport.Width / 2, player.Viewport.Y + 80));
                }

                Instance.PlaySound(AudioEffects.RumbleOfCoyopa);
            }
            return result;
        }

        //***********************************************************************************
        //Remove tiles from the whole board with lightning
        //***********************************************************************************
        private bool YalukLightning()
        {
            // Whole board, with a lightning bolt to each removed tile.
            return RemoveTiles(0, maxRows, true, false);
        }

        //***********************************************************************************
        //Change all tiles of one random type into another random type
        //***********************************************************************************
        private bool GiftOfXamanEk()
        {
            // Stays false until at least one tile has changed type.
            bool result = false;
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            //Find the unique tile types on the board
            List<int> types = new List<int>();
            for (int col = 0; col <= maxCols; col++)
            {
                for (int row = 0; row <= maxRows; row++)
                {
                    Tile tile = player.Tiles[col, row];
                    if (tile != null && !types.Contains(tile.Type))
                    {
                        types.Add(tile.Type);
                    }
                }
            }

            //Need at least two types to change one into the other
            if (types.Count < 2)
            {
                // Two different types are needed, otherwise the loop below that searches for a
                // second index could not end.
                return false;
            }

            //Select two different types
            int fromType = HelperFunctions.Random.Next(0, types.Count);
            int toType = fromType;
            while (toType == fromType)
            {
                toType = HelperFunctions.Random.Next(0, types.Count);
            }
            fromType = types[fromType];
            toType = types[toType];

            //Change the tiles
            for (int col = 0; col <= maxCols; col++)
            {
                for (int row = 0; row <= maxRows; row++)
                {
                    Tile tile = player.Tiles[col, row];
                    if (tile != null && tile.Type == fromType)
                    {
                        // Tiles change type in place and are not removed, so no columns need
                        // shifting.
                        tile.Type = toType;
                        ParticleEffect change = SpriteManager.PowerUps[6];
                        // The change effect is triggered 25 times at each changed tile.
                        for (int count = 0; count < 25; count++)
                        {
                            change.Trigger(tile.Center);
                        }
                        result = true;
                    }
                }
            }

            Instance.PlaySound(AudioEffects.GiftOfXamanEk);
            return result;
        }

        //***********************************************************************************
        //Remove pairs of tiles from three random columns
        //***********************************************************************************
        private bool CabrakanWish()
        {
            bool result = false;
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            // Three distinct columns are picked by redrawing on collision, which needs a board of
            // at least three columns (maxCols of 2 or more).
            int[] columns = new int[3];
            // One list per tile type; tile.Type is used as a 1-based index into it, so types here
            // run from 1 to UniqueTiles.
            List<Tile>[] tilesByType = new List<Tile>[player.UniqueTiles];

            //Select three different columns
            columns[0] = HelperFunctions.Random.Next(0, maxCols + 1);
            columns[1] = columns[0];
            columns[2] = columns[0];
            while (columns[1] == columns[0])
            {
                columns[1] = HelperFunctions.Random.Next(0, maxCols + 1);
            }
            while (columns[2] == columns[0] || columns[2] == columns[1])
            {
                columns[2] = HelperFunctions.Random.Next(0, maxCols + 1);
            }

            // Every slot is filled before grouping so no type's list is null when tiles are added.
            for (int type = 0; type < tilesByType.GetLength(0); type++)
            {
                tilesByType[type] = new List<Tile>();
            }

            //Group the tiles of the columns by type
            foreach (int col in columns)
            {
                for (int row = 0; row <= maxRows; row++)
                {
                    Tile tile = player.Tiles[col, row];
                    if (tile != null)
                    {
                        tilesByType[tile.Type - 1].Add(tile);
                    }
                }
            }

            // Starts at 100 and grows by 150 per tile, so the first explosion is at 250.
            float delay = 100f;
            List<int> shiftColumns = new List<int>();
            foreach (List<Tile> tiles in tilesByType)
            {
                //Ensure we have an even count
                if (tiles.Count != 0 && tiles.Count % 2 == 1)
                {
                    // Drops the last tile of an odd group: three matching tiles become one pair.
                    tiles.RemoveAt(tiles.Count - 1);
                }

                if (tiles.Count >= 2)
                {
                    int count = 0;
                    foreach (Tile tile in tiles)
                    {
                        if (!shiftColumns.Contains(tile.Col))
                        {
                            shiftColumns.Add(tile.Col);
                        }
                        delay += 150f;
                        // The last argument is true for the first tile of each pair (count 0, 2,
                        // ...) and false for the second.
                        tile.Explode(delay, new RumbleValues(0.25f, 0f, 150), cursor, true, count % 2 == 0);
                        count++;
                        result = true;
                    }
                }
            }

            //Shift down the columns and show a particle along each
            foreach (int col in shiftColumns)
            {
                // The particle is placed after the shift so it ends on the tile that now sits at
                // the bottom of the column; a column left empty gets none.
                player.ShiftDown(col, false);
                Tile tile = player.Tiles[col, maxRows];
                if (tile != null)
                {
                    // Runs from the top of the viewport at the tile's X straight down to that
                    // bottom tile.
                    new PowerUpParticle(this, new Vector2(tile.Center.X, player.Viewport.Y), new Vector2(tile.Center.X, tile.Center.Y));
                }
            }

            return result;
        }

        //***********************************************************************************
        //Remove pairs of tiles from three random rows
        //***********************************************************************************
        private bool ChaakhRain()
        {
            bool result = false;
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            // Three distinct rows are picked the same way as the columns of CabrakanWish, which
            // needs at least three rows.
            int[] rows = new int[3];
            List<Tile>[] tilesByType = new List<Tile>[player.UniqueTiles];

            //Select three different rows
            rows[0] = HelperFunctions.Random.Next(0, maxRows + 1);
            rows[1] = rows[0];
            rows[2] = rows[0];
            while (rows[1] == rows[0])
            {
                rows[1] = HelperFunctions.Random.Next(0, maxRows + 1);
            }
            while (rows[2] == rows[0] || rows[2] == rows[1])
            {
                rows[2] = HelperFunctions.Random.Next(0, maxRows + 1);
            }

            for (int type = 0; type < tilesByType.GetLength(0); type++)
            {
                tilesByType[type] = new List<Tile>();
            }

            //Group the tiles of the rows by type
            foreach (int row in rows)
            {
                for (int col = 0; col <= maxCols; col++)
                {
                    Tile tile = player.Tiles[col, row];
                    if (tile != null)
                    {
                        tilesByType[tile.Type - 1].Add(tile);
                    }
                }
            }

            float delay = 100f;
            List<int> shiftColumns = new List<int>();
            // Rows that actually lost a tile, so the row particle is only shown where something
            // exploded.
            List<int> usedRows = new List<int>();
            foreach (List<Tile> tiles in tilesByType)
            {
                //Ensure we have an even count
                if (tiles.Count != 0 && tiles.Count % 2 == 1)
                {
                    // Odd groups lose their last tile so only whole pairs explode.
                    tiles.RemoveAt(tiles.Count - 1);
                }

                if (tiles.Count >= 2)
                {
                    int count = 0;
                    foreach (Tile tile in tiles)
                    {
                        if (!shiftColumns.Contains(tile.Col))
                        {
                            shiftColumns.Add(tile.Col);
                        }
                        if (!usedRows.Contains(tile.Row))
                        {
                            usedRows.Add(tile.Row);
                        }
                        delay += 150f;
                        tile.Explode(delay, new RumbleValues(0.25f, 0f, 150), cursor, true, count % 2 == 0);
                        count++;
                        result = true;
                    }
                }
            }

            // Columns are shifted down after every explosion has been queued, as in RemoveTiles.
            foreach (int col in shiftColumns)
            {
                player.ShiftDown(col, false);
            }

            //Show a particle across each row
            foreach (int row in usedRows)
            {
                // The particle crosses the full board width at the row's tile Y plus 30, taken
                // from column 0 of TilePositions.
                new PowerUpParticle(this, new Vector2(player.Viewport.X, player.TilePositions[0, row].Y + 30f), new Vector2(player.Viewport.X + player.Viewport.Width, player.TilePositions[0, row].Y + 30f));
            }

            return result;
        }

        //***********************************************************************************
        //Timed power up while in rain mode
        //***********************************************************************************
        private bool JadeOfCacoch()
        {
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }
            // Only usable while the player is in rain mode; otherwise it counts as a failed
            // action.
            if (!player.IsInRainMode)
            {
                return false;
            }

            // The timer is given the player and this power-up; no position is passed, unlike
            // DivineItzamna.
            new PowerUpTimer(player, this);
            Instance.PlaySound(AudioEffects.JadeOfCacoch);
            return true;
        }

        //***********************************************************************************
        //Timed power up while in rain mode
        //***********************************************************************************
        private bool ObsidianCover()
        {
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }
            // Same rain-mode check and timer as JadeOfCacoch, with a different sound.
            if (!player.IsInRainMode)
            {
                return false;
            }

            new PowerUpTimer(player, this);
            Instance.PlaySound(AudioEffects.ObsidianCover);
            return true;
        }

        //***********************************************************************************
        //Timed power up shown beside the points
        //***********************************************************************************
        private bool DivineItzamna()
        {
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            // The timer is shown 180 to the right of the viewport's left edge, 39 below the points
            // display.
            new PowerUpTimer(player, this, new Vector2(player.Viewport.X + 180, player.Points.Position.Y + 39f));
            Instance.PlaySound(AudioEffects.DivineItzamna);
            return true;
        }

        //***********************************************************************************
        //Add time to the player
        //***********************************************************************************
        private bool SunOfGukumatz()
        {
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            // Random.Next excludes its upper bound, hence the + 1: a MinimumDelay of 5 and
            // MaximumDelay of 10 give 5 to 10 inclusive, used here as a time amount.
            int time = HelperFunctions.Random.Next(Settings.MinimumDelay, Settings.MaximumDelay + 1);
            player.Points.IncrementTime(cursor, PowerUpParticleEffectsEnum.SunOfGukumatz, time);
            Instance.PlaySound(AudioEffects.SunOfGukumatz);
            return true;
        }

        //***********************************************************************************
        //Reduce the remaining falling tiles of the rain mode
        //***********************************************************************************
        private bool JaguarLeap()
        {
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }
            if (!player.IsInRainMode)
            {
                return false;
            }

            // Fails when no falling tiles remain, since there is nothing to reduce.
            int remaining = player.RainMode.FallTilesRemaining;
            if (remaining > 0)
            {
                // New count is anywhere from 0 to the current count: 6 remaining becomes a value
                // from 0 to 6, so it may stay unchanged.
                player.RainMode.FallTilesRemaining = HelperFunctions.Random.Next(0, remaining + 1);
                ParticleAroundCursor(player);
                Instance.PlaySound(AudioEffects.JaguarLeap);
                return true;
            }
            return false;
        }

        //***********************************************************************************
        //Fill a random open column of the opponent with tiles of one type
        //***********************************************************************************
        private bool PlumedSerpent()
        {
            bool result = false;
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }
            if (player.Opponent == null || player.Opponent.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            //Get opponent
            Player opponent = player.Opponent;

            //Find the columns that are not full
            List<int> columns = new List<int>();
            // A column is open when its top cell, row 0, is empty.
            for (int col = 0; col <= oppMaxCols; col++)
            {
                if (opponent.Tiles[col, 0] == null)
                {
                    columns.Add(col);
                }
            }

            if (columns.Count == 0)
            {
                return result;
            }

            //Select a column and count the empty cells
            int column = columns[HelperFunctions.Random.Next(0, columns.Count)];
            // Counts every empty cell in the column, including gaps below occupied cells.
            int empty = 0;
            for (int row = 0; row <= oppMaxRows; row++)
            {
                if (opponent.Tiles[column, row] == null)
                {
                    empty++;
                }
            }

            //Ensure we have an even count
            if (empty % 2 == 1)
            {
                // Rounded down to an even count: five empty cells give four new tiles.
                empty--;
            }

            if (empty < 2)
            {
                return result;
            }

            //Fill the column from the bottom
            int type = HelperFunctions.Random.Next(0, opponent.UniqueTiles);
            float delay = 0f;
            // Fills from the bottom up and stops once the even count is used, so with five empty
            // cells the top one stays empty.
            for (int row = oppMaxRows; row >= 0; row--)
            {
                if (opponent.Tiles[column, row] == null)
                {
                    Tile tile = opponent.CreateTile(type, column, row, true);
                    opponent.Tiles[column, row] = tile;
                    delay += 150f;
                    // The particle starts above the screen at a height that grows with the column,
                    // 240 per column (column 2 starts at -480), and each tile is delayed 150 more
                    // than the previous one.
                    new PowerUpParticle(this, new Vector2(tile.Center.X, -(60 * tile.Col * 4)), tile.Center, delay);
                    result = true;
                    empty--;
                    if (empty == 0)
                    {
                        break;
                    }
                }
            }

            // Reached only after at least two tiles were placed, so the sound accompanies a
            // success.
            Instance.PlaySound(AudioEffects.PlumedSerpent);
            return result;
        }

        //***********************************************************************************
        //Add tiles of one type to the opponent with lightning
        //***********************************************************************************
        private bool BoltOfBitol()
        {
            bool result = false;
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }
            if (player.Opponent == null || player.Opponent.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            //Get opponent
            Player opponent = player.Opponent;

            //Find the columns that are not full
            List<int> columns = new List<int>();
            for (int col = 0; col <= oppMaxCols; col++)
            {
                if (opponent.Tiles[col, 0] == null)
                {
                    columns.Add(col);
                }
            }

            if (columns.Count == 0)
            {
                return result;
            }

            // maxTiles stays 0 in the several-column case, where each open column gets one tile;
            // it is only set in the single-column case.
            int maxTiles = 0;
            int count = 0;
            if (columns.Count > 1)
            {
                //One tile per column - ensure we have an even count of columns
                if (columns.Count % 2 == 1)
                {
                    // Drops the last open column when their number is odd: five open columns give
                    // four tiles.
                    columns.RemoveAt(columns.Count - 1);
                }
            }
            else
            {
                //Only one column, so fill an even count of empty cells in it
                for (int row = 0; row <= oppMaxRows; row++)
                {
                    if (opponent.Tiles[columns[0], row] == null)
                    {
                        maxTiles++;
                    }
                }

                // A single column is filled with an even count of its empty cells; fewer than two
                // means failure.
                if (maxTiles > 1)
                {
                    if (maxTiles % 2 == 1)
                    {
                        maxTiles--;
                    }
                }
                else
                {
                    return result;
                }
            }

            int type = HelperFunctions.Random.Next(0, opponent.UniqueTiles);
            // Starts at 600 and grows by 200 per tile, so the first bolt lands at 800.
            float delay = 600f;
            foreach (int col in columns)
            {
                for (int row = oppMaxRows; row >= 0; row--)
                {
                    if (opponent.Tiles[col, row] == null)
                    {
                        Tile tile = opponent.CreateTile(type, col, row, true);
                        opponent.Tiles[col, row] = tile;
                        delay += 200f;
                        // Each new tile gets a bolt from the start of the flight plus the sprite
                        // origin to the tile's centre.
                        lightning.Add(new Lightning(1, Vector2.Add(from, center), tile.Center, delay));
                        result = true;

                        // With several columns only the lowest empty cell of each column is
                        // filled.
                        if (maxTiles == 0)
                        {
                            break;
                        }

                        count++;
                        // With one column the method returns as soon as the even count has been
                        // placed.
                        if (count == maxTiles)
                        {
                            return true;
                        }
                    }
                }
            }

            return result;
        }

        //***********************************************************************************
        //Add pairs of tiles to the opponent carried by bats
        //***********************************************************************************
        private bool BatOfDeath()
        {
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }
            if (player.Opponent == null || player.Opponent.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            //Get opponent
            Player opponent = player.Opponent;

            int type = 0;
            int created = 0;
            int empty = 0;

            //Find the empty cells and their columns
            List<int> columns = new List<int>(oppMaxCols);
            // A column is listed if it has any empty cell, even one below an occupied cell, and
            // empty counts every such cell on the board.
            for (int col = 0; col <= oppMaxCols; col++)
            {
                for (int row = 0; row <= oppMaxRows; row++)
                {
                    if (opponent.Tiles[col, row] == null)
                    {
                        empty++;
                        if (!columns.Contains(col))
                        {
                            columns.Add(col);
                        }
                    }
                }
            }

            if (empty < 2)
            {
                return false;
            }

            //Number of tiles to add, ensure we have an even count
            int remaining = HelperFunctions.Random.Next(2, empty + 1);
            if (remaining % 2 == 1)
            {
                remaining--;
            }

            // remaining never exceeds the empty cells still left, so the column list cannot run
            // out before it reaches zero.
            while (remaining > 0)
            {
                int column = columns[HelperFunctions.Random.Next(0, columns.Count)];
                // Fills every empty cell of the chosen column from the bottom up until remaining
                // reaches zero.
                for (int row = oppMaxRows; row >= 0; row--)
                {
                    if (opponent.Tiles[column, row] == null)
                    {
                        //New type for each pair
                        if (created % 2 == 0)
                        {
                            // A new type is drawn for every even count, so tiles are created in
                            // pairs of the same type.
                            type = HelperFunctions.Random.Next(0, opponent.UniqueTiles);
                        }

                        Tile tile = opponent.CreateTile(type, column, row, true);
                        opponent.Tiles[column, row] = tile;

                        //Bats start at the cursor or the centre of the board
                        Vector2 start = new Vector2(player.Viewport.X + player.Viewport.Width / 2, player.Viewport.Y + player.Viewport.Height / 2);
                        if (cursor != null && cursor.Tile != null)
                        {
                            start = cursor.Tile.Center;
                        }
                        // One bat per new tile, flying from the start point to the tile's centre.
                        bats.Add(new Bat(start, tile.Center));

                        created++;
                        remaining--;
                        if (remaining == 0)
                        {
                            break;
                        }
                    }
                }

                //Column is full
                if (opponent.Tiles[column, 0] != null)
                {
                    // A column whose top cell is now occupied has no empty cells left and is
                    // dropped so it is not picked again.
                    columns.Remove(column);
                }
            }

            Instance.PlaySound(AudioEffects.BatOfDeath);
            return true;
        }

        //***********************************************************************************
        //Fill all empty cells of the opponent with timed tiles
        //***********************************************************************************
        private bool ZipacnaArrogance()
        {
            bool result = false;
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }
            if (player.Opponent == null || player.Opponent.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            //Get opponent
            Player opponent = player.Opponent;

            int type = 0;
            int created = 0;
            // Fills every empty cell of the opponent, column by column and from the bottom up,
            // with pairs of the same type; an odd number of empty cells leaves the last tile
            // without a partner.
            for (int col = 0; col <= oppMaxCols; col++)
            {
                for (int row = oppMaxRows; row >= 0; row--)
                {
                    if (opponent.Tiles[col, row] == null)
                    {
                        //New type for each pair
                        if (created % 2 == 0)
                        {
                            type = HelperFunctions.Random.Next(0, opponent.UniqueTiles);
                        }

                        Tile tile = opponent.CreateTile(type, col, row, true);
                        opponent.Tiles[col, row] = tile;
                        // Each new tile gets its own timer at its centre, given the opponent, the
                        // tile and this power-up.
                        new PowerUpTimer(opponent, tile, this, tile.Center);
                        created++;
                        result = true;
                    }
                }
            }

            Instance.PlaySound(AudioEffects.ZipacnaArrogance);
            return result;
        }

        //***********************************************************************************
        //Timed power up on the opponent while in rain mode
        //***********************************************************************************
        private bool PumaStride()
        {
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }
            if (player.Opponent == null || player.Opponent.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            //Get opponent
            Player opponent = player.Opponent;
            if (!opponent.IsInRainMode)
            {
                return false;
            }

            // The timer sits at the horizontal centre of the opponent's board, 64 below its top.
            new PowerUpTimer(opponent, this, new Vector2(opponent.Viewport.X + opponent.Viewport.Width / 2, opponent.Viewport.Y + 64));
            Instance.PlaySound(AudioEffects.PumaStride);
            return true;
        }

        //***********************************************************************************
        //Add falling tiles to the rain mode of the opponent
        //***********************************************************************************
        private bool CoyopaRevenge()
        {
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }
            if (player.Opponent == null || player.Opponent.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            //Get opponent
            Player opponent = player.Opponent;
            // Adds a random count between MinimumDelay and MaximumDelay inclusive to the
            // opponent's remaining falling tiles.
            opponent.RainMode.FallTilesRemaining += HelperFunctions.Random.Next(Settings.MinimumDelay, Settings.MaximumDelay + 1);
            // Marks the opponent's cursors, not the player's, to show where the effect landed.
            ParticleAroundCursor(opponent);
            Instance.PlaySound(AudioEffects.CoyopaRevenge);
            return true;
        }

        //***********************************************************************************
        //Remove time from the opponent
        //***********************************************************************************
        private bool IxtabKiss()
        {
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }
            if (player.Opponent == null || player.Opponent.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            //Get opponent
            Player opponent = player.Opponent;

            //Never remove more time than the opponent has
            int time = HelperFunctions.Random.Next(Settings.MinimumDelay, Settings.MaximumDelay + 1);
            // Limited to the opponent's remaining time, truncated to whole units: with 3.7 left
            // and 5 drawn, 3 is removed.
            if (opponent.Points.Timer < time)
            {
                time = (int)opponent.Points.Timer;
            }

            // The negative amount makes IncrementTime remove time.
            opponent.Points.IncrementTime(cursor, PowerUpParticleEffectsEnum.IxtabKiss, -time);
            Instance.PlaySound(AudioEffects.IxtabKiss);
            return true;
        }

        //***********************************************************************************
        //Timed power up on the cursors of the opponent
        //***********************************************************************************
        private bool GraspOfCizin()
        {
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }
            if (player.Opponent == null || player.Opponent.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            //Get opponent
            Player opponent = player.Opponent;
            // One timer per opponent cursor, each placed at the centre of that cursor's tile.
            foreach (Cursor opponentCursor in opponent.Cursors)
            {
                new PowerUpTimer(opponent, this, opponentCursor.Tile.Center);
            }

            Instance.PlaySound(AudioEffects.GraspOfCizin);
            return true;
        }

        //***********************************************************************************
        //Timed power up on the cursors of the opponent
        //***********************************************************************************
        private bool SerpentBite()
        {
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }
            if (player.Opponent == null || player.Opponent.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            //Get opponent
            Player opponent = player.Opponent;
            // Same placement as GraspOfCizin, with a different sound.
            foreach (Cursor opponentCursor in opponent.Cursors)
            {
                new PowerUpTimer(opponent, this, opponentCursor.Tile.Center);
            }

            Instance.PlaySound(AudioEffects.SerpentBite);
            return true;
        }

        //***********************************************************************************
        //Shuffle the bottom two rows of the opponent
        //***********************************************************************************
        private bool ToltexAnger()
        {
            // The lower row is passed first because ShuffleTiles counts rows downward: these are
            // the bottom two rows.
            bool result = ShuffleTiles(oppMaxRows, oppMaxRows - 1);
            if (result)
            {
                Instance.PlaySound(AudioEffects.ToltexAnger);
            }
            return result;
        }

        //***********************************************************************************
        //Shuffle all rows except the bottom two of the opponent
        //***********************************************************************************
        private bool ToltexRage()
        {
            // Rows 0 to oppMaxRows - 2, the part of the board that ToltexAnger does not touch.
            bool result = ShuffleTiles(oppMaxRows - 2, 0);
            if (result)
            {
                Instance.PlaySound(AudioEffects.ToltexRage);
            }
            return result;
        }

        //***********************************************************************************
        //Shuffle all rows of the opponent
        //***********************************************************************************
        private bool ToltexWrath()
        {
            // The whole opponent board.
            bool result = ShuffleTiles(oppMaxRows, 0);
            if (result)
            {
                Instance.PlaySound(AudioEffects.ToltexWrath);
            }
            return result;
        }

        //***********************************************************************************
        //Add swaps to the player
        //***********************************************************************************
        private bool ActionSwap()
        {
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            // The Min and Max delay settings are used here as an inclusive range for the number of
            // swaps added.
            int swaps = HelperFunctions.Random.Next(Settings.MinimumDelay, Settings.MaximumDelay + 1);
            player.Points.AddSwaps(cursor, swaps);
            Instance.PlaySound(AudioEffects.ActionSwap);
            return true;
        }

        //***********************************************************************************
        //Add shifts to the player
        //***********************************************************************************
        private bool ActionShift()
        {
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return false;
            }

            // The same inclusive range as ActionSwap, used here for the number of shifts added.
            int shifts = HelperFunctions.Random.Next(Settings.MinimumDelay, Settings.MaximumDelay + 1);
            player.Points.AddShifts(cursor, shifts);
            Instance.PlaySound(AudioEffects.ActionShift);
            return true;
        }

        //***********************************************************************************
        //Show particles around the tiles under the cursors of a player
        //***********************************************************************************
        private void ParticleAroundCursor(Player player)
        {
            // The parameter hides the player field, so this can mark either the player's or the
            // opponent's cursors.
            if (player == null || player.RealStatus != PlayerStatusEnum.Playing)
            {
                return;
            }

            Tile tile;
            // Cursors flagged for removal or without a tile are skipped.
            foreach (Cursor playerCursor in player.Cursors)
            {
                if (playerCursor != null && !playerCursor.ToRemove)
                {
                    tile = playerCursor.Tile;
                    if (tile != null)
                    {
                        // Four particles trace a 64 by 60 rectangle from the tile's position:
                        // along the top, down the right side, back along the bottom and up the
                        // left side.
                        new PowerUpParticle(this, new Vector2(tile.Position.X, tile.Position.Y), new Vector2(tile.Position.X + 64f, tile.Position.Y));
                        new PowerUpParticle(this, new Vector2(tile.Position.X + 64f, tile.Position.Y), new Vector2(tile.Position.X + 64f, tile.Position.Y + 60f));
                        new PowerUpParticle(this, new Vector2(tile.Position.X + 64f, tile.Position.Y + 60f), new Vector2(tile.Position.X, tile.Position.Y + 60f));
                        new PowerUpParticle(this, new Vector2(tile.Position.X, tile.Position.Y + 60f), new Vector2(tile.Position.X, tile.Position.Y));
                    }
                }
            }
        }

        //***********************************************************************************
        //Update
        //***********************************************************************************
        public void Update(GameTime gameTime)
        {
            // Movement, events and animations run only for power-ups with a player ID.
            if (playerID != "")
            {
                if (toRemove)
                {
                    // Returning here also skips the rotation below once the power-up is flagged.
                    return;
                }

                //Remove once arrived and all animations are finished
                if (hasArrived && lightning.Count == 0 && bats.Count == 0 && birds.Count == 0)
                {
                    // The flag is set only after arrival and after every lightning, bat and bird
                    // animation has finished, so effects drawn by this object are not cut short.
                    toRemove = true;
                    return;
                }

                //Raise event that power up object arrived
                if (!hasArrived && position.Equals(to))
                {
                    // Detected at the start of the Update after the one that set position to the
                    // target, so Arrived is raised one frame after arrival.
                    hasArrived = true;
                    if (arrived != null)
                    {
                        arrived(this, new PowerUpEventArgs(this, playerID));
                    }
                }

                //Move along the bezier line
                if (!hasArrived)
                {
                    // Example: movementSpeed 2.5 and a 1/60 second frame add about 0.0067 per
                    // frame, so the flight takes about 150 frames, or 2.5 seconds.
                    movementTimer += (float)gameTime.ElapsedGameTime.TotalSeconds / movementSpeed;
                    movementTimer = MathHelper.Clamp(movementTimer, 0f, 1f);
                    // At 1 the target is assigned exactly, so the equality check above will match
                    // on the next frame.
                    position = (movementTimer < 1f) ? BezierPoint(movementTimer, from, p1, p2, to) : to;

                    if (effect != null)
                    {
                        // The trail is emitted width / 2 above the current position.
                        effect.Trigger(new Vector2(position.X, position.Y - width / 2));
                    }
                }

                //Lightning
                if (lightning != null && lightning.Count > 0)
                {
                    // Iterates backwards so removing finished or null strikes does not skip the
                    // next entry.
                    for (int i = lightning.Count - 1; i >= 0; i--)
                    {
                        Lightning strike = lightning[i];
                        if (strike == null || strike.IsFinished)
                        {
                            lightning.RemoveAt(i);
                        }
                        else
                        {
                            strike.Update(gameTime);
                        }
                    }
                }

                //Bats
                if (bats != null && bats.Count > 0)
                {
                    bats.Update(gameTime);
                }

                //Birds
                if (birds != null && birds.Count > 0)
                {
                    birds.Update(gameTime);
                }
            }

            //Rotation
            if (!hasArrived)
            {
                // Turns the icon by 2 radians per second of elapsed time; this runs for any
                // power-up that has not arrived, including ones without a player ID.
                rotationTimer += (float)gameTime.ElapsedGameTime.TotalSeconds * 2f;
                rotation += rotationTimer;
                // Keeps rotation between 0 and one full turn.
                rotation %= circle;
                rotationTimer = 0f;
            }
        }

        //***********************************************************************************
        //Draw
        //***********************************************************************************
        public void Draw(SpriteBatch spriteBatch, float scale)
        {
            // Without a sprite nothing is drawn, not even the lightning, bats or birds.
            if (sprite == null)
            {
                return;
            }

            if (!hasArrived)
            {
                if (SpriteManager.PowerUpBack != null)
                {
                    // The background image spins about its own centre by rotation, while the
                    // sprite on top is drawn without rotation about the origin from the settings.
                    spriteBatch.Draw(SpriteManager.PowerUpBack, position, null, Color.White, rotation, new Vector2(SpriteManager.PowerUpBack.Width / 2, SpriteManager.PowerUpBack.Height / 2), scale, SpriteEffects.None, 0f);
                }
                spriteBatch.Draw(sprite, position, null, Color.White, 0f, center, scale, SpriteEffects.None, 0f);
            }

            if (lightning != null && lightning.Count > 0)
            {
                // Lightning, bats and birds keep drawing after arrival, as they run on after the
                // icon stops.
                lightning.ForEach(l => l.Draw(spriteBatch));
            }

            if (bats != null && bats.Count > 0)
            {
                bats.Draw(spriteBatch);
            }

            if (birds != null && birds.Count > 0)
            {
                birds.Draw(spriteBatch);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Draws at normal size.
            Draw(spriteBatch, 1f);
        }
    }
}
