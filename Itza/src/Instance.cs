using System.Collections.Generic;
using SpynDoctor;

namespace Itza
{
    /// <summary>
    /// Game-wide state and sound calls, reached from anywhere in the game. Members that the running
    /// game holds as well (Itza.Instance) forward to it, so each has one value.
    /// </summary>
    public static class Instance
    {
        /// <summary>
        /// The last level of each mode; SpriteManager loads 60 levels of each.
        /// </summary>
        public const int MaxLevels1Player = 60;
        public const int MaxLevels2Player = 60;

        private static List<ItzaData.MayanFact> mayanFacts = new List<ItzaData.MayanFact>();

        /// <summary>
        /// The facts not yet shown; empty at the start, refilled when it runs out.
        /// </summary>
        public static List<ItzaData.MayanFact> MayanFacts
        {
            get { return mayanFacts; }
        }

        /// <summary>
        /// Set when Start is pressed: once the storage device is chosen, the main menu follows.
        /// </summary>
        public static bool ShowMainMenuScreen { get; set; }

        public static GameMode GameMode
        {
            get { return Itza.Instance.GameMode; }
            set { Itza.Instance.GameMode = value; }
        }

        public static TopScoreListContainer mScores
        {
            get { return Itza.Instance.mScores; }
        }

        public static AudioManager AudioManager
        {
            get { return Itza.Instance.AudioManager; }
        }

        /// <summary>
        /// Plays a sound at the effects volume.
        /// </summary>
        public static void PlaySound(AudioEffects effect)
        {
            Itza.Instance.PlaySound(effect);
        }

        /// <summary>
        /// Plays a sound at the given volume, to let the player hear a new setting.
        /// </summary>
        public static void PlaySound(AudioEffects effect, float volume)
        {
            AudioManager.PlaySound(effect, volume, false);
        }

        /// <summary>
        /// Plays a sound at the effects volume, looped if asked, and returns its handle for
        /// StopSound; the handle is never -1.
        /// </summary>
        public static int PlaySound(AudioEffects effect, bool loop)
        {
            return AudioManager.PlaySound(effect, Options.Settings.EffectsVolume, loop);
        }

        public static void StopSound(int handle)
        {
            AudioManager.StopSound(handle);
        }

        /// <summary>
        /// Stops every sound, loops included.
        /// </summary>
        public static void StopSounds()
        {
            AudioManager.StopAllSounds();
        }
    }
}
