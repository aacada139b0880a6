/*
 * Floating text labels are laid out, eased into place, faded out and discarded.
 * TextAnimationManager is a list that updates each animation and removes finished or null entries.
 * Each TextAnimation reads per-effect settings, adds a sign to numeric text, measures the text and
 * shrinks it if it is too wide. It then computes a start point relative to a tile or to the
 * title-safe area, and a destination offset by the settings' movement. Update waits out any start
 * delay, eases the position over about 1.25 seconds, drives the fade and flags removal. Draw
 * renders the text with the current transparency.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ItzaData;
using Sybetra.Interface;

namespace Itza
{
    public class TextAnimationManager : List<TextAnimation>
    {
        public void Add(TextAnimation newAnim)
        {
            base.Add(newAnim);
        }

        public void Update(GameTime gameTime)
        {
            if (Count > 0)
            {
                // The loop walks backwards, so RemoveAt does not shift entries that have not been
                // visited yet.
                for (int i = this.Count - 1; i >= 0; i--)
                {
                    TextAnimation anim = this[i];
                    if (anim == null || anim.ToRemove)
                        this.RemoveAt(i);
                    else
                        anim.Update(gameTime);
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            this.ForEach(anim => anim.Draw(spriteBatch));
        }
    }

    public class TextAnimation
    {
        public string Text;
        public int Number;
        public Vector2 Source, Origin, Size;
        public Rectangle BoundingRect;
        public bool ToRemove;

        private TextEffectsEnum effect;
        private Tile tile;
        private Viewport viewport;
        private SpriteFont spriteFont;
        private Vector2 destination;
        private Vector2 position;
        private float alpha;
        private float timer;
        private float startDelayTimer;
        private float endDelayTimer;
        private float scale;
        private bool waitingToStart;
        private bool endDelaySet;

        public TextAnimationSettings Settings = new TextAnimationSettings();

        public TextEffectsEnum Effect
        {
            get { return effect; }
        }

        public Vector2 Position
        {
            get { return position; }
        }

        public TextAnimation(TextEffectsEnum Effect, string Text, Tile Tile, Viewport Viewport)
        {
            SetProperties(Effect, Text, Tile, Vector2.Zero, Viewport);
        }

        public TextAnimation(TextEffectsEnum Effect, string Text, Vector2 Source, Viewport Viewport)
        {
            SetProperties(Effect, Text, null, Source, Viewport);
        }

        /// <summary>
        /// Re-runs the layout with the stored values, which also resets the timers, alpha and
        /// position and so restarts the animation.
        /// </summary>
        public void Recalculate()
        {
            SetProperties(effect, Text, tile, Source, viewport);
        }

        private void SetProperties(TextEffectsEnum Effect, string Text, Tile Tile, Vector2 Source, Viewport Viewport)
        {
            int result = 0;
            // Numeric text gets an explicit sign: "5" becomes "+5", "0" becomes "+0" and "-3"
            // stays "-3". Non-numeric text leaves Number at 0.
            bool parsedNumber = Int32.TryParse(Text, out result);
            if (parsedNumber)
            {
                Number = result;
                this.Text = (Number < 0 ? "" : "+") + Text;
            }
            else
            {
                Number = 0;
                this.Text = Text;
            }

            // Settings are looked up by the effect's integer value, and the font is picked from
            // the settings.
            Settings = SpriteManager.TextEffectsSettings[(int)Effect].Copy();
            spriteFont = SpriteManager.Fonts[(int)Settings.Font];
            Size = spriteFont.MeasureString(this.Text);

            scale = 1;
            if (Settings.Resize && Size.X > Viewport.Width)
            {
                // Shrinks over-wide text with an extra 0.075 margin. A 1400 px wide text in a 1280
                // px viewport gets scale 0.914 − 0.075 ≈ 0.839 and Size.X ≈ 1175. Size.Y is left
                // unscaled.
                scale = (Viewport.Width / Size.X) - 0.075f;
                Size.X *= scale;
            }

            Vector2 offset = Settings.Offset;

            if (Tile != null)
            {
                this.Source = new Vector2(Tile.Position.X + offset.X, Tile.Position.Y + offset.Y);
                // When centring is on, the text is centred within a 64-by-60 area starting at the
                // tile position plus the offset.
                if (Settings.Center[0]) Origin.X = Tile.Position.X + offset.X + (64 - Size.X) / 2;
                else Origin.X = this.Source.X;
                if (Settings.Center[1]) Origin.Y = Tile.Position.Y + offset.Y + (60 - Size.Y) / 2;
                else Origin.Y = this.Source.Y;
            }
            else
            {
                Rectangle titleSafeArea = Viewport.TitleSafeArea;
                // A zero source counts as no position, so the text is placed relative to the
                // title-safe area's top-left corner.
                if (Settings.Center[0] || Settings.Center[1] || Source == Vector2.Zero)
                {
                    if (Settings.Center[0])
                        this.Source.X = titleSafeArea.X + (titleSafeArea.Width - Size.X) / 2 + offset.X;
                    else
                        this.Source.X = titleSafeArea.X + Source.X + offset.X;
                    if (Settings.Center[1])
                        this.Source.Y = titleSafeArea.Y + (titleSafeArea.Height - Size.Y) / 2 + offset.Y;
                    else
                        this.Source.Y = titleSafeArea.Y + Source.Y + offset.Y;
                }
                else
                    this.Source = new Vector2(Source.X + offset.X, Source.Y + offset.Y);

                // Only the start X is kept on screen. A start left of the viewport moves 10 px
                // inside it, and a start past the right edge is right-aligned 10 px from that
                // edge.
                if (this.Source.X < Viewport.X)
                    this.Source.X = Viewport.X + 10;
                else if (this.Source.X > Viewport.X + Viewport.Width)
                    this.Source.X = Viewport.X + Viewport.Width - Size.X - 10;
                Origin = this.Source;
            }
            // The destination is the origin plus the settings' movement, so zero movement means
            // the text stays in place and only fades.
            destination = new Vector2(Origin.X + Settings.Movement.X, Origin.Y + Settings.Movement.Y);
            BoundingRect = new Rectangle((int)Origin.X, (int)Origin.Y, (int)Size.X, (int)Size.Y);

            this.effect = Effect;
            this.tile = Tile;
            this.viewport = Viewport;
            this.alpha = 0f;
            this.timer = 0f;
            this.startDelayTimer = 0;
            this.endDelayTimer = 0;
            this.endDelaySet = false;
            // The text starts off-screen until the first Update moves it.
            this.position = new Vector2(-100, -100);
            this.ToRemove = false;
        }

        public void Update(GameTime gameTime)
        {
            if (ToRemove)
                return;

            // While the start delay has not elapsed, the animation neither moves nor draws.
            if (Settings.StartDelay > 0)
            {
                startDelayTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (startDelayTimer > Settings.StartDelay)
                    waitingToStart = false;
                else
                {
                    waitingToStart = true;
                    return;
                }
            }

            // An exact match is possible because the timer is clamped to 1, and SmoothStep at 1
            // returns the destination.
            if (position.Equals(destination))
            {
                // Without an end fade, the text is removed as soon as it arrives.
                if (!Settings.EndFadeOut)
                {
                    ToRemove = true;
                    return;
                }
                if (Settings.EndDelay > 0)
                {
                    // On arrival, the timer and alpha are reset once, so the fade starts from
                    // fully opaque.
                    if (!endDelaySet)
                    {
                        timer = 0;
                        alpha = 0;
                        endDelaySet = true;
                    }

                    // The text is removed EndDelay seconds after arrival, whatever fade remains.
                    endDelayTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (endDelayTimer > Settings.EndDelay)
                    {
                        ToRemove = true;
                        return;
                    }
                }
                else
                {
                    // With no end delay, alpha has been following the timer throughout the trip,
                    // so the text is fully faded by the time it arrives and is removed.
                    ToRemove = true;
                    return;
                }
            }
            // The timer grows by 0.8 per second, so the trip from origin to destination takes 1.25
            // seconds.
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds / 1.25f;
            // With an end delay, the text stays opaque while travelling and fades only after
            // arriving.
            if (Settings.EndDelay == 0 || endDelaySet)
                alpha = timer;
            // After arrival with an end delay, the position stays frozen while the fade runs.
            if (!endDelaySet)
            {
                timer = MathHelper.Clamp(timer, 0, 1);
                position = Vector2.SmoothStep(Origin, destination, timer);
            }
        }

        internal void Draw(SpriteBatch spriteBatch)
        {
            if (ToRemove || waitingToStart)
                return;
            // An alpha of 0 is fully opaque and an alpha of 1 is fully transparent.
            Color color = Settings.ForeColor * (1 - alpha);
            Color back = color;
            // The shadow is black with the same transparency as the text colour.
            if (Settings.WithShadow)
                back = Color.Black * (color.A / 255f);
            HelperFunctions.DrawText(spriteBatch, spriteFont, Text, position, color, back, scale);
        }
    }
}
