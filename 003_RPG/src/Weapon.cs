/*
 * Holds one weapon's data and moves it through a binary stream: binary_write puts the BaseItem
 * fields first, then this class's fields in a fixed order, and binary_read reads them back in that
 * same order. LoadArray reads a whole array of weapons through the reader's ReadArray helper.
 */
using System.IO;

namespace RPG
{
	/// <summary>
	/// A weapon: stat bonuses, attack animation, elements and states it inflicts, critical bonus,
	/// two-handedness and whether it strikes twice (dual_attack).
	/// </summary>
	public class Weapon : BaseItem
	{
		public int atk, def, spi, agi;
		public int maxhp_plus, maxmp_plus, dmg_plus, mdmg_plus, ini_plus;
		public double cri_plus, eva_plus, res_plus;
		public int animation_id;
		public bool critical_bonus;
		public bool two_handed;
		public bool dual_attack;
		/// <summary>
		/// Both sets start as empty arrays rather than null, so a weapon that was never read still
		/// has sets to write.
		/// </summary>
		public int[] element_set = new int[0];
		public int[] state_set = new int[0];

		public static Weapon[] LoadArray(BinaryReader reader)
		{
			return reader.ReadArray<Weapon>();
		}
		public override void binary_write(BinaryWriter bw)
		{
			base.binary_write(bw);
			// The nine ints are written in the order binary_read takes them back; reordering
			// either side shifts every later field.
			foreach (int v in new[] { atk, def, spi, agi, maxhp_plus, maxmp_plus, dmg_plus, mdmg_plus, ini_plus })
				bw.Write(v);
			bw.Write(cri_plus);
			bw.Write(eva_plus);
			bw.Write(res_plus);
			bw.Write(animation_id);
			bw.Write(critical_bonus);
			bw.Write(two_handed);
			bw.Write(dual_attack);
			element_set.binary_write(bw);
			state_set.binary_write(bw);
		}
		public override void binary_read(BinaryReader br)
		{
			// The base fields come first here, as in binary_write, so the stream lines up field by
			// field.
			base.binary_read(br);
			atk = br.ReadInt32();
			def = br.ReadInt32();
			spi = br.ReadInt32();
			agi = br.ReadInt32();
			maxhp_plus = br.ReadInt32();
			maxmp_plus = br.ReadInt32();
			dmg_plus = br.ReadInt32();
			mdmg_plus = br.ReadInt32();
			ini_plus = br.ReadInt32();
			cri_plus = br.ReadDouble();
			eva_plus = br.ReadDouble();
			res_plus = br.ReadDouble();
			animation_id = br.ReadInt32();
			critical_bonus = br.ReadBoolean();
			two_handed = br.ReadBoolean();
			dual_attack = br.ReadBoolean();
			element_set = br.ReadArrayInt32();
			state_set = br.ReadArrayInt32();
		}
	}
}
