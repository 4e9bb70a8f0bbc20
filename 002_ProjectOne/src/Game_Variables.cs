/*
 * Stores game variables in a dictionary from integer id to value. Ids that were never set read as
 * 0, and writing an id above 5000 throws. Named properties read and write fixed ids through the
 * indexer, and get_tilemap_index and set_tilemap_index address a run of ids starting at 103.
 * binary_write compacts and then writes the dictionary, and binary_read builds a fresh instance
 * around one read back.
 */
using System;
using System.IO;

namespace ProjectOne
{
	// Game Variables
	//
	// This class handles variables.
	public class Game_Variables
	{
		public int this[int variable_id]{
			get{
				if(data.ContainsKey(variable_id)){
					return data[variable_id];
				} else {
					return 0;
				}
			}
			set{
				// Any id up to 5000 is accepted, including zero and negative ids.
				if(variable_id <= 5000){
					data[variable_id]=value;
				}else{
					throw new Exception();
				}
			}
		}
		internal void binary_write(BinaryWriter bw){
			data.Compact();
			data.binary_write(bw);
		}
		internal static Game_Variables binary_read(BinaryReader br){
			var gv=new Game_Variables();
			// The read dictionary replaces the empty one from the field initializer.
			gv.data=br.ReadDictionaryInt32Int32();
			return gv;
		}
		private const int _leader=22;
		public int party_leader{
			get{
				return this[_leader];
			}
			set{
				this[_leader]=value;
			}
		}
		private const int _battleback_id=33;
		internal int battleback_id{
			get{
				return this[_battleback_id];
			}
			set{
				this[_battleback_id]=value;
			}
		}
		private const int _expected_level_for_battles=100;
		private const int _total_secrets=113;
		internal int total_secrets{
			get{
				return this[_total_secrets];
			}
			set{
				this[_total_secrets]=value;
			}
		}
		private const int _passages_index=111;
		internal int passages_index{
			get{
				return this[_passages_index];
			}
			set{
				this[_passages_index]=value;
			}
		}
		internal int expected_level_for_battles{
			get{
				return this[_expected_level_for_battles];
			}
			set{
				this[_expected_level_for_battles]=value;
			}
		}
		private const int _episode_number=102;
		internal int episode_number{
			get{
				return this[_episode_number];
			}
			set{
				this[_episode_number]=value;
			}
		}
		private const int _game_version=99;
		internal int game_version{
			get{
				return this[_game_version];
			}
			set{
				this[_game_version]=value;
			}
		}
		private const int _menu_suggestion=30;
		internal int menu_suggestion{
			get{
				return this[_menu_suggestion];
			}
			set{
				this[_menu_suggestion]=value;
			}
		}
		private const int _tilemap_index=103;
		internal int get_tilemap_index(int p){
			// The slot p is an offset from id 103, so p=2 reads id 105.
			return this[_tilemap_index+p];
		}
		internal void set_tilemap_index(int p,int value){
			this[_tilemap_index+p] = value;
		}
		private const int _difficulty=66;
		internal int difficulty{
			get{
				return this[_difficulty];
			}
			set{
				this[_difficulty]=value;
			}
		}
		private const int _extra_follower=101;
		public int extra_follower{
			get{
				return this[_extra_follower];
			}
			set{
				this[_extra_follower]=value;
			}
		}
		internal void set_normal_battle(){
		}

		/// <summary>
		/// Shared by the indexer and both serialization methods; a missing key reads as 0.
		/// </summary>
		public SDictionary<int,int> data=new SDictionary<int,int>();
	}
}
