namespace Itza
{
    /// <summary>
    /// The player's options, kept as XML by Options.
    /// </summary>
    public class Settings
    {
        public DifficultyLevel Difficulty;
        public bool SinglePlayerRainMode;
        public bool ComboMode;
        public float EffectsVolume;
        public float MusicVolume;
        public bool Vibrations;
        public TileType TileType;
        public bool ShowHelpScreen;
        public bool ShowTutorial;

        public Settings Copy()
        {
            return (Settings)MemberwiseClone();
        }

        /// <summary>
        /// Sets the defaults, keeping the two given flags, and returns these settings.
        /// </summary>
        public Settings Default(bool showHelpScreen, bool showTutorial)
        {
            Difficulty = DifficultyLevel.Normal;
            SinglePlayerRainMode = false;
            ComboMode = true;
            EffectsVolume = 1.0f;
            MusicVolume = 1.0f;
            Vibrations = true;
            TileType = TileType.Normal;
            ShowHelpScreen = showHelpScreen;
            ShowTutorial = showTutorial;
            return this;
        }
    }
}
