#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace Sybetra.Interface
{
    /// <summary>
    /// Chooses the storage device the game saves to and opens its containers.
    /// </summary>
    public class StorageHelper
    {
        /// <summary>
        /// The chosen device; null until one is chosen.
        /// </summary>
        public StorageDevice Device { get; private set; }

        /// <summary>
        /// The player asked to choose the device.
        /// </summary>
        public PlayerIndex PlayerToPrompt { get; set; }

        /// <summary>
        /// Raised when the prompt has closed; Device then holds the device chosen.
        /// </summary>
        public event EventHandler DeviceSelected;

        /// <summary>
        /// Asks PlayerToPrompt to choose a device and raises DeviceSelected.
        /// </summary>
        public void PromptForDevice()
        {
            IAsyncResult result = StorageDevice.BeginShowSelector(PlayerToPrompt, null, null);
            Device = StorageDevice.EndShowSelector(result);

            if (DeviceSelected != null)
                DeviceSelected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Opens the container of that name on the chosen device. The caller disposes it.
        /// </summary>
        public StorageContainer OpenContainer(string name)
        {
            IAsyncResult result = Device.BeginOpenContainer(name, null, null);
            return Device.EndOpenContainer(result);
        }
    }
}
