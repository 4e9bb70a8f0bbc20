using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ProjectOne
{
    /// <summary>
    /// Leaves a fading trail of copies behind a moving sprite: the last `length` positions it
    /// passed since startTime, the newest most opaque.
    /// </summary>
    internal class StarTrailGenerator
    {
        Moving_Sprite sprite;
        float startTime;
        int length;
        List<Vector2> positions = new List<Vector2>();
        List<float> rotations = new List<float>();

        public StarTrailGenerator(Moving_Sprite sprite, float startTime, int length)
        {
            this.sprite = sprite;
            this.startTime = startTime;
            this.length = length;
        }

        public void update(float time, Vector2 position)
        {
            if (time < startTime || length <= 0) return;
            positions.Insert(0, position);
            rotations.Insert(0, sprite.rotation);
            if (positions.Count > length)
            {
                positions.RemoveAt(length);
                rotations.RemoveAt(length);
            }
        }

        public void Draw()
        {
            for (int i = 1; i < positions.Count; i++)
                sprite.DrawAt(positions[i], rotations[i], (byte)(255 * (length - i) / (length + 1)));
        }
    }
}
