/*
 * Static comparison functions for sorting game data ids, areas, skills, states, quest steps and
 * shop entries. Most look records up by id in the shared Globals data tables and compare their
 * priority fields, so those tables must be loaded before sorting. The methods index the tables in
 * two ways: the *IdPriorityOp methods use the id as given, while skillPriorityComparer(int,int),
 * stateComparer and shopPriorityComparer subtract one, treating ids as 1-based.
 */
using System;
using RPG;
namespace ProjectOne
{
    static class Comparers
    {
		/// <summary>
		/// Compares b to a rather than a to b, so a sort puts later timestamps first.
		/// </summary>
		public static int dateTimeCompare(DateTimeOffset a, DateTimeOffset b)
        {
            return b.CompareTo(a);
        }

        public static int EnemyIdPriorityOp(int a, int b)
        {
            return Globals.data_enemies[a].priority.CompareTo(Globals.data_enemies[b].priority);
        }

        /// <summary>
        /// Table entries are cast to BaseItem to reach priority; the order is ascending, so lower
        /// priority values sort first.
        /// </summary>
        public static int ItemIdPriorityOp(int a, int b)
        {
            return ((BaseItem)Globals.data_items[a]).priority.CompareTo(((BaseItem)Globals.data_items[b]).priority);
        }

        public static int ArmorIdPriorityOp(int a, int b)
        {
            return ((BaseItem)Globals.data_armors[a]).priority.CompareTo(((BaseItem)Globals.data_armors[b]).priority);
        }

        public static int WeaponIdPriorityOp(int a, int b)
        {
            return ((BaseItem)Globals.data_weapons[a]).priority.CompareTo(((BaseItem)Globals.data_weapons[b]).priority);
        }

        public static int SkillIdPriorityOp(int a, int b)
        {
            return ((BaseItem)Globals.data_skills[a]).priority.CompareTo(((BaseItem)Globals.data_skills[b]).priority);
        }

        public static int AreaIdSorter(Area a, Area b)
        {
            return a.id.CompareTo(b.id);
        }

        /// <summary>
        /// Null entries sort first: if the first lookup is null it returns -1 whatever the second
        /// is, so two nulls compare as unequal.
        /// </summary>
        public static int skillPriorityComparer(int a, int b)
        {
            Skill s1 = Globals.data_skills[a - 1];
            Skill s2 = Globals.data_skills[b - 1];
            if (s1 == null)
            {
                return -1;
            }
            else if (s2 == null)
            {
                return 1;
            }
            else
            {
                return s1.priority.CompareTo(s2.priority);
            }
        }
        /// <summary>
        /// Ascending priority, with ties broken by name so skills of equal priority come out in
        /// alphabetical order.
        /// </summary>
        public static int skillPriorityComparer(Skill a, Skill b)
        {
            int comparison = a.priority.CompareTo(b.priority);
            if (comparison == 0)
            {
                comparison = a.name.CompareTo(b.name);
            }
            return comparison;
        }
        /// <summary>
        /// Descending priority: a state with priority 5 against one with 3 gives 3.CompareTo(5) =
        /// -1, so the higher one comes first; equal priorities fall back to ascending id.
        /// </summary>
        public static int stateComparer(int a, int b)
        {
            State s1 = Globals.data_states[a - 1];
            State s2 = Globals.data_states[b - 1];
            if (s1.priority != s2.priority)
            {
                return s2.priority.CompareTo(s1.priority);
            }
            return a.CompareTo(b);
        }

        public static int itemPriorityComparer(BaseItem a, BaseItem b)
        {
            return a.priority.CompareTo(b.priority);
        }

		/// <summary>
		/// Skills usable from the menu come before those that are not; within each group, lower
		/// priority values come first.
		/// </summary>
		public static int skillMenuComparer(Skill a, Skill b)
        {
            if ((a.menu_ok && b.menu_ok) || (!a.menu_ok && !b.menu_ok))
            {
                return a.priority.CompareTo(b.priority);
            }

            if (a.menu_ok)
            {
                return -1;
            }

            return 1;
        }

		public static int QuestStepsComparer(Quest_Step a, Quest_Step b)
        {
            return a.priority.CompareTo(b.priority);
        }

        /// <summary>
        /// Each entry is {kind, id}: kind 0 items, 1 weapons, 2 armors, 3 skills, with a 1-based
        /// id, so {1, 4} reads data_weapons[3]. A kind outside 0–3 leaves the item null and the
        /// priority access at the end throws.
        /// </summary>
        public static int shopPriorityComparer(int[] a, int[] b)
        {
            BaseItem it1 = null;
            BaseItem it2 = null;
            switch (a[0])
            {
                case 0:
                    it1 = Globals.data_items[a[1] - 1];
                    break;
                case 1:
                    it1 = Globals.data_weapons[a[1] - 1];
                    break;
                case 2:
                    it1 = Globals.data_armors[a[1] - 1];
                    break;
                case 3:
                    it1 = Globals.data_skills[a[1] - 1];
                    break;
            }
            switch (b[0])
            {
                case 0:
                    it2 = Globals.data_items[b[1] - 1];
                    break;
                case 1:
                    it2 = Globals.data_weapons[b[1] - 1];
                    break;
                case 2:
                    it2 = Globals.data_armors[b[1] - 1];
                    break;
                case 3:
                    it2 = Globals.data_skills[b[1] - 1];
                    break;
            }

            return it1.priority.CompareTo(it2.priority);
        }
    }
}
