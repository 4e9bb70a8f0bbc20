/*
 * Holds battle-screen flash and shake state in static fields. start_flash and start_shake set the
 * parameters, and update_flash and update_shake each advance them by one step, so they are meant
 * to be called once per frame. Drawing code reads premultiplied_flash_color while flash_visible is
 * true, and reads shake as the current offset.
 */
using Microsoft.Xna.Framework;

namespace ProjectOne
{
    public static class BattleScreenHelper
    {
        public static Vector4 flash_color;
        public static Color premultiplied_flash_color;
        static int flash_duration;
        static int shake_power;
        static int shake_speed;
        static int shake_duration;
        static int shake_direction = 1;
        public static float shake;

        public static void start_flash(Color color, int duration)
        {
            flash_color = color.ToVector4();
            flash_duration = duration;
        }

        public static void update_flash()
        {
            if (flash_duration > 0)
            {
                float a = flash_duration;
                // Scales the starting colour by (n-1)/n, where n is the number of frames left.
                // With 4 frames the factors are 3/4, 2/3, 1/2 and then 0, so the flash fades out
                // completely on its last frame.
                premultiplied_flash_color = new Color((flash_color * (a - 1)) / a);
                flash_duration -= 1;
            }
        }

        public static bool flash_visible { get { return flash_duration > 0; } }

        public static void start_shake(int power, int speed, int duration)
        {
            shake_power = System.Math.Abs(power);
            shake_speed = speed;
            shake_duration = duration;
            // Taking the sign of an absolute value gives 1 for any nonzero power and 0 for power
            // 0, and a direction of 0 leaves shake still.
            shake_direction = System.Math.Sign(shake_power);
            Globals.Input.set_rumble(power + 0.1f, duration + 5);
        }

        public static void update_shake()
        {
            if (shake_duration < 1 && shake == 0) return;
            var delta = (float)shake_power * shake_speed * shake_direction / 20;
            // Once the duration is used up, a step that would carry shake across zero snaps it to
            // 0 instead, so the shake ends at rest.
            if (shake_duration <= 1 && shake * (shake + delta) < 0)
            { shake = 0; }
            else
            { shake += (float)shake_power * shake_speed * shake_direction / 20; }
            if (shake > shake_power) { shake_direction = -1; }
            if (shake < -shake_power) { shake_direction = 1; }
            if (shake_duration >= 1) { shake_duration -= 1; }
        }
    }
}
