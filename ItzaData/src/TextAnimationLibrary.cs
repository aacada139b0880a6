/*
 * Defines byte-backed enums for text animation kinds and named text effects, plus a settings class
 * for one animated text effect that the XNA content pipeline fills from content files. Fields
 * marked Optional may be absent from that content, and Copy builds a new settings object with each
 * field carried over.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace ItzaData
{
    public enum TextAnimationType : byte { Number, Text };

    public enum TextEffectsEnum : byte {
        /// <summary>
        /// Each member after NoSwaps is an alias equal to one of the first six, so Mouse and
        /// PointsHover share the value 0; only six distinct values exist.
        /// </summary>
        PointsHover
        ,LevelStartTitle
        ,LevelEndTitle
        ,TileCombo
        ,PowerUpTitle
        ,NoSwaps
        ,Mouse = PointsHover
        ,LevelStart = LevelStartTitle
        ,LevelEnd = LevelEndTitle
        ,Single = TileCombo
        ,TypeWriter = PowerUpTitle
        ,LevelNotice = NoSwaps
    }
    
    /// <summary>
    /// Settings for one animated text effect.
    /// </summary>
    public class TextAnimationSettings
    {
        public TextAnimationType AnimationType;
        [ContentSerializer(Optional = true)]
        public Vector2 Offset;
        public Vector2 Movement;
        [ContentSerializer(Optional = true)]
        public bool[] Center = new bool[2];
        [ContentSerializer(Optional = true)]
        public FontsEnum Font;
        [ContentSerializer(Optional = true)]
        public string TextureName;
        public Color ForeColor;
        /// <summary>
        /// Defaults to true when content omits it; the other optional fields fall back to their
        /// type defaults.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public bool WithShadow = true;

        /// <summary>
        /// These timing and fade fields lack the Optional attribute, so content must provide them.
        /// </summary>
        public float StartDelay;
        public bool StartFadeIn;
        public float EndDelay;
        public bool EndFadeOut;
        [ContentSerializer(Optional = true)]
        public bool Resize;

        /// <summary>
        /// Field-by-field copy of the settings.
        /// </summary>
        public TextAnimationSettings Copy()
        {
            TextAnimationSettings text = new TextAnimationSettings();
            text.AnimationType = this.AnimationType;
            text.Offset = this.Offset;
            text.Movement = this.Movement;
            // The array is assigned, not duplicated, so the copy and the original share one Center
            // array and a change to either shows in both.
            text.Center = this.Center;
            text.Font = this.Font;
            text.TextureName = this.TextureName;
            text.ForeColor = this.ForeColor;
            text.StartDelay = this.StartDelay;
            text.StartFadeIn = this.StartFadeIn;
            text.EndDelay = this.EndDelay;
            text.EndFadeOut = this.EndFadeOut;
            text.WithShadow = this.WithShadow;
            text.Resize = this.Resize;
            return text;
        }
    }
}
