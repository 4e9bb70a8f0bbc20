using System.Collections.Generic;
using System.IO;

namespace RPG
{
	/// <summary>
	/// An actor class: the weapons and armours it may equip, element ranks ([element, 0, 0]), the
	/// skills it learns, and an optional own name for the Skill command.
	/// </summary>
	public class Class : IBinarizable
	{
		public string name = "";
		public List<int> weapon_set = new List<int>();
		public List<int> armor_set = new List<int>();
		public Table element_ranks = new Table(1);
		public List<Learning> learnings = new List<Learning>();
		public bool skill_name_valid;
		public string skill_name = "";

		public static Class[] LoadArray(BinaryReader reader)
		{
			return reader.ReadArray<Class>();
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.WriteText(name);
			weapon_set.binary_write(bw);
			armor_set.binary_write(bw);
			element_ranks.binary_write(bw);
			learnings.binary_write(bw);
			bw.Write(skill_name_valid);
			bw.WriteText(skill_name);
		}
		public void binary_read(BinaryReader br)
		{
			name = br.ReadText();
			weapon_set = br.ReadListInt32();
			armor_set = br.ReadListInt32();
			element_ranks = new Table(br);
			learnings = br.ReadList<Learning>();
			skill_name_valid = br.ReadBoolean();
			skill_name = br.ReadText();
		}
	}
}
