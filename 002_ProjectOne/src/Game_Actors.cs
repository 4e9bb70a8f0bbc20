namespace ProjectOne
{
    /// <summary>
    /// This class holds the array of actors (Game_Actor), creating each one on first access.
    /// </summary>
    public class Game_Actors : IBinarizable
    {
        public Game_Actor[] data;
        public Game_Actors()
        {
            // The table starts with 50 empty slots; an id of 50 or more throws, and so does a
            // negative id.
            data = new Game_Actor[50];
        }

        internal Game_Actor this[int actor_id]
        {
            get 
            {
                // Lazily create the actor the first time its slot is requested.
                if (data[actor_id] == null)
                    data[actor_id] = new Game_Actor(actor_id);
                return data[actor_id];
            }
        }

        public void binary_write(System.IO.BinaryWriter bw)
        {
            data.binary_write(bw);
        }

        public void binary_read(System.IO.BinaryReader br)
        {
            // The count comes from the stream, so a saved table can hold a different number of
            // slots than the 50 made by the constructor.
            int count = br.ReadInt32();
            data = new Game_Actor[count];
            for (int i = 0; i < count; i++)
            {
                // A false flag marks a slot that was never filled; it stays null and is created
                // lazily on first access.
                if (br.ReadBoolean())
                {
                    Game_Actor actor = new Game_Actor();
                    actor.binary_read(br);
                    data[i] = actor;
                }
            }
        }

        // Level-up choices: each row holds three pairs of values; the first row is empty.
        internal static int[][][] levelup_choice =
        {
            new int[0][],
            new[] {new[] {2,5}, new[] {2,6}, new[] {0,3}},
            new[] {new[] {1,5}, new[] {1,3}, new[] {2,4}},
            new[] {new[] {0,4}, new[] {0,6}, new[] {5,7}},
            new[] {new[] {7,3}, new[] {7,6}, new[] {1,4}},
        };
    }
}
