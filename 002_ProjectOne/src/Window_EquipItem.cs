/*
 * Filters the inventory list to the items one equipment slot accepts. Slot 0 takes Weapon objects,
 * and slot n above 0 takes Armor of kind n - 1. The actor must also be able to equip the item.
 */
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
    internal class Window_EquipItem : Window_Item
    {
        private Game_Actor actor;
        private int equip_type;

        public Window_EquipItem(Rectangle rect, Game_Actor actor, int equip_type)
        {
            this.actor = actor;
            this.equip_type = equip_type;
            base.initialize(rect);
        }

        public override bool include(BaseItem item)
        {
            // A null item always passes.
            if (item == null)
                return true;

            if (equip_type == 0)
            {
                // The exact type comparison rejects subclasses of Weapon or Armor.
                if (item.GetType() != typeof(Weapon))
                    return false;
            }
            else
            {
                if (item.GetType() != typeof(Armor))
                    return false;
                // For example, equip_type 2 accepts only Armor with kind 1.
                if (item.kind != equip_type - 1)
                    return false;
            }
            return actor.equippable(item);
        }

        public override bool enable(BaseItem item)
        {
            // Every listed item is selectable.
            return true;
        }
    }
}
