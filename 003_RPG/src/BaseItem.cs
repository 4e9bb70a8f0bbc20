using System.IO;

namespace RPG
{
	/// <summary>
	/// What items, skills, weapons and armours share: id, names (loc_name is the name shown,
	/// loc_name_short an optional shorter one), description, icon, kind, sort priority, shop price
	/// and skill-shop tokens.
	/// </summary>
	public class BaseItem : IBinarizable
	{
		public int id;
		public string name = "";
		public string loc_name = "";
		public string loc_name_short;
		public string description = "";
		public int icon_index;
		public int kind;
		public int priority;
		public int price;
		public int tokens;

		public virtual void binary_write(BinaryWriter bw)
		{
			bw.Write(id);
			bw.WriteText(name);
			bw.WriteText(loc_name);
			bw.WriteText(loc_name_short);
			bw.WriteText(description);
			bw.Write(icon_index);
			bw.Write(kind);
			bw.Write(priority);
			bw.Write(price);
			bw.Write(tokens);
		}
		public virtual void binary_read(BinaryReader br)
		{
			id = br.ReadInt32();
			name = br.ReadText();
			loc_name = br.ReadText();
			loc_name_short = br.ReadText();
			description = br.ReadText();
			icon_index = br.ReadInt32();
			kind = br.ReadInt32();
			priority = br.ReadInt32();
			price = br.ReadInt32();
			tokens = br.ReadInt32();
		}
	}
}
