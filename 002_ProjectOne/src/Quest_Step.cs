/*
 * A single quest entry made of a numeric priority and its text, saved as the priority followed by
 * the description string and read back in that same order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Media;

namespace ProjectOne
{
    /// <summary>
    /// Step 
    /// </summary>
    public class Quest_Step : IBinarizable
    {
        public int priority;
        public string description;
        /// <summary>
        /// Neither binary_write nor binary_read touches this list, so it is not restored after
        /// loading.
        /// </summary>
        public List<string> split_description;

        public Quest_Step()
        {
        }

        public Quest_Step(int priority, string description)
        {
            this.priority = priority;
            this.description = description;
        }

        public Quest_Step(BinaryReader br)
        {
            binary_read(br);
        }

        public void binary_read(BinaryReader br)
        {
            // Field order must mirror binary_write: priority first, then description.
            priority = br.ReadInt32();
            description = br.ReadString();
        }

        internal void setDescription(string newDesc)
        {
            // Replaces only the text; priority and split_description stay as they were.
            description = newDesc;
        }

        public void binary_write(BinaryWriter bw)
        {
            bw.Write(priority);
            bw.Write(description);
        }
    }
}
