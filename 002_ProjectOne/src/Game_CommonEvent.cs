using RPG;

namespace ProjectOne
{
    /// <summary>
    /// A common event as Game_Map runs it. Parallel common events (trigger 2) run here on their own
    /// interpreter while their switch is on, restarting from the top each time they finish.
    /// Autorun ones (trigger 1) are started by the map interpreter (setup_starting_event).
    /// </summary>
    public class Game_CommonEvent
    {
        /// <summary>
        /// 0-based index into Globals.data_common_events.
        /// </summary>
        int common_event_id;
        Game_Interpreter interpreter;

        public Game_CommonEvent(int common_event_id)
        {
            this.common_event_id = common_event_id;
        }

        public void update()
        {
            CommonEvent ce = Globals.data_common_events[common_event_id];
            // The switch is checked every frame, so turning it off stops the event at once and
            // turning it on again starts it from the top.
            if (ce == null || ce.trigger != 2 || !Globals.game_switches[ce.switch_id])
            {
                interpreter = null;
                return;
            }
            if (interpreter == null)
                interpreter = new Game_Interpreter();
            if (!interpreter.running())
                interpreter.setup(ce.list, 0, ce.id);
            interpreter.update();
        }
    }
}
