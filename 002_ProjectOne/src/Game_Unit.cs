/*
 * Base class for one side of a battle. Subclasses supply members(), member(index), side and
 * max_level, and the other queries here, including living and dead lists, random and fallback
 * targets and average stats, are built by filtering members(). Each query builds a fresh list, so
 * callers can change the results without affecting the unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RPG;

namespace ProjectOne
{
	// Game Unit
	//
	// This is an abstract class that deals with battle completely. It is used
	// as a super class of the Game_Party and Game_Troop classes.
	public abstract class Game_Unit
	{
		private Game_Unit _opponent;
		public bool preemptive = false;
		public bool surprise = false;

		public abstract Side side{ get; }
		public virtual Game_Unit opponent{
			get{
				return _opponent;
			}
			// Assigning an opponent makes every current member rebuild its opponent-dependent
			// data, so members should be in place first.
			set{
				_opponent = value;
				foreach(Game_Battler member in members()){
					member.setup_opponentDependantData();
				}
			}
		}

		public virtual void initialize(){}
		// Only the party carries items; a troop has none to use.
		public virtual bool item_can_use(BaseItem item){ return false; }

		public virtual void kill(){
			// kill entire
			foreach(Game_Battler battler in members()){
				battler.hp = 0;
			}
		}
		public virtual List<Game_Battler> members(){
			return new List<Game_Battler>();
		}
		internal virtual List<Sprite_BattleCharacter> sprite_members(){
			return 	new List<Sprite_BattleCharacter>();
		}
		abstract public Game_Battler member(int index);

		internal virtual List<Game_Battler> existing_members{
			get{
				List<Game_Battler> battlers=new List<Game_Battler>();
				foreach(Game_Battler member in members()){
					if(member.exist){
						battlers.Add(member);
					}
				}
				return battlers;
			}
		}
		internal List<Game_Battler> dead_members{
			get{
				List<Game_Battler> battlers=new List<Game_Battler>();
				foreach(Game_Battler member in members()){
					if(member.dead){
						battlers.Add(member);
					}
				}
				return battlers;
			}
		}
		/// <summary>
		/// An existing action is cleared and reused; only members without one get a new
		/// Game_BattleAction. Every member is also reset to not acted.
		/// </summary>
		public void clear_actions(){
			foreach(Game_Battler member in members()){
				if(member.action != null){
					member.action.clear();
				} else {
					member.action = new Game_BattleAction(member);
				}
				member.acted = false;
			}
		}
		internal Game_Battler random_target{
			get{
				List<Game_Battler> list = new List<Game_Battler>();
				foreach(Game_Battler battler in existing_members){
					// Each battler appears once per point of odds. Example: odds of 1 and 3 give
					// [A, B, B, B], so B is picked 3 times in 4. Zero odds are never picked, and
					// null is returned when nobody qualifies.
					for(int i = 0; i < battler.odds; i++){
						list.Add(battler);
					}
				}
				if(list.Count > 0){
					return list[Globals.rangen.Next(list.Count)];
				} else {
					return null;
				}
			}
		}
		internal Game_Battler random_dead_target{
			get{
				List<Game_Battler> list = new List<Game_Battler>();
				foreach(Game_Battler battler in dead_members){
					list.Add(battler);
				}
				if(list.Count > 0){
					return list[Globals.rangen.Next(list.Count)];
				} else {
					return null;
				}
			}
		}
		public Game_Battler smooth_target(int index){
			// An index past the end yields null instead of throwing; the fallback is the first
			// existing member, or null if none exist.
			Game_Battler target = members().ElementAtOrDefault(index);
			if(target!=null && target.exist){
				return target;
			} else {
				return existing_members.ElementAtOrDefault(0);
			}
		}
		public Game_Battler smooth_dead_target(int index){
			Game_Battler target = members().ElementAtOrDefault(index);
			if(target != null && target.dead){
				return target;
			} else if(dead_members.Count > 0){
				return dead_members[0];
			} else {
				return null;
			}
		}
		/// <summary>
		/// Integer division truncates: agi 5 and 6 give 5. An empty unit or a zero average gives 1,
		/// so the result can safely be used as a divisor.
		/// </summary>
		internal int average_agi{
			get{
				int sum= 0;int items=0;
				foreach(Game_Battler member in members()){
					sum+= member.agi;
					items++;
				}
				if(items>0)
					sum/= items;
				if(sum==0)
					sum = 1;
				return sum;
			}
		}
		/// <summary>
		/// The average is taken as a float and then truncated, so ini 2 and 3 give 2; zero becomes
		/// 1 as in average_agi.
		/// </summary>
		internal int average_ini{
			get{
				float sum= 0;int items=0;
				foreach(Game_Battler member in members()){
					sum+= member.ini;
					items++;
				}
				if(items>0)
					sum/= items;
				if(sum==0)
					sum = 1;
				return (int)sum;
			}
		}
		public void slip_damage_effect(){
			foreach(Game_Battler member in members()){
				member.slip_damage_effect();
			}
		}
		abstract public int max_level{ get; }
		internal virtual Game_Battler smart_target(Game_Battler g_enemy){
			return random_target;
		}
		public virtual void Update(){}

		public virtual bool all_dead{
			get{
				return existing_members.Count==0;
			}
		}
		public void remove_states_battle(){
			foreach(Game_Battler member in members()){
				member.remove_states_battle();
			}
		}
		/// <summary>
		/// Only Game_Actor members count; Math.Max keeps the divisor at least 1, so a unit with no
		/// actors gives 0.
		/// </summary>
		public float avg_level{
			get{
				var sum=0f;
				var count=0;
				foreach(Game_Battler member in members()){
					if(member is Game_Actor actor){
						sum += actor.level;
						count++;
					}
				}
				return sum/Math.Max(1,count);
			}
		}
	}
}
