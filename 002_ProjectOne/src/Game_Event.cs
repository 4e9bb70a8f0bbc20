/*
 * A map event whose active page is chosen from switch, variable, self-switch, item and actor
 * conditions. refresh picks the page and calls setup, which copies the page's graphic, movement
 * and command list onto the event. start hands the event to the map interpreter, while pages with
 * trigger 4 run on a private interpreter during update. The check_event_trigger methods scan the
 * tile under or in front of this character. When controlledByPlayer is set, they start other
 * events the way the player would. binary_read and binary_write must keep the same field order.
 */
using Microsoft.Xna.Framework;
using RPG;
using System;
using System.IO;
using System.Linq;

namespace ProjectOne
{
    public class Game_Event : Game_Character, IBinarizable
    {
        /// <summary>
        /// When this event execution will trigger
        /// </summary>
        public int trigger;

        /// <summary>
        /// Commands to begin execution
        /// </summary>
        public EventCommand[] list;

        /// <summary>
        /// Whether this event will begin execution in the next frame
        /// </summary>
        public bool starting;

        /// <summary>
        /// Map this event takes place in
        /// </summary>
        public int map_id;
        /// <summary>
        /// The event data this object was built from. Its id, position, pages and name are read
        /// from here.
        /// </summary>
        public Event eve;

        /// <summary>
        /// Whether this event is erased in the current map
        /// </summary>
        public bool erased = false;

        /// <summary>
        /// Whether or not this event is controlled by the player
        /// </summary>
        public bool controlledByPlayer = false;

        /// <summary>
        /// Cached self switches: the first four mark a switch as loaded, the last four hold its value
        /// </summary>
        public bool[] selfSwitches = new bool[8];

        /// <summary>
        /// Interpreter for parallel execution of this event, should it exist for this object
        /// </summary>
        Game_Interpreter interpreter;

        /// <summary>
        /// Current page of this event
        /// </summary>
        Event.Page page;

        /// <summary>
        /// Reused key for self switch lookups
        /// </summary>
        SelfSwitchKey key;

        /// <summary>
        /// Id of the last event this character started through a here-check or touch-check. -1
        /// means none is recorded.
        /// </summary>
        private int last_triggered_event_id = -1;

        /// <summary>
        /// Exists for serialization, do not use this parameterless constructor
        /// </summary>
        public Game_Event() { }

        public Game_Event(int map_id, Event eve)
        {
            this.initialize(map_id, eve);
        }

        /// <summary>
        /// Reads fields in the exact order binary_write writes them. The base character fields come
        /// first.
        /// </summary>
        public override void binary_read(BinaryReader br)
        {
            base.binary_read(br);
            this.trigger = br.ReadInt32();
            var list_count = br.ReadInt32(); //we need to fetch the length of this array to initialize it first
            this.list = new EventCommand[list_count];
            for (int i = 0; i < list_count; i++)
            {
                // Each command is preceded by a presence flag. Entries flagged false stay null in
                // the array.
                bool not_null = br.ReadBoolean();
                if (not_null)
                    this.list[i] = new EventCommand(br);
            }
            this.starting = br.ReadBoolean();
            this.map_id = br.ReadInt32();
            this.eve = new Event(br);
            this.erased = br.ReadBoolean();
            // The interpreter is rebuilt only when the presence flag written by binary_write is
            // true.
            var has_interp = br.ReadBoolean();
            if (has_interp)
                this.interpreter = new Game_Interpreter(br);
            selfSwitches = br.ReadArrayBool();
        }
        /// <summary>
        /// Updates the event without checking triggers or running its interpreter
        /// </summary>
        public virtual void battleUpdate()
        {
            // Moves and animates only. Unlike update, it runs no autorun check and no parallel
            // interpreter.
            base.update();
        }

        public override void binary_write(BinaryWriter bw)
        {
            // Any field added here needs a matching read at the same position in binary_read, or
            // every later field is misread.
            base.binary_write(bw);
            bw.Write(this.trigger);
            this.list.binary_write(bw);
            
            bw.Write(this.starting);
            bw.Write(this.map_id);
            this.eve.binary_write(bw);
            bw.Write(this.erased);
            // Writes a presence flag before the interpreter, so a null interpreter stays null
            // after loading.
            if (this.interpreter != null)
            {
                bw.Write(true);
                this.interpreter.binary_write(bw);
            }
            else
                bw.Write(false);
            selfSwitches.binary_write(bw);
        }

        public void initialize(int map_id, Event eve)
        {
            // The base initialize runs first, so the fields set below are not overwritten by
            // defaults.
            this.initialize();

            this.map_id = map_id;
            this.eve = eve;
            this.id = eve.id;
            this.erased = false;
            this.starting = false;
            // through is set here, but refresh then calls setup, which replaces it with the chosen
            // page's value or sets it to true when no page applies.
            this.through = true;
            this.moveto(eve.x, eve.y);
            // Picks the first active page and, if it is autorun, starts it.
            this.refresh();
        }

        public void clear_starting()
        {
            this.starting = false;
        }

        public void start()
        {
            // A command list with zero or one entries counts as nothing to run. No start flag is
            // set and nothing is locked.
            if (this.list == null || this.list.Length <= 1)
                return;
            this.starting = true;
            // Action and touch triggers (0, 1 and 2) call lock_. Autorun (3) and parallel (4) do
            // not.
            if (this.trigger < 3)
                this.lock_();
            // If the map interpreter is idle, it picks up the starting event now. Otherwise the
            // event stays flagged as starting.
            if (!Globals.game_map.interpreter.running())
                Globals.game_map.interpreter.setup_starting_event();
        }

        public void erase()
        {
            // With erased set, refresh finds no page, so setup(null) removes the graphic and the
            // commands.
            this.erased = true;
            this.refresh();
        }

        public bool conditions_met(Event.Page page)
        {
            // Every enabled condition must hold. Disabled conditions are skipped, so a page with
            // no conditions always passes.
            Event.Page.Condition c = page.condition;

            if (c.switch1_valid)
            {
                if (!Globals.game_switches[c.switch1_id])
                    return false;
            }

            if (c.switch2_valid)
            {
                if (!Globals.game_switches[c.switch2_id])
                    return false;
            }

            if (c.variable_valid)
            {
                // The variable passes when it is at least the page value. For example, value 3
                // passes with 3 or 5 and fails with 2.
                if (Globals.game_variables[c.variable_id] < c.variable_value)
                    return false;
            }

            if (c.self_switch_valid)
            {
                // Fills the shared key instead of building a new one for each check.
                key.mapId = map_id;
                key.eventId = eve.id;
                key.character = c.self_switch_ch;

                // Subtracting 65 (the code of 'A') maps 'A' to 'D' onto 0 to 3. Slots 0-3 flag a
                // switch as loaded, and slots 4-7 hold its value. Once loaded, the cached value is
                // used on later checks without asking game_self_switches again.
                var ofst = key.character - 65;
                if(!selfSwitches[ofst])
                {
                    selfSwitches[ofst + 4] = Globals.game_self_switches.getData(key);
                    selfSwitches[ofst] = true;
                }
                if (!selfSwitches[(c.self_switch_ch-65) + 4])
                    return false;
            }

            if (c.item_valid)
            {
                RPG.Item item = Globals.data_items[c.item_id - 1];
                // Any positive count of the item in the party passes.
                if (Globals.game_party.item_number(item) == 0)
                    return false;
            }

            if (c.actor_valid)
            {
                if (!Globals.game_party.actors.Contains(c.actor_id))
                    return false;
            }

            return true;
        }

        public void setup(Event.Page new_page)
        {
            // The page is stored even when null, so refresh's comparison sees the cleared state.
            page = new_page;

            if (page == null)
            {
                // With no page, the event has no graphic, no commands and no interpreter, and it
                // is passable.
                this.tile_id = 0;
                this.character_name = "";
                this.character_index = 0;
                this.move_type = 0;
                this.through = true;
                this.trigger = 0;
                this.list = null;
                this.interpreter = null;
            }
            else
            {
                this.tile_id = this.page.graphic.tile_id;
                this.character_name = this.page.graphic.character_name;
                this.character_index = this.page.graphic.character_index;
                // Direction resets only when the page's direction differs from original_direction.
                // This keeps a turned event facing its current way across pages with the same
                // graphic direction.
                if (this.original_direction != this.page.graphic.direction)
                {
                    this.direction = this.page.graphic.direction;
                    this.original_direction = this.direction;
                    this.prelock_direction = 0;
                }
                if (this.original_pattern != this.page.graphic.pattern)
                {
                    this.pattern = this.page.graphic.pattern;
                    this.original_pattern = this.pattern;
                }

                this.move_type = this.page.move_type;
                this.move_speed = this.page.move_speed;
                this.move_frequency = this.page.move_frequency;
                // The new page's move route starts from its first step, and any forced route is
                // cancelled.
                this.move_route = this.page.move_route;
                this.move_route_index = 0;
                this.move_route_forcing = false;
                this.walk_anime = this.page.walk_anime;
                this.step_anime = this.page.step_anime;
                this.direction_fix = this.page.direction_fix;
                this.through = this.page.through;
                this.priority_type = this.page.priority_type;
                this.trigger = this.page.trigger;
                this.list = this.page.list;
                // Any old parallel interpreter is dropped on a page change. A page with trigger 4
                // gets a fresh one, which update runs.
                this.interpreter = null;
                if (this.trigger == 4)
                    this.interpreter = new Game_Interpreter();
            }

            // Bush depth is recomputed, since the tile or graphic may have changed.
            this.update_bush_depth();
        }

        public void refresh()
        {
            var new_page = (Event.Page)null;

            if (!this.erased)
            {
                // Scans from the last page down, so the highest-numbered page whose conditions
                // hold wins. For example, if pages 1 and 2 both pass, page 2 is used.
                for (int i = this.eve.pages.Length - 1; i >= 0; --i)
                {
                    var page = this.eve.pages[i];
                    if (this.conditions_met(page))
                    {
                        new_page = page;
                        break;
                    }
                }
            }
            // Pages are compared by reference. setup runs only when the page changes, so movement
            // and routes are not reset on every refresh. clear_starting drops a pending start from
            // the old page.
            if (new_page != this.page)
            {
                this.clear_starting();
                this.setup(new_page);
                this.check_event_trigger_auto();
            }
        }

        public void refresh(int k)
        {
            // Does the same page selection and setup as refresh().
            var new_page = (Event.Page)null;

            if (!erased)
            {
                for (int i = eve.pages.Length - 1; i >= 0; --i)
                {
                    var page = eve.pages[i];
                    if (conditions_met(page))
                    {
                        new_page = page;
                        break;
                    }
                }
            }
            if (new_page != page)
            {
                clear_starting();
                setup(new_page);
                check_event_trigger_auto();
            }
        }

        public bool check_event_trigger_here(int[] triggers)
        {
            // No event starts while the map interpreter is busy.
            if (Globals.game_map.interpreter.running())
                return false;

            var trigger_bool = false;

            foreach (Game_Event e in Globals.game_map.events_xy(x, y))
            {
                if (Array.IndexOf(triggers, e.trigger) >= 0)
                {
                    // last_triggered_event_id keeps the same event from firing again on repeated
                    // checks until this event moves (update_nonmoving) or a different event fires.
                    if (e.priority_type != 1 && last_triggered_event_id != e.id)
                    {
                        e.start();
                        last_triggered_event_id = e.id;
                        // Counts as triggered only if start actually set starting. A list of one
                        // command or fewer does not count.
                        if (e.starting)
                        {
                            trigger_bool = true;
                        }
                    }
                }
            }
            return trigger_bool;
        }

        public bool check_event_trigger_there(int[] triggers)
        {
            if (Globals.game_map.interpreter.running())
                return false;

            var trigger_bool = false;
            // The tile one step ahead in the current facing.
            int new_x = Globals.game_map.x_with_direction(x, direction);
            int new_y = Globals.game_map.y_with_direction(y, direction);

            foreach (Game_Event e in Globals.game_map.events_xy(new_x, new_y))
            {
                if (Array.IndexOf(triggers, e.trigger) >= 0)
                {
                    // Only priority-1 events can be started on the tile ahead.
                    if (e.priority_type == 1)
                    {
                        e.start();
                        trigger_bool = true;
                    }
                }
            }

            // If nothing fired and the tile ahead is a counter, the tile one step past it is
            // checked. With a counter one tile ahead, an event two tiles ahead can be reached.
            if (!trigger_bool && Globals.game_map.counter(new_x, new_y))
            {
                new_x = Globals.game_map.x_with_direction(new_x, direction);
                new_y = Globals.game_map.y_with_direction(new_y, direction);
                foreach (Game_Event e in Globals.game_map.events_xy(new_x, new_y))
                {
                    if (Array.IndexOf(triggers, e.trigger) >= 0)
                    {
                        if (e.priority_type == 1)
                        {
                            e.start();
                            trigger_bool = true;
                        }
                    }
                }
            }

            return trigger_bool;
        }

        public override bool check_event_trigger_touch(int x, int y)
        {
            if (Globals.game_map.interpreter.running())
                return false;

            // When acting as the player, this starts touch-trigger events (1 or 2) with priority 1
            // at (x, y), skipping the one started last.
            if (this.controlledByPlayer)
            {
                bool touchTriggered = false;

                

                foreach (Game_Event try_event in Globals.game_map.events_xy(x, y))
                {
                    if (try_event.trigger == 2 || try_event.trigger == 1)
                    {
                        if (try_event.priority_type == 1 && try_event.id != last_triggered_event_id)
                        {
                            try_event.start();
                            last_triggered_event_id = try_event.id;
                            touchTriggered = true;
                        }
                    }
                }

                return touchTriggered;
            }
            else
            {
                // Otherwise this event touches the player. It needs trigger 2, priority 1, no
                // jump, and the player or any follower standing on (x, y).
                bool playerPos = Globals.game_player.pos(x, y);
                foreach (Game_Follower follower in Globals.game_party.followers)
                    playerPos = playerPos || follower.pos(x, y);

                if (this.trigger == 2 & playerPos & !this.jumping && priority_type == 1)
                {
                    start();
                    return true;
                }

                return false;
            }
        }

        public void check_event_trigger_auto()
        {
            // Autorun fires on every call while the trigger is 3. start itself skips short lists.
            if (this.trigger == 3)
                this.start();
        }

        public override void update()
        {
            base.update();
            // Autorun is checked every frame, not only when the page changes.
            check_event_trigger_auto();
            if (interpreter != null)
            {
                // A finished parallel interpreter is restarted with the page's list, so the
                // commands run again and again while this page is active.
                if (!interpreter.running())
                    interpreter.setup(this.list, this.eve.id, 0);
                this.interpreter.update();
            }
        }

        public void update_nonmoving(bool last_moving)
        {
            // Nothing is checked while the map interpreter runs or while this character is still
            // moving.
            if (Globals.game_map.interpreter.running())
                return;
            if (this.moving)
                return;
            // A finished move lets the events here fire again, as Game_Player.move_by_input does.
            if (last_moving)
                last_triggered_event_id = -1;
            // The & evaluates the touch check on every call. The method returns early only when a
            // move has just finished and a touch event fired.
            if (this.check_touch_event() & last_moving)
                return;
            this.check_action_event();
        }

        public bool check_action_event()
        {
            // An action-button press first checks trigger-0 events on this tile. It then checks
            // triggers 0, 1 and 2 on the tile ahead.
            if (this.check_event_trigger_here(new int[] { 0 }))
                return true;
            return this.check_event_trigger_there(new int[] { 0, 1, 2 });
        }

        public bool check_touch_event()
        {
            // Touch triggers 1 and 2 on this tile only.
            return this.check_event_trigger_here(new int[] { 1, 2 });
        }

        public override string ToString()
        {
            return eve.name;
        }
    }
}
