/*
 * Holds the display state of one numbered on-screen picture and eases it toward target values
 * frame by frame. show places a picture and sets every target to the current value, so nothing
 * animates. move and start_tone_change only set targets and frame counts, and rotate sets a spin
 * speed. update, called once per frame, steps the fades, position, zoom, opacity, tone and angle.
 * An empty name marks the picture as not shown, so update does nothing and erase just clears the
 * name; binary_read and binary_write persist the fields in one fixed order.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using RPG;

namespace ProjectOne {
  public class Game_Picture : IBinarizable {
    
    public int number;
    public string name;
    public int origin;
    public double x;
    public double y;
    public float zoom_x;
    public float zoom_y;
    public double opacity;
    public int blend_type;
    public Color tone = new Color(0,0,0,0);
    public double angle;
    /// <summary>
    /// Frames left in the current move; while it is at least 1, update eases x, y, zoom and opacity
    /// toward the target_ fields.
    /// </summary>
    private int duration;
    private double target_x;
    private double target_y;
    private float target_zoom_x;
    private float target_zoom_y;
    private double target_opacity;
    private Color tone_target = new Color(0,0,0,0);
    /// <summary>
    /// Frames left in the tone change; 0 means the tone is not changing.
    /// </summary>
    private int tone_duration;
    private int rotate_speed;
    public bool fading_in;
    public bool fading_out;

    public Game_Picture() {}

    public Game_Picture(int number) {
      this.number = number;
      name = "";
      origin = 0;
      x = 0.0;
      y = 0.0;

      zoom_x = 100;
      zoom_y = 100;
      opacity = 255.0;
      blend_type = 1;
      duration = 0;
      target_x = x;
      target_y = y;
      target_zoom_x = zoom_x;
      target_zoom_y = zoom_y;
      target_opacity = opacity;
      tone    = new Color(0,0,0,0);
      tone_target    = new Color(0,0,0,0);
      tone_duration = 0;
      angle = 0;
      rotate_speed = 0;
    }

    /// <summary>
    /// Reads fields in exactly the order binary_write writes them, so adding or reordering a field
    /// needs the same change in both methods.
    /// </summary>
    public void binary_read(BinaryReader br) {
      number = br.ReadInt32();
      name = br.ReadString();
      origin = br.ReadInt32();
      x = br.ReadDouble();
      y = br.ReadDouble();
      zoom_x = br.ReadSingle();
      zoom_y = br.ReadSingle();
      opacity = br.ReadDouble();
      blend_type = br.ReadInt32();
      tone = br.ReadColor();
      angle = br.ReadDouble();
      duration = br.ReadInt32();
      target_x = br.ReadDouble();
      target_y = br.ReadDouble();
      target_zoom_x = br.ReadSingle();
      target_zoom_y = br.ReadSingle();
      target_opacity = br.ReadDouble();
      tone_target = br.ReadColor();
      tone_duration = br.ReadInt32();
      rotate_speed = br.ReadInt32();
      fading_in = br.ReadBoolean();
      fading_out = br.ReadBoolean();
    }

    public void show(string name, int origin, int x, int y, int zoom_x, int zoom_y, int opacity, int blend_type)
    {
      this.name = name;
      this.origin = origin;
      this.x = x;
      this.y = y;
      this.zoom_x = zoom_x;
      this.zoom_y = zoom_y;
      this.opacity = opacity;
      this.blend_type = blend_type;
      duration = 0;
      target_x = x;
      target_y = y;
      target_zoom_x = zoom_x;
      target_zoom_y = zoom_y;
      target_opacity = opacity;
      this.tone    = new Color(0,0,0,0);
      this.tone_target    = new Color(0,0,0,0);
      tone_duration = 0;
      angle = 0;
      rotate_speed = 0;
    }

    public void move(int origin, int x, int y, int zoom_x, int zoom_y, int opacity, int blend_type, int duration)
    {
      this.origin = origin;
      target_x = x;
      target_y = y;
      target_zoom_x = zoom_x;
      target_zoom_y = zoom_y;
      target_opacity = opacity;
      this.blend_type = blend_type;
      this.duration = duration;
    }

    public void rotate(int speed)
    {
      rotate_speed = speed;
    }

    /// <summary>
    /// A duration of 0 applies the target tone at once instead of waiting for update.
    /// </summary>
    public void start_tone_change(Color tone, int duration)
    {
      tone_target = tone;
      tone_duration = duration;
      if (tone_duration == 0)
      {
        this.tone = this.tone_target;
      }
    }

    public void erase()
    {
      name = "";
    }

    public void update()
    {
      if (name == "")
      {
        return;
      }
      // Fades step opacity by 25 per frame, clamped to 0..255, and the flag is cleared only on the
      // frame after the bound is reached. For example, opacity 240 becomes 255 on one frame, and
      // fading_in turns off on the next.
      if (fading_in)
      {
        if (opacity != 255)
        {
          opacity += 25;
          opacity = Math.Min(255, opacity);
        }
        else
          fading_in = false;
      }
      else if (fading_out)
      {
        if (opacity != 0)
        {
          opacity -= 25;
          opacity = Math.Max(0, opacity);
        }
        else
        {
          // A finished fade-out erases the picture and returns, so no movement, tone or rotation
          // step runs on that frame.
          fading_out = false;
          erase();
          return;
        }
      }

      if (duration >= 1)
      {
        int d = duration;
        // Each step moves 1/d of the remaining distance, so the value lands on the target after
        // exactly d frames: x going from 0 toward 100 with d 4 gives 25, 50, 75, 100.
        x = (x * (d - 1) + target_x) / d;
        y = (y * (d - 1) + target_y) / d;
        zoom_x = (zoom_x * (d - 1) + target_zoom_x) / (float)d;
        zoom_y = (zoom_y * (d - 1) + target_zoom_y) / (float)d;
        opacity = (opacity * (d - 1) + target_opacity) / d;
        duration -= 1;
      }
      if (tone_duration >= 1)
      {
        int d = tone_duration;
        // Channels are bytes, so the blend uses integer division and the cast truncates; at d 1
        // the channel equals the target exactly.
        tone.R  = ((byte)((this.tone.R   * (d - 1) + tone_target.R)   / d));
        tone.G= ((byte)((this.tone.G   * (d - 1) + tone_target.G)   / d));
        tone.B = ((byte)((this.tone.B  * (d - 1) + tone_target.B) / d));
        tone.A = ((byte)((this.tone.A  * (d - 1) + tone_target.A) / d));
        tone_duration -= 1;
      }
      if (rotate_speed != 0)
      {
        // The angle advances by half the speed per frame and is wrapped into 0 up to 360; with
        // speed -4 and angle 1, the angle becomes -1, then 359.
        angle += rotate_speed / 2.0;
        while (angle < 0)
          angle += 360.0;
        angle %= 360;
      }
    }


    public void binary_write(BinaryWriter bw) {
      bw.Write(number);
      bw.Write(name);
      bw.Write(origin);
      bw.Write(x);
      bw.Write(y);
      bw.Write(zoom_x);
      bw.Write(zoom_y);
      bw.Write(opacity);
      bw.Write(blend_type);
      bw.Write(tone.PackedValue);
      bw.Write(angle);
      bw.Write(duration);
      bw.Write(target_x);
      bw.Write(target_y);
      bw.Write(target_zoom_x);
      bw.Write(target_zoom_y);
      bw.Write(target_opacity);
      bw.Write(tone_target.PackedValue);
      bw.Write(tone_duration);
      bw.Write(rotate_speed);
      bw.Write(fading_in);
      bw.Write(fading_out);
    }
  }
  }
