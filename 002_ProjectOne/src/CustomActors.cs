/*
 * Content reader that loads the actor array through Actor.LoadArray; an instance already supplied
 * is returned as is, without reading.
 */
using Microsoft.Xna.Framework.Content;

namespace ProjectOne
{
	class CustomActors : ContentTypeReader<global::RPG.Actor[]>
	{
		protected override global::RPG.Actor[] Read(ContentReader input, global::RPG.Actor[] existingInstance)
		{
			if (existingInstance == null)
			{
				existingInstance = global::RPG.Actor.LoadArray(input);
			}
			return existingInstance;
		}
	}
}
