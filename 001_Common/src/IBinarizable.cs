/*
 * Lets a type write itself to a binary stream and read itself back.
 */
using System.IO;

public interface IBinarizable {
	void binary_write(BinaryWriter bw);
	void binary_read(BinaryReader br);
}
