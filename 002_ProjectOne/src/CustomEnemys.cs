/*
 * Content reader that loads the enemy array through Enemy.LoadArray; an instance already supplied
 * is returned as is, without reading.
 */
using Microsoft.Xna.Framework.Content;

namespace ProjectOne
{
	class CustomEnemys : ContentTypeReader<global::RPG.Enemy[]>
	{
		protected override global::RPG.Enemy[] Read(ContentReader input, global::RPG.Enemy[] existingInstance)
		{
			if (existingInstance == null)
			{
				existingInstance = global::RPG.Enemy.LoadArray(input);
			}
			return existingInstance;
		}
	}
}
