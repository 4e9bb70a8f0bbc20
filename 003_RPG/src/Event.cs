/*
 * Stores a map event with its pages, and each page's activation conditions and graphic, in the
 * binary database. Event writes its own fields and then the pages array; each Page writes its
 * Condition, Graphic and MoveRoute as nested records before its settings and command list. Every
 * binary_read mirrors its writer's order exactly, so a field added or moved on one side must be
 * matched on the other.
 */
using System.IO;

namespace RPG
{
	/// <summary>
	/// A map event as RGSS Event. toDraw: the event has a sprite and is updated every frame (only
	/// such events move or run parallel pages); isFixed: a drawn event that never changes, baked
	/// into the tilemap and updated once.
	/// </summary>
	public class Event : IBinarizable
	{
		public int id;
		public string name = "";
		public int x, y;
		public bool toDraw = true;
		public bool isFixed;
		/// <summary>
		/// A new event starts with one default page, so pages holds at least one entry until
		/// binary_read replaces it.
		/// </summary>
		public Page[] pages = new Page[] { new Page() };

		public Event() { }
		/// <summary>
		/// Builds the event straight from the stream, as Map.binary_read does for each entry of its
		/// events dictionary, with no presence flag read first.
		/// </summary>
		public Event(BinaryReader br)
		{
			binary_read(br);
		}
		public void binary_write(BinaryWriter bw)
		{
			bw.Write(id);
			bw.WriteText(name);
			bw.Write(x);
			bw.Write(y);
			bw.Write(toDraw);
			bw.Write(isFixed);
			pages.binary_write(bw);
		}
		public void binary_read(BinaryReader br)
		{
			id = br.ReadInt32();
			name = br.ReadText();
			x = br.ReadInt32();
			y = br.ReadInt32();
			toDraw = br.ReadBoolean();
			isFixed = br.ReadBoolean();
			// A page slot whose presence flag was false reads back null, so code walking pages can
			// meet null entries.
			pages = br.ReadArray<Page>();
		}
		public class Page : IBinarizable
		{
			public Condition condition = new Condition();
			public Graphic graphic = new Graphic();
			public int move_type;
			public int move_speed = 3;
			public int move_frequency = 3;
			public MoveRoute move_route = new MoveRoute();
			public bool walk_anime = true;
			public bool step_anime;
			public bool direction_fix;
			public bool through;
			public int priority_type;
			public int trigger;
			public EventCommand[] list = new EventCommand[] { new EventCommand() };

			public void binary_write(BinaryWriter bw)
			{
				// condition, graphic and move_route go out through their own binary_write with no
				// presence flag ahead, so each must be non-null when the page is written.
				condition.binary_write(bw);
				graphic.binary_write(bw);
				bw.Write(move_type);
				bw.Write(move_speed);
				bw.Write(move_frequency);
				move_route.binary_write(bw);
				bw.Write(walk_anime);
				bw.Write(step_anime);
				bw.Write(direction_fix);
				bw.Write(through);
				bw.Write(priority_type);
				bw.Write(trigger);
				list.binary_write(bw);
			}
			public void binary_read(BinaryReader br)
			{
				condition = br.ReadIBinarizable<Condition>();
				graphic = br.ReadIBinarizable<Graphic>();
				move_type = br.ReadInt32();
				move_speed = br.ReadInt32();
				move_frequency = br.ReadInt32();
				move_route = br.ReadIBinarizable<MoveRoute>();
				walk_anime = br.ReadBoolean();
				step_anime = br.ReadBoolean();
				direction_fix = br.ReadBoolean();
				through = br.ReadBoolean();
				priority_type = br.ReadInt32();
				trigger = br.ReadInt32();
				list = br.ReadArray<EventCommand>();
			}

			public class Condition : IBinarizable
			{
				/// <summary>
				/// Each *_valid flag is stored apart from its id, so an id keeps its value while
				/// its check is switched off.
				/// </summary>
				public bool switch1_valid, switch2_valid, variable_valid, self_switch_valid, item_valid, actor_valid;
				public int switch1_id = 1, switch2_id = 1, variable_id = 1, variable_value, item_id = 1, actor_id = 1;
				public char self_switch_ch = 'A';

				public void binary_write(BinaryWriter bw)
				{
					bw.Write(switch1_valid);
					bw.Write(switch2_valid);
					bw.Write(variable_valid);
					bw.Write(self_switch_valid);
					bw.Write(item_valid);
					bw.Write(actor_valid);
					bw.Write(switch1_id);
					bw.Write(switch2_id);
					bw.Write(variable_id);
					bw.Write(variable_value);
					bw.Write(item_id);
					bw.Write(actor_id);
					// BinaryWriter.Write(char) encodes the character with the writer's text
					// encoding and ReadChar decodes with the reader's, so both streams must use
					// the same encoding.
					bw.Write(self_switch_ch);
				}
				public void binary_read(BinaryReader br)
				{
					switch1_valid = br.ReadBoolean();
					switch2_valid = br.ReadBoolean();
					variable_valid = br.ReadBoolean();
					self_switch_valid = br.ReadBoolean();
					item_valid = br.ReadBoolean();
					actor_valid = br.ReadBoolean();
					switch1_id = br.ReadInt32();
					switch2_id = br.ReadInt32();
					variable_id = br.ReadInt32();
					variable_value = br.ReadInt32();
					item_id = br.ReadInt32();
					actor_id = br.ReadInt32();
					self_switch_ch = br.ReadChar();
				}
			}

			public class Graphic : IBinarizable
			{
				public int tile_id;
				public string character_name = "";
				public int character_index;
				public int direction = 2;
				public int pattern;

				public void binary_write(BinaryWriter bw)
				{
					bw.Write(tile_id);
					// WriteText puts a presence flag first, so a null character_name comes back
					// null rather than empty.
					bw.WriteText(character_name);
					bw.Write(character_index);
					bw.Write(direction);
					bw.Write(pattern);
				}
				public void binary_read(BinaryReader br)
				{
					tile_id = br.ReadInt32();
					character_name = br.ReadText();
					character_index = br.ReadInt32();
					direction = br.ReadInt32();
					pattern = br.ReadInt32();
				}
			}
		}
	}
}
