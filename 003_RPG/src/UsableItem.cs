using System.IO;

namespace RPG
{
	/// <summary>
	/// What items and skills share: scope and occasion (RGSS2 meanings), damage, state changes and
	/// the common event they call. The for_* / battle_ok / menu_ok flags are read off scope and
	/// occasion.
	/// </summary>
	public class UsableItem : BaseItem
	{
		/// <summary>
		/// 0 none, 1 one enemy, 2 all enemies, 3 one enemy twice, 4 one random enemy, 5 two random
		/// enemies, 6 three random enemies, 7 one ally, 8 all allies, 9 one dead ally, 10 all dead
		/// allies, 11 the user.
		/// </summary>
		public int scope;
		/// <summary>
		/// 0 always, 1 only in battle, 2 only from the menu, 3 never.
		/// </summary>
		public int occasion;
		public int base_damage;
		public int variance;
		public int atk_f;
		public int spi_f;
		public bool physical_attack;
		public bool damage_to_mp;
		public bool absorb_damage;
		public int common_event_id;
		public int[] plus_state_set = new int[0];
		public int[] minus_state_set = new int[0];

		public bool for_opponent { get { return scope >= 1 && scope <= 6; } }
		public bool for_friend { get { return scope >= 7 && scope <= 11; } }
		public bool for_dead_friend { get { return scope == 9 || scope == 10; } }
		public bool for_user { get { return scope == 11; } }
		public bool for_one { get { return scope == 1 || scope == 3 || scope == 4 || scope == 7 || scope == 9 || scope == 11; } }
		public bool for_two { get { return scope == 5; } }
		public bool for_random { get { return scope >= 4 && scope <= 6; } }
		public bool for_all { get { return scope == 2 || scope == 8 || scope == 10; } }
		public bool dual { get { return scope == 3; } }
		public bool battle_ok { get { return occasion == 0 || occasion == 1; } }
		public bool menu_ok { get { return occasion == 0 || occasion == 2; } }

		public override void binary_write(BinaryWriter bw)
		{
			base.binary_write(bw);
			bw.Write(scope);
			bw.Write(occasion);
			bw.Write(base_damage);
			bw.Write(variance);
			bw.Write(atk_f);
			bw.Write(spi_f);
			bw.Write(physical_attack);
			bw.Write(damage_to_mp);
			bw.Write(absorb_damage);
			bw.Write(common_event_id);
			plus_state_set.binary_write(bw);
			minus_state_set.binary_write(bw);
		}
		public override void binary_read(BinaryReader br)
		{
			base.binary_read(br);
			scope = br.ReadInt32();
			occasion = br.ReadInt32();
			base_damage = br.ReadInt32();
			variance = br.ReadInt32();
			atk_f = br.ReadInt32();
			spi_f = br.ReadInt32();
			physical_attack = br.ReadBoolean();
			damage_to_mp = br.ReadBoolean();
			absorb_damage = br.ReadBoolean();
			common_event_id = br.ReadInt32();
			plus_state_set = br.ReadArrayInt32();
			minus_state_set = br.ReadArrayInt32();
		}
	}
}
