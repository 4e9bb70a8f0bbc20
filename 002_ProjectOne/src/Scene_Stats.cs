/*
 * Runs the statistics menu screen, made of three stacked windows: a help line at the top, a stats
 * window for the selected party slot, and a chart window (isto_window) below it. Page left and
 * page right cycle actor_index through one slot per party member plus one more slot, and push the
 * new index into the stats window. Each frame outside a transition, update_status_window rebuilds
 * the help text from the slot and stats_index. When the stats window raises stats_hanged, it
 * copies that window's data arrays into the chart along with colours and labels. Leaving the scene
 * waits for the out-transition and then pops the scene stack.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Common;
using RPG;

namespace ProjectOne
{
    class Scene_Stats : Scene_Base
    {
        Window_Stats stats_window;
        Window_Isto isto_window;
        Window_Help help_window;

        public override Screen_Type screen_type         { get { return Screen_Type.MenuScreen; } }
        public override Scene_Type scene_type           { get { return Scene_Type.Menu; } }

        /// <summary>
        /// Starts at 5, the same value the parameterless constructor passes, and is then
        /// overwritten by initialize.
        /// </summary>
        int actor_index = 5;

        public Scene_Stats()
        {
            initialize(5);
        }

        public Scene_Stats(int actor_index)
        {
            initialize(actor_index);
        }

        /// <summary>
        /// The index must be stored before start runs, because start hands it to the Window_Stats
        /// constructor.
        /// </summary>
        public void initialize(int actor_index)
        {
            this.actor_index = actor_index;
            start();
        }

        public override void start()
        {
            stats_window = new Window_Stats(0,56, actor_index);
            help_window = new Window_Help();
            // The chart's top edge is the stats window height plus the same 56-pixel offset the
            // stats window starts at, so the two windows stack without overlap.
            isto_window = new Window_Isto(0, stats_window.rectangle.Height + 56);

            help_window.transitionBehav = TransitionBehaviour.top;
            stats_window.transitionBehav = TransitionBehaviour.left;
            isto_window.transitionBehav = TransitionBehaviour.bottom;

            base.start();
            // Runs one Update straight away so that, if no transition is active, the help text and
            // chart are filled in before the first frame is drawn.
            Update();
        }

        public override void terminate()
        {
            help_window.Dispose();
            stats_window.Dispose();
            isto_window.Dispose();
            // Clears req_index on the party's shared stats object as the scene is torn down.
            Globals.game_party.stats.req_index = 0;
            base.terminate();
        }

        protected override void returnScene()
        {
            Globals.Sound.play_cancel();
            StartTransitionOut();
            // The pop is deferred to the out-transition callback, so the scene stays on the stack
            // until the slide-out completes.
            onTransitionOutFinished = Globals.scene_stack_pop_last;
        }

        public void next_actor()
        {
            // Wraps over members().Count + 1 slots. With 3 members the sequence is 0, 1, 2, 3, 0,
            // and the last slot is where the help line falls back to the party name.
            actor_index = ++actor_index % (Globals.game_party.members().Count + 1);
            stats_window.actor_index = actor_index;
            stats_window.refresh();
        }

        public void prev_actor()
        {
            // This reduces to (index + Count) % (Count + 1), which is one step back. With Count 3,
            // 0 goes to 3 and 2 goes to 1.
            actor_index = (actor_index + Globals.game_party.members().Count - 1 + 1) % (Globals.game_party.members().Count + 1);
            stats_window.actor_index = actor_index;
            stats_window.refresh();
        }

        public override void Update()
        {
            base.Update();
            // Selection input and window updates are skipped while a transition runs.
            if (!transitioning)
            {
                update_actor_selection();
                update_status_window();
            }
        }

        public void update_status_window()
        {
            stats_window.Update();

            // The party name is the default, and an actor's loc_name replaces it only when the
            // window's index falls inside actors.
            String actor_name = Globals.game_party.name;
            if (stats_window.actor_index < Globals.game_party.actors.Count)
                actor_name = Globals.game_party.actor(actor_index).loc_name;

            String stat_name;
            // stats_index 0 means the total, 1 to 10 an episode number, and 11 upward a level
            // counted from 1. For example, 13 gives level 3.
            if (stats_window.stats_index == 0)
                stat_name = Vocab.stats_total;
            else if (stats_window.stats_index < 11)
                stat_name = String.Format(Vocab.stats_episode, stats_window.stats_index);
            else
                stat_name = String.Format(Vocab.stats_level, stats_window.stats_index - 10);

            help_window.set_text(actor_name + " :  " + stat_name);
            help_window.Update();

            // The chart is rebuilt only when the stats window flags a change, and the flag is
            // cleared first so the rebuild runs once per change.
            if (stats_window.stats_hanged)
            {
                stats_window.stats_hanged = false;

                isto_window.data = stats_window.isto;
                isto_window.datal = stats_window.istol;
                isto_window.index = stats_window.stats_index;

                // isto takes precedence over istol. If both are null, the chart keeps its previous
                // colours and names.
                if (stats_window.isto != null)
                {
                    Game_Party p = Globals.game_party;
                    // More than 4 values are treated as one actor's series: every bar gets that
                    // actor's colour, and the labels follow the stats_index scheme. Index 0 is
                    // "ToT", 1 to 10 are episode numbers, and higher indices restart at 1, so j =
                    // 12 is labelled "2".
                    if (stats_window.isto.Length > 4)
                    {
                        isto_window.colors = new Color[stats_window.isto.Length];
                        isto_window.data_name = new string[stats_window.isto.Length];
                        for (int j = 0; j < isto_window.colors.Length; j++)
                        {
                            isto_window.colors[j] = Globals.game_party.player_color(stats_window.actor_index);
                            if (j == 0)
                                isto_window.data_name[j] = "ToT";
                            else if (j <= 10)
                                isto_window.data_name[j] = ""+ j + "";
                            else
                                isto_window.data_name[j] = "" + (j - 10) + "";
                        }
                    }
                    else
                    {
                        // With 4 or fewer values, one entry is made per party actor, sized by
                        // actors.Count rather than the data length, and each gets that player's
                        // colour and name.
                        isto_window.colors = new Color[Globals.game_party.actors.Count];
                        isto_window.data_name = new string[Globals.game_party.actors.Count];
                        for (int j = 0; j < Globals.game_party.actors.Count; j++)
                        {
                            if (Globals.game_party.actors.Count > j)
                            {
                                isto_window.colors[j] = p.player_color(j);
                                isto_window.data_name[j] = Globals.game_party.player_name(j);
                            }
                        }
                    }
                }
                else if (stats_window.istol != null)
                {
                    Game_Party p = Globals.game_party;
                    // Same split as for isto, except the total label carries a trailing space.
                    if (stats_window.istol.Length > 4)
                    {
                        isto_window.colors = new Color[stats_window.istol.Length];
                        isto_window.data_name = new string[stats_window.istol.Length];
                        for (int j = 0; j < isto_window.colors.Length; j++)
                        {
                            isto_window.colors[j] = Globals.game_party.player_color(stats_window.actor_index);
                            if (j == 0)
                                isto_window.data_name[j] = "ToT ";
                            else if (j <= 10)
                                isto_window.data_name[j] = "" + j + "";
                            else
                                isto_window.data_name[j] = "" + (j - 10) + "";
                        }
                    }
                    else
                    {
                        // This branch builds one colour and one name per value, filled only for
                        // values that have a matching party member.
                        isto_window.colors = new Color[stats_window.istol.Length];
                        isto_window.data_name = new string[stats_window.istol.Length];
                        for (int j = 0; j < isto_window.colors.Length; j++)
                        {
                            if (Globals.game_party.actors.Count > j)
                            {
                                isto_window.colors[j] = p.player_color(j);
                                isto_window.data_name[j] = Globals.game_party.player_name(j);
                            }
                        }    
                    }
                }
            }

            // The chart window updates every frame, whether or not its data changed.
            isto_window.Update();
        }

        public void update_actor_selection()
        {
            // The return check runs first. If both page buttons register in the same frame, page
            // right wins.
            update_return_scene();

            if (Globals.Input.click(Command.PAGERIGHT))
            {
                Globals.Sound.play_cursor();
                next_actor();
            }
            else if (Globals.Input.click(Command.PAGELEFT))
            {
                Globals.Sound.play_cursor();
                prev_actor();
            }
        }
    }
}
