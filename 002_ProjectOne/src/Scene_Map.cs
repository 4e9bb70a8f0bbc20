using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
    /// <summary>
    /// Field scene: runs the event interpreter, the map, the player and the system timer, draws
    /// the spriteset with weather, pop-up numbers and screen effects, moves the player between
    /// maps, starts random encounters and carries out game_temp.next_scene. Its menu (items,
    /// powers, status, stats, tactics, save) is a set of windows over the frozen map, from which
    /// the menu scenes are pushed and to which they pop back.
    /// </summary>
    class Scene_Map : Scene_Base
    {
        internal Spriteset_Map spriteset;
        internal Window_Message message_window;
        List<GameplayMessage> gpMessages = new List<GameplayMessage>();

        Window_Action menu_window;
        Window_MenuStatus status_window;
        Window_Gold gold_window;

        public override Scene_Type scene_type { get { return Scene_Type.Map; } }
        public override Screen_Type screen_type { get { return Screen_Type.FullScreen; } }
        protected override bool savegame_enabled { get { return Scene_File.can_save && !Globals.game_system.save_disabled; } }

        public Scene_Map()
        {
            start();
        }

        public override void start()
        {
            Globals.game_map.refresh();
            spriteset = new Spriteset_Map();
            message_window = new Window_Message();
            base.start();
        }

        public override void terminate()
        {
            if (spriteset != null) spriteset.Dispose();
            spriteset = null;
            gpMessages.Clear();
            base.terminate();
        }

        /// <summary>
        /// Back on the map. An item that calls a common event closes the menu so the event runs.
        /// After a battle, whose spriteset replaced the shared tilemap caches, the map matrices and
        /// the spriteset are built again.
        /// </summary>
        public override void go_foreground()
        {
            if (menu_window != null && Globals.game_temp.common_event_id > 0) close_menu();
            if (spriteset != null) return;
            Globals.Initialize(false);
            spriteset = new Spriteset_Map();
        }

        /// <summary>
        /// Back on the map asks for the menu, as in RPG Maker.
        /// </summary>
        protected override void returnScene()
        {
            if (Globals.game_map.interpreter.running() || Globals.game_system.menu_disabled) return;
            Globals.game_temp.menu_beep = true;
            Globals.game_temp.next_scene = "menu";
        }

        public override void Update()
        {
            // The Back press that closes the pause menu must not also open the map menu.
            bool was_paused = paused;
            base.Update();
            if (was_paused || paused || spriteset == null) return;
            if (menu_window != null)
            {
                if (!transitioning) update_menu();
                return;
            }
            if (Globals.Input.click(Command.PAUSE) && Globals.Graphics.can_pause)
            {
                paused = true;
                return;
            }
            update_basic();
            message_window.Update();
            if (!Globals.game_message.visible)
            {
                update_transfer_player();
                update_encounter();
                if (Globals.Input.generic_back() || Globals.Input.touchMainMenu) returnScene();
                update_scene_change();
            }
        }

        void update_basic()
        {
            Globals.game_map.interpreter.update();
            Globals.game_map.update();
            Globals.game_player.update();
            Globals.game_system.update();
            Globals.AutolightSettings.Refresh();
            spriteset.update();
            spriteset.refresh_lightmaps();
            for (int i = 0; i < gpMessages.Count; i++)
            {
                gpMessages[i].Update(1 / 60f);
                if (!gpMessages[i].isAlive) gpMessages.RemoveAt(i--);
            }
        }

        /// <summary>
        /// The render targets were rebuilt (resize, return from background): the tilemap bakes its
        /// tiles again. During a battle there is no spriteset; go_foreground builds it.
        /// </summary>
        internal override void reset()
        {
            if (spriteset == null) return;
            spriteset.Dispose();
            spriteset = new Spriteset_Map();
        }

        void update_transfer_player()
        {
            if (!Globals.game_player.transfer) return;
            int old_map = Globals.game_map.map_id;
            spriteset.Dispose();
            // Also launches the in-house advert when a map change is due for one.
            Globals.game_player.perform_transfer();
            bool new_map = Globals.game_map.map_id != old_map;
            if (new_map) Globals.game_map.autoplay();
            Globals.game_map.update();
            spriteset = new Spriteset_Map();
            gpMessages.Clear();
            if (new_map) Globals.Graphics.fadein(20);
        }

        void update_encounter()
        {
            if (Globals.game_player.encounter_count > 0) return;
            if (Globals.game_map.interpreter.running() || Globals.game_system.encounter_disabled) return;
            int troop_id = Globals.game_player.make_encounter_troop_id();
            if (troop_id <= 0 || troop_id > Globals.data_troops.Length || Globals.data_troops[troop_id - 1] == null) return;
            Globals.game_troop.setup(troop_id);
            Globals.game_troop.can_escape = true;
            Globals.game_temp.battle_proc = null;
            Globals.game_temp.next_scene = "battle";
        }

        /// <summary>
        /// Runs the scene the interpreter, an encounter or the menu key asked for. Values with no
        /// scene here ("name", "map", "debug") are dropped.
        /// </summary>
        void update_scene_change()
        {
            if (Globals.game_player.moving || Globals.game_temp.next_scene == null) return;
            switch (Globals.game_temp.next_scene)
            {
                case "battle": call_battle(); break;
                case "shop": call_scene(new Scene_Shop()); break;
                case "skillshop": call_scene(new Scene_ShopSkill()); break;
                case "menu": call_menu(); break;
                case "save": call_scene(new Scene_File(true, FromScene.Event)); break;
                case "gameover":
                    Globals.game_temp.next_scene = null;
                    Globals.clear_stack();
                    Globals.scene_stack_push(new Scene_Gameover());
                    break;
                case "title":
                    Globals.game_temp.next_scene = null;
                    command_to_title();
                    break;
                default: Globals.game_temp.next_scene = null; break;
            }
        }

        void call_battle()
        {
            Globals.game_temp.next_scene = null;
            Globals.game_player.make_encounter_count();
            snapshot_for_background();
            // The battle's own map spriteset takes over the shared tilemap caches.
            spriteset.Dispose();
            spriteset = null;
            gpMessages.Clear();
            Globals.scene_stack_push(new Scene_Battle());
        }

        #region menu
        void call_menu()
        {
            Globals.game_temp.next_scene = null;
            if (Globals.game_temp.menu_beep) Globals.Sound.play_decision();
            Globals.game_temp.menu_beep = false;
            bool has_members = Globals.game_party.members().Count > 0;
            string[] commands = { Vocab.item, Vocab.skill, Vocab.status, Vocab.stats, Vocab.tactics, Vocab.save };
            Action[] actions = {
                () => call_scene(new Scene_Item()),
                () => call_scene(new Scene_Skill()),
                () => { menu_window.active = false; status_window.active = true; status_window.index = 0; },
                () => call_scene(new Scene_Stats(Globals.game_party.members().Count)),
                () => call_scene(new Scene_Tactics()),
                () => call_scene(new Scene_File(true, FromScene.Map)),
            };
            menu_window = new Window_Action(160, commands, actions, 1, commands.Length, 24);
            menu_window.padding = 1;
            menu_window.setXY(0, 0);
            menu_window.enabledChoices[1] = menu_window.enabledChoices[2] = menu_window.enabledChoices[4] = has_members;
            menu_window.enabledChoices[5] = savegame_enabled;
            gold_window = new Window_Gold(0, 0);
            gold_window.setXY(0, 416 - gold_window.rectangle.Height);
            status_window = new Window_MenuStatus(160, 0);
            menu_window.transitionBehav = TransitionBehaviour.left;
            gold_window.transitionBehav = TransitionBehaviour.left;
            status_window.transitionBehav = TransitionBehaviour.right;
            StartTransitionIn();
        }

        void update_menu()
        {
            gold_window.Update();
            status_window.Update();
            menu_window.Update();
            if (status_window.active)
            {
                if (Globals.Input.generic_back())
                {
                    Globals.Sound.play_cancel();
                    end_actor_selection();
                }
                else if (Globals.Input.click(Command.ACCEPT))
                {
                    Globals.Sound.play_decision();
                    int index = status_window.index;
                    end_actor_selection();
                    call_scene(new Scene_Status(index));
                }
            }
            else if (menu_window.active && Globals.Input.generic_back())
            {
                Globals.Sound.play_cancel();
                close_menu();
            }
        }

        void end_actor_selection()
        {
            status_window.active = false;
            status_window.index = -1;
            menu_window.active = true;
        }

        void close_menu()
        {
            menu_window.Dispose();
            status_window.Dispose();
            gold_window.Dispose();
            menu_window = null;
            status_window = null;
            gold_window = null;
        }
        #endregion

        /// <summary>
        /// Gold gained on the map rises as a number over the player.
        /// </summary>
        internal void show_gold_change(int n)
        {
            gpMessages.Add(new GameplayMessage(n.ToString(), 1f, pop_position(Globals.game_player), 4, MessageBehaviour.StayFade));
        }

        /// <summary>
        /// An event's HP change rises over the member's character: the player for the leader, else
        /// the follower walking in that place. Damage and recovery use the battle's number fonts.
        /// </summary>
        internal void show_hp_change(int value, int actor_index)
        {
            if (value == 0) return;
            var followers = Globals.game_party.followers;
            Game_Character character = Globals.game_player;
            if (actor_index > 0 && actor_index <= followers.Count && followers[actor_index - 1] != null)
                character = followers[actor_index - 1];
            gpMessages.Add(new GameplayMessage(Math.Abs(value).ToString(), 0.75f, pop_position(character), value < 0 ? 1 : 0, MessageBehaviour.StayFade));
        }

        static Vector2 pop_position(Game_Character character)
        {
            return new Vector2(character.screen_x, character.screen_y - 32);
        }

        #region draw
        public override void pre_draw()
        {
            pre_Draw();
        }

        internal void pre_Draw()
        {
            // The screen tone (223) tints the tiles and every sprite through Globals.tintColor.
            Globals.tintColor = new Color(Globals.game_map.screen.tone.toAlphaMultiplyColor());
            if (spriteset != null) spriteset.pre_draw();
        }

        public override void draw()
        {
            if (spriteset != null) draw_map();
        }

        void draw_map()
        {
            int shake = (int)Globals.game_map.screen.shake;
            if (spriteset.has_parallax) spriteset.DrawParallax(false);
            Globals.SpriteBatchBegin("Scene_Map.draw", DrawContext.Map, SpriteSortMode.FrontToBack);
            spriteset.draw(shake);
            foreach (var message in gpMessages) message.Draw();
            draw_screen_effects();
            Globals.SpriteBatch.End();
            if (Globals.AdditiveBlendingSpriteList.Count > 0)
            {
                Globals.SpriteBatchBegin("Scene_Map.draw_additive", DrawContext.Map, SpriteSortMode.Deferred, BlendState.Additive);
                foreach (var sprite in Globals.AdditiveBlendingSpriteList) sprite.DrawAdditive(shake);
                Globals.SpriteBatch.End();
                Globals.AdditiveBlendingSpriteList.Clear();
            }
        }

        /// <summary>
        /// Darkens for the event fade (221/222) and the scene fade, then lays the flash (224) over.
        /// </summary>
        void draw_screen_effects()
        {
            var screen = Globals.game_map.screen;
            var all = new Rectangle(-Globals.renderSize.X, -Globals.renderSize.Y, Globals.renderSize.X * 3, Globals.renderSize.Y * 3);
            int light = screen.brightness * Globals.Graphics.fadeAmount / 255;
            if (light < 255)
                Globals.GraphicHelper.fill_rect(all, Color.Black.preMultiplied((byte)(255 - light)), 0.99f);
            if (screen.flash_color.alpha > 0)
                Globals.GraphicHelper.fill_rect(all, screen.flash_color.toColor().preMultiplied(), 0.985f);
        }

        public override void post_draw()
        {
            if (paused)
            {
                Globals.SpriteBatchBegin("Scene_Map.pause", DrawContext.Map, SpriteSortMode.Deferred);
                drawDarkOverlay();
                Globals.SpriteBatch.End();
            }
            base.post_draw();
        }

        /// <summary>
        /// The map without windows becomes the backdrop of the menu scenes and the save picture.
        /// </summary>
        protected override void saveScreenTo(RenderTarget2D target)
        {
            if (target == null || spriteset == null) return;
            spriteset.pre_draw();
            Globals.Graphics.SetRenderTarget(target);
            Globals.Device.Clear(Color.Black);
            draw_map();
            Globals.Graphics.SetRenderTarget(null);
        }
        #endregion
    }
}
