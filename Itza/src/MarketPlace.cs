using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Sybetra.Interface;

namespace Itza
{
    public class Marketplace
    {
        // Parent Screen
        GameScreen parent;

        // Screen Manager
        ScreenManager screenManager;

        // Content Manager
        ContentManager content;

        // Construcor /////////////////////////////////////////////////////////////////////////////
        public Marketplace(GameScreen parent)
        {
            // Set the parent and screen manager
            this.parent = parent;
            screenManager = parent.ScreenManager;

            // Set the content manager to share the screen managers
            content = SpriteManager.Content;
        }

        // Methods ////////////////////////////////////////////////////////////////////////////////

        // Show the marketplace
        public void Show(PlayerIndex playerIndex)
        {
            SignedInGamer gamer = null;

            // Try to grab the signed in gamer, only while the guide is closed and the game is a trial
            try
            {
                // Guide calls fail while the Guide is open, so the store is shown only when it is
                // closed and the game is a trial.
                if (Guide.IsVisible)
                    return;

                if (!Guide.IsTrialMode)
                    return;

                // Any failure while reading the Guide or gamer state aborts silently.
                gamer = Gamer.SignedInGamers[playerIndex];
            }
            catch
            {
                return;
            }

            // If the gamer is signed in
            if (gamer != null)
            {
                // If the signed in gamer is signed in to Xbox Live, display the market place,
                // otherwise, ask them to sign in
                if (gamer.IsSignedInToLive == true)
                {
                    // If the gamer can't view marketplace stuff, show them
                    if (gamer.Privileges.AllowPurchaseContent == false)
                    {
                        // Create the yes/no buttons
                        Button buttonA = new Button(content, SpriteManager.Fonts[(int)ItzaData.FontsEnum.ButtonFont],
                                    Buttons.A, "OK", Button.TextAlign.Center);
                        // These buttons are never passed to the message box, so it still shows its
                        // default Yes/No buttons.
                        buttonA.Text = "OK";

                        // Create the yes/no buttons
                        Button buttonB = new Button(content, SpriteManager.Fonts[(int)ItzaData.FontsEnum.ButtonFont],
                            Buttons.B, "No", Button.TextAlign.Center);
                        buttonB.Visible = false;

                        // create a message box letting them know they do not have enough privileges
                        // to see the marketplace
                        MessageBoxScreen messageBox = new MessageBoxScreen("You do not have enough priviliges to\npurchase content online.");

                        screenManager.AddScreen(messageBox, playerIndex);
                    }
                    else
                    {
                        // Show the built in market place. It's simple believe it or not
                        try
                        {
                            // ShowMarketplace can throw, for example when the connection to Xbox
                            // Live is lost; that case falls through to an explanatory box.
                            Guide.ShowMarketplace(playerIndex);
                        }
                        catch
                        {
                            // Create the yes/no buttons
                            Button buttonA = new Button(content, SpriteManager.Fonts[(int)ItzaData.FontsEnum.ButtonFont],
                                        Buttons.A, "OK", Button.TextAlign.Center);
                            buttonA.Text = "OK";

                            // Create the yes/no buttons
                            Button buttonB = new Button(content, SpriteManager.Fonts[(int)ItzaData.FontsEnum.ButtonFont],
                                Buttons.B, "No", Button.TextAlign.Center);
                            buttonB.Visible = false;

                            // something went wrong..
                            MessageBoxScreen messageBox = new MessageBoxScreen("Could not show the Marketplace. Make sure you\nyou are connected to Xbox Live.");

                            screenManager.AddScreen(messageBox, playerIndex);
                        }
                    }
                }
                else // Must be signed into Xbox Live to use the marketplace
                {
                    // Accepting this box opens the sign-in pane; cancelling just closes it.
                    MessageBoxScreen messageBox = new MessageBoxScreen("You must be signed to Xbox Live\nto purchase content online.\n\nSign in now?");

                    // Add the message box
                    messageBox.Accepted += ConfirmSignInMessageBoxAccepted;
                    screenManager.AddScreen(messageBox,
                        playerIndex);
                }
            }
            else // Must be signed into Live and the right account to use the Marketplace..
            {
                MessageBoxScreen messageBox = new MessageBoxScreen("You need to sign in with your gamer account\nin order to go the Marketplace.\n\nSign in now?");
                messageBox.Accepted += ConfirmSignInMessageBoxAccepted;
                screenManager.AddScreen(messageBox,
                    playerIndex);
            }
        }

        // Methods ////////////////////////////////////////////////////////////////////////////////

        // ConfirmSignInMessageBoxAccepted: Shows the sign in screen
        void ConfirmSignInMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            try
            {
                // Shows a single sign in pane, allowing online profiles only
                Guide.ShowSignIn(1, true);
            }
            catch { }
        }
    }
}
