using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;
using Sybetra.Interface;

namespace Itza
{
    /// <summary>
    /// The options in use, saved as XML in the controlling player's storage container, beside the
    /// saved game.
    /// </summary>
    public static class Options
    {
        private const string FileOptions = "Options.xml";

        private static Settings settings = new Settings().Default(true, true);

        public static Settings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// The music volume the system had when the game started, given back on exit.
        /// </summary>
        public static float SystemVolume;

        /// <summary>
        /// Saves the options in use
        /// </summary>
        /// <param name="screenManager"></param>
        public static void Save(ScreenManager screenManager)
        {
            StorageContainer container = OpenContainer(screenManager);
            if (container == null)
                return;

            try
            {
                using Stream stream = container.OpenFile(FileOptions, FileMode.Create);
                XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                serializer.Serialize(stream, Settings);
                stream.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                container.Dispose();
            }
        }

        /// <summary>
        /// Loads the options of the controlling player, if saved
        /// </summary>
        /// <param name="screenManager"></param>
        public static void Load(ScreenManager screenManager)
        {
            StorageContainer container = OpenContainer(screenManager);
            if (container == null)
                return;

            try
            {
                if (container.FileExists(FileOptions))
                {
                    using Stream stream = container.OpenFile(FileOptions, FileMode.Open, FileAccess.Read);
                    XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                    Settings = (Settings)serializer.Deserialize(stream);
                    stream.Close();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                container.Dispose();
            }
        }

        /// <summary>
        /// The controlling player's container, or null without a device or profile
        /// </summary>
        private static StorageContainer OpenContainer(ScreenManager screenManager)
        {
            StorageDevice device = null;
            try
            {
                device = screenManager.Device.Device;
            }
            catch { }

            if (device == null || !device.IsConnected)
                return null;

            Profile profile = screenManager.GetProfile(screenManager.Profiles.ControllingPlayer);
            if (profile == null)
                return null;

            return screenManager.Device.OpenContainer(Itza.Instance.GameName + "_" + profile.Gamertag);
        }
    }
}
