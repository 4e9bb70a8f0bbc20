/*
 * Holds the screen-wide effects a scene draws: brightness fades, color tone, flash, shake offset,
 * weather and a list of pictures (20 after clear, at most 20 after loading). Commands such as
 * start_tone_change, start_flash, start_shake and weather set a target and a frame count. update,
 * called once per frame, then moves each effect one step. With d frames left, a value moves 1/d of
 * its remaining distance, so it lands exactly on the target on the last frame. binary_write and
 * binary_read store every field, including pending targets and counters, in one fixed order, so an
 * effect resumes mid-way after loading.
 */
using System;
using System.Collections.Generic;
using System.IO;

using RPG;

namespace ProjectOne
{
    public class Game_Screen : IBinarizable
    {
        /// <summary>
        /// Current brightness, 255 after clear; the fades move it toward 0 or toward 255.
        /// </summary>
        public byte brightness;
        public MyTone tone;
        public MyColor flash_color;
        /// <summary>
        /// Current shake offset. update_shake swings it between -2 and +2 times shake_power, and
        /// binary_read clamps a loaded value into that band.
        /// </summary>
        public float shake;
        public List<Game_Picture> pictures;
        public int weather_type;
        public double weather_max;
        /// <summary>
        /// Pending weather type. weather_type takes this value when update_weather's countdown
        /// ends, or at once when weather is called with a zero duration.
        /// </summary>
        private int weather_type_target;
        private double weather_max_target;
        private int weather_duration;
        private int fadeout_duration          ;
        private int fadein_duration           ;
        private MyTone tone_target             ;
        private int tone_duration             ;
        private int flash_duration            ;
        private int shake_power               ;
        private int shake_speed               ;
        private int shake_duration            ;
        /// <summary>
        /// Sign of each shake step, kept at 1 or -1; update_shake flips it when the offset passes
        /// either bound.
        /// </summary>
        private int shake_direction = 1            ;

        public Game_Screen()
        {
            clear();
        }

        public void binary_read(BinaryReader br)
        {
            brightness = br.ReadByte();
            tone = new MyTone(br);
            flash_color = new MyColor(br);
            shake = br.ReadSingle();

            // Expects a count, then for each entry a flag saying whether a picture follows.
            // Entries flagged false are kept as null so later pictures keep their positions.
            int i = br.ReadInt32();
            pictures = new List<Game_Picture>(i);
            for (int j = 0; j < i; j++)
            {
                if (br.ReadBoolean())
                {
                    Game_Picture p = new Game_Picture();
                    p.binary_read(br);
                    pictures.Add(p);
                }
                else
                {
                    pictures.Add(null);
                }
            }
            // Drops entries from the front until at most 20 remain, the count clear creates.
            while (pictures.Count > 20)
            {
                pictures.RemoveAt(0);
            }
            weather_type = br.ReadInt32();
            weather_max = br.ReadDouble();
            weather_type_target = br.ReadInt32();
            weather_max_target = br.ReadDouble();
            weather_duration = br.ReadInt32();

            fadeout_duration =  br.ReadInt32()            ;
            fadein_duration  = br.ReadInt32()             ;
            tone_target      = new MyTone(br)             ;
            tone_duration    = br.ReadInt32()             ;
            flash_duration   = br.ReadInt32()             ;
            shake_power      = br.ReadInt32()             ;
            shake_speed      = br.ReadInt32()             ;
            shake_duration   = br.ReadInt32()             ;
            shake_direction  = br.ReadInt32()             ;
            // Clamps the loaded offset to plus or minus 2 * shake_power, the band update_shake
            // swings within; e.g. power 3 limits it to -6..6.
            shake = Math.Max(-shake_power * 2, Math.Min(shake_power * 2, shake));
        }

        /// <summary>
        /// Resets every effect: full brightness, neutral tone, transparent flash, no shake, no
        /// weather, and 20 fresh pictures numbered 0 to 19.
        /// </summary>
        public void clear()
        {
            brightness = 255;
            this.fadeout_duration = 0;
            this.fadein_duration = 0;
            this.tone = new MyTone(0, 0, 0, 0);
            this.tone_target = new MyTone(0, 0, 0, 0);
            this.tone_duration = 0;
            this.flash_color = new MyColor(0, 0, 0, 0);
            this.flash_duration = 0;
            this.shake_power = 0;
            this.shake_speed = 0;
            this.shake_duration = 0;
            this.shake_direction = 1;
            this.shake = 0;
            this.pictures = new List<Game_Picture>();
            for (int i = 0; i < 20; i++)
            {
                this.pictures.Add(new Game_Picture(i));
            }
            this.weather_type = 0;
            this.weather_max = 0.0;
            this.weather_type_target = 0;
            this.weather_max_target = 0.0;
            this.weather_duration = 0;
        }

        /// <summary>
        /// A zero duration applies a copy of the tone at once (update_tone changes this.tone in
        /// place, which must not reach the command's tone); otherwise update_tone eases toward it
        /// over that many frames.
        /// </summary>
        public void start_tone_change(MyTone tone, int duration)
        {
            tone_target = tone;
            tone_duration = duration;
            if (tone_duration == 0)
            {
                this.tone = new MyTone(tone.red, tone.green, tone.blue, tone.gray);
            }
        }

        public void start_flash(MyColor color, int duration)
        {
            this.flash_color = color;
            this.flash_duration = duration;
        }

        public void start_shake(int power, int speed, int duration)
        {
            // Power is kept as a magnitude because the step's direction comes from shake_direction
            // and the bounds are plus or minus 2 * power. The rumble gets the signed power / 10
            // (e.g. power 5 gives 0.5) for the same duration.
            this.shake_power = Math.Abs(power);
            this.shake_speed = speed;
            this.shake_duration = duration;
            Globals.Input.set_rumble(power / 10f, duration);
        }

        /// <summary>
        /// A nonzero type switches at once, while a switch to 0 keeps the old type until the fade
        /// ends, so the effect can thin out. weather_max blends to the target in update_weather,
        /// or is set straight to it when the duration is 0.
        /// </summary>
        public void weather(int type, int power, int duration)
        {
            this.weather_type_target = type;
            if (this.weather_type_target != 0)
            {
                this.weather_type = this.weather_type_target;
            }
            if (this.weather_type_target == 0)
            {
                this.weather_max_target = 0.0;
            }
            else
            {
                // Power 0 gives a target of 4 and power 9 gives 40; type 0 always targets 0.
                this.weather_max_target = (power + 1) * 4.0;
            }
            this.weather_duration = duration;
            if (this.weather_duration == 0)
            {
                this.weather_type = this.weather_type_target;
                this.weather_max = this.weather_max_target;
            }
        }

        /// <summary>
        /// Advances every effect by one frame. Fadeout runs before fadein, so if both counters run
        /// in the same frame, the fade-in step works on the brightness the fade-out just produced.
        /// </summary>
        public void update()
        {
            update_fadeout();
            update_fadein();
            update_tone();
            update_flash();
            update_shake();
            update_weather();
            update_pictures();
        }

        public void update_fadeout()
        {
            if (this.fadeout_duration >= 1)
            {
                double d = this.fadeout_duration;
                // E.g. brightness 255 over 3 frames gives 255*2/3 = 170, then 170*1/2 = 85, then
                // 85*0/1 = 0.
                this.brightness = (byte)(this.brightness * (d - 1) / d);
                this.fadeout_duration--;
            }
        }

        public void update_fadein()
        {
            if (this.fadein_duration >= 1)
            {
                double d = this.fadein_duration;
                // Blends toward 255. From 0 over 3 frames this gives 255/3 = 85, then (85+255)/2 =
                // 170, then exactly 255 when d is 1.
                this.brightness = (byte)((this.brightness * (d - 1) + 255) / d);
                this.fadein_duration--;
            }
        }

        public void update_tone()
        {
            if (this.tone_duration >= 1)
            {
                int d = this.tone_duration;
                // Each channel closes a 1/d share of its remaining gap; red 0 toward 90 over 3
                // frames gives 30, 60, then 90.
                this.tone.red = (this.tone.red * (d - 1) + this.tone_target.red) / d;
                this.tone.green = (this.tone.green * (d - 1) + this.tone_target.green) / d;
                this.tone.blue = (this.tone.blue * (d - 1) + this.tone_target.blue) / d;
                this.tone.gray = (this.tone.gray * (d - 1) + this.tone_target.gray) / d;
                this.tone_duration--;
            }
        }

        public void update_flash()
        {
            if (this.flash_duration >= 1)
            {
                double d = this.flash_duration;
                // Only alpha fades while the color stays. Alpha reaches 0 on the last frame
                // because d - 1 is 0 there.
                this.flash_color.alpha = (float)(this.flash_color.alpha * (d - 1) / d);
                this.flash_duration--;
            }
        }

        public void update_shake()
        {
            // Keeps running after the duration ends until the offset returns to 0, so the screen
            // settles at rest instead of stopping off-center.
            if (this.shake_duration >= 1 || this.shake != 0)
            {
                // Step for this frame; e.g. power 5 and speed 4 give 2.0 per frame, with bounds of
                // plus or minus 10.
                double d = (this.shake_power * this.shake_speed * this.shake_direction) / 10.0;
                // On the last frame of the duration, or once it is spent, a step that would carry
                // the offset across zero snaps it to 0 instead, ending the shake at rest.
                if (this.shake_duration <= 1 && this.shake * (this.shake + d) < 0)
                {
                    this.shake = 0;
                }
                else
                {
                    this.shake += (float)d;
                }
                if (this.shake > this.shake_power * 2)
                {
                    this.shake_direction = -1;
                }
                if (this.shake < -this.shake_power * 2)
                {
                    this.shake_direction = 1;
                }
                // The counter stops at 0 while the offset keeps settling; the outer test relies on
                // this.
                if (this.shake_duration >= 1)
                {
                    this.shake_duration--;
                }
            }
        }

        public void update_weather()
        {
            if (this.weather_duration >= 1)
            {
                int d = this.weather_duration;
                // Same 1/d blend as the tone; e.g. 0 toward 40 over 4 frames gives 10, 20, 30, 40.
                this.weather_max = (this.weather_max * (d - 1) + this.weather_max_target) / d;
                this.weather_duration--;
                if (this.weather_duration == 0)
                {
                    this.weather_type = this.weather_type_target;
                }
            }
        }

        public void update_pictures()
        {
            foreach (Game_Picture p in this.pictures)
            {
                p.update();
            }
        }

        /// <summary>
        /// Writes fields in exactly the order binary_read consumes them. Adding or moving a field
        /// means changing both methods together, or saved data is read into the wrong fields.
        /// </summary>
        public void binary_write(BinaryWriter bw)
        {
            bw.Write(brightness);
            tone.binary_write(bw);
            flash_color.binary_write(bw);
            bw.Write(shake);
            pictures.binary_write(bw);
            bw.Write(weather_type);
            bw.Write(weather_max);
            bw.Write(weather_type_target);
            bw.Write(weather_max_target);
            bw.Write(weather_duration);

            bw.Write(fadeout_duration);
            bw.Write(fadein_duration);
            tone_target.binary_write(bw);
            bw.Write(tone_duration);
            bw.Write(flash_duration);
            bw.Write(shake_power);
            bw.Write(shake_speed);
            bw.Write(shake_duration);
            bw.Write(shake_direction);
        }
    }
}
