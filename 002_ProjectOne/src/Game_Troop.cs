/*
 * Runs the enemy side of a battle. setup clears all per-battle state, builds a Game_Enemy for each
 * troop member that has enemy data, and gives letters to enemies that share a name. During battle,
 * setup_battle_event hands the first page that passes conditions_met to the event interpreter, and
 * increase_turn advances the turn and re-arms pages that fire once per turn. After battle,
 * exp_total, gold_total and make_drop_items read only the dead members. setup has to run before
 * troop, and anything that goes through it, is used, because it supplies the one-based troop_id
 * that troop indexes with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RPG;
namespace ProjectOne
{
	// Game Troop
	//
	// This is a class that contains troops. It incorporates enemies and event
	// interpreters.
	public class Game_Troop : Game_Unit
	{
		internal Game_Screen screen;                      // screen color tone, shake, picture
		internal Game_Interpreter interpreter;            // event interpreter
		internal SDictionary<Page,bool> event_flags;       // event flags
		public int turn_count;
		public int name_counts;
		public bool can_escape;
		public bool can_lose;
		public bool turn_ending;
		internal Game_Battler forcing_battler;
		internal List<Game_Enemy> enemies;                // enemies
		SDictionary<String,int> names_count;              // enemy count
		int troop_id;
		/// <summary>
		/// Holds 26 entries, each beginning with a space; make_unique_names wraps back to " A" for
		/// a 27th copy of one name.
		/// </summary>
		string[] LETTER_TABLE={ " A", " B", " C", " D", " E", " F", " G", " H", " I", " J", " K", " L", " M", " N", " O", " P", " Q", " R", " S", " T", " U", " V", " W", " X", " Y", " Z" };
		private Dictionary<string, int> betterRandomIndex = new Dictionary<string, int>();
		public Game_Troop(){
			initialize();
		}
		public override void initialize(){
			base.initialize();
			screen=new Game_Screen();
			interpreter=new Game_Interpreter();
			event_flags=new SDictionary<Page,bool>();
			enemies=new List<Game_Enemy>();
			// clear calls clear on screen and interpreter, so it has to run after they are created
			// above.
			clear();
		}
		public override Side side{
			get {
				return Side.Right;
			}
		}
		public override Game_Unit opponent{
			get {
				return Globals.game_party;
			}
		}
		public override Game_Battler member(int index){
			if(index>=0 && index<enemies.Count){
				return enemies[index];
			} else {
				return null;
			}
		}
		/// <summary>
		/// Enemies come first, so an index into members() matches an enemy's position in enemies;
		/// the Game_Unit base adds an empty list.
		/// </summary>
		public override List<Game_Battler> members(){
			List<Game_Battler> ret=enemies.Select((Game_Enemy e)=>(Game_Battler)e).ToList();
			ret.AddRange(base.members());
			return ret;
		}
		public override bool all_dead{
			get{
				// Only enemies are checked, so any existing enemy, hidden or not, keeps the troop
				// alive.
				foreach(Game_Enemy enemy in enemies){
					if(enemy.exist){
						return false;
					}
				}
				return true;
			}
		}
		internal override List<Sprite_BattleCharacter> sprite_members(){
			List<Sprite_BattleCharacter> chars=enemies.Select((Game_Enemy e)=>e.sprite).ToList();
			chars.AddRange(base.sprite_members());
			return chars;
		}
		public void clear(){
			screen.clear();
			interpreter.clear();
			event_flags.Clear();
			enemies=new List<Game_Enemy>();
			turn_count=0;
			names_count=new SDictionary<String,int>();
			can_escape=false;
			can_lose=false;
			preemptive=false;
			turn_ending=false;
			forcing_battler=null;
		}
		public Troop troop{
			get{
				// troop_id is one-based, so id 1 reads element 0.
				return Globals.data_troops[troop_id-1];
			}
		}
		public void setup(int troop_id){
			clear();
			this.troop_id=troop_id;
			int first_screen_y=0;
			foreach(Member member in troop.members){
				// Members whose enemy data is null are skipped, and enemies.Count is passed as the
				// index, so indexes stay contiguous even when entries are skipped.
				if(Globals.data_enemies[member.enemy_id-1]!=null){
					Game_Enemy enemy=new Game_Enemy(enemies.Count,member.enemy_id);
					enemy.hidden=member.hidden;
					enemy.immortal=member.immortal;
					enemy.screen_x=member.x;
					enemy.screen_y=member.y;
					enemies.Add(enemy);
					first_screen_y++;
				}
			}
			make_unique_names();
		}
		/// <summary>
		/// Example: three Slimes get " A", " B" and " C", names_count["Slime"] becomes 3, and all
		/// three are marked plural, while a lone Bat gets " A" and stays singular. Enemies that
		/// already have a letter keep it, so a second call only letters newcomers.
		/// </summary>
		public void make_unique_names(){
			foreach(Game_Enemy enemy in members()){
				if(enemy.exist && enemy.letter==""){
					int n=names_count.ContainsKey(enemy.original_name)?names_count[enemy.original_name]:0;
					enemy.letter=LETTER_TABLE[n%LETTER_TABLE.Length];
					names_count[enemy.original_name]=n+1;
				}
			}
			foreach(Game_Enemy enemy in members()){
				if(names_count.ContainsKey(enemy.original_name) && names_count[enemy.original_name]>=2){
					enemy.plural=true;
				}
			}
		}
		public void update(){
			screen.update();
		}
		public List<String> enemy_names{
			get{
				List<String> names=new List<string>();
				foreach(Game_Enemy member in members()){
					if(member.exist && !names.Contains(member.original_name)){
						names.Add(member.original_name);
					}
				}
				return names;
			}
		}
		public bool conditions_met(Page page){
			Page.Condition c=page.condition;
			// A page with no condition enabled never fires.
			if(!c.turn_ending && !c.turn_valid && !c.enemy_valid && !c.actor_valid && !c.switch_valid){
				return false;
			}
			// A page flagged by setup_battle_event is blocked until increase_turn or clear resets
			// its flag.
			if(event_flags.ContainsKey(page) && event_flags[page]){
				return false;
			}
			if(c.turn_ending && !turn_ending){
				return false;
			}
			if(c.turn_valid){
				int n=turn_count;
				int a=c.turn_a;
				int b=c.turn_b;
				// With b of 0 the page fits only turn a. With b above 0 it fits turns a, a+b, a+2b
				// and so on: for a=2 and b=3 that is turns 2, 5 and 8, because n%3 must equal 2
				// and n must be at least 2.
				if(b==0 && n!=a){
					return false;
				}
				if(b>0 && (n<1 || n < a || n%b!=a%b)){
					return false;
				}
			}
			if(c.enemy_valid){
				// The enemy is read from Globals.game_troop, not from this instance, using the
				// condition's index into members().
				Game_Enemy enemy=(Game_Enemy)(Globals.game_troop.members()[c.enemy_index]);
				if(enemy==null){
					return false;
				}
				// HP is compared as a percentage: an enemy at 30 of 100 HP scores 30.0, which
				// passes a threshold of 50 and fails a threshold of 20.
				if(enemy.hp*100.0/enemy.maxhp>c.enemy_hp){
					return false;
				}
			}
			if(c.actor_valid){
				Game_Actor actor=Globals.game_actors[c.actor_id];
				if(actor==null){
					return false;
				}
				if(actor.hp*100.0/actor.maxhp>c.actor_hp){
					return false;
				}
			}
			if(c.switch_valid && !Globals.game_switches[c.switch_id]){
				return false;
			}
			return true;
		}
		public void setup_battle_event(){
			// A running interpreter blocks everything. Next, a pending common event goes first and
			// is cleared to 0 so it runs once. Only then are pages tried in order, and the first
			// match wins.
			if(interpreter.running()){
				return;
			}
			if(Globals.game_temp.common_event_id>0){
				CommonEvent common_event=Globals.data_common_events[Globals.game_temp.common_event_id-1];
				interpreter.setup(common_event.list);
				Globals.game_temp.common_event_id=0;
				return;
			}
			foreach(Page page in troop.pages){
				if(conditions_met(page)){
					interpreter.setup(page.list);
					// Pages with span 0 or 1 are flagged so they fire once. increase_turn clears
					// the flags of span-1 pages each turn, while span-0 pages stay blocked until
					// clear. Pages with a larger span are never flagged.
					if(page.span<=1){
						event_flags[page]=true;
					}
					return;
				}
			}
		}
		public void increase_turn(){
			foreach(Page page in troop.pages){
				if(page.span==1){
					event_flags[page]=false;
				}
			}
			turn_count+=1;
		}
		public int exp_total{
			get{
				int exp=0;
				// Each dead member is cast to Game_Enemy, and hidden enemies give nothing.
				foreach(Game_Enemy enemy in dead_members){
					if(!enemy.hidden){
						exp+=enemy.exp;
					}
				}
				return exp;
			}
		}
		public int gold_total{
			get{
				int gold=0;
				foreach(Game_Enemy enemy in dead_members){
					if(!enemy.hidden){
						gold+=enemy.gold;
					}
				}
				return gold;
			}
		}
		public List<BaseItem> make_drop_items(){
			List<BaseItem> list=new List<BaseItem>();
			foreach(Game_Enemy enemy in dead_members){
				foreach(Enemy.DropItem item in new Enemy.DropItem[]{enemy.drop_item1,enemy.drop_item2}){
					if(item.kind==0){
						continue;
					}
					// A denominator of 0 always drops; otherwise the drop is a 1-in-denominator
					// chance, so 4 gives 25%. Kinds 1, 2 and 3 look up items, weapons and armors
					// by one-based id, and other kinds add nothing.
					if(item.denominator==0 || Globals.rangen.Next(item.denominator)==0){
						if(item.kind==1){
							list.Add(Globals.data_items[item.item_id-1]);
						}else if(item.kind==2){
							list.Add(Globals.data_weapons[item.weapon_id-1]);
						}else if(item.kind==3){
							list.Add(Globals.data_armors[item.armor_id-1]);
						}
					}
				}
			}
			return list;
		}
		public override int max_level{
			get{ return 0; }
		}
		internal void start_challenge(){
			foreach(Game_Battler member in members()){
				member.mp=0;
			}
		}
		/// <summary>
		/// The base update runs before each enemy is updated in list order.
		/// </summary>
		public override void Update(){
			base.Update();
			foreach(Game_Enemy enemy in enemies){
				enemy.Update();
			}
		}
	}
}
