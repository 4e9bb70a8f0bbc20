/*
 * A one-line message window that appears for 180 frames after each set_text call and then hides
 * itself, scrolling text that is too long to fit.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
	/// <summary>
	/// Message window (1 line)
	/// </summary>
	internal class Window_AchiMessage : Window_Base
	{
		public int timeTemp;
		public bool haveToStop;

		protected string text;
		protected int align;
		public int scrolling_time;
		private Texture2D achi_icons;
		private int icon;

		private int time_Max = 180;
		


		private static int max_drawable_length = 48;

		public Window_AchiMessage()
		{
			scrolling_time = 0;
			timeTemp = 0;
			visible = false;
			initialize();
		}

		public void initialize()
		{
			base.initialize(new Rectangle(0, 0, 544, Window_Base.WLH + 32));
		}

		/// <summary>
		/// The timer restarts on every call, even with the same text and alignment; the color, text
		/// and icon are replaced only when the text or alignment differ.
		/// </summary>
		public void set_text(string text, int align, int icon)
		{
			if (this.text != text || this.align != align)
			{
				fontColor = normal_color;
				this.text = text;
				this.align = align;
				this.icon = icon;
			}
			timeTemp = time_Max;
			visible = true;
		}

		public override void Update()
		{
			// scrolling_time wraps at 6000 and feeds the scroll offset in Draw.
			scrolling_time = (scrolling_time + 1) % 6000;			
			if (timeTemp > 0)
			{
				visible = true;
				timeTemp -= 1;
			}
			else
			{
				visible = false;
				haveToStop = false;
			}

			base.Update();
		}

		public override void Draw()
		{
			base.Draw();
			if (text != null)
			{
				int offset = 28;
				int dX = Window_Base.WLH / 2 + 4;
				int wd = rectangle.Width - Window_Base.WLH - 2 * offset;
				// Text longer than 56 characters, the drawable length plus 8, scrolls instead of
				// being drawn in place.
				if (text.Length > max_drawable_length + 8)
					draw_scrolling_text_now(Window_Base.WLH / 2 + offset, dX, wd, Window_Base.WLH, text, align, scrolling_time, 90, 10, max_drawable_length);
				else
				{
					draw_text_now(Window_Base.WLH / 2 + offset, dX, wd, Window_Base.WLH, text, align);
				}
			}
		}
	}
}
