#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Sybetra.Interface
{
    /// <summary>
    /// The screen manager is a component which manages one or more GameScreen
    /// instances. It keeps a stack of screens, calls their Update and Draw
    /// methods, and routes input to the topmost screen that has focus.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        #region Fields

        List<GameScreen> screens = new List<GameScreen>();
        List<GameScreen> screensToUpdate = new List<GameScreen>();

        InputState input = new InputState();

        SpriteFont font;
        Texture2D blankTexture;

        bool isInitialized;

        #endregion

        #region Properties

        /// <summary>
        /// A sprite batch shared by all the screens; each screen calls Begin and End itself.
        /// </summary>
        public SpriteBatch SpriteBatch { get; private set; }

        /// <summary>
        /// The default menu font, loaded on first use.
        /// </summary>
        public SpriteFont Font
        {
            get
            {
                if (font == null)
                    font = Game.Content.Load<SpriteFont>(Assets.MenuFont);
                return font;
            }
        }

        public GraphicsDeviceManager GraphicsDeviceManager { get; private set; }

        /// <summary>
        /// The input read this frame and handed to the screen that has focus.
        /// </summary>
        public InputState Input
        {
            get { return input; }
        }

        /// <summary>
        /// The players' profiles, and the player who controls the menus.
        /// </summary>
        public ProfileCollection Profiles { get; private set; }

        /// <summary>
        /// The storage device the game saves to.
        /// </summary>
        public StorageHelper Device { get; private set; }

        /// <summary>
        /// The awards given so far; null when the game gives none.
        /// </summary>
        public AwardsComponent AwardsComponent { get; set; }

        #endregion

        #region Initialization

        /// <summary>
        /// Constructs a new screen manager for a game that has a GraphicsDeviceManager.
        /// </summary>
        public ScreenManager(Game game)
            : base(game)
        {
            GraphicsDeviceManager = (GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager));
            Profiles = new ProfileCollection();
            Device = new StorageHelper();
        }

        public override void Initialize()
        {
            base.Initialize();

            isInitialized = true;
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);

            blankTexture = new Texture2D(GraphicsDevice, 1, 1);
            blankTexture.SetData(new[] { Color.White });

            // Screens added before the manager was initialized load now.
            foreach (GameScreen screen in screens)
                screen.LoadContent();
        }

        protected override void UnloadContent()
        {
            foreach (GameScreen screen in screens)
                screen.UnloadContent();
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Reads the input, then updates every screen from the top down. Only the top screen
        /// that is on or coming on gets the input; a screen that is not a popup covers the
        /// screens beneath it.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            input.Update();

            // Copy the stack, so screens can be added or removed while it is updated.
            screensToUpdate.Clear();
            screensToUpdate.AddRange(screens);

            bool otherScreenHasFocus = false;
            bool coveredByOtherScreen = false;

            while (screensToUpdate.Count > 0)
            {
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);
                        otherScreenHasFocus = true;
                    }

                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        /// <summary>
        /// Draws every screen that is not hidden, from the bottom up.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            foreach (GameScreen screen in GetScreens())
            {
                if (screen.ScreenState == ScreenState.Hidden)
                    continue;

                screen.Draw(gameTime);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Loads a screen and puts it on top of the stack.
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;

            if (isInitialized)
                screen.LoadContent();

            screens.Add(screen);
        }

        /// <summary>
        /// Removes a screen at once, without a transition. Use GameScreen.ExitScreen to let
        /// it transition off first. A screen that is no longer on the stack is left alone.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            if (!screens.Remove(screen))
                return;

            screensToUpdate.Remove(screen);

            if (isInitialized)
                screen.UnloadContent();
        }

        /// <summary>
        /// A copy of the stack, bottom first, including the screens still transitioning off.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>
        /// Draws a black rectangle over the whole viewport, with an alpha from 0 to 255. Used
        /// to darken the screens beneath a popup; it runs its own Begin and End.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            SpriteBatch.Begin();
            SpriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height),
                             new Color(0, 0, 0, alpha));
            SpriteBatch.End();
        }

        /// <summary>
        /// The stored profile of the given player, or null when that player has none.
        /// </summary>
        public Profile GetProfile(PlayerIndex? playerIndex)
        {
            foreach (Profile profile in Profiles)
            {
                if (profile.PlayerIndex == playerIndex)
                    return profile;
            }
            return null;
        }

        /// <summary>
        /// The index of the profile in Profiles, or -1.
        /// </summary>
        public int GetPlayerPosition(Profile profile)
        {
            return Profiles.IndexOf(profile);
        }

        #endregion
    }
}
