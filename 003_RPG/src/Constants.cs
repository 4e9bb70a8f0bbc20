/*
 * Holds device-wide settings in static fields and stores them in DeviceSettings.bin through
 * FileTools.Saves. The four feature booleans mirror bits of EnabledFeatures: Load reads the file
 * and update_constants copies the bits into the booleans, while Save copies the booleans back into
 * the bits before writing. ToggleFeature saves after each change unless a Save is already running,
 * which the saving flag tracks. FileTools.Saves has to be set before Load or Save; otherwise the
 * swallowed exceptions leave only the in-memory values.
 */
using System;
using Microsoft.Xna.Framework;
using System.IO;

namespace RPG
{
    public static class Constants
    {
        /// <summary>
        /// All enables gamepad, keyboard and touch; Mouse and Touchscreen are bits outside All.
        /// </summary>
        public static InputMode EnabledInputs = InputMode.All;
        public static bool respect_tilesafe = false;

        private static Features EnabledFeatures = Features.All;

        public static bool _lowMemory = false;

        public static bool DeviceHasHWScaling = false;
        public static bool PreferMemoryOverPerformance = true;
        public static bool IsLowMemory
        {
            get { return _lowMemory; }
            set { _lowMemory = value; }
        }

        public static int beta_content = 0;

        // Server URL and behavior
        public static int current_endpoint_index = 0;
        public static string[] web_endpoints = new string[] { };

        private static string default_web_endpoint = "game-server.example";

        public static bool FileAccessPermitted = false;

        /// <summary>
        /// Resets values in memory and refreshes the feature booleans, but writes nothing to disk.
        /// </summary>
        public static void reset()
        {
            beta_content = 0;
            developer_mode_enabled = false;
            DeviceHasHWScaling = false;
            PreferMemoryOverPerformance = true;
            IsLowMemory = false;
            EnabledFeatures = Features.All;
            update_constants();
        }

        /// <summary>
        /// Layout: feature bits as an Int32, the memory preference, the low-memory flag,
        /// beta_content, the endpoint index, the endpoint count and then each endpoint string;
        /// binary_read must follow this order.
        /// </summary>
        public static void binary_write(BinaryWriter bw)
        {
            bw.Write((int)(byte)EnabledFeatures);

            bw.Write(PreferMemoryOverPerformance);
            bw.Write(IsLowMemory);

            bw.Write(beta_content);
            bw.Write(current_endpoint_index);
            bw.Write(web_endpoints.Length);
            foreach (string endpoint in web_endpoints)
                bw.Write(endpoint);
        }

        public static void binary_read(BinaryReader br)
        {
            // The cast through byte keeps only the low eight bits, which is the full range of
            // Features.
            EnabledFeatures = (Features)(byte)br.ReadInt32();

            PreferMemoryOverPerformance = br.ReadBoolean();
            _lowMemory = br.ReadBoolean();
            beta_content = br.ReadInt32();
            // If the stream ends or fails in this block, the exception is swallowed, so whatever
            // was read before it keeps its new value.
            try
            {
                current_endpoint_index = br.ReadInt32();
                web_endpoints = new string[br.ReadInt32()];
                for (int i = 0; i < web_endpoints.Length; i++)
                    web_endpoints[i] = br.ReadString();
            }
            catch { }
        }

        public static void ToggleFeature(Features feature, bool enable)
        {
            // Clearing uses All XOR feature as the mask: with All = 15 and Lighting = 4 the mask
            // is 11, so only the Lighting bit is dropped.
            if (enable)
                EnabledFeatures |= feature;
            else
                EnabledFeatures &= Features.All ^ feature;

            // Save calls ToggleFeature four times, so without this check each call would start
            // another Save.
            if (!saving)
                Save();
        }

        public static void Load()
        {
            // A missing or unreadable file is ignored, and EnabledFeatures keeps its current value
            // (All by default).
            try
            {
                using (var br = FileTools.Saves.OpenStreamBinaryRead("DeviceSettings.bin"))
                    binary_read(br);
            }
            catch { }

            // Runs even when reading fails, so the booleans always match EnabledFeatures after
            // Load.
            update_constants();
        }

        private static bool saving = false;

        private static void update_constants()
        {
            // Each boolean is the state of one bit; for example, with EnabledFeatures = 5 MenuBack
            // and Lighting are true and the other two are false.
            FrameBufferScaling = EnabledFeatures.HasFlag(Features.FrameBufferScaling);
            MenuBack = EnabledFeatures.HasFlag(Features.MenuBack);
            Lighting = EnabledFeatures.HasFlag(Features.Lighting);
            MaxiTiles = EnabledFeatures.HasFlag(Features.MaxiTiles);
        }

        /// <summary>
        /// The booleans are the source at save time: settings changed through the fields are folded
        /// into EnabledFeatures before the file is written.
        /// </summary>
        public static void Save()
        {
            saving = true;

            ToggleFeature(Features.FrameBufferScaling, FrameBufferScaling);
            ToggleFeature(Features.MenuBack, MenuBack);
            ToggleFeature(Features.Lighting, Lighting);
            ToggleFeature(Features.MaxiTiles, MaxiTiles);

            try
            {
                // Any failure to create or write the file is swallowed, and the settings stay only
                // in memory.
                using (var stream = FileTools.Saves.CreateFile("DeviceSettings.bin"))
                {
                    var bw = new BinaryWriter(stream);
                    binary_write(bw);
                    bw.Dispose();
                }
            }
            catch { }

            // Cleared again so that later ToggleFeature calls save on their own.
            saving = false;
        }

        #region Features
        public static bool FrameBufferScaling;
        public static bool MenuBack;
        public static bool Lighting;
        public static bool MaxiTiles;
        #endregion

        public static bool developer_mode_enabled = false;

        /// <summary>
        /// Banner adverts are not shown when set.
        /// </summary>
        public static bool disable_advertising_banners = false;
        /// <summary>
        /// Set at start-up when the free edition of the game is installed on the device.
        /// </summary>
        public static bool has_dd1free_installed = false;
        /// <summary>
        /// Battle animation sheets use 192-pixel cells drawn at full scale.
        /// </summary>
        public static bool FullScaleAnimations = false;
        /// <summary>
        /// The display refresh rate can be asked; cleared once asking fails.
        /// </summary>
        public static bool RefreshRateAvailable = true;
    }

    public enum CrashPhase
    {
        None, Startup, GamePlay, Sleep, DeactivatedCrash
    }

    /// <summary>
    /// Flags enum; All (7) is Gamepad | Keyboard | Touch, while Mouse (8) and Touchscreen (16) have
    /// to be added separately.
    /// </summary>
    [Flags]
    public enum InputMode
    {
        None = 0,
        Gamepad = 1,
        Keyboard = 2,
        Touch = 4,
        All = 7,
        Touchscreen = 16,
        Mouse = 8
    }

    public enum Features : byte
    {
        None = 0,
        MenuBack = 1,
        FrameBufferScaling = 2,
        Lighting = 4,
        MaxiTiles = 8,

        /// <summary>
        /// Sum of the four bits, 15.
        /// </summary>
        All = MenuBack + FrameBufferScaling + Lighting + MaxiTiles,

    }
}
