using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Sybetra.Interface;
using SpynDoctor;

namespace Itza
{
    /// <summary>
    /// The game: a 1280x720 window whose screens the ScreenManager runs. It opens on the start
    /// screen; once the player who pressed Start has chosen a storage device, that player's data
    /// is loaded and the main menu follows.
    /// </summary>
    public class Itza : Game
    {
        public readonly string GameName = "Itza";
        public readonly string FileScores = "Scores.bin";
        public readonly string FileSave = "SavedGame.xml";
        /// <summary>
        /// One score list per difficulty.
        /// </summary>
        public readonly int MaxScoreLists = 3;
        public readonly int MaxScoresPerList = 100;

        /// <summary>
        /// The top scores, read by SavedGame.LoadScore.
        /// </summary>
        public TopScoreListContainer mScores;
        public OnlineDataSyncManager mSyncManager;

        private GraphicsDeviceManager graphics;
        private ScreenManager screenManager;

        /// <summary>
        /// The running game.
        /// </summary>
        public static Itza Instance { get; private set; }

        public GameMode GameMode { get; set; }

        public AudioManager AudioManager { get; private set; }

        public Itza()
        {
            Instance = this;

            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";

            screenManager = new ScreenManager(this);
            Components.Add(screenManager);
            screenManager.Device.DeviceSelected += Device_DeviceSelected;

            AudioManager = new AudioManager(Content.RootDirectory);
            mSyncManager = new OnlineDataSyncManager();
            Options.SystemVolume = MediaPlayer.Volume;

            screenManager.AddScreen(new BackgroundScreen(), null);
            screenManager.AddScreen(new TitleScreen(1f), null);
            screenManager.AddScreen(new StartScreen(this), null);
        }

        /// <summary>
        /// Plays a sound at the effects volume.
        /// </summary>
        public void PlaySound(AudioEffects effect)
        {
            AudioManager.PlaySound(effect, Options.Settings.EffectsVolume, false);
        }

        /// <summary>
        /// Gives the player who pressed Start a profile with the gamer signed in on that pad, loads
        /// the player's options, progress and the top scores, then opens the main menu.
        /// </summary>
        public void ShowMainMenuScreen(PlayerIndex controllingPlayer)
        {
            Profile profile = screenManager.GetProfile(controllingPlayer);
            if (profile == null)
            {
                profile = new Profile(controllingPlayer);
                screenManager.Profiles.Add(profile);
            }
            profile.Gamer = Gamer.SignedInGamers[controllingPlayer];

            foreach (GameScreen screen in screenManager.GetScreens())
            {
                if (screen is StartScreen)
                    ((StartScreen)screen).LoadingFor(profile.Gamertag);
            }

            Options.Load(screenManager);
            SavedGame.Load(screenManager);
            SavedGame.LoadScore(screenManager);

            LoadingScreen.Load(screenManager, false, controllingPlayer,
                new BackgroundScreen(),
                new TitleScreen(0.5f),
                new MainMenuScreen(true, true));
        }

        /// <summary>
        /// After Start, the main menu follows the device chosen; a device chosen later, from the
        /// options, only has the data read from it again.
        /// </summary>
        private void Device_DeviceSelected(object sender, EventArgs e)
        {
            // Bare Instance names the property here, so the static class is named in full.
            if (global::Itza.Instance.ShowMainMenuScreen)
            {
                global::Itza.Instance.ShowMainMenuScreen = false;
                ShowMainMenuScreen(screenManager.Device.PlayerToPrompt);
            }
            else
            {
                Options.Load(screenManager);
                SavedGame.Load(screenManager);
                SavedGame.LoadScore(screenManager);
            }
        }
    }
}
