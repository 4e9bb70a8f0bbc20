/*
 * Keeps the game's 44 achievements in a dictionary keyed by id, tracks their progress and caches
 * the total and completed counts. Progress goes through SetSteps, which caps steps at the maximum
 * and clears the completed-count cache when the cap is reached. The table is saved as a key list
 * followed by each entry's binary form. Loading starts from the constructor's built-in table and
 * replaces entries by key, so entries missing from a save keep their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using RPG;

namespace ProjectOne
{
    // This is a class that will be saved on disk (just like Game_Config), and that will display checks (so cannot be BasicData),
    // It needs to be binarizable, but classes need to be analyzed for this template.
    // I need to register externally the achievements to server, so I will have to seek the dictionary entirely; 
    public class Game_Achievements : IBinarizable
    {
        /// <summary>
        /// A value of -1 means not yet computed. _count is computed once, while _countCompl is
        /// cleared by SetSteps whenever an achievement reaches its maximum.
        /// </summary>
        int _count = -1;
        int _countCompl = -1;
        SDictionary<int,AchievementData> data;

        /// <summary>
        /// Example: achievement 13 has steps_max 4, so SetSteps(13, 6) stores 4 and forces
        /// CompletedCount to recount.
        /// </summary>
        public void SetSteps(int achi_id, int steps)
        {
            var achi = data[achi_id];
            if (steps > achi.steps_max)
                steps = achi.steps_max;
            achi.steps = steps;
            if (steps == achi.steps_max)
                _countCompl = -1;
        }

        /// <summary>
        /// Gives null for an unknown id instead of throwing. The base class syncOne relies on this
        /// to stop after the last id.
        /// </summary>
        public AchievementData this[int id]
        {
            get
            {
                AchievementData item = null;
                data.TryGetValue(id, out item);
                return item;
            }
        }

        /// <summary>
        /// Counts only achievements that are enabled and have a positive step target.
        /// </summary>
        public int Count
        {
            get
            {
                if (_count == -1)
                    _count = data.Where(x => x.Value.steps_max > 0 && x.Value.enabled).Count();
                return _count;
            }
        }

        /// <summary>
        /// An achievement counts as complete when its steps equal its steps_max.
        /// </summary>
        public int CompletedCount
        {
            get
            {
                if (_countCompl == -1)
                    _countCompl = data.Where(x => x.Value.steps_max > 0 && x.Value.enabled && x.Value.steps == x.Value.steps_max).Count();
                return _countCompl;
            }
        }


        /// <summary>
        /// Both properties return new arrays, so later changes to the dictionary do not alter a
        /// sequence already handed out.
        /// </summary>
        public IEnumerable<int> Keys
        {
            get { return data.Keys.ToArray(); }
        }

        public IEnumerable<AchievementData> Values
        {
            get { return data.Values.ToArray(); }
        }

        /// <summary>
        /// Layout: the key count, then each key, then each AchievementData. It relies on the Keys
        /// and Values arrays listing entries in matching order.
        /// </summary>
        public void binary_write(System.IO.BinaryWriter bw)
        {
            var d_keys = data.Keys.ToArray();
            bw.Write(d_keys.Length);
            for (int i = 0; i < d_keys.Length; i++)
                bw.Write(d_keys[i]);
            var d_vals = data.Values.ToArray();
            foreach (var d_val in d_vals)
                d_val.binary_write(bw);
        }

        /// <summary>
        /// Reads all keys first, then builds one AchievementData per key from the stream in the
        /// same order. Each one replaces whatever the constructor put under that key.
        /// </summary>
        public void binary_read(System.IO.BinaryReader br)
        {
            int data_size = br.ReadInt32();
            int[] d_keys = new int[data_size];
            for (int i = 0; i < data_size; i++)
                d_keys[i] = br.ReadInt32();
            for (int i = 0; i < data_size; i++)
            {
                data[d_keys[i]] = new AchievementData(br);
            }
        }

        /// <summary>
        /// Arguments are id, score, steps_max and name. A steps_max above 1 makes publish_steps
        /// send step counts instead of a plain unlock.
        /// </summary>
        public Game_Achievements()
        {
            var achs = new SDictionary<int,AchievementData>();
            achs.Add(1,new AchievementData(1, 5, 1, "You've found NOTHING!"));
            achs.Add(2,new AchievementData(2, 5, 1, "SylaVik thanks"));
            achs.Add(3,new AchievementData(3, 5, 1, "Heroes in Pants"));
            achs.Add(4,new AchievementData(4, 5, 1, "A link to another Game"));
            achs.Add(5,new AchievementData(5, 5, 1, "Judas Iscariot Super Star"));
            achs.Add(6,new AchievementData(6, 5, 1, "Super Doom & Bros"));
            achs.Add(7,new AchievementData(7, 5, 1, "JRPG"));
            achs.Add(8,new AchievementData(8, 5, 1, "Mandatory Castle"));
            achs.Add(9,new AchievementData(9, 5, 1, "Destiny & Doom"));
            achs.Add(10,new AchievementData(10, 5,10, "It's a Secret to Everybody"));
            achs.Add(11,new AchievementData(11,5, 20, "I know they were there!"));
            achs.Add(12,new AchievementData(12,5, 39, "I know EVERYTHING!"));
            // Ids 13–15, 16–18 and 19–21 are fed by check_achi with the counts of completed level
            // 1, 2 and 3 sidequests.
            achs.Add(13,new AchievementData(13,5,  4, "Free rewards!"));
            achs.Add(14,new AchievementData(14,5,  8, "Sidequests are easy!"));
            achs.Add(15,new AchievementData(15,5, 13, "Jimmy Sidequest!"));
            achs.Add(16,new AchievementData(16,5,  4, "I'm on my way!"));
            achs.Add(17,new AchievementData(17,5,  8, "I like Sidequests!"));
            achs.Add(18,new AchievementData(18,5, 13, "Who's next!?!"));
            achs.Add(19,new AchievementData(19,5,  4, "The Grinder!"));
            achs.Add(20,new AchievementData(20,5,  9, "The Destroctor!"));
            achs.Add(21,new AchievementData(21,5, 14, "I destroy EVERYTHING!"));
            achs.Add(22,new AchievementData(22,5,  1, "Warp zone!"));
            achs.Add(23,new AchievementData(23,5,  1, "Beat the Dragon!"));
            achs.Add(24,new AchievementData(24,5,  1, "Dragon's Balls"));
            achs.Add(25,new AchievementData(25,5,  3, "Dwarfs in Distress"));
            achs.Add(26,new AchievementData(26,5,  7, "Mellon!"));
            achs.Add(27,new AchievementData(27,5,  1, "Row Row your Boat"));      // OJD Launch + 2 categories
            achs.Add(28,new AchievementData(28,5,  1, "Big Blue"));               // Hydro
            achs.Add(29,new AchievementData(29,5,  1, "I believe I can fly"));    // Ariel
            achs.Add(30,new AchievementData(30,5,  1, "Dr. Insano, I presume"));  // AntAlt
            achs.Add(31,new AchievementData(31,5,  1, "Where is Judas?"));        // Salvare Principi
            achs.Add(32,new AchievementData(32,5,  1, "Judas' Revenge"));         // B. Reale
            achs.Add(33,new AchievementData(33,5,  1, "Save the Princes, again!"));// Attacco a Morwyn
            achs.Add(34,new AchievementData(34,5,  1, "Guardian of Power"));      // Torre
            achs.Add(35,new AchievementData(35,5,  1, "Defeat'em All"));          // T. Faraon
            achs.Add(36,new AchievementData(36,5,  1, "Blue Ice"));                 // Ice class
            achs.Add(37,new AchievementData(37,5,  1, "Yellow Spaghetti"));       // imp class
            achs.Add(38,new AchievementData(38,5,  1, "Red Zodiac"));             // Steel class
            achs.Add(39,new AchievementData(39,5,  1, "Green Ninja"));            // Poison class
            achs.Add(40,new AchievementData(40,5,  1, "Pastafarian"));            // KRS class
            // Ids 41–44 all receive the same learnt-skill count, and set_steps caps it at each
            // maximum. For example, 60 skills give 10, 45, 60 and 60.
            achs.Add(41,new AchievementData(41,5,  10,"Teach me Master!"));       // all skills after lvl 15 you have (15 -> 25)
            achs.Add(42,new AchievementData(42,5,  45,"Rangers of Powers"));// all skills after lvl 21 you have (21 -> 41)
            achs.Add(43,new AchievementData(43,30, 90,"I love the power, it's so bad!"));// all skills after lvl 31 you have (26 -> 66) !!!
            achs.Add(44,new AchievementData(44,45,180,"I'm POWER"));    // all skills you have (90)  !!!  
            data = achs;
        }
    }
}
