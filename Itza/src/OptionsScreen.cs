/*
 * Shows a popup where a player edits game options on a working object taken from
 * Options.Settings.Copy() in LoadContent, assigned back to Options.Settings only on Confirm.
 * HandleInput moves a selection over seven rows and steps or toggles the selected value. It also
 * previews music volume through the audio manager as that value changes. Confirm writes the
 * working settings back and saves them, Cancel restores the saved music volume, Y swaps in
 * defaults and X opens a storage-device prompt; Confirm and Cancel both close through CloseScreen,
 * which also stops the plant animation. Draw lays out labels, values, volume sliders and a button
 * tray around a centred background texture, and LoadContent must run before HandleInput or Draw,
 * since both read the settings and textures it sets.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Sybetra.Interface;

namespace Itza
{
    class OptionsScreen : InfoScreen
    {
        #region Fields

        /// <summary>
        /// Number of rows; it has to equal the length of optionsLabels and the switch cases 0 to 6
        /// in HandleInput, since curSel is clamped to 0..MAX_OPTIONS-1 and Draw indexes
        /// optionsLabels with every value in that range.
        /// </summary>
        private const int MAX_OPTIONS = 7;
        /// <summary>
        /// Draw indexes this by the byte value of settings.Difficulty, so its order has to follow
        /// the DifficultyLevel values from Easy to Hard.
        /// </summary>
        private static readonly string[] difficultyText = new string[]{"Easy", "Normal", "Hard"};
        /// <summary>
        /// Indexed by the byte value of settings.TileType in Draw, in the order Normal then
        /// Colored.
        /// </summary>
        private static readonly string[] tileText = new string[] { "Normal", "Colored" };
        /// <summary>
        /// Row labels in display order; a label's index is the curSel value whose case in
        /// HandleInput edits it, and Draw places row i at 40 * i pixels down.
        /// </summary>
        private static readonly string[] optionsLabels = new string[] { "Difficulty", 
                                                                        "1-Player Rain Mode",
                                                                        "Combo Mode",
                                                                        "Effects",
                                                                        "Music",
                                                                        "Vibrations",
                                                                        "Tile Type" };

        private Button buttonA;
        private Button buttonB;
        private Button buttonY;
        private Button buttonX;

        /// <summary>
        /// Working settings edited by this screen; Options.Settings is only replaced from it on
        /// Confirm.
        /// </summary>
        private Settings settings;
        /// <summary>
        /// Whether buttons A and B fade with the screen transition; only the two-argument
        /// constructor sets these, the other leaves them false, while Y and X always fade.
        /// </summary>
        private bool fadeInButtonA;
        private bool fadeInButtonB;

        private Texture2D back;
        private Texture2D label;
        private Texture2D field;
        private Texture2D arrows;
        private Texture2D volume;
        private Texture2D slider;

        /// <summary>
        /// Selected row, kept in 0..MAX_OPTIONS-1 by clamping rather than wrapping.
        /// </summary>
        private int curSel;

        /// <summary>
        /// Decorative animation updated and drawn with the screen; null until LoadContent creates
        /// it.
        /// </summary>
        private PlantManager plants;
        #endregion

        #region Initialization

        /// <summary>
        /// Both constructors mark the screen as a popup; this one leaves A and B without screen
        /// fade.
        /// </summary>
        public OptionsScreen() : base("Options")
        {
            IsPopup = true;
        }

        public OptionsScreen(bool fadeInButtonA, bool fadeInButtonB) : base("Options")
        {
            IsPopup = true;
            this.fadeInButtonA = fadeInButtonA;
            this.fadeInButtonB = fadeInButtonB;
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            SpriteFont buttonFont = SpriteManager.Fonts[(int)ItzaData.FontsEnum.ButtonFont];

            back = content.Load<Texture2D>("UI\\Help\\helpbox");
            label = content.Load<Texture2D>("UI\\Help\\options_label");
            field = content.Load<Texture2D>("UI\\Help\\options_field");
            arrows = content.Load<Texture2D>("UI\\Help\\options_arrows");
            volume = content.Load<Texture2D>("UI\\Help\\options_volume");
            slider = content.Load<Texture2D>("UI\\Help\\options_volume_slider");

            // From here on every edit goes to this object; HandleInput copies it into
            // Options.Settings only on Confirm.
            settings = Options.Settings.Copy();

            buttonA = new Sybetra.Interface.Button(content, buttonFont, Buttons.A, "Confirm");
            buttonA.UseScreenFade = fadeInButtonA;
            buttonB = new Sybetra.Interface.Button(content, buttonFont, Buttons.B, "Cancel");
            buttonB.UseScreenFade = fadeInButtonB;
            buttonY = new Sybetra.Interface.Button(content, buttonFont, Buttons.Y, "Defaults", Sybetra.Interface.Button.TextAlign.Left);
            buttonY.UseScreenFade = true;
            buttonX = new Sybetra.Interface.Button(content, buttonFont, Buttons.X, "Storage", Sybetra.Interface.Button.TextAlign.Left);
            buttonX.UseScreenFade = true;

            // Each load starts on the Difficulty row.
            curSel = 0;

            plants = new PlantManager(ScreenManager.GraphicsDevice.Viewport);

            base.LoadContent();
        }

        private void CloseScreen()
        {
            // plants stays null if LoadContent never ran, hence the check.
            if (plants != null)
            {
                plants.Terminate();
            }

            ScreenManager.RemoveScreen(this);
        }
        #endregion

        #region Update and Draw

        /// <summary>
        /// The four direction branches form one else-if chain, so at most one row move or value
        /// change happens per call; the Confirm, Cancel, Y and X chain is separate and can fire in
        /// the same call after a value change.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            
            PlayerIndex playerIndex;

            // At the last row the index stays put but the swap sound still plays; the same holds
            // for Up at row 0.
            if (input.IsMenuDown(ControllingPlayer))
            {
                curSel++;
                if (curSel > MAX_OPTIONS - 1)
                {
                    curSel = MAX_OPTIONS - 1;
                }
                // Sounds use the working effects volume, so a changed Effects value is heard
                // before it is saved.
                Instance.PlaySound(AudioEffects.Swap2, settings.EffectsVolume);
            }
            else if (input.IsMenuUp(ControllingPlayer))
            {
                curSel--;

                if (curSel < 0)
                {
                    curSel = 0;
                }

                Instance.PlaySound(AudioEffects.Swap2, settings.EffectsVolume);
            }
            else if (input.IsMenuRight(ControllingPlayer, out playerIndex))
            {
                switch (curSel)
                {
                    case 0: // Game Difficulty
                        // The guard stops stepping past Hard, and the clamp after the increment
                        // also keeps the value within Easy..Hard.
                        if (settings.Difficulty < DifficultyLevel.Hard)
                        {
                            settings.Difficulty += 1;
                            settings.Difficulty = (DifficultyLevel)MathHelper.Clamp((byte)settings.Difficulty, (byte)DifficultyLevel.Easy, (byte)DifficultyLevel.Hard);
                        }
                        break;
                    case 1: // 1-Player Rain Mode
                        settings.SinglePlayerRainMode = !settings.SinglePlayerRainMode;
                        break;
                    case 2: // Combo Mode
                        settings.ComboMode = !settings.ComboMode;
                        break;
                    case 3: // Effects Volume
                        // Steps by 0.1 and caps at 1.0; for example 0.95 becomes 1.05 and is cut
                        // back to 1.0.
                        settings.EffectsVolume += 0.1f;

                        if (settings.EffectsVolume >= 1.0f)
                        {
                            settings.EffectsVolume = 1.0f;
                        }
                        break;
                    case 4: // Music Volume
                        // Same 0.1 step and 1.0 cap as Effects; the result is pushed to the audio
                        // manager after the switch.
                        settings.MusicVolume += 0.1f;

                        if (settings.MusicVolume >= 1.0f)
                        {
                            settings.MusicVolume = 1.0f;
                        }
                        break;
                    case 5: // Vibrations
                        settings.Vibrations = !settings.Vibrations;
                        break;
                    case 6:// Tile Type
                        if (settings.TileType < TileType.Colored)
                        {
                            settings.TileType += 1;
                            settings.TileType = (TileType)MathHelper.Clamp((byte)settings.TileType, (byte)TileType.Normal, (byte)TileType.Colored);
                        }
                        break;
                }

                // Played after the change, so a raised Effects value is heard at its new level.
                Instance.PlaySound(AudioEffects.Swap2, settings.EffectsVolume);

                // Music volume is applied live for preview, even though the setting is not saved
                // until Confirm. Cancel restores the saved volume.
                Instance.AudioManager.MusicVolume = settings.MusicVolume;
            }
            else if (input.IsMenuLeft(ControllingPlayer, out playerIndex))
            {
                // Mirror of the Right branch: list and volume values step down with floors at
                // Easy, Normal and 0.0, and the on/off rows toggle just as Right does.
                switch (curSel)
                {
                    case 0: // Game Difficulty
                        if (settings.Difficulty > DifficultyLevel.Easy)
                        {
                            settings.Difficulty -= 1;
                            settings.Difficulty = (DifficultyLevel)MathHelper.Clamp((byte)settings.Difficulty, (byte)DifficultyLevel.Easy, (byte)DifficultyLevel.Hard);
                        }
                        break;
                    case 1: // 1-Player Rain Mode
                        settings.SinglePlayerRainMode = !settings.SinglePlayerRainMode;
                        break;
                    case 2: // Combo Mode
                        settings.ComboMode = !settings.ComboMode;
                        break;
                    case 3: // Effects Volume
                        // For example 0.05 becomes -0.05 and is raised to 0.0 by the floor.
                        settings.EffectsVolume -= 0.1f;

                        if (settings.EffectsVolume <= 0.0f)
                        {
                            settings.EffectsVolume = 0.0f;
                        }
                        break;
                    case 4: // Music Volume
                        settings.MusicVolume -= 0.1f;

                        if (settings.MusicVolume <= 0.0f)
                        {
                            settings.MusicVolume = 0.0f;
                        }
                        break;
                    case 5: // Vibrations
                        settings.Vibrations = !settings.Vibrations;
                        break;
                    case 6: // Tile Type
                        if (settings.TileType > TileType.Normal)
                        {
                            settings.TileType -= 1;
                            settings.TileType = (TileType)MathHelper.Clamp((byte)settings.TileType, (byte)TileType.Normal, (byte)TileType.Colored);
                        }
                        break;
                }

                Instance.PlaySound(AudioEffects.Swap2, settings.EffectsVolume);

                // Music preview after a step down, restored by Cancel like the Right branch's
                // preview.
                Instance.AudioManager.MusicVolume = settings.MusicVolume;
            }

            // Confirm replaces Options.Settings with a copy of the working settings, saves through
            // Options.Save and closes.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                Options.Settings = settings.Copy();
                Options.Save(ScreenManager);

                Instance.PlaySound(AudioEffects.MenuConfirm);
                CloseScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                // Cancel drops the working settings; music volume is the one value this screen
                // pushes to the audio manager, so it alone is put back.
                Instance.PlaySound(AudioEffects.MenuCancel);
                Instance.AudioManager.MusicVolume = Options.Settings.MusicVolume;
                CloseScreen();
            }
            else if (input.IsNewButtonPress(Buttons.Y, ControllingPlayer, out playerIndex) ||
                     input.IsNewKeyPress(Keys.Y, ControllingPlayer, out playerIndex))
            {
                Instance.PlaySound(AudioEffects.Swap2);
                // Defaults replace the working settings but keep the current ShowHelpScreen and
                // ShowTutorial flags from Options.Settings; nothing is saved until Confirm.
                settings = new Settings().Default(Options.Settings.ShowHelpScreen, Options.Settings.ShowTutorial);
            }
            else if (input.IsNewButtonPress(Buttons.X, ControllingPlayer, out playerIndex) ||
                     input.IsNewKeyPress(Keys.X, ControllingPlayer, out playerIndex))
            {
                // The device prompt opens only while the system guide is closed, for the player
                // whose press was detected.
                if (!Guide.IsVisible)
                {
                    Instance.PlaySound(AudioEffects.Swap2);

                    ScreenManager.Device.PlayerToPrompt = playerIndex;
                    ScreenManager.Device.PromptForDevice();
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Plants and sprites keep animating whether or not this screen has focus, since
            // nothing here reads otherScreenHasFocus.
            if (plants != null)
            {
                plants.Update(gameTime);
            }

            SpriteManager.Update(gameTime);

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            // Dims the screen beneath by 4/7 of the transition alpha, so it stays partly visible
            // at full transition.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 4 / 7);

            Rectangle viewport = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Color drawColor = new Color(255, 255, 255, (int)TransitionAlpha);
            Color shadowColor = new Color(0, 0, 0, (int)TransitionAlpha);

            // Top-left corner that centres the back texture in the title-safe area; every other
            // coordinate is offset from it.
            Vector2 position = new Vector2(viewport.X + (viewport.Width - back.Width) / 2, viewport.Y + (viewport.Height - back.Height) / 2);
            // The drawn background sits one pixel right of position, is one pixel wider, and
            // extends 51 pixels above and 52 below the texture (Y - 51, height + 103).
            Rectangle backRect = new Rectangle((int)position.X + 1, ((int)position.Y) - 51, back.Width + 1, back.Height + 103);
            // Centres the label texture horizontally within the back texture.
            float labelX = position.X + (back.Width - label.Width) / 2;
            // The X of the value column: the label's right edge minus the field width minus 20.
            float valueX = labelX + label.Width - field.Width - 20;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // Options back
            spriteBatch.Draw(back, backRect, drawColor);

            // Options border
            spriteBatch.Draw(SpriteManager.OptionsBorder, Vector2.Zero, drawColor);

            // Each label sits 170 pixels right of position at Y + 110 + 40 * i; the selected row's
            // field and arrows go 7 pixels higher, at Y + 103 + 40 * i, in the value column.
            for (int i = 0; i < MAX_OPTIONS; ++i)
            {
                HelperFunctions.DrawText(spriteBatch, ScreenManager.Font, optionsLabels[i],
                    new Vector2(position.X + 170, position.Y + 110 + (40 * i)), drawColor, shadowColor);

                if (i == curSel)
                {
                    spriteBatch.Draw(field, new Vector2(valueX, position.Y + 103 + (40 * i)), drawColor);
                    spriteBatch.Draw(arrows, new Vector2(valueX, position.Y + 103 + (40 * i)), drawColor);
                }
            }

            // Text values are centred in the field width, with offsets 0, 40, 80, 200 and 240 for
            // rows 0, 1, 2, 5 and 6; a 40-pixel string in a 200-pixel field would start at valueX
            // + 80.
            string text = difficultyText[(byte)settings.Difficulty];
            Vector2 stringSize = ScreenManager.Font.MeasureString(text);
            Vector2 stringPos = new Vector2(valueX + (field.Width - stringSize.X) / 2, position.Y + 110 + (0));
            HelperFunctions.DrawText(spriteBatch, ScreenManager.Font, text, stringPos, drawColor, shadowColor);

            text = settings.SinglePlayerRainMode ? "On" : "Off";
            stringSize = ScreenManager.Font.MeasureString(text);
            stringPos = new Vector2(valueX + (field.Width - stringSize.X) / 2, position.Y + 110 + (40));
            HelperFunctions.DrawText(spriteBatch, ScreenManager.Font, text, stringPos, drawColor, shadowColor);

            text = settings.ComboMode ? "On" : "Off";
            stringSize = ScreenManager.Font.MeasureString(text);
            stringPos = new Vector2(valueX + (field.Width - stringSize.X) / 2, position.Y + 110 + (80));
            HelperFunctions.DrawText(spriteBatch, ScreenManager.Font, text, stringPos, drawColor, shadowColor);

            // The Effects bar lands at Y + 231 and the Music bar at Y + 270, beside rows 3 and 4
            // whose text would sit at Y + 230 and Y + 270.
            spriteBatch.Draw(volume, new Vector2(valueX + 50, position.Y + 96 + (135)), drawColor);
            // The slider X moves linearly with volume: 0 puts it at valueX + 48, and 1 adds the
            // full width of the volume bar. It is centred on that point through its origin.
            float offset = valueX + 48 + (volume.Width * settings.EffectsVolume);
            // For example, with valueX 500, a 200-pixel bar and EffectsVolume 0.5 the slider
            // centre is at X 648, and at Y + 245 vertically.
            spriteBatch.Draw(slider, new Vector2(offset, position.Y + 110 + (135)), null, drawColor, 0.0f, new Vector2(slider.Width / 2, slider.Height / 2), 1.0f, SpriteEffects.None, 0.0f);

            spriteBatch.Draw(volume, new Vector2(valueX + 50, position.Y + 90 + (180)), drawColor);
            // Same mapping for music volume on the second bar.
            offset = valueX + 48 + (volume.Width * settings.MusicVolume);
            spriteBatch.Draw(slider, new Vector2(offset, position.Y + 104 + (180)), null, drawColor, 0.0f, new Vector2(slider.Width / 2, slider.Height / 2), 1.0f, SpriteEffects.None, 0.0f);

            text = settings.Vibrations ? "On" : "Off";
            stringSize = ScreenManager.Font.MeasureString(text);
            stringPos = new Vector2(valueX + (field.Width - stringSize.X) / 2, position.Y + 110 + (200));
            HelperFunctions.DrawText(spriteBatch, ScreenManager.Font, text, stringPos, drawColor, shadowColor);

            text = tileText[(byte)settings.TileType];
            stringSize = ScreenManager.Font.MeasureString(text);
            stringPos = new Vector2(valueX + (field.Width - stringSize.X) / 2, position.Y + 110 + (240));
            HelperFunctions.DrawText(spriteBatch, ScreenManager.Font, text, stringPos, drawColor, shadowColor);

            // A 40-pixel strip inset 11 pixels from the background's left edge and ending 12
            // pixels above its bottom, where the buttons are laid out.
            Rectangle buttonTray = new Rectangle(backRect.X + 11, backRect.Y + backRect.Height - 52, backRect.Width - 21, 40);
            spriteBatch.Draw(SpriteManager.BottomGradient, buttonTray, drawColor);

            // Buttons are placed every frame from their sizes: A right-aligned 25 pixels inside
            // the back texture, B 20 pixels to its left, Y 25 pixels in from the left and X 20
            // pixels right of Y, all on A's row.
            buttonA.Position = new Vector2(position.X + back.Width - buttonA.Size.X - 25, buttonTray.Y + 12);
            buttonA.Draw(spriteBatch, TransitionAlpha);
            buttonB.Position = new Vector2(buttonA.Position.X - buttonB.Size.X - 20, buttonA.Position.Y);
            buttonB.Draw(spriteBatch, TransitionAlpha);
            buttonY.Position = new Vector2(position.X + 25, buttonA.Position.Y);
            buttonY.Draw(spriteBatch, TransitionAlpha);
            buttonX.Position = new Vector2(buttonY.Position.X + buttonY.Size.X + 20, buttonA.Position.Y);
            buttonX.Draw(spriteBatch, TransitionAlpha);

            // Drawn last in the batch, so with Deferred sorting the plants appear over the panel
            // and buttons.
            if (plants != null)
            {
                plants.Draw(spriteBatch);
            }

            spriteBatch.End();

            // Called after End, so SpriteManager draws outside this screen's batch.
            SpriteManager.Draw();

            base.Draw(gameTime);
        }
        #endregion
    }
}
