/*
 * Content reader that loads the item array through Item.LoadArray; an instance already supplied is
 * returned as is, without reading.
 */
using Microsoft.Xna.Framework.Content;

namespace ProjectOne
{
	class CustomItems : ContentTypeReader<global::RPG.Item[]>
	{
		protected override global::RPG.Item[] Read(ContentReader input, global::RPG.Item[] existingInstance)
		{
			if (existingInstance == null)
			{
				existingInstance = global::RPG.Item.LoadArray(input);
			}
			return existingInstance;
		}
	}
}
