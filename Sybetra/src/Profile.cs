#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Sybetra.Interface
{
    /// <summary>
    /// A player taking part: the pad, the gamer signed in on it (if any), the gamer picture and
    /// the avatar shown for the player.
    /// </summary>
    public class Profile
    {
        /// <summary>
        /// Size of a picture made from an avatar, in pixels.
        /// </summary>
        const int PictureSize = 64;

        public Profile(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        public PlayerIndex? PlayerIndex { get; private set; }

        /// <summary>
        /// The gamer signed in on the pad, or null.
        /// </summary>
        public SignedInGamer Gamer { get; set; }

        public GamerProfile GamerProfile { get; set; }

        public Texture2D GamerPicture { get; set; }

        public Avatar Avatar { get; set; }

        /// <summary>
        /// The part of the screen the player plays in.
        /// </summary>
        public Viewport Viewport { get; set; }

        /// <summary>
        /// The gamer's gamertag, or "Player n" when no gamer is signed in on the pad.
        /// </summary>
        public string Gamertag
        {
            get
            {
                if (Gamer != null)
                    return Gamer.Gamertag;
                return "Player " + ((int)PlayerIndex.Value + 1);
            }
        }

        /// <summary>
        /// Reads the gamer picture from the gamer's profile. Throws when no gamer is signed in.
        /// The local gamer's profile holds no picture, so GamerPicture is left as it is.
        /// </summary>
        public void GetGamerPicture(GraphicsDevice graphicsDevice)
        {
            if (GamerProfile == null)
                GamerProfile = Gamer.GetProfile();
        }

        /// <summary>
        /// Makes the gamer picture of a player without a gamer picture from the avatar shown at
        /// the given position. Avatars are not drawn, so the picture is a plain square.
        /// </summary>
        public void SetPictureFromAvatar(GraphicsDevice graphicsDevice, Vector2 position)
        {
            Color[] pixels = new Color[PictureSize * PictureSize];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = Color.DimGray;

            GamerPicture = new Texture2D(graphicsDevice, PictureSize, PictureSize);
            GamerPicture.SetData(pixels);
        }
    }

    /// <summary>
    /// The profiles of the players, in the order they joined, and the player who controls the
    /// menus.
    /// </summary>
    public class ProfileCollection : List<Profile>
    {
        public PlayerIndex? ControllingPlayer { get; set; }
    }
}
