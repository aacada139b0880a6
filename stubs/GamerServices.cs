// Plain stand-in for XNA's Xbox LIVE services: one local gamer who is not signed in to LIVE,
// trial mode on unless a test sets Guide.SimulateTrialMode = false, and a marketplace that sells nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Stubs;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The system overlay: never open, and the game is never bought.
    /// </summary>
    public static class Guide
    {
        /// <summary>
        /// True until a test sets it to false.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;

        /// <summary>
        /// Whether the game runs as the unpaid trial.
        /// </summary>
        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        /// <summary>
        /// Whether the overlay is open; always false.
        /// </summary>
        public static bool IsVisible { get { return false; } }

        /// <summary>
        /// Does nothing: there is no marketplace.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player) { }

        /// <summary>
        /// Does nothing: there is no sign-in.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly) { }
    }

    /// <summary>
    /// A player known by a gamertag.
    /// </summary>
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection(
            new List<SignedInGamer> { new SignedInGamer(Environment.UserName, PlayerIndex.One) });

        /// <summary>
        /// The gamers on this machine: one local gamer on PlayerIndex.One.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }

        public string Gamertag { get; protected set; }
    }

    /// <summary>
    /// A gamer signed in on a pad.
    /// </summary>
    public class SignedInGamer : Gamer
    {
        private readonly GamerPrivileges privileges = new GamerPrivileges();
        private readonly GamerProfile profile = new GamerProfile();

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
        }

#pragma warning disable 67
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;
#pragma warning restore 67

        public PlayerIndex PlayerIndex { get; private set; }

        /// <summary>
        /// Always false: a local gamer only.
        /// </summary>
        public bool IsSignedInToLive { get { return false; } }

        public GamerPrivileges Privileges { get { return privileges; } }

        public GamerProfile GetProfile()
        {
            return profile;
        }
    }

    /// <summary>
    /// The signed-in gamers, looked up by pad.
    /// </summary>
    public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers) : base(gamers) { }

        /// <summary>
        /// The gamer on the pad, or null.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                    if (gamer.PlayerIndex == index)
                        return gamer;
                return null;
            }
        }
    }

    /// <summary>
    /// What a gamer may do; nothing may be bought.
    /// </summary>
    public class GamerPrivileges
    {
        internal GamerPrivileges() { }

        public bool AllowPurchaseContent { get { return false; } }
    }

    /// <summary>
    /// A gamer's profile; it holds nothing.
    /// </summary>
    public class GamerProfile
    {
        internal GamerProfile() { }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }

        public SignedInGamer Gamer { get; private set; }
    }

    /// <summary>
    /// A gamer's avatar; it holds nothing.
    /// </summary>
    public class AvatarDescription
    {
        internal AvatarDescription() { }

        /// <summary>
        /// Returns a result that is already complete.
        /// </summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            return CompletedResult.Complete(callback, state, new AvatarDescription());
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return (AvatarDescription)((CompletedResult)result).Value;
        }
    }
}
