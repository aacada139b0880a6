using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Itza
{
    /// <summary>
    /// Motor strengths paired with how long to hold them.
    /// </summary>
    public struct RumbleValues
    {
        public float LeftMotor;
        public float RightMotor;
        public int Milliseconds;

        public RumbleValues(float leftMotor, float rightMotor, int milliseconds)
        {
            this.LeftMotor = leftMotor;
            this.RightMotor = rightMotor;
            this.Milliseconds = milliseconds;
        }
    }

    // Can be used to enable a rumble effect for a specific amount
    // of time
    public class RumbleHelper
    {
        private Timer mRumbleTimer;

        private PlayerIndex mPlayer;

        public RumbleHelper(PlayerIndex playerIndex)
        {
            // Without a due time the timer stays idle until Change is called.
            mRumbleTimer = new Timer(new TimerCallback(StopRumble));
            mPlayer = playerIndex;
        }

        // Rumbles the controller using the values passed in from the RumbleValues struct
        public void RumbleController(RumbleValues rumbleValues)
        {
            RumbleController(rumbleValues.LeftMotor, rumbleValues.RightMotor, rumbleValues.Milliseconds);
        }

        // Sets the rumble values for a certain ammount of time
        public void RumbleController(float leftMotor, float rightMotor, int milliseconds)
        {
            GamePad.SetVibration(mPlayer, leftMotor, rightMotor);
            // A period of -1 fires once. A new call restarts the countdown, so overlapping rumbles
            // use the latest strengths and end on the latest duration.
            mRumbleTimer.Change(milliseconds, -1);
        }

        // Stops the rumble of a controller
        private void StopRumble(object sender)
        {
            // Runs on a thread-pool thread, not on the game loop's thread.
            GamePad.SetVibration(mPlayer, 0, 0);
        }
    }
}
