using System.IO;

namespace RPG
{
	/// <summary>
	/// A state: name, icon, sort priority, battle messages (3 while it lasts, 4 when it ends), the
	/// elements it guards against, its parameter rates (percent) and evasion / critical /
	/// resistance modifiers (rates in percent, pluses flat), its restriction (0 none, 1 no spells,
	/// 2 attacks opponents, 3 attacks allies, 4 cannot move, 5 cannot move or parry), slip damage
	/// (percent of max HP per turn), and how it wears off (after hold_turn turns with
	/// auto_release_prob percent a turn, on damage, at battle end).
	/// </summary>
	public class State : IBinarizable
	{
		public int id;
		public string name = "";
		public int icon_index;
		public int priority = 5;
		public string message3 = "";
		public string message4 = "";
		public bool nonresistance;
		public int[] element_set = new int[0];
		public int atk_rate = 100, def_rate = 100, spi_rate = 100, agi_rate = 100;
		public int restriction;
		public int slip_damage;
		public int hold_turn;
		public int auto_release_prob;
		public bool release_by_damage;
		public bool battle_only = true;
		public double eva_rate = 100, eva_plus;
		public double cri_rate = 100, cri_plus;
		public double res_rate = 100, res_plus;

		public static State[] LoadArray(BinaryReader reader)
		{
			return reader.ReadArray<State>();
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.Write(id);
			bw.WriteText(name);
			bw.Write(icon_index);
			bw.Write(priority);
			bw.WriteText(message3);
			bw.WriteText(message4);
			bw.Write(nonresistance);
			element_set.binary_write(bw);
			foreach (int v in new[] { atk_rate, def_rate, spi_rate, agi_rate, restriction, slip_damage, hold_turn, auto_release_prob })
				bw.Write(v);
			bw.Write(release_by_damage);
			bw.Write(battle_only);
			foreach (double v in new[] { eva_rate, eva_plus, cri_rate, cri_plus, res_rate, res_plus })
				bw.Write(v);
		}
		public void binary_read(BinaryReader br)
		{
			id = br.ReadInt32();
			name = br.ReadText();
			icon_index = br.ReadInt32();
			priority = br.ReadInt32();
			message3 = br.ReadText();
			message4 = br.ReadText();
			nonresistance = br.ReadBoolean();
			element_set = br.ReadArrayInt32();
			atk_rate = br.ReadInt32();
			def_rate = br.ReadInt32();
			spi_rate = br.ReadInt32();
			agi_rate = br.ReadInt32();
			restriction = br.ReadInt32();
			slip_damage = br.ReadInt32();
			hold_turn = br.ReadInt32();
			auto_release_prob = br.ReadInt32();
			release_by_damage = br.ReadBoolean();
			battle_only = br.ReadBoolean();
			eva_rate = br.ReadDouble();
			eva_plus = br.ReadDouble();
			cri_rate = br.ReadDouble();
			cri_plus = br.ReadDouble();
			res_rate = br.ReadDouble();
			res_plus = br.ReadDouble();
		}
	}
}
