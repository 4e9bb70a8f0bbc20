/*
 * Runs a shop scene for buying skills, with shop goods also able to be items, weapons or armor.
 * Each entry in the shop's goods list first raises the party's unlock counter for its kind. The
 * scene then moves between three modes, chosen each frame by which window is active: a command
 * bar, a buy list with a status preview, and a purchase confirmation. update_buy_selection stores
 * the chosen item and price in fields that decide_confirm_input later uses to charge the party and
 * give the skill to the members.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using RPG;

namespace ProjectOne
{
    class Scene_ShopSkill : Scene_Base
    {
        private Window_Help help_window;
        private Window_Gold gold_window;
        private Window_Base dummy_window;
        private Window_ShopBuy buy_window;
        private Window_ShopConfirm confirm_window;
        private Window_SkillShopStatus status_window;
        private Window_Command command_window;
        /// <summary>
        /// Set when a purchase is picked in the buy list and read when it is confirmed, so it stays
        /// valid while the confirmation window is open.
        /// </summary>
        private RPG.BaseItem item;
        /// <summary>
        /// Price read for the picked item by its exact runtime type, so a subclass of Armor, Item
        /// or Weapon falls through to the Skill cast.
        /// </summary>
        private int price;
        public override Screen_Type screen_type { get { return Screen_Type.MenuScreen; } }
        public override Scene_Type scene_type { get { return Scene_Type.Shop; } }
        private int old_index = -1;

        public Scene_ShopSkill()
        {
            start();
        }

        public override void start()
        {
            for (int i = 0; i < Globals.game_temp.shop_goods.Count; i++)
            {
                // goods[0] is the kind code (0 item, 1 weapon, 2 armor, 3 skill) and goods[1] a
                // 1-based id, hence the -1 index; any other code is ignored.
                int[] goods = Globals.game_temp.shop_goods[i];
                switch (goods[0])
                {
                    case 0:
                        Globals.game_party.unlocks.items[goods[1] - 1]++;
                        break;
                    case 1:
                        Globals.game_party.unlocks.weapons[goods[1] - 1]++;
                        break;
                    case 2:
                        Globals.game_party.unlocks.armors[goods[1] - 1]++;
                        break;
                    case 3:
                        Globals.game_party.unlocks.skills[goods[1] - 1]++;
                        break;
                }
            }

            create_command_window();
            help_window = new Window_Help();
            gold_window = new Window_Gold(384, 56);
            dummy_window = new Window_Base(new Rectangle(0, 112, 544, 304));
            // The buy list, confirmation and status windows start hidden, so the scene opens in
            // command mode with the dummy window filling the lower area.
            buy_window = new Window_ShopBuy(0, 112);
            buy_window.active = false;
            buy_window.visible = false;
            buy_window.help_window = help_window;
            confirm_window = new Window_ShopConfirm(0, 112);
            confirm_window.active = false;
            confirm_window.visible = false;
            status_window = new Window_SkillShopStatus(304, 112);
            status_window.visible = false;
            help_window.transitionBehav = TransitionBehaviour.top;
            gold_window.transitionBehav = TransitionBehaviour.right;
            command_window.transitionBehav = TransitionBehaviour.left;
            status_window.transitionBehav = TransitionBehaviour.bottom;
            dummy_window.transitionBehav = TransitionBehaviour.bottom;
            buy_window.transitionBehav = TransitionBehaviour.left;
            StartTransitionIn();
        }



        public override void terminate()
        {
            dispose_command_window();
            help_window.Dispose();
            gold_window.Dispose();
            dummy_window.Dispose();
            buy_window.Dispose();
            confirm_window.Dispose();
            status_window.Dispose();
            base.terminate();
        }



        public override void Update()
        {
            base.Update();
            // Input is ignored during the fade in or out, so the player cannot act on a half-shown
            // screen.
            if (!transitioning)
            {
                help_window.Update();
                command_window.Update();
                gold_window.Update();
                dummy_window.Update();
                status_window.Update();

                if (command_window.active)
                {
                    update_command_selection();
                }
                else if (buy_window.active)
                {
                    // The preview is rebuilt only when the buy list reports a change. Changing it
                    // on every frame would clone the party again and again.
                    if (buy_window.changed && buy_window.item != null)
                    {
                        // Up to the first four party members are cloned, and the learnable skill
                        // is applied to the clone, so the status window can compare before and
                        // after without touching the real actors. A member who cannot learn the
                        // skill is passed as null. For example, with six members only slots 0 to 3
                        // are filled.
                        Game_Actor[] actors = new Game_Actor[Math.Min(Globals.game_party.members().Count, 4)];
                        for (int i = 0; i < Math.Min(Globals.game_party.members().Count, 4); i++)
                        {
                            actors[i] = (Globals.game_party.members()[i] as Game_Actor).clone();
                            if (actors[i].skill_can_learn((RPG.Skill)buy_window.item))
                            {
                                actors[i].learn_skill(buy_window.item.id);
                            }
                            else
                            {
                                actors[i] = null;
                            }
                        }
                        status_window.set_new_parameters(actors, (RPG.Skill)buy_window.item);
                        buy_window.changed = false;
                    }
                    old_index = buy_window.index;
                    buy_window.Update();
                    update_buy_selection();
                }
                else if (confirm_window.active)
                {
                    confirm_window.Update();
                    update_confirm_input();
                }
            }
        }



        public void create_command_window()
        {
            string s1 = Vocab.ShopBuy;
            string s2 = Vocab.ShopCancel;
            command_window = new Window_Command(384, new string[] { s1, s2 }, 2, 0, 56);
            command_window.setXY(0, 56);
        }



        public void dispose_command_window() { command_window.Dispose(); }



        public void update_command_selection()
        {
            // Called before the accept check, so leaving through the return input is handled on
            // every frame of command mode.
            update_return_scene();

            if (Globals.Input.click(Command.ACCEPT))
            {
                switch (command_window.index)
                {
                    case 0: //buy
                        Globals.Sound.play_decision();
                        command_window.active = false;
                        dummy_window.visible = false;
                        buy_window.active = true;
                        buy_window.visible = true;
                        buy_window.refresh();
                        status_window.visible = true;
                        break;
                    case 1: //exit
                        Globals.Sound.play_decision();
                        returnScene();
                        break;
                }
            }
            // A cursor move in the command bar marks the buy list as changed, so the preview is
            // rebuilt the next time buy mode runs.
            if (command_window.changed)
            {
                command_window.changed = false;
                buy_window.changed = true;
            }
        }
        protected override void returnScene()
        {
            StartTransitionOut();
            // The fade runs the background alpha from its current value down to 0. The scene
            // switch waits until the transition out has finished.
            startA = backColor.A;
            targetA = 0;
            onTransitionOutFinished = () =>
            {
                returnToBackGroundScene(true);
            };
        }
        public void update_buy_selection()
        {
            // The status window follows the highlighted entry on every frame, apart from the full
            // preview rebuild above.
            status_window.skill = (RPG.Skill)buy_window.item;
            if (Globals.Input.generic_back())
            {
                back_to_command();
            }
            else if (Globals.Input.click(Command.ACCEPT) && buy_window.item != null)
            {
                item = buy_window.item;
                int number = Globals.game_party.item_number(item);
                if (item.GetType() == typeof(Armor))
                    price = ((Armor)item).price;
                else if (item.GetType() == typeof(RPG.Item))
                    price = ((RPG.Item)item).price;
                else if (item.GetType() == typeof(Weapon))
                    price = ((Weapon)item).price;
                else
                    price = ((RPG.Skill)item).price;

                // 999 is treated as the stack cap, and selling at the cap buzzes the same way as
                // not having enough gold, or tokens for a skill with a token cost.
                if (item == null || (item is RPG.Skill && item.tokens > 0 ? item.tokens > Globals.game_party.tokens : price > Globals.game_party.gold) || number == 999)
                {
                    Globals.Sound.play_buzzer();
                }
                else if (item is RPG.Skill)
                {
                    // If no member can acquire the skill, nothing happens: no buzzer and no
                    // confirmation.
                    RPG.Skill skill =(RPG.Skill)item;
                    foreach (Game_Actor actor in Globals.game_party.members())
                    {
                        // This runs once for each member who can acquire the skill. It only
                        // reopens the same confirmation, but the decision sound plays each time.
                        if (actor.skill_can_acquire(skill))
                        {
                            Globals.Sound.play_decision();
                            buy_window.active = false;
                            buy_window.visible = false;
                            // The amount shown is the token cost when there is one, otherwise the
                            // gold price. The third argument is 1 for a token price and 0 for
                            // gold.
                            confirm_window.set(item, item.tokens > 0 ? item.tokens : price, item.tokens > 0 ? 1 : 0);
                            confirm_window.active = true;
                            confirm_window.visible = true;
                        }
                    }
                }
                else
                {
                    Globals.Sound.play_decision();

                    buy_window.active = false;
                    buy_window.visible = false;
                    confirm_window.set(item, price, 0);
                    confirm_window.active = true;
                    confirm_window.visible = true;
                }
            }
        }



        private void back_to_command()
        {
            Globals.Sound.play_cancel();
            command_window.active = true;
            dummy_window.visible = true;
            buy_window.active = false;
            buy_window.visible = false;
            status_window.visible = false;
            // The status skill and help text are cleared so the next visit to the buy list starts
            // with no stale description.
            status_window.skill = null;
            help_window.set_text("");
        }



        public void update_confirm_input()
        {
            if (Globals.Input.generic_back())
                cancel_confirm_input();

            else if (Globals.Input.click(Command.ACCEPT))
                switch (confirm_window.index)
                {
                    case 0:
                        decide_confirm_input();
                        break;
                    case 1:
                        cancel_confirm_input();
                        break;
                }
        }



        public void cancel_confirm_input()
        {
            // Nothing is charged. The cursor returns to the buy list with its earlier selection.
            Globals.Sound.play_cancel();
            confirm_window.active = false;
            confirm_window.visible = false;
            buy_window.active = true;
            buy_window.visible = true;
        }



        public void decide_confirm_input()
        {
            Globals.Sound.play_shop();
            confirm_window.active = false;
            confirm_window.visible = false;
            // Paid as confirmed: in tokens when the skill has a token cost, otherwise in gold.
            if (item is RPG.Skill && item.tokens > 0)
                Globals.game_party.tokens -= item.tokens;
            else
                Globals.game_party.lose_gold(price);

            // Every member who can acquire the skill gets it from a single payment.
            // skills_obtained still rises by one per purchase, whatever the number of members.
            foreach (Game_Actor actor in Globals.game_party.members())
            {
                if (actor.skill_can_acquire(item as RPG.Skill))
                    actor.acquire_skill(item.id);
            }
            Globals.game_party.stats.skills_obtained++;
            buy_window.refresh();
            // Marking the list changed makes the next buy-mode frame rebuild the preview, so it
            // shows the skill as already acquired.
            buy_window.changed = true;
            buy_window.active = true;
            buy_window.visible = true;
        }
    }
}
