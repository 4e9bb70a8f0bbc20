/*
 * Shows short-lived gameplay text, either inside a speech balloon built from pieces of one shared
 * texture or as text drawn letter by letter with one of the shared numbers fonts. Each instance
 * adds elapsed time in Update until it passes its life. Draw turns the fraction time/life into
 * position, bounce and fade for the chosen MessageBehaviour. Balloon text goes through
 * drawBalloon, which keeps the box inside the render width and the spike on the anchor point. The
 * static textures must be assigned before drawing, and destroy releases them for every instance.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectOne
{
    class GameplayMessage
    {
        /// <summary>
        /// Source regions inside bigBalloon: four 4x4 corners, four 4-pixel edge strips and a
        /// center patch that drawBalloon stretches around the measured text, plus the 12x30 spike
        /// drawn below the box.
        /// </summary>
        static Rectangle tl = new Rectangle(0, 0, 4, 4),
            tr = new Rectangle(28, 0, 4, 4),
            bl = new Rectangle(0, 18, 4, 4),
            br = new Rectangle(28, 18, 4, 4),
            t = new Rectangle(4, 0, 4, 4),
            l = new Rectangle(0, 4, 4, 4),
            r = new Rectangle(28, 4, 4, 4),
            b = new Rectangle(4, 18, 4, 4),
            spike = new Rectangle(11, 18, 12, 30),
            center = new Rectangle(4, 4, 4, 4);

        /// <summary>
        /// Destination rectangle shared by every drawBalloon call on every instance; each step
        /// changes only some fields, so each draw in drawBalloon depends on the values left by the
        /// step before it.
        /// </summary>
        static Rectangle trect = new Rectangle(0, 0, 4, 4);
        static Rectangle IconSource = new Rectangle(0, 0, 24, 24);

        /// <summary>
        /// Update adds dt to time, and most animation uses the fraction time/life, so life sets the
        /// length of every motion and fade.
        /// </summary>
        float life = 0.8f, time;
        string message;
        /// <summary>
        /// A message is a balloon only while fontIndex keeps its default of -1, and only the last
        /// constructor can change it.
        /// </summary>
        public bool isBalloon => fontIndex == -1;
        public Color color = Color.DarkBlue;
        public MessageBehaviour behaviour = MessageBehaviour.Stay;
        int fontIndex = -1;
        /// <summary>
        /// Vector2.Zero means no override, and the branches of Draw then fall back to the middle of
        /// the viewport.
        /// </summary>
        public Vector2 overridePos = Vector2.Zero;
        public int icon_index, viewportIndex;

		public bool isAlive;
		public static SpriteFont[] numbers;
		public static Texture2D bigBalloon;

        /// <summary>
        /// When set, the Stay balloon follows this sprite's x and y, and its height scales the
        /// balloon offset relative to a 32-pixel sprite.
        /// </summary>
        public Sprite parent = null;

		/// <summary>
		/// Drops the sprite reference only; the static textures are released separately by destroy.
		/// </summary>
		internal void dispose()
		{
            parent = null;
            
		}

		/// <summary>
		/// Each constructor starts time at zero and marks the message alive; fields it leaves out
		/// keep their initial values (life 0.8, DarkBlue, Stay, balloon mode).
		/// </summary>
		public GameplayMessage(string message)
        {
            this.message = message;
            time = 0;
            isAlive = true;
        }

        public GameplayMessage(string message, int viewportIndex)
        {
            this.message = message;
            time = 0;
            isAlive = true;
            this.viewportIndex = viewportIndex;
        }

        public GameplayMessage(string message, int viewportIndex, float life)
        {
            this.message = message;
            time = 0;
            this.viewportIndex = viewportIndex;
            isAlive = true;
            this.life = life;
        }

        public GameplayMessage(string message, int viewportIndex, float life, Color color)
        {
            this.message = message;
            time = 0;
            this.viewportIndex = viewportIndex;
            isAlive = true;
            this.life = life;
            this.color = color;
        }

        public GameplayMessage(string message, int viewportIndex, float life, Color color, Vector2 pos)
        {
            this.message = message;
            time = 0;
            this.viewportIndex = viewportIndex;
            isAlive = true;
            this.life = life;
            this.color = color;
            this.overridePos = pos;
        }

        public GameplayMessage(string message, int viewportIndex, float life, Color color, Sprite parent)
        {
            this.message = message;
            time = 0;
            this.viewportIndex = viewportIndex;
            isAlive = true;
            this.life = life;
            this.color = color;
            this.parent = parent;
        }

        /// <summary>
        /// Only this constructor sets fontIndex and behaviour, so it is the way to create a
        /// numbers-font message; viewportIndex is fixed to 0.
        /// </summary>
        public GameplayMessage(string message, float life, Vector2 pos, int fontIndex, MessageBehaviour behaviour)
        {
            this.message = message;
            time = 0;
            viewportIndex = 0;
            isAlive = true;
            this.life = life;
            this.overridePos = pos;
            this.fontIndex = fontIndex;
            this.behaviour = behaviour;
        }

        /// <summary>
        /// isAlive becomes false once time exceeds life, and nothing here sets it back; time keeps
        /// growing and Draw does not check isAlive, so the caller decides when to stop drawing.
        /// </summary>
        public void Update(float dt)
        {
            time += dt;
            if (time > life)
                isAlive = false;
        }

        public void Draw(GraphicsDevice device, SpriteFont font)
        {
            // A null message draws nothing, in both modes.
            if (message == null) return;
            float scale = 1f;
            byte alpha = 255;
            Vector2 pos = Vector2.Zero;
            if (isBalloon)
            {
                switch (behaviour)
                {
                    // Without an override point the balloon rises from mid-screen: with a 480-high
                    // viewport and time/life 0.5 the y is 240*(1-0.4)=144. With an override point
                    // it moves up 200 pixels over the life.
                    case MessageBehaviour.ExitTop:
                        if (overridePos == Vector2.Zero)
                            pos = new Vector2(device.Viewport.Width / 2, (device.Viewport.Height / 2) * (1 - time / life * 0.8f));
                        else
                            pos = new Vector2(overridePos.X, overridePos.Y - 200f * (time / life));
                        break;
                    // The default branch covers behaviours not listed, StayFade among them, and
                    // fades alpha as sin((0.5+f/2)π) for f=time/life: 255 at f=0, about 180 at
                    // f=0.5, 0 at f=1.
                    default:
                        if (overridePos == Vector2.Zero)
                            pos = new Vector2(device.Viewport.Width / 2, device.Viewport.Height / 2);
                        else
                            pos = new Vector2(overridePos.X, overridePos.Y - bigBalloon.Height);
                        alpha = (byte)(255 * Math.Sin((0.5 + time / life / 2) * Math.PI));
                        break;
                    // Stay keeps full alpha; a parent takes precedence over overridePos, and both
                    // lift the balloon by the texture height so it sits above the point.
                    case MessageBehaviour.Stay:
                        if (parent != null)
                            pos = new Vector2(parent.x, parent.y - bigBalloon.Height);
                        else if (overridePos == Vector2.Zero)
                            pos = new Vector2(device.Viewport.Width / 2, device.Viewport.Height / 2);
                        else
                            pos = new Vector2(overridePos.X, overridePos.Y - bigBalloon.Height);
                        break;
                    // Both throw variants share one path for balloons: x drifts left by
                    // f*(32-16f), which is 16 pixels at f=1, and y follows a damped bounce
                    // |e^(-5f) sin(3πf)|*32, about 13.9 pixels at f=1/6.
                    case MessageBehaviour.ThrowBounceLeft:
                    case MessageBehaviour.ThrowBounceRight:
                        float tf = time / life;
                        float speed = 32 - (tf / 2 * 32);
                        float rely = (float)(Math.Abs(Math.Exp(-tf * 5) * Math.Sin(tf * 3 * Math.PI)) * 32);
                        if (overridePos == Vector2.Zero)
                            pos = new Vector2(device.Viewport.Width / 2, device.Viewport.Height / 2);
                        else
                            pos = new Vector2(overridePos.X - tf * speed, overridePos.Y - rely);
                        break;
                }
                // Both factors equal parent.height/32, so a 64-high parent pushes the balloon 40
                // pixels up and 12 right instead of 20 and 6.
                float baseScale = parent == null ? 1 : (parent.height / 32f);
                float scaler = parent == null ? 1 : (parent.height / 32f);
                drawBalloon(message, font, pos + (-Vector2.UnitY * 20 * baseScale) +
                    (Vector2.UnitX * 6 * scaler), scale, alpha);
            }
            else
            {
                // Non-balloon text switches to the numbers font chosen by fontIndex.
                if (fontIndex >= 0)
                    font = numbers[fontIndex];
                switch (behaviour)
                {
                    // ExitTop centers the whole string on overridePos and lifts it 50 pixels over
                    // the life, drawing the message characters unchanged.
                    case MessageBehaviour.ExitTop:
                        pos = new Vector2(overridePos.X, overridePos.Y - 50f * (time / life));
                        Globals.SpriteBatch.DrawString(font, message, pos - font.MeasureString(message) / 2, Ext_Xna.preMultiplied(color, alpha), 0, Vector2.One, scale, SpriteEffects.None, 0.96f);
                        break;
                    default:
                    case MessageBehaviour.ThrowBounceLeft:
                    case MessageBehaviour.ThrowBounceRight:
                    case MessageBehaviour.StayFade:
                        // The other behaviours lower each character code by 16 before measuring
                        // and drawing, so glyphs come from the numbers font at those shifted
                        // codes.
                        char[] letters = message.ToCharArray();
                        for (int i = 0; i < letters.Length; i++)
                        {
                            letters[i] = (char)((int)letters[i] - (int)16);
                        }
                        string realMessage = new string(letters);

                        // rsize is half the shifted string's width, used by the fade branch to
                        // center the row; width is the full width, used by ThrowBounceLeft.
                        int rsize = (int)(numbers[fontIndex].MeasureString(realMessage).X / 2);

                        float width = numbers[fontIndex].MeasureString(new string(letters)).X;
                        for (int i = 0; i < letters.Length; i++)
                        {
                            float t, s, rx;
                            switch(behaviour)
                            {
                                case MessageBehaviour.ThrowBounceLeft:
                                    // Letters are staggered by 0.1 of the life: letter 0 runs 0.1
                                    // ahead of time/life and letter 3 runs 0.2 behind, so t can be
                                    // negative early on.
                                    t = time / life - (i - 1) * (0.1f);
                                    s = 16 - (t / 2 * 16);
                                    // ls holds the letters before i, and its measured width places
                                    // letter i along the row.
                                    char[] ls = new char[i];
                                    for (int j = 0; j < ls.Length; j++)
                                        ls[j] = letters[j];
                                    // pos.X becomes overridePos.X + prefix width - width + 8 -
                                    // s*t, so the row ends near overridePos and drifts left as s*t
                                    // grows.
                                    rx = s * t - numbers[fontIndex].MeasureString(new string(ls)).X + width - 8;
                                    float rely = (float)(Math.Abs(Math.Exp(-t * 5) * Math.Sin(t * 3 * Math.PI)) * 32);
                                    if (overridePos == Vector2.Zero)
                                        pos = new Vector2(device.Viewport.Width / 2, device.Viewport.Height / 2);
                                    else
                                        pos = new Vector2(overridePos.X - rx, overridePos.Y - rely);

                                    break;
                                case MessageBehaviour.ThrowBounceRight:
                                    t = time / life - (i - 1) * (0.1f);
                                    s = 16 - (t / 2 * 16);
                                    ls = new char[i];
                                    for (int j = 0; j < ls.Length; j++)
                                        ls[j] = letters[j];
                                    // Mirror of the left case: pos.X becomes overridePos.X +
                                    // prefix width - 8 + s*t, so the row starts near overridePos
                                    // and drifts right.
                                    rx = -s * t - numbers[fontIndex].MeasureString(new string(ls)).X + 8;
                                    rely = (float)(Math.Abs(Math.Exp(-t * 5) * Math.Sin(t * 3 * Math.PI)) * 32);
                                    if (overridePos == Vector2.Zero)
                                        pos = new Vector2(device.Viewport.Width / 2, device.Viewport.Height / 2);
                                    else
                                        pos = new Vector2(overridePos.X - rx, overridePos.Y - rely);

                                    break;
                                default:
                                    // The fade stagger is 0.05 per letter and t is clamped to
                                    // 0..1, so each letter fades in from alpha 0 to 255 while
                                    // rising along sin(tπ/2) to 48 pixels; subtracting rsize
                                    // centers the row on overridePos.
                                    t = MathHelper.Max(MathHelper.Min((time / life - (i - 1) * 0.05f), 1), 0);
                                    alpha = (byte)(t * 255);
                                    ls = new char[i];
                                    for (int j = 0; j < ls.Length; j++)
                                        ls[j] = letters[j];
                                    rx = -numbers[fontIndex].MeasureString(new string(ls)).X;
                                    rely = (float)(Math.Sin(t * Math.PI / 2) * 48);
                                    if (overridePos == Vector2.Zero)
                                        pos = new Vector2(device.Viewport.Width / 2, device.Viewport.Height / 2);
                                    else
                                        pos = new Vector2(overridePos.X - rx - rsize, overridePos.Y - rely);
                                    break;
                            }
                            // The origin is the letter's own measured size, so pos marks its
                            // bottom-right corner; the color puts alpha in all four channels, and
                            // throw letters keep the alpha of 255 set at the top of Draw.
                            Globals.SpriteBatch.DrawString(font, letters[i].ToString(), pos,
                                new Color(alpha, alpha, alpha, alpha), 0, numbers[fontIndex].MeasureString(letters[i].ToString()), scale, SpriteEffects.None, 1f);
                        }
                        break;
                }


            }
        }

        /// <summary>
        /// The wrapped message will be centered in a balloon on the passed in position
        /// </summary>
        private void drawBalloon(string message, SpriteFont font, Vector2 pos, float scale, byte alpha)
        {
            Vector2 size = font.MeasureString(message);
            Vector2 offset = pos - (size / 2);

            // The box is clamped to 0..renderSize.X-size.X; diff is how far the unclamped left
            // edge lies from the clamped one, e.g. pos.X 10 and a 100-wide text give -40 and 0, so
            // diff is -40.
            offset.X = Math.Max(0, offset.X);
            offset.X = Math.Min(Globals.renderSize.X - size.X, offset.X);

            float diff = (pos.X - (size.X / 2)) - offset.X;

            Point isize = new Point((int)size.X, (int)size.Y);
            Point toffset = new Point((int)offset.X, (int)offset.Y);
            Point stop = new Point(toffset.X + isize.X, toffset.Y + isize.Y);

            // Corners go around the text rectangle in the order top-left, top-right, bottom-right,
            // bottom-left, each step reusing the coordinate left by the previous one.
            trect.X = toffset.X - 4;
            trect.Y = toffset.Y - 4;
            trect.Width = 4;
            trect.Height = 4;
            Globals.SpriteBatch.Draw(bigBalloon, trect, tl, Color.White);

            trect.X = stop.X;
            Globals.SpriteBatch.Draw(bigBalloon, trect, tr, Color.White);

            trect.Y = stop.Y;
            Globals.SpriteBatch.Draw(bigBalloon, trect, br, Color.White);

            trect.X = toffset.X - 4;
            Globals.SpriteBatch.Draw(bigBalloon, trect, bl, Color.White);

            // The bottom edge is split into two strips that leave a 10-pixel gap around pos.X
            // where the spike joins; Math.Max keeps widths from going negative when the anchor is
            // near a box edge.
            trect.X = toffset.X;
            trect.Width = Math.Max(0, (int)pos.X - trect.X - 5);
            Globals.SpriteBatch.Draw(bigBalloon, trect, b, Color.White);

            trect.X = trect.X + 10 + trect.Width;
            trect.Width = Math.Max(0, stop.X - trect.X);
            Globals.SpriteBatch.Draw(bigBalloon, trect, b, Color.White);

            // Top edge, left and right edges, then the center fill, each stretched to the text
            // size.
            trect.Width = isize.X;
            trect.X = toffset.X;
            trect.Y = toffset.Y - 4;
            Globals.SpriteBatch.Draw(bigBalloon, trect, t, Color.White);

            trect.Width = 4;
            trect.Height = isize.Y;
            trect.X = toffset.X - 4;
            trect.Y = toffset.Y;
            Globals.SpriteBatch.Draw(bigBalloon, trect, l, Color.White);

            trect.X = stop.X;
            Globals.SpriteBatch.Draw(bigBalloon, trect, r, Color.White);

            trect.Width = isize.X;
            trect.Height = isize.Y;
            trect.X = toffset.X;
            Globals.SpriteBatch.Draw(bigBalloon, trect, center, Color.White);

            // The spike is centered on the unclamped anchor pos.X, so it still points at the
            // target when the box was pushed sideways.
            trect.Width = spike.Width;
            trect.Height = spike.Height;
            trect.X = (int)(pos.X - (spike.Width / 2));
            trect.Y = stop.Y;
            Globals.SpriteBatch.Draw(bigBalloon, trect, spike, Color.White);

            // Subtracting diff moves the text center into the clamped box: in the example pos.X 10
            // becomes 50, the middle of a box from 0 to 100.
            pos.X -= diff;
            Globals.SpriteBatch.DrawString(font, message, pos, Ext_Xna.preMultiplied(color, alpha), 0, size / 2, scale, SpriteEffects.None, 0.96f);
        }

		/// <summary>
		/// Shortcut that draws with the global device and the first global font.
		/// </summary>
		internal void Draw()
		{
            Draw(Globals.Device, Globals.Fonts[0]);
		}

		/// <summary>
		/// Passes the shared textures to RPG.MC.Dispose and nulls them; bigBalloon and every
		/// numbers entry must be assigned again before any message is drawn.
		/// </summary>
		public static void destroy()
		{
            RPG.MC.Dispose(bigBalloon, true);
            bigBalloon = null;

            for(int i = 0; i < numbers.Length; i++)
            {
                RPG.MC.Dispose(numbers[i].Texture, true);
                numbers[i] = null;
            }
		}
	}
}
