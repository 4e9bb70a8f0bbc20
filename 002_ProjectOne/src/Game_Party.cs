/*
 * Holds the player's party: actor ids in order, inventory counts, gold, followers, quests,
 * sidequest progress and unlock records. The leader is whoever is at index 0 of actors; reordering
 * goes through remove_leader_bonus, the swap, then add_leader_bonus, so the leader's stat bonuses
 * always come from the actor who led at the time they were applied. Game actors, data tables, the
 * player and variables are reached through Globals. binary_read must consume fields in the same
 * order binary_write emits them. Followers copy the player's moves from move_list, which
 * update_followers keeps matched to the follower count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using RPG;
using System.IO;
using System.Xml.Serialization;
namespace ProjectOne
{
 [XmlInclude(typeof(ProjectOne.Game_Follower))]
 public class Game_Party : Game_Unit, IBinarizable
 {
  /// <summary>
  /// Entry i walks behind the player for actors[i + 1]; a single extra slot can hold
  /// game_variables.extra_follower.
  /// </summary>
  public List<Game_Follower> followers;
  public int gold;
  public int steps;
  public int last_item_id;
  public int last_actor_index;
  public int last_target_index;
  /// <summary>
  /// Actor ids in party order; index 0 is the leader used for leader bonuses, the player sprite and
  /// the party name.
  /// </summary>
  public List<int> actors;
  /// <summary>
  /// Item id to owned count. Ids are 1-based; the matching data lists are indexed with id - 1.
  /// Weapons and armors below follow the same scheme.
  /// </summary>
  public SDictionary<int, int> _items;
  public SDictionary<int, int> _weapons;
  public SDictionary<int, int> _armors;
  /// <summary>
  /// Pending moves for the followers; entry i is applied to follower i by move_party.
  /// </summary>
  public List<Game_MoveListElement> move_list;
  public Party_Stats stats = new Party_Stats(null);
  public Party_Unlocks unlocks = new Party_Unlocks();
  public List<Quest_Log> quest_logs = new List<Quest_Log>();
  /// <summary>
  /// Completion value per entry of Globals.game_sidequests, in the same order; old_sidequest_state
  /// is the previous snapshot.
  /// </summary>
  public List<float> sidequest_state = new List<float>();
  public List<float> old_sidequest_state = new List<float>();
  public static int MAX_MEMBERS = 8;
  public int max_gold = int.MaxValue;
  /// <summary>
  /// Tints indexed by actor id - 1, so actor ids 1 to 4 map to the four entries; def_color is used
  /// past the end of the party.
  /// </summary>
  private Microsoft.Xna.Framework.Color[] colors = {
   new Microsoft.Xna.Framework.Color(0, 74, 128, 128), new Microsoft.Xna.Framework.Color(128, 128, 32, 128), new Microsoft.Xna.Framework.Color(128, 32, 32, 128), new Microsoft.Xna.Framework.Color(32, 128, 32, 128)
  };
  private Microsoft.Xna.Framework.Color def_color = new Microsoft.Xna.Framework.Color(0, 128, 128, 128);
  private Microsoft.Xna.Framework.Color[] fcolors = {
   new Microsoft.Xna.Framework.Color(0, 148, 255, 255), new Microsoft.Xna.Framework.Color(255, 255, 64, 255), new Microsoft.Xna.Framework.Color(255, 64, 64, 255), new Microsoft.Xna.Framework.Color(64, 255, 64, 255)
  };
  private Microsoft.Xna.Framework.Color def_fcolor = new Microsoft.Xna.Framework.Color(0, 0, 0, 255);
  public override Side side { get { return Side.Left; } }
  public override Game_Unit opponent { get { return Globals.game_troop; } }
  public Game_Party()
  {
   // The field initializer builds stats with a null party, so the back reference is set here.
   this.stats.party = this;
   this.initialize();
  }
  public void binary_read(BinaryReader br)
  {
   // Resets every field first so anything the stream does not cover starts from its default.
   this.initialize();
   // Order from here on must mirror binary_write exactly: stats, unlocks, followers, quest logs,
   // both sidequest lists, five ints, actors, the three inventories, move_list.
   this.stats = new Party_Stats(this, br);
   this.unlocks = new Party_Unlocks(br);
   int count = br.ReadInt32();
   this.followers = new List<Game_Follower>(count);
   for (int i = 0; i < count; i++)
     if (br.ReadBoolean())
    {
     Game_Follower fol = new Game_Follower();
     fol.binary_read(br);
     this.followers.Add(fol);
    } else
     this.followers.Add(null);
   count = br.ReadInt32();
   this.quest_logs = new List<Quest_Log>(count);
   for (int i = 0; i < count; i++)
     if (br.ReadBoolean()) { Quest_Log quest = new Quest_Log(); quest.binary_read(br); this.quest_logs.Add(quest); }
     else
      this.quest_logs.Add(null);
   this.sidequest_state = br.ReadListSingle();
   this.old_sidequest_state = br.ReadListSingle();
   this.gold = br.ReadInt32();
   this.steps = br.ReadInt32();
   this.last_item_id = br.ReadInt32();
   this.last_actor_index = br.ReadInt32();
   this.last_target_index = br.ReadInt32();
   this.actors = br.ReadListInt32();
   this._items = br.ReadDictionaryInt32Int32();
   this._weapons = br.ReadDictionaryInt32Int32();
   this._armors = br.ReadDictionaryInt32Int32();
   count = br.ReadInt32();
   this.move_list = new List<Game_MoveListElement>(count);
   for (int i = 0; i < count; i++)
     if (br.ReadBoolean()) { Game_MoveListElement move = new Game_MoveListElement(); move.binary_read(br); this.move_list.Add(move); }
     else
      this.move_list.Add(null);
  }
  public void binary_write(BinaryWriter bw)
  {
   // Writes the fields in the order binary_read consumes them; changing one side requires changing
   // the other.
   this.stats.binary_write(bw);
   this.unlocks.binary_write(bw);
   this.followers.binary_write(bw);
   this.quest_logs.binary_write(bw);
   this.sidequest_state.binary_write(bw);
   this.old_sidequest_state.binary_write(bw);
   bw.Write(this.gold);
   bw.Write(this.steps);
   bw.Write(this.last_item_id);
   bw.Write(this.last_actor_index);
   bw.Write(this.last_target_index);
   this.actors.binary_write(bw);
   this._items.binary_write(bw);
   this._weapons.binary_write(bw);
   this._armors.binary_write(bw);
   this.move_list.binary_write(bw);
  }
  public override void initialize()
  {
   this.gold = 0;
   this.steps = 0;
   this.last_item_id = 0;
   this.last_actor_index = 0;
   this.last_target_index = 0;
   this.actors = new List<int>();
   this._items = new SDictionary<int, int>();
   this._weapons = new SDictionary<int, int>();
   this._armors = new SDictionary<int, int>();
   // Both lists start empty; the capacity hint of 3 does not limit their size.
   this.followers = new List<Game_Follower>(3);
   this.move_list = new List<Game_MoveListElement>(3);
  }
  #region Party membership
  /// <summary>
  /// No lower bound check, unlike member; an index past the end returns null.
  /// </summary>
  public Game_Actor actor(int i) { return i < this.actors.Count ? Globals.game_actors[this.actors[i]] : null; }
  public override Game_Battler member(int index) { return index >= 0 && index < this.actors.Count ? Globals.game_actors[this.actors[index]] : null; }
  /// <summary>
  /// Party actors come first, in party order, followed by whatever the base unit adds. Code that
  /// indexes members()[i] for i &lt; actors.Count therefore gets the actor at actors[i].
  /// </summary>
  public override System.Collections.Generic.List<Game_Battler> members() { var members = actors.Select(id => (Game_Battler)Globals.game_actors[id]).ToList(); members.AddRange(base.members()); return members; }
  internal override List<Sprite_BattleCharacter> sprite_members() { var sprites = actors.Select(id => Globals.game_actors[id].sprite).ToList(); sprites.AddRange(base.sprite_members()); return sprites; }
  #endregion

  #region Inventory
  /// <summary>
  /// Lists each owned entry (count above 0) as items, then weapons, then armors. ElementAtOrDefault
  /// yields null for an id outside the data table, and such ids are skipped.
  /// </summary>
  internal List<BaseItem> items { get
   {
    List<BaseItem> list = new List<BaseItem>();
    foreach (var entry in this._items)
     if (entry.Value > 0)
     {
      Item item = Globals.data_items.ElementAtOrDefault(entry.Key - 1);
      if (item != null) list.Add(item);
     }
    foreach (var entry in this._weapons)
     if (entry.Value > 0)
     {
      Weapon item = Globals.data_weapons.ElementAtOrDefault(entry.Key - 1);
      if (item != null) list.Add(item);
     }
    foreach (var entry in this._armors)
     if (entry.Value > 0)
     {
      Armor item = Globals.data_armors.ElementAtOrDefault(entry.Key - 1);
      if (item != null) list.Add(item);
     }
    return list;
   } }
  #endregion
  public void setup_starting_members()
  {
   // Copies the system's starting list; every member after the leader gets a follower, and unlocks
   // are reset to a fresh record.
   this.actors = new List<int>(Globals.data_system.party_members);
   for (int i = 1; i < this.actors.Count; i++)
    this.followers.Add(new Game_Follower(this.actors[i]));
   Globals.game_variables.party_leader = this.actors[0];
   this.unlocks = new Party_Unlocks();
  }
  public string name
  {
   get
   {
    if (actors.Count == 0) return "";
    // A one-member party uses that member's name; larger parties format Vocab.PartyName with the
    // leader's name.
    if (actors.Count == 1) return this.members()[0].loc_name;
    else return string.Format(Vocab.PartyName, members()[0].loc_name);
   }
  }
  public override int max_level
  {
   get
   {
    int max_level = 0;
    foreach (int id in actors)
    {
     Game_Actor actor = Globals.game_actors[id];
     if (max_level < actor.level) max_level = actor.level;
    }
    return max_level;
   }
  }
  public int min_level
  {
   get
   {
    // With no actors the loop never runs and 1000 is returned.
    int min_level = 1000;
    foreach (int id in actors)
    {
     Game_Actor actor = Globals.game_actors[id];
     if (min_level > actor.level) min_level = actor.level;
    }
    return min_level;
   }
  }

  #region Sidequests
  public void update_sidequest_state()
  {
   // Snapshot before recomputing, so callers can compare old and new completion per sidequest.
   this.old_sidequest_state = new List<float>(this.sidequest_state);
   this.sidequest_state.Clear();
   foreach (var sidequest in Globals.game_sidequests)
    this.sidequest_state.Add(sidequest.getCompletion());
   // Pads the snapshot with zeros so both lists share indices; e.g. 3 old entries and 5 sidequests
   // now gives old values for entries 3 and 4 of 0.
   while (this.sidequest_state.Count > this.old_sidequest_state.Count)
    this.old_sidequest_state.Add(0);
  }
  #endregion

  #region Actor administration
  public void add_actor(int actor_id)
  {
   // Capped at MAX_MEMBERS and duplicates are ignored.
   if (actors.Count < Game_Party.MAX_MEMBERS && !actors.Contains(actor_id))
   {
    actors.Add(actor_id);
    Globals.game_player.refresh();
   }
   // Once the party holds exactly one actor, that actor becomes party_leader, even when this call
   // added nothing.
   if (actors.Count == 1)
   {
    Globals.game_variables.party_leader = actors[0];
   }
  }
  public void remove_actor(int actor_id)
  {
   actors.Remove(actor_id);
   Globals.game_player.refresh();
   // The leader variable follows the new first actor, or 0 when the party is empty.
   if (actors.Count == 0) Globals.game_variables.party_leader = 0;
   else Globals.game_variables.party_leader = actors[0];
  }
  #endregion

  #region Inventory admin
  public void gain_gold(int n)
  {
   // Clamped to 0..max_gold. The stats below record n itself rather than the clamped change: with
   // 10 gold, lose_gold(30) leaves 0 gold and adds 30 to gold_spent.
   gold = Math.Min(Math.Max((int)(gold + n), 0), (int)max_gold);
   if (n > 0)
   {
    if (Globals.scene is Scene_Map) (Globals.scene as Scene_Map).show_gold_change((int)n);
    stats.gold_earned += n;
   } else
   {
    stats.gold_spent -= n;
   }
  }
  public void lose_gold(int n)
  {
   this.gain_gold((int)-n);
  }
  public void increase_steps()
  {
   steps += 1;
   // Besides the party's own counter, the stats counter of the global party is also advanced.
   Globals.game_party.stats.steps += 1;
  }
  public int item_number(BaseItem item)
  {
   if (item == null) return 0;
   // Exact type match, so an instance of a subclass of Item, Weapon or Armor counts as 0 owned.
   if (item.GetType() == typeof(Item))
   {
    if (_items.ContainsKey(item.id))
     return _items[item.id];
   } else if (item.GetType() == typeof(Weapon))
   {
    if (_weapons.ContainsKey(item.id))
     return _weapons[item.id];
   } else if (item.GetType() == typeof(Armor))
   {
    if (this._armors.ContainsKey(item.id))
     return this._armors[item.id];
   }

   return 0;
  }
  public int equipped_number(BaseItem item)
  {
   if (item != null)
   {
    if (item is Item) return 0;
    int n = 0;
    // Counts party actors whose weapon_id equals the item's id.
    if (item is Weapon)
    {
     for (int i = 0; i < actors.Count; i++)
      if (actor(i).weapon_id == (item as Weapon).id)
       n += 1;
     return n;
    } else if (item is Armor)
    {
     for (int i = 0; i < actors.Count; i++)
     {
      Game_Actor member_actor = actor(i);
      // An actor counts once even if the armor id fills several of its four slots.
      if (member_actor.armor1_id == item.id || member_actor.armor2_id == item.id || member_actor.armor3_id == item.id || member_actor.armor4_id == item.id)
       n += 1;
     }
     return n;
    }
   }
   return 0;
  }
  public bool has_item(BaseItem item) { return this.has_item(item, false); }
  public bool has_item(BaseItem item, bool include_equip)
  {
   if (this.item_number(item) > 0) return true;
   if (include_equip)
    foreach (var actor in actor_members)
     if (actor.equips.Contains(item))
      return true;
   return false;
  }
  public void gain_item(BaseItem item, int n) { this.gain_item(item, n, false); }
  public void gain_item(BaseItem item, int n, bool include_equip)
  {
   // item_number returns 0 for null, so this runs safely before the null check.
   int total = this.item_number(item);
   if (item == null) return;
   if (item.GetType() == typeof(Item))
   {
    // Stock is clamped to 0..999. The unlock counter at id - 1 rises by one per gain, however
    // large n is.
    _items[item.id] = Math.Min(Math.Max(total + n, 0), 999);
    if (n > 0) Globals.game_party.unlocks.items[item.id - 1]++;
   } else if (item is Weapon)
   {
    _weapons[item.id] = Math.Min(Math.Max(total + n, 0), 999);
    if (n > 0) Globals.game_party.unlocks.weapons[item.id - 1]++;
   } else if (item is Armor)
   {
    _armors[item.id] = Math.Min(Math.Max(total + n, 0), 999);
    if (n > 0) Globals.game_party.unlocks.armors[item.id - 1]++;
   }
   // n becomes the count that would result without clamping; a negative value is the shortfall to
   // take from equipment. E.g. owning 1, losing 3 gives n = -2, so two equipped copies are
   // discarded across members.
   n += total;
   if (include_equip && n < 0)
    foreach (var actor in members())
     for (; n < 0 && ((Game_Actor)actor).equips.Contains(item); n++)
      ((Game_Actor)actor).discard_equip(item);
  }
  public void lose_item(BaseItem item, int n) { this.lose_item(item, n, false); }
  public void lose_item(BaseItem item, int n, bool include_equip) { this.gain_item(item, (int)-n, include_equip); }
  /// <summary>
  /// Only consumable Item entries lose a unit; other types are left untouched.
  /// </summary>
  public void consume_item(BaseItem item) { if (item.GetType() == typeof(Item) && ((Item)item).consumable) this.lose_item(item, 1); }
  public override bool item_can_use(BaseItem item)
  {
   if (item == null) return false;
   if (!(item is Item)) return false;
   if (item_number(item) == 0) return false;
   // An item meant for dead allies is refused while no member is dead; the final check depends on
   // whether a battle is running.
   if (((UsableItem)(Item)item).for_dead_friend && dead_members.Count == 0) return false;
   if (Globals.game_temp.in_battle) return ((UsableItem)(Item)item).battle_ok;
   return ((UsableItem)(Item)item).menu_ok;
  }
  #endregion

  #region some properties
  public bool inputable
  {
   get
   {
    // True as soon as any member can accept input.
    foreach (var actor in members())
     if (((Game_Actor)actor).inputable)
      return true;
    return false;
   }
  }
  public void on_player_walk()
  {
   foreach (Game_Actor actor in members())
    if (actor.slip_damage_ratio > 0)
    {
     // Slip damage per step never takes hp below 1; the flash starts once for each affected actor.
     if (actor.hp > 1) actor.hp -= 1;
     Globals.game_map.screen.start_flash(new MyColor(1f, 0, 0, 0.2509804f), 4);
    }
  }
  #endregion
  #region Leader methods
  internal void select_leader(int p)
  {
   // The old leader's bonuses must be removed before the swap, since both bonus methods read the
   // leader from actors[0].
   remove_leader_bonus();
   int temp = actors[0];
   actors[0] = actors[p];
   actors[p] = temp;
   add_leader_bonus();
   // Updates the player sprite from the data table for the new leader; this method does not set
   // party_leader.
   Globals.game_player.character_index = Globals.data_actors[actors[0] - 1].character_index;
   Globals.game_player.character_name = Globals.data_actors[actors[0] - 1].character_name;
  }
  public override void Update()
  {
   base.Update();
   foreach (int i in actors) Globals.game_actors[i].Update();
  }
  internal void switch_order(int first, int second)
  {
   // Bonuses only change when the leader slot is involved; swapping two non-leader members leaves
   // them as they are.
   if (first == 0 || second == 0) remove_leader_bonus();
   int temp = this.actors[first];
   this.actors[first] = this.actors[second];
   this.actors[second] = temp;
   if (first == 0 || second == 0)
   {
    add_leader_bonus();
    Globals.game_player.character_index = Globals.game_actors[actors[0]].character_index;
    Globals.game_player.character_name = Globals.game_actors[actors[0]].character_name;
    Globals.game_variables.party_leader = actors[0];
   }
  }
  /// <summary>
  /// Each bonus is a pair of stat code (1 to 13) and amount, chosen by the leader's leader_bonuses
  /// for each member's position. Unknown codes are ignored.
  /// </summary>
  internal void add_leader_bonus()
  {
   for (int i = 0; i < actors.Count; i++)
   {
    Game_Actor actor = (Game_Actor)members()[i];
    // Ratios are taken before the max values change, so members keep their hp and mp fraction.
    // E.g. 50/100 hp with +20 max hp gives (int)(0.5 * 120 + 0.5) = 60.
    float hp_ratio = (float)actor.hp / (float)actor.maxhp;
    float mp_ratio = (float)actor.mp / (float)actor.maxmp;
    foreach (var bonus in Globals.game_actors[actors[0]].leader_bonuses(actor.position))
     switch (bonus[0])
     {
      case 1: actor.maxhp_plus += bonus[1]; actor.hp = Math.Min(actor.hp, actor.maxhp); break;
      case 2: actor.maxmp_plus += bonus[1]; actor.mp = Math.Min(actor.mp, actor.maxmp); break;
      case 3: actor.spi_plus += bonus[1]; break;
      case 4: actor.eva_plus += bonus[1]; break;
      case 5: actor.atk_plus += bonus[1]; break;
      case 6: actor.def_plus += bonus[1]; break;
      case 7: actor.agi_plus += bonus[1]; break;
      case 8: actor.dmg_plus += bonus[1]; break;
      case 9: actor.cri_plus += bonus[1]; break;
      case 10: actor.mdmg_plus += bonus[1]; break;
      case 11: actor.ini_plus += bonus[1]; break;
      case 12: actor.xpbon_plus += bonus[1]; break;
      case 13: actor.res_plus += bonus[1]; break;
     }

    // Adding 0.5 before the int cast rounds to nearest.
    actor.hp = (int)(hp_ratio * actor.maxhp + 0.5f);
    actor.mp = (int)(mp_ratio * actor.maxmp + 0.5f);
   }
  }
  internal void remove_leader_bonus()
  {
   for (int i = 0; i < actors.Count; i++)
   {
    Game_Actor actor = (Game_Actor)members()[i];
    float hp_ratio = (float)actor.hp / (float)actor.maxhp;
    float mp_ratio = (float)actor.mp / (float)actor.maxmp;
    // Iterates a snapshot copy of the bonus list while subtracting the same pairs add_leader_bonus
    // added, provided the leader and positions have not changed since.
    foreach (var bonus in Globals.game_actors[actors[0]].leader_bonuses(actor.position).ToArray())
     switch (bonus[0])
     {
      case 1: actor.maxhp_plus -= bonus[1]; actor.hp = Math.Min(actor.hp, actor.maxhp); break;
      case 2: actor.maxmp_plus -= bonus[1]; actor.mp = Math.Min(actor.mp, actor.maxmp); break;
      case 3: actor.spi_plus -= bonus[1]; break;
      case 4: actor.eva_plus -= bonus[1]; break;
      case 5: actor.atk_plus -= bonus[1]; break;
      case 6: actor.def_plus -= bonus[1]; break;
      case 7: actor.agi_plus -= bonus[1]; break;
      case 8: actor.dmg_plus -= bonus[1]; break;
      case 9: actor.cri_plus -= bonus[1]; break;
      case 10: actor.mdmg_plus -= bonus[1]; break;
      case 11: actor.ini_plus -= bonus[1]; break;
      case 12: actor.xpbon_plus -= bonus[1]; break;
      case 13: actor.res_plus -= bonus[1]; break;
     }
    actor.hp = (int)(hp_ratio * actor.maxhp + 0.5f);
    actor.mp = (int)(mp_ratio * actor.maxmp + 0.5f);
   }
  }
  #endregion
  internal override Game_Battler smart_target(Game_Battler enemy)
  {
   List<Game_Battler> members = this.members();
   Game_Battler target = null;
   if (enemy is Game_Enemy)
    target = (enemy as Game_Enemy).targetWithHate(members);
   if (target == null)
    target = base.smart_target(enemy);
   return target;
  }

  /// <summary>
  /// Troop exp is multiplied by 4 and shared over n members; each member below max level gets (def
  /// / 100 + 0.9 * bonus) * total / n, with bonus 1.05 for the leader. E.g. troop exp 50, two
  /// members, leader def 10: (0.1 + 0.945) * 200 / 2 = 104.5, truncated to 104. Members at max
  /// level get 0.
  /// </summary>
  internal int[] make_exp()
  {
   int exp_total = Globals.game_troop.exp_total * 4;
   int n = actors.Count();
   int[] exp = new int[n];
   for (int i = 0; i < actors.Count; i++)
    if (Globals.game_actors[actors[i]].level < Game_Actor.max_level)
     exp[i] = (int)((Globals.game_actors[actors[i]].def / 100f + 0.9f * (i == 0 ? 1.05f : 1f)) * exp_total / n);
   return exp;
  }
  internal void battle_recovery(Scene_Battle.BattleResult battle_result)
  {
   for (int i = 0; i < actors.Count; i++)
    if (Globals.game_actors[actors[i]].dead) Globals.game_actors[actors[i]].hp = 1;
   Globals.game_party.clear_actions();
   remove_states_battle();
   // Only after an escape are ration items used automatically.
   if (battle_result == Scene_Battle.BattleResult.Escape)
   {
    // The item list is built once, so the stock check below stops use once a ration runs out.
    foreach (BaseItem b in items)
    {
     if (!(b is Item)) continue;
     Item item = b as Item;
     if (item.isRation)
      foreach (Game_Actor actor in members())
       if (_items[item.id] > 0)
       {
        int missing_hp = actor.maxhp - actor.hp;
        int hp_recovery = actor.calc_hp_recovery(actor, item);
        // A ration is used when the missing hp exceeds its hp recovery; otherwise the same test is
        // made against missing mp, reusing hp_recovery to hold the mp amount.
        if (missing_hp > hp_recovery && hp_recovery > 0)
        {
         actor.item_effect(actor, item); _items[item.id]--;
        }
        else
        {
         int missing_mp = actor.maxmp - actor.mp;
         hp_recovery = actor.calc_mp_recovery(actor, item);
         if (missing_mp > hp_recovery && hp_recovery > 0)
         {
          actor.item_effect(actor, item); _items[item.id]--;
         }
        }
       }
    }
   }
  }

  internal Microsoft.Xna.Framework.Color player_color(int p)
  {
   return p < actors.Count ? colors[actors[p] - 1] : def_color;
  }
  internal Microsoft.Xna.Framework.Color player_fcolor(int p)
  {
   return p < actors.Count ? fcolors[actors[p] - 1] : def_fcolor;
  }
  /// <summary>
  /// Uses member, so an index outside the party returns null before loc_name is read.
  /// </summary>
  internal string player_name(int p) { return member(p).loc_name; }
  internal void reset_onepedia()
  {
   // An unlocks record failing isLegal is replaced by a new instance filled through CopyTo.
   if (!this.unlocks.isLegal)
   {
    Party_Unlocks old = new Party_Unlocks();
    this.unlocks.CopyTo(ref old);
    this.unlocks = old;
   }
  }
  public bool hiding
  {
   get
   {
    // True when any member has a skill with the Hide effect; hunting checks Hunt the same way.
    foreach (var skill in equipped_skills)
     if (skill.SpecialEffect == SkillSpecialEffect.Hide)
      return true;
    return false;
   }
  }
  public bool hunting
  {
   get
   {
    foreach (var skill in equipped_skills)
     if (skill.SpecialEffect == SkillSpecialEffect.Hunt)
      return true;
    return false;
   }
  }
  public List<Skill> equipped_skills
  {
   get
   {
    // Concatenates every member's skills in party order; duplicates across members are kept.
    List<Skill> ret = new List<Skill>();
    for (int i = 0; i < actors.Count; i++)
     ret.AddRange(member(i).skills);
    return ret;
   }
  }

  public void update_followers()
  {
   // Target count is one per non-leader actor plus one when extra_follower is above 0.
   int num_followers = calc_follower_count();
   for (; followers.Count < num_followers; )
   {
    if (followers.Count < Globals.game_party.actors.Count - 1)
     followers.Add(new Game_Follower(Globals.game_party.actors[followers.Count]));
    else
     followers.Add(new Game_Follower(Globals.game_variables.extra_follower));
    // Each added or removed follower snaps every follower to the player's tile and starts an empty
    // move queue, so no stale moves replay after the party changes.
    foreach (var f in followers)
    {
     f.x = Globals.game_player.x;
     f.y = Globals.game_player.y;
    }
    move_list = new List<Game_MoveListElement>(num_followers);
   }
   for (; followers.Count > num_followers; )
   {
    followers.RemoveAt(followers.Count - 1);
    foreach (var f in followers)
    {
     f.x = Globals.game_player.x;
     f.y = Globals.game_player.y;
    }
    move_list = new List<Game_MoveListElement>(num_followers);
   }
   // Adds or removes a single null entry per call, moving move_list one step toward the follower
   // count.
   if (move_list.Count != followers.Count)
   {
    if (move_list.Count < followers.Count) move_list.Add(null);
    else if (move_list.Count > followers.Count) move_list.RemoveAt(move_list.Count - 1);
   }
   // Followers take the visibility flag computed from these two values each update.
   bool hidden = Globals.game_player.transparent || Globals.game_switches.show_followers;
   for (int i = 0; i < followers.Count; i++)
   {
    Game_Follower f = followers[i];
    // Follower i shows actors[i + 1]; slots past the party show the extra follower.
    if (i + 1 < actors.Count)
     f.actor = actors[i + 1];
    else
     f.actor = Globals.game_variables.extra_follower;
    f.move_speed = Globals.game_player.move_speed;
    // Dashing raises the follower speed by one over the player's.
    if (Globals.game_player.dash) f.move_speed += 1;
    f.update();
    f.transparent = hidden;
   }
  }
  private int calc_follower_count()
  {
   int num_followers = Globals.game_party.actors.Count - 1;
   if (Globals.game_variables.extra_follower > 0)
    num_followers++;
   return num_followers;
  }
  public void moveto_party(int x, int y)
  {
   foreach (var f in this.followers)
    if (f != null) f.moveto(x, y);
   // Queued moves are dropped after the teleport so followers do not replay earlier steps.
   move_list.Clear();
   this.update_followers();
  }
  public void move_party()
  {
   for (int i = 0; i < Math.Min(this.followers.Count, this.move_list.Count); i++)
    if (followers[i] == null)
    {
     // A null follower clears its own and all later queue entries.
     for (int j = i; j < this.move_list.Count; j++)
      this.move_list[j] = null;
    } else if (move_list[i] != null)
    {
     // Each type code selects the move method it calls; the direction moves and jump take their
     // argument from args, the diagonal moves ignore it.
     switch (move_list[i].type)
     {
      case 2: this.followers[i].move_down((bool)move_list[i].args); break;
      case 5: this.followers[i].jump((int[])move_list[i].args); break;
      case 4: this.followers[i].move_left((bool)move_list[i].args); break;
      case 6: this.followers[i].move_right((bool)move_list[i].args); break;
      case 8: this.followers[i].move_up((bool)move_list[i].args); break;
      case 1: this.followers[i].move_lower_left(); break;
      case 3: this.followers[i].move_lower_right(); break;
      case 7: this.followers[i].move_upper_left(); break;
      case 9: this.followers[i].move_upper_right(); break;
     }
    }
  }
  public void update_move(int type, object args)
  {
   // Pending moves are applied before the new one is queued; with an empty list the new move is
   // not queued.
   this.move_party();
   if (this.move_list.Count > 0)
    this.move_list.unshift(new Game_MoveListElement(type, args));
  }

  internal void gain_rewards(List<Sidequest_Reward> list)
  {
   foreach (var item in list)
    switch (item.type)
    {
     // Item, weapon and armor rewards look up their data entry by id - 1 and go through gain_item,
     // so the 999 cap and unlock counting apply.
     case Sidequest_Reward.RewardType.gold: Globals.game_party.gain_gold(item.count); break;
     case Sidequest_Reward.RewardType.item: Globals.game_party.gain_item(Globals.data_items[item.id - 1], item.count); break;
     case Sidequest_Reward.RewardType.weapon: Globals.game_party.gain_item(Globals.data_weapons[item.id - 1], item.count); break;
     case Sidequest_Reward.RewardType.armor: Globals.game_party.gain_item(Globals.data_armors[item.id - 1], item.count); break;
    }
  }

  public int tokens
  {
   get
   {
    // Reading creates a zero entry for key 116 when missing, so the getter can change _items; the
    // setter clamps to 0..999.
    if (!this._items.ContainsKey(116))
     this._items[116] = 0;
    return _items[116];
   }
   set { _items[116] = Math.Max(0, Math.Min(999, value)); }
  }
  internal void actor_reset_leader_passive()
  {
   foreach (int actor in actors)
   {
    Game_Actor a = Globals.game_actors[actor];
    // Each member's passive effects are rebuilt first, then the leader bonus is added on top.
    a.clear_secondary_bonuses();
    a.apply_passive_skill_effects();
   }
   add_leader_bonus();
  }

  public override bool all_dead
  {
   get
   {
    // An empty party counts as not all dead outside battle; inside battle it counts as all dead.
    if (actors.Count == 0 && !Globals.game_temp.in_battle) return false;
    foreach (int actorid in actors)
     if (Globals.game_actors[actorid].exist)
      return false;
    return true;
   }
  }
  internal void fix_quests()
  {
   // Only for saves whose game_version is below 4: quest titles equal to the first entry of a
   // loaded name are replaced by that entry's key, and every step description is overwritten.
   if (Globals.game_variables.game_version < 4)
   {
    var dict = global::RPG.Cache.LoadDictionary(Paths.quests_en); var names = dict.Values.ToArray(); var ids = dict.Keys.ToArray();
    foreach (var item in this.quest_logs)
    {
     for (int q = 0; q < names.Length; q++)
      if (item.title == names[q][0])
       item.title = ids[q];
     foreach (var step in item.steps)
      step.description = "lullabulla";
    }
   }
   // Sidequests whose recorded unlock level reaches their level are marked completed.
   foreach (var sidequest in Globals.game_sidequests)
    if (unlocks.quests.ContainsKey(sidequest.key) && unlocks.quests[sidequest.key] >= sidequest.level)
     sidequest.completed = true;
  }
  /// <summary>
  /// Maps actor ids to game actors lazily; used by has_item.
  /// </summary>
  private IEnumerable<Game_Actor> actor_members { get { return actors.Select(id => Globals.game_actors[id]); } }
 }
}
