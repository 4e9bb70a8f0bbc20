/*
 * Holds the four battle commands, attack, skill, guard and item; setup rebuilds them for a
 * battler, using the class's skill name for actors, and the enable helpers toggle all of them.
 */
namespace ProjectOne {
	//####################################################################################################
	// ** Window_ActorCommand
	//----------------------------------------------------------------------------------------------------
	//  This window is for selecting actor command on actor command window.
	//####################################################################################################
	class Window_ActorCommand : Window_Command {
		public Window_ActorCommand() {
			initialize();
		}

		public void initialize() {
			// Starts with no commands, one column, four rows and WLH spacing, and is left
			// inactive.
			base.initialize(128, new string[] { }, 1,4, WLH);
			active = false;
		}

		public void setup(Game_Battler battler) {
			string attackName = Vocab.attack;
			string skillName = Vocab.skill;
			string guardName = Vocab.guard;
			string itemName = Vocab.item;

			Game_Actor actor = null;
			if(battler is Game_Actor) {
				actor = (Game_Actor)battler;
				// Non-actor battlers and classes without a valid skill name keep the default skill
				// label.
				if (actor.data_class.skill_name_valid) {
					skillName = actor.data_class.skill_name;
				}
			}

			commands = new string[]{attackName, skillName, guardName, itemName};
			item_max = 4;
			enabledChoices = new bool[commands.Length];
			for (int i = 0; i < enabledChoices.Length; i++)
				enabledChoices[i] = true;

			// Every call re-enables all four entries and resets the selection to the first.
			index = 0;
			
		}

		internal void disableAll() {
			for (int i = 0; i < enabledChoices.Length; i++) {
				enabledChoices[i] = false;
			}
		}

		internal void enableAll() {
			for (int i = 0; i < enabledChoices.Length; i++) {
				enabledChoices[i] = true;
			}
		}
	}
}
