/*
 * Shows a two-column list of battle and exploration statistics, either for one party member or,
 * when actor_index is at or past the end of the member list, for the whole party. refresh rebuilds
 * the rows from the chosen stats object after writing stats_index into its req_index, and Draw
 * paints only the rows that fit inside the window. Update lets the ADD and SUBTRACT commands cycle
 * stats_index, then publishes the per-entry array behind the selected row through isto or istol
 * for other code to read. The constructor calls refresh before Update so that data and item_max
 * are filled before any row is looked up.
 */
#region using

using Android.Graphics;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

#endregion using

namespace ProjectOne
{
    class Window_Stats : Window_Selectable
    {
        /// <summary>
        /// Snapshot of the party members taken once in the constructor; later changes to the party
        /// are not reflected here.
        /// </summary>
        private List<Game_Actor> actors;
        /// <summary>
        /// Per-entry int series behind the selected row, set by Update; null when the row has none
        /// or a long series is used instead.
        /// </summary>
        public int[] isto;
        /// <summary>
        /// Per-entry long series, set by Update only for the four time rows (32 to 35) in party
        /// mode; otherwise null.
        /// </summary>
        public long[] istol;
        private List<Stat> data = new List<Stat>();
        /// <summary>
        /// Index into actors; any value equal to or greater than actors.Count makes refresh and
        /// Update use the party totals instead.
        /// </summary>
        public int actor_index;
        /// <summary>
        /// Cycled by the ADD and SUBTRACT commands in Update and copied into the stats object's
        /// req_index by refresh.
        /// </summary>
        public int stats_index;
        /// <summary>
        /// When true, Update selects isto or istol again for the current cursor row; refresh and
        /// cursor movement both set it.
        /// </summary>
        public bool stats_hanged = true;
        /// <summary>
        /// Cursor index saved before base.Update so a cursor move can be detected afterwards.
        /// </summary>
        private int oldindex;

        public Window_Stats(int x, int y, int index)
            : base()
        {
            // The window is fixed at 544 by 196 pixels at the given position.
            initialize(new Rectangle(x, y, 544, 196));
            actor_index = index;
            List<Game_Battler> battlers = Globals.game_party.members();
            actors = new List<Game_Actor>();
            // The typed foreach casts each battler to Game_Actor, so a member of any other type
            // throws InvalidCastException.
            foreach (Game_Actor g in battlers)
            {
                actors.Add(g);
            }
            // Two columns means rows are laid out side by side, and item_rect places entries by
            // index across both columns.
            column_max = 2;
            this.index = 0;
            active = true;
            refresh();
            Update();
        }

        public void refresh()
        {
            // An actor_index inside the list shows that member's stats; any other value falls
            // through to the party totals.
            if (actor_index < actors.Count)
            {
                Game_Actor actor = actors[actor_index];
                // req_index is written before any value is read from the stats object.
                actor.stats.req_index = stats_index;
                data = new List<Stat>();
                // Each name becomes one row with value 0, so the name list sets the row count; it
                // must hold at least 22 names, because entries 0 to 21 are filled by position.
                foreach (string s in Vocab.stat_names_single)
                {
                    data.Add(new Stat(s, 0));
                }
                data[0].value = actor.stats.damage_dealt;
                data[1].value = actor.stats.damage_healed;
                // Row 2 is computed here as healed plus dealt rather than read from a single
                // counter; Update builds the matching series the same way.
                data[2].value = actor.stats.damage_healed + actor.stats.damage_dealt;
                data[3].value = actor.stats.hate_generated;
                data[4].value = actor.stats.enemies_killed;
                data[5].value = actor.stats.party_members_resurrected;
                data[6].value = actor.stats.guards_performed;
                data[7].value = actor.stats.attacks_performed;
                data[8].value = actor.stats.items_used;
                data[9].value = actor.stats.skills_used;
                data[10].value = actor.stats.total_actions_performed;
                data[11].value = actor.stats.ko_turns;
                data[12].value = actor.stats.damage_taken;
                data[13].value = actor.stats.deaths;
                data[14].value = actor.stats.statuses_inflicted;
                data[15].value = actor.stats.statuses_gotten;
                data[16].value = actor.stats.max_statuses_gotten;
                data[17].value = actor.stats.statuses_removed;
                data[18].value = actor.stats.mp_damage;
                data[19].value = actor.stats.mp_damage_taken;
                data[20].value = actor.stats.mp_healed;
                data[21].value = actor.stats.mp_spent;
            }
            else
            {
                Game_Party party = Globals.game_party;
                party.stats.req_index = stats_index;
                data = new List<Stat>();
                // The team name list must hold at least 36 names, since entries 0 to 35 are filled
                // by position below.
                foreach (string s in Vocab.stat_names_team)
                {
                    data.Add(new Stat(s, 0));
                }
                data[0].value = party.stats.damage_dealt;
                data[1].value = party.stats.damage_healed;
                data[2].value = party.stats.damage_healed + party.stats.damage_dealt;
                data[3].value = party.stats.hate_generated;
                data[4].value = party.stats.enemies_killed;
                data[5].value = party.stats.party_members_resurrected;
                data[6].value = party.stats.guards_performed;
                data[7].value = party.stats.attacks_performed;
                data[8].value = party.stats.items_used;
                data[9].value = party.stats.skills_used;
                data[10].value = party.stats.total_actions_performed;
                data[11].value = party.stats.ko_turns;
                data[12].value = party.stats.damage_taken;
                data[13].value = party.stats.deaths;
                data[14].value = party.stats.statuses_inflicted;
                data[15].value = party.stats.statuses_gotten;
                data[16].value = party.stats.max_statuses_gotten;
                data[17].value = party.stats.statuses_removed;
                data[18].value = party.stats.mp_damage;
                data[19].value = party.stats.mp_damage_taken;
                data[20].value = party.stats.mp_healed;
                data[21].value = party.stats.mp_spent;
                data[22].value = party.stats.gold_earned;
                data[23].value = party.stats.gold_spent;
                data[24].value = party.stats.items_obtained;
                data[25].value = party.stats.items_used_map;
                data[26].value = party.stats.skills_obtained;
                data[27].value = party.stats.skills_used_map;
                data[28].value = party.stats.steps;
                data[29].value = party.stats.battles_fought;
                data[30].value = party.stats.battles_won;
                data[31].value = party.stats.battles_fled;
                data[32].value = party.stats.time_spent_in_map;
                data[33].value = party.stats.time_spent_in_battle;
                data[34].value = party.stats.time_spent_in_shops;
                data[35].value = party.stats.time_spent_in_menus;
                // Only the four time rows use the milliseconds format; every other row keeps the
                // default format and is drawn as an integer.
                data[32].format = NumberFormat.milliseconds;
                data[33].format = NumberFormat.milliseconds;
                data[34].format = NumberFormat.milliseconds;
                data[35].format = NumberFormat.milliseconds;
            }
            // item_max follows the row count, so it is 22 for one actor and 36 for the party when
            // the name lists are exactly that long.
            item_max = data.Count;
            
            // Wraps the cursor into the new row range, for example index 30 with 22 rows becomes
            // 8. An empty name list would make item_max zero and throw DivideByZeroException here.
            this.index %= item_max;

            create_contents();
            // Forces the next Update to select the series again for the rebuilt rows.
            stats_hanged = true;
        }
        public override void Draw()
        {
            if (visible)
            {
                base.Draw();

                // Every row is offered to add_draw_item, which skips any row outside the visible
                // area.
                for (int i = 0; i < item_max; i++)
                {
                    add_draw_item(i);
                }
            }
        }
        public void add_draw_item(int index)
        {
            Rectangle rect = item_rect(index);
            Stat data = this.data[index];
            // Subtracting top_row times WLH turns the row position into a position relative to the
            // scrolled view. The row is drawn only if its bottom is above the window height and
            // its top is below zero, so partly visible rows are skipped.
            if (data != null && rect.Bottom - top_row * WLH < rectangle.Height && rect.Top - top_row * WLH > 0)
            {
                string descr;
                switch (data.format)
                {
                    case NumberFormat.milliseconds:
                        rect.Width -= 4;
                        // Splits milliseconds into clock parts; for example 3,725,000 gives hours
                        // 1, minutes 62 % 60 = 2 and seconds 3725 % 60 = 5.
                        int hours = (int)(data.value / 3600000), minutes = (int)((data.value / 60000) % 60), seconds = (int)((data.value / 1000) % 60);
                        descr = data.description;
                        // The description is drawn within a fixed 196-pixel width, and the value
                        // is then drawn over the same rectangle, narrowed by 4 pixels, with
                        // alignment argument 2.
                        draw_text_now(rect.X, rect.Y, 196, rect.Height, descr);
                        // Tracing 3,725,000 gives "1:02:05"; 125,000 has no hours and gives
                        // "2:05"; 5,000 gives just "5". Minutes and seconds are padded to two
                        // digits only after a higher part is shown.
                        if (hours > 0)
                            draw_text_now(rect.X, rect.Y, rect.Width, rect.Height, hours.ToString() + ":" + (minutes < 10 ? "0" : "") + minutes.ToString() + ":" + (seconds < 10 ? "0" : "") + seconds.ToString(), 2);
                        else if (minutes > 0)
                            draw_text_now(rect.X, rect.Y, rect.Width, rect.Height, minutes.ToString() + ":" + (seconds < 10 ? "0" : "") + seconds.ToString(), 2);
                        else
                            draw_text_now(rect.X, rect.Y, rect.Width, rect.Height, seconds.ToString(), 2);
                        break;
                    case NumberFormat.integer:
                    default:
                        // Any format other than milliseconds, including integer, prints the value
                        // cast to long.
                        long num = (long)data.value;
                        rect.Width -= 4;
                        descr = data.description;
                        draw_text_now(rect.X, rect.Y, 196, rect.Height, descr);
                        draw_text_now(rect.X, rect.Y, rect.Width, rect.Height, num.ToString(), 2);
                        break;
                }
            }
        }

        /// <summary>
        /// Both page overrides are empty, so page commands do not move the cursor in this window.
        /// </summary>
        public override void cursor_pagedown()
        {
        }
        public override void cursor_pageup()
        {
        }
        public override void Update()
        {
            if (Globals.Input.click(Command.ADD))
            {
                // The cycle length depends on the highest level in view: the current actor's
                // level, or the highest level across all members in party mode.
                int max_level;
                if (actor_index < actors.Count)
                    max_level = actors[actor_index].level;
                else
                {
                    max_level = 0;
                    foreach (Game_Actor a in actors)
                    {
                        max_level = Math.Max(max_level, a.level);
                    }
                }
                // stats_index cycles through max_level + 11 values; with max_level 5 the modulus
                // is 16, so 15 wraps to 0.
                stats_index = (stats_index + 1 + max_level + 11) % (max_level + 11);
                // Values below 11 that exceed Globals.game_temp.episode are skipped. With episode
                // 2, stepping up from 2 passes over 3 to 10 and lands on 11, so only 0 to 2 and 11
                // upward can be reached.
                while (stats_index < 11 && stats_index > Globals.game_temp.episode)
                {
                    stats_index = (stats_index + 1 + max_level + 11) % (max_level + 11);
                }

                refresh();
            }
            else if (Globals.Input.click(Command.SUBTRACT))
            {
                int max_level;
                if (actor_index < actors.Count)
                    max_level = actors[actor_index].level;
                else
                {
                    max_level = 0;
                    foreach (Game_Actor a in actors)
                    {
                        max_level = Math.Max(max_level, a.level);
                    }
                }
                // Adding max_level + 11 before the modulus keeps the left side non-negative, so
                // stepping down from 0 with modulus 16 gives 15 rather than -1.
                stats_index = (stats_index - 1 + max_level + 11) % (max_level + 11);
                while (stats_index < 11 && stats_index > Globals.game_temp.episode)
                {
                    stats_index = (stats_index - 1 + max_level + 11) % (max_level + 11);
                }
                            
                refresh();
            }
            // The cursor is compared across base.Update so that moving to another row marks the
            // selected series as stale.
            oldindex = index;
            base.Update();
            if (oldindex != index)
            {
                stats_hanged = true;
            }
            if (stats_hanged)
            {
                // Party mode is chosen here by comparing against Globals.game_party.actors.Count,
                // while refresh compares against the actors snapshot.
                if (actor_index < Globals.game_party.actors.Count)
                {
                    // Both outputs are cleared first, so at most one of isto and istol is non-null
                    // after a selection, and both stay null for rows with no case.
                    istol = null;
                    isto = null;
                    Game_Actor actor = actors[actor_index];
                    // The case numbers match the row order filled by refresh, so each row's total
                    // and its series come from the same counter.
                    switch (index)
                    {
                        case 0:
                            isto = actor.stats._damage_dealt;
                            return;
                        case 1:
                            isto = actor.stats._damage_healed;
                            return;
                        case 2:
                            // This combined row gets a new array summing healed and dealt element
                            // by element; its length comes from the healed array, so the dealt
                            // array must be at least as long.
                            isto = new int[actor.stats._damage_healed.Length];
                            for (int i = 0; i < isto.Length; i++)
                                isto[i] = actor.stats._damage_healed[i] + actor.stats._damage_dealt[i];
                            return;
                        case 3:
                            isto = actor.stats._hate_generated;
                            return;
                        case 4:
                            isto = actor.stats._enemies_killed;
                            return;
                        case 5:
                            isto = actor.stats._party_members_resurrected;
                            return;
                        case 6:
                            isto = actor.stats._guards_performed;
                            return;
                        case 7:
                            isto = actor.stats._attacks_performed;
                            return;
                        case 8:
                            isto = actor.stats._items_used;
                            return;
                        case 9:
                            isto = actor.stats._skills_used;
                            return;
                        case 10:
                            // The total-actions series is the element-wise sum of guards, attacks,
                            // items and skills, sized by the guards array; the other three arrays
                            // must be at least that long.
                            isto = new int[actor.stats._guards_performed.Length];
                            for (int i = 0; i < isto.Length; i++)
                                isto[i] = actor.stats._guards_performed[i] + actor.stats._attacks_performed[i] + actor.stats._items_used[i] + actor.stats._skills_used[i];
                            return;
                        case 11:
                            isto = actor.stats._ko_turns;
                            return;
                        case 12:
                            isto = actor.stats._damage_taken;
                            return;
                        case 13:
                            isto = actor.stats._deaths;
                            return;
                        case 14:
                            isto = actor.stats._statuses_inflicted;
                            return;
                        case 15:
                            isto = actor.stats._statuses_gotten;
                            return;
                        case 16:
                            isto = actor.stats._max_statuses_gotten;
                            return;
                        case 17:
                            isto = actor.stats._statuses_removed;
                            return;
                        case 18:
                            isto = actor.stats._mp_damage;
                            return;
                        case 19:
                            isto = actor.stats._mp_damage_taken;
                            return;
                        case 20:
                            isto = actor.stats._mp_healed;
                            return;
                        case 21:
                            isto = actor.stats._mp_spent;
                            return;
                        default:
                            return;
                    }
                }
                else
                {
                    // Party mode has 36 rows; rows 22 to 31 exist only here, and the time rows 32
                    // to 35 publish through istol instead of isto.
                    istol = null;
                    isto = null;
                    Game_Party party = Globals.game_party;
                    switch (index)
                    {
                        case 0:
                            isto = party.stats._damage_dealt;
                            return;
                        case 1:
                            isto = party.stats._damage_healed;
                            return;
                        case 2:
                            isto = new int[party.stats._damage_healed.Length];
                            for (int i = 0; i < isto.Length; i++)
                                isto[i] = party.stats._damage_healed[i] + party.stats._damage_dealt[i];
                            return;
                        case 3:
                            isto = party.stats._hate_generated;
                            return;
                        case 4:
                            isto = party.stats._enemies_killed;
                            return;
                        case 5:
                            isto = party.stats._party_members_resurrected;
                            return;
                        case 6:
                            isto = party.stats._guards_performed;
                            return;
                        case 7:
                            isto = party.stats._attacks_performed;
                            return;
                        case 8:
                            isto = party.stats._items_used;
                            return;
                        case 9:
                            isto = party.stats._skills_used;
                            return;
                        case 10:
                            isto = new int[party.stats._guards_performed.Length];
                            for (int i = 0; i < isto.Length; i++)
                                isto[i] = party.stats._guards_performed[i] + party.stats._attacks_performed[i] + party.stats._items_used[i] + party.stats._skills_used[i];
                            return;
                        case 11:
                            isto = party.stats._ko_turns;
                            return;
                        case 12:
                            isto = party.stats._damage_taken;
                            return;
                        case 13:
                            isto = party.stats._deaths;
                            return;
                        case 14:
                            isto = party.stats._statuses_inflicted;
                            return;
                        case 15:
                            isto = party.stats._statuses_gotten;
                            return;
                        case 16:
                            isto = party.stats._max_statuses_gotten;
                            return;
                        case 17:
                            isto = party.stats._statuses_removed;
                            return;
                        case 18:
                            isto = party.stats._mp_damage;
                            return;
                        case 19:
                            isto = party.stats._mp_damage_taken;
                            return;
                        case 20:
                            isto = party.stats._mp_healed;
                            return;
                        case 21:
                            isto = party.stats._mp_spent;
                            return;
                        case 22:
                            isto = party.stats._gold_earned;
                            return;
                        case 23:
                            isto = party.stats._gold_spent;
                            return;
                        case 24:
                            isto = party.stats._items_obtained;
                            return;
                        case 25:
                            isto = party.stats._items_used_map;
                            return;
                        case 26:
                            isto = party.stats._skills_obtained;
                            return;
                        case 27:
                            isto = party.stats._skills_used_map;
                            return;
                        case 28:
                            isto = party.stats._steps;
                            return;
                        case 29:
                            isto = party.stats._battles_fought;
                            return;
                        case 30:
                            isto = party.stats._battles_won;
                            return;
                        case 31:
                            isto = party.stats._battles_fled;
                            return;
                        case 32:
                            // Time rows use long series, matching the millisecond values that Draw
                            // formats as clock time.
                            istol = party.stats._time_spent_in_map;
                            return;
                        case 33:
                            istol = party.stats._time_spent_in_battle;
                            return;
                        case 34:
                            istol = party.stats._time_spent_in_shops;
                            return;
                        case 35:
                            istol = party.stats._time_spent_in_menus;
                            return;
                        default:
                            return;
                    }
                }
            }
        }
        /// <summary>
        /// Draws HP, MP and state on the first, second and third WLH rows below y. actor_index must
        /// be within actors, so this cannot be used while party totals are shown.
        /// </summary>
        public void draw_basic_info(int x, int y)
        {
            draw_actor_hp(actors[actor_index], x, y + WLH * 1);
            draw_actor_mp(actors[actor_index], x, y + WLH * 2);
            draw_actor_state(actors[actor_index], x, y + WLH * 3, 96);
        }
    }
}
