/*
 * Content reader that loads the troop array through Troop.LoadArray; an instance already supplied
 * is returned as is, without reading.
 */
using Microsoft.Xna.Framework.Content;

namespace ProjectOne
{
	class CustomTroops : ContentTypeReader<global::RPG.Troop[]>
	{
		protected override global::RPG.Troop[] Read(ContentReader input, global::RPG.Troop[] existingInstance)
		{
			if (existingInstance == null)
			{
				existingInstance = global::RPG.Troop.LoadArray(input);
			}
			return existingInstance;
		}
	}
}
