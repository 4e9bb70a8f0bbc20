/*
 * Runs the in-menu skill screen, where the player either casts party-targeting skills or equips
 * skills on party members. A filter list at the top picks the mode: entry 0 is casting, and each
 * later entry is one actor's equip view. Update sends input to whichever window is active: filter,
 * then skill list, then either a target picker for casting or an equip preview for equipping. The
 * shared fields skill and actor carry the chosen skill and its user from selection through
 * preview, target choice and payment. Leaving the screen pops it off the scene stack after its
 * transition out.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using RPG;

namespace ProjectOne
{
	class Scene_Skill : Scene_Base
	{
		/// <summary>
		/// Reports a menu-sized screen, so the hard-coded 544x416 layout below is in that
		/// coordinate space.
		/// </summary>
		override public Screen_Type screen_type { get { return Screen_Type.MenuScreen; } }
		private Game_Party party;
		private List<Game_Actor> actors;

		private Window_Base pp_window;

		Rectangle viewport;
		Window_Help help_window;
		Window_MenuStatusSmall target_window;
		Window_MultiEquipSkill multiequip_window;
		Window_MultiSkill skill_window;
		Window_Command filter_window;

		Skill skill;
		Game_Actor actor;
		/// <summary>
		/// Records which side the last overlay (target or multi-equip) opened on; post_draw reads
		/// it to decide whether to draw the points panel.
		/// </summary>
		bool right;

		/// <summary>
		/// Reused every frame by show_effect_target to list the battlers whose gauges preview the
		/// skill's effect.
		/// </summary>
		List<Game_Battler> targets = new List<Game_Battler>();

		override public Scene_Type scene_type { get { return Scene_Type.Menu; } }

		public Scene_Skill() : base()
		{
			initialize();
		}

		public void initialize()
		{
			initialize(0);
		}


		public void initialize(int equip_index)
		{
			party = Globals.game_party;

			actors = new List<Game_Actor>();
			for (int a = 0; a < party.actors.Count; a++)
				actors.Add(party.actor(a));
			start();
		}

		/// <summary>
		/// Filter entry 0 is the casting mode; every other entry is an actor's equip view.
		/// </summary>
		bool isCasting { get { return filter_window.index == 0; } }

		public override void start()
		{
			viewport = new Rectangle(0, 0, 544, 416);

			help_window = new Window_Help();

			// One slot more than the party size: slot 0 holds the cast label, and slot k holds
			// actor k-1's name.
			var new_array = new string[Globals.game_party.actors.Count + 1];
			new_array[0] = Vocab.cast;
			for (int i = 0; i < new_array.Length - 1; i++)
				new_array[i + 1] = actors[i].loc_name;
			filter_window = new Window_Command(416, new_array, actors.Count + 1, 1, 0, 1);
			filter_window.setXY(0, help_window.rectangle.Bottom);
			filter_window.active = true;

			// Fills the space to the right of the filter list, at the same height, so the two
			// share the row under the help window.
			pp_window = new Window_Base(new Rectangle(0, 0,
				544 - filter_window.rectangle.Width, filter_window.rectangle.Height));
			pp_window.setXY(filter_window.rectangle.Right, filter_window.rectangle.Top);

			skill_window = new Window_MultiSkill(0, 112, 544, 304, -1);
			skill_window.help_window = help_window;
			// Index -1 means nothing is highlighted until the player confirms a filter entry.
			skill_window.index = -1;
			skill_window.active = false;

			multiequip_window = new Window_MultiEquipSkill(0, 0);
			multiequip_window.z = 110;
			multiequip_window.opacity = byte.MaxValue;
			multiequip_window.back_opacity = 230;
			// Updated once while hidden so its size is known before show_multiequip_window uses
			// rectangle.Width to place it.
			multiequip_window.Update();
			multiequip_window.visible = false;

			target_window = new Window_MenuStatusSmall(0, 0);
			target_window.opacity = byte.MaxValue;
			target_window.back_opacity = 230;
			target_window.visible = false;
			target_window.z = 110;

			help_window.transitionBehav = TransitionBehaviour.top;
			pp_window.transitionBehav = TransitionBehaviour.right;
			filter_window.transitionBehav = TransitionBehaviour.left;
			skill_window.transitionBehav = TransitionBehaviour.bottom;
			// The transition behaviours must be set before base.start(), since that call begins
			// the transition in.
			base.start();

			skill_window.Update();
		}

		#region Multiequip

		public void show_multiequip_window(bool right)
		{
			this.right = right;

			int offset = 544 - multiequip_window.rectangle.Width;
			// Puts the window flush right when right is true. For example, with a width of 272 it
			// goes at x = 272 plus the help window's X; otherwise it goes at the left edge.
			multiequip_window.setXY((right ? offset : 0) + help_window.rectangle.X, multiequip_window.rectangle.Y);
			multiequip_window.skill = this.skill_window.skill;

			//setup the array of actors
			Game_Actor[] new_actors = new Game_Actor[Globals.game_party.actors.Count];
			for (int i = 0; i < new_actors.Length; i++)
			{
				//clone the actor
				new_actors[i] = (Globals.game_party.members()[i] as Game_Actor).clone();
				//try to equip the skill on the actor
				if (new_actors[i].skill_learn(skill_window.skill.id))
					new_actors[i].unequip_skill(skill_window.skill.id);
				else if (new_actors[i].skill_can_learn(skill_window.skill))
					new_actors[i].learn_skill(skill_window.skill.id);
				else new_actors[i] = null;
			}

			//update the multi_equip window
			multiequip_window.set_new_parameters(new_actors, skill_window.skill);

			multiequip_window.visible = true;
			multiequip_window.active = true;
			multiequip_window.Update();
		}

		public void hide_multiequip_window()
		{
			multiequip_window.visible = false;
			multiequip_window.active = false;
			// Returns focus to the skill list; it does not change the filter window.
			viewport = new Rectangle(0, 0, 544, 416);
			skill_window.active = true;
		}

		#endregion Multiequip
		public override void terminate()
		{
			help_window.Dispose();
			filter_window.Dispose();
			skill_window.Dispose();
			target_window.Dispose();
			multiequip_window.Dispose();
			pp_window.Dispose();
			base.terminate();
		}

		/// <summary>
		/// The cancel sound and alpha fade run only when returnToMap is set. The scene is popped
		/// after the transition out either way.
		/// </summary>
		protected override void returnScene()
		{
			if (returnToMap)
			{
				Globals.Sound.play_cancel();
				startA = backColor.A;
				targetA = 0;
			}

			onTransitionOutFinished = Globals.scene_stack_pop_last;
			StartTransitionOut();
		}

		public override void Update()
		{
			base.Update();
			// The points panel keeps updating during transitions. All input handling below waits
			// until the transition ends.
			pp_window.Update();
			if (!transitioning)
			{
				help_window.Update();
				if (skill_window.active)
				{
					skill_window.Update();
				}
				// Only one branch handles input each frame: the filter, then the target picker,
				// then the skill list or multi-equip window.
				if (filter_window.active)
					update_filter_window();
				else if (target_window.active)
				{
					target_window.Update();
					update_target_selection();
				}
				else if (skill_window.active || multiequip_window.active)
				{
					update_skill_selection();
				}
			}
		}

		#region update functions

		void update_filter_window()
		{
			if (filter_window.index == 0)
				help_window.set_text(string.Format(Vocab.help_to_use_a_healing, Vocab.press_a_lc)); //"Press A to use healing Powers."
			else
				help_window.set_text(string.Format(Vocab.help_to_equip_a_power, Vocab.press_a_lc)); //"Press A to equip Powers."
			help_window.time = filter_window.selected_time;

			// Back input is checked before the filter moves, so cancelling here leaves the scene.
			update_return_scene();
			filter_window.Update();
			if (Globals.Input.click(Command.ACCEPT))
			{
				Globals.Sound.play_decision();
				skill_window.active = true;
				filter_window.active = false;
				skill_window.index = 0;
				skill_window.changed = true;
			}
			// Changing filter entry rebuilds the list for that entry and clears the highlight, so
			// the player must confirm again to enter it.
			if (filter_window.changed)
			{
				setupSkillWindow(filter_window.index);
				filter_window.changed = false;
				skill_window.index = -1;
			}
		}

		void setupSkillWindow(int p)
		{
			// Converts the filter entry to the list's actor filter. Entry 0 (cast) gives -1, the
			// same value the list was built with; entry 1 gives actor 0.
			skill_window.actorFilter = p - 1;
			skill_window.refresh();
			skill_window.top_row = 0;
		}

		public void update_skill_selection()
		{
			if (skill_window.active)
			{
				if (Globals.Input.generic_back())
				{
					backToFilter();
				}
				else
				{
					if (skill_window.skill != null)
					{
						if (filter_window.index == 0)
						{
							if (Globals.Input.click(Command.ACCEPT))
							{
								skill = skill_window.skill;

								// The user is remembered as last_skill_id even when the usability
								// check below fails.
								actor = skill_window.user;
								if (skill != null)
									actor.last_skill_id = skill.id;
								if (skill_window.user.skill_can_use_menu(skill))
								{
									Globals.Sound.play_decision();
									determine_skill(actor);
								}
								else
								{
									Globals.Sound.play_buzzer();
								}
							}
							else return;
						}
						else
						{
							if (Globals.Input.click(Command.ACCEPT))
							{
								// Even list indices open the overlay on the right, odd ones on the
								// left. With two columns, this keeps the highlighted entry
								// uncovered. Index 4 opens it on the right, index 3 on the left.
								show_multiequip_window(skill_window.index % 2 == 0);
								skill_window.active = false;
							}
							else return;
						}
					}
				}
			}
			else if (this.multiequip_window.visible)
			{
				multiequip_window.Update();
				if (Globals.Input.click(Command.ACCEPT))
				{
					skill = skill_window.skill;
					Game_Actor actor = skill_window.user;
					// With no current equipper, the user equips the skill if their cp is at least
					// its pp, moving it out of the skill inventory. If the user already equips it,
					// the skill is unequipped and returned to the inventory. Any other case
					// buzzes.
					if (skill_window.equipper == null && actor.cp >= skill.pp)
					{
						actor.skillInventory_id.Remove(skill.id);
						actor.learn_skill(skill.id);
						Globals.Sound.play_equip();
					}
					else if (skill_window.equipper == actor)
					{
						actor.unequip_skill(skill.id);
						actor.skillInventory_id.Add(skill.id);
						Globals.Sound.play_equip();
					}
					else
						Globals.Sound.play_buzzer();
					skill_window.refresh();
					hide_multiequip_window();
				}
				if (Globals.Input.generic_back())
				{
					Globals.Sound.play_cancel();
					hide_multiequip_window();
					skill_window.active = true;
				}
			}
		}


		void backToFilter()
		{
			Globals.Sound.play_cancel();
			skill_window.index = -1;
			skill_window.Update();
			skill_window.active = false;
			filter_window.active = true;
		}

		#endregion

		#region skill functions

		public void determine_skill(Game_Actor actor)
		{
			// Skills for friends open the target picker first. Any other skill is used at once,
			// with no target.
			if (skill.for_friend)
			{
				show_target_window(skill_window.index % 2 == 0);
				if (skill.for_all)
				{
					// Uses the sentinel indexes 99 (whole party) and 100 + actor index (self).
					// determine_target takes 100 off again: an actor at index 2 becomes 102, then
					// member 2.
					target_window.index = 99;
				}
				else if (skill.for_user)
				{
					target_window.index = actor.index + 100;
				}
				else
				{
					// Falls back to 0 when the remembered target index is past the end of the
					// current list.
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
				use_skill_nontarget();
				Globals.game_party.stats.skills_used_map = Globals.game_party.stats.skills_used_map + 1;
			}
		}


		public void update_target_selection()
		{
			if (Globals.Input.generic_back())
			{
				Globals.Sound.play_cancel();
				hide_target_window();
				// Cancelling puts the gauges back, undoing the preview that show_effect_target
				// drew.
				Scene_Base.restore_gauges(Globals.game_party.members());
			}
			else if (Globals.Input.click(Command.ACCEPT))
			{
				if (!actor.skill_can_use_menu(skill))
				{
					Globals.Sound.play_buzzer();
				}
				else
				{
					determine_target();
				}
			}
			else
			{
				// While no button is pressed, the previewed effect is redrawn every frame for the
				// current target.
				show_effect_target();
			}
		}

		public void determine_target()
		{
			bool success = false;
			if (skill.for_all)
			{
				// Each target gets both effect parts. Success needs at least one target that was
				// not skipped; only then is the MP cost paid and the map usage count increased.
				foreach (Game_Actor member in Globals.game_party.members())
				{
					member.skill_effect_part1(actor, skill);
					member.skill_effect_part2(actor, skill);
					if (!member.skipped)
						success = true;
				}
			}
			else if (skill.for_user)
			{
				Game_Actor actor = (Game_Actor)Globals.game_party.members()[target_window.index - 100];
				actor.skill_effect_part1(this.actor, skill);
				actor.skill_effect_part2(this.actor, skill);
				if (!actor.skipped) success = true;
			}
			else
			{
				// Remembered so the next single-target cast starts on the same member.
				Globals.game_party.last_target_index = target_window.index;
				Game_Actor actor = (Game_Actor)Globals.game_party.members()[target_window.index];
				actor.skill_effect_part1(this.actor, skill);
				actor.skill_effect_part2(this.actor, skill);
				if (!actor.skipped) success = true;
			}

			if (success)
			{
				use_skill_nontarget();
				Globals.game_party.stats.skills_used_map = Globals.game_party.stats.skills_used_map + 1;
			}
			else
			{
				Globals.Sound.play_buzzer();
			}
		}

		public void show_effect_target()
		{
			List<Game_Battler> party = Globals.game_party.members();
			Scene_Base.restore_gauges(party);
			targets.Clear();

			// Formula: |base + sign(base) * int(weighted stats / 100)|. For example, base -200,
			// mdmg 50, spi_f 200 and other factors 0 give -200 - 100 = -300, so 300 points. This
			// value is added to each target's HP, or to MP for damage_to_mp skills.
			int effect_pts = Math.Abs(skill.base_damage + Math.Sign(skill.base_damage) *
				(int)((actor.mdmg * skill.spi_f + actor.dmg * skill.atk_f + actor.def * skill.def_f + actor.agi * skill.agi_f) / 100f));
			if (skill.for_all)
				targets = party;
			else if (skill.for_user)
				targets.Add(actor);
			else targets.Add(party[target_window.index]);
			foreach (Game_Battler battler in targets)
			{
				if (skill.damage_to_mp) battler.mp_change += effect_pts;
				else battler.hp_change += effect_pts;
				battler.fix_changes();
			}

			// Previews the caster's MP drop next to the targets' gains.
			actor.mp_change -= skill.mp_cost;
			actor.fix_changes();
		}

		#endregion


		#region target functions

		public void show_target_window(bool right)
		{
			this.right = right;
			skill_window.active = false;
			int offset = 544 - target_window.rectangle.Width;
			target_window.setXY((right ? offset : 0) + help_window.rectangle.X, target_window.rectangle.Y);
			target_window.visible = true;
			target_window.active = true;
			if (right)
				new Rectangle(skill_window.rectangle.X, skill_window.rectangle.Y,
					skill_window.rectangle.Width - multiequip_window.rectangle.Width, skill_window.rectangle.Height);
			else
				new Rectangle(multiequip_window.rectangle.Right, skill_window.rectangle.Y,
					skill_window.rectangle.Width - multiequip_window.rectangle.Width, skill_window.rectangle.Height);
		}

		public void hide_target_window()
		{
			skill_window.active = true;
			target_window.visible = false;
			target_window.active = false;
			viewport = new Rectangle(0, 0, 544, 416);
			viewport.X = 0;
		}

		#endregion

		public void use_skill_nontarget()
		{
			Globals.Sound.play_use_skill();
			// The cost comes from calc_mp_cost, which can differ from the raw mp_cost shown in the
			// preview.
			int mpCost = actor.calc_mp_cost(skill);
			actor.stats.mp_spent += mpCost;
			actor.mp -= mpCost;
			skill_window.refresh();
			target_window.refresh();
			// Game over replaces the whole scene stack and returns early, so any common event is
			// skipped.
			if (Globals.game_party.all_dead)
			{
				Globals.clear_stack();
				Globals.scene_stack_push(new Scene_Gameover());
				return;
			}
			if (skill.common_event_id > 0)
			{
				Globals.game_temp.common_event_id = skill.common_event_id;
				// Iterate through the Scene stack until we get to the map
				while (!(Globals.scene is Scene_Map))
				{
					Globals.scene_stack_pop_last();
				}
			}
		}

		override public void post_draw()
		{
			base.post_draw();
			// The points panel is drawn unless an overlay is open on the right. A right-side
			// overlay would cover the panel, which sits at the top right.
			if (right == false || (multiequip_window.visible == false && target_window.visible == false))
			{
				Globals.SpriteBatchBegin("Scene_Skill.post_draw", DrawContext.Menu, SpriteSortMode.Deferred);
				if (filter_window.index > 0)
				{
					// In an actor's equip view the panel shows that actor's cp; in cast mode it
					// shows the highlighted skill user's MP.
					pp_window.draw_actor_cp(Globals.game_party.actor(filter_window.index - 1), 12, 12, 96);
				}
				else if (this.skill_window.index >= 0 && this.skill_window.skill != null)
				{
					pp_window.draw_actor_mp(skill_window.user, 12, 12, 96);
				}
				Globals.SpriteBatch.End();
			}
		}

		public override void perform_transition()
		{
			base.perform_transition();
		}
	}
}
