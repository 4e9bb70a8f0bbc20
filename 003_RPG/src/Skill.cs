using System.IO;

namespace RPG
{
	/// <summary>
	/// A skill: cost (mp, speed, pp to equip), animation and battle messages, the stat bonuses a
	/// passive skill gives while equipped, summon placement, and a party-wide special effect.
	/// </summary>
	public class Skill : UsableItem
	{
		public int mp_cost;
		public int speed;
		public int pp;
		public int animation_id;
		public string message1 = "";
		public string message2 = "";
		public int agi_f;
		public int def_f;
		public bool no_hate;
		public bool isPassive;
		public int maxhp_plus, maxmp_plus, atk_plus, def_plus, spi_plus, agi_plus;
		public int eva_plus, cri_plus, res_plus, dmg_plus, mdmg_plus, ini_plus;
		public int[] element_set = new int[0];
		public int[] effect_icons = new int[0];
		public int ranged_bullet_icon;
		public int summon_index, summon_x, summon_y;
		public SkillSpecialEffect SpecialEffect;

		public Skill() { }
		/// <summary>
		/// A stand-in skill that is not in the database (id 0), e.g. the " - EMPTY - " slot.
		/// </summary>
		public Skill(string name, int icon_index)
		{
			this.name = name;
			loc_name = name;
			this.icon_index = icon_index;
		}
		/// <summary>
		/// True for a stand-in (id 0) or an unused database slot (no name).
		/// </summary>
		public bool isEmptySkill()
		{
			return id <= 0 || string.IsNullOrEmpty(name);
		}
		public static Skill[] LoadArray(BinaryReader reader)
		{
			return reader.ReadArray<Skill>();
		}
		public override void binary_write(BinaryWriter bw)
		{
			base.binary_write(bw);
			bw.Write(mp_cost);
			bw.Write(speed);
			bw.Write(pp);
			bw.Write(animation_id);
			bw.WriteText(message1);
			bw.WriteText(message2);
			bw.Write(agi_f);
			bw.Write(def_f);
			bw.Write(no_hate);
			bw.Write(isPassive);
			foreach (int v in new[] { maxhp_plus, maxmp_plus, atk_plus, def_plus, spi_plus, agi_plus, eva_plus, cri_plus, res_plus, dmg_plus, mdmg_plus, ini_plus })
				bw.Write(v);
			element_set.binary_write(bw);
			effect_icons.binary_write(bw);
			bw.Write(ranged_bullet_icon);
			bw.Write(summon_index);
			bw.Write(summon_x);
			bw.Write(summon_y);
			bw.Write((int)SpecialEffect);
		}
		public override void binary_read(BinaryReader br)
		{
			base.binary_read(br);
			mp_cost = br.ReadInt32();
			speed = br.ReadInt32();
			pp = br.ReadInt32();
			animation_id = br.ReadInt32();
			message1 = br.ReadText();
			message2 = br.ReadText();
			agi_f = br.ReadInt32();
			def_f = br.ReadInt32();
			no_hate = br.ReadBoolean();
			isPassive = br.ReadBoolean();
			maxhp_plus = br.ReadInt32();
			maxmp_plus = br.ReadInt32();
			atk_plus = br.ReadInt32();
			def_plus = br.ReadInt32();
			spi_plus = br.ReadInt32();
			agi_plus = br.ReadInt32();
			eva_plus = br.ReadInt32();
			cri_plus = br.ReadInt32();
			res_plus = br.ReadInt32();
			dmg_plus = br.ReadInt32();
			mdmg_plus = br.ReadInt32();
			ini_plus = br.ReadInt32();
			element_set = br.ReadArrayInt32();
			effect_icons = br.ReadArrayInt32();
			ranged_bullet_icon = br.ReadInt32();
			summon_index = br.ReadInt32();
			summon_x = br.ReadInt32();
			summon_y = br.ReadInt32();
			SpecialEffect = (SkillSpecialEffect)br.ReadInt32();
		}
	}
}
