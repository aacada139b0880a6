/*
 * Runs the two-player join screen. Players press Start to claim one of two slots, press Y to take
 * a random avatar, and press A to mark themselves ready. When both slots are ready, the screen
 * hands off to level select, the help screen or level 1. Input and most drawing wait until the
 * Borders animation reports Arrived. Slot profiles are references into ScreenManager.Profiles, and
 * each slot's avatar event switches it from Run to Celebrate. Static sign-in events re-fetch those
 * references, so LoadContent must subscribe before UnloadContent unsubscribes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using System;

using ProjectMercury;

using Sybetra.Interface;
using ItzaData;

namespace Itza
{
    /// <summary>
    /// Pop-up screen that tracks two player slots, their ready flags, and a flashing alpha shared
    /// by the prompt and ready texts.
    /// </summary>
    class SelectPlayersScreen : WideInfoScreen
    {
        /// <summary>
        /// Background image; it is also used to size the bottom gradient and to place the buttons
        /// in Draw.
        /// </summary>
        Texture2D back;

        // flashing for ready text
        TimeSpan fade = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Button hints along the bottom of the screen; Draw recomputes their positions every
        /// frame, so they are only created here.
        /// </summary>
        Button buttonA;
        Button buttonB;
        Button buttonY;

        /// <summary>
        /// Slot references into ScreenManager.Profiles. Slot 1 is always filled first, and null
        /// means the slot is still open, which shows the join prompt.
        /// </summary>
        Profile profile1;
        Profile profile2;

        /// <summary>
        /// Avatar placements passed to Avatar for slot 1 and slot 2; the same values are reused
        /// whenever a slot's avatar is replaced or re-fetched.
        /// </summary>
        Vector2 avatarPosition1 = new Vector2(1.011f, 0.579f);
        Vector2 avatarPosition2 = new Vector2(-1.011f, 0.579f);

        string startText = "Press start to join";
        string readyText = "Ready!";

        /// <summary>
        /// A slot's flag is set by A and cleared by Y or Back; the screen only advances when both
        /// are true.
        /// </summary>
        bool ready1;
        bool ready2;

        /// <summary>
        /// Drive the flash cycle: transPos moves between 0.75 and 1.0, and decrease gives the
        /// direction it is moving.
        /// </summary>
        bool decrease;
        float transPos;
        /// <summary>
        /// Placeholder avatars, hidden at load, that are updated and drawn for a slot that has no
        /// profile avatar.
        /// </summary>
        Avatar avatar1;
        Avatar avatar2;
        /// <summary>
        /// Frame animation whose Arrived flag gates input handling and most of Draw.
        /// </summary>
        Borders borders;

        public SelectPlayersScreen()
            : base("Select players")
        {
            IsPopup = true;
            // Starting with decrease true makes the first Update clamp transPos from its default 0
            // straight up to 0.75 and then reverse direction.
            decrease = true;
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            SpriteFont font = SpriteManager.Fonts[(int)FontsEnum.ButtonFont];

            // The texture is only loaded when the field is still empty, so reloading content keeps
            // the existing image.
            if (back == null)
                back = content.Load<Texture2D>("UI\\selectplayers");

            // Borders are sized from the current viewport and give the SafeArea that all drawing
            // is offset by.
            borders = new Borders(ScreenManager.Game.GraphicsDevice.Viewport);

            // create buttons
            buttonA = new Button(content, font, Buttons.A, "Ready");
            buttonB = new Button(content, font, Buttons.B, "Unready / Back");
            buttonY = new Button(content, font, Buttons.Y, "Random", Button.TextAlign.Left);

            // These are static events, so UnloadContent unsubscribes them when the screen is removed.
            SignedInGamer.SignedIn += SignedInGamer_SignedIn;
            SignedInGamer.SignedOut += SignedInGamer_SignedOut;

            // no profiles yet
            profile1 = profile2 = null;

            // Placeholders are created hidden so nothing appears in an empty slot.
            avatar1 = new Avatar(this, avatarPosition1);
            avatar1.Hide();
            avatar2 = new Avatar(this, avatarPosition2);
            avatar2.Hide();

            // Both slots and ready flags are reset here, so reopening the screen starts with
            // nobody joined.
            ready1 = ready2 = false;

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            SignedInGamer.SignedIn -= SignedInGamer_SignedIn;
            SignedInGamer.SignedOut -= SignedInGamer_SignedOut;

            base.UnloadContent();
        }

        public override void HandleInput(InputState input)
        {
            // Input is ignored until the borders have arrived. Each early return below exits the
            // whole method, so the later button checks are skipped for that frame.
            if (!borders.Arrived)
                return;
            if (input == null)
                throw new ArgumentNullException("input");

            PlayerIndex playerIndex;

            // Start or Enter joins the player whose controller reported the press.
            if (input.IsNewButtonPress(Buttons.Start, null, out playerIndex) ||
                input.IsNewKeyPress(Keys.Enter, null, out playerIndex))
            {
                // don't join if two players already present
                if (profile1 != null && profile2 != null)
                    return;

                Instance.PlaySound(AudioEffects.Click);

                // see if player profile exists, otherwise add it to screenmanager
                Profile profile = ScreenManager.GetProfile(playerIndex);
                // First join for this controller: a Profile is created and appended, so its index
                // is Count - 1.
                if (profile == null)
                {
                    profile = new Profile(playerIndex);
                    ScreenManager.Profiles.Add(profile);

                    int i = ScreenManager.Profiles.Count - 1;

                    // get avatar
                    SignedInGamer gamer = Gamer.SignedInGamers[playerIndex];
                    if (gamer != null)
                    {
                        // The avatar description is requested asynchronously, but this loop spins
                        // until the call completes, so input handling blocks for the length of the
                        // lookup.
                        IAsyncResult result = AvatarDescription.BeginGetFromGamer(gamer, null, null);
                        AvatarDescription avatarDescription = null;
                        while (!result.IsCompleted) { }
                        if (result.IsCompleted)
                            avatarDescription = AvatarDescription.EndGetFromGamer(result);

                        // A signed-in gamer gives the profile its gamer, gamer profile, picture
                        // and an avatar built from the fetched description.
                        ScreenManager.Profiles[i].Gamer = Gamer.SignedInGamers[playerIndex];
                        ScreenManager.Profiles[i].GamerProfile = gamer.GetProfile();
                        ScreenManager.Profiles[i].GetGamerPicture(ScreenManager.GraphicsDevice);
                        ScreenManager.Profiles[i].Avatar = new Avatar(ScreenManager, avatarDescription, Vector2.Zero);
                    }
                    else
                        ScreenManager.Profiles[i].Avatar = new Avatar(this, Vector2.Zero);
                }

                // add profile to position depending on which already have
                if (profile1 == null)
                {
                    // The empty slot 1 is filled first. An avatar that is still missing, for
                    // example on a profile kept from earlier, is created before it is moved into
                    // slot 1's placement and set to Run.
                    profile1 = ScreenManager.GetProfile(playerIndex);

                    if (profile1.Avatar == null)
                        profile1.Avatar = new Avatar(this, Vector2.Zero);

                    profile1.Avatar.Position = avatarPosition1;
                    profile1.Avatar.Animation = Avatar.AnimationType.Run;
                    // Once the Run animation finishes, AvatarAnimationFinished1 switches this
                    // avatar to Celebrate.
                    profile.Avatar.AvatarAnimationFinished += AvatarAnimationFinished1;
                }
                else if (profile2 == null && profile.PlayerIndex != profile1.PlayerIndex)
                {
                    profile2 = ScreenManager.GetProfile(playerIndex);

                    if (profile2.Avatar == null)
                        profile2.Avatar = new Avatar(this, Vector2.Zero);

                    profile2.Avatar.Position = avatarPosition2;
                    profile2.Avatar.Animation = Avatar.AnimationType.Run;
                    profile.Avatar.AvatarAnimationFinished += AvatarAnimationFinished2;
                }
            }

            // A (or the A key) marks the pressing player's slot ready. One profile can only match
            // one slot, because slot 2 never takes slot 1's player index.
            if (input.IsNewButtonPress(Buttons.A, null, out playerIndex) ||
                input.IsNewKeyPress(Keys.A, null, out playerIndex))
            {
                if (profile1 == null && profile2 == null)
                    return;

                Instance.PlaySound(AudioEffects.Succes);
                Profile profile = ScreenManager.GetProfile(playerIndex);
                if (profile != null)
                {
                    if (profile1 != null && profile1.PlayerIndex.Equals(profile.PlayerIndex))
                    {
                        ready1 = true;

                        // For a random avatar, a picture is rendered from the avatar, using a
                        // fixed point for each slot.
                        if (profile1.Avatar != null && profile1.Avatar.IsRandom)
                            profile1.SetPictureFromAvatar(ScreenManager.GraphicsDevice, new Vector2(400, 200));
                    }
                    if (profile2 != null && profile2.PlayerIndex.Equals(profile.PlayerIndex))
                    {
                        ready2 = true;

                        if (profile2.Avatar != null && profile2.Avatar.IsRandom)
                            profile2.SetPictureFromAvatar(ScreenManager.GraphicsDevice, new Vector2(750, 200));
                    }

                    // With both slots ready, the screen removes itself and picks the next screen.
                    if (ready1 && ready2)
                    {
                        ScreenManager.RemoveScreen(this);
                        ExitScreen();

                        Instance.GameMode = GameMode.TwoPlayer;
                       
                        bool showLevelSelect = false;

                        // Level select only appears once two-player progress has passed level 1
                        // and the game is not in trial mode. Otherwise the help screen is shown if
                        // the option is on, and if not, level 1 loads directly.
                        if (SavedGame.Settings.CurrentLevel2P > 1 && (!Guide.IsTrialMode))
                             showLevelSelect = true;
                        
                        // select level screen
                        if (showLevelSelect)
                            ScreenManager.AddScreen(new SelectLevelScreen(profile1.PlayerIndex, profile2.PlayerIndex),
                                ControllingPlayer);     
                        // help screen
                        else if (Options.Settings.ShowHelpScreen)
                            ScreenManager.AddScreen(new HelpScreen(true, true, true, 1, profile1.PlayerIndex, profile2.PlayerIndex),
                                ControllingPlayer);
                        // level 1
                        else
                            LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new GameplayScreen(1, profile1.PlayerIndex, profile2.PlayerIndex));
                    }
                }
            }

            // Y re-rolls the avatar for a slot with no signed-in gamer and always clears that
            // slot's ready flag, so the player must press A again.
            if (input.IsNewButtonPress(Buttons.Y, null, out playerIndex) ||
                input.IsNewKeyPress(Keys.Y, null, out playerIndex))
            {
                if (profile1 == null && profile2 == null)
                    return;

                Instance.PlaySound(AudioEffects.Click);

                Profile profile = ScreenManager.GetProfile(playerIndex);
                if (profile != null)
                {
                    int position = -1;

                    if (profile1 != null && profile1.PlayerIndex.Equals(profile.PlayerIndex))
                    {
                        // random avatar if gamer of profile is null
                        if (profile1.Gamer == null)
                        {
                            // The avatar is replaced on the list entry, found by
                            // GetPlayerPosition; a result of -1 (not found) skips the swap.
                            position = ScreenManager.GetPlayerPosition(profile);
                            if (position > -1)
                            {
                                ScreenManager.Profiles[position].Avatar = new Avatar(this, avatarPosition1);
                                // The new avatar gets the slot's Celebrate handler again, because
                                // the old avatar's subscription does not carry over.
                                ScreenManager.Profiles[position].Avatar.AvatarAnimationFinished += AvatarAnimationFinished1;
                            }
                        }

                        ready1 = false;
                    }
                    if (profile2 != null && profile2.PlayerIndex.Equals(profile.PlayerIndex))
                    {
                        // random avatar if gamer of profile is null
                        if (profile2.Gamer == null)
                        {
                            position = ScreenManager.GetPlayerPosition(profile);
                            if (position > -1)
                            {
                                ScreenManager.Profiles[position].Avatar = new Avatar(this, avatarPosition2);
                                ScreenManager.Profiles[position].Avatar.AvatarAnimationFinished += AvatarAnimationFinished2;
                            }
                        }

                        ready2 = false;
                    }
                }
            }

            // If nobody is ready, Back closes the screen. Otherwise it only clears the ready flag
            // of the pressing player's slot, so a ready player must go back twice to leave.
            if (input.IsMenuCancel(null, out playerIndex))
            {
                Instance.PlaySound(AudioEffects.Back);
                if (!ready1 && !ready2)
                    ScreenManager.RemoveScreen(this);
                else
                {
                    Profile profile = ScreenManager.GetProfile(playerIndex);
                    if (profile != null)
                    {
                        if (profile1 != null && profile.Equals(profile1))
                            ready1 = false;
                        if (profile2 != null && profile.Equals(profile2))
                            ready2 = false;
                    }
                }
            }
        }

        /// <summary>
        /// Handles a static event. The ScreenManager check returns early when the screen has no
        /// manager to look profiles up in.
        /// </summary>
        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            if (ScreenManager == null)
                return;

            // On sign-in, the slot holding that player index is re-fetched from the manager and
            // its avatar is put back at the slot placement.
            Profile p = ScreenManager.GetProfile(e.Gamer.PlayerIndex);

            if (p != null)
            {
                if (profile1 != null && profile1.PlayerIndex.Equals(p.PlayerIndex))
                {
                    profile1 = ScreenManager.GetProfile(e.Gamer.PlayerIndex);
                    profile1.Avatar.Position = avatarPosition1;
                }
                if (profile2 != null && profile2.PlayerIndex.Equals(p.PlayerIndex))
                {
                    profile2 = ScreenManager.GetProfile(e.Gamer.PlayerIndex);
                    profile2.Avatar.Position = avatarPosition2;
                }
            }
        }

        /// <summary>
        /// On sign-out, the slot holding that player index is re-fetched from the manager by the
        /// same player index.
        /// </summary>
        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            Profile p = ScreenManager.GetProfile(e.Gamer.PlayerIndex);

            if (p != null)
            {
                if (profile1 != null && profile1.PlayerIndex.Equals(p.PlayerIndex))
                    profile1 = ScreenManager.GetProfile(e.Gamer.PlayerIndex);
                if (profile2 != null && profile2.PlayerIndex.Equals(p.PlayerIndex))
                    profile2 = ScreenManager.GetProfile(e.Gamer.PlayerIndex);
            }
        }

        /// <summary>
        /// Switches slot 1's avatar to Celebrate when an animation ends. It only assigns when the
        /// avatar is not already celebrating, so Celebrate finishing does not reassign it.
        /// </summary>
        void AvatarAnimationFinished1(object sender, EventArgs e)
        {
            if (profile1.Avatar.Animation != Avatar.AnimationType.Celebrate)
                profile1.Avatar.Animation = Avatar.AnimationType.Celebrate;
        }

        /// <summary>
        /// The same switch to Celebrate for slot 2's avatar.
        /// </summary>
        void AvatarAnimationFinished2(object sender, EventArgs e)
        {
            if (profile2.Avatar.Animation != Avatar.AnimationType.Celebrate)
                profile2.Avatar.Animation = Avatar.AnimationType.Celebrate;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            borders.Update(gameTime);

            // perc is the fraction of the 3-second fade that elapsed this frame; for example,
            // 16.67 ms gives about 0.0056. A sweep across the 0.25 range therefore takes about
            // 0.75 seconds.
            float perc = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / fade.TotalMilliseconds);
            
            if (decrease)
            {
                transPos = MathHelper.Clamp(transPos - perc, 0.75f, 1.0f);
                // Direction flips only when the clamp pins transPos exactly at a bound, so the
                // value bounces between 0.75 and 1.0.
                decrease = (transPos == 0.75f) ? false : true;
            }
            else
            {
                transPos = MathHelper.Clamp(transPos + perc, 0.75f, 1.0f);
                decrease = (transPos == 1.0f) ? true : false;
            }

            // Each slot updates its profile's avatar when there is one; otherwise it updates the
            // placeholder, whether or not the slot has a profile.
            if (profile1 != null) {
                if (profile1.Avatar != null)
                    profile1.Avatar.Update(gameTime);
                else if (avatar1 != null)
                    avatar1.Update(gameTime);
            }
            else if (avatar1 != null)
                avatar1.Update(gameTime);

            if (profile2 != null)
            {
                if (profile2.Avatar != null)
                    profile2.Avatar.Update(gameTime);
                else if (avatar2 != null)
                    avatar2.Update(gameTime);
            }
            else if (avatar2 != null)
                avatar2.Update(gameTime);

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            // The screens behind are darkened in step with this screen's transition.
            ScreenManager.FadeBackBufferToBlack((TransitionAlpha * 4) / 7);

            Color color = new Color(255, 255, 255, (int)TransitionAlpha);
            Color shadowColor = new Color(0, 0, 0, (int)TransitionAlpha);

            // Flash alpha is 255 * transPos squared: at 0.75 this gives 143, and at 1.0 it gives
            // 255.
            Color flashColor = new Color(255, 255, 255, (int)(255 * Math.Pow(transPos, 2)));
            Color flashShadowColor = new Color(0, 0, 0, (int)flashColor.A);

            SpriteBatch sB = ScreenManager.SpriteBatch;

            Rectangle safe = borders.SafeArea;
            Vector2 safeVector = new Vector2(safe.X, safe.Y);

            // Sprites use non-premultiplied blending, so colour alpha values such as flashColor.A
            // work as straight transparency.
            sB.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            if (back != null)
                sB.Draw(back, safe, color);

            borders.Draw(sB);

            if (borders.Arrived)
            {
                string vs = "vs";
                Vector2 textSize = ScreenManager.Font.MeasureString(vs) * 1.5f;
                // The "vs" label at 1.5 scale is centred horizontally. Subtracting 100 before
                // halving puts it 50 pixels above the vertical centre of the safe area.
                HelperFunctions.DrawText(sB, ScreenManager.Font, vs,
                    new Vector2(safe.X + (safe.Width - textSize.X) / 2, safe.Y + (safe.Height - textSize.Y - 100) / 2),
                    color, shadowColor, 1.5f);

                Vector2 pos;

                // Slot 1 text sits in a 300-pixel-wide column starting at x1, and slot 2's column
                // starts at x2. Text is centred in its column: a 120-pixel gamertag starts at x1 +
                // 90.
                float x1 = safeVector.X + 185;
                float x2 = safeVector.X + 525;
                float y1 = safeVector.Y + 420;
                float y2 = safeVector.Y + 450;

                float areaWidth = 300;

                if (profile1 != null)
                {
                    textSize = ScreenManager.Font.MeasureString(profile1.Gamertag);
                    pos = new Vector2(x1 + ((areaWidth - textSize.X) / 2), y1);
                    HelperFunctions.DrawText(sB, ScreenManager.Font, profile1.Gamertag, pos, color, shadowColor);

                    // Ready text uses 1.25 scale and flashes below the gamertag. An open slot
                    // shows the join prompt in the flashing colours at 0.9 scale.
                    if (ready1)
                    {
                        textSize = ScreenManager.Font.MeasureString(readyText) * 1.25f;
                        pos = new Vector2(x1 + ((areaWidth - textSize.X) / 2), y2);
                        HelperFunctions.DrawText(sB, ScreenManager.Font, readyText, pos, flashColor, flashShadowColor, 1.25f);
                    }
                }
                else
                {
                    textSize = ScreenManager.Font.MeasureString(startText);
                    pos = new Vector2(x1 + ((areaWidth - textSize.X) / 2), y1);
                    HelperFunctions.DrawText(sB, ScreenManager.Font, startText, pos, flashColor, flashShadowColor, 0.9f);
                }

                if (profile2 != null)
                {
                    textSize = ScreenManager.Font.MeasureString(profile2.Gamertag);
                    pos = new Vector2(x2 + ((areaWidth - textSize.X) / 2), y1);
                    HelperFunctions.DrawText(sB, ScreenManager.Font, profile2.Gamertag, pos, color, shadowColor);

                    if (ready2)
                    {
                        textSize = ScreenManager.Font.MeasureString(readyText) * 1.25f;
                        pos = new Vector2(x2 + ((areaWidth - textSize.X) / 2), y2);
                        HelperFunctions.DrawText(sB, ScreenManager.Font, readyText, pos, flashColor, flashShadowColor, 1.25f);
                    }
                }
                else
                {
                    textSize = ScreenManager.Font.MeasureString(startText);
                    pos = new Vector2(x2 + ((areaWidth - textSize.X) / 2), y1);
                    HelperFunctions.DrawText(sB, ScreenManager.Font, startText, pos, flashColor, flashShadowColor, 0.9f);
                }

                // A 40-pixel gradient strip sits 48 pixels above the bottom of the background
                // image and is 25 pixels narrower than it.
                Rectangle gradientRect = new Rectangle((int)safeVector.X + 14, (int)safeVector.Y + back.Height - 48,
                    back.Width - 25, 40);
                sB.Draw(SpriteManager.BottomGradient, gradientRect, color);

                // A is right-aligned 25 pixels inside the background's right edge, and B sits 20
                // pixels to A's left. Y is left-aligned, and all three share the row 12 pixels
                // below the gradient's top.
                buttonA.Position = new Vector2(safeVector.X + back.Width - buttonA.Size.X - 25,
                    gradientRect.Y + 12);
                buttonA.Draw(sB, TransitionAlpha);

                buttonB.Position = new Vector2(buttonA.Position.X - buttonB.Size.X - 20,
                    buttonA.Position.Y);
                buttonB.Draw(sB, TransitionAlpha);

                buttonY.Position = new Vector2(safeVector.X + 25, buttonA.Position.Y);
                buttonY.Draw(sB, TransitionAlpha);
            }

            sB.End();

            // Avatars are drawn after the sprite batch has ended and only once the borders have
            // arrived, using the same profile-or-placeholder choice as Update.
            if (borders.Arrived)
            {
                if (profile1 != null)
                {
                    if (profile1.Avatar != null)
                        profile1.Avatar.Draw();
                    else if (avatar1 != null)
                        avatar1.Draw();
                }
                else if (avatar1 != null)
                    avatar1.Draw();

                if (profile2 != null)
                {
                    if (profile2.Avatar != null)
                        profile2.Avatar.Draw();
                    else if (avatar2 != null)
                        avatar2.Draw();
                }
                else if (avatar2 != null)
                    avatar2.Draw();
            }
            
            base.Draw(gameTime);
        }
    }
}
