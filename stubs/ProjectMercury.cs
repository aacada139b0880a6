// Plain stand-in for the particle engine: effects and emitters keep the data that content gives
// them and count their live particles, and the renderer draws nothing. Effects are XML content.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;

namespace ProjectMercury
{
    /// <summary>
    /// A particle effect: a list of emitters that are triggered and updated together.
    /// </summary>
    public class ParticleEffect : List<Emitter>
    {
        /// <summary>
        /// The emitter of that name, or null.
        /// </summary>
        [ContentSerializerIgnore]
        public Emitter this[string name]
        {
            get { return Find(e => e.Name == name); }
        }

        /// <summary>
        /// The number of live particles in all emitters.
        /// </summary>
        [ContentSerializerIgnore]
        public int ActiveParticlesCount
        {
            get
            {
                int count = 0;
                foreach (Emitter emitter in this)
                    count += emitter.ActiveParticlesCount;
                return count;
            }
        }

        /// <summary>
        /// Loads each emitter's particle texture.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            foreach (Emitter emitter in this)
                emitter.ParticleTexture = content.Load<Texture2D>(emitter.ParticleTextureAssetName);
        }

        /// <summary>
        /// Readies each emitter with its own budget and term.
        /// </summary>
        public void Initialise()
        {
            foreach (Emitter emitter in this)
                emitter.Initialise(emitter.Budget, emitter.Term);
        }

        /// <summary>
        /// Ages the particles by the seconds elapsed.
        /// </summary>
        public void Update(float deltaSeconds)
        {
            foreach (Emitter emitter in this)
                emitter.Update(deltaSeconds);
        }

        /// <summary>
        /// Releases particles from each emitter.
        /// </summary>
        public void Trigger(Vector2 position)
        {
            foreach (Emitter emitter in this)
                emitter.Trigger(position);
        }

        /// <summary>
        /// Removes every live particle.
        /// </summary>
        public void Terminate()
        {
            foreach (Emitter emitter in this)
                emitter.Terminate();
        }
    }

    /// <summary>
    /// A colour value (red, green and blue from 0 to 1).
    /// </summary>
    public struct VariableFloat3
    {
        public Vector3 Value;

        public static explicit operator VariableFloat3(Vector3 value)
        {
            return new VariableFloat3 { Value = value };
        }
    }
}

namespace ProjectMercury.Emitters
{
    /// <summary>
    /// Releases particles that live for its Term, at most Budget at a time.
    /// </summary>
    public class Emitter
    {
        private readonly List<float> lifetimes = new List<float>();

        public string Name;
        public int Budget;

        /// <summary>
        /// How long a particle lives, in seconds.
        /// </summary>
        public float Term;

        /// <summary>
        /// How many particles one Trigger releases.
        /// </summary>
        public int ReleaseQuantity;

        [ContentSerializer(Optional = true)]
        public VariableFloat3 ReleaseColour;

        public string ParticleTextureAssetName;

        [ContentSerializer(Optional = true)]
        public List<Modifier> Modifiers = new List<Modifier>();

        [ContentSerializerIgnore]
        public Texture2D ParticleTexture;

        internal int ActiveParticlesCount { get { return lifetimes.Count; } }

        /// <summary>
        /// Sets the budget and term and removes the live particles.
        /// </summary>
        public void Initialise(int budget, float term)
        {
            Budget = budget;
            Term = term;
            lifetimes.Clear();
        }

        internal void Trigger(Vector2 position)
        {
            int count = Math.Min(ReleaseQuantity, Budget - lifetimes.Count);
            for (int i = 0; i < count; i++)
                lifetimes.Add(Term);
        }

        internal void Update(float deltaSeconds)
        {
            for (int i = 0; i < lifetimes.Count; i++)
                lifetimes[i] -= deltaSeconds;
            lifetimes.RemoveAll(t => t <= 0);
        }

        internal void Terminate()
        {
            lifetimes.Clear();
        }
    }

    /// <summary>
    /// An emitter that releases along a horizontal line.
    /// </summary>
    public class LineEmitter : Emitter
    {
        [ContentSerializer(Optional = true)]
        public float Length;
    }
}

namespace ProjectMercury.Modifiers
{
    /// <summary>
    /// Changes particles as they age.
    /// </summary>
    public abstract class Modifier
    {
    }

    /// <summary>
    /// Fades a particle from one colour to another over its life.
    /// </summary>
    public class ColourModifier : Modifier
    {
        public Vector3 InitialColour;
        public Vector3 UltimateColour;
    }
}

namespace ProjectMercury.Renderers
{
    /// <summary>
    /// Draws particle effects.
    /// </summary>
    public abstract class Renderer
    {
        public abstract void LoadContent(ContentManager content);
        public abstract void RenderEffect(ParticleEffect effect);
    }

    /// <summary>
    /// A renderer that draws nothing.
    /// </summary>
    public class SpriteBatchRenderer : Renderer
    {
        public IGraphicsDeviceService GraphicsDeviceService { get; set; }

        public override void LoadContent(ContentManager content) { }

        public override void RenderEffect(ParticleEffect effect) { }
    }
}
