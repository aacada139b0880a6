/*
 * Defines the power-up kinds and the per-kind settings loaded as content. The delay, interval and
 * particle fields are optional and become zero when missing. The texture and its center are
 * ignored by the serializer. Assigning a non-null texture at runtime also computes the center
 * point that is kept with it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ItzaData
{
    /// <summary>
    /// The enumeration is byte-backed; its 26 members run from 0 for IxchelHealing to 25 for
    /// ActionShift.
    /// </summary>
    public enum PowerUpType : byte
    {
        IxchelHealing,
        FlightOfQuetzal,
        RumbleOfCoyopa,
        YalukLightning,
        GiftOfXamanEk,
        CabrakanWish,
        ChaakhRain,
        JadeOfCacoch,
        ObsidianCover,
        DivineItzamna,
        SunOfGukumatz,
        JaguarLeap,
        PlumedSerpent,
        BoltOfBitol,
        BatOfDeath,
        ZipacnaArrogance,
        PumaStride,
        CoyopaRevenge,
        IxtabKiss,
        GraspOfCizin,
        SerpentBite,
        ToltexAnger,
        ToltexRage,
        ToltexWrath,
        ActionSwap,
        ActionShift,
    }

    public class PowerUpSettings
    {
        private Texture2D texture;
        public PowerUpType PowerUpType;
        public string Name;
        public string Description;
        [ContentSerializer(Optional = true)]
        public int MinimumDelay;
        [ContentSerializer(Optional = true)]
        public int MaximumDelay;
        [ContentSerializer(Optional = true)]
        public int MinimumInterval;
        [ContentSerializer(Optional = true)]
        public int MaximumInterval;
        [ContentSerializer(Optional = true)]
        public float ParticleDelay;
        [ContentSerializer(Optional = true)]
        public float ParticleInterval;
        public Color TextColor;
        /// <summary>
        /// Not serialized; the Texture setter fills this in, so it stays zero until a non-null
        /// texture is assigned.
        /// </summary>
        [ContentSerializerIgnore]
        public Vector2 Center;
        [ContentSerializerIgnore]
        public Texture2D Texture
        {
            get { return texture; }
            set
            {
                texture = value;
                // Integer division halves each dimension, so a 65x33 texture gives a center of
                // (32, 16); assigning null leaves the previous center unchanged.
                if (texture != null) { Center = new Vector2(texture.Width / 2, texture.Height / 2); }
            }
        }
        /// <summary>
        /// This field is required in content; the two-element array is only the default for
        /// instances built in code.
        /// </summary>
        public int[] UnlockLevel = new int[2];
    }
}
