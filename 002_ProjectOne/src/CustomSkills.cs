/*
 * Content reader that loads the skill array through Skill.LoadArray; an instance already supplied
 * is returned as is, without reading.
 */
using Microsoft.Xna.Framework.Content;

namespace ProjectOne
{
	class CustomSkills : ContentTypeReader<global::RPG.Skill[]>
	{
		protected override global::RPG.Skill[] Read(ContentReader input, global::RPG.Skill[] existingInstance)
		{
			if (existingInstance == null)
			{
				existingInstance = global::RPG.Skill.LoadArray(input);
			}
			return existingInstance;
		}
	}
}
