using System.IO;

namespace RPG
{
	/// <summary>
	/// A troop (battle event) page: when it runs (Condition), its commands, and its span (0 once
	/// per battle, 1 once per turn, 2 every time its conditions hold).
	/// </summary>
	public class Page : IBinarizable
	{
		public Condition condition = new Condition();
		public int span;
		public EventCommand[] list = new EventCommand[] { new EventCommand() };

		public void binary_write(BinaryWriter bw)
		{
			condition.binary_write(bw);
			bw.Write(span);
			list.binary_write(bw);
		}
		public void binary_read(BinaryReader br)
		{
			condition = br.ReadIBinarizable<Condition>();
			span = br.ReadInt32();
			list = br.ReadArray<EventCommand>();
		}

		/// <summary>
		/// Troop page condition as in RGSS: end of turn; turn turn_a + turn_b * n; an enemy (troop
		/// index) or actor at or below a HP percentage; a switch on.
		/// </summary>
		public class Condition : IBinarizable
		{
			public bool turn_ending, turn_valid, enemy_valid, actor_valid, switch_valid;
			public int turn_a, turn_b;
			public int enemy_index;
			public int enemy_hp = 50;
			public int actor_id = 1;
			public int actor_hp = 50;
			public int switch_id = 1;

			public void binary_write(BinaryWriter bw)
			{
				bw.Write(turn_ending);
				bw.Write(turn_valid);
				bw.Write(enemy_valid);
				bw.Write(actor_valid);
				bw.Write(switch_valid);
				foreach (int v in new[] { turn_a, turn_b, enemy_index, enemy_hp, actor_id, actor_hp, switch_id })
					bw.Write(v);
			}
			public void binary_read(BinaryReader br)
			{
				turn_ending = br.ReadBoolean();
				turn_valid = br.ReadBoolean();
				enemy_valid = br.ReadBoolean();
				actor_valid = br.ReadBoolean();
				switch_valid = br.ReadBoolean();
				turn_a = br.ReadInt32();
				turn_b = br.ReadInt32();
				enemy_index = br.ReadInt32();
				enemy_hp = br.ReadInt32();
				actor_id = br.ReadInt32();
				actor_hp = br.ReadInt32();
				switch_id = br.ReadInt32();
			}
		}
	}
}
