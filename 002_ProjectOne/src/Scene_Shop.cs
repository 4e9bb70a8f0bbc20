/*
 * Runs a shop where the command window chooses buy, sell or leave; buy and sell each open a list,
 * accepting an entry opens the confirm window, confirming trades one item for gold, and closing
 * returns to the same list. Update passes input only to the first active window among command,
 * buy, sell and confirm, so the methods hand focus over by turning one window off and the next one
 * on. The item, price and selling fields carry the choice from the list to the confirm step. The
 * dummy window fills the list area while the command window has focus.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne
{
    /// <summary>
    /// Shop opened by event command 302: buys the goods in game_temp.shop_goods one at a time and,
    /// unless shop_purchase_only is set, sells carried items for half their price.
    /// </summary>
    internal class Scene_Shop : Scene_Base
    {
        private Window_Help help_window;
        private Window_Gold gold_window;
        private Window_Command command_window;
        private Window_Base dummy_window;
        private Window_ShopBuy buy_window;
        private Window_Item sell_window;
        private Window_ShopConfirm confirm_window;
        private Window_ShopStatus status_window;
        /// <summary>
        /// Item and price are chosen in a list and kept until the confirm window trades or closes.
        /// </summary>
        private BaseItem item;
        private int price;
        /// <summary>
        /// Decides which trade update_confirm_input makes and which list close_confirm goes back
        /// to.
        /// </summary>
        private bool selling;
        public override Screen_Type screen_type { get { return Screen_Type.MenuScreen; } }
        public override Scene_Type scene_type { get { return Scene_Type.Shop; } }

        public Scene_Shop()
        {
            // The scene sets itself up on construction, like the skill shop.
            start();
        }

        public override void start()
        {
            help_window = new Window_Help();
            command_window = new Window_Command(384, new string[] { Vocab.ShopBuy, Vocab.ShopSell, Vocab.ShopCancel }, 3, 0, 32);
            command_window.setXY(0, 56);
            // The sell entry is shown disabled in purchase-only shops; update_command_selection
            // also refuses it with a buzzer.
            command_window.enabledChoices[1] = !Globals.game_temp.shop_purchase_only;
            gold_window = new Window_Gold(384, 56);
            // An empty frame with the same area as the sell list, shown only while no list is
            // open.
            dummy_window = new Window_Base(new Rectangle(0, 112, 544, 304));
            buy_window = new Window_ShopBuy(0, 112);
            buy_window.help_window = help_window;
            sell_window = new Window_Item(0, 112, 544, 304);
            sell_window.help_window = help_window;
            confirm_window = new Window_ShopConfirm(0, 112);
            status_window = new Window_ShopStatus(304, 112);
            // All four start hidden and inactive, so only the command window has focus at first,
            // which the Update chain relies on.
            foreach (Window window in new Window[] { buy_window, sell_window, confirm_window, status_window })
            {
                window.active = false;
                window.visible = false;
            }
            help_window.transitionBehav = TransitionBehaviour.top;
            gold_window.transitionBehav = TransitionBehaviour.right;
            command_window.transitionBehav = TransitionBehaviour.left;
            dummy_window.transitionBehav = TransitionBehaviour.bottom;
            StartTransitionIn();
        }

        public override void terminate()
        {
            help_window.Dispose();
            gold_window.Dispose();
            command_window.Dispose();
            dummy_window.Dispose();
            buy_window.Dispose();
            sell_window.Dispose();
            confirm_window.Dispose();
            status_window.Dispose();
            base.terminate();
        }

        protected override void returnScene()
        {
            // Fades out and gives control back to the map underneath once the windows are out.
            StartTransitionOut();
            // The backdrop fades from its current alpha to 0 as the windows slide out, then
            // control goes back to the scene underneath.
            startA = backColor.A;
            targetA = 0;
            onTransitionOutFinished = () => { returnToBackGroundScene(true); };
        }

        public override void Update()
        {
            base.Update();
            // Input is ignored while windows slide.
            if (transitioning)
                return;
            help_window.Update();
            command_window.Update();
            gold_window.Update();
            dummy_window.Update();
            status_window.Update();
            // Only the first active window in this chain gets input each frame, and the confirm
            // window is only updated while it is active.
            if (command_window.active)
                update_command_selection();
            else if (buy_window.active)
                update_buy_selection();
            else if (sell_window.active)
                update_sell_selection();
            else if (confirm_window.active)
            {
                confirm_window.Update();
                update_confirm_input();
            }
        }

        private void update_command_selection()
        {
            // update_return_scene runs only while the command window has focus, not while a list
            // or the confirm window is open.
            update_return_scene();
            if (!Globals.Input.click(Command.ACCEPT))
                return;
            switch (command_window.index)
            {
                case 0: // buy
                    Globals.Sound.play_decision();
                    show_list(buy_window);
                    // The list is refreshed for the current gold, and changed makes the next
                    // update_buy_selection fill the status panel for the highlighted item.
                    buy_window.refresh();
                    buy_window.changed = true;
                    status_window.visible = true;
                    break;
                case 1: // sell
                    if (Globals.game_temp.shop_purchase_only)
                    {
                        Globals.Sound.play_buzzer();
                        break;
                    }
                    Globals.Sound.play_decision();
                    show_list(sell_window);
                    sell_window.refresh();
                    // An index below 0 is moved to the first entry when the list opens.
                    sell_window.index = Math.Max(sell_window.index, 0);
                    break;
                case 2: // exit
                    Globals.Sound.play_decision();
                    returnScene();
                    break;
            }
        }

        private void show_list(Window_Selectable list)
        {
            command_window.active = false;
            dummy_window.visible = false;
            list.active = true;
            list.visible = true;
        }

        /// <summary>
        /// Shows the item in the status panel; for equipment each of the first four members who
        /// can wear it gets a clone wearing it, so the panel can compare stats.
        /// </summary>
        private void set_status(BaseItem item)
        {
            status_window.item = item;
            List<Game_Battler> members = Globals.game_party.members();
            // At most four members are compared; slots for members who can't equip the item stay
            // null.
            Game_Actor[] actors = new Game_Actor[Math.Min(members.Count, 4)];
            for (int i = 0; i < actors.Length; i++)
            {
                Game_Actor actor = (Game_Actor)members[i];
                // Null and usable items get no comparison, only equipment the member can wear.
                if (item != null && !(item is UsableItem) && actor.equippable(item))
                {
                    // change_equip is called on the clone, not on the party member.
                    actors[i] = actor.clone();
                    actors[i].change_equip(item, true);
                }
            }
            status_window.set_new_parameters(actors);
        }

        private void update_buy_selection()
        {
            // The status panel is rebuilt only when the changed flag is set, not on every frame.
            if (buy_window.changed)
            {
                set_status(buy_window.item);
                buy_window.changed = false;
            }
            buy_window.Update();
            if (Globals.Input.generic_back())
            {
                back_to_command(buy_window);
            }
            else if (Globals.Input.click(Command.ACCEPT) && buy_window.item != null)
            {
                item = buy_window.item;
                price = Window_ShopBuy.price_of(item);
                // Refused when the gold does not cover the price or the party already holds the
                // 999 that gain_item keeps at most.
                if (price > Globals.game_party.gold || Globals.game_party.item_number(item) >= 999)
                {
                    Globals.Sound.play_buzzer();
                    return;
                }
                Globals.Sound.play_decision();
                ask_confirm(buy_window, false);
            }
        }

        private void update_sell_selection()
        {
            sell_window.Update();
            if (Globals.Input.generic_back())
            {
                back_to_command(sell_window);
            }
            else if (Globals.Input.click(Command.ACCEPT))
            {
                item = sell_window.item;
                // Selling pays half the price with integer division, so an item priced 75 sells
                // for 37.
                price = Window_ShopBuy.price_of(item) / 2;
                // Goods without a price can't be sold.
                if (item == null || Window_ShopBuy.price_of(item) == 0)
                {
                    Globals.Sound.play_buzzer();
                    return;
                }
                Globals.Sound.play_decision();
                // The status panel for a sold item appears only once it is chosen, and
                // close_confirm hides it again.
                set_status(item);
                status_window.visible = true;
                ask_confirm(sell_window, true);
            }
        }

        private void ask_confirm(Window_Selectable list, bool selling)
        {
            this.selling = selling;
            list.active = false;
            list.visible = false;
            confirm_window.set(item, price, 0);
            confirm_window.active = true;
            confirm_window.visible = true;
        }

        private void back_to_command(Window_Selectable list)
        {
            Globals.Sound.play_cancel();
            list.active = false;
            list.visible = false;
            status_window.visible = false;
            // Clearing the item lets the next buy visit rebuild the panel from scratch.
            status_window.item = null;
            dummy_window.visible = true;
            command_window.active = true;
            // The help text is emptied as no entry is highlighted.
            help_window.set_text("");
        }

        private void update_confirm_input()
        {
            // Back, or ACCEPT on the second choice (index 1), cancels; ACCEPT on the first choice
            // trades.
            if (Globals.Input.generic_back() || (Globals.Input.click(Command.ACCEPT) && confirm_window.index == 1))
            {
                Globals.Sound.play_cancel();
                close_confirm();
            }
            else if (Globals.Input.click(Command.ACCEPT))
            {
                Globals.Sound.play_shop();
                if (selling)
                {
                    // Each trade moves exactly one item; selling gives the halved price back as
                    // gold.
                    Globals.game_party.gain_gold(price);
                    Globals.game_party.lose_item(item, 1);
                }
                else
                {
                    Globals.game_party.lose_gold(price);
                    Globals.game_party.gain_item(item, 1);
                }
                close_confirm();
            }
        }

        /// <summary>
        /// Goes back to the list the trade came from, refreshed for the new gold and counts.
        /// </summary>
        private void close_confirm()
        {
            confirm_window.active = false;
            confirm_window.visible = false;
            if (selling)
            {
                // After a sale the panel is hidden and the sell list refreshed for the new counts.
                status_window.visible = false;
                sell_window.refresh();
                show_list(sell_window);
            }
            else
            {
                // After a purchase the buy list is refreshed for the lower gold, and changed
                // rebuilds the status comparison.
                buy_window.refresh();
                buy_window.changed = true;
                show_list(buy_window);
            }
        }
    }
}
