/*
 * A command window whose entries each run a matching delegate: Update handles accept and cancel
 * input with bounds checks, while processChoice runs the selected entry directly.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne {
	class Window_Action : Window_Command {
		public Action[] actions;
		private string[] helps;
		public bool cancellable;
        public bool suppress_sound;

        public Window_Action(int stdw, string[] commands, Action[] actions, int cmax, int rmax, int spacing) : base(stdw, commands, cmax, rmax, spacing) {
			this.actions = actions;
		}

		public Window_Action(int stdw, string[] commands, Action[] actions, string[] helps, int cmax, int rmax, int spacing) : base(stdw, commands, cmax, rmax, spacing) {
			this.actions = actions;
			this.helps = helps;
		}

		public void initialize(int width, string[] commands, Action[] actions, int column_max, int row_max, int spacing) {
			this.actions = actions;
			base.initialize(width, commands, column_max, row_max, spacing);
			center();
		}

		public void processChoice() {
			processChoice(false);
		}

        internal event Action cancelled;

        /// <summary>
        /// Unlike Update, this does no bounds or null checks, so index, enabledChoices and actions
        /// must line up; a disabled entry only plays the buzzer unless muted.
        /// </summary>
        public void processChoice(bool mute) {
			if (enabledChoices[index]) {
				if (!mute)
					Globals.Sound.play_decision();
				actions[index]();
			} else {
				if (!mute)
					Globals.Sound.play_buzzer();
			}

		}

		public override void Dispose() {
			actions = null;
			base.Dispose();
		}


		public override void Update() {
			base.Update();
			if (visible && active) {
				if (Globals.Input.click(Command.ACCEPT)) {
					// Accept needs a valid index, an enabled entry and a non-null action; anything
					// else plays the buzzer.
					if (index >= 0
						&& enabledChoices != null
						&& index < enabledChoices.Length
						&& enabledChoices[index]
						&& actions != null
						&& index < actions.Length
						&& actions[index] != null) {
						if(!suppress_sound)
							Globals.Sound.play_decision();
						actions[index]();
						Globals.Input.Update();
					} else {
						Globals.Sound.play_buzzer();
					}
				} else if (cancellable) {
					if (Globals.Input.click(Command.BACK)) {
						close();
						active = false;
						cancelled?.Invoke();
					}
				}
			}
		}
	}
}
