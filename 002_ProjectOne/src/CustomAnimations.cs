/*
 * Content reader that loads the animation array through Animation.LoadArray; an instance already
 * supplied is returned as is, without reading.
 */
using Microsoft.Xna.Framework.Content;

namespace ProjectOne
{
	class CustomAnimations : ContentTypeReader<global::RPG.Animation[]>
	{
		protected override global::RPG.Animation[] Read(ContentReader input, global::RPG.Animation[] existingInstance)
		{
			if (existingInstance == null)
			{
				existingInstance = global::RPG.Animation.LoadArray(input);
			}
			return existingInstance;
		}
	}
}
