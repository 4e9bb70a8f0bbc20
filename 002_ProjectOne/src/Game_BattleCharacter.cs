/*
 * Holds the sprite settings of a character shown in battle, filled from enemy data, a name and
 * index, or an actor, and saved and restored field by field.
 */
namespace ProjectOne
{
    /// <summary>
    /// Graphic data of a character shown in battle.
    /// </summary>
    internal class Game_BattleCharacter : IBinarizable
    {
        public string character_name;       // Character graphic file name
        public int  character_index;       // Character graphic index
        public byte opacity;                // Transparency level
        public int  blend_type;             // Synthesis method
        /// <summary>
        /// Animation frame; initialize sets it to 1, while the enemy-data and parameterless
        /// constructors leave it at 0 along with opacity.
        /// </summary>
        public int pattern;
        /// <summary>
        /// deltaZ is not written or read by the binary methods, so it is lost across save and load.
        /// </summary>
        public int deltaZ;

        public Game_BattleCharacter() { }

        /// <summary>
        /// Constructor taking character_name and character_index from <paramref name="enemyChar"/>.
        /// </summary>
        public Game_BattleCharacter(Game_EnemyCharacterData enemyChar)
        {
            character_name = enemyChar.name;
            character_index = enemyChar.index;
        }
        public Game_BattleCharacter(string name, int index)
        {
            initialize();
            character_name = name;
            character_index = index;
        }
        public Game_BattleCharacter(Game_Actor game_Actor)
        {
            initialize();
            character_name = game_Actor.character_name;
            character_index = game_Actor.character_index;
        }

        public void initialize()
        {
            this.opacity = 255;
            this.blend_type = 0;
            this.pattern = 1;
        }

        public void binary_read(System.IO.BinaryReader br)
        {
            // Reads the fields in exactly the order binary_write emits them: name, index, opacity
            // as one byte, blend type, pattern.
            character_name = br.ReadString();
            character_index = br.ReadInt32();
            opacity = br.ReadByte();
            blend_type = br.ReadInt32();
            pattern = br.ReadInt32();
        }

        public virtual void binary_write(System.IO.BinaryWriter bw)
        {
            bw.Write(character_name);
            bw.Write(character_index);
            bw.Write(opacity);
            bw.Write(blend_type);
            bw.Write(pattern);
        }
    }
}
