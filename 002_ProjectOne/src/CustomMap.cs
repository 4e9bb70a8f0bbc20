/*
 * Content reader that constructs a Map from the stream and then calls DigestParameters on it; an
 * instance already supplied is returned untouched.
 */
using Microsoft.Xna.Framework.Content;

namespace ProjectOne
{
	class CustomMap : ContentTypeReader<global::RPG.Map>
	{
		protected override global::RPG.Map Read(ContentReader input, global::RPG.Map existingInstance)
		{
			if (existingInstance == null)
			{
				existingInstance = new global::RPG.Map(input);
				existingInstance.DigestParameters();
			}
			return existingInstance;
		}
	}
}
