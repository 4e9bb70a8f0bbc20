/*
 * Builds sidequests from plain text and reports their progress. Sidequest_Factory.Create takes a
 * name and text lines. The first line is the description, and each later line shaped "objectives
 * to gain rewards" (or with ':' as the separator) becomes one Game_Sidequest. Objectives are
 * parsed into Sidequest_Objective entries that resolve enemy, tag, item or map names to ids;
 * rewards become Sidequest_Reward values. Progress is read live from Globals.game_party through
 * each objective's done property. Game_Sidequest links quests into chains, and a quest counts as
 * enabled only when its level matches the party's recorded quest level.
 */
using System;
using System.Collections.Generic;


using Microsoft.Xna.Framework.Graphics;

namespace ProjectOne
{
    static class Sidequest_Factory
    {
        /// <summary>
        /// Returns one quest per qualifying line, all sharing the same name and description. Lines
        /// that don't split into exactly two parts are skipped, so the result can be empty.
        /// </summary>
        public static Game_Sidequest[] Create( string name, string[] text_description)
        {
            List<Game_Sidequest> sq = new List<Game_Sidequest>();

            for( int i = 1; i< text_description.Length; i++)
            {
                // E.g. "Kill 3 Slime and 2 Bat to gain 50 gold and 1 Potion" splits into an
                // objective part and a reward part. A line with neither separator gives one part
                // and is dropped.
                string[] split = (text_description[i].Split(new string[] { "to gain", ":" }, StringSplitOptions.RemoveEmptyEntries));
                if (split.Length == 2)
                {
                    split[0] = split[0].ToLowerInvariant();
                    split[1] = split[1].ToLowerInvariant();
                    // Splits on " and " with spaces, as the reward text does.
                    string[] obj_split = split[0].Split(new string[] { ",", " and " }, StringSplitOptions.RemoveEmptyEntries);
                    List<Sidequest_Objective> objs = new List<Sidequest_Objective>(obj_split.Length);
                    // Verb of the previous objective, so "kill 3 slime, 2 bat" reads the second
                    // piece as "kill 2 bat". It starts empty, so a first piece without a verb
                    // reaches the default case and throws.
                    string lastword = "";
                    for( int o = 0; o < obj_split.Length; o ++ )
                    {
                        Sidequest_Objective.Objective_Type t = Sidequest_Objective.Objective_Type.kill;
                        int target = -1;
                        int count = 0;
                        // Tokens are split on spaces, with '"' passed as the quote character. The
                        // layout is then verb, count, name, and only ls[2] is matched as the name.
                        List<string> ls = new List<string>(obj_split[o].SplitExt(' ', '\"', StringSplitOptions.RemoveEmptyEntries));
                        if (ls[0] != "kill" && ls[0] != "collect" && ls[0] != "explore_map" )
                        {
                            ls.Insert(0, lastword );
                        }
                        switch ( ls[0] )
                        {
                            case "kill":
                                // Matches the name against each enemy's lowercased name and stores
                                // that enemy's id. If none match, the tag list is searched and the
                                // tag's index is stored instead, with the type switched to
                                // kill_tag. If neither matches, target stays -1.
                                count = Int32.Parse(ls[1]);
                                for( int ed=0; ed <Globals.data_enemies.Length; ed++)
                                {
                                    var en = Globals.data_enemies[ed];
                                    if( en != null )
                                    { 
                                        if (ls[2] == en.name.ToLowerInvariant())
                                        {
                                            target = en.id;
                                            t = Sidequest_Objective.Objective_Type.kill;
                                            break;
                                        }
                                    }
                                }
                                if (target == -1)
                                {
                                    for (int et = 0; et < Globals.data_tags.Count; et++)
                                    {
                                        if( ls[2] == Globals.data_tags[et])
                                        {
                                            target = et;
                                            t = Sidequest_Objective.Objective_Type.kill_tag;
                                            break;
                                        }
                                    }
                                }
                                break;
                            case "collect":
                                //this might collide if one potion exists for armor and items
                                if (Globals.itemNamesEng.ContainsKey(ls[2]))
                                {
                                    // The table entry gives the kind (0 item, 1 weapon, 2 armor)
                                    // at index 0 and the id at index 1. An unknown name leaves the
                                    // type as kill and target at -1.
                                    var ms = Globals.itemNamesEng[ls[2]];
                                    switch (ms[0])
                                    {
                                        case 0:
                                            t = Sidequest_Objective.Objective_Type.item;
                                            break;
                                        case 1:
                                            t = Sidequest_Objective.Objective_Type.weapon;
                                            break;
                                        case 2:
                                            t = Sidequest_Objective.Objective_Type.armor;
                                            break;
                                    }
                                    target = ms[1];
                                }
                                count = Int32.Parse(ls[1]);
                                break;
                            case "explore_map":
                                t = Sidequest_Objective.Objective_Type.explore;
                                count = 1;
                                // The second token is the map id, and the count is fixed at 1
                                // because an area is either found or not.
                                target = Int32.Parse(ls[1]);
                                break;
                            default:
                                throw new Exception(ls[0] + " is not a valid objective");
                        }
                        lastword = ls[0];
                        objs.Add(new Sidequest_Objective(t, target, count));
                    }

                    string[] rew_split = split[1].Split( new string[] { "," , " and " }, StringSplitOptions.RemoveEmptyEntries);

                    var rews = new List<Sidequest_Reward>(rew_split.Length);
                    for (int i2 = 0; i2 < rew_split.Length; i2++)
                    {
                        var t = Sidequest_Reward.RewardType.gold;
                        int id_ = 0;
                        int count = 0;
                        int icon = 0;
                        var ls = rew_split[i2].SplitExt(' ', '\"', StringSplitOptions.RemoveEmptyEntries);
                        // Each reward is "count name". E.g. "50 gold" gives 50 gold, and "1
                        // potion" looks up the item table for the kind, the id (index 1) and the
                        // icon (index 2).
                        count = Int32.Parse(ls[0]);
                        switch (ls[1])
                        {
                            case "golz":
                            case "gold":
                            case "g":
                                t = Sidequest_Reward.RewardType.gold;
                                icon = 609;
                                break;
                            default:
                                // An unknown name leaves the reward as gold with id 0 and icon 0.
                                if (Globals.itemNamesEng.ContainsKey(ls[1]))
                                {
                                    var ms = Globals.itemNamesEng[ls[1]];
                                    switch (ms[0])
                                    {
                                        case 0:
                                            t = Sidequest_Reward.RewardType.item;
                                            break;
                                        case 1:
                                            t = Sidequest_Reward.RewardType.weapon;
                                            break;
                                        case 2:
                                            t = Sidequest_Reward.RewardType.armor;
                                            break;
                                    }
                                    icon = Globals.itemNamesEng[ls[1]][2];
                                    id_ = Globals.itemNamesEng[ls[1]][1];
                                }
                                
                                break;
                        }
                        
                        rews.Add(new Sidequest_Reward(t, id_ , icon, count));

                    }

                    // name becomes the English name and text_description[0] the description.
                    sq.Add(new Game_Sidequest(name, text_description[0], objs, rews));
                }

            }
            return sq.ToArray();
        }
    }

    class Sidequest_Objective
    {
        internal enum Objective_Type
        {
            kill_tag,
            kill,
            item,
            weapon,
            armor,
            explore
        }

        internal Objective_Type type;
        internal int target;
        internal int count;

        internal Sidequest_Objective(Objective_Type type, int target, int count)
        {
            this.type = type;
            this.target = target;
            this.count = count;
        }

        /// <summary>
        /// Builds the goal text from the Vocab formats. Enemy, item, weapon and armor ids index
        /// their data arrays at id - 1, while tag indices and map ids are used as they are. A kill
        /// goal with no target gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string s = "";
            switch (type)
            {
                case Objective_Type.kill_tag:
                    // Tag text is localized through Vocab.tagdic when it has an entry; otherwise
                    // it is shown as stored.
                    String eng = Globals.data_tags[target];
                    if ( Vocab.tagdic.ContainsKey(eng) )
                    {
                       eng = Vocab.tagdic[eng];
                    }
                    eng = eng.pluralize(count);
                    s = String.Format(Vocab.quest_defeat, count, eng  );
                    break;
                case Objective_Type.kill:
                    if (target < 0)
                    {
                        break;
                    }
                    s = String.Format(Vocab.quest_defeat, count, Globals.data_enemies[target
                        - 1].loc_name.pluralize(count));
                    break;
                case Objective_Type.item:
                    s = String.Format(Vocab.quest_recover, count, Globals.data_items[target
                        - 1].loc_name.pluralize(count));
                    break;
                case Objective_Type.weapon:
                    s = String.Format(Vocab.quest_recover, count, Globals.data_weapons[target
                        - 1].loc_name.pluralize(count));
                    break;
                case Objective_Type.armor:
                    s = String.Format(Vocab.quest_recover, count, Globals.data_armors[target
                        - 1].loc_name.pluralize(count));
                    break;
                case Objective_Type.explore:
                    s = String.Format(Vocab.quest_discover, Globals.data_mapinfo[target].name );
                    break;
            }

            return s;
        }

        internal string CompletionString()
        {
            return done.ToString() + "/" + count.ToString();
        }

        /// <summary>
        /// done over count; e.g. 2 of 5 gives 0.4.
        /// </summary>
        internal float RelativeCompletion()
        {
            return (float) done / (float) count;
        }

        /// <summary>
        /// Progress read from the current party state and capped at count, so it never exceeds the
        /// goal. Item, weapon and armor goals count what the party holds now, so spending or
        /// selling lowers them. A target below 0 reports 0.
        /// </summary>
        internal int done
        {
            get
            {
                int done_ = 0;
                if ( target < 0 )
                {
                    return 0;
                }
                switch (type)
                {
                    case Objective_Type.kill:
                        // Kills are looked up by the enemy's name, not by its id.
                        done_ = Globals.game_party.unlocks.get_kills(Globals.data_enemies[target
                        - 1].name);
                        break;
                    case Objective_Type.kill_tag:
                        done_ = Globals.game_party.unlocks.get_kills(Globals.data_tags[target]);
                        break;
                    case Objective_Type.item:
                        done_ = Globals.game_party._items.ContainsKey(target) ? Globals.game_party._items[target] : 0;
                        break;
                    case Objective_Type.weapon:
                        done_ = Globals.game_party._weapons.ContainsKey(target) ? Globals.game_party._weapons[target] : 0;
                        break;
                    case Objective_Type.armor:
                        done_ = Globals.game_party._armors.ContainsKey(target) ? Globals.game_party._armors[target] : 0;
                        break;
                    case Objective_Type.explore:
                        done_ = Globals.game_party.unlocks.areas[target] ? 1 : 0;
                        break;
                    default:
                        done_ = 0;
                        break;
                }
                return Math.Min(done_, count);
            }
        }
    }

    /// <summary>
    /// A reward of count units. id and icon_id come from the item table and stay 0 for gold.
    /// </summary>
    struct Sidequest_Reward
    {
        internal enum RewardType
        {
            gold,
            item,
            weapon,
            armor
        }

        internal RewardType type;
        internal int count;
        internal int id;
        internal int icon_id;

        internal Sidequest_Reward(RewardType type, int id, int icon_id, int count)
        {
            this.type = type;
            this.count = count;
            this.id = id;
            this.icon_id = icon_id;
        }


    }

    class Game_Sidequest
    {
        /// <summary>
        /// Only the parameterless constructor takes an id from progressive_id; the constructor the
        /// factory uses leaves this at 1.
        /// </summary>
        private int _id = 1;

        public bool completed;

        public List<Sidequest_Objective> goals;
        public List<Sidequest_Reward> rewards;

        public int level = 1;

        public Game_Sidequest child;
        public Game_Sidequest parent;

        public string description;
        public string key;
        
        //this language
        public string description_loc;

        private static int progressive_id = 0;

        public Game_Sidequest()
        {
            this._id = Game_Sidequest.progressive_id++;
        }

        public Game_Sidequest(string eng_name,  string description, List<Sidequest_Objective> goals, List<Sidequest_Reward> rewards)
        {
            this.goals = goals;
            this.rewards = rewards;
            this.description = eng_name;
            // key is the description text with its spaces removed.
            this.key = description.Replace( " ", "" );
            this.description_loc = description;
        }

        /// <summary>
        /// Completed quests report 1 and quests not yet enabled report 0. Otherwise done and count
        /// are summed over all goals, so larger goals weigh more; goals at 3/5 and 1/1 give 4/6,
        /// about 0.67.
        /// </summary>
        public float getCompletion()
        { 
            if( this.completed )
            {
                return 1f;
            }
            if( !this.isEnabled )
            {
                return 0f;
            }
            int done = 0;
            int tot = 0;
            foreach( var s in this.goals )
            {
                tot += s.count;
                done += s.done;
            }
            return Math.Min((float)done / (float)tot, 1f);
        }

        /// <summary>
        /// Appends sq at the end of the chain by walking child links, giving it the level after its
        /// new parent's. Chaining B onto A (level 1) makes B level 2; chaining C onto A afterwards
        /// puts C under B at level 3.
        /// </summary>
        public void Chain( Game_Sidequest sq )
        {
            if( this.child == null )
            {
                sq.level = this.level + 1;
                sq.parent = this;
                this.child = sq;
            }
            else
            {
                this.child.Chain(sq);
            }
        }

        /// <summary>
        /// True only when the value get_quest_level reports for this quest equals level - 1, e.g. 0
        /// for a first quest and 1 for its child.
        /// </summary>
        public bool isEnabled
        {
            get
            {
                return this.level - 1 == Globals.game_party.unlocks.get_quest_level(this);
            }
        }
 
    }
}
