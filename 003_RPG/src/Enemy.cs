/*
 * Holds one enemy's database record and moves it to and from the binary database. binary_write
 * emits the fields in a fixed order and binary_read consumes them in exactly that order, so a
 * field added, removed or moved must change in both, or every later field is read from the wrong
 * bytes. LoadArray reads a whole array of records through BinaryData.ReadArray, where each slot
 * carries a presence flag. The nested Action and DropItem records are written inline by their own
 * binary_write, and the text fields go through WriteText, so a null name reads back as null.
 */
using System.Collections.Generic;
using System.IO;

namespace RPG
{
	/// <summary>
	/// An enemy: stats, graphics, rewards, drops, action patterns, element and state ranks
	/// (Table data indexed by id; rank 1..6 as in RGSS), its weapon (1-based id, -1 for none) and
	/// tags (collected into Globals.data_tags).
	/// </summary>
	public class Enemy : IBinarizable
	{
		public int id;
		public string name = "";
		public string loc_name = "";
		public string battler_name = "";
		public int battler_hue;
		public int maxhp = 10, maxmp = 10, atk, def, spi, agi;
		public float eva, cri;
		public bool has_critical;
		public bool hiddenHp;
		public bool nomana;
		public int exp, gold;
		public DropItem drop_item1 = new DropItem(), drop_item2 = new DropItem();
		public Action[] actions = new Action[0];
		public Table element_ranks = new Table(1);
		public Table state_ranks = new Table(1);
		public int weapon = -1;
		public int priority;
		public int retribution_factor;
		public float syphon_factor;
		public List<string> tags = new List<string>();

		public static Enemy[] LoadArray(BinaryReader reader)
		{
			return reader.ReadArray<Enemy>();
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.Write(id);
			bw.WriteText(name);
			bw.WriteText(loc_name);
			bw.WriteText(battler_name);
			bw.Write(battler_hue);
			// The six integer stats go out as maxhp, maxmp, atk, def, spi, agi; binary_read takes
			// them back one by one in the same order.
			foreach (int v in new[] { maxhp, maxmp, atk, def, spi, agi })
				bw.Write(v);
			bw.Write(eva);
			bw.Write(cri);
			bw.Write(has_critical);
			bw.Write(hiddenHp);
			bw.Write(nomana);
			bw.Write(exp);
			bw.Write(gold);
			// Both drops are written with no presence flag, so neither may be null here;
			// binary_read always builds both.
			drop_item1.binary_write(bw);
			drop_item2.binary_write(bw);
			// Written as an Int32 count followed by the slots, which ReadArray expects below.
			actions.binary_write(bw);
			element_ranks.binary_write(bw);
			state_ranks.binary_write(bw);
			bw.Write(weapon);
			bw.Write(priority);
			bw.Write(retribution_factor);
			bw.Write(syphon_factor);
			tags.binary_write(bw);
		}
		public void binary_read(BinaryReader br)
		{
			id = br.ReadInt32();
			name = br.ReadText();
			loc_name = br.ReadText();
			battler_name = br.ReadText();
			battler_hue = br.ReadInt32();
			maxhp = br.ReadInt32();
			maxmp = br.ReadInt32();
			atk = br.ReadInt32();
			def = br.ReadInt32();
			spi = br.ReadInt32();
			agi = br.ReadInt32();
			eva = br.ReadSingle();
			cri = br.ReadSingle();
			has_critical = br.ReadBoolean();
			hiddenHp = br.ReadBoolean();
			nomana = br.ReadBoolean();
			exp = br.ReadInt32();
			gold = br.ReadInt32();
			drop_item1 = br.ReadIBinarizable<DropItem>();
			drop_item2 = br.ReadIBinarizable<DropItem>();
			actions = br.ReadArray<Action>();
			// A Table reads its own layout through its constructor, matching the
			// Table.binary_write calls above.
			element_ranks = new Table(br);
			state_ranks = new Table(br);
			weapon = br.ReadInt32();
			priority = br.ReadInt32();
			retribution_factor = br.ReadInt32();
			syphon_factor = br.ReadSingle();
			tags = br.ReadListString();
		}

		/// <summary>
		/// An action pattern as RGSS Enemy::Action: kind 0 basic (basic: 0 attack, 1 guard, 2
		/// escape, 3 wait), 1 skill; condition_type 0 always, 1 turn, 2 HP, 3 MP, 4 state, 5 party
		/// level, 6 switch, with its two parameters; rating 1..10.
		/// </summary>
		public class Action : IBinarizable
		{
			public int kind;
			public int basic;
			public int skill_id = 1;
			public int condition_type;
			public int condition_param1, condition_param2;
			public int rating = 5;

			/// <summary>
			/// Only kind 1 counts as a skill action; any other kind returns false.
			/// </summary>
			public bool skill()
			{
				return kind == 1;
			}
			public void binary_write(BinaryWriter bw)
			{
				// Seven Int32 values in field order, with no length prefix, so binary_read must
				// read exactly seven in the same order.
				foreach (int v in new[] { kind, basic, skill_id, condition_type, condition_param1, condition_param2, rating })
					bw.Write(v);
			}
			public void binary_read(BinaryReader br)
			{
				kind = br.ReadInt32();
				basic = br.ReadInt32();
				skill_id = br.ReadInt32();
				condition_type = br.ReadInt32();
				condition_param1 = br.ReadInt32();
				condition_param2 = br.ReadInt32();
				rating = br.ReadInt32();
			}
		}

		/// <summary>
		/// A drop: kind 0 none, 1 item, 2 weapon, 3 armour (1-based ids); dropped with chance
		/// 1/denominator (0 = always).
		/// </summary>
		public class DropItem : IBinarizable
		{
			public int kind;
			public int item_id = 1, weapon_id = 1, armor_id = 1;
			public int denominator = 1;

			public void binary_write(BinaryWriter bw)
			{
				// Five Int32 values in field order; the reader depends on this count and order.
				foreach (int v in new[] { kind, item_id, weapon_id, armor_id, denominator })
					bw.Write(v);
			}
			public void binary_read(BinaryReader br)
			{
				kind = br.ReadInt32();
				item_id = br.ReadInt32();
				weapon_id = br.ReadInt32();
				armor_id = br.ReadInt32();
				denominator = br.ReadInt32();
			}
		}
	}
}
