// Stand-in for the Xbox avatar renderer, which is not rebuilt: it keeps the avatar's state
// and plays its animations by time alone, drawing nothing.
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
#endregion

namespace Sybetra.Interface
{
    /// <summary>
    /// A player's avatar: the gamer's own, or a random one.
    /// </summary>
    public class Avatar
    {
        public enum AnimationType
        {
            Run,
            Celebrate,
        }

        /// <summary>
        /// How long one animation plays before AvatarAnimationFinished is raised.
        /// </summary>
        static readonly TimeSpan AnimationLength = TimeSpan.FromSeconds(2);

        AnimationType animation;
        TimeSpan animationTime;
        bool hidden;

        /// <summary>
        /// A random avatar.
        /// </summary>
        public Avatar(GameScreen screen, Vector2 position)
        {
            Position = position;
            IsRandom = true;
        }

        /// <summary>
        /// The avatar a gamer made; the description may be null.
        /// </summary>
        public Avatar(ScreenManager screenManager, AvatarDescription description, Vector2 position)
        {
            Position = position;
        }

        public event EventHandler AvatarAnimationFinished;

        public Vector2 Position { get; set; }

        public bool IsRandom { get; private set; }

        /// <summary>
        /// Setting it starts that animation from its beginning.
        /// </summary>
        public AnimationType Animation
        {
            get { return animation; }
            set
            {
                animation = value;
                animationTime = TimeSpan.Zero;
            }
        }

        public void Hide()
        {
            hidden = true;
        }

        /// <summary>
        /// Plays the animation on; each time it ends AvatarAnimationFinished is raised and it
        /// starts again.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (hidden)
                return;

            animationTime += gameTime.ElapsedGameTime;
            if (animationTime < AnimationLength)
                return;

            animationTime = TimeSpan.Zero;
            if (AvatarAnimationFinished != null)
                AvatarAnimationFinished(this, EventArgs.Empty);
        }

        /// <summary>
        /// Draws nothing.
        /// </summary>
        public void Draw() { }
    }
}
