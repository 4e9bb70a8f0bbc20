/*
 * Runs the inventory menu: the player picks a category in the filter window, then an entry in the
 * item list, and then either a party target for a usable item or an actor for a weapon or armor
 * piece. Update routes input to exactly one of the filter, target or item/equip stages per frame,
 * based on which window is active. The helper methods pass control between them by switching those
 * active flags. The scene keeps the chosen item in a field. Items that get used call
 * use_item_nontarget, which can end the scene by pushing a game over or by popping back to the map
 * for a common event.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
	class Scene_Item : Scene_Base
	{
        /// <summary>
        /// Party list shown when a usable item needs a target; it is drawn at z 110, above the item
        /// list.
        /// </summary>
        private Window_MenuStatusSmall   target_window;
		private Window_Help     help_window;
		private Window_MultiItem         item_window;
		/// <summary>
		/// Actor picker for weapons and armor, filled with preview clones by
		/// show_multiequip_window.
		/// </summary>
		private Window_MultiEquip        multiequip_window;
		private Window_Command           filter_window;
		private Rectangle viewport;
		/// <summary>
		/// Item chosen for use; determine_item, the target methods and use_item_nontarget all read
		/// it after update_item_selection sets it.
		/// </summary>
		private global::RPG.Item item;

        public override Screen_Type screen_type
        {
            get
            {
                return Screen_Type.MenuScreen;
            }
        }

        public override Scene_Type scene_type
        {
            get
            {
                return Scene_Type.Menu;
            }
        }

		public Scene_Item()
		{
			start();
		}

		/// <summary>
		/// Battlers whose gauges show the selected item's preview; show_effect_target rebuilds this
		/// list every frame.
		/// </summary>
		private List<Game_Battler> targets = new List<Game_Battler>();

		public override void start()
		{
			// Later code resets the viewport to this same 544x416 area when the popups are hidden.
			viewport = new Rectangle(0, 0, 544, 416);
			help_window = new Window_Help();
			// The command window lists the inventory categories, and its index becomes the item
			// window's itemType.
			filter_window = new Window_Command(544, Vocab.inventory_categories, 4, 1, 0, 1);
			filter_window.rectangle.Y = help_window.rectangle.Bottom;
			filter_window.active = true;
			item_window = new Window_MultiItem(0, 112, 544, 304);
			item_window.help_window = help_window;
			// Index -1 leaves the list without a cursor until the player accepts a category.
			item_window.index = -1;
			item_window.active = false;
			multiequip_window = new Window_MultiEquip(0, 0);
			multiequip_window.z = 110;
			multiequip_window.opacity = 255;
			multiequip_window.back_opacity = 230;
			// Updated once before being hidden, like the item list below.
			multiequip_window.Update();
			multiequip_window.visible = false;
			target_window = new Window_MenuStatusSmall(0, 0);
			target_window.z = 110;
			target_window.opacity = 255;
			target_window.back_opacity = 230;
			target_window.visible = false;
            // Transitions
            help_window.transitionBehav = TransitionBehaviour.right;
            filter_window.transitionBehav = TransitionBehaviour.left;
			item_window.transitionBehav = TransitionBehaviour.bottom;
			// The transition behaviours must be set before base.start, which presumably starts the
			// transition in.
			base.start();
			item_window.Update(); //Force Tooltip Refresh
		}

        public override void terminate()
        {
            viewport = new Rectangle();
			if (multiequip_window != null)
			    multiequip_window.Dispose();
			if (filter_window != null)
    			filter_window.Dispose();
			help_window.Dispose();
			item_window.Dispose();
			target_window.Dispose();
            base.terminate();
		}

        protected override void returnScene()
        {
			// Only when returning to the map: play the cancel sound and fade the background alpha
			// from its current value to zero.
			if (returnToMap)
			{
				Globals.Sound.play_cancel();
                startA = backColor.A;
                targetA = 0;
			}
            // The scene pops itself only after the transition out has finished.
            onTransitionOutFinished = Globals.scene_stack_pop_last;
            StartTransitionOut();
        }

        public override void Update()
        {
            base.Update();   
			if (!transitioning)
			{
				help_window.Update();
				item_window.Update();
				// The else-if chain makes the filter stage win over the target stage, and the
				// target stage win over item or equip selection, so only one of them reads input
				// each frame.
				if (filter_window.active)
				    update_filter_window();
				else if (target_window.active)
				{
				    target_window.Update();
					update_target_selection();
				}
				else if (item_window.active || multiequip_window.active)
				{
					update_item_selection();
				}
			}
        }

		private void update_filter_window()
		{
			// Help text follows the highlighted category; an index outside 0 to 7 leaves the
			// previous text in place.
			switch (filter_window.index)
			{
			case 0:
				help_window.set_text(string.Format(Vocab.help_to_use_an_item, Vocab.press_a_lc));//0
				break;
			case 1:
				help_window.set_text(string.Format(Vocab.help_to_equip_a_weapon, Vocab.press_a_lc));//1
				break;
			case 2:
				help_window.set_text(string.Format(Vocab.help_to_equip_gear, Vocab.press_a_lc));//2
				break;
			case 3:
				help_window.set_text(Vocab.help_key_items);//3
				break;
			case 4:
				help_window.set_text(string.Format(Vocab.help_to_equip_utility, Vocab.press_a_lc));//4
				break;
			case 5:
				help_window.set_text(string.Format(Vocab.help_to_equip_ring, Vocab.press_a_lc));//5
				break;
			case 6:
				help_window.set_text(string.Format(Vocab.help_to_equip_armor, Vocab.press_a_lc));//6
				break;
			case 7:
				help_window.set_text(string.Format(Vocab.help_to_equip_accessory, Vocab.press_a_lc));//7
				break;
			}

            //Print Description Of Selection
            help_window.time = filter_window.selected_time;

            update_return_scene();
			filter_window.Update();
            // Accept moves focus to the list with the cursor on its first entry.
            if (Globals.Input.click(Command.ACCEPT))
            {
				Globals.Sound.play_decision();
                item_window.active = true;
                filter_window.active = false;
                item_window.index = 0;
                item_window.changed = true;
			}
			// A category change rebuilds the list and clears the cursor. If it arrives in the same
			// frame as Accept, the index set to 0 above ends up as -1.
			if (filter_window.changed)
			{
				setupItemWindow(filter_window.index);
				filter_window.changed = false;
				item_window.index = -1;
			}
		}
        
		private void setupItemWindow(int p)
		{
			item_window.itemType = p;
			item_window.refresh();
		}
        
		public void update_item_selection()
        {
			if (item_window.active)
			{
				if (Globals.Input.generic_back())
				{
					backToFilter();
				}
				else if (item_window.item != null)
				{
					// The branch depends on the entry's runtime type: usable items go to
					// determine_item, and weapons or armor open the equip picker.
					if (item_window.item is global::RPG.Item)
					{
						if (Globals.Input.click(Command.ACCEPT))
						{
							this.item = (global::RPG.Item)item_window.item;
							if (this.item != null)
							    Globals.game_party.last_item_id = item.id;
							if (Globals.game_party.item_can_use(item))
							{
								Globals.Sound.play_decision();
								determine_item();
							}
							else
							{
								Globals.Sound.play_buzzer();
							}
						}
					}
					else if (item_window.item is global::RPG.Weapon || item_window.item is global::RPG.Armor)
					{
						if (Globals.Input.click(Command.ACCEPT))
						{
							// An even list index opens the picker on the right side, so it does
							// not cover the entry. The list stays active if no actor can take the
							// item.
							if (show_multiequip_window(item_window.index % 2 == 0))
							    item_window.active = false;
						}
					}
				}
			}
			else
			{
				if (multiequip_window.visible)
				{
					multiequip_window.Update();
					// Selecting the actor who already wears the item, as given by equippingActor,
					// switches the picker into unequip mode.
					if (multiequip_window.selected_actor.index == item_window.equippingActor)
					    multiequip_window.unequipping = true;
					else
					    multiequip_window.unequipping = false;
					if (Globals.Input.click(Command.ACCEPT))
					{
						Game_Actor s = multiequip_window.selected_actor;
						Globals.Sound.play_equip();
						int index = item_window.equippingActor;
						// Armor goes into slot kind + 1 and weapons into slot 0, so armor of kind
						// 2 lands in slot 3. An equippingActor of -1 means nobody wears the item,
						// so it is just equipped.
						if (index == -1)
						{
							if (item_window.item is global::RPG.Armor)
							    s.change_equip(item_window.item.kind + 1, item_window.item);
							else
							    s.change_equip(0, item_window.item);
						}
						else
						{
							Game_Actor o = Globals.game_party.actor(index);
							// Picking the wearer takes the item off. Picking someone else first
							// clears the wearer's slot and then equips the new actor.
							if (s == o)
							{
							    if (item_window.item is global::RPG.Armor)
								    s.change_equip(item_window.item.kind + 1, null);
								else
								    s.change_equip(0, null);
							}
							else if (item_window.item is global::RPG.Armor)
							{
								o.change_equip(item_window.item.kind + 1, null);
								s.change_equip(item_window.item.kind + 1, item_window.item);
							}
							else
							{
								o.change_equip(0, null);
								s.change_equip(0, item_window.item);
							}
						}

						// The list is refreshed so that equipped markers and counts reflect the
						// change.
						item_window.refresh();
						hide_multiequip_window();
					}
                    if (Globals.Input.generic_back())
                    {
                        Globals.Sound.play_cancel();
                        hide_multiequip_window();
                        item_window.active = true;
                    }
				}
			}
		}

		private void backToFilter()
		{
			Globals.Sound.play_cancel();
			item_window.index = -1;
			item_window.active = false;
			filter_window.active = true;
		}

		public void determine_item()
		{
			// Items for allies open the target window. Any other item is used right away, without
			// a target.
			if (this.item.for_friend)
			{
				show_target_window(item_window.index % 2 == 0);
				if (this.item.for_all)
				{
					// Index 99 appears to mark the whole party as selected.
					target_window.index = 99;
				}
				else
				{
					// The remembered target is reused only while it is still within range of the
					// list; otherwise the cursor starts at 0.
					if (Globals.game_party.last_target_index < target_window.item_max)
					{
						target_window.index = Globals.game_party.last_target_index;
					}
					else
					{
						target_window.index = 0;
					}
				}
			}
			else
			{
				use_item_nontarget();
			    Globals.game_party.stats.skills_used_map++;
			}
		}

		public void update_target_selection()
        {
			// Backing out, or running out of the item while the window is open, closes the target
			// window. Gauge previews are reset first so no pending change stays on screen.
			if (Globals.Input.generic_back() || (Globals.game_party.item_number(item) == 0))
			{
				Globals.Sound.play_cancel();
				if (Globals.game_party.item_number(item) == 0)
					item_window.refresh();
				restore_gauges(Globals.game_party.members());
				hide_target_window();
				return;
			}

			if (Globals.Input.click(Command.ACCEPT))
			{
				if (!Globals.game_party.item_can_use(item))
				{
					Globals.Sound.play_buzzer();
				}
				else
				{
					determine_target();
				}
				return;
			}

			// With no input this frame, the selected item's effect is previewed on the current
			// target or targets.
			show_effect_target();
		}

        public void show_effect_target()
        {
			List<Game_Battler> members = Globals.game_party.members();
			// Gauges are cleared before the changes are added, so the previews do not build up
			// across frames.
			restore_gauges(members);
			this.targets.Clear();
			if (this.item.for_all)
			{
				this.targets = members;
			}
			else
			{
				this.targets.Add(members[target_window.index]);
			}
			foreach (Game_Battler target in this.targets)
			{
                if (this.item.damage_to_mp)
                    target.mp_change += item.base_damage;
                else
				    target.hp_change += item.base_damage;
				// Recovery is a flat amount plus a percentage of the maximum. For example,
				// hp_recovery 50 with hp_recovery_rate 10 on maxhp 300 gives 50 + 30 = 80, on top
				// of any base_damage.
				target.mp_change += item.mp_recovery + (int)((item.mp_recovery_rate / 100f) * target.maxmp);
				target.hp_change += item.hp_recovery + (int)((item.hp_recovery_rate / 100f) * target.maxhp);
				target.fix_changes();
			}

        }

		public void determine_target()
        {
			// The item is consumed only if at least one target was not skipped by item_effect. If
			// every target was skipped, the buzzer plays and nothing is used.
			bool used = false;
			if (this.item.for_all)
			{
				foreach (Game_Actor target in Globals.game_party.members())
				{
					target.item_effect(target, item);
					if (!target.skipped)
					    used = true;
				}
			}
			else
			{
				// The index is saved so that determine_item can put the cursor here the next time.
				Globals.game_party.last_target_index = target_window.index;
				Game_Actor target = (Game_Actor)Globals.game_party.members()[target_window.index];
				target.item_effect(target, item);
				if (!target.skipped)
				    used = true;
			}
			if (used)
			{
				use_item_nontarget();
			    Globals.game_party.stats.items_used_map++;
			}
			else
			{
				Globals.Sound.play_buzzer();
			}
        }

		public void show_target_window(bool right)
		{
			item_window.active = false;
			int width = 544;
			// On the right side, X is 544 minus the window's width; on the left side it is 0. In
			// both cases the help window's X offset is added.
			target_window.rectangle.X = (right ? width - target_window.rectangle.Width : 0) + help_window.rectangle.X;
			target_window.visible = true;
			target_window.active = true;
		}
        
		public void hide_target_window()
        {
			item_window.active = true;
			target_window.visible = false;
			target_window.active = false;
            viewport = new Rectangle(0, 0, 544, 416);
        }

		public bool show_multiequip_window(bool right)
		{
			int width = 544;
			multiequip_window.rectangle.X = (right ? width - multiequip_window.rectangle.Width : 0) + help_window.rectangle.X;
			multiequip_window.item = item_window.item;
			// One slot is made per party actor. Each slot holds a clone, so the preview never
			// changes the real actors.
			Game_Actor[] actors = new Game_Actor[Globals.game_party.actors.Count];
			bool any_valid = false;
			for (int i=0; i<Globals.game_party.actors.Count; i++)
			{
				actors[i] = ((Game_Actor)Globals.game_party.members()[i]).clone();
				// The current wearer gets a clone with the item removed, any actor who can equip
				// it gets a clone wearing it, and every other actor gets null.
				if (item_window.equippingActor == i && item_window.item is global::RPG.Weapon)
				{
					actors[i].change_equip(0, null, true);
					any_valid = true;
				}
				else  if (item_window.equippingActor == i && item_window.item is global::RPG.Armor)
				{
					actors[i].change_equip(item_window.item.kind + 1, null, true);
					any_valid = true;
				}
				else if (actors[i].equippable(item_window.item))
				{
					actors[i].change_equip(item_window.item, true);
					any_valid = true;
				}
				else
				{
					actors[i] = null;
				}
			}
			
			// If no actor can wear or remove the item, the picker stays closed, and the caller
			// keeps the list active because false is returned.
			if (!any_valid)
			{
				Globals.Sound.play_buzzer();
				return false;
			}
			
			multiequip_window.set_new_parameters(actors);
			multiequip_window.visible = true;
			multiequip_window.active = true;
			// Existing comment aside, this runs after set_new_parameters so that the window's
			// cursor fits the new actor list.
			multiequip_window.Update(); //Fix List Indexing
			return true;
		}
        
		public void hide_multiequip_window()
        {
			multiequip_window.visible = false;
			multiequip_window.active = false;
            viewport = new Rectangle(0, 0, 544, 416);

			// Both the confirm path and the back path in update_item_selection rely on this line
			// to give focus back to the list.
			item_window.active = true;
        }

        public void use_item_nontarget()
        {
			Globals.Sound.play_use_item();
			Globals.game_party.consume_item(item);
            // The target window is refreshed so that the counts and stats shown match the state
            // after consumption.
            target_window.refresh();
            // A party that is all dead leads to game over, which takes priority over the item's
            // common event.
            if (Globals.game_party.all_dead)
			{
				Globals.clear_stack();
				Globals.scene_stack_push(new Scene_Gameover());
            }
			else if (item.common_event_id > 0)
			{
				Globals.game_temp.common_event_id = item.common_event_id;
				// Scenes are popped until the map is on top, so the map can run the queued common
				// event.
				while (!(Globals.scene is Scene_Map))
				{
					Globals.scene_stack_pop_last();
				}
			}
		}

        public override void perform_transition()
        {
            base.perform_transition();
        }

		public override void post_start()
		{
		}

		public override void pre_terminate()
		{
		}
    }
}
