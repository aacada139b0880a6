/*
 * Holds the game's shared textures, fonts, level data, power-up settings and particle effects in
 * static fields. LoadContent must run first: it stores the ScreenManager and ContentManager and
 * loads the menu-level assets, the power-up settings and all 120 levels, and only then builds
 * every particle effect. LoadGameContent reads the stored Content field, so it only works after
 * LoadContent. Update, Draw and Terminate walk the same four effect collections (per-player
 * effects, PowerUps, Trails, Explosions) and swallow any exception they raise. Explosions are
 * updated and drawn only while Options.Settings.TileType is Colored, but Terminate always ends
 * them.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Sybetra;
using Sybetra.Interface;

using ItzaData;

using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using ProjectMercury.Renderers;

namespace Itza
{
    /// <summary>
    /// A helper class to centralize the loading and organization
    /// of game textures.
    /// </summary>
    public static class SpriteManager
    {
        #region Constants

        // The maximum number of Fonts
        public const byte MAX_FONTS = 12;

        // The maximum number of TextEffects
        public const byte MAX_TEXT_EFFECTS = 6;

        // The maximum number of TileTypes
        public const byte MAX_TILE_TYPES = 20;

        // The maximum number of PowerUps
        public const byte MAX_POWERUPS = 24;

        // The maximum number of available PowerUps when in 1 Player mode
        public const byte MAX_POWERUPS_1PLAYER = 12;

        #endregion

        #region Declarations

        // An array containing the # of available moves for a given level
        public static Level[ , ] Levels = new Level[2, 60];

        // A List of Lightning textures
        public static List<Texture2D> Lightning = new List<Texture2D>();

        // A List of Plants
        public static List<Texture2D> Plants = new List<Texture2D>();

        // A List containing all loaded PowerUpSettings
        public static List<PowerUpSettings> PowerUpSettings = new List<PowerUpSettings>();

        // A large stone border containing a Texture2D for each side
        public static List<Texture2D> Borders = new List<Texture2D>();

        // A Collection of the various types of TileTypes
        public static Texture2D Tiles;
        /// <summary>
        /// BlankTile and Lock are set in LoadContent, from the blank and blank_grey tile textures.
        /// </summary>
        public static Texture2D BlankTile;
        public static Texture2D Lock;

        // A Collection of Textures
        public static Texture2D Cursor;
        /// <summary>
        /// GameCursor and the other textures from here to LevelCompleteBack, except
        /// GamertagNoProfile, PowerUpBack, the PowerUp meter textures and BottomGradient, stay null
        /// until LoadGameContent runs.
        /// </summary>
        public static Texture2D GameCursor;
        public static Texture2D Swap;
        public static Texture2D Shift;
        public static Texture2D Pixel;
        public static Texture2D Action;
        public static Texture2D GamertagBack;
        public static Texture2D GamertagNoProfile;
        public static Texture2D GamertagFrame;
        public static Texture2D Heart;
        public static Texture2D TopGradient;
        public static Texture2D BottomGradient;
        public static Texture2D Bat;
        public static Texture2D Bird;
        public static Texture2D Clock;
        public static Texture2D PowerUpBack;
        public static Texture2D PowerUpMedal;
        public static Texture2D PowerUpMeter;
        public static Texture2D PowerUpFillGreen;
        public static Texture2D PowerUpFillBlue;
        public static Texture2D LevelStartBack;
        public static Texture2D LevelCompleteBack;

        // A series of constants defining the margin dimensions
        // of tiles and the top-left positioning
        public const int TILE_SPACER_X = 3;
        /// <summary>
        /// The spacers are int while the start and size constants are byte; all of them are
        /// compile-time constants.
        /// </summary>
        public const int TILE_SPACER_Y = 3;
        public const byte TILE_START_X = 0;
        public const byte TILE_START_Y = 0;
        public const byte TILE_WIDTH = 64;
        public const byte TILE_HEIGHT = 60;

        // A List containing all loaded TextAnimationSettings,
        // which control the screen's Start/End level text
        public static List<TextAnimationSettings> TextEffectsSettings = new List<TextAnimationSettings>(MAX_TEXT_EFFECTS);

        // A SpriteFont List for text drawing
        public static List<SpriteFont> Fonts = new List<SpriteFont>(MAX_FONTS);

        // The list of loaded Mayan Facts
        public static List<MayanFact> MayanFacts;

        // A Collection of Textures designed for player display
        public static Texture2D HelpBorder;
        /// <summary>
        /// HelpBorder and OptionsBorder are set in LoadContent, so they are available on menu
        /// screens before LoadGameContent runs.
        /// </summary>
        public static Texture2D OptionsBorder;

        // Particle effect lists for easy Update/Draw access:
        // screen particle effects per player, PowerUp effects,
        // player trails and tile explosions
        public static List<ParticleEffect>[] Effects = new List<ParticleEffect>[2];
        /// <summary>
        /// PowerUps keeps the order of strPU in LoadParticleEffects: indexes 0 to 3 hold the four
        /// named effects, and the numbered ones follow, so index 4 is effect "0".
        /// </summary>
        public static List<ParticleEffect> PowerUps = new List<ParticleEffect>();
        public static List<ParticleEffect> Trails = new List<ParticleEffect>();
        public static List<ParticleEffect> Explosions = new List<ParticleEffect>();

        /// <summary>
        /// Renders the particles from the particle effects
        /// collections.
        /// </summary>
        private static Renderer particleRenderer;

        /// There is already a reference to the ScreenManager and the class's
        /// ContentManager.
        public static ScreenManager ScreenManager;
        /// <summary>
        /// Set by LoadContent and reused by LoadGameContent and LoadParticleEffects; it is null
        /// until LoadContent runs.
        /// </summary>
        public static ContentManager Content;

        #endregion

        #region Public Methods

        /// <summary>
        /// Load the gamer texture sprites, and
        /// all shared textures.
        /// </summary>
        public static void LoadContent(ScreenManager screenManager, ContentManager content)
        {
            // Both references are stored first because LoadParticleEffects and LoadGameContent
            // read the static fields rather than the parameters.
            ScreenManager = screenManager;
            Content = content;
            BlankTile = content.Load<Texture2D>(@"Textures\Tiles\blank");
            Lock = content.Load<Texture2D>(@"Textures\Tiles\blank_grey");
            
            Cursor = Content.Load<Texture2D>(@"Textures\Cursors\selection");
            GamertagNoProfile = Content.Load<Texture2D>(@"Textures\Cursors\gamertag_noprofile");

            // The position of each font in Fonts is its order of addition, so index 0 is DebugFont
            // and index 11 is ComboFont; inserting or reordering a line here shifts every later
            // index.
            Fonts.Add(content.Load<SpriteFont>(@"Fonts\DebugFont"));
            Fonts.Add(content.Load<SpriteFont>(@"Fonts\ExceptionFont"));
            Fonts.Add(content.Load<SpriteFont>(@"Fonts\HelpFont"));
            Fonts.Add(content.Load<SpriteFont>(@"Fonts\MenuFont"));
            Fonts.Add(content.Load<SpriteFont>(@"Fonts\MenuTitleFont"));
            Fonts.Add(content.Load<SpriteFont>(@"Fonts\TextFont"));
            Fonts.Add(content.Load<SpriteFont>(@"Textures\Fonts\GameTitleFont"));
            Fonts.Add(content.Load<SpriteFont>(@"Fonts\ButtonFont"));
            Fonts.Add(content.Load<SpriteFont>(@"Textures\Fonts\Chimichanga"));
            Fonts.Add(content.Load<SpriteFont>(@"Fonts\CreditsFont"));
            Fonts.Add(content.Load<SpriteFont>(@"Textures\Fonts\PowerUpTitleFont"));
            Fonts.Add(content.Load<SpriteFont>(@"Textures\Fonts\ComboFont"));

            HelpBorder = Content.Load<Texture2D>(@"UI\Help\help_border");
            OptionsBorder = Content.Load<Texture2D>(@"UI\Help\options_border");

            // Borders is indexed by side in this order: 0 left, 1 right, 2 top, 3 bottom.
            Borders.Add(Content.Load<Texture2D>(@"border_left"));
            Borders.Add(Content.Load<Texture2D>(@"border_right"));
            Borders.Add(Content.Load<Texture2D>(@"border_top"));
            Borders.Add(Content.Load<Texture2D>(@"border_bottom"));

            BottomGradient = Content.Load<Texture2D>(@"UI\bottom_gradient");

            PowerUpMedal = Content.Load<Texture2D>(@"PowerUps\powerup_medal");
            PowerUpMeter = Content.Load<Texture2D>(@"PowerUps\powerup_meter");
            PowerUpFillGreen = Content.Load<Texture2D>(@"PowerUps\powerup_fill_green");
            PowerUpFillBlue = Content.Load<Texture2D>(@"PowerUps\powerup_fill_blue");

            // Loads seven textures, plant0 through plant6.
            for (int i = 0; i < 7; i++)
                Plants.Add(Content.Load<Texture2D>(@"Textures\Plants\plant" + i));

            #region Load PowerUp Settings
            // A failed load ends the loop silently, keeping every setting loaded before it, so the
            // list holds only the consecutive settings that loaded from 0 upward.
            try
            {
                // Tries MAX_POWERUPS + 2 = 26 settings, numbered 0 to 25; each entry's Texture
                // comes from the texture asset with the same number.
                for (int i = 0; i < MAX_POWERUPS + 2; i++)
                {
                    PowerUpSettings puSettings = Content.Load<PowerUpSettings>(@"PowerUps\Settings\" + i);
                    puSettings.Texture = Content.Load<Texture2D>(@"PowerUps\Textures\" + i);
                    PowerUpSettings.Add(puSettings);
                }
            }
            catch (Exception)
            {
            }

            // Loaded outside the try block, so a missing powerup_back throws out of LoadContent.
            PowerUpBack = Content.Load<Texture2D>(@"PowerUps\powerup_back");
            #endregion

            #region Load Levels
            // Levels are stored zero-based: player 2, level 60 comes from Levels\2\Level60 and
            // lands in Levels[1, 59].
            for (int iPlayer = 1; iPlayer <= 2; ++iPlayer)
            {
                for (int iLevel = 1; iLevel <= 60; ++iLevel)
                    Levels[iPlayer - 1, iLevel - 1] = Content.Load<Level>(@"Levels\" + iPlayer + @"\Level" + iLevel);
            }
            #endregion

            // Runs last because the trail setup in LoadParticleEffects reads PowerUpSettings and
            // needs ScreenManager for the renderer.
            LoadParticleEffects();
            
        }

        /// <summary>
        /// Loads all of the game-specific sprites.
        /// </summary>
        public static void LoadGameContent()
        {
            // Uses the Content field, so this throws if LoadContent has not stored it yet.
            Tiles = Content.Load<Texture2D>(@"Textures\Tiles\tiles_sheet");

            Swap = Content.Load<Texture2D>(@"UI\Buttons\xboxControllerButtonY");
            
            Shift = Content.Load<Texture2D>(@"UI\Buttons\xboxControllerButtonX");

            GameCursor = Content.Load<Texture2D>(@"Textures\Cursors\cursor");

            Action = Content.Load<Texture2D>(@"Textures\Cursors\actions");

            GamertagBack = Content.Load<Texture2D>(@"Textures\Cursors\gamertag_back");

            GamertagFrame = Content.Load<Texture2D>(@"Textures\Cursors\gamertag_frame");

            Heart = Content.Load<Texture2D>(@"Textures\Cursors\heart");

            Pixel = Content.Load<Texture2D>(@"pixel");

            // TextEffectsSettings is indexed by this order: 0 PointsHover, 1 LevelStartTitle, 2
            // LevelEndTitle, 3 TileCombo, 4 PowerUpTitle, 5 NoSwaps.
            TextEffectsSettings.Add(Content.Load<TextAnimationSettings>(@"Effects\Text\PointsHover"));
            TextEffectsSettings.Add(Content.Load<TextAnimationSettings>(@"Effects\Text\LevelStartTitle"));
            TextEffectsSettings.Add(Content.Load<TextAnimationSettings>(@"Effects\Text\LevelEndTitle"));
            TextEffectsSettings.Add(Content.Load<TextAnimationSettings>(@"Effects\Text\TileCombo"));
            TextEffectsSettings.Add(Content.Load<TextAnimationSettings>(@"Effects\Text\PowerUpTitle"));
            TextEffectsSettings.Add(Content.Load<TextAnimationSettings>(@"Effects\Text\NoSwaps"));

            TopGradient = Content.Load<Texture2D>(@"UI\top_gradient");
            
            Bat = Content.Load<Texture2D>(@"Textures\Effects\bat");

            Clock = Content.Load<Texture2D>(@"Textures\Effects\clock");

            Bird = Content.Load<Texture2D>(@"Textures\Effects\bird");
            // The string concatenation gives Lightning000 and Lightning001.
            for (int i = 0; i < 2; i++)
                Lightning.Add(Content.Load<Texture2D>(@"Textures\Effects\Lightning00" + i));

            LevelStartBack = Content.Load<Texture2D>(@"UI\levelstart");
            LevelCompleteBack = Content.Load<Texture2D>(@"UI\levelcomplete");

            MayanFacts = Content.Load<List<MayanFact>>(@"UI\Help\mayan_facts");
        }

        /// <summary>
        /// Initializes the particle effects specific to the SpriteManager.
        /// </summary>
        private static void LoadParticleEffects()
        {
            #region Initialize Particle Effects

            // The renderer draws through the ScreenManager's GraphicsDeviceManager, so
            // ScreenManager must already be assigned.
            particleRenderer = new SpriteBatchRenderer { GraphicsDeviceService = ScreenManager.GraphicsDeviceManager };

            // Setup the render effects
            string[] strEffects = 
            {
                "CursorMove",
                "LevelComplete",
                "TileExplosion",
                "TileFireball",
                "TileShine",
                "SimpleRain",
                "PowerUps//7",
                "PowerUps//8",
                "PowerUps//16",
                "Fizzle",
                "Clouds0",
                "Clouds1",
                "Clouds2"
            };

            // Both players receive one loaded effect per name, and each list keeps the order of
            // strEffects, so Effects[p][2] is TileExplosion and Effects[p][12] is Clouds2.
            for (int iPlayer = 0; iPlayer < 2; ++iPlayer)
            {
                Effects[iPlayer] = new List<ParticleEffect>();
                foreach (string effect in strEffects)
                {
                    // Each effect is loaded, given its content and initialised before it is
                    // stored, so Update and Draw only ever see ready effects.
                    ParticleEffect pe = Content.Load<ParticleEffect>(@"Effects//" + effect);
                    pe.LoadContent(Content);
                    pe.Initialise();

                    // Add a copy to the effects list
                    Effects[iPlayer].Add(pe);
                }
            }

            // Setup the PowerUp effects
            string[] strPU = 
            {
                // PowerUp effects
                "PowerUpCapture",
                "PowerUpTrail",
                "PowerUpMedal",
                "PowerUpCursor",
                "0", "2", "4", "5", "6", "9", "10", "11", "12", "15", "17", "18", "19", "20"
            };

            // Same load, LoadContent and Initialise sequence as the per-player effects, with the
            // result appended to PowerUps in strPU order.
            foreach (string effect in strPU)
            {
                ParticleEffect pe = Content.Load<ParticleEffect>(@"Effects//PowerUps//" + effect);
                pe.LoadContent(Content);
                pe.Initialise();

                // Add a copy to the PowerUps list
                PowerUps.Add(pe);
            }

            // Player trails
            for (int i = 0; i < MAX_POWERUPS; i ++)
            {
                // Trail i belongs to power-up i, for i from 0 to 23.
                ParticleEffect pe = Content.Load<ParticleEffect>(@"Effects//PowerUps//Trails//" + i);
                pe.LoadContent(Content);
                pe.Initialise();

                // Assumes the first modifier of the Sparkles emitter is a ColourModifier; the cast
                // throws otherwise.
                ColourModifier colourModifier = (ColourModifier)pe["Sparkles"].Modifiers[0];
                // Reads PowerUpSettings[i] with no catch, so this throws unless at least 24
                // power-up settings loaded.
                colourModifier.InitialColour = PowerUpSettings[i].TextColor.ToVector3();
                // Vector3.Zero is black, so the sparkles fade from the power-up's text colour to
                // black.
                colourModifier.UltimateColour = Vector3.Zero;

                // Add a copy to the trails list
                Trails.Add(pe);
            }
            

            // Tile explosions
            List<TileExplosion> tileColors = Content.Load<List<TileExplosion>>(@"Effects//Explosions//Colors");
            // Explosion assets are numbered 1 to 20, so Explosions[0] is the effect for tile type
            // 1 and takes its colour from tileColors[0]; the colour list needs at least 20
            // entries.
            for (int i = 1; i <= MAX_TILE_TYPES; i ++)
            {
                ParticleEffect pe = Content.Load<ParticleEffect>(@"Effects//Explosions//" + i);
                pe.LoadContent(Content);
                pe.Initialise();

                // Adjust the color values on the explosions to match their assigned color
                pe["Small Tiles"].ReleaseColour = (VariableFloat3)tileColors[i - 1].Color.ToVector3();

                // Explosions is only updated and drawn while tiles are Colored, so these tinted
                // effects stay idle in other tile modes.
                Explosions.Add(pe);
            }
            // Called after every effect is loaded.
            particleRenderer.LoadContent(Content);

            #endregion
            
        }

        /// <summary>
        /// Updates the particle effects.
        /// </summary>
        /// <param name="gameTime">A reference to the game's readonly timer.</param>
        public static void Update(GameTime gameTime)
        {
            // If this runs before LoadContent, the Effects entries are still null; the resulting
            // exception is caught and the frame simply updates nothing.
            try
            {
                // Effects advance by real frame seconds, so at 60 frames per second each step is
                // about 0.0167.
                float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
                // All effects for both players advance every frame, whether or not the second
                // player is in the game.
                for (int iPlayer = 0; iPlayer < 2; ++iPlayer)
                {
                    foreach (ParticleEffect pe in Effects[iPlayer])
                        pe.Update(elapsedTime);
                }
                foreach (ParticleEffect pe in PowerUps)
                    pe.Update(elapsedTime);
                foreach (ParticleEffect pe in Trails)
                    pe.Update(elapsedTime);
                // The same Colored check appears in Draw, so explosions are never advanced without
                // also being rendered.
                if (Options.Settings.TileType == TileType.Colored)
                {
                    // A throw from any effect skips every effect after it for this frame, because
                    // one try covers all the loops.
                    foreach (ParticleEffect pe in Explosions)
                        pe.Update(elapsedTime);
                }
            }
            catch
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Draws the particle effects.
        /// </summary>
        public static void Draw()
        {
            // Render order is per-player effects, then PowerUps, then Trails, then Explosions, so
            // later groups draw on top of earlier ones.
            try
            {
                for (int iPlayer = 0; iPlayer < 2; ++iPlayer)
                {
                    foreach (ParticleEffect pe in Effects[iPlayer])
                        particleRenderer.RenderEffect(pe);
                }
                foreach (ParticleEffect pe in PowerUps)
                    particleRenderer.RenderEffect(pe);
                foreach (ParticleEffect pe in Trails)
                    particleRenderer.RenderEffect(pe);
                // Skipped in the same tile modes as in Update.
                if (Options.Settings.TileType == TileType.Colored)
                {
                    foreach (ParticleEffect pe in Explosions)
                        particleRenderer.RenderEffect(pe);
                }
            }
            catch
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Terminates all particle effects from rendering and
        /// removes them from memory.
        /// </summary>
        public static void Terminate()
        {
            // Unlike Update and Draw, explosions are terminated whatever the tile type.
            try
            {
                for (int iPlayer = 0; iPlayer < 2; ++iPlayer)
                {
                    foreach (ParticleEffect pe in Effects[iPlayer])
                        pe.Terminate();
                }
                foreach (ParticleEffect pe in PowerUps)
                    pe.Terminate();
                foreach (ParticleEffect pe in Trails)
                    pe.Terminate();
                // The lists keep their effects after Terminate, so Update and Draw keep walking
                // the same objects afterwards.
                foreach (ParticleEffect pe in Explosions)
                    pe.Terminate();
            }
            catch
            {
                // Do nothing
            }
        }

        #endregion


    }
}
