/*
 * Holds the process-wide storage back ends: a save store, a content store and an older cache
 * store, each paired with a zip manager built over it. Init chooses the back ends by SaveMethod
 * and remembers the game name and method, so OnGameActivated can repeat the set-up while the save
 * store is not ready. destroy drops every manager. Other code reads Saves and Content after Init;
 * Initialized reports whether Saves exists and reports itself ready.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Path = System.IO.Path;

namespace RPG
{
    public static class FileTools
    {
        public static FileManager Saves { get; private set; }
        public static FileManager Content { get; private set; }

        public static ZipManager ZipSaves { get; private set; }
        /// <summary>
        /// These three are set-only; their values live in the private fields below and are never
        /// read back through the properties.
        /// </summary>
        private static ZipManager ZipContent { set { _zipContent = value; } }
        private static FileManager OldFM { set { _oldFM = value; } }
        private static ZipManager ZipOld { set { _zipOld = value; } }

        private static ZipManager _zipContent;
        private static FileManager _oldFM;
        private static ZipManager _zipOld;

        /// <summary>
        /// Each setter stores a manager and builds a new zip manager over it, so the pair always
        /// wraps the same store.
        /// </summary>
        public static void setSaveManager(FileManager saves)
        {
            Saves = saves;
            ZipSaves = MakeZip(Saves);
        }

        public static void setContentManager(FileManager content)
        {
            Content = content;
            ZipContent = MakeZip(content);
        }

        public static void setOldManager(FileManager old)
        {
            OldFM = old;
            ZipOld = MakeZip(old);
        }

        public static ZipManager MakeZip(FileManager fm)
        {
            return new ZipManager_SharpZipLib(fm);
        }

        /// <summary>
        /// True once the save storage is ready to use.
        /// </summary>
        public static bool Initialized
        {
            get { return Saves != null && Saves.Initialized; }
        }

        private static string _gameName;
        private static SaveMethod _method;

        /// <summary>
        /// Storage that was not ready (e.g. before a permission was granted) is set up again when
        /// the game comes back.
        /// </summary>
        public static void OnGameActivated()
        {
            // _gameName is set only by Init, so nothing is retried before Init has been called at
            // least once.
            if (!Initialized && _gameName != null)
                Init(_gameName, _method);
        }

        /// <summary>
        /// Lets the storage back ends release what they hold while the game is in the background.
        /// </summary>
        public static void OnGameDeactivated()
        {
            if (Saves != null) Saves.CleanUp();
            if (Content != null) Content.CleanUp();
        }

        /// <summary>
        /// _gameName and _method are kept, so a later OnGameActivated sees Initialized as false and
        /// runs Init again.
        /// </summary>
        public static void destroy()
        {
            Saves = null;
            Content = null;
            ZipSaves = null;
            ZipContent = null;
            OldFM = null;
            ZipOld = null;
        }

        public static void Init(string gameName)
        {
            // The one-argument form uses StorageFolder.
            Init(gameName, SaveMethod.StorageFolder);
        }

        public static void Init(string gameName, SaveMethod defaultMethod)
        {
            _gameName = gameName;
            _method = defaultMethod;
            // IsolatedStorage sets no old manager. StorageFolder builds one store each over the
            // user-data, application-support and cache folders, and passes true only for the save
            // store. None leaves every manager as it was, and any other value throws
            // NotSupportedException.
            switch (defaultMethod)
            {
                case SaveMethod.IsolatedStorage:
                    setSaveManager(new FileManager_IsolatedStorage());
                    setContentManager(new FileManager_IsolatedStorage());
                    break;
                case SaveMethod.StorageFolder:
                    setSaveManager(
                        new FileManager_StorageFolder(
                            SystemPaths.UserDataFolder(gameName, false),
                            true));

                    setContentManager(
                        new FileManager_StorageFolder(
                            SystemPaths.ApplicationSupportFolder(gameName, false),
                            false));

                    setOldManager(
                        new FileManager_StorageFolder(
                            SystemPaths.CacheFolder(gameName, false),
                            false));
                    break;
                default:
                    throw new NotSupportedException();
                case SaveMethod.None:
                    break;
            }
        }

        public static void Update()
        {
        }
    }
}
