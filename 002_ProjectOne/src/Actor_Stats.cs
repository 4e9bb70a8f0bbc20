/*
 * Keeps one actor's battle counters. Each counter is an int array that holds a grand total,
 * per-episode slots and per-level slots side by side. Every setter turns the assigned value into a
 * delta against slot 0. It adds that delta to slot 0, to the slot named by
 * Globals.game_temp.episode, and to slot actor.level + Party_Stats.max_episode, so all three views
 * grow together. Every getter reads whichever slot req_index selects, and Party_Stats.req_index
 * pushes that choice down to the actors of its party. The BinaryReader constructor and
 * binary_write must handle the same fields in the same order, and loading pads or trims the arrays
 * to the current size.
 */
using System;
using System.IO;

namespace ProjectOne
{
    public class Actor_Stats
    {
        /// <summary>
        /// Slot that every getter reads: 0 gives the total, an episode number gives that episode's
        /// share, and level + Party_Stats.max_episode gives that level's share. Setters do not look
        /// at it.
        /// </summary>
        public int req_index = 0;
        /// <summary>
        /// Key into Globals.game_actors for the actor property. Setters read the level through it
        /// at write time, so the actor must exist there before any counter is assigned.
        /// </summary>
        public int actor_id;
        /// <summary>
        /// Each array below has N = Game_Actor.max_level + Party_Stats.max_episode + 1 slots, laid
        /// out as total, then episodes, then levels. For example, with a max_level of 99, N is 110
        /// and level 99 lands in slot 109.
        /// </summary>
        public int[] _damage_dealt;
        public int[] _damage_taken;
        public int[] _damage_healed;
        public int[] _hate_generated;
        public int[] _enemies_killed;
        public int[] _party_members_resurrected;
        public int[] _guards_performed;
        public int[] _attacks_performed;
        public int[] _items_used;
        public int[] _skills_used;
        public int[] _ko_turns;
        public int[] _total_turns;
        public int[] _statuses_gotten;
        public int[] _max_statuses_gotten;
        public int[] _statuses_removed;
        public int[] _statuses_inflicted;
        public int[] _deaths;
        public int[] _mp_damage;
        public int[] _mp_healed;
        public int[] _mp_damage_taken;
        public int[] _mp_spent;

        /// <summary>
        /// Looked up on every set rather than cached, so once the actor's level changes, later
        /// deltas go to the new level's slot.
        /// </summary>
        Game_Actor actor { get { return Globals.game_actors[actor_id]; } }

        /// <summary>
        /// Writes are relative. With slot 0 at 100, assigning 130 gives a delta of 30, which is
        /// added to slot 0, the current episode slot and the current level slot. The getter reads
        /// slot req_index but the delta is taken from slot 0, so a += on the property adds exactly
        /// the intended amount only while req_index is 0.
        /// </summary>
        internal int damage_dealt
        {
            get
            {
                // Returns the slot chosen by req_index; a req_index outside the array throws here.
                return _damage_dealt[req_index];
            }
            set
            {
                // Measured against the total rather than the req_index slot, so after the next
                // line slot 0 holds the assigned value.
                int delta = value - _damage_dealt[0];
                _damage_dealt[0] += delta;
                // The episode number is the index itself, so it has to fall inside the array, or
                // the write throws after slot 0 has already changed.
                _damage_dealt[Globals.game_temp.episode] += delta;
                _damage_dealt[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int damage_taken
        {
            get
            {
                return _damage_taken[req_index];
            }
            set
            {
                int delta = value - _damage_taken[0];
                _damage_taken[0] += delta;
                _damage_taken[Globals.game_temp.episode] += delta;
                _damage_taken[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int damage_healed
        {
            get
            {
                return _damage_healed[req_index];
            }
            set
            {
                int delta = value - _damage_healed[0];
                _damage_healed[0] += delta;
                _damage_healed[Globals.game_temp.episode] += delta;
                _damage_healed[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int hate_generated
        {
            get
            {
                return _hate_generated[req_index];
            }
            set
            {
                int delta = value - _hate_generated[0];
                _hate_generated[0] += delta;
                _hate_generated[Globals.game_temp.episode] += delta;
                _hate_generated[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int enemies_killed
        {
            get
            {
                return _enemies_killed[req_index];
            }
            set
            {
                int delta = value - _enemies_killed[0];
                _enemies_killed[0] += delta;
                _enemies_killed[Globals.game_temp.episode] += delta;
                _enemies_killed[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int party_members_resurrected
        {
            get
            {
                return _party_members_resurrected[req_index];
            }
            set
            {
                int delta = value - _party_members_resurrected[0];
                _party_members_resurrected[0] += delta;
                _party_members_resurrected[Globals.game_temp.episode] += delta;
                _party_members_resurrected[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int guards_performed
        {
            get
            {
                return _guards_performed[req_index];
            }
            set
            {
                int delta = value - _guards_performed[0];
                _guards_performed[0] += delta;
                _guards_performed[Globals.game_temp.episode] += delta;
                _guards_performed[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int attacks_performed
        {
            get
            {
                return _attacks_performed[req_index];
            }
            set
            {
                int delta = value - _attacks_performed[0];
                _attacks_performed[0] += delta;
                _attacks_performed[Globals.game_temp.episode] += delta;
                // The level slot index is checked explicitly so that an out-of-range level fails
                // with a message giving the level, max_episode and array length. The other setters
                // rely on the runtime's own IndexOutOfRangeException.
                int i = actor.level + Party_Stats.max_episode;
                if (i >= _attacks_performed.Length || i < 0)
                    throw new IndexOutOfRangeException(string.Format("{0}+{1}>{2} || <0", actor.level, Party_Stats.max_episode, _attacks_performed.Length));
                // Runs only after the check passes. Slot 0 and the episode slot were already
                // updated above, so a throw leaves those two changed.
                _attacks_performed[i] += delta;
            }
        }
        internal int items_used
        {
            get
            {
                return _items_used[req_index];
            }
            set
            {
                int delta = value - _items_used[0];
                _items_used[0] += delta;
                _items_used[Globals.game_temp.episode] += delta;
                _items_used[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int skills_used
        {
            get
            {
                return _skills_used[req_index];
            }
            set
            {
                int delta = value - _skills_used[0];
                _skills_used[0] += delta;
                _skills_used[Globals.game_temp.episode] += delta;
                _skills_used[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int ko_turns
        {
            get
            {
                return _ko_turns[req_index];
            }
            set
            {
                int delta = value - _ko_turns[0];
                _ko_turns[0] += delta;
                _ko_turns[Globals.game_temp.episode] += delta;
                _ko_turns[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int total_turns
        {
            get
            {
                return _total_turns[req_index];
            }
            set
            {
                int delta = value - _total_turns[0];
                _total_turns[0] += delta;
                _total_turns[Globals.game_temp.episode] += delta;
                _total_turns[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int statuses_gotten
        {
            get
            {
                return _statuses_gotten[req_index];
            }
            set
            {
                int delta = value - _statuses_gotten[0];
                _statuses_gotten[0] += delta;
                _statuses_gotten[Globals.game_temp.episode] += delta;
                _statuses_gotten[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        /// <summary>
        /// Stored with the same delta rule as the plain counters. Only the party view in
        /// Party_Stats treats it differently, taking a maximum instead of a sum.
        /// </summary>
        internal int max_statuses_gotten
        {
            get
            {
                return _max_statuses_gotten[req_index];
            }
            set
            {
                int delta = value - _max_statuses_gotten[0];
                _max_statuses_gotten[0] += delta;
                _max_statuses_gotten[Globals.game_temp.episode] += delta;
                _max_statuses_gotten[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int statuses_removed
        {
            get
            {
                return _statuses_removed[req_index];
            }
            set
            {
                int delta = value - _statuses_removed[0];
                _statuses_removed[0] += delta;
                _statuses_removed[Globals.game_temp.episode] += delta;
                _statuses_removed[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int statuses_inflicted
        {
            get
            {
                return _statuses_inflicted[req_index];
            }
            set
            {
                int delta = value - _statuses_inflicted[0];
                _statuses_inflicted[0] += delta;
                _statuses_inflicted[Globals.game_temp.episode] += delta;
                _statuses_inflicted[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int deaths
        {
            get
            {
                return _deaths[req_index];
            }
            set
            {
                int delta = value - _deaths[0];
                _deaths[0] += delta;
                _deaths[Globals.game_temp.episode] += delta;
                _deaths[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int mp_damage
        {
            get
            {
                return _mp_damage[req_index];
            }
            set
            {
                int delta = value - _mp_damage[0];
                _mp_damage[0] += delta;
                _mp_damage[Globals.game_temp.episode] += delta;
                _mp_damage[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int mp_healed
        {
            get
            {
                return _mp_healed[req_index];
            }
            set
            {
                int delta = value - _mp_healed[0];
                _mp_healed[0] += delta;
                _mp_healed[Globals.game_temp.episode] += delta;
                _mp_healed[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int mp_damage_taken
        {
            get
            {
                return _mp_damage_taken[req_index];
            }
            set
            {
                int delta = value - _mp_damage_taken[0];
                _mp_damage_taken[0] += delta;
                _mp_damage_taken[Globals.game_temp.episode] += delta;
                _mp_damage_taken[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        internal int mp_spent
        {
            get
            {
                return _mp_spent[req_index];
            }
            set
            {
                int delta = value - _mp_spent[0];
                _mp_spent[0] += delta;
                _mp_spent[Globals.game_temp.episode] += delta;
                _mp_spent[actor.level + Party_Stats.max_episode] += delta;
            }
        }
        /// <summary>
        /// Fresh stats: every slot starts at zero, and actor_id and req_index start at 0, so
        /// actor_id must be set before any counter is written.
        /// </summary>
        public Actor_Stats()
        {
            // The last index, N-1, equals max_level + max_episode, which is the slot for the
            // highest level.
            int N = Game_Actor.max_level + Party_Stats.max_episode + 1;
            _damage_dealt = new int[N];
            _damage_taken = new int[N];
            _damage_healed = new int[N];
            _hate_generated = new int[N];
            _enemies_killed = new int[N];
            _party_members_resurrected = new int[N];
            _guards_performed = new int[N];
            _attacks_performed = new int[N];
            _items_used = new int[N];
            _skills_used = new int[N];
            _ko_turns = new int[N];
            _total_turns = new int[N];
            _statuses_gotten = new int[N];
            _max_statuses_gotten = new int[N];
            _statuses_removed = new int[N];
            _statuses_inflicted = new int[N];
            _deaths = new int[N];
            _mp_damage = new int[N];
            _mp_healed = new int[N];
            _mp_damage_taken = new int[N];
            _mp_spent = new int[N];
        }
        /// <summary>
        /// Sums four counters, each read separately at the current req_index slot, so the result
        /// follows whatever view req_index selects.
        /// </summary>
        public int total_actions_performed { get { return guards_performed + attacks_performed + items_used + skills_used; } }

        /// <summary>
        /// Reads fields in exactly the order binary_write emits them: actor_id, req_index, then the
        /// 21 arrays.
        /// </summary>
        public Actor_Stats(BinaryReader br)
        {
            actor_id = br.ReadInt32();
            req_index = br.ReadInt32();
            _damage_dealt = br.ReadArrayInt32();
            _damage_taken = br.ReadArrayInt32();
            _damage_healed = br.ReadArrayInt32();
            _hate_generated = br.ReadArrayInt32();
            _enemies_killed = br.ReadArrayInt32();
            _party_members_resurrected = br.ReadArrayInt32();
            _guards_performed = br.ReadArrayInt32();
            _attacks_performed = br.ReadArrayInt32();
            _items_used = br.ReadArrayInt32();
            _skills_used = br.ReadArrayInt32();
            _ko_turns = br.ReadArrayInt32();
            _total_turns = br.ReadArrayInt32();
            _statuses_gotten = br.ReadArrayInt32();
            _max_statuses_gotten = br.ReadArrayInt32();
            _statuses_removed = br.ReadArrayInt32();
            _statuses_inflicted = br.ReadArrayInt32();
            _deaths = br.ReadArrayInt32();
            _mp_damage = br.ReadArrayInt32();
            _mp_healed = br.ReadArrayInt32();
            _mp_damage_taken = br.ReadArrayInt32();
            _mp_spent = br.ReadArrayInt32();

            // Data saved under a different max_level or max_episode has a different length.
            // Array.Resize copies the overlapping prefix and fills new slots with zero, or drops
            // trailing slots when shrinking. Only _damage_dealt is checked, so all arrays are
            // taken to share one length.
            int N = Game_Actor.max_level + Party_Stats.max_episode + 1;
            if (_damage_dealt.Length != N)
            {
                Array.Resize(ref _damage_dealt, N);
                Array.Resize(ref _damage_taken, N);
                Array.Resize(ref _damage_healed, N);
                Array.Resize(ref _hate_generated, N);
                Array.Resize(ref _enemies_killed, N);
                Array.Resize(ref _party_members_resurrected, N);
                Array.Resize(ref _guards_performed, N);
                Array.Resize(ref _attacks_performed, N);
                Array.Resize(ref _items_used, N);
                Array.Resize(ref _skills_used, N);
                Array.Resize(ref _ko_turns, N);
                Array.Resize(ref _total_turns, N);
                Array.Resize(ref _statuses_gotten, N);
                Array.Resize(ref _max_statuses_gotten, N);
                Array.Resize(ref _statuses_removed, N);
                Array.Resize(ref _statuses_inflicted, N);
                Array.Resize(ref _deaths, N);
                Array.Resize(ref _mp_damage, N);
                Array.Resize(ref _mp_healed, N);
                Array.Resize(ref _mp_damage_taken, N);
                Array.Resize(ref _mp_spent, N);
            }
        }

        /// <summary>
        /// Writes the layout that the BinaryReader constructor reads back. Adding, removing or
        /// reordering a field here needs the same change there, or every later field is misread.
        /// </summary>
        internal void binary_write(BinaryWriter bw)
        {
            bw.Write(actor_id);
            bw.Write(req_index);
            _damage_dealt.binary_write(bw);
            _damage_taken.binary_write(bw);
            _damage_healed.binary_write(bw);
            _hate_generated.binary_write(bw);
            _enemies_killed.binary_write(bw);
            _party_members_resurrected.binary_write(bw);
            _guards_performed.binary_write(bw);
            _attacks_performed.binary_write(bw);
            _items_used.binary_write(bw);
            _skills_used.binary_write(bw);
            _ko_turns.binary_write(bw);
            _total_turns.binary_write(bw);
            _statuses_gotten.binary_write(bw);
            _max_statuses_gotten.binary_write(bw);
            _statuses_removed.binary_write(bw);
            _statuses_inflicted.binary_write(bw);
            _deaths.binary_write(bw);
            _mp_damage.binary_write(bw);
            _mp_healed.binary_write(bw);
            _mp_damage_taken.binary_write(bw);
            _mp_spent.binary_write(bw);
        }
    }
}
