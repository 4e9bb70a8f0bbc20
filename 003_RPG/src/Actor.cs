/*
 * binary_read takes the fields back in the exact order binary_write puts them, so the two must
 * change together. Numbers go through as Int32, the flag as a Boolean, strings through WriteText
 * and ReadText, and the table through its own writer and stream constructor.
 */
using System.IO;

namespace RPG
{
	/// <summary>
	/// An actor's starting data: class, level, graphics, equipment, base parameters (a Table
	/// indexed [parameter, level, 0]) and the critical bonus flag.
	/// </summary>
	public class Actor : IBinarizable
	{
		public int id;
		public string name = "";
		public int class_id = 1;
		public int initial_level = 1;
		public string character_name = "";
		public int character_index;
		public string face_name = "";
		public int face_index;
		public int weapon_id, armor1_id, armor2_id, armor3_id, armor4_id;
		public bool critical_bonus;
		/// <summary>
		/// Sized 6 by 100 by default; binary_read replaces it with the table stored in the stream.
		/// </summary>
		public Table parameters = new Table(6, 100);

		public static Actor[] LoadArray(BinaryReader reader)
		{
			return reader.ReadArray<Actor>();
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.Write(id);
			bw.WriteText(name);
			bw.Write(class_id);
			bw.Write(initial_level);
			bw.WriteText(character_name);
			bw.Write(character_index);
			bw.WriteText(face_name);
			bw.Write(face_index);
			// Five ids in slot order, weapon then armor1 to armor4, matched by the five reads
			// below.
			foreach (int v in new[] { weapon_id, armor1_id, armor2_id, armor3_id, armor4_id })
				bw.Write(v);
			bw.Write(critical_bonus);
			parameters.binary_write(bw);
		}
		public void binary_read(BinaryReader br)
		{
			id = br.ReadInt32();
			name = br.ReadText();
			class_id = br.ReadInt32();
			initial_level = br.ReadInt32();
			character_name = br.ReadText();
			character_index = br.ReadInt32();
			face_name = br.ReadText();
			face_index = br.ReadInt32();
			weapon_id = br.ReadInt32();
			armor1_id = br.ReadInt32();
			armor2_id = br.ReadInt32();
			armor3_id = br.ReadInt32();
			armor4_id = br.ReadInt32();
			critical_bonus = br.ReadBoolean();
			parameters = new Table(br);
		}
	}
}
