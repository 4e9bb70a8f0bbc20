using System.Collections.Generic;

namespace ProjectOne
{
    /// <summary>
    /// Plain-field copy of a Game_Interpreter's branch table, depth, indent and main flag, made by
    /// Game_Interpreter.get_data and read back by set_data. Saves do not use it: they write the
    /// interpreter itself (Game_Interpreter.binary_write).
    /// </summary>
    public class Data_Interpreter
    {
        public List<int> branch_keys;
        /// <summary>
        /// Branch results, ints or bools (set_data turns a bool into 1 or 0).
        /// </summary>
        public List<object> branch_values;
        public int depth;
        public int indent;
        public bool main;
    }
}
