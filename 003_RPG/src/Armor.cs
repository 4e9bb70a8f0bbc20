/*
 * Stores an armour record after the fields BaseItem writes: base.binary_write and base.binary_read
 * run first, so the shared item header always precedes the armour's own data in the stream.
 */
using System.IO;

namespace RPG
{
	/// <summary>
	/// An armour (kind: the equipment slot): stat bonuses, and the elements and states it guards
	/// against.
	/// </summary>
	public class Armor : BaseItem
	{
		public int atk, def, spi, agi;
		public int maxhp_plus, maxmp_plus, dmg_plus, mdmg_plus, ini_plus;
		public int eva, res_plus;
		public double cri_plus;
		public int[] element_set = new int[0];
		public int[] state_set = new int[0];

		public static Armor[] LoadArray(BinaryReader reader)
		{
			return reader.ReadArray<Armor>();
		}
		public override void binary_write(BinaryWriter bw)
		{
			base.binary_write(bw);
			// The eleven ints go out in this array's order, and binary_read's ReadInt32 calls from
			// atk to res_plus must follow it exactly; moving one name on either side shifts every
			// field after it.
			foreach (int v in new[] { atk, def, spi, agi, maxhp_plus, maxmp_plus, dmg_plus, mdmg_plus, ini_plus, eva, res_plus })
				bw.Write(v);
			// cri_plus is a double written after all the ints, so it is read back with ReadDouble
			// at that same point, eight bytes wide.
			bw.Write(cri_plus);
			element_set.binary_write(bw);
			state_set.binary_write(bw);
		}
		public override void binary_read(BinaryReader br)
		{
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
			eva = br.ReadInt32();
			res_plus = br.ReadInt32();
			cri_plus = br.ReadDouble();
			element_set = br.ReadArrayInt32();
			state_set = br.ReadArrayInt32();
		}
	}
}
