using System.Linq;
using Xunit;

namespace ProjectOne.Tests
{
	[Collection("Globals")]
	public class StartJobTests
	{
		/// <summary>
		/// The start job: the database loads through Scene_Loading, the title is built from it
		/// and, with no saves, its first update starts the game on the start map.
		/// </summary>
		[Fact]
		public void Title_quick_starts_a_new_game_from_the_loaded_database_when_there_are_no_saves()
		{
			GameSetup.LoadDatabase();
			Assert.True(Scene_Loading._load_thread_finished);
			Assert.NotEmpty(Globals.data_troops);
			Assert.NotNull(Globals.item_dictionary);
			Assert.False(Scene_Title.has_saves);

			var title = new Scene_Title(false, true);
			title.Update();

			Assert.Equal(Globals.data_system.start_map_id, Globals.game_map.map_id);
			Assert.Equal(Globals.data_system.start_x, Globals.game_player.x);
			Assert.Equal(Globals.data_system.start_y, Globals.game_player.y);
			Assert.Equal(Globals.data_system.party_members.Length, Globals.game_party.members().Count);
			Assert.Equal(Globals.data_actors[Globals.data_system.party_members[0] - 1].name, Globals.game_party.members().First().name);
		}
	}
}
