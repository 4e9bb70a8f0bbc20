/*
 * Content reader that loads the common event array through CommonEvent.LoadArray; an instance
 * already supplied is returned as is, without reading.
 */
using Microsoft.Xna.Framework.Content;

namespace ProjectOne
{
	class CustomCommonEvents : ContentTypeReader<global::RPG.CommonEvent[]>
	{
		protected override global::RPG.CommonEvent[] Read(ContentReader input, global::RPG.CommonEvent[] existingInstance)
		{
			if (existingInstance == null)
			{
				existingInstance = global::RPG.CommonEvent.LoadArray(input);
			}
			return existingInstance;
		}
	}
}
