using System.IO;

namespace RPG
{
	/// <summary>
	/// Colour as RGSS Color: red, green, blue and alpha in 0..255 (Ext_Xna.toColor scales by 1/255).
	/// </summary>
	public class MyColor : IBinarizable
	{
		public float red, green, blue, alpha;

		public MyColor(float red, float green, float blue, float alpha)
		{
			this.red = red;
			this.green = green;
			this.blue = blue;
			this.alpha = alpha;
		}
		public MyColor(BinaryReader br)
		{
			binary_read(br);
		}
		/// <summary>
		/// A copy, so a flash that fades its alpha leaves the stored colour untouched.
		/// </summary>
		public MyColor Clone
		{
			get { return new MyColor(red, green, blue, alpha); }
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.Write(red);
			bw.Write(green);
			bw.Write(blue);
			bw.Write(alpha);
		}
		public void binary_read(BinaryReader br)
		{
			red = br.ReadSingle();
			green = br.ReadSingle();
			blue = br.ReadSingle();
			alpha = br.ReadSingle();
		}
	}
}
