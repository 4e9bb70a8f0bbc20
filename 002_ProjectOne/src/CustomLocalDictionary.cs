/*
 * Content pipeline reader that builds a LocalDictionary from the content stream only when no
 * instance is supplied; an existing instance is returned unread.
 */
using Common;
using Microsoft.Xna.Framework.Content;

namespace ProjectOne {
    class CustomLocalDictionary : ContentTypeReader<LocalDictionary> {
        protected override LocalDictionary Read(ContentReader input, LocalDictionary existingInstance) {
            if (existingInstance == null)
                existingInstance = new LocalDictionary(input);

            return existingInstance;
        }
    }
}
