/*
 * Content reader that loads the map info array through MapInfo.LoadArray; an instance already
 * supplied is returned as is, without reading.
 */
using Microsoft.Xna.Framework.Content;

namespace ProjectOne
{
	class CustomMapInfos : ContentTypeReader<global::RPG.MapInfo[]>
	{
		protected override global::RPG.MapInfo[] Read(ContentReader input, global::RPG.MapInfo[] existingInstance)
		{
			if (existingInstance == null)
			{
				existingInstance = global::RPG.MapInfo.LoadArray(input);
			}
			return existingInstance;
		}
	}
}
