/*
 * Content reader that loads the weapon array through Weapon.LoadArray; an instance already
 * supplied is returned as is, without reading.
 */
using Microsoft.Xna.Framework.Content;

namespace ProjectOne
{
	class CustomWeapons : ContentTypeReader<global::RPG.Weapon[]>
	{
		protected override global::RPG.Weapon[] Read(ContentReader input, global::RPG.Weapon[] existingInstance)
		{
			if (existingInstance == null)
			{
				existingInstance = global::RPG.Weapon.LoadArray(input);
			}
			return existingInstance;
		}
	}
}
