/*
 * Content reader that loads the armor array through Armor.LoadArray; an instance already supplied
 * is returned as is, without reading.
 */
using Microsoft.Xna.Framework.Content;

namespace ProjectOne
{
	class CustomArmors : ContentTypeReader<global::RPG.Armor[]>
	{
		protected override global::RPG.Armor[] Read(ContentReader input, global::RPG.Armor[] existingInstance)
		{
			if (existingInstance == null)
			{
				existingInstance = global::RPG.Armor.LoadArray(input);
			}
			return existingInstance;
		}
	}
}
