using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace ProjectOne
{
    /// <summary>
    /// Player settings kept inside each save: difficulty, text font and colour, window gradient,
    /// battle cursor and volumes. apply() pushes them to the font, windows and sound.
    /// </summary>
    public class Game_Options : IBinarizable
    {
        /// <summary>
        /// Fonts the player can pick; assets are Graphics/Font/&lt;name&gt;&lt;Vocab.Font_Suffix&gt;.
        /// Entry 4 is the default, and the one always used for Chinese.
        /// </summary>
        public static string[] fontNames = { "DejaVuSerif", "DejaVuSansMono", "DejaVuSansCondensed", "DejaVuSerifCondensed", "DejaVuSans" };

        /// <summary>
        /// -1 easy, 0 normal, 1 hard: enemies' stats grow by a quarter per step.
        /// </summary>
        public int Difficulty;
        public string fontName = fontNames[4];
        /// <summary>
        /// Normal text colour of the windows.
        /// </summary>
        public Color Fontc = Color.White;
        /// <summary>
        /// Window background gradient, top (Hi) to bottom (Low).
        /// </summary>
        public Color HiGradientc = new Color(56, 72, 148);
        public Color LowGradientc = new Color(12, 16, 52);
        /// <summary>
        /// Graphics/System texture of the battle target pointer.
        /// </summary>
        public string cursor_name = "Pointer";
        /// <summary>
        /// Music and sound volumes, 0 to 100.
        /// </summary>
        public int bgm_volume = 100;
        public int se_volume = 100;

        /// <summary>
        /// Makes the loaded or changed options take effect.
        /// </summary>
        public void apply()
        {
            applyVolumes();
            Window.normalFontColor = Fontc;
            if (Globals.Device != null)
                Window.RemakeGradient(true);
            Globals.LoadFont();
        }

        /// <summary>
        /// Music (BGM, ME) through the sound manager, which also changes the song playing; sound
        /// effects and the BGS through MonoGame's master volume.
        /// </summary>
        public void applyVolumes()
        {
            SoundEffect.MasterVolume = MathHelper.Clamp(se_volume, 0, 100) / 100f;
            if (Globals.Sound != null)
                Globals.Sound.music_volume = MathHelper.Clamp(bgm_volume, 0, 100) / 100f;
        }

        public void binary_write(BinaryWriter bw)
        {
            bw.Write(Difficulty);
            bw.Write(fontName);
            bw.Write(Fontc.PackedValue);
            bw.Write(HiGradientc.PackedValue);
            bw.Write(LowGradientc.PackedValue);
            bw.Write(cursor_name);
            bw.Write(bgm_volume);
            bw.Write(se_volume);
        }

        public void binary_read(BinaryReader br)
        {
            Difficulty = br.ReadInt32();
            fontName = br.ReadString();
            // A font name no longer offered falls back to the default.
            if (Array.IndexOf(fontNames, fontName) < 0)
                fontName = fontNames[4];
            Fontc = br.ReadColor();
            HiGradientc = br.ReadColor();
            LowGradientc = br.ReadColor();
            cursor_name = br.ReadString();
            bgm_volume = br.ReadInt32();
            se_volume = br.ReadInt32();
        }
    }
}
