/*
 * Binary save containers implementing IBinarizable. Each binary_read consumes fields in exactly
 * the order the matching binary_write produced them, so any change must be made on both sides
 * together. SaveDataGameMonolitic holds the whole game state for savegame_mono.bin. SaveDataGame
 * holds the four parts stored in game.bin. SaveDataBase is the slot header that precedes the game
 * data.
 */
using RPG;
using static RPG.FileTools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
namespace ProjectOne
{
    /// <summary>
    /// Declares SDictionary&lt;int, bool&gt; as a known type for XML serialisation; the binary
    /// methods don't use it.
    /// </summary>
    [XmlInclude(typeof(SDictionary<int, bool>))]
    public class SaveDataGameMonolitic : IBinarizable
    {
        public Game_Variables game_variables;
        public Game_System game_system;
        public Game_Message game_message;
        public Game_Switches game_switches;
        internal Game_SelfSwitches game_selfswitches;
        internal Game_Map game_map;
        internal Game_Actors game_actors;
        internal Game_Party game_party;
        internal Game_Player game_player;
        internal Autolight_Settings AutolightSettings;
        internal Game_Options game_options;
        internal Game_Achievements game_achieves;
        /// <summary>
        /// Writes the twelve parts in a fixed order, and binary_read reads them back in the same
        /// order. Every field must be non-null, since each is dereferenced.
        /// </summary>
        public void binary_write(BinaryWriter bw)
        {
            game_variables.binary_write(bw);
            game_system.binary_write(bw);
            game_message.binary_write(bw);
            game_switches.binary_write(bw);
            game_selfswitches.binary_write(bw);
            game_map.binary_write(bw);
            game_actors.binary_write(bw);
            game_party.binary_write(bw);
            game_player.binary_write(bw);
            AutolightSettings.binary_write(bw);
            game_options.binary_write(bw);
            game_achieves.binary_write(bw);
        }

        public void binary_read(BinaryReader br)
        {
            // Game_Variables, Game_Message and Game_Switches come from static readers and
            // Game_System from its reader constructor. The other parts are created empty and then
            // fill themselves from the stream.
            game_variables = Game_Variables.binary_read(br);
            game_system = new Game_System(br);
            game_message = Game_Message.binary_read(br);
            game_switches = Game_Switches.binary_read(br);
            game_selfswitches = new Game_SelfSwitches();
            game_selfswitches.binary_read(br);
            game_map = new Game_Map();
            game_map.binary_read(br);
            game_actors = new Game_Actors();
            game_actors.binary_read(br);
            game_party = new Game_Party();
            game_party.binary_read(br);
            game_player = new Game_Player();
            game_player.binary_read(br);
            AutolightSettings = new Autolight_Settings();
            AutolightSettings.binary_read(br);
            game_options = new Game_Options();
            game_options.binary_read(br);
            game_achieves = new Game_Achievements();
            game_achieves.binary_read(br);
        }
    }
    /// <summary>
    /// Per-part format holding the first four parts of SaveDataGameMonolitic, written in the same
    /// order.
    /// </summary>
    public class SaveDataGame : IBinarizable
    {
        public Game_Variables game_variables;
        public Game_System game_system;
        public Game_Message game_message;
        public Game_Switches game_switches;
        public void binary_write(BinaryWriter bw)
        {
            game_variables.binary_write(bw);
            game_system.binary_write(bw);
            game_message.binary_write(bw);
            game_switches.binary_write(bw);
        }

        public void binary_read(BinaryReader br)
        {
            game_variables = Game_Variables.binary_read(br);
            game_system = new Game_System(br);
            game_message = Game_Message.binary_read(br);
            game_switches = Game_Switches.binary_read(br);
        }
    }
    /// <summary>
    /// Header written before the game data: party member names, character indexes and levels, a
    /// timestamp, total play time, the saved music and the episode. error is filled only by
    /// CreateForCorruptedSave.
    /// </summary>
    public class SaveDataBase : IBinarizable
    {
        public List<string> names;
        public List<int> indxs, lvls;
        public long ticks;
        public long timeplayed;
        public BGS last_BGS;
        public BGM last_BGM;
        public int episode;
        public Exception error;
        public void binary_write(BinaryWriter bw)
        {
            names.binary_write(bw);
            indxs.binary_write(bw);
            lvls.binary_write(bw);
            bw.Write(ticks);
            bw.Write(timeplayed);
            // Each optional track is written as a presence flag, then its data only when present.
            // BGS comes before BGM, and binary_read expects that order.
            if (last_BGS != null)
            { bw.Write(true); last_BGS.binary_write(bw); }
            else
                bw.Write(false);
            if (last_BGM != null)
            { bw.Write(true); last_BGM.binary_write(bw); }
            else
                bw.Write(false);
            bw.Write(episode);
        }
        public void binary_read(BinaryReader br)
        {
            this.names = br.ReadListString();
            this.indxs = br.ReadListInt32();
            this.lvls = br.ReadListInt32();
            this.ticks = br.ReadInt64();
            this.timeplayed = br.ReadInt64();
            if (br.ReadBoolean())
                this.last_BGS = new BGS(br);
            if (br.ReadBoolean())
                this.last_BGM = new BGM(br);
            // If the trailing episode can't be read, for example because the stream ends there,
            // episode falls back to 1.
            try { episode = br.ReadInt32(); }
            catch { episode = 1; }
        }
        /// <summary>
        /// Same layout as binary_read, but a missing episode throws instead of defaulting to 1.
        /// </summary>
        public void binary_read_fast(BinaryReader br)
        {
            this.names = br.ReadListString();
            this.indxs = br.ReadListInt32();
            this.lvls = br.ReadListInt32();
            this.ticks = br.ReadInt64();
            this.timeplayed = br.ReadInt64();
            if (br.ReadBoolean())
                this.last_BGS = new BGS(br);
            if (br.ReadBoolean())
                this.last_BGM = new BGM(br);
            episode = br.ReadInt32();
        }
        /// <summary>
        /// Returns a header whose only set field is error; the lists and tracks stay null and the
        /// numbers stay 0.
        /// </summary>
        static internal SaveDataBase CreateForCorruptedSave(Exception exception)
        {
            return new SaveDataBase() { error = exception};
        }
    }
}
