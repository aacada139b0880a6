/*
 * Tests the screen layer on its own. ScreenGame starts a bare game with one ScreenManager, and
 * CountingScreen records the input, draws and unloading the manager gives it. ScreenManagerTests
 * steps the manager by hand with frames of a tenth of a second to check transitions, popups, input
 * focus and profile lookups. InputStateTests builds InputState values directly, writing keyboard
 * and pad states into per-player slots. It checks that only new presses count, that a null player
 * means any player and reports who pressed, and how menu directions and pause map to keys, buttons
 * and the stick.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Sybetra.Interface;
using Xunit;

namespace Itza.Tests
{
    /// <summary>
    /// A game holding only a ScreenManager, started for one frame so the manager is loaded.
    /// </summary>
    public class ScreenGame : Game
    {
        public ScreenManager ScreenManager;

        public ScreenGame()
        {
            // The device manager registers itself with the game, so the reference need not be
            // kept.
            new GraphicsDeviceManager(this);
            ScreenManager = new ScreenManager(this);
            Components.Add(ScreenManager);
            RunOneFrame();
        }
    }

    /// <summary>
    /// A screen that counts what the manager asks of it, and exits when a menu select reaches it.
    /// </summary>
    class CountingScreen : GameScreen
    {
        /// <summary>
        /// Counts of HandleInput and Draw calls; Unloaded is set when the manager unloads the
        /// screen after removing it.
        /// </summary>
        public int Inputs, Draws;
        public bool Unloaded;

        public CountingScreen(bool popup, double transitionSeconds)
        {
            IsPopup = popup;
            // The same time serves both directions; with frames of 0.1 seconds, 0.5 takes five
            // frames each way and 0 ends a transition at once.
            TransitionOnTime = TimeSpan.FromSeconds(transitionSeconds);
            TransitionOffTime = TimeSpan.FromSeconds(transitionSeconds);
        }

        public override void UnloadContent() { Unloaded = true; }
        public override void Draw(GameTime gameTime) { Draws++; }

        public override void HandleInput(InputState input)
        {
            Inputs++;
            PlayerIndex playerIndex;
            // Only a select from the controlling player exits the screen; with a null controlling
            // player any player's select counts.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
                ExitScreen();
        }
    }

    /// <summary>
    /// One ScreenGame is shared by all tests in this class, and the collection keeps them from
    /// running alongside other tests in the same collection.
    /// </summary>
    [Collection("Game")]
    public class ScreenManagerTests : IClassFixture<ScreenGame>
    {
        readonly ScreenManager manager;
        /// <summary>
        /// Each frame reports 0.1 seconds elapsed, which sets how far a transition moves per
        /// Update.
        /// </summary>
        readonly GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1));

        public ScreenManagerTests(ScreenGame game)
        {
            manager = game.ScreenManager;
            // The manager is shared, so each test starts by removing the screens and profiles left
            // by the one before.
            foreach (GameScreen screen in manager.GetScreens())
                manager.RemoveScreen(screen);
            manager.Profiles.Clear();
        }

        /// <summary>
        /// Each frame updates and then draws the manager once.
        /// </summary>
        void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                manager.Update(frame);
                manager.Draw(frame);
            }
        }

        [Fact]
        public void ExitedScreenTransitionsOffAndIsThenRemoved()
        {
            CountingScreen screen = new CountingScreen(false, 0.5);
            manager.AddScreen(screen, null);
            // Five frames of 0.1 seconds finish the 0.5-second transition on; after the sixth the
            // screen is Active and fully opaque.
            Frames(6);
            Assert.Equal(ScreenState.Active, screen.ScreenState);
            Assert.Equal(255, screen.TransitionAlpha);

            screen.ExitScreen();
            // Each frame moves the transition off by 0.1 / 0.5 = 0.2, so two frames leave it
            // partway and the screen still listed.
            Frames(2);
            Assert.Equal(ScreenState.TransitionOff, screen.ScreenState);
            Assert.Contains(screen, manager.GetScreens());
            Assert.InRange(screen.TransitionPosition, 0.3f, 0.5f);

            // Four more frames finish the transition, after which the manager removes the screen
            // and unloads it.
            Frames(4);
            Assert.DoesNotContain(screen, manager.GetScreens());
            Assert.True(screen.Unloaded);

            // Without a transition-off time the screen goes at once.
            CountingScreen quick = new CountingScreen(false, 0);
            manager.AddScreen(quick, null);
            quick.ExitScreen();
            Assert.Empty(manager.GetScreens());
        }

        [Fact]
        public void PopupLeavesScreensBelowDrawnAndAFullScreenHidesThem()
        {
            CountingScreen below = new CountingScreen(false, 0.2);
            CountingScreen popup = new CountingScreen(true, 0.2);
            manager.AddScreen(below, null);
            manager.AddScreen(popup, null);
            // A popup does not cover the screen below, so both stay Active and are drawn every
            // frame.
            Frames(5);
            Assert.Equal(ScreenState.Active, below.ScreenState);
            Assert.Equal(5, below.Draws);
            Assert.Equal(5, popup.Draws);

            CountingScreen cover = new CountingScreen(false, 0.2);
            // The cover is no popup, so within its 0.2-second transition the screens below become
            // Hidden; the one below is drawn once more, six in all, and then no longer.
            manager.AddScreen(cover, null);
            Frames(5);
            Assert.Equal(ScreenState.Hidden, below.ScreenState);
            Assert.Equal(ScreenState.Hidden, popup.ScreenState);
            Assert.Equal(6, below.Draws);
            Assert.Equal(5, cover.Draws);
        }

        [Fact]
        public void OnlyTheFocusedTopScreenGetsInput()
        {
            CountingScreen below = new CountingScreen(false, 0.2);
            CountingScreen popup = new CountingScreen(true, 0.2);
            manager.AddScreen(below, null);
            // Added for player two, the popup takes that player as its ControllingPlayer; as the
            // top screen it gets all three frames' input and the one below gets none.
            manager.AddScreen(popup, PlayerIndex.Two);
            Frames(3);
            Assert.Equal(0, below.Inputs);
            Assert.Equal(3, popup.Inputs);
            Assert.True(popup.IsActive);
            Assert.False(below.IsActive);

            // A test puts its states in after the manager has read the devices, then hands
            // them to the focused screen. Player One's Enter is not the popup's player's.
            InputState input = manager.Input;
            input.CurrentKeyboardStates[0] = new KeyboardState(Keys.Enter);
            popup.HandleInput(input);
            Assert.False(popup.IsExiting);
            // Pad slot 1 is player two's, and A on it is a menu select, so the popup exits.
            input.CurrentGamePadStates[1] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A);
            popup.HandleInput(input);
            Assert.True(popup.IsExiting);

            // Once the popup transitions off, the screen below has the focus.
            Frames(1);
            // The exiting popup, still partway through its transition off, no longer takes input,
            // so the screen below gets this frame's.
            Assert.Equal(1, below.Inputs);
            Assert.True(below.IsActive);
        }

        [Fact]
        public void GetProfileReturnsTheStoredProfileOrNull()
        {
            Profile two = new Profile(PlayerIndex.Two);
            manager.Profiles.Add(two);

            // Profiles are looked up by player index; an index with no profile, or a null one,
            // gives null.
            Assert.Same(two, manager.GetProfile(PlayerIndex.Two));
            Assert.Null(manager.GetProfile(PlayerIndex.One));
            Assert.Null(manager.GetProfile(null));
            // Position goes by the profile object itself: a new profile for the same player index
            // is not in the list and gives -1.
            Assert.Equal(0, manager.GetPlayerPosition(two));
            Assert.Equal(-1, manager.GetPlayerPosition(new Profile(PlayerIndex.Two)));
            // A profile made with only a player index is named from that player's number.
            Assert.Equal("Player 2", two.Gamertag);
        }
    }

    public class InputStateTests
    {
        static GamePadState Pad(params Buttons[] buttons)
        {
            // Both sticks and triggers at rest, with only the given buttons down.
            return new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons);
        }

        [Fact]
        public void OnlyNewPressesCount()
        {
            InputState input = new InputState();
            PlayerIndex playerIndex;

            // The arrays are indexed by player, slot 0 being player one; a key down now and up in
            // the last state is a new press.
            input.CurrentKeyboardStates[0] = new KeyboardState(Keys.Enter);
            Assert.True(input.IsMenuSelect(null, out playerIndex));

            // Held in both states, the same key is no longer a new press.
            input.LastKeyboardStates[0] = new KeyboardState(Keys.Enter);
            Assert.False(input.IsMenuSelect(null, out playerIndex));

            // B on the pad is a cancel, under the same rule.
            input.CurrentGamePadStates[0] = Pad(Buttons.B);
            Assert.True(input.IsMenuCancel(PlayerIndex.One, out playerIndex));
            input.LastGamePadStates[0] = Pad(Buttons.B);
            Assert.False(input.IsMenuCancel(PlayerIndex.One, out playerIndex));
        }

        [Fact]
        public void NullPlayerMeansAnyAndTellsWhoPressed()
        {
            InputState input = new InputState();
            PlayerIndex playerIndex;

            // Slot 2 is player three; asking for any player reports the slot that pressed, while
            // asking for player one ignores it.
            input.CurrentGamePadStates[2] = Pad(Buttons.A);
            Assert.True(input.IsMenuSelect(null, out playerIndex));
            Assert.Equal(PlayerIndex.Three, playerIndex);
            Assert.False(input.IsMenuSelect(PlayerIndex.One, out playerIndex));
            Assert.True(input.IsNewButtonPress(Buttons.A, PlayerIndex.Three, out playerIndex));

            // The keyboard is player one's.
            input.CurrentKeyboardStates[0] = new KeyboardState(Keys.Escape);
            // Escape is a cancel; on keyboard slot 0 it is reported for player one and not seen
            // for player two.
            Assert.True(input.IsMenuCancel(null, out playerIndex));
            Assert.Equal(PlayerIndex.One, playerIndex);
            Assert.False(input.IsNewKeyPress(Keys.Escape, PlayerIndex.Two, out playerIndex));
        }

        [Fact]
        public void MenuDirectionsAndPauseFollowKeysPadAndStick()
        {
            InputState input = new InputState();
            PlayerIndex playerIndex;

            // Up and Right on player one's keyboard, player two's left stick pushed fully down (Y
            // is -1), and Back on player four's pad.
            input.CurrentKeyboardStates[0] = new KeyboardState(Keys.Up, Keys.Right);
            input.CurrentGamePadStates[1] = new GamePadState(new Vector2(0, -1), Vector2.Zero, 0, 0, new Buttons[0]);
            input.CurrentGamePadStates[3] = Pad(Buttons.Back);

            Assert.True(input.IsMenuUp(PlayerIndex.One));
            Assert.True(input.IsMenuRight(PlayerIndex.One, out playerIndex));
            Assert.True(input.IsMenuDown(PlayerIndex.Two));
            // Nothing presses left, so asking for any player gives false.
            Assert.False(input.IsMenuLeft(null, out playerIndex));
            // Back on the pad is a pause, reported for player four; player one's keys and pad hold
            // no pause.
            Assert.True(input.IsPauseGame(null, out playerIndex));
            Assert.Equal(PlayerIndex.Four, playerIndex);
            Assert.False(input.IsPauseGame(PlayerIndex.One, out playerIndex));
        }
    }
}
