/*
 * A single move-route step: a type code plus an optional argument, with a binary form for saving.
 */
using RPG;
using System.IO;

namespace ProjectOne
{
    public class Game_MoveListElement : IBinarizable
    {
        public int type;
        public object args;

        public Game_MoveListElement() { } //empty contructor for deserialization purposes

        public Game_MoveListElement(int type, object args)
        {
            this.type = type;
            this.args = args;
        }

        public void binary_read(BinaryReader br)
        {
            type = br.ReadInt32();
            // Types 0 and below carry no argument. Type 5 carries an int array, even types carry a
            // bool, and other odd types carry nothing. binary_write follows the same rule, so both
            // sides stay aligned.
            if (type > 0)
            {
                if (type == 5) //jump
                {
                    args = br.ReadArrayInt32();
                }
                else if (type % 2 == 0)
                {
                    args = br.ReadBoolean();
                }
            }
        }

        public void binary_write(BinaryWriter bw)
        {
            bw.Write(type);
            if (type > 0)
            {
                if (type == 5)
                {
                    ((int[])args).binary_write(bw);
                }
                else if (type % 2 == 0)
                {
                    bw.Write((bool)args);
                }
            }
        }
    }
}
