/*
 * Builds relative paths to per-language data resources under "Data/", with a lowercased language
 * suffix read from Vocab each time a property is read. Nothing is cached, so a language change
 * shows on the next read. A second set returns the same resource names fixed to the "eng" suffix.
 */
using System;

namespace ProjectOne
{
    static class Paths
    {

        public static string item
        {
            get
            {
                // If Vocab.lang were "ENG", this gives "Data/Item_Dictionary_eng", the same as
                // item_en; a null Vocab.lang makes ToLower throw.
                return string.Format("Data/Item_Dictionary_{0}", Vocab.lang.ToLower());
            }
        }

        public static string data
        {
            get
            {
                return string.Format("Data/Event_Dictionary_{0}", Vocab.lang.ToLower());
            }
        }

        static public string quests
        {
            get
            {
                return string.Format("Data/QuestLog_{0}", Vocab.lang.ToLower());
            }
        }

        /// <summary>
        /// This path and the two below take their suffix from Vocab.language_abbrev, not from
        /// Vocab.lang.
        /// </summary>
        static public string Sidequests
        {
            get
            {
                return string.Format("Data/Sidequests_{0}", Vocab.language_abbrev.ToLower());
            }
        }

        static public string HelpPages
        {
            get
            {
                return string.Format("Data/HelpPages_{0}", Vocab.language_abbrev.ToLower());
            }
        }

        static public string Credits
        {
            get
            {
                return string.Format("Data/Credits_{0}", Vocab.language_abbrev.ToLower());
            }
        }


        /// <summary>
        /// With no format arguments, string.Format returns the literal unchanged, so these paths
        /// never depend on Vocab.
        /// </summary>
        public static string item_en
        {
            get
            {
                return string.Format("Data/Item_Dictionary_eng");
            }
        }

        public static string data_en
        {
            get
            {
                return string.Format("Data/Event_Dictionary_eng");
            }
        }

        static public string quests_en
        {
            get
            {
                return string.Format("Data/QuestLog_eng");
            }
        }

        static public string Sidequests_en
        {
            get
            {
                return string.Format("Data/Sidequests_eng");
            }
        }

        static public string HelpPages_en
        {
            get
            {
                return string.Format("Data/HelpPages_eng");
            }
        }

        static public string Credits_en
        {
            get
            {
                return string.Format("Data/Credits_eng");
            }
        }



    }
}
