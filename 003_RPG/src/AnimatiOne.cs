/*
 * Groups a list of animation events with an AnimationSetting, which holds no data; the constructor
 * keeps the list it is given, not a copy.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace RPG
{
    public class AnimatiOne
    {
        public AnimationSetting setting;
        public List<AnimationEvent> events = new List<AnimationEvent>();

        public AnimatiOne(List<AnimationEvent> events)
        {
            this.events = events;
            setting = new AnimationSetting();
        }
    }

    public class AnimationSetting
    {
        public AnimationSetting()
        {
        }
    }
}
