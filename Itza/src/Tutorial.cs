/*
 * Walks a player through a fixed sequence of tutorial tasks, each loaded from content with a board
 * location and instruction text. Start sets up the first task's cursor and wrapped text. On each
 * Update, while no points or tiles are animating, the check for currentTask inspects the player's
 * cursor or board and, when satisfied, calls SetNextTask to advance. Tasks are looked up by
 * casting TutorialTaskEnum to a list index, so the loaded list must follow the enum's order. Draw
 * shows the instruction panel, a button icon for the current step, and the tutorial cursor.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Sybetra.Interface;
using ItzaData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Itza
{
    public class Tutorial
    {
        #region Fields
        ItzaData.TutorialTaskEnum currentTask;
        List<ItzaData.TutorialTask> tasks;
        Texture2D back;
        Rectangle backRect;
        Player player;
        Cursor cursor;
        Viewport viewport;
        SpriteFont font;
        string text;

        /// <summary>
        /// A 4x4 grid filled with a fixed pattern in the constructor. It is only exposed through
        /// the Tiles property; nothing in this class reads it.
        /// </summary>
        int[,] tiles = new int[4, 4];

        Button buttonA;
        Button buttonY;
        Button buttonX;
        #endregion

        #region Initialization
        public Tutorial(Player player)
        {
            this.player = player;
            this.viewport = player.Viewport;
            font = SpriteManager.Fonts[(int)FontsEnum.HelpFont];
            // Each entry's Location and Text are read by (int)TutorialTaskEnum, and FirstTile
            // always uses index 0.
            tasks = SpriteManager.Content.Load<List<ItzaData.TutorialTask>>(@"UI\Help\tutorial");
            back = SpriteManager.LevelStartBack;
            currentTask = TutorialTaskEnum.Move;
            // The panel is inset 20 px on each side and 100 px from the top of the player's
            // viewport, and is one third as tall as the background texture. Draw places the text
            // and button icons at offsets inside it.
            backRect = new Rectangle(viewport.X + 20, viewport.Y + 100, viewport.Width - 40, back.Height / 3);
            buttonA = new Button(SpriteManager.Content, font, Buttons.A, "");
            buttonY = new Button(SpriteManager.Content, font, Buttons.Y, "");
            buttonX = new Button(SpriteManager.Content, font, Buttons.X, "");

            Tiles[0, 0] = 0;
            Tiles[1, 0] = 1;
            Tiles[2, 0] = 1;
            Tiles[3, 0] = 1;

            Tiles[0, 1] = 1;
            Tiles[1, 1] = 1;
            Tiles[2, 1] = 0;
            Tiles[3, 1] = 1;

            Tiles[0, 2] = 1;
            Tiles[1, 2] = 0;
            Tiles[2, 2] = 0;
            Tiles[3, 2] = 1;

            Tiles[0, 3] = 0;
            Tiles[1, 3] = 0;
            Tiles[2, 3] = 0;
            Tiles[3, 3] = 0;
        }
        public void Start()
        {
            // Must run before the first Draw, since it sets the text that Draw renders.
            SetNextTask(TutorialTaskEnum.Move);
        }
        #endregion
        public int[,] Tiles
        {
            get { return tiles; }
        }
        public Tile FirstTile
        {
            get { return player.Tiles[tasks[0].Location.Col, tasks[0].Location.Row]; }
        }
        /// <summary>
        /// The tile on the player's board at the current task's location, indexed by column first
        /// and then row.
        /// </summary>
        public Tile RequiredTile
        {
            get { return player.Tiles[tasks[(int)currentTask].Location.Col, tasks[(int)currentTask].Location.Row]; }
        }
        public ItzaData.TutorialTaskEnum CurrentTask
        {
            get { return currentTask; }
        }

        #region Task Checks
        /// <summary>
        /// Counts the non-null tiles in one column across all rows. For example, a column of four
        /// slots with one null gives 3.
        /// </summary>
        int RemainingRows(int col)
        {
            int i = 0;
            for (int row = 0; row < player.Tiles.GetLength(1); row++)
            {
                if (player.Tiles[col, row] != null)
                {
                    i++;
                }
            }
            return i;
        }
        /// <summary>
        /// Replaces the cursor with a new tutorial cursor on every task change, placed on that
        /// task's tile. The text is wrapped 80 px narrower than the panel, which leaves room for
        /// the 20 px text margin used in Draw.
        /// </summary>
        void SetNextTask(ItzaData.TutorialTaskEnum nextTask)
        {
            currentTask = nextTask;
            cursor = new Cursor(player);
            cursor.IsTutorial = true;
            cursor.Tile = player.Tiles[tasks[(int)currentTask].Location.Col, tasks[(int)currentTask].Location.Row];
            text = HelperFunctions.WrapText(font, tasks[(int)currentTask].Text, backRect.Width - 80);
        }
        void CheckMove()
        {
            // Only the player's first cursor is checked. The task completes when that cursor rests
            // on the Move task's location.
            Tile tile = player.Cursors[0].Tile;
            if (tile != null)
            {
                if (tile.Col == tasks[(int)TutorialTaskEnum.Move].Location.Col && tile.Row == tasks[(int)TutorialTaskEnum.Move].Location.Row)
                {
                    SetNextTask(TutorialTaskEnum.SelectFirst);
                }
            }
        }
        void CheckSelectFirst()
        {
            Tile tile = player.Cursors[0].First;
            if (tile != null)
            {
                if (tile.Col == tasks[(int)TutorialTaskEnum.Move].Location.Col && tile.Row == tasks[(int)TutorialTaskEnum.Move].Location.Row)
                {
                    SetNextTask(TutorialTaskEnum.SelectSecond);
                }
            }
        }
        void CheckSelectSecond()
        {
            // Passes once columns 2 and 3 each hold exactly 3 non-null tiles.
            if (RemainingRows(2) == 3 && RemainingRows(3) == 3)
            {
                SetNextTask(TutorialTaskEnum.Swap);
            }
        }
        void CheckSwap()
        {
            // Passes once column 0 has a type 2 tile at row 3 and a type 1 tile at row 2.
            if (player.Tiles[0, 3].Type == 2 && player.Tiles[0, 2].Type == 1)
            {
                SetNextTask(TutorialTaskEnum.Shift);
            }
        }
        void CheckShift()
        {
            if (player.Tiles[3, 2].Type == 2 && player.Tiles[3, 3].Type == 1)
            {
                SetNextTask(TutorialTaskEnum.Finished);
            }
        }
        #endregion

        #region Update and Draw
        public void Update(GameTime gameTime)
        {
            // The checks wait until the points display and the tiles have stopped moving, so the
            // board is read only once it has settled. The cursor is not updated during that time
            // either.
            if (player.Points.IsMoving)
            {
                return;
            }
            if (player.IsTilesMoving)
            {
                return;
            }

            switch (currentTask)
            {
                case ItzaData.TutorialTaskEnum.Move:
                    CheckMove();
                    break;
                case ItzaData.TutorialTaskEnum.SelectFirst:
                    CheckSelectFirst();
                    break;
                case ItzaData.TutorialTaskEnum.SelectSecond:
                    CheckSelectSecond();
                    break;
                case ItzaData.TutorialTaskEnum.Swap:
                    CheckSwap();
                    break;
                case ItzaData.TutorialTaskEnum.Shift:
                    CheckShift();
                    break;
                // Finished has no check, so the tutorial stays on that task.
                default:
                    break;
            }

            if (cursor != null)
            {
                cursor.Update(gameTime);
            }
        }
        public void Draw(SpriteBatch spriteBatch)
        {
            if (player.Points.IsMoving)
            {
                return;
            }

            spriteBatch.Draw(back, backRect, Color.White);
            HelperFunctions.DrawText(spriteBatch, font, text, new Vector2(backRect.X + 20, backRect.Y + 20), Color.White, Color.Black);

            // Each task after Move gets its button icon at a fixed pixel offset inside the panel,
            // drawn with 255 as the last argument. Move gets no icon.
            switch (currentTask)
            {
                case ItzaData.TutorialTaskEnum.SelectFirst:
                    buttonA.Draw(spriteBatch, new Vector2(backRect.X + 186, backRect.Y + 23), 255);
                    break;
                case ItzaData.TutorialTaskEnum.SelectSecond:
                    buttonA.Draw(spriteBatch, new Vector2(backRect.X + 676, backRect.Y + 23), 255);
                    break;
                case ItzaData.TutorialTaskEnum.Swap:
                    buttonY.Draw(spriteBatch, new Vector2(backRect.X + 71, backRect.Y + 54), 255);
                    break;
                case ItzaData.TutorialTaskEnum.Shift:
                    buttonX.Draw(spriteBatch, new Vector2(backRect.X + 625, backRect.Y + 23), 255);
                    break;
                case ItzaData.TutorialTaskEnum.Finished:
                    buttonA.Draw(spriteBatch, new Vector2(backRect.X + 74, backRect.Y + 83), 255);
                    break;
                default:
                    break;
            }

            // The cursor is hidden while tiles move and once the tutorial reaches Finished.
            if (cursor != null && !player.IsTilesMoving && currentTask != ItzaData.TutorialTaskEnum.Finished)
            {
                cursor.Draw(spriteBatch);
            }
        }
        #endregion
    }
}
