/*
 * Holds one achievement's id, score, step target and current progress, and saves or loads them in
 * a fixed binary order. An achievement counts as enabled only when its name is not blank.
 */
using System;
using System.IO;
using Common;
using RPG;

namespace ProjectOne
{
    public class AchievementData : IBinarizable
    {
        public int id;
        public int score;
        public int steps_max;
        string debug_name;
        public bool enabled;

        /// <summary>
        /// Current progress toward steps_max. Game_Achievements.SetSteps caps it at steps_max, so
        /// it equals steps_max once the achievement is complete.
        /// </summary>
        public int steps;

        public AchievementData(int id, int score, int steps_max, string name)
        {
            this.id = id;
            this.score = score;
            this.steps_max = steps_max;
            debug_name = name;
            // A null, empty or whitespace name leaves the achievement disabled, which keeps it out
            // of Game_Achievements.Count and CompletedCount.
            enabled = !String.IsNullOrWhiteSpace(debug_name);
        }

        public AchievementData(BinaryReader br)
        {
            binary_read(br);
        }

        public void binary_write(System.IO.BinaryWriter bw)
        {
            bw.Write(id);
            bw.Write(score);
            bw.Write(steps_max);
            bw.Write(debug_name);
            // The field order here must match binary_read exactly. enabled is not stored; it is
            // rebuilt from the name.
            bw.Write(steps);
        }

        public void binary_read(System.IO.BinaryReader br)
        {
            id = br.ReadInt32();
            score = br.ReadInt32();
            steps_max = br.ReadInt32();
            debug_name = br.ReadString();
            steps = br.ReadInt32();
            // Recomputed after loading so it follows the stored name in the same way as in the
            // constructor.
            enabled = !String.IsNullOrWhiteSpace(debug_name);
        }

    }
}
