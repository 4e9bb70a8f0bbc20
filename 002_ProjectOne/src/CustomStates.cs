/*
 * Content reader that loads the state array through State.LoadArray; an instance already supplied
 * is returned as is, without reading.
 */
using Microsoft.Xna.Framework.Content;

namespace ProjectOne
{
	class CustomStates : ContentTypeReader<global::RPG.State[]>
	{
		protected override global::RPG.State[] Read(ContentReader input, global::RPG.State[] existingInstance)
		{
			if (existingInstance == null)
			{
				existingInstance = global::RPG.State.LoadArray(input);
			}
			return existingInstance;
		}
	}
}
