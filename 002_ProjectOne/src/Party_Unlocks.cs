/*
 * Tracks what the party has unlocked: one int per enemy, state, weapon, armor, skill and item in
 * the game data, one flag per area, kill counts by name and completion counts per sidequest key. A
 * new instance sizes each data-backed array to the current tables. The BinaryReader constructor
 * and binary_write load and save the same fields in the same order. CopyTo moves values from one
 * instance into another whose arrays may differ in length.
 */
using System;
using System.IO;
using System.Linq;
using RPG;

namespace ProjectOne {
  public class Party_Unlocks {
    public int[] enemies;
    public int[] states;
    public int[] weapons;
    public int[] armors;
    public int[] skills;
    public int[] items;
    public bool[] areas;
    public SDictionary<String,int> kills= new SDictionary<String, int>();
    public SDictionary<String,int> quests= new SDictionary<String, int>();

    public Party_Unlocks() {
      enemies = new int[Globals.data_enemies.Length];
      states = new int[Globals.data_states.Length];
      weapons = new int[Globals.data_weapons.Length];
      armors = new int[Globals.data_armors.Length];
      skills = new int[Globals.data_skills.Length];
      items = new int[Globals.data_items.Length];
      kills = new SDictionary<String,int>();
      quests = new SDictionary<String,int>();
      // Areas are a fixed 800 flags rather than sized from data, so an index of 800 or more is out
      // of range; Game_Player.perform_transfer checks new_map_id against Length before setting a
      // flag.
      areas = new bool[800];
    }

    public Party_Unlocks(BinaryReader br) {
      this.enemies = br.ReadArrayInt32();
      this.states = br.ReadArrayInt32();
      this.weapons = br.ReadArrayInt32();
      this.armors = br.ReadArrayInt32();
      this.skills = br.ReadArrayInt32();
      this.items = br.ReadArrayInt32();
      this.areas = br.ReadArrayBool();
      this.kills = br.ReadDictionaryStringInt32();
      this.quests = new SDictionary<string, int>();
      var  ok2 = br.ReadDictionaryStringInt32();
      // Quest keys have their spaces removed on load, so a key saved as "a b" is looked up as
      // "ab".
      foreach (var key in ok2.Keys) {
        this.quests[key.Replace(" ","")] = ok2[key];
      }
    }

    /// <summary>
    /// Copies each array over the shorter of the two lengths. With 120 saved enemies and 150 in
    /// new_unlocks, the first 120 are copied and the last 30 stay 0, while entries past a shorter
    /// target are dropped. The dictionaries are assigned, not copied entry by entry.
    /// </summary>
    internal void CopyTo(ref Party_Unlocks new_unlocks)
    {
      new_unlocks.quests = this.quests;
      new_unlocks.kills = this.kills;
      
      for (int i=0; i<Math.Min(this.enemies.Length,new_unlocks.enemies.Length); i++)
        new_unlocks.enemies[i] = this.enemies[i];
      for (int i=0; i<Math.Min(this.states.Length,new_unlocks.states.Length); i++)
        new_unlocks.states[i] = this.states[i];
      for (int i=0; i<Math.Min(this.weapons.Length,new_unlocks.weapons.Length); i++)
        new_unlocks.weapons[i] = this.weapons[i];
      for (int i=0; i<Math.Min(this.armors.Length,new_unlocks.armors.Length); i++)
        new_unlocks.armors[i] = this.armors[i];
      for (int i=0; i<Math.Min(this.skills.Length,new_unlocks.skills.Length); i++)
        new_unlocks.skills[i] = this.skills[i];
      for (int i=0; i<Math.Min(this.items.Length,new_unlocks.items.Length); i++)
        new_unlocks.items[i] = this.items[i];
      for (int i=0; i<Math.Min(areas.Length,new_unlocks.areas.Length); i++)
        new_unlocks.areas[i] = this.areas[i];
    }

    public bool isLegal {
      get {
        // Compares only the six data-backed arrays against the current tables; areas and the
        // dictionaries are not checked.
        return enemies.Length == Globals.data_enemies.Length &&
          states.Length == Globals.data_states.Length &&
          weapons.Length == Globals.data_weapons.Length &&
          armors.Length == Globals.data_armors.Length &&
          skills.Length == Globals.data_skills.Length &&
          items.Length == Globals.data_items.Length;
      }
    }

    internal void add_kills(string p) {
      // Kill names are lowercased, so names that differ only in case share one count.
      var kl = p.ToLowerInvariant();
      if (!kills.ContainsKey(kl)) kills.Add(kl, 1);
      else kills[kl]++;
    }
    internal int get_kills(string p) {
      var kl = p.ToLowerInvariant();
      if (!kills.ContainsKey(kl)) return 0;
      return kills[kl];
    }

    internal void complete_quest_level(Game_Sidequest sq) {
      sq.completed = true;
      // The first completion adds the key at 0 and the increment makes it 1; each later call
      // raises the level by one.
      if (!quests.ContainsKey(sq.key)) quests.Add(sq.key, 0);
      quests[sq.key]++;
    }
    internal int get_quest_level(Game_Sidequest sq) {
      if (quests.ContainsKey(sq.key)) return quests[sq.key];
      return 0;
    }
    /// <summary>
    /// Field order must match the BinaryReader constructor.
    /// </summary>
    internal void binary_write(BinaryWriter bw) {
      enemies.binary_write(bw);
      states.binary_write(bw);
      weapons.binary_write(bw);
      armors.binary_write(bw);
      skills.binary_write(bw);
      items.binary_write(bw);
      areas.binary_write(bw);
      kills.binary_write(bw);
      quests.binary_write(bw);
    }
  }
  }
