using System.IO;

namespace RPG
{
	/// <summary>
	/// An item: recovery (flat and rate), stun, whether using it consumes it, and whether it is a
	/// ration.
	/// </summary>
	public class Item : UsableItem
	{
		public bool consumable = true;
		public bool isRation;
		public int hp_recovery;
		public float hp_recovery_rate;
		public int mp_recovery;
		public float mp_recovery_rate;
		public int stun;

		public static Item[] LoadArray(BinaryReader reader)
		{
			return reader.ReadArray<Item>();
		}
		public override void binary_write(BinaryWriter bw)
		{
			base.binary_write(bw);
			bw.Write(consumable);
			bw.Write(isRation);
			bw.Write(hp_recovery);
			bw.Write(hp_recovery_rate);
			bw.Write(mp_recovery);
			bw.Write(mp_recovery_rate);
			bw.Write(stun);
		}
		public override void binary_read(BinaryReader br)
		{
			base.binary_read(br);
			consumable = br.ReadBoolean();
			isRation = br.ReadBoolean();
			hp_recovery = br.ReadInt32();
			hp_recovery_rate = br.ReadSingle();
			mp_recovery = br.ReadInt32();
			mp_recovery_rate = br.ReadSingle();
			stun = br.ReadInt32();
		}
	}
}
