/*
 * Stores on/off flags keyed by map id, event id and a character; keys that were never set read as
 * false. Saving compacts the dictionary and then writes it through SDictionary's own writer.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using static RPG.Extensions;

namespace ProjectOne
{
    /// <summary>
    /// Key for one flag. As a struct without its own equality, two keys with the same three field
    /// values find the same dictionary entry.
    /// </summary>
    public struct SelfSwitchKey : IBinarizable
    {
        public int mapId;
        public int eventId;
        public char character;
        public SelfSwitchKey( BinaryReader br )
        {
            mapId = br.ReadInt32();
            eventId = br.ReadInt32();
            character = br.ReadChar();
        }

        /// <summary>
        /// Reads the three fields in the order binary_write writes them, the same as the reader
        /// constructor.
        /// </summary>
        public void binary_read( BinaryReader br )
        {
            mapId = br.ReadInt32();
            eventId = br.ReadInt32();
            character = br.ReadChar();

        }

        public void binary_write( BinaryWriter bw )
        {
            bw.Write( mapId );
            bw.Write( eventId );
            bw.Write( character );
        }
    }

    public class Game_SelfSwitches : IBinarizable
    {
        public SDictionary<SelfSwitchKey , bool> _data = new SDictionary<SelfSwitchKey , bool>();
        public Game_SelfSwitches()
        {
            _data = new SDictionary<SelfSwitchKey, bool>();
        }

        /// <summary>
        /// A missing key returns false, so a flag never set and a flag set to false look the same.
        /// </summary>
        public bool getData( SelfSwitchKey key )
        {
            if ( _data.ContainsKey( key ) )
            {
                return _data[key] ? true : false;
            }
            else
            {
                return false;
            }
        }

        public void setData( SelfSwitchKey key, bool value )
        {
            // Adds the key or overwrites its existing value.
            _data[key] = value;
        }

        internal List<SelfSwitchKey> getAllKeys()
        {
            return _data.Keys.ToList();
        }

        internal List<bool> getAllData()
        {
            return _data.Values.ToList();
        }

        public void binary_write( BinaryWriter bw )
        {
            _data.Compact();
            _data.binary_write( bw );
        }

        internal void Compact()
        {
            _data.Compact();
        }

        public void binary_read( BinaryReader br )
        {
            _data =  br.ReadDictionarySWKBool();
        }
    }
}
