namespace Sybetra
{
    /// <summary>
    /// Names of the assets the library loads from the game's content.
    /// </summary>
    internal static class Assets
    {
        /// <summary>
        /// The ScreenManager's default font.
        /// </summary>
        public const string MenuFont = @"Fonts\MenuFont";

        /// <summary>
        /// Prefix of the button glyphs, followed by the glyph's name.
        /// </summary>
        public const string ButtonGlyphs = @"UI\Buttons\xboxController";
    }
}
