/*
 * Content reader that loads the area array through Area.LoadArray; an instance already supplied is
 * returned as is, without reading.
 */
using Microsoft.Xna.Framework.Content;

namespace ProjectOne
{
	class CustomAreas : ContentTypeReader<global::RPG.Area[]>
	{
		protected override global::RPG.Area[] Read(ContentReader input, global::RPG.Area[] existingInstance)
		{
			if (existingInstance == null)
			{
				existingInstance = global::RPG.Area.LoadArray(input);
			}
			return existingInstance;
		}
	}
}
