/*
 * Tracks party-wide counters and play times using the same total/episode/level slot layout as
 * Actor_Stats, except that the level slot follows party.min_level. It also exposes party views of
 * every Actor_Stats counter: one form returns each current member's value in party order, and the
 * other folds them into a single number. That number is a sum for all counters except
 * max_statuses_gotten, which takes the maximum. Setting req_index here pushes the same slot choice
 * to each current member, so party and member reads agree. The BinaryReader constructor and
 * binary_write mirror each other field by field, and the caller supplies the parent party rather
 * than it being stored in the data.
 */
using System;
using System.IO;
using System.Linq;

namespace ProjectOne
{
    public class Party_Stats
    {
        /// <summary>
        /// Also sizes and offsets the Actor_Stats arrays: the per-level slots begin after this many
        /// episode slots. Changing it shifts where levels land and changes the array length, and
        /// loading then resizes saved arrays to that length.
        /// </summary>
        public const int max_episode = 10;

        /// <summary>
        /// Backing field for req_index. The loader fills it directly, which does not push the value
        /// to the members the way the setter does.
        /// </summary>
        internal int _req_index;
        internal Game_Party party;
        /// <summary>
        /// Each array has the same N slots as the Actor_Stats arrays: slot 0 is the total, then
        /// come the episode slots, then the level slots offset by max_episode.
        /// </summary>
        public int[] _steps;
        public int[] _items_obtained;
        public int[] _items_used_map;
        public int[] _skills_obtained;
        public int[] _skills_used_map;
        public int[] _gold_spent;
        public int[] _gold_earned;
        public int[] _battles_fought;
        public int[] _battles_won;
        public int[] _battles_fled;
        /// <summary>
        /// These time counters are long, unlike the int counters above, and are read and written
        /// with the Int64 array helpers.
        /// </summary>
        public long[] _time_spent_in_menus;
        public long[] _time_spent_in_shops;
        public long[] _time_spent_in_battle;
        public long[] _time_spent_in_map;

        /// <summary>
        /// Built fresh on each read, with one element per current member in party order. Each
        /// element is taken at that member's own req_index. An empty party gives an empty array.
        /// </summary>
        internal int[] _damage_dealt { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.damage_dealt; return data; } }
        /// <summary>
        /// Sums over current members only, so anyone not in party.actors at read time adds nothing;
        /// an empty party gives 0.
        /// </summary>
        internal int damage_dealt { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.damage_dealt; return n; } }
        internal int[] _damage_taken { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.damage_taken; return data; } }
        internal int damage_taken { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.damage_taken; return n; } }
        internal int[] _damage_healed { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.damage_healed; return data; } }
        internal int damage_healed { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.damage_healed; return n; } }
        internal int[] _hate_generated { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.hate_generated; return data; } }
        internal int hate_generated { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.hate_generated; return n; } }
        internal int[] _enemies_killed { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.enemies_killed; return data; } }
        internal int enemies_killed { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.enemies_killed; return n; } }
        internal int[] _party_members_resurrected { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.party_members_resurrected; return data; } }
        internal int party_members_resurrected { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.party_members_resurrected; return n; } }
        internal int[] _guards_performed { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.guards_performed; return data; } }
        internal int guards_performed { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.guards_performed; return n; } }
        internal int[] _attacks_performed { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.attacks_performed; return data; } }
        internal int attacks_performed { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.attacks_performed; return n; } }
        internal int[] _items_used { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.items_used; return data; } }
        internal int items_used { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.items_used; return n; } }
        internal int[] _skills_used { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.skills_used; return data; } }
        internal int skills_used { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.skills_used; return n; } }
        internal int[] _ko_turns { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.ko_turns; return data; } }
        internal int ko_turns { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.ko_turns; return n; } }
        internal int[] _total_turns { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.total_turns; return data; } }
        internal int total_turns { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.total_turns; return n; } }
        internal int[] _statuses_gotten { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.statuses_gotten; return data; } }
        internal int statuses_gotten { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.statuses_gotten; return n; } }
        internal int[] _max_statuses_gotten { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.max_statuses_gotten; return data; } }
        /// <summary>
        /// Uses Math.Max instead of a sum and starts from 0. With members at 2, 5 and 3 it returns
        /// 5; an empty party or all-negative values give 0.
        /// </summary>
        internal int max_statuses_gotten { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n = Math.Max(n, party.actor(i).stats.max_statuses_gotten); return n; } }
        internal int[] _statuses_removed { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.statuses_removed; return data; } }
        internal int statuses_removed { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.statuses_removed; return n; } }
        internal int[] _statuses_inflicted { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.statuses_inflicted; return data; } }
        internal int statuses_inflicted { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.statuses_inflicted; return n; } }
        internal int[] _deaths { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.deaths; return data; } }
        internal int deaths { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.deaths; return n; } }
        internal int[] _mp_damage { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.mp_damage; return data; } }
        internal int mp_damage { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.mp_damage; return n; } }
        internal int[] _mp_healed { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.mp_healed; return data; } }
        internal int mp_healed { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.mp_healed; return n; } }
        internal int[] _mp_damage_taken { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.mp_damage_taken; return data; } }
        internal int mp_damage_taken { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.mp_damage_taken; return n; } }
        internal int[] _mp_spent { get { int[] data = new int[party.actors.Count]; for (int i = 0; i < party.actors.Count; i++)data[i] = party.actor(i).stats.mp_spent; return data; } }
        internal int mp_spent { get { int n = 0; for (int i = 0; i < party.actors.Count; i++)n += party.actor(i).stats.mp_spent; return n; } }

        /// <summary>
        /// The setter writes the slot choice to every current member before storing its own copy,
        /// so party totals and member views read the same slot. Members added afterwards keep
        /// whatever req_index they already had.
        /// </summary>
        internal int req_index
        {
            get
            {
                return _req_index;
            }
            set
            {
                for (int i = 0; i < party.actors.Count; i++)
                    party.actor(i).stats.req_index = value;
                _req_index = value;
            }
        }

        /// <summary>
        /// Same delta rule as Actor_Stats: with slot 0 at 40, assigning 45 adds 5 to slot 0, the
        /// episode slot and slot party.min_level + max_episode. As there, a += adds the intended
        /// amount only while req_index is 0.
        /// </summary>
        internal int steps
        {
            get
            {
                return _steps[req_index];
            }
            set
            {
                int delta = value - _steps[0];
                _steps[0] += delta;
                // The episode number is used directly as an index, as in Actor_Stats, so it must
                // fall inside the array.
                _steps[Globals.game_temp.episode] += delta;
                // Uses party.min_level where Actor_Stats uses the actor's own level, read at the
                // time of each write.
                _steps[party.min_level + max_episode] += delta;
            }
        }
        internal int items_obtained
        {
            get
            {
                return _items_obtained[req_index];
            }
            set
            {
                int delta = value - _items_obtained[0];
                _items_obtained[0] += delta;
                _items_obtained[Globals.game_temp.episode] += delta;
                _items_obtained[party.min_level + max_episode] += delta;
            }
        }
        internal int items_used_map
        {
            get
            {
                return _items_used_map[req_index];
            }
            set
            {
                int delta = value - _items_used_map[0];
                _items_used_map[0] += delta;
                _items_used_map[Globals.game_temp.episode] += delta;
                _items_used_map[party.min_level + max_episode] += delta;
            }
        }
        internal int skills_obtained
        {
            get
            {
                return _skills_obtained[req_index];
            }
            set
            {
                int delta = value - _skills_obtained[0];
                _skills_obtained[0] += delta;
                _skills_obtained[Globals.game_temp.episode] += delta;
                _skills_obtained[party.min_level + max_episode] += delta;
            }
        }
        internal int skills_used_map
        {
            get
            {
                return _skills_used_map[req_index];
            }
            set
            {
                int delta = value - _skills_used_map[0];
                _skills_used_map[0] += delta;
                _skills_used_map[Globals.game_temp.episode] += delta;
                _skills_used_map[party.min_level + max_episode] += delta;
            }
        }
        internal int gold_spent
        {
            get
            {
                return _gold_spent[req_index];
            }
            set
            {
                int delta = value - _gold_spent[0];
                _gold_spent[0] += delta;
                _gold_spent[Globals.game_temp.episode] += delta;
                _gold_spent[party.min_level + max_episode] += delta;
            }
        }
        internal int gold_earned
        {
            get
            {
                return _gold_earned[req_index];
            }
            set
            {
                int delta = value - _gold_earned[0];
                _gold_earned[0] += delta;
                _gold_earned[Globals.game_temp.episode] += delta;
                _gold_earned[party.min_level + max_episode] += delta;
            }
        }
        internal int battles_fought
        {
            get
            {
                return _battles_fought[req_index];
            }
            set
            {
                int delta = value - _battles_fought[0];
                _battles_fought[0] += delta;
                _battles_fought[Globals.game_temp.episode] += delta;
                _battles_fought[party.min_level + max_episode] += delta;
            }
        }
        internal int battles_won
        {
            get
            {
                return _battles_won[req_index];
            }
            set
            {
                int delta = value - _battles_won[0];
                _battles_won[0] += delta;
                _battles_won[Globals.game_temp.episode] += delta;
                _battles_won[party.min_level + max_episode] += delta;
            }
        }
        internal int battles_fled
        {
            get
            {
                return _battles_fled[req_index];
            }
            set
            {
                int delta = value - _battles_fled[0];
                _battles_fled[0] += delta;
                _battles_fled[Globals.game_temp.episode] += delta;
                _battles_fled[party.min_level + max_episode] += delta;
            }
        }
        /// <summary>
        /// Same delta logic in long arithmetic; total_time sums these four counters at the
        /// req_index slot.
        /// </summary>
        internal long time_spent_in_menus
        {
            get
            {
                return _time_spent_in_menus[req_index];
            }
            set
            {
                long delta = value - _time_spent_in_menus[0];
                _time_spent_in_menus[0] += delta;
                _time_spent_in_menus[Globals.game_temp.episode] += delta;
                _time_spent_in_menus[party.min_level + max_episode] += delta;
            }
        }
        internal long time_spent_in_shops
        {
            get
            {
                return _time_spent_in_shops[req_index];
            }
            set
            {
                long delta = value - _time_spent_in_shops[0];
                _time_spent_in_shops[0] += delta;
                _time_spent_in_shops[Globals.game_temp.episode] += delta;
                _time_spent_in_shops[party.min_level + max_episode] += delta;
            }
        }
        internal long time_spent_in_battle
        {
            get
            {
                return _time_spent_in_battle[req_index];
            }
            set
            {
                long delta = value - _time_spent_in_battle[0];
                _time_spent_in_battle[0] += delta;
                _time_spent_in_battle[Globals.game_temp.episode] += delta;
                _time_spent_in_battle[party.min_level + max_episode] += delta;
            }
        }
        internal long time_spent_in_map
        {
            get
            {
                return _time_spent_in_map[req_index];
            }
            set
            {
                long delta = value - _time_spent_in_map[0];
                _time_spent_in_map[0] += delta;
                _time_spent_in_map[Globals.game_temp.episode] += delta;
                _time_spent_in_map[party.min_level + max_episode] += delta;
            }
        }
        /// <summary>
        /// New stats with every slot at zero and _req_index at 0. The parent reference is used by
        /// every member view and level-slot write, so it must not be null.
        /// </summary>
        public Party_Stats(Game_Party parent)
        {
            party = parent;
            // Same N as Actor_Stats, so party and actor arrays share one slot layout.
            int N = Game_Actor.max_level + max_episode + 1;
            _steps = new int[N];
            _items_obtained = new int[N];
            _items_used_map = new int[N];
            _skills_obtained = new int[N];
            _skills_used_map = new int[N];
            _gold_spent = new int[N];
            _gold_earned = new int[N];
            _battles_fought = new int[N];
            _battles_won = new int[N];
            _battles_fled = new int[N];
            _time_spent_in_menus = new long[N];
            _time_spent_in_shops = new long[N];
            _time_spent_in_battle = new long[N];
            _time_spent_in_map = new long[N];
        }
        /// <summary>
        /// Reads _req_index and then the 14 arrays in the order binary_write writes them, with the
        /// ten int arrays before the four long arrays.
        /// </summary>
        public Party_Stats(Game_Party parent, BinaryReader br)
        {
            party = parent;
            _req_index = br.ReadInt32();
            _steps = br.ReadArrayInt32();
            _items_obtained = br.ReadArrayInt32();
            _items_used_map = br.ReadArrayInt32();
            _skills_obtained = br.ReadArrayInt32();
            _skills_used_map = br.ReadArrayInt32();
            _gold_spent = br.ReadArrayInt32();
            _gold_earned = br.ReadArrayInt32();
            _battles_fought = br.ReadArrayInt32();
            _battles_won = br.ReadArrayInt32();
            _battles_fled = br.ReadArrayInt32();
            _time_spent_in_menus = br.ReadArrayInt64();
            _time_spent_in_shops = br.ReadArrayInt64();
            _time_spent_in_battle = br.ReadArrayInt64();
            _time_spent_in_map = br.ReadArrayInt64();

            // The length of _steps alone decides whether to resize. Array.Resize keeps the common
            // prefix and zero-fills any added slots; for example, a 105-slot save loaded with N of
            // 110 gains five zero slots at the end.
            int N = Game_Actor.max_level + max_episode + 1;
            if (_steps.Length != N)
            {
                Array.Resize(ref _steps, N);
                Array.Resize(ref _items_obtained, N);
                Array.Resize(ref _items_used_map, N);
                Array.Resize(ref _skills_obtained, N);
                Array.Resize(ref _skills_used_map, N);
                Array.Resize(ref _gold_spent, N);
                Array.Resize(ref _gold_earned, N);
                Array.Resize(ref _battles_fought, N);
                Array.Resize(ref _battles_won, N);
                Array.Resize(ref _battles_fled, N);
                Array.Resize(ref _time_spent_in_menus, N);
                Array.Resize(ref _time_spent_in_shops, N);
                Array.Resize(ref _time_spent_in_battle, N);
                Array.Resize(ref _time_spent_in_map, N);
            }
        }
        /// <summary>
        /// Same four-counter sum as Actor_Stats.total_actions_performed, but each term is itself a
        /// sum over current members at their own req_index slots.
        /// </summary>
        public int total_actions_performed { get { return guards_performed + attacks_performed + items_used + skills_used; } }
        /// <summary>
        /// Adds the four time counters at the req_index slot, divides by 1000 as a float and
        /// truncates: totals of 90500, 0, 0 and 0 give 90.5 and then 90.
        /// </summary>
        internal int total_time()
        {
            return (int)((time_spent_in_battle + time_spent_in_map + time_spent_in_menus + time_spent_in_shops) / 1000f);
        }
        /// <summary>
        /// Writes only this object's fields; member Actor_Stats are written by their own
        /// binary_write. The order must match the BinaryReader constructor.
        /// </summary>
        internal void binary_write(BinaryWriter bw)
        {
            bw.Write(_req_index);
            _steps.binary_write(bw);
            _items_obtained.binary_write(bw);
            _items_used_map.binary_write(bw);
            _skills_obtained.binary_write(bw);
            _skills_used_map.binary_write(bw);
            _gold_spent.binary_write(bw);
            _gold_earned.binary_write(bw);
            _battles_fought.binary_write(bw);
            _battles_won.binary_write(bw);
            _battles_fled.binary_write(bw);
            _time_spent_in_menus.binary_write(bw);
            _time_spent_in_shops.binary_write(bw);
            _time_spent_in_battle.binary_write(bw);
            _time_spent_in_map.binary_write(bw);
        }
    }
}
