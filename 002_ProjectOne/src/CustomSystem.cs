/*
 * Content reader that constructs the System object straight from the stream, unless an instance is
 * supplied, which is returned as is.
 */
using Microsoft.Xna.Framework.Content;

namespace ProjectOne {
	class CustomSystem : ContentTypeReader<RPG.System> {
		protected override RPG.System Read (ContentReader input, RPG.System existingInstance) {
			if (existingInstance == null) {
				existingInstance = new RPG.System (input);
			}
			return existingInstance;
		}
	}
}
