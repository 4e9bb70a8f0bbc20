/*
 * Runs a battle as a phase machine driven by Update: every frame update_basic advances the battle
 * objects, windows and sprites, and once no wait is pending the current Phase picks one handler.
 * Command input walks actor_index through the party with next_actor and prior_actor and stores
 * each choice on that battler's action. start_main then sorts the battlers into action_battlers by
 * a randomized speed, and update_main takes one battler per call through execute_action.
 * start_effects ties an action's damage to the user sprite's callbacks and leaves pending_effects
 * as a fallback that update_basic runs when the animation ends. Battle events run between actions
 * through process_battle_event, and judge_win_loss moves the phase to Victory or Defeat, which end
 * in battle_end or call_gameover.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
    /// <summary>
    /// Turn-based battle against Globals.game_troop, which the caller sets up before pushing this
    /// scene (event command 301 or a map encounter). Every turn each inputable actor picks Attack,
    /// Skill, Guard or Item (or the party flees), then all battlers act in initiative order. An
    /// action runs through its battle sequence on the sprites: the sprite calls
    /// action1EffectsProc when hits and evasions are decided and one action2EffectsProc per target
    /// when damage lands, and the spriteset's display methods add pop-ups, log lines and waits
    /// through wait(). The scene only advances while no wait, animation or message is pending.
    /// Victory runs Window_Victory (experience, level-up points, gold and items, side quests);
    /// the result goes to game_temp.battle_proc and the scene pops back to the map, or defeat
    /// without can_lose opens Scene_Gameover.
    /// </summary>
    class Scene_Battle : Scene_Base
    {
        /// <summary>Numbers match the 601/602/603 branches of event command 301.</summary>
        internal enum BattleResult { Win = 0, Escape = 1, Lose = 2 }

        /// <summary>
        /// The order of these values matters: inputting treats PartyCommand through TargetActor as
        /// one range, and judge_win_loss treats everything from Victory on as a decided battle.
        /// </summary>
        enum Phase { Start, PartyCommand, ActorCommand, Skill, Item, Guard, TargetEnemy, TargetActor, Main, TurnEnd, Victory, Escape, Defeat }

        internal Spriteset_Battle spriteset;
        internal Window_Message message_window;
        /// <summary>
        /// Battler whose command or action is current, or null between actions; update_basic passes
        /// it to the spriteset every frame.
        /// </summary>
        internal Game_Battler active_battler;

        Window_Command party_command_window;
        Window_ActorCommand actor_command_window;
        Window_BattleStatus status_window;
        Window_BattleStatus enemy_window;
        Window_BattleHelp help_window;
        Window_Log log_window;
        /// <summary>
        /// The skill and item windows stay null until the player first opens them, then are reused
        /// for every actor.
        /// </summary>
        Window_Skill skill_window;
        Window_Item item_window;
        Window_Guard guard_window;
        Window_Victory victory_window;
        Window_VictoryMessage victorymessage_window;

        Phase phase;
        /// <summary>
        /// Phase that a cancel in target selection returns to: ActorCommand for Attack, Skill or
        /// Item for the list the target came from.
        /// </summary>
        Phase target_return;
        /// <summary>
        /// Frames the battle flow is held; Update takes 1 off per frame, or 2 while ACCEPT is held.
        /// </summary>
        int wait_count;
        /// <summary>
        /// Index into the party's actors of the actor giving orders; Fight sets it to -1 so that
        /// next_actor's pre-increment starts at 0.
        /// </summary>
        int actor_index;
        /// <summary>
        /// Percent threshold compared with a roll from 0 to 99 in process_escape.
        /// </summary>
        int escape_ratio;
        /// <summary>
        /// Turns completed so far, counted at turn end and used for the knockout percentages at
        /// victory.
        /// </summary>
        int turns;
        /// <summary>
        /// Turns each party slot ended knocked out; sized from the party when the battle starts, so
        /// later loops are bounded by its length.
        /// </summary>
        int[] ko_turns;
        /// <summary>
        /// Result that the Escape and Defeat phases hand to battle_end once nothing is busy.
        /// </summary>
        BattleResult end_result;
        /// <summary>
        /// The current turn's queue: sorted by action speed in start_main, and the front battler
        /// acts next.
        /// </summary>
        List<Game_Battler> action_battlers = new List<Game_Battler>();
        /// <summary>
        /// Remaining guard turns chosen in the guard window, per battler; next_actor auto-guards
        /// while the count is above zero, and turn end lowers it.
        /// </summary>
        Dictionary<Game_Battler, int> guard_turns = new Dictionary<Game_Battler, int>();
        /// <summary>
        /// Actors that played SetActive and have not gone back yet, so that the step-forward pose
        /// is played only once per actor.
        /// </summary>
        HashSet<Game_Battler> stepped_forward = new HashSet<Game_Battler>();
        /// <summary>
        /// Fallback closure from start_effects that applies any effects the sequence did not
        /// deliver; update_basic runs it once the animation is over.
        /// </summary>
        Action pending_effects;

        public override Scene_Type scene_type { get { return Scene_Type.Battle; } }
        public override Screen_Type screen_type { get { return Screen_Type.FullScreen; } }

        public Scene_Battle()
        {
            // The constructor runs start directly, so the scene is fully built when it is pushed.
            start();
        }

        public override void start()
        {
            // Clearing next_scene stops a request left over from the map from being read by
            // update_scene_change, which would otherwise end the battle on its first frame.
            Globals.game_temp.next_scene = null;
            Globals.game_temp.in_battle = true;
            // The map's music is remembered here so that battle_end can play it again.
            Globals.game_temp.map_bgm = Globals.Sound.LastBGM;
            Globals.game_temp.map_bgs = Globals.Sound.LastBGS;
            Globals.Sound.stop_BGS();
            if (Globals.game_system.battle_bgm != null)
                Globals.game_system.battle_bgm.play();
            Globals.game_party.stats.battles_fought++;
            Globals.game_battlelog.Clear();
            Globals.game_party.clear_actions();
            Globals.game_troop.clear_actions();
            // The escape chance compares average agility: equal parties start at 50%.
            escape_ratio = 150 - 100 * Globals.game_troop.average_agi / Globals.game_party.average_agi;
            ko_turns = new int[Globals.game_party.actors.Count];

            spriteset = new Spriteset_Battle();
            message_window = new Window_BattleMessage();
            message_window.visible = false;
            log_window = new Window_Log();
            // The log takes a 544 by 128 strip at the top of the screen.
            log_window.rectangle = new Rectangle(0, 0, 544, 128);
            help_window = new Window_BattleHelp();
            help_window.visible = false;
            status_window = new Window_BattleStatus(Globals.game_party);
            status_window.setXY(128, 288);
            enemy_window = new Window_BattleStatus(Globals.game_troop);
            enemy_window.visible = false;
            party_command_window = new Window_Command(128, new string[] { Vocab.fight, Vocab.escape });
            party_command_window.setXY(0, 288);
            // Escape is shown disabled when the troop forbids it; update_party_command also buzzes
            // on it.
            party_command_window.enabledChoices[1] = Globals.game_troop.can_escape;
            party_command_window.active = false;
            party_command_window.visible = false;
            actor_command_window = new Window_ActorCommand();
            actor_command_window.setXY(0, 288);
            actor_command_window.visible = false;
            guard_window = new Window_Guard(1, 9, 1);
            guard_window.setXY(128, 224);
            guard_window.visible = false;

            // One Emerge line per distinct original_name among the enemies present, so three of
            // the same kind give a single line with the first one's localized name.
            foreach (Game_Enemy enemy in Globals.game_troop.enemies.Where(e => e.exist).GroupBy(e => e.original_name).Select(g => g.First()))
                log(Vocab.Emerge, enemy.original_loc_name);
            if (Globals.game_troop.preemptive)
                log(Vocab.Preemptive, Globals.game_party.name);
            else if (Globals.game_troop.surprise)
                log(Vocab.Surprise, Globals.game_party.name);
            // The 30-frame wait lets the opening lines show before update_start runs the first
            // battle events.
            phase = Phase.Start;
            wait(30);
            base.start();
        }

        public override void terminate()
        {
            spriteset.dispose();
            base.terminate();
        }

        /// <summary>
        /// Coming back to this scene leaves it paused, and Update does nothing more while paused is
        /// set.
        /// </summary>
        protected override void returnScene()
        {
            paused = true;
        }

        internal override void reset()
        {
            spriteset.refresh();
        }

        /// <summary>
        /// Called by the spriteset's display methods: holds the battle flow for the given frames.
        /// Waits asked for in the same frame add up, so a sequence of log lines keeps its pacing.
        /// </summary>
        internal void wait(int duration)
        {
            wait_count += duration;
        }

        static string fmt(string format, params object[] args)
        {
            // A null format gives a null line instead of the exception string.Format would throw.
            return format == null ? null : string.Format(format, args);
        }

        static void log(string format, params object[] args)
        {
            Globals.game_battlelog.AddLine(fmt(format, args));
        }

        bool busy
        {
            // The flow also holds while the spriteset plays any animation or a message window is
            // open.
            get { return wait_count > 0 || spriteset.animation || Globals.game_message.visible; }
        }

        #region update
        public override void Update()
        {
            // The Back press that closes the pause menu must not also cancel a command.
            bool was_paused = paused;
            base.Update();
            // The frame is skipped if the scene was paused before or after the base update.
            if (was_paused || paused) return;
            // update_basic runs even during waits so sprites, messages and the screen keep moving.
            update_basic();
            // Scene requests are checked before the wait so an event's abort is not delayed by the
            // log pacing.
            if (update_scene_change()) return;
            if (wait_count > 0)
            {
                // ACCEPT held through the log speeds the pacing up.
                wait_count -= Globals.Input.hold(Command.ACCEPT) ? 2 : 1;
                return;
            }
            if (Globals.Input.click(Command.PAUSE))
            {
                paused = true;
                return;
            }
            // Each phase handler runs only when no wait is pending.
            switch (phase)
            {
                case Phase.Start: update_start(); break;
                case Phase.PartyCommand: update_party_command(); break;
                case Phase.ActorCommand: update_actor_command(); break;
                case Phase.Skill: update_skill_selection(); break;
                case Phase.Item: update_item_selection(); break;
                case Phase.Guard: update_guard_selection(); break;
                case Phase.TargetEnemy: update_target_selection(enemy_window, Globals.game_troop); break;
                case Phase.TargetActor: update_target_selection(status_window, Globals.game_party); break;
                case Phase.Main: update_main(); break;
                case Phase.TurnEnd: update_turn_end(); break;
                case Phase.Victory: update_victory(); break;
                // Escape and Defeat only wait for their animations and log lines to finish, then
                // end with the stored result.
                case Phase.Escape:
                case Phase.Defeat:
                    if (!busy) battle_end(end_result);
                    break;
            }
        }

        void update_basic()
        {
            Globals.game_battle.update();
            Globals.game_troop.update();
            Globals.game_system.update();
            BattleScreenHelper.update_flash();
            BattleScreenHelper.update_shake();
            message_window.Update();
            // The message window shows exactly while a game message is open.
            message_window.visible = Globals.game_message.visible;
            // The log scrolls with up and down (multiclick takes the press for the frame), so it
            // is left alone while a window uses them: the command windows and the victory points.
            if (!inputting && phase != Phase.Victory) log_window.Update();
            // The log and the help window take turns: the log hides whenever the help window
            // shows, and during the victory screens.
            log_window.visible = !help_window.visible && phase != Phase.Victory;
            if (phase != Phase.TargetActor) status_window.refresh();
            Game_Battler selected = null;
            spriteset.show_pointer = phase == Phase.TargetEnemy || phase == Phase.TargetActor;
            // The pointer follows the cursor of whichever target window is active.
            if (phase == Phase.TargetEnemy) selected = Globals.game_troop.member(enemy_window.index);
            else if (phase == Phase.TargetActor) selected = Globals.game_party.member(status_window.index);
            spriteset.update(active_battler, selected);
            // The pending effects run here if the sequence ended without calling them, so no
            // damage is ever lost.
            if (pending_effects != null && !spriteset.animation)
            {
                // pending_effects is cleared before it is called, so it runs only once.
                Action effects = pending_effects;
                pending_effects = null;
                effects();
            }
        }

        bool inputting
        {
            // Relies on the Phase order: every phase from PartyCommand to TargetActor takes player
            // input.
            get { return phase >= Phase.PartyCommand && phase <= Phase.TargetActor; }
        }

        /// <summary>
        /// Handles scene requests made by battle events: "map" (command 340, or the timer running
        /// out) aborts the battle, "gameover" and "title" leave it, anything else is dropped.
        /// </summary>
        bool update_scene_change()
        {
            string next = Globals.game_temp.next_scene;
            if (next == null) return false;
            Globals.game_temp.next_scene = null;
            switch (next)
            {
                // An abort reaches the calling event as an Escape result.
                case "map": battle_end(BattleResult.Escape); return true;
                case "gameover": call_gameover(); return true;
                case "title": command_to_title(); return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the troop's battle events between actions. True while an event, a message or a
        /// forced action (command 339) still holds the battle, or when the battle is decided.
        /// </summary>
        bool process_battle_event()
        {
            // Events run only when nothing is busy, and a decided battle stops both events and
            // actions.
            if (busy || judge_win_loss()) return true;
            Game_Interpreter interpreter = Globals.game_troop.interpreter;
            // When the current event ends, setup_battle_event may start the next page, which is
            // updated in the same frame.
            interpreter.update();
            if (!interpreter.running())
            {
                Globals.game_troop.setup_battle_event();
                if (interpreter.running()) interpreter.update();
            }
            // A forced action waits until any message closes.
            if (Globals.game_troop.forcing_battler != null && !Globals.game_message.visible)
            {
                Game_Battler forced = Globals.game_troop.forcing_battler;
                Globals.game_troop.forcing_battler = null;
                // The forced battler is taken out of the queue so it does not act a second time
                // this turn.
                action_battlers.Remove(forced);
                execute_action(forced);
                return true;
            }
            return interpreter.running();
        }

        bool judge_win_loss()
        {
            // Victory, Escape and Defeat all lie at or after Victory in the enum, so any of them
            // counts as decided.
            if (phase >= Phase.Victory) return true;
            // The party is checked first, so if both sides fall at once the battle is a defeat.
            if (Globals.game_party.all_dead)
            {
                process_defeat();
                return true;
            }
            if (Globals.game_troop.all_dead)
            {
                process_victory();
                return true;
            }
            return false;
        }

        void update_start()
        {
            // The first turn starts only after the battle's opening events have finished.
            if (process_battle_event()) return;
            start_turn();
        }
        #endregion

        #region input
        /// <summary>
        /// Activates only the given window; phase must already be set because the guard, help,
        /// target and status windows read it.
        /// </summary>
        void show_windows(Window_Selectable window)
        {
            foreach (Window_Selectable w in new Window_Selectable[] { party_command_window, actor_command_window, skill_window, item_window })
                if (w != null)
                {
                    w.active = w == window;
                    // The actor command window stays visible behind the skill and item lists, and
                    // hides for party command, targets and null.
                    w.visible = w == window || (w == actor_command_window && window != party_command_window && window != null);
                }
            guard_window.visible = phase == Phase.Guard;
            // The skill and item windows are made on first use, so null is not one of them.
            bool list = window != null && (window == skill_window || window == item_window);
            help_window.visible = list || phase == Phase.TargetEnemy || phase == Phase.TargetActor;
            enemy_window.active = phase == Phase.TargetEnemy;
            status_window.active = phase == Phase.TargetActor;
            if (phase != Phase.TargetActor)
            {
                status_window.only_dead = false;
                // The status cursor marks the acting actor while it is choosing a command, a list
                // entry or guard turns, and is -1 otherwise.
                status_window.index = phase == Phase.ActorCommand || list || phase == Phase.Guard ? actor_index : -1;
            }
        }

        void start_turn()
        {
            Globals.game_party.clear_actions();
            Globals.game_troop.clear_actions();
            active_battler = null;
            // A surprised party cannot give orders; it only defends this turn.
            if (Globals.game_troop.surprise || !Globals.game_party.inputable)
            {
                start_main();
                return;
            }
            phase = Phase.PartyCommand;
            party_command_window.index = 0;
            show_windows(party_command_window);
        }

        void update_party_command()
        {
            party_command_window.Update();
            if (Globals.Input.click(Command.ACCEPT))
            {
                // Choice 0 is Fight and choice 1 is Escape.
                if (party_command_window.index == 0)
                {
                    Globals.Sound.play_decision();
                    actor_index = -1;
                    next_actor();
                }
                else if (!Globals.game_troop.can_escape)
                    Globals.Sound.play_buzzer();
                else
                {
                    Globals.Sound.play_decision();
                    process_escape();
                }
            }
        }

        /// <summary>
        /// Moves to the next actor that can take orders. Actors still guarding from an earlier
        /// choice keep guarding; actors that cannot take orders but can move act on their own.
        /// </summary>
        void next_actor()
        {
            while (++actor_index < Globals.game_party.actors.Count)
            {
                Game_Actor actor = Globals.game_party.actor(actor_index);
                int left;
                // Example: choosing 3 guard turns guards this turn; turn end leaves 2, then 1,
                // then 0, so two more turns are guarded without asking and the fourth asks again.
                if (guard_turns.TryGetValue(actor, out left) && left > 0 && actor.inputable)
                {
                    actor.action.set_guard();
                    continue;
                }
                if (actor.inputable)
                {
                    start_actor_command();
                    return;
                }
                // An actor that can move but not take orders chooses its own action.
                if (actor.movable) actor.make_action();
            }
            // After the last actor all choices are in and the actions begin.
            start_main();
        }

        void prior_actor()
        {
            // Going back skips the same actors next_actor skips; with none left the party command
            // returns, and earlier choices stay set until they are replaced.
            while (--actor_index >= 0)
            {
                Game_Actor actor = Globals.game_party.actor(actor_index);
                int left;
                if (actor.inputable && !(guard_turns.TryGetValue(actor, out left) && left > 0))
                {
                    start_actor_command();
                    return;
                }
            }
            phase = Phase.PartyCommand;
            show_windows(party_command_window);
        }

        void start_actor_command()
        {
            active_battler = Globals.game_party.actor(actor_index);
            // Stored as the party's last actor index.
            Globals.game_party.last_actor_index = actor_index;
            phase = Phase.ActorCommand;
            actor_command_window.setup(active_battler);
            show_windows(actor_command_window);
            // Add is false for an actor already stepped forward, for instance when prior_actor
            // returns to it, so the pose is not replayed.
            if (stepped_forward.Add(active_battler))
                spriteset.battler_do_animation(active_battler, "SetActive");
        }

        /// <summary>
        /// Sends an actor stepped forward by SetActive back to its place (the Guard pose is a plain
        /// return).
        /// </summary>
        void step_back(Game_Battler actor)
        {
            if (stepped_forward.Remove(actor))
                spriteset.battler_do_animation(actor, "Guard");
        }

        /// <summary>
        /// The actor stays stepped forward from its SetActive pose; its action brings it back.
        /// </summary>
        void end_actor_command()
        {
            next_actor();
        }

        void update_actor_command()
        {
            actor_command_window.Update();
            // Cancelling sends the current actor back to its place before moving to the previous
            // one.
            if (Globals.Input.generic_back())
            {
                Globals.Sound.play_cancel();
                step_back(active_battler);
                prior_actor();
            }
            else if (Globals.Input.click(Command.ACCEPT))
            {
                Globals.Sound.play_decision();
                // Command indices are fixed here: 0 Attack, 1 Skill, 2 Guard, 3 Item.
                switch (actor_command_window.index)
                {
                    case 0:
                        active_battler.action.set_attack();
                        // Attack always asks for an enemy, and a cancel returns to the actor
                        // command.
                        start_target_enemy(Phase.ActorCommand);
                        break;
                    case 1:
                        phase = Phase.Skill;
                        if (skill_window == null)
                        {
                            // Made for the first actor who opens it, with the shared help window.
                            skill_window = new Window_Skill(0, 56, 544, 232, active_battler);
                            skill_window.help_window = help_window;
                        }
                        else
                        {
                            // setup only moves the cursor to the last skill used, so the list of
                            // another actor starts from the top.
                            skill_window.index = 0;
                            skill_window.setup(active_battler);
                        }
                        show_windows(skill_window);
                        break;
                    case 2:
                        phase = Phase.Guard;
                        int left;
                        // The guard window opens on the turns still left (at least 1), or on 1.
                        guard_window.setup(guard_turns.TryGetValue(active_battler, out left) ? Math.Max(left, 1) : 1, 9, 1);
                        // No list window: the Guard phase makes show_windows display the guard
                        // window.
                        show_windows(null);
                        break;
                    case 3:
                        phase = Phase.Item;
                        if (item_window == null)
                        {
                            item_window = new Window_Item(0, 56, 544, 232);
                            item_window.help_window = help_window;
                        }
                        // Refreshed every time because item counts change between actors and
                        // battles.
                        item_window.refresh();
                        show_windows(item_window);
                        break;
                }
            }
        }

        void back_to_actor_command()
        {
            phase = Phase.ActorCommand;
            show_windows(actor_command_window);
        }

        void update_skill_selection()
        {
            skill_window.Update();
            if (Globals.Input.generic_back())
            {
                Globals.Sound.play_cancel();
                back_to_actor_command();
                return;
            }
            if (!Globals.Input.click(Command.ACCEPT)) return;
            Skill skill = skill_window.skill;
            // A null entry or a skill the actor cannot use keeps the list open with a buzzer.
            if (skill == null || !active_battler.skill_can_use(skill))
            {
                Globals.Sound.play_buzzer();
                return;
            }
            Globals.Sound.play_decision();
            active_battler.action.set_skill(skill.id);
            // Remembered so that the list can open on it next time.
            active_battler.last_skill_id = skill.id;
            determine_target(skill, Phase.Skill);
        }

        void update_item_selection()
        {
            item_window.Update();
            if (Globals.Input.generic_back())
            {
                Globals.Sound.play_cancel();
                back_to_actor_command();
                return;
            }
            if (!Globals.Input.click(Command.ACCEPT)) return;
            Item item = item_window.item as Item;
            if (!Globals.game_party.item_can_use(item))
            {
                Globals.Sound.play_buzzer();
                return;
            }
            Globals.Sound.play_decision();
            active_battler.action.set_item(item.id);
            // Remembered for the item window.
            Globals.game_party.last_item_id = item.id;
            determine_target(item, Phase.Item);
        }

        void update_guard_selection()
        {
            guard_window.Update();
            if (Globals.Input.generic_back())
            {
                Globals.Sound.play_cancel();
                back_to_actor_command();
            }
            else if (Globals.Input.click(Command.ACCEPT))
            {
                Globals.Sound.play_decision();
                active_battler.action.set_guard();
                // The chosen count of turns starts here and turn end lowers it.
                guard_turns[active_battler] = guard_window.duration;
                end_actor_command();
            }
        }

        /// <summary>
        /// Single-target objects ask for their target; objects for the user, for all or for
        /// random targets need none.
        /// </summary>
        void determine_target(UsableItem obj, Phase from)
        {
            // No target is needed for the user, for random targets, or for objects that are
            // neither single-target nor dual.
            if (obj.for_user || obj.for_random || !(obj.for_one || obj.dual))
                end_actor_command();
            else if (obj.for_opponent)
                start_target_enemy(from);
            else
            {
                // Friendly targets: only_dead limits the choice to knocked-out actors when the
                // object is for dead friends.
                target_return = from;
                phase = Phase.TargetActor;
                status_window.only_dead = obj.for_dead_friend;
                int last = Globals.game_party.last_target_index;
                // The cursor starts on the last friendly target if that index still exists,
                // otherwise on 0.
                status_window.index = last >= 0 && last < Globals.game_party.actors.Count ? last : 0;
                show_windows(null);
                status_window.Update();
            }
        }

        void start_target_enemy(Phase from)
        {
            target_return = from;
            phase = Phase.TargetEnemy;
            // The cursor starts on the first enemy present, or 0 when none is.
            Game_Battler first = Globals.game_troop.existing_members.FirstOrDefault();
            enemy_window.index = first == null ? 0 : first.index;
            show_windows(null);
        }

        void update_target_selection(Window_BattleStatus window, Game_Unit unit)
        {
            window.Update();
            // Hidden enemies cannot be chosen: the cursor is moved on past them.
            for (int i = 0; i < unit.members().Count && window == enemy_window && unit.member(window.index) != null && !unit.member(window.index).exist; i++)
                window.cursor_down(true);
            Game_Battler target = unit.member(window.index);
            help_window.set_battler(target);
            if (Globals.Input.generic_back())
            {
                Globals.Sound.play_cancel();
                // Cancel goes back to the phase that opened targeting: the actor command, or the
                // skill or item list.
                if (target_return == Phase.ActorCommand)
                    back_to_actor_command();
                else
                {
                    phase = target_return;
                    show_windows(target_return == Phase.Skill ? (Window_Selectable)skill_window : item_window);
                }
                help_window.set_text("");
            }
            else if (Globals.Input.click(Command.ACCEPT))
            {
                // Rejects an empty slot, and in the actor window any target whose knocked-out
                // state does not match only_dead.
                if (target == null || (window == status_window && status_window.only_dead != target.dead))
                {
                    Globals.Sound.play_buzzer();
                    return;
                }
                Globals.Sound.play_decision();
                active_battler.action.target_index = window.index;
                // Only friendly targets are remembered for the next selection.
                if (window == status_window) Globals.game_party.last_target_index = window.index;
                help_window.set_text("");
                end_actor_command();
            }
        }
        #endregion

        #region actions
        /// <summary>
        /// Enemies choose their actions, then everyone is ordered by initiative plus a random
        /// bonus; guarding goes first. A preemptive strike leaves the enemies idle this turn, and
        /// a surprise leaves the party idle.
        /// </summary>
        void start_main()
        {
            phase = Phase.Main;
            show_windows(null);
            actor_command_window.visible = false;
            status_window.index = -1;
            active_battler = null;
            // Counts the turn for the troop before the enemies choose their actions.
            Globals.game_troop.increase_turn();
            action_battlers.Clear();
            if (!Globals.game_troop.preemptive)
                foreach (Game_Enemy enemy in Globals.game_troop.enemies)
                {
                    // Every enemy is queued, even those not present; execute_action skips them.
                    if (enemy.exist) enemy.make_action();
                    action_battlers.Add(enemy);
                }
            if (!Globals.game_troop.surprise)
                action_battlers.AddRange(Globals.game_party.members());
            foreach (Game_Battler battler in action_battlers)
            {
                Game_BattleAction action = battler.action;
                // Example: ini 20 draws from 0 to 9 (5 + 20/4 = 10 values) for 20 to 29; ini -8
                // draws from 0 to 4 for -8 to -4. Skills add their own speed.
                action.speed = battler.ini + Globals.rangen.Next(5 + Math.Max(battler.ini, 0) / 4);
                if (action.isSkill && action.skill != null) action.speed += action.skill.speed;
                // The 2000 bonus puts guards ahead of every other action.
                if (action.guard) action.speed += 2000;
            }
            // OrderByDescending is stable, so on equal speed enemies act before actors, in their
            // original order.
            action_battlers = action_battlers.OrderByDescending(b => b.action.speed).ToList();
        }

        void update_main()
        {
            // Only one action starts per call, and events and waits are checked before each one.
            if (process_battle_event()) return;
            if (action_battlers.Count == 0)
            {
                start_turn_end();
                return;
            }
            Game_Battler battler = action_battlers[0];
            action_battlers.RemoveAt(0);
            execute_action(battler);
        }

        void execute_action(Game_Battler battler)
        {
            // Battlers that left or fell before their turn are skipped.
            if (!battler.exist) return;
            active_battler = battler;
            Game_BattleAction action = battler.action;
            action.prepare();
            if (action.valid)
            {
                battler.acted = true;
                // Its action animation brings the actor back, so it no longer needs step_back.
                stepped_forward.Remove(battler);
                if (action.attack) execute_attack(battler);
                else if (action.guard) execute_guard(battler);
                else if (action.isSkill) execute_skill(battler, action.skill);
                else if (action.isItem) execute_item(battler, action.item);
            }
            // The forcing flag lasts for one action only.
            action.forcing = false;
            // A battler in a power showdown acts again at once with its next planned action.
            Game_Enemy enemy = battler as Game_Enemy;
            if (enemy != null && enemy.extra_turn)
            {
                enemy.extra_turn = false;
                enemy.make_action();
                // Inserted at the front, so the enemy acts again before anyone else.
                if (enemy.exist && enemy.action.valid) action_battlers.Insert(0, enemy);
            }
        }

        void execute_attack(Game_Battler battler)
        {
            // A target that fell before its turn came is replaced by the next one standing.
            Game_BattleAction action = battler.action;
            // smooth_target gives a standing target for the chosen index.
            Game_Battler chosen = action.opponents_unit.smooth_target(action.target_index);
            if (chosen != null) action.target_index = chosen.index;
            spriteset.display_targeting_message(battler, null);
            if (battler is Game_Actor) ((Game_Actor)battler).stats.attacks_performed++;
            List<Game_Battler> targets = battler.action.make_targets().Where(t => t != null).ToList();
            // start_effects runs first so that the user sprite has its callbacks and setup before
            // display_animation starts the sequence.
            start_effects(battler, targets, null, t => t.attack_effect_part1(battler), t => t.attack_effect_part2(battler));
            spriteset.display_animation(targets, -1, AnimationType.Attack);
        }

        void execute_guard(Game_Battler battler)
        {
            log(Vocab.DoGuard, battler.loc_name);
            if (battler is Game_Actor) ((Game_Actor)battler).stats.guards_performed++;
            // Guard plays with an empty target list and a 20-frame pause.
            spriteset.display_animation(new List<Game_Battler>(), 0, AnimationType.Guard);
            wait(20);
        }

        void execute_skill(Game_Battler battler, Skill skill)
        {
            // The MP cost is paid before any effect is applied.
            battler.mp -= battler.calc_mp_cost(skill);
            if (battler is Game_Actor) ((Game_Actor)battler).stats.skills_used++;
            spriteset.display_targeting_message(battler, skill);
            List<Game_Battler> targets = battler.action.make_targets().Where(t => t != null).ToList();
            start_effects(battler, targets, skill, t => t.skill_effect_part1(battler, skill), t => t.skill_effect_part2(battler, skill));
            AnimationType type;
            // Order of precedence: a custom animation named after the skill, a summon, a launched
            // bullet, contact for physical skills against opponents, otherwise none.
            if (Animations.DefAanimation.ContainsKey(skill.name)) type = AnimationType.Custom;
            else if (skill.summon_index > 0) type = AnimationType.Summon;
            else if (skill.ranged_bullet_icon > 0) type = AnimationType.LaunchBullet;
            else if (skill.for_opponent && skill.physical_attack) type = AnimationType.Contact;
            else type = AnimationType.None;
            spriteset.display_animation(targets, skill.animation_id, type);
            // The common event is left in game_temp and is not run from here.
            if (skill.common_event_id > 0) Globals.game_temp.common_event_id = skill.common_event_id;
        }

        void execute_item(Game_Battler battler, Item item)
        {
            // Two actors may have picked the last copy; the later one does nothing.
            if (!Globals.game_party.item_can_use(item)) return;
            // execute_item assumes the user is an actor.
            Game_Actor user = (Game_Actor)battler;
            log(Vocab.UseItem, battler.loc_name, item.loc_name);
            user.stats.items_used++;
            // The item is spent before its effects land.
            Globals.game_party.consume_item(item);
            List<Game_Battler> targets = battler.action.make_targets().Where(t => t != null).ToList();
            start_effects(battler, targets, item, t => t.item_effect_part1(battler, item), t => t.item_effect_part2(battler, item));
            spriteset.display_animation(targets, 0, item.icon_index, AnimationType.ItemUsed);
            if (item.common_event_id > 0) Globals.game_temp.common_event_id = item.common_event_id;
        }

        /// <summary>
        /// Hands the effects of an action to the user's sprite. The first part (hit, evasion and
        /// damage value) runs once for every target when the sequence decides the outcome; the
        /// second part lands on each target in turn and shows its pop-ups. A target hit twice
        /// (dual or random actions) gets a fresh first part for each further hit.
        /// </summary>
        void start_effects(Game_Battler user, List<Game_Battler> targets, UsableItem obj, Action<Game_Battler> part1, Action<Game_Battler> part2)
        {
            Sprite_BattleCharacter sprite = user.sprite;
            List<dealDamageDelegate> procs = new List<dealDamageDelegate>();
            // One flag per target slot, so each hit lands once however many times it is called.
            bool[] landed = new bool[targets.Count];
            bool decided = false;
            // decide runs the first part once for each distinct target, however many times the
            // sequence asks.
            Action decide = () =>
            {
                if (decided) return;
                decided = true;
                foreach (Game_Battler target in targets.Distinct())
                    part1(target);
            };
            sprite.setup_animation(obj);
            // The first callback ignores its argument and just triggers decide.
            sprite.action1EffectsProc = b => decide();
            sprite.action2EffectsProc = procs;
            for (int i = 0; i < targets.Count; i++)
            {
                // A copy of i, so each closure keeps its own slot instead of the shared loop
                // variable.
                int n = i;
                procs.Add(b =>
                {
                    if (landed[n]) return;
                    landed[n] = true;
                    Game_Battler target = targets[n];
                    decide();
                    // Example: targets A, B, A; decide runs part 1 on A and B, and slot 2 sees A
                    // first at index 0, so it runs part 1 on A again before the second hit.
                    if (targets.IndexOf(target) < n) part1(target);
                    part2(target);
                    spriteset.display_action_effects(target, obj);
                });
            }
            // Staggered hits still queued on the targets find their flag set and do nothing.
            pending_effects = () =>
            {
                decide();
                foreach (dealDamageDelegate proc in procs)
                    proc(user);
                // The sprite's callbacks are cleared only if they still belong to this action, so
                // a newer action's callbacks stay.
                if (sprite.action2EffectsProc == procs)
                {
                    sprite.action2EffectsProc = new List<dealDamageDelegate>();
                    sprite.action1EffectsProc = null;
                }
            };
        }

        /// <summary>
        /// Slip damage, states wearing off and the turn-end battle events; guard turns and
        /// knockout turns are counted.
        /// </summary>
        void start_turn_end()
        {
            phase = Phase.TurnEnd;
            active_battler = null;
            turns++;
            // Any actor still stepped forward, such as one whose action was invalid, goes back
            // now.
            foreach (Game_Battler actor in stepped_forward.ToList())
                step_back(actor);
            // Set while the turn ends and cleared in update_turn_end once its events are done.
            Globals.game_troop.turn_ending = true;
            foreach (Game_Battler battler in Globals.game_party.members().Concat(Globals.game_troop.members()))
            {
                if (!battler.exist) continue;
                // Each present battler takes slip damage and loses expired states, with pop-ups
                // for both.
                battler.clear_action_results();
                battler.slip_damage_effect();
                if (battler.hp_damage != 0) spriteset.display_hp_damage(battler, null);
                battler.remove_states_auto();
                spriteset.display_removed_states(battler);
            }
            // Bounded by ko_turns as well, because the party may have grown during the battle.
            for (int i = 0; i < Globals.game_party.actors.Count && i < ko_turns.Length; i++)
            {
                Game_Actor actor = Globals.game_party.actor(i);
                actor.stats.total_turns++;
                if (actor.dead)
                {
                    ko_turns[i]++;
                    actor.stats.ko_turns++;
                }
                int left;
                // A knocked-out actor loses its remaining guard turns; the others count down by
                // one.
                if (guard_turns.TryGetValue(actor, out left)) guard_turns[actor] = actor.dead ? 0 : left - 1;
            }
            // Preemptive and surprise only affect the turn they were set for.
            Globals.game_troop.preemptive = false;
            Globals.game_troop.surprise = false;
        }

        void update_turn_end()
        {
            if (process_battle_event()) return;
            // The flag is cleared only after the turn-end events have finished.
            Globals.game_troop.turn_ending = false;
            start_turn();
        }

        /// <summary>
        /// Fails when a random roll is not under the escape ratio (always succeeds after a
        /// preemptive strike); a failure raises the ratio by 10 and hands the turn to the enemies.
        /// </summary>
        void process_escape()
        {
            phase = Phase.Escape;
            show_windows(null);
            log(Vocab.EscapeStart, Globals.game_party.name);
            // After a preemptive strike the escape always succeeds; otherwise a roll of 0 to 99
            // must be under escape_ratio.
            if (Globals.game_troop.preemptive || Globals.rangen.Next(100) < escape_ratio)
            {
                foreach (Game_Battler actor in Globals.game_party.existing_members)
                    spriteset.battler_do_animation(actor, "Escape");
                Globals.game_party.stats.battles_fled++;
                end_result = BattleResult.Escape;
                // The Escape phase then ends the battle once the 60 frames and animations are
                // over.
                wait(60);
            }
            else
            {
                // Example: a 50 ratio fails and becomes 60 for the next try.
                escape_ratio += 10;
                log(Vocab.EscapeFailure);
                wait(40);
                Globals.game_party.clear_actions();
                // Setting surprise keeps the party out of start_main's queue, so only the enemies
                // act; turn end clears it.
                Globals.game_troop.surprise = true;
                start_main();
            }
        }
        #endregion

        #region end
        void process_defeat()
        {
            phase = Phase.Defeat;
            show_windows(null);
            log(Vocab.Defeat, Globals.game_party.name);
            end_result = BattleResult.Lose;
            // The Defeat phase ends the battle after the 90 frames.
            wait(90);
        }

        /// <summary>
        /// Living actors dance, the end ME plays and the victory window walks its four phases,
        /// each opened with a line from one of the actors in the message window under it.
        /// </summary>
        void process_victory()
        {
            phase = Phase.Victory;
            show_windows(null);
            active_battler = null;
            log(Vocab.Victory, Globals.game_party.name);
            Globals.game_party.stats.battles_won++;
            Globals.Sound.stop_BGM();
            if (Globals.game_system.battle_end_me != null)
                Globals.game_system.battle_end_me.play();
            List<Game_Battler> members = Globals.game_party.members();
            for (int i = 0; i < members.Count; i++)
                if (members[i].exist) spriteset.battler_do_animation(members[i], "VictoryDance" + (i % 4 + 1));
            int[] ko_percent = new int[members.Count];
            for (int i = 0; i < members.Count; i++)
                ko_percent[i] = turns == 0 ? 100 : 100 * (turns - (i < ko_turns.Length ? ko_turns[i] : 0)) / turns;
            victorymessage_window = new Window_VictoryMessage();
            victory_window = new Window_Victory(victorymessage_window);
            victory_window.Setup(Globals.game_party.make_exp(), ko_percent, Globals.game_troop.gold_total, Globals.game_troop.make_drop_items());
            status_window.visible = false;
            // Starting ready at state 0 makes the first update_victory move to state 1.
            victory_window.battle_state = 0;
            victory_window.readyForNextMode = true;
            wait(40);
        }

        void update_victory()
        {
            victory_window.Update();
            victorymessage_window.Update();
            if (!victory_window.readyForNextMode) return;
            // State 4 is the last; once it is done the battle is won.
            if (victory_window.battle_state >= 4)
            {
                battle_end(BattleResult.Win);
                return;
            }
            victory_window.battle_state++;
            victory_window.readyForNextMode = false;
            string[] lines = null;
            // State 2 has no shared lines.
            switch (victory_window.battle_state)
            {
                case 1: lines = Vocab.VictoryExperience; break;
                case 3: lines = Vocab.VictoryItems; break;
                case 4: lines = Vocab.VictoryQuests; break;
            }
            // The level-up phase sets its own speaker for each actor with points to spend.
            if (lines != null)
            {
                List<Game_Battler> alive = Globals.game_party.existing_members;
                // A random living party member speaks; the cast assumes every party member is an
                // actor.
                Game_Actor speaker = (Game_Actor)alive[Globals.rangen.Next(alive.Count)];
                victorymessage_window.actor = speaker;
                // Lines are indexed by actor id minus one, and actors past the end of the array
                // say nothing.
                victorymessage_window.text = speaker.actor_id - 1 < lines.Length ? lines[speaker.actor_id - 1] : "";
            }
        }

        /// <summary>
        /// Defeat without can_lose is a game over. Otherwise the party recovers (knocked-out
        /// actors keep 1 HP), the result goes to the calling event and the map comes back.
        /// </summary>
        void battle_end(BattleResult result)
        {
            // Defeat without can_lose goes to the game over scene.
            if (result == BattleResult.Lose && !Globals.game_troop.can_lose)
            {
                call_gameover();
                return;
            }
            Globals.game_party.battle_recovery(result);
            Globals.game_troop.clear();
            Globals.game_temp.in_battle = false;
            Globals.game_battlelog.Clear();
            Globals.game_message.Clear();
            Action<int> proc = Globals.game_temp.battle_proc;
            // The callback is cleared before it is called, so it runs only once.
            Globals.game_temp.battle_proc = null;
            if (proc != null) proc((int)result);
            Globals.Sound.stop_ME();
            // The map music saved in start plays again before the scene pops.
            if (Globals.game_temp.map_bgm != null) Globals.game_temp.map_bgm.play();
            if (Globals.game_temp.map_bgs != null) Globals.game_temp.map_bgs.play();
            Globals.scene_stack_pop_last();
        }

        void call_gameover()
        {
            Globals.game_temp.in_battle = false;
            Globals.game_temp.battle_proc = null;
            // The whole scene stack is cleared, so the map is not returned to.
            Globals.clear_stack();
            Globals.scene_stack_push(new Scene_Gameover());
        }
        #endregion

        #region draw
        public override void post_draw()
        {
            if (paused)
            {
                // While paused, a dark overlay covers the battle under the base scene's drawing.
                Globals.SpriteBatchBegin("Scene_Battle.pause", DrawContext.Map, SpriteSortMode.Deferred);
                drawDarkOverlay();
                Globals.SpriteBatch.End();
            }
            base.post_draw();
        }

        public override void pre_draw()
        {
            spriteset.pre_Draw();
        }

        public override void draw()
        {
            // The current shake offset is passed to the additive sprites.
            int shake = (int)Globals.game_battle.screen.shake;
            spriteset.DrawParallax(false);
            Globals.SpriteBatchBegin("Scene_Battle.draw", DrawContext.Map, SpriteSortMode.FrontToBack);
            spriteset.Draw();
            Globals.SpriteBatch.End();
            // Sprites that asked for additive blending are drawn in a second pass, and the list is
            // emptied every frame.
            if (Globals.AdditiveBlendingSpriteList.Count > 0)
            {
                Globals.SpriteBatchBegin("Scene_Battle.additive", DrawContext.Map, SpriteSortMode.FrontToBack, BlendState.Additive);
                foreach (Sprite sprite in Globals.AdditiveBlendingSpriteList)
                    sprite.DrawAdditive(shake);
                Globals.SpriteBatch.End();
                Globals.AdditiveBlendingSpriteList.Clear();
            }
            Globals.SpriteBatchBegin("Scene_Battle.popups", DrawContext.Map, SpriteSortMode.Deferred);
            spriteset.DrawMessages();
            // Event fades and flashes (221, 222, 224) act on the troop screen; animation flashes
            // on BattleScreenHelper.
            Game_Screen screen = Globals.game_troop.screen;
            // Covers the render area plus one full render size on each side.
            Rectangle all = new Rectangle(-Globals.renderSize.X, -Globals.renderSize.Y, Globals.renderSize.X * 3, Globals.renderSize.Y * 3);
            // Example: brightness 128 at full fade amount 255 gives light 128, a black layer of
            // alpha 127; 255 and 255 give 255, and no layer.
            int light = screen.brightness * Globals.Graphics.fadeAmount / 255;
            if (light < 255)
                Globals.GraphicHelper.fill_rect(all, Color.Black.preMultiplied((byte)(255 - light)), 1f);
            if (screen.flash_color.alpha > 0)
                Globals.GraphicHelper.fill_rect(all, screen.flash_color.toColor().preMultiplied(), 1f);
            // Flashes from animations come from BattleScreenHelper and are drawn over the event
            // flash.
            if (BattleScreenHelper.flash_visible)
                Globals.GraphicHelper.fill_rect(all, BattleScreenHelper.premultiplied_flash_color, 1f);
            Globals.SpriteBatch.End();
        }
        #endregion
    }
}
