/*
 * Holds a quest's title, its steps and two progress flags, and saves or restores them through a
 * binary reader and writer. Steps arrive one at a time through Add_Step, which re-sorts the list
 * after every insertion, and containsStep checks for an existing step by priority alone.
 * binary_read expects exactly the field order that binary_write emits, so the two must change
 * together.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Media;

namespace ProjectOne
{
    public class Quest_Log : IBinarizable
    {
        /// <summary>
        /// Left null by the parameterless constructor; Add_Step creates the list on first use.
        /// </summary>
        public List<Quest_Step> steps;
        public string title = "";
        private bool completed;
        private bool started;

        public Quest_Log()
        {
            title = "Default Title";
        }

        public Quest_Log(string title, Quest_Step first_update)
        {
            this.title = title;
            steps = new List<Quest_Step>();
            this.steps.Add(first_update);
        }
        /// <summary>
        /// Restores every field from the stream, so the reader must be positioned at the start of a
        /// saved log.
        /// </summary>
        public Quest_Log(BinaryReader br)
        {
            binary_read(br);
        }
        /// <summary>
        /// Reads a log from a binary file
        /// </summary>
        /// <param name="br"></param>
        public void binary_read(BinaryReader br)
        {
            title = br.ReadString();
            int numSteps = br.ReadInt32();
            steps = new List<Quest_Step>(numSteps);

            // Each entry is preceded by a presence flag; a false flag stores a null placeholder so
            // the list keeps its saved count and positions.
            for (int i = 0; i < numSteps; i++)
            {
                // step null or not
                if (br.ReadBoolean())
                {
                    steps.Add(new Quest_Step(br));
                }
                else
                {
                    steps.Add(null);
                }
            }

            // The two flags come after all steps, matching the write order.
            completed = br.ReadBoolean();
            started = br.ReadBoolean();
        }

        /// <summary>
        /// Adds a new quest_step to the log and sorts
        /// </summary>
        /// <param name="update"></param>
        public void Add_Step(Quest_Step update)
        {
            if (steps == null)
            {
                steps = new List<Quest_Step>();
            }
            steps.Add(update);
            // Sorting after each insert keeps the list ordered whatever order steps arrive in.
            steps.Sort(Comparers.QuestStepsComparer);
        }

        /// <summary>
        /// Returns true if we already have an item in our steps collection that has the exact same priority
        /// </summary>
        /// <returns></returns>
        public bool containsStep(Quest_Step description)
        {
            if (steps != null)
            {
                foreach (Quest_Step next in steps)
                {
                    // Only priority is compared, so a step with different text but an equal
                    // priority counts as already present.
                    if (next.priority == description.priority)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool isCompleted { get { return completed; } set { completed = value; } }
        public bool isStarted { get { return started; } set { started = value; } }

        public void binary_write(BinaryWriter bw)
        {
            bw.Write(title);
            steps.binary_write<Quest_Step>(bw);

            //booleans
            bw.Write(completed);
            bw.Write(started);
        }
    }
}
