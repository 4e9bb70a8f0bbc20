/*
 * Content reader that loads the class array through Class.LoadArray; an instance already supplied
 * is returned as is, without reading.
 */
using Microsoft.Xna.Framework.Content;

namespace ProjectOne
{
	class CustomClasses : ContentTypeReader<global::RPG.Class[]>
	{
		protected override global::RPG.Class[] Read(ContentReader input, global::RPG.Class[] existingInstance)
		{
			if (existingInstance == null)
			{
				existingInstance = global::RPG.Class.LoadArray(input);
			}
			return existingInstance;
		}
	}
}
