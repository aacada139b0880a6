#region Using Statements

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Sybetra.Interface;

using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
#if WINDOWS_PHONE
using Microsoft.Devices;
#endif

using SpynDoctor;
#endregion

namespace Itza
{
    public struct SavedGameSettings
    {
        public int CurrentLevel1P;
        public int CurrentLevel2P;

        public SavedGameSettings Copy()
        {
            SavedGameSettings ret = new SavedGameSettings();
            ret.CurrentLevel1P = this.CurrentLevel1P;
            ret.CurrentLevel2P = this.CurrentLevel2P;
            return ret;
        }
    }

    public static class SavedGame
    {
        private static SavedGameSettings settings;

        public static SavedGameSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        #region Top Scores

        /// <summary>
        /// Loads the saved scores
        /// </summary>
        /// <param name="screenManager"></param>
        public static void LoadScore(ScreenManager screenManager)
        {
            StorageDevice device = null;
            try
            {
                device = screenManager.Device.Device;
            }
            catch { }

            if (device == null || !device.IsConnected)
                return;

            StorageContainer container = screenManager.Device.OpenContainer(Itza.Instance.GameName);
            if (container == null)
                return;

            string filePath = Itza.Instance.FileScores;

            try
            {
                if (container.FileExists(filePath))
                {
                    using Stream stream = container.OpenFile(filePath, FileMode.Open);
                    BinaryReader reader = new BinaryReader(stream);
                    Itza.Instance.mScores = new TopScoreListContainer(reader);
                    reader.Close();
                }
                else
                {
                    Itza.Instance.mScores = new TopScoreListContainer(Itza.Instance.MaxScoreLists, Itza.Instance.MaxScoresPerList);
                }
            }
            catch (Exception)
            {
                Itza.Instance.mScores = new TopScoreListContainer(Itza.Instance.MaxScoreLists, Itza.Instance.MaxScoresPerList);
            }
            finally
            {
                container.Dispose();
            }
        }

        /// <summary>
        /// Saves top score data after closing score sequence
        /// </summary>
        /// <param name="screenManager"></param>
        public static void SaveScore(ScreenManager screenManager)
        {
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                return;
            
            StorageDevice device = null;
            try
            {
                device = screenManager.Device.Device;
            }
            catch { }

            if (device == null || !device.IsConnected)
                return;

            StorageContainer container = screenManager.Device.OpenContainer(Itza.Instance.GameName);
            if (container == null)
                return;

            string filePath = Itza.Instance.FileScores;

            try
            {
                using FileStream stream = (FileStream)container.OpenFile(filePath, FileMode.Create);
                BinaryWriter writer = new BinaryWriter(stream);
                Itza.Instance.mScores.save(writer);
                writer.Close();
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
        /// Adds a player's score and saves
        /// </summary>
        /// <param name="screenManager"></param>
        public static void SaveScore(ScreenManager screenManager, Player player)
        {
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                return;
            
            try
            {
                if (player != null && player.Level != null)
                {
                    /*  If params changed, be sure to update LoadScore to keep backwards compatibility
                     */
                    TopScoreEntry score = new TopScoreEntry(
                        player.Profile.Gamertag,
                        player.Points.Total,
                        player.Points.Streak,
                        player.Level.Stage);
                    Itza.Instance.mScores.addEntry((byte)player.Board.Difficulty, score, Itza.Instance.mSyncManager);
                }
                SaveScore(screenManager);
            }
            catch (Exception)
            {
            }
        }

        public static void SaveScoreForAll(ScreenManager screenManager, List<Player> players)
        {
            if (players != null)
            {
                foreach (Player player in players)
                {
                    if (player != null && player.Profile.Gamer != null)
                        SaveScore(screenManager, player);
                }
            }
        }
        #endregion

        #region Saved Game
        /// <summary>
        /// Saves the current game settings
        /// </summary>
        /// <param name="screenManager"></param>
        public static void Save(ScreenManager screenManager, SavedGameSettings newSettings)
        {
            StorageDevice device = null;
            try
            {
                device = screenManager.Device.Device;
            }
            catch { }

            if (device == null || !device.IsConnected)
                return;

            Profile profile = screenManager.GetProfile(screenManager.Profiles.ControllingPlayer);
            if (profile == null)
                return;

            StorageContainer gameContainer = screenManager.Device.OpenContainer(
                Itza.Instance.GameName + "_" + profile.Gamertag);
            if (gameContainer == null)
                return;

            Settings = newSettings;
            string filePath = Itza.Instance.FileSave;
            try
            {
                using FileStream stream = (FileStream)gameContainer.OpenFile(filePath, FileMode.Create);
                XmlSerializer serializer = new XmlSerializer(typeof(SavedGameSettings));
                serializer.Serialize(stream, Settings);
                stream.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                gameContainer.Dispose();
            }
        }
        
        /// <summary>
        /// Loads the game setting for this user
        /// </summary>
        /// <param name="screenManager"></param>
        public static void Load(ScreenManager screenManager)
        {
            StorageDevice device = null;
            try
            {
                device = screenManager.Device.Device;
            }
            catch { }

            Profile profile = screenManager.GetProfile(screenManager.Profiles.ControllingPlayer);
            if (profile == null)
                return;

            if (device == null || !device.IsConnected)
            {
                return;
            }

            StorageContainer gameContainer = screenManager.Device.OpenContainer(
                Itza.Instance.GameName + "_" + profile.Gamertag);
            if (gameContainer == null)
                return;

            string filePath = Itza.Instance.FileSave;
            try
            {
                if (gameContainer.FileExists(filePath))
                {
                    using FileStream stream = (FileStream)gameContainer.OpenFile(filePath, FileMode.OpenOrCreate, FileAccess.Read);
                    XmlSerializer serializer = new XmlSerializer(typeof(SavedGameSettings));
                    settings = (SavedGameSettings)serializer.Deserialize(stream);
                    stream.Close();
                }
                
            }
            catch (Exception)
            {
            }
            finally
            {
                gameContainer.Dispose();
            }
        }
        #endregion
    }
}
