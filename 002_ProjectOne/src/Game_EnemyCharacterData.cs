/*
 * Holds an enemy's graphic reference: a sheet name, a cell index, a display name, and a point for
 * the target pointer. The copy constructor treats the source index as a count and picks a random
 * index from it.
 */
using System;



namespace ProjectOne
{
    public class Game_EnemyCharacterData
    {
        public string name; //graphics name
        public int index;   //graphics no.
        public string enemyName; //Enemy Name
        public Microsoft.Xna.Framework.Point pointer_hook = Microsoft.Xna.Framework.Point.Zero; // Hook Location, where the pointer will target

        public Game_EnemyCharacterData(String name, int index, String enemyName)
        {
            this.name = name;
            this.index = index;
            this.enemyName = enemyName;
        }
        public Game_EnemyCharacterData(String name, int index, String enemyName, Microsoft.Xna.Framework.Point pointer_hook)
        {
            this.name = name;
            this.index = index;
            this.enemyName = enemyName;
            this.pointer_hook = pointer_hook;
        }
        public Game_EnemyCharacterData(Game_EnemyCharacterData ec)
        {
            if(ec.index > 0)
            {
                // If ec.index is n > 0, this picks 0 to n-1. For example, 3 gives 0, 1 or 2. If
                // ec.index is 0 or less, the index keeps its default of 0.
                this.index = Globals.rangen.Next(ec.index);
            }
            this.name = ec.name;
            this.enemyName = ec.enemyName;
            pointer_hook = ec.pointer_hook;
        }
    }
}
