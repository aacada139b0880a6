using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Itza
{
    /// <summary>
    /// Plays the game's sounds: one SoundEffect per AudioEffects member, read from
    /// Content/Audio/[member].wav.
    /// </summary>
    public class AudioManager
    {
        private Dictionary<AudioEffects, SoundEffect> effects = new Dictionary<AudioEffects, SoundEffect>();
        private Dictionary<int, SoundEffectInstance> sounds = new Dictionary<int, SoundEffectInstance>();
        // Handles count up from 1, so -1 never names a sound.
        private int lastHandle;

        public AudioManager(string rootDirectory)
        {
            foreach (AudioEffects effect in Enum.GetValues(typeof(AudioEffects)))
            {
                using (Stream stream = TitleContainer.OpenStream(Path.Combine(rootDirectory, "Audio", effect + ".wav")))
                {
                    effects[effect] = SoundEffect.FromStream(stream);
                }
            }
        }

        /// <summary>
        /// The music volume, from 0 to 1.
        /// </summary>
        public float MusicVolume
        {
            get { return MediaPlayer.Volume; }
            set { MediaPlayer.Volume = value; }
        }

        /// <summary>
        /// Plays a sound at the given volume (0 to 1). A loop is kept under the handle returned
        /// until it is stopped; a sound played once is let go when it ends, and when too many
        /// sounds play at once it is not heard.
        /// </summary>
        public int PlaySound(AudioEffects effect, float volume, bool loop)
        {
            if (!loop)
            {
                effects[effect].Play(volume, 0f, 0f);
                return 0;
            }

            SoundEffectInstance sound = effects[effect].CreateInstance();
            sound.Volume = volume;
            sound.IsLooped = true;
            sound.Play();
            sounds.Add(++lastHandle, sound);
            return lastHandle;
        }

        /// <summary>
        /// Stops the sound with this handle, if it is still kept.
        /// </summary>
        public void StopSound(int handle)
        {
            SoundEffectInstance sound;
            if (sounds.TryGetValue(handle, out sound))
            {
                sound.Stop();
                sound.Dispose();
                sounds.Remove(handle);
            }
        }

        /// <summary>
        /// Stops every sound, loops included.
        /// </summary>
        public void StopAllSounds()
        {
            foreach (int handle in sounds.Keys.ToList())
                StopSound(handle);
        }
    }
}
