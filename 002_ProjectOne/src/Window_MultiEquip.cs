/*
 * Compares the stats of several party members before and after equipping or removing `item`, with
 * a label column followed by one column per affected actor. set_new_parameters must be called
 * first with preview actors indexed by party slot. It builds `users` (the members with a preview)
 * and `data` (every member's current equipment), which Draw, item_rect and selected_actor all
 * read. Each column shows the actor, their equipment icons and parameters 4 to 11; the selected
 * column shows the new values.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using RPG;

namespace ProjectOne
{
	class Window_MultiEquip : Window_Selectable
	{
		public RPG.BaseItem item;
		public bool unequipping;
		/// <summary>
		/// Party members captured in party order when the window is built.
		/// </summary>
		Game_Actor[] actors = new Game_Actor[4];
		Game_Actor[] new_actors = new Game_Actor[4];
		List<RPG.BaseItem[]> data;
		public List<Game_Actor> users;
		public Game_Actor selected_actor
		{
			// index must lie within users, so set_new_parameters has to have run.
			get { return users[index]; }
		}
		public Window_MultiEquip(int x, int y)
		{
			users = new List<Game_Actor>();
			base.initialize(new Rectangle(x, y, 272, 416));
			actors = new Game_Actor[Globals.game_party.actors.Count];
			for (int i = 0; i < Globals.game_party.actors.Count; i++)
				actors[i] = (Game_Actor)Globals.game_party.members()[i];

			item = null;
			index = 0;
		}

		public override void Update()
		{
			base.Update();
			if (changed)
			{
				this.changed = false;
			}
		}

		public override void Draw()
		{
			if (!visible)
			{
				return;
			}
			base.Draw();
			if (item != null) {
				this.fontColor = this.normal_color;
				int x = WLH / 2;
				int y = WLH;
				// In Draw, `y` is passed as the callee's x (horizontal) and `x` as its y
				// (vertical).
				int char_height = this.draw_actor_equip(-1, y, x) + Window_Base.WLH * 2 - 4;
				this.draw_actor_parameter_change(-1, y, x + char_height);

				//DRAW NEW PARAMETERS#
				int dist = (rectangle.Width - 2 * WLH) / (users.Count + 1);
				int counter = 1;
				foreach (Game_Actor actor in users) {
					char_height = this.draw_actor_equip(actor.index, y + counter * dist + WLH, x) + Window_Base.WLH * 2 - 4;
					this.draw_actor_parameter_change(actor.index, (y + counter * dist + WLH), x + char_height);
					counter++;
				}

				// Red for removing and green for equipping.
				if (unequipping)
					this.fontColor = Color.Red;
				else 
					this.fontColor = Color.Green;

				this.draw_text_now(0, rectangle.Height-WLH/2*3, rectangle.Width, WLH, String.Format(unequipping ? Vocab.to_unequip : Vocab.to_equip," ",Vocab.press_a),1);
				this.fontColor = this.normal_color;
			}
		}
		public override Rectangle item_rect(int index)
		{

			Rectangle rect = default(Rectangle);
			// With a single user the cursor covers the whole window less 12-pixel margins.
			if (index < 0 || users.Count == 1) {
				rect.Width = rectangle.Width - 24;
				rect.Height = rectangle.Height-24;
				rect.X = 12;
				rect.Y = 12;
			} else {
				int dist = (rectangle.Width - 2 * WLH) / (users.Count + 1);
				rect.X = (index + 1) * dist + 42;
				rect.Y = WLH / 2 - 4;
				rect.Width = dist;
				rect.Height = rectangle.Height-2*WLH+4;
			}

			return rect;
		}

		/// <summary>
		/// With -1, draws the slot labels from two rows down and highlights in power_up_color the
		/// slot that `item` fits. Otherwise draws the actor's sprite and one icon per equipment
		/// slot from `data`. Returns the y of the last row drawn.
		/// </summary>
		public int draw_actor_equip(int actor_index, int x, int y)
		{
			if (actor_index == -1) {
				this.fontColor = this.system_color;
				y += 2 * Window_Base.WLH;
				this.fontColor = (this.item is RPG.Weapon) ? this.power_up_color : this.system_color;
                draw_text_now(x, y, 64, WLH, Vocab.weapon);
                y += Window_Base.WLH;
                this.fontColor = (this.item is RPG.Armor && this.item.kind == 0) ? this.power_up_color : this.system_color;
                draw_text_now(x, y, 64, WLH, Vocab.armor1);
                y += Window_Base.WLH;
                this.fontColor = (this.item is RPG.Armor && this.item.kind == 1) ? this.power_up_color : this.system_color;
                draw_text_now(x, y, 64, WLH, Vocab.armor2);
                y += Window_Base.WLH;
                this.fontColor = (this.item is RPG.Armor && this.item.kind == 2) ? this.power_up_color : this.system_color;
                draw_text_now(x, y, 64, WLH, Vocab.armor3);
                y += Window_Base.WLH;
                this.fontColor = (this.item is RPG.Armor && this.item.kind == 3) ? this.power_up_color : this.system_color;
                draw_text_now(x, y, 64, WLH, Vocab.armor4);
            } else {
				//The actor image
				draw_actor_character(Globals.game_party.actor(actor_index), x, y);
				y += 2*WLH;
				//Setup icons for each slot
				for (int i = 0; i < data[actor_index].Length; i++) {
					if (data[actor_index][i] != null)
						this.draw_icon(data[actor_index][i].icon_index, x + (8), y);
					y += Window_Base.WLH;
				}
				y -= Window_Base.WLH;
			}
			return y;
		}

		//DO NOT TRY TO DRAW STATUS
		public int draw_actor_parameter_change(int index, int x, int y)
		{
			// Starts at -1, so the first of the eight parameters is drawn one row above y.
			int parameter = -1;

			if (index == -1)
			{
				this.fontColor = this.normal_color;
				for (var i = 4; i < 12; i++)
				{
					this.draw_parameter(x, y + Window_Base.WLH * parameter, i, -1);
					parameter++;
				}
			}
			else
			{
				this.fontColor = this.normal_color;
				// Party members without a preview get no values.
				if (new_actors[index] == null)
					return y;

				for (int i = 4; i < 12; i++)
				{
					this.draw_parameter(x, y + Window_Base.WLH * parameter, i, index);
					parameter++;
				}
			}
			// After the loop parameter is 7, so this returns y + 6 * WLH, the last row drawn.
			return Window_Base.WLH * (parameter-1) + y;
		}

		public RPG.Weapon weaker_weapon(Game_Actor actor)
		{
			return actor.weapons[0];
		}

		//***WHENEVER NEW ACTORS IS CHANGED THIS MUST BE CALLED TO UPDATE ORDER THAT SHOULD BE
		public void set_new_parameters(Game_Actor[] temp_actors)
		{
			// Entry i pairs with party slot i; a null entry leaves that member out of `users`.
			new_actors = temp_actors;
			data = new List<RPG.BaseItem[]>();
			users = new List<Game_Actor>();

			for (int i = 0; i < new_actors.Length; i++)
			{
				if (new_actors[i] != null)
					users.Add(actors[i]);
				data.Add(actors[i].equips.ToArray());
			}
			// At least one column, so the layout works even when nobody is affected.
			this.column_max = Math.Max(1, users.Count);
			this.item_max = users.Count;
			this.index = 0;
		}

		public Color new_parameter_color(int old_value, int new_value)
		{
			if (new_value > old_value)
				return this.power_up_color;
			else if (new_value == old_value)
				return this.normal_color;
			else
				return this.power_down_color;
		}

		//The extreme counterpart, old_parameter
		public void draw_parameter(int x, int y, int type, int actor_index)
		{
			// Stays -1 when the member has no preview.
			int new_value = -1;

			if (actor_index == -1) {
                fontColor = this.system_color;
                String text = Vocab.GetCharName(type);
                draw_text_now(x, y, 80, WLH, text);
			}
			else if (actor_index == users[index].index) {
				int old_value = actors[actor_index].GetChar(type);
				if (new_actors[actor_index] != null)
					new_value = new_actors[actor_index].GetChar(type);

				fontColor = this.normal_color;
				//if one actor
				if (users.Count == 1) {
					draw_text_now(x, y, 30, WLH, old_value.ToString(), 2);
					if (new_value != old_value) {
						fontColor = this.system_color;
						draw_text_now(x + 32, y, 20, WLH, ">", 1);
						fontColor = new_parameter_color(old_value, new_value);
						draw_text_now(x + 52, y, 30, WLH, new_value.ToString(), 2);
					}
				}
				else {
					fontColor = new_parameter_color(old_value, new_value);
					draw_text_now(x, y, 30, WLH, new_value.ToString(), 2);
				}
			}else{
				int old_value = actors[actor_index].GetChar(type);
				draw_text_now(x, y, 30, WLH, old_value.ToString(), 2);
			}
		}
	}
}
