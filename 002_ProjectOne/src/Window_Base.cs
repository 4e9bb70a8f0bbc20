/*
 * Extends Window with the drawing helpers that game windows share: an open/close animation driven
 * by openness, a lazily built text palette, icon, face and character sprite drawing, HP/MP/CP
 * gauges with change bands, and parameter, item and currency text. Each helper takes coordinates
 * relative to the window and turns them into screen positions by adding rectangle.X/Y, usually
 * contents_x/contents_y, and for text and gauges subtracting oPos. The helpers share mutable
 * state: fontColor, which many helpers set and then leave changed, and the reused scratch fields
 * gaugeRect, IconSource, IconColor and iconPos. Everything draws straight into
 * Globals.SpriteBatch, so calls must run while that batch is between Begin and End. Draw runs the
 * base window drawing, then renders the queued textToDraw items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
    /// <summary>
    /// Base class for the game's windows; subclasses override create_contents, open and close, and
    /// draw through the helpers below.
    /// </summary>
    class Window_Base : Window
    {
        /// <summary>
        /// Standard row height in pixels, used as the default text line height, as the margin
        /// removed by create_contents, and as the anchor for gauges, which sit at y + WLH - 8 so a
        /// 6-pixel bar ends 2 pixels above the row bottom.
        /// </summary>
        public static int WLH = 24;

        internal static Color[] statColor = new Color[] {
            new Color(255, 64, 64, 255),
            new Color(64, 200, 255, 255),
            new Color(255, 255, 64, 255),
            new Color(64, 255, 64, 255)
        };

        /// <summary>
        /// Set by open() and cleared by Update once openness reaches 255; open() and close() keep
        /// this flag and closing from both being true.
        /// </summary>
        public bool opening;
        /// <summary>
        /// Set by close() and cleared by Update once openness reaches 0.
        /// </summary>
        public bool closing;
        /// <summary>
        /// Scratch rectangle that the HP, MP and generic gauge methods overwrite on each call,
        /// first for the background bar, then the fill, then the change band.
        /// </summary>
        private Rectangle gaugeRect;

        /// <summary>
        /// Extra offset added to text and icon positions by draw_text_now, draw_icon and DrawText;
        /// draw_face and draw_character do not add it.
        /// </summary>
        public int contents_x, contents_y;

        /// <summary>
        /// Palette of 32 colours shared by every window, built on the first text_color call that
        /// gets past the index-0 shortcut.
        /// </summary>
        public static Color[] _text_color;
        /// <summary>
        /// Items queued for DrawText, which draws them on each Draw call at positions relative to
        /// the contents origin; entries may be TextToDraw or IconToDraw.
        /// </summary>
        internal List<MessageItem> textToDraw = new List<MessageItem>();
        /// <summary>
        /// True only while DrawText is iterating textToDraw.
        /// </summary>
        protected bool isDrawingText = false;
        /// <summary>
        /// Reused source cell for IconSet icons; it stays 24x24, and each IconSet draw_icon
        /// overload changes only its X and Y.
        /// </summary>
        private Rectangle IconSource = new Rectangle(0, 0, 24, 24);
        /// <summary>
        /// Reused tint for enabled/disabled icons; its four channels are overwritten before every
        /// use.
        /// </summary>
        private Color IconColor = new Color(0, 0, 0, 0);
        /// <summary>
        /// Reused screen position for the icon overloads that do not build their own Vector2.
        /// </summary>
        private Vector2 iconPos = Vector2.Zero;
        public static Color rpgBrown = new Color(80, 58, 58, 255);
        /// <summary>
        /// Leaves the window uninitialised; size, z, opacity and contents are set only when
        /// initialize is called later.
        /// </summary>
        public Window_Base() { }
        public Window_Base(Rectangle rectangle)
        {
            initialize(rectangle);
        }
        /// <summary>
        /// Runs base setup, then draws the window above the defaults (z 100), gives it a
        /// translucent back, and starts it fully open with no animation pending. create_contents is
        /// virtual, so a subclass override runs here with rectangle already set by the base.
        /// </summary>
        public override void initialize(Rectangle rectangle)
        {
            base.initialize(rectangle);
            z = 100;
            back_opacity = 200;
            openness = 255;
            create_contents();
            opening = false;
            closing = false;
        }
        public override void Dispose() { base.Dispose(); }
        /// <summary>
        /// Contents area is the window size minus one WLH in each direction, e.g. a 200x120 window
        /// gets a 176x96 contents rectangle.
        /// </summary>
        public virtual void create_contents()
        {
            contents = new Rectangle(0, 0, rectangle.Width - WLH, rectangle.Height - WLH);
        }
        /// <summary>
        /// Animates openness by 48 per frame. Opening from 0 goes 48, 96, 144, 192, 240; the next
        /// step lands at or above 245 and snaps to 255, so a full open takes six updates. Closing
        /// from 255 goes 207, 159, 111, 63, 15, and 15 meets the &lt;= 15 test and snaps to 0, so a
        /// full close takes five updates. The base Update runs first, before openness changes.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (opening)
            {
                openness += 48;
                if (openness >= 245)
                {
                    openness = 255;
                    opening = false;
                }
            }
            else if (closing)
            {
                openness -= 48;
                if (openness <= 15)
                {
                    @openness = 0;
                    closing = false;
                }
            }
        }
        /// <summary>
        /// An already fully open window starts no animation, but any close in progress is always
        /// cancelled.
        /// </summary>
        public virtual void open()
        {
            if (openness < 255)
                opening = true;
            closing = false;
        }
        /// <summary>
        /// An already closed window starts no animation, but any open in progress is always
        /// cancelled.
        /// </summary>
        public virtual void close()
        {
            if (openness > 0)
                closing = true;
            opening = false;
        }
        /// <summary>
        /// Index 0 returns Window.normalFontColor instead of the palette's white whenever
        /// Globals.game_options exists, and it does so before the palette is built. Indices 32 and
        /// above fall back to palette entry 0. A negative n is not checked and goes straight to the
        /// array access, which throws IndexOutOfRangeException.
        /// </summary>
        public Color text_color(int n)
        {
            
            if (n == 0&&Globals.game_options!=null)
            { return Window.normalFontColor; }
            if (_text_color == null)
            {
                _text_color = new Color[32];
                _text_color[0] = new Color(255, 255, 255, 255);
                _text_color[1] = new Color(32, 160, 214, 255);
                _text_color[2] = new Color(255, 120, 76, 255);
                _text_color[3] = new Color(102, 204, 64, 255);
                _text_color[4] = new Color(153, 204, 255, 255);
                _text_color[5] = new Color(204, 192, 255, 255);
                _text_color[6] = new Color(255, 255, 160, 255);
                _text_color[7] = new Color(128, 128, 128, 255);
                _text_color[8] = new Color(192, 192, 192, 255);
                _text_color[9] = new Color(32, 128, 204, 255);
                _text_color[10] = new Color(255, 56, 16, 255);
                _text_color[11] = new Color(0, 160, 16, 255);
                _text_color[12] = new Color(62, 154, 222, 255);
                _text_color[13] = new Color(160, 152, 255, 255);
                _text_color[14] = new Color(255, 204, 32, 255);
                _text_color[15] = new Color(0, 0, 0, 255);
                _text_color[16] = new Color(132, 170, 255, 255);
                _text_color[17] = new Color(255, 255, 64, 255);
                _text_color[18] = new Color(255, 32, 32, 255);
                _text_color[19] = new Color(32, 32, 64, 255);
                _text_color[20] = new Color(224, 128, 64, 255);
                _text_color[21] = new Color(240, 192, 64, 255);
                _text_color[22] = new Color(64, 128, 192, 255);
                _text_color[23] = new Color(64, 192, 240, 255);
                _text_color[24] = new Color(128, 255, 128, 255);
                _text_color[25] = new Color(192, 128, 128, 255);
                _text_color[26] = new Color(128, 128, 255, 255);
                _text_color[27] = new Color(255, 128, 255, 255);
                _text_color[28] = new Color(0, 160, 64, 255);
                _text_color[29] = new Color(0, 224, 96, 255);
                _text_color[30] = new Color(160, 96, 224, 255);
                _text_color[31] = new Color(192, 128, 255, 255);
            }

            if (n >= _text_color.Length)
            { // text_colorの幅をオーバー
                return _text_color[0]; // 標準の文字色にする
            }
            return _text_color[n];
        }

        // 標準の文字色を取得
        public Color normal_color
        {
            // Reads Window.normalFontColor directly, so it matches text_color(0) only when game
            // options exist; the role properties below each read one fixed palette slot, so
            // editing a slot in text_color recolours every window that uses that role.
            get { return Window.normalFontColor; }
        }

        // システムカラーを取得
        public Color system_color
        {
            get { return this.text_color(16); }
        }

        // 危険色を取得
        public Color crisis_color
        {
            get { return this.text_color(17); }
        }

        // 戦闘不能色を取得
        public Color knockout_color
        {
            get { return this.text_color(18); }
        }

        // ゲージの背景色を取得
        public Color gauge_back_color
        {
            get { return this.text_color(19); }
        }

        // HP ゲージの文字色 1 を取得
        public Color hp_gauge_color1
        {
            get { return this.text_color(20); }
        }

        // HP ゲージの文字色 2 を取得
        public Color hp_gauge_color2
        {
            get { return this.text_color(21); }
        }

        // MP ゲージの文字色 1 を取得
        public Color mp_gauge_color1
        {
            get { return this.text_color(22); }
        }

        // MP ゲージの文字色 2 を取得
        public Color mp_gauge_color2
        {
            get { return this.text_color(23); }
        }

        // CP ゲージの文字色 1 を取得
        public Color cp_gauge_color1
        {
            get { return this.text_color(13); }
        }

        // CP ゲージの文字色 2 を取得
        public Color cp_gauge_color2
        {
            get { return this.text_color(5); }
        }

        // 上昇の文字色を取得
        public Color power_up_color
        {
            get { return this.text_color(24); }
        }

        // 低下の文字色を取得
        public Color power_down_color
        {
            get { return this.text_color(25); }
        }

        /// <summary>
        /// Draws an IconSet icon at full brightness.
        /// </summary>
        public void draw_icon(int icon_index, int x, int y)
        {
            draw_icon(icon_index, x, y, true);
        }
        /// <summary>
        /// IconSet is laid out as 16 icons per row in 24-pixel cells, so icon 35 is column 3, row
        /// 2, and its source is (72, 48). Disabled icons are tinted with 128 in all four channels,
        /// which halves brightness and alpha. The position adds the window and contents offsets but
        /// not oPos, so scrolling callers such as draw_item_name subtract oPos before calling.
        /// </summary>
        public void draw_icon(int icon_index, int x, int y, bool enabled)
        {
            Texture2D bitmap = Cache.System("IconSet");


            IconSource.X = (icon_index % 16 * 24);
            IconSource.Y = (icon_index / 16 * 24);

            byte b = enabled ? (byte)255 : (byte)128;
            IconColor.A = b;
            IconColor.R = b;
            IconColor.G = b;
            IconColor.B = b;


            iconPos.X = x + rectangle.X + contents_x;
            iconPos.Y = y + rectangle.Y + contents_y;
            Globals.SpriteBatch.Draw(bitmap, iconPos, IconSource, IconColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, layer_icons);
        }
        /// <summary>
        /// Draws from any sheet with ww by hh cells, with the column count taken from the sheet
        /// width; e.g. a 240-wide sheet with 24x24 cells has 10 columns, so icon 13 comes from (72,
        /// 24). A sheet narrower than one cell draws nothing, which also keeps the column count
        /// from being 0 in the modulo and division. Row range against the sheet height is not
        /// checked.
        /// </summary>
        public void draw_icon(Texture2D bitmap, int ww, int hh, int icon_index, int x, int y, bool enabled )
        {

            if (bitmap.Width < ww)
                return;
            int columns = bitmap.Width   / ww;

            Rectangle rect = new Rectangle(icon_index % columns * ww, icon_index / columns * hh, ww, hh);
            byte b = enabled ? (byte)255 : (byte)128;
            IconColor.A = b;
            IconColor.R = b;
            IconColor.G = b;
            IconColor.B = b;
            iconPos.X = x + rectangle.X + contents_x;
            iconPos.Y = y + rectangle.Y + contents_y;
            Globals.SpriteBatch.Draw(bitmap, iconPos, rect, IconColor, 0F, Vector2.Zero, 1F, SpriteEffects.None, layer_icons);
        }

        /// <summary>
        /// Same cell lookup as the previous overload, but with a caller-chosen tint instead of the
        /// enabled/disabled grey.
        /// </summary>
        public void draw_icon(Texture2D bitmap, int ww, int hh, int icon_index, int x, int y, Color color)
        {

            if (bitmap.Width < ww)
                return;
            int columns = bitmap.Width / ww;

            Rectangle rect = new Rectangle(icon_index % columns * ww, icon_index / columns * hh, ww, hh);
            iconPos.X = x + rectangle.X + contents_x;
            iconPos.Y = y + rectangle.Y + contents_y;
            Globals.SpriteBatch.Draw(bitmap, iconPos, rect, color, 0F, Vector2.Zero, 1F, SpriteEffects.None, layer_icons);
        }

        /// <summary>
        /// IconSet lookup with a caller-chosen tint; it shares the IconSource scratch field but
        /// builds its own position vector.
        /// </summary>
        public void draw_icon(int icon_index, int x, int y, Color c)
        {
            Texture2D bitmap = Cache.System("IconSet");
            IconSource.X = (icon_index % 16 * 24);
            IconSource.Y = (icon_index / 16 * 24);
            Globals.SpriteBatch.Draw(bitmap, new Vector2(x + rectangle.X + contents_x, y + rectangle.Y + contents_y), IconSource, c, 0F, Vector2.Zero, 1F, SpriteEffects.None, layer_icons);
        }


        /// <summary>
        /// Face cells are 96 pixels, so this draws the standard full-size crop without mirroring.
        /// </summary>
        public void draw_face(string face_name, int face_index, int x, int y)
        {
            draw_face(face_name, face_index, x, y, 96, false);
        }
        public void draw_face(string face_name, int face_index, int x, int y, bool mirror)
        {
            draw_face(face_name, face_index, x, y, 96, mirror);
        }
        /// <summary>
        /// Face sheets hold 4 faces per row in 96-pixel cells. The source is a centred size-by-size
        /// crop with 1 pixel trimmed from each side: size 96 and index 5 give (97, 97, 94, 94), and
        /// size 80 moves the crop 8 pixels in, to (105, 105, 78, 78). The position adds only the
        /// window origin, not contents_x or oPos. A missing face texture draws nothing.
        /// </summary>
        public void draw_face(string face_name, int face_index, int x, int y, int size, bool mirror)
        {
            Texture2D bitmap = Cache.Face(face_name);
            if (bitmap != null)
            {
                Rectangle rect = new Rectangle(0, 0, 0, 0); ;
                rect.X = (face_index % 4 * 96 + (96 - size) / 2+1);
                rect.Y = (face_index / 4 * 96 + (96 - size) / 2)+1;
                rect.Width = size-2;
                rect.Height = size-2;
                Globals.SpriteBatch.Draw(bitmap, new Vector2(x + rectangle.X, y + rectangle.Y), rect, Color.White, 0F, Vector2.Zero, 1F, mirror ? SpriteEffects.FlipHorizontally : SpriteEffects.None, layer_faces);
            }
        }
        /// <summary>
        /// Always takes the full 94x94 crop and stretches it into rec, which is given in screen
        /// coordinates.
        /// </summary>
        public void draw_face(string face_name,int face_index,Rectangle rec)
        {
            int a = 96;
            Texture2D texture2 = Cache.Face(face_name);
            if (texture2!=null)
            {
                Rectangle source = new Rectangle(0, 0, 0, 0);
                source.X = (face_index % 4 * 96 + (96-a)/2+1);
                source.Y = (face_index / 4 * 96 + (96-a)/2)+1;
                source.Width = a-2;
                source.Height =  a-2;
                Globals.SpriteBatch.Draw(texture2,rec,source,Color.White,0F,Vector2.Zero,SpriteEffects.None,layer_faces);
            }
        }
        /// <summary>
        /// A name containing "$" marks a sheet holding one character as 3 columns by 4 rows; any
        /// other sheet holds 8 characters as 12 by 8 frames. The source is the middle column of the
        /// character's 3-frame block on the block's first row; e.g. a 384x256 sheet gives 32x32
        /// frames, and n = 5 selects (128, 128). The sprite is drawn centred on x with its bottom
        /// edge on y. A null name returns before the cache is touched.
        /// </summary>
        public void draw_character(string character_name, int n, int x, int y)
        {
            if (character_name == null)
                return;

            bool big = false;

            Texture2D graphic = Cache.Character(character_name, out big);
            int width;
            int height;
            if (character_name.Contains("$"))
            {
                width = graphic.Width / 3;
                height = graphic.Height / 4;
            }
            else
            {
                width = graphic.Width / 12;
                height = graphic.Height / 8;
            }
            
            Rectangle rect = new Rectangle((n % 4 * 3 + 1) * width, n / 4 * 4 * height, width, height);
            Globals.SpriteBatch.Draw(graphic, new Vector2(rectangle.X+x-(int)((width/2)), rectangle.Y+y-height), rect, Color.White, 0F, Vector2.Zero, 1F, SpriteEffects.None, layer_chars);
        }

        /// <summary>
        /// The frame size comes from the name's size suffix, then from the "$" single-character
        /// layout at full height, and otherwise from a 12x8 grid. The source is frame column 1 on
        /// row n. The origin is the frame's bottom-left corner, or bottom-right when mirrored, so
        /// (x, y) is the foot point. sc shrinks frames larger than 64 pixels to fit: a 32x48 frame
        /// keeps scale 1, and a 128-pixel frame draws at 0.5.
        /// </summary>
        public void draw_enemy_character(string character_name, int n, int x, int y, bool mirror)
        {
            if (character_name == null)
                return;
            Texture2D bitmap = Cache.Battler(character_name, 0);
            int width;
            int height;
            if (character_name.EndsWith("192x256"))
            {
                width = 64;
                height = 64;
            }
            else if (character_name.EndsWith("96x128"))
            {
                width = 32;
                height = 32;
            }
            else if (character_name.EndsWith("192x256"))
            {
                width = 64;
                height = 64;
            }
            else if (character_name.EndsWith("96x192"))
            {
                width = 32;
                height = 48;
            }
            else if (character_name.Contains("$"))
            {
                width = bitmap.Width / 3;
                height = bitmap.Height;
            }
            else
            {
                width = bitmap.Width / 12;
                height = bitmap.Height / 8;
            }
            float sc = Math.Min(1.0F, 64.0F/ Math.Max(width, height));
            Rectangle rect = new Rectangle(width, n * height, width, height);
            Globals.SpriteBatch.Draw(bitmap, new Vector2(rectangle.X+x , rectangle.Y+y), rect, Color.White, 0, new Vector2(mirror? width:0, height), sc, mirror?SpriteEffects.FlipHorizontally:SpriteEffects.None, layer_chars);
        }

        /// <summary>
        /// Loads from the Classes sheets, which this method always treats as 3 columns by 4 rows;
        /// frame selection and anchoring match draw_character.
        /// </summary>
        public void draw_classcharacter(string character_name, int n, int x, int y)
        {
            if (character_name == null)
                return;

            bool big = false;

            Texture2D graphic = Cache.Character("Classes/" + character_name, out big);
            int width = graphic.Width / 3;
            int height = graphic.Height / 4;

            Rectangle rect = new Rectangle((n % 4 * 3 + 1) * width, n / 4 * 4 * height, width, height);
            Globals.SpriteBatch.Draw(graphic, new Vector2(rectangle.X + x - (int)((width / 2)), rectangle.Y + y - height), rect, Color.White, 0F, Vector2.Zero, 1F, SpriteEffects.None, layer_chars);
        }

        /// <summary>
        /// Exactly 0 HP gives the knockout colour. HP below a quarter of max, using integer
        /// division, gives the crisis colour; with max HP 100, 24 is crisis and 25 is normal.
        /// </summary>
        public Color hp_color(Game_Battler actor)
        {
            if (actor.hp == 0)
                return knockout_color;

            if (actor.hp < actor.cached_maxhp / 4)
                return crisis_color;

            return normal_color;
        }
        /// <summary>
        /// CP text always uses the normal colour, whatever the actor's values.
        /// </summary>
        public Color cp_color(Game_Actor actor)
        {
            return normal_color;
        }
        // 現在のMPから MP の文字色を求める
        public Color mp_color(Game_Battler actor)
        {
            if (actor.mp < actor.cached_maxmp / 4)
                return crisis_color;

            return normal_color;
        }
        public void draw_actor_graphic(Actor actor, int x, int y)
        {
            draw_character(actor.character_name, actor.character_index, x, y);
        }
        public void draw_actor_face(Actor actor, int x, int y)
        {
            draw_actor_face(actor, x, y,96);
        }
        public void draw_actor_face(Actor actor, int x, int y, int size)
        {
            draw_face(actor.face_name, actor.face_index, x, y, size, false);
        }
        public void draw_actor_face(Actor actor, int x, int y, int size,bool flip)
        {
            draw_face(actor.face_name, actor.face_index, x, y, size, flip);
        }
        /// <summary>
        /// The face is drawn through the stretching draw_face overload, so rect is in screen
        /// coordinates.
        /// </summary>
        public void draw_actor_face_to_rect(Actor actor,Rectangle rect)
        {
            draw_face(actor.face_name,actor.face_index+1,rect);
        }
        /// <summary>
        /// Actors 1 to 3 each have their own dedicated face texture, and every other id shares the
        /// default one. The whole texture is stretched into rect in screen coordinates, with no
        /// window or contents offset added.
        /// </summary>
        public void draw_actor_hd_face_to_rect(Actor actor,Rectangle rect)
        {
            Texture2D texture;
            switch (actor.id)
            {
                case 1:texture = global::RPG.Cache.Face("ni");break;
                case 2:texture = global::RPG.Cache.Face("mi");break;
                case 3:texture = global::RPG.Cache.Face("jj");break;
                default:texture = global::RPG.Cache.Face("na");break;
            }
            Globals.SpriteBatch.Draw(texture, rect, null, Color.White, 0F, Vector2.Zero, SpriteEffects.None, layer_faces);
        }
        /// <summary>
        /// The name uses the HP status colour, so a knocked-out or low-HP actor's name is tinted;
        /// the field is 108 pixels wide.
        /// </summary>
        public void draw_actor_name(Game_Battler actor, int x, int y)
        {
            fontColor = hp_color(actor);
            draw_text_now(x, y, 108, WLH, actor.loc_name);
        }

        public void draw_actor_name(Game_Battler actor, int x, int y, int width)
        {
            fontColor = hp_color(actor);
            draw_text_now(x, y, width, WLH, actor.loc_name);
        }

        /// <summary>
        /// Draws the 32x32 middle frame of the top row for the actor's block, assuming 96x128 per
        /// character on the sheet. fontColor is set to the HP colour even though no text is drawn,
        /// which affects later text calls.
        /// </summary>
        public void draw_actor_character(Game_Actor actor, int x, int y)
        {
            fontColor = hp_color(actor);
            bool big = false;
            Texture2D bitmap = Cache.Character(actor.character_name, out big);
            Globals.SpriteBatch.Draw(bitmap, new Rectangle(x + rectangle.X, y + rectangle.Y, 32, 32), new Rectangle(actor.character_index % 4 * 96 + 32, actor.character_index / 4 * 128, 32, 32), Color.White, 0, Vector2.Zero, SpriteEffects.None, layer_chars);
        }

        /// <summary>
        /// facing picks the row inside the character block, 32 pixels per step, so 0 to 3 select
        /// the four rows of a 128-pixel block.
        /// </summary>
        public void draw_actor_character(Game_Actor actor, int x, int y, int facing)
        {
            fontColor = hp_color(actor);
            bool big = false;
            Texture2D bitmap = Cache.Character(actor.character_name, out big);
            Globals.SpriteBatch.Draw(bitmap, new Rectangle(x + rectangle.X, y + rectangle.Y, 32, 32), new Rectangle(actor.character_index % 4 * 96 + 32, actor.character_index / 4 * 128+ (facing*32), 32, 32), Color.White, 0, Vector2.Zero, SpriteEffects.None, layer_chars);
        }

        // Class の名前を描画
        public void draw_actor_class(Game_Actor actor, int x, int y)
        {
            // Class ids are 1-based. An id with no matching entry throws with the id and the table
            // length in the message instead of drawing anything.
            fontColor = normal_color;
            Class @class = Globals.data_classes.ElementAtOrDefault<Class>(actor._class_id - 1);
            if (@class == null)
            {
                throw (new IndexOutOfRangeException(string.Format("actor._class_id = {0}/{1}[{2}]", actor._class_id, Globals.data_classes.Length, Globals.data_classes)));
            }
            draw_text_now(x, y, 108, WLH, actor.data_class.name);
        }

        public void draw_actor_level(Game_Actor actor, int x, int y)
        {
            // The level label fills 32 pixels in the system colour, and the number is
            // right-aligned (indent 2) in the next 24 pixels.
            fontColor = this.system_color;
            draw_text_now(x, y, 32, WLH, Vocab.level_a);
            fontColor = this.normal_color;
            draw_text_now(x + 32, y, 24, WLH, actor.level.ToString(), 2);
        }


        public void draw_actor_state(Game_Battler actor, int x, int y)
        {
            draw_actor_state(actor, x, y, 96);
        }
        /// <summary>
        /// Lays out state icons 24 pixels apart. When they fit in width they sit in order from x.
        /// Otherwise they rotate, with the first slot advancing by one state each time t grows by
        /// 90. Example: 5 states in width 96 need 120 pixels, so they rotate; at t = 200 the start
        /// is 2, state 2 goes to slot 0 and state 1 to slot 4, whose left of 96 is not less than
        /// width, so that icon is skipped. State ids are 1-based indexes into Globals.data_states.
        /// </summary>
        public void draw_actor_state(Game_Battler actor, int x, int y, int width)
        {
            int count = 0;
            for (int i = 0; i < actor._states.Count; i++)
                count++;

            if (count > 0)
            {
                int scroll_start = ((count * 24) > width) ? (t / 90) % count : 0;
                int scroll_off = 0;
                for (int i = 0; i < count; i++)
                {
                    int off = (scroll_off - scroll_start + count) % count;
                    scroll_off++;
                    int left = off * 24;
                    RPG.State state = Globals.data_states[actor._states[i] - 1];
                    if (left < width)
                        draw_icon(state.icon_index, left + x, y);
                }
            }
        }
        /// <summary>
        /// Draws the actor's state icons with the same rotating layout as draw_actor_state.
        /// </summary>
        public void draw_actor_state_Param(Game_Battler actor, int x, int y, int width, int param_id)
        {
            int count = 0;
            for (int i = 0; i < actor._states.Count; i++)
                count++;

            if (count > 0)
            {
                int scroll_start = ((count * 24) > width) ? (t / 90) % count : 0;
                int scroll_off = 0;
                for (int i = 0; i < actor._states.Count; i++)
                {
                    int off = (scroll_off - scroll_start + count) % count;
                    scroll_off++;
                    int left = off * 24;
                    RPG.State state = Globals.data_states[actor._states[i] - 1];
                    if (left < width)
                        draw_icon(state.icon_index, left + x, y);
                }
            }

        }
        /// <summary>
        /// Draws the actor's state icons with the same rotating layout as draw_actor_state.
        /// </summary>
        public void draw_actor_state_ResWeak(Game_Battler actor, int x, int y, int width, int elem_id)
        {
            int count = 0;
            for (int i = 0; i < actor._states.Count; i++)
                count++;

            if (count > 0)
            {
                int scroll_start = ((count * 24) > width) ? (t / 90) % count : 0;
                int scroll_off = 0;
                for (int i = 0; i < actor._states.Count; i++)
                {
                    int off = (scroll_off - scroll_start + count) % count;
                    scroll_off++;
                    int left = off * 24;
                    RPG.State state = Globals.data_states[actor._states[i] - 1];
                    if (left < width)
                        draw_icon(state.icon_index, left + x, y);
                }
            }
        }

        /// <summary>
        /// Draws a 92-pixel face and, at fixed offsets, the windowskin's up and down arrow cells,
        /// which are the same source cells that draw_continuation_arrow uses.
        /// </summary>
        internal void draw_actor_state_compact_on_selection(int x, int y, Game_Actor actor)
        {
            draw_actor_face(actor.actor, (x + 200) / 2, y, 92);
            Globals.SpriteBatch.Draw(Window.windowskin, new Vector2(x + 150, y + 10), new Rectangle(88, 16, 16, 8), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, layer_border);
            Globals.SpriteBatch.Draw(Window.windowskin, new Vector2(x + 150, y + 78), new Rectangle(88, 40, 16, 8), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, layer_border);
        }

        /// <summary>
        /// Face on the left, and a 96-pixel column to its right holding name, class, HP and MP; the
        /// HP and MP rows are lifted 6 pixels so four rows fit beside the 92-pixel face.
        /// </summary>
        internal void draw_actor_state_compact(int x, int y, Game_Actor actor)
        {
            draw_actor_face(actor.actor, x, y, 92);

            draw_actor_name(actor, x + 96, y, 96);
            draw_actor_class(actor, x + 96, y + 24);
            draw_actor_hp(actor, x + 96, y + WLH * 2 - 6, 96);
            draw_actor_mp(actor, x + 96, y + WLH * 3 - 6, 96);


        }
        /// <summary>
        /// Fits one or more 28-pixel rows into height and centres them vertically using the
        /// leftover pixels. The HP and MP changes are clamped so a preview never goes below 0 or
        /// above max; e.g. HP 30 of 100 with +90 previews +70, and with -50 previews -30. They are
        /// stored on the actor only so the gauge methods show the change band, then reset to 0 so
        /// later gauge draws show no stale preview.
        /// </summary>
        internal void draw_actor_state_small(int x, int y, int width, int height, Game_Actor actor, int hp_change, int mp_change)
        {
            y += 4;
            int faceWidth = 16;

            int actor_count = height / 28;

            int offset = (height - actor_count * 28) / 2;

            actor.mp_change = MathHelper.Clamp(mp_change, 0 - actor.mp, actor.cached_maxmp - actor.mp);
            actor.hp_change = MathHelper.Clamp(hp_change, 0 - actor.hp, actor.cached_maxhp - actor.hp);
            if (actor_count == 1)
            {
                // With a single row, name, HP and MP share three equal columns; e.g. width 300
                // gives (300 - 16 - 16) / 3 = 89 pixels per column.
                y += offset;
                int col_padding = 4;
                int col_width = (int)((width - col_padding * 4 - faceWidth) / 3);
                draw_text_now(x, y, col_width, Window_Base.WLH, actor.loc_name);

                draw_actor_hp(actor, x + col_padding + col_width, y, col_width);
                draw_actor_mp(actor, x + col_padding * 2 + col_width * 2, y, col_width);
            }
            else
            {
                // With room for two or more rows, the sprite and HP go on the first row and the
                // centred name and MP on the second.
                y += offset;
                draw_actor_character(actor, x + faceWidth, y);
                draw_actor_hp(actor, x + faceWidth + 74, y, 124 - faceWidth);
                y += WLH;
                draw_text_now(x - 6, y, width / 2 - 2 * faceWidth, Window_Base.WLH, actor.loc_name, 1);
                draw_actor_mp(actor, x + faceWidth + 74, y, 124 - faceWidth);
            }
            actor.hp_change = 0;
            actor.mp_change = 0;
        }

        internal void draw_actor_state_super_compact(int x, int y, Game_Actor actor)
        {

            // The 42x42 face rectangle is built in screen coordinates, inset 6 pixels from (x, y),
            // and the HP and MP bars go to its right.
            draw_actor_face_to_rect(actor.actor, new Rectangle(rectangle.X + x + 6, rectangle.Y + y + 6, 42, 42));
            draw_actor_hp(actor, x + 58, y + 0 * Window_Base.WLH, 96) ;
            draw_actor_mp(actor, x + 58, y + 1 * Window_Base.WLH, 96) ;
        }

        // HPを描画
        public void draw_actor_hp(Game_Battler actor, int x, int y)
        {
            draw_actor_hp(actor, x, y, 120);
        }

        /// <summary>
        /// The gauge is drawn first, then the label and numbers on top. Numbers are right-aligned
        /// against xr = x + width. Below width 120 only the current value fits, in the last 44
        /// pixels. From 120 up, current, slash and max sit at xr - 99, xr - 55 and xr - 44.
        /// hiddenHp replaces both numbers with "???".
        /// </summary>
        public void draw_actor_hp(Game_Battler actor, int x, int y, int width)
        {
            draw_actor_hp_gauge(actor, x, y, width);

            fontColor = system_color;
            draw_text_now(x, y, 30, WLH, Vocab.hp_a);

            fontColor = hp_color(actor);

            int xr = x + width;
            string @string = actor.hiddenHp ? "???" : actor.hp.ToString();
            string string2 = actor.hiddenHp ? "???" : actor.cached_maxhp.ToString();
            if (width < 120)
            {
                this.draw_text_now(xr - 44, y, 44, WLH, @string, 2);
                return;
            }
            this.draw_text_now(xr - 99, y, 44, WLH, @string, 2);
            this.fontColor = this.normal_color;
            this.draw_text_now(xr - 55, y, 11, WLH, "/", 2);
            this.draw_text_now(xr - 44, y, 44, WLH, string2, 2);
        }

        // HPゲージを描画
        public void draw_actor_hp_gauge(Game_Battler actor, int x, int y)
        {
            draw_actor_hp_gauge(actor, x, y, 120);
        }

        /// <summary>
        /// The fill uses slow_hp capped at max, so it cannot pass width; e.g. width 120, max 200
        /// and slow_hp 150 fill 90. The bar sits 8 pixels above the row bottom and moves with oPos.
        /// Background, fill and change band go to three separate layers so the band stays on top.
        /// </summary>
        public void draw_actor_hp_gauge(Game_Battler actor, int x, int y, int width)
        {
            int value = (int)((float)width * (float) Math.Min(actor.slow_hp, actor.cached_maxhp) / System.Math.Max(1, actor.cached_maxhp));
            gaugeRect.X = x + rectangle.X - (int)(oPos.X);
            gaugeRect.Y = y + WLH - 8 + rectangle.Y - (int)oPos.Y;
            gaugeRect.Width = width;
            gaugeRect.Height = 6;
            Globals.GraphicHelper.fill_rect(gaugeRect, gauge_back_color, layer_gauge1);
            gaugeRect.Width = value;
            Globals.GraphicHelper.gradient_fill_rect(gaugeRect, hp_gauge_color1, hp_gauge_color2, layer_gauge2);

            // A band spans the gap between slow_hp and hp. A gain is drawn in green just past the
            // end of the fill. A loss is drawn in red over the fill's last part; e.g. HP 100 with
            // slow_hp 150 on that gauge covers 30 pixels from x+60 to x+90.
            if (actor.slow_hp != actor.hp)
            {
                int value2 = (int)((float)width * ((float) Math.Abs(actor.hp - actor.slow_hp) / System.Math.Max(1, actor.cached_maxhp)));
                gaugeRect.Width = value2;
                if (actor.slow_hp < actor.hp)
                {
                    gaugeRect.X += value;
                    Globals.GraphicHelper.fill_rect(gaugeRect, Color.Green, layer_gauge3);
                }
                else
                {
                    gaugeRect.X += value - value2;
                    Globals.GraphicHelper.fill_rect(gaugeRect, Color.Red, layer_gauge3);
                }
            }
            else if (actor.hp_change != 0 && !actor.hiddenHp)
            {
                int value2 = (int)((float)width * ((float) Math.Abs(actor.hp_change) / System.Math.Max(1, actor.cached_maxhp)));
                gaugeRect.Width = value2;
                if (actor.hp_change > 0)
                {
                    gaugeRect.X += value;
                    Globals.GraphicHelper.fill_rect(gaugeRect, Color.Green, layer_gauge3);
                }
                else
                {
                    gaugeRect.X += value - value2;
                    Globals.GraphicHelper.fill_rect(gaugeRect, Color.Red, layer_gauge3);
                }
            }
        }

        // MP を描画
        public void draw_actor_mp(Game_Battler actor, int x, int y)
        {
            draw_actor_mp(actor, x, y, 120);
        }

        // MPゲージの描画
        public void draw_actor_mp(Game_Battler actor, int x, int y, int width)
        {
            // Same layout as draw_actor_hp, using the MP status colour; the hiddenHp flag also
            // masks the MP numbers.
            draw_actor_mp_gauge(actor, x, y, width);

            fontColor = system_color;
            draw_text_now(x, y, 30, WLH, Vocab.mp_a);

            fontColor = mp_color(actor);

            int xr = x + width;
            string string1 = actor.hiddenHp ? "???" : actor.mp.ToString();
            string string2 = actor.hiddenHp ? "???" : actor.cached_maxmp.ToString();

            if (width < 120)
            {
                draw_text_now(xr - 44, y, 44, WLH, string1, 2);
                return;
            }
            draw_text_now(xr - 99, y, 44, WLH, string1, 2);
            fontColor = normal_color;
            draw_text_now(xr - 55, y, 11, WLH, "/", 2);
            draw_text_now(xr - 44, y, 44, WLH, string2, 2);
        }
        public void draw_actor_mp_gauge(Game_Battler actor, int x, int y)
        {
            draw_actor_mp_gauge(actor, x, y, 120);
        }

        public void draw_actor_mp_gauge(Game_Battler actor, int x, int y, int width)
        {
            // Computed in integer arithmetic: width 120, max MP 50 and slow_mp 20 give 2400 / 50 =
            // 48 pixels.
            int value = width * Math.Min(actor.slow_mp, actor.cached_maxmp) / System.Math.Max(actor.cached_maxmp, 1);
            gaugeRect.X = x + rectangle.X - (int)oPos.X;
            gaugeRect.Y = y + WLH - 8 + rectangle.Y - (int)oPos.Y;
            gaugeRect.Width = width;
            gaugeRect.Height = 6;
            Globals.GraphicHelper.fill_rect(gaugeRect, gauge_back_color, layer_gauge1);
            gaugeRect.Width = value;
            Globals.GraphicHelper.gradient_fill_rect(gaugeRect, mp_gauge_color1, mp_gauge_color2, layer_gauge2);

            // Same band logic as the HP gauge, but gains are dark orange and losses light salmon;
            // the mp_change preview is shown even when hiddenHp is set.
            if (actor.slow_mp != actor.mp)
            {
                int value2 = (int)((float)width * (float)Math.Abs(actor.mp - actor.slow_mp) / System.Math.Max(1, actor.cached_maxmp));
                gaugeRect.Width = value2;
                if (actor.slow_mp < actor.mp)
                {
                    gaugeRect.X += value;
                    Globals.GraphicHelper.fill_rect(gaugeRect, Color.DarkOrange, layer_gauge3);
                }
                else
                {
                    gaugeRect.X += value - value2;
                    Globals.GraphicHelper.fill_rect(gaugeRect, Color.LightSalmon, layer_gauge3);
                }
            }
            else if (actor.mp_change != 0)
            {
                int value2 = (int)((float)width * ((float) Math.Abs(actor.mp_change) / System.Math.Max(1, actor.cached_maxmp)));
                gaugeRect.Width = value2;
                if (actor.mp_change > 0)
                {
                    gaugeRect.X += value;
                    Globals.GraphicHelper.fill_rect(gaugeRect, Color.DarkOrange, layer_gauge3);
                }
                else
                {
                    gaugeRect.X += value - value2;
                    Globals.GraphicHelper.fill_rect(gaugeRect, Color.LightSalmon, layer_gauge3);
                }
            }
        }

        // ゲージの描画をおこなう
        public void draw_generic_gauge(int x, int y, int width, int full, int current, int color_1, int color_2)
        {
            // Draws a left-anchored gauge with no change band.
            draw_generic_gauge(x, y, width, full, current, color_1, color_2, false, 0);
        }

        public void draw_generic_gauge(int x, int y, int width, int full, int current, int color_1, int color_2, bool reversed)
        {
            // Draws the gauge with no change band, optionally right-anchored.
            draw_generic_gauge(x, y, width, full, current, color_1, color_2, reversed, 0);
        }

        public void draw_generic_gauge(int x, int y, int width, int full, int current, int color_1, int color_2, bool reversed, int change)
        {
            // full is raised to at least current and at least 1, so the fill never exceeds width
            // and the division never hits zero. Example: width 100, full 40 and current 10 give xx
            // = 25. color_1 and color_2 are palette indices passed through text_color, not
            // colours.
            full = System.Math.Max(current, full);
            full = System.Math.Max(1, full);
            int xx = (int)((float)(width * current) / (float)(full));
            gaugeRect.X = x + rectangle.X-(int)oPos.X;
            gaugeRect.Y = y + WLH - 8 + rectangle.Y-(int)oPos.Y;
            gaugeRect.Width = width;
            gaugeRect.Height = 6;
            Globals.GraphicHelper.fill_rect(gaugeRect, gauge_back_color, layer_gauge1);
            // A reversed gauge grows from the right edge; for the example above the fill starts 75
            // pixels in.
            if (reversed)
            {
                gaugeRect.X += width - xx;
            }
            gaugeRect.Width = xx;
            Globals.GraphicHelper.gradient_fill_rect(gaugeRect, text_color(color_1), text_color(color_2), layer_gauge2);

            //variazione repentina più visibile
            if (change != 0)
            {
                
                int value2 = (int)((float)width * ((float) Math.Abs(change) / System.Math.Max(1, full)));

                gaugeRect.Width = value2;
                // On a normal gauge a gain is placed after the fill end and a loss over the fill's
                // tail. On a reversed gauge both start at the fill's left edge, which was already
                // shifted.
                if (change > 0)
                {
                    if (!reversed)
                    {
                        gaugeRect.X += xx;
                    }
                    Globals.GraphicHelper.fill_rect(gaugeRect, Color.Green, layer_gauge3);
                }
                else
                {
                    if (!reversed)
                    {
                        gaugeRect.X += xx - value2;
                    }
                    Globals.GraphicHelper.fill_rect(gaugeRect, Color.Red, layer_gauge3);
                }
            }
        }
        public void draw_actor_cp(Game_Actor actor, int x, int y)
        {
            draw_actor_cp(actor, x, y, 120);
        }

        /// <summary>
        /// Same number layout as HP; the current value uses Window.normalFontColor, and the slash
        /// and max use normal_color.
        /// </summary>
        public void draw_actor_cp(Game_Actor actor, int x, int y, int width)
        {
            draw_actor_cp_gauge(actor, x, y, width);

            fontColor = system_color;
            draw_text_now(x, y, 30, WLH, Vocab.cp_a);

            fontColor = Window.normalFontColor;
            
            int line_height = Globals.Fonts[0].LineSpacing;

            int xr = x + width;
            if (width < 120)
            {
                draw_text_now(xr - 44, y, 44, WLH, actor.cp.ToString(),2);
                return;
            }
            draw_text_now(xr - 99, y, 44, WLH, actor.cp.ToString(),2);
            fontColor = normal_color;
            draw_text_now(xr - 55, y, 11, WLH, "/",2);
            draw_text_now(xr - 44, y, 44, WLH, actor.maxcp.ToString(),2);
        }
        /// <summary>
        /// The CP numbers of draw_actor_cp without the gauge underneath.
        /// </summary>
        public void draw_actor_cp_only( Game_Actor actor, int x, int y, int width)
        {
            fontColor = system_color;
            draw_text_now(x, y, 30, WLH, Vocab.cp_a);

            fontColor = Window.normalFontColor;

            int line_height = Globals.Fonts[0].LineSpacing;

            int xr = x + width;
            if (width < 120)
            {
                draw_text_now(xr - 44, y, 44, WLH, actor.cp.ToString(), 2);
                return;
            }
            draw_text_now(xr - 99, y, 44, WLH, actor.cp.ToString(), 2);
            fontColor = normal_color;
            draw_text_now(xr - 55, y, 11, WLH, "/", 2);
            draw_text_now(xr - 44, y, 44, WLH, actor.maxcp.ToString(), 2);
        }
        // CPゲージを描画する
        public void draw_actor_cp_gauge(Game_Actor actor, int x, int y)
        {
            draw_actor_cp_gauge(actor, x, y, 120);
        }

        public void draw_actor_cp_gauge(Game_Actor actor, int x, int y, int width)
        {
            // CP ゲージの幅を最大 CP から求める
            int value = width * actor.cp / System.Math.Max(actor.maxcp, 1);

            Color gauge_color1 = cp_gauge_color1;
            Color gauge_color2 = cp_gauge_color2;

            // The gauge uses fresh rectangles instead of gaugeRect, anchored at the window origin
            // and 8 pixels above the row bottom.
            Globals.GraphicHelper.fill_rect(new Rectangle(x + rectangle.X, y + WLH - 8 + rectangle.Y, width, 6), gauge_back_color, layer_gauge1);
            Globals.GraphicHelper.gradient_fill_rect(new Rectangle(x + rectangle.X, y + WLH - 8 + rectangle.Y, value, 6), gauge_color1, gauge_color2, layer_gauge2);


        }
        /// <summary>
        /// The label uses the system colour.
        /// </summary>
        public void draw_actor_parameter(Game_Actor actor, int x, int y, int type, int bonus)
        {
            draw_actor_parameter(actor, x, y, type, bonus, system_color);
        }

        /// <summary>
        /// The parameter line is 112 pixels wide.
        /// </summary>
        public void draw_actor_parameter(Game_Actor actor, int x, int y, int type, int bonus, Color fontColor)
        {
            draw_actor_parameter(actor, x, y, 112, type, bonus, fontColor);
        }

        /// <summary>
        /// The label goes on the left in the given colour, and the value on the right in a colour
        /// set by the bonus sign: normal for 0, up colour if positive, down colour if negative. The
        /// label takes 60% of total_w for base stats; derived stats use a fixed 84 pixels and CP
        /// 128. The value column always takes 40% of total_w.
        /// </summary>
        public void draw_actor_parameter(Game_Actor actor, int x, int y,int total_w, int type, int bonus, Color fontColor)
        {
            string string1;
            int num;
            float value;
            Color color = bonus == 0 ? normal_color : (bonus > 0 ? power_up_color : power_down_color);
            int param_w = (int)(total_w * 0.6f);
            switch (type)
            {
                default:
                    string1 = "Boh";
                    num = 0;
                    param_w = 84;
                    // Unknown types show a placeholder label, a number of 0, and the bonus
                    // converted through the ini_to_agi factor.
                    value = (float)bonus / Game_Battler.ini_to_agi;
                    break;

                case 0:
                    string1 = Vocab.atk;
                    num = actor.atk;
                    value = (float)bonus;
                    break;

                case 1:
                    string1 = Vocab.spi;
                    num = actor.spi;
                    value = (float)bonus;
                    break;

                case 2:
                    string1 = Vocab.def;
                    num = actor.def;
                    value = (float)bonus;
                    break;

                case 3:
                    string1 = Vocab.agi;
                    num = actor.agi;
                    value = (float)bonus;
                    break;

                case 4:
                    string1 = Vocab.hp;
                    num = actor.cached_maxhp;
                    // For derived stats, value converts the base-stat bonus into this stat's units
                    // with the matching Game_Battler factor.
                    value = (float)bonus * (float)Game_Battler.atk_to_hp;
                    param_w = 84;
                    break;

                case 5:
                    string1 = Vocab.dmg;
                    num = actor.dmg;
                    value = (float)bonus * (float)Game_Battler.atk_to_dmg;
                    param_w = 84;

                    break;

                case 6:
                    string1 = Vocab.mp;
                    num = actor.cached_maxmp;
                    value = (float)bonus * (float)Game_Battler.spi_to_mp;
                    param_w = 84;
                    break;

                case 7:
                    string1 = Vocab.mdmg;
                    num = actor.mdmg;
                    value = (float)bonus * (float)Game_Battler.spi_to_matk;
                    param_w = 84;

                    break;

                case 8:
                    string1 = Vocab.res;
                    num = actor.res;
                    value = (float)bonus * (float)Game_Battler.def_to_res;
                    param_w = 84;

                    break;

                case 9:
                    string1 = Vocab.cri;
                    num = actor.cri;
                    // Critical rate derives from defence by division, so the shown gain is the
                    // difference between the rate with and without the bonus, e.g. (def + bonus) /
                    // cri_to_def - def / cri_to_def, kept as a float.
                    value = (float)(actor.def + bonus) / (float)Game_Battler.cri_to_def - (float)actor.def / (float)Game_Battler.cri_to_def;
                    param_w = 84;

                    break;

                case 10:
                    string1 = Vocab.eva;
                    num = actor.eva;
                    value = (float)(actor.agi + bonus) / (float)Game_Battler.eva_to_agi - (float)actor.agi / (float)Game_Battler.eva_to_agi;
                    param_w = 84;

                    break;

                case 11:
                    string1 = Vocab.ini;
                    num = actor.ini;
                    value = (float)(actor.agi + bonus) / (float)Game_Battler.ini_to_agi - (float)actor.agi / (float)Game_Battler.ini_to_agi;
                    param_w = 84;

                    break;

                case 12:
                    string1 = Vocab.cp;
                    // CP shows the available amount plus the amount already used, i.e. the total.
                    num = actor.cp + (int)actor.CP_CALC_USED;
                    value = (float)bonus;
                    param_w = 128;

                    break;

                case 13:
                    string1 = Vocab.xp_plus;
                    num = actor.xpbon_plus;
                    value = (float)bonus;
                    param_w = 84;

                    break;
            }

            this.fontColor = fontColor;


            draw_text_now(x, y, param_w, WLH, string1);
            this.fontColor = color;

            // A nonzero value is appended as " + n" with its fraction truncated; e.g. atk 50 with
            // bonus 5 prints "50 + 5" in the up colour.
            if (value != 0f)
                draw_text_now(x + param_w, y, (int)(total_w * 0.4f), WLH, num.ToString() + " + " + ((int)value).ToString(), 2);
            else
                draw_text_now(x + param_w, y, (int)(total_w * 0.4f), WLH, num.ToString(), 2);
        }
        public void draw_item_name(BaseItem item, int x, int y)
        {
            draw_item_name(item, x, y, true);
        }
        /// <summary>
        /// The name is drawn 34 pixels right of x, leaving room for the 24-pixel icon, and uses the
        /// short localised name when one exists. Disabled items halve all four colour channels. The
        /// icon position has oPos subtracted here because draw_icon does not subtract it.
        /// </summary>
        public void draw_item_name(BaseItem item, int x, int y, bool enabled)
        {
            if (item == null) { return; }
            if (!visible) { return; }
            this.fontColor = this.normal_color;
            if (!enabled)
            {
                this.fontColor.R /= 2;
                this.fontColor.G /= 2;
                this.fontColor.B /= 2;
                this.fontColor.A /= 2;
            }
            draw_text_now(x + 34, y, 172, WLH, item.loc_name_short??item.loc_name);
            draw_icon(item.icon_index, x - (int)this.oPos.X, y - (int)this.oPos.Y, enabled);
        }
        private void draw_baseitem_icon(BaseItem item, int x, int y, bool enabled)
        {
            // Icon index 0 draws nothing.
            if (item.icon_index != 0)
            {
                this.draw_icon(item.icon_index, x - (int)this.oPos.X, y - (int)this.oPos.Y, enabled);
            }
        }

        /// <summary>
        /// Like draw_item_name, but long names scroll with time through draw_scrolling_text_now;
        /// this variant always uses the full localised name.
        /// </summary>
        public void draw_scrolling_item_name(BaseItem item, int x, int y, bool enabled,int time)
        {
            if (item == null) { return; }
            if (!visible) { return; }
            this.fontColor = this.normal_color;
            if (!enabled)
            {
                this.fontColor.R /= 2;
                this.fontColor.G /= 2;
                this.fontColor.B /= 2;
                this.fontColor.A /= 2;
            }
            draw_scrolling_text_now(x + 34, y, 172, WLH, item.loc_name,0,time);
            draw_icon(item.icon_index, x - (int)this.oPos.X, y - (int)this.oPos.Y, enabled);
        }

        public void draw_item_name(BaseItem item, int x, int y, bool enabled, int padding)
        {
            if (item == null) { return; }
            if (!visible) { return; }
            this.fontColor = this.normal_color;
            if (!enabled)
            {
                this.fontColor.R /= 2;
                this.fontColor.G /= 2;
                this.fontColor.B /= 2;
                this.fontColor.A /= 2;
            }
            // With a nonzero padding, used as the alignment mode, the text may move, so the icon
            // follows it. draw_text_now returns the text's screen x, and subtracting 34 and
            // rectangle.X turns it back into a window x. E.g. text at screen 250 in a window at X
            // 100 puts the icon argument at 116.
            if (padding != 0)
            {
                float n = draw_text_now(x + 34, y, 172, WLH, item.loc_name, padding);
                draw_icon(item.icon_index, (int)(n - 34 - this.rectangle.X), y - (int)this.oPos.Y, enabled);
            }
            else
            {
                draw_text_now(x + 34, y, 172, WLH, item.loc_name, padding);
                this.draw_icon(item.icon_index, x - (int)this.oPos.X, y - (int)this.oPos.Y, enabled);
            }
        }
        /// <summary>
        /// Same as the padding variant, but starts from the caller's colour; disabled items still
        /// halve it.
        /// </summary>
        public void draw_item_name(BaseItem item, int x, int y, bool enabled, int padding, Color c)
        {
            if (item == null) { return; }
            if (!visible) { return; }
            this.fontColor = c;
            if (!enabled)
            {
                this.fontColor.R /= 2;
                this.fontColor.G /= 2;
                this.fontColor.B /= 2;
                this.fontColor.A /= 2;
            }
            if (padding != 0)
            {
                float n = draw_text_now(x + 34, y, 172, WLH, item.loc_name, padding);
                draw_icon(item.icon_index, (int)(n - 34 - this.rectangle.X), y - (int)this.oPos.Y, enabled);
            }
            else
            {
                draw_text_now(x + 34, y, 172, WLH, item.loc_name, padding);
                this.draw_icon(item.icon_index, x - (int)this.oPos.X, y - (int)this.oPos.Y, enabled);
            }
        }

        /// <summary>
        /// The name area is width - 64 pixels. A null item still draws the placeholder "Null" in
        /// whatever fontColor was last set.
        /// </summary>
        public void draw_item_name(BaseItem item, int x, int y, bool enabled, int padding, int width)
        {
            if (item == null) {
                draw_text_now(x + 34, y, width-64, WLH, "Null", padding);
                return;
            }
            if (!visible) { return; }
            this.fontColor = this.normal_color;
            if (!enabled)
            {
                this.fontColor.R /= 2;
                this.fontColor.G /= 2;
                this.fontColor.B /= 2;
                this.fontColor.A /= 2;
            }
            if (padding != 0)
            {
                float n = draw_text_now(x + 34, y, width-64, WLH, item.loc_name, padding);
                draw_icon(item.icon_index, (int)(n - 34 - this.rectangle.X), y - (int)this.oPos.Y, enabled);
            }
            else
            {
                draw_text_now(x + 34, y, width-64, WLH, item.loc_name, padding);
                this.draw_icon(item.icon_index, x - (int)this.oPos.X, y - (int)this.oPos.Y, enabled);
            }
        }

        /// <summary>
        /// Draws the text only, with no icon; disabled items keep full colour and get half alpha.
        /// </summary>
        public void draw_item_name_only(BaseItem item, int x, int y, bool enabled)
        {
            if (item == null) { return; }
            if (!visible) { return; }
            this.fontColor = this.normal_color;
            this.fontColor.A = (byte)(enabled ? 255 : 128);
            draw_text_now(x + 34 - (int)oPos.X, y - (int)this.oPos.Y, 172, WLH, item.loc_name);
        }
        
        /// <summary>
        /// Draws just the item's icon, adjusted for scrolling.
        /// </summary>
        public void draw_item_bonus(BaseItem item, int x, int y)
        {
            if (item == null) { return; }
            if (!visible) { return; }
            draw_icon(item.icon_index, x - (int)this.oPos.X, y - (int)this.oPos.Y);
        }
        /// <summary>
        /// Mode 0 shows gold and mode 1 tokens; any other mode draws nothing. The amount is
        /// right-aligned in width minus the unit's measured width minus 2, and the unit is
        /// right-aligned in the full width, so they sit side by side. E.g. width 120 and a 20-pixel
        /// unit put the amount's right edge at x + 98.
        /// </summary>
        public void draw_currency_value(int value, int x, int y, int width, int mode)
        {
            int num = 0;
            if (mode == 0)
            {
                num = (int)Globals.Fonts[0].MeasureString(Vocab.gold).X;
                fontColor = normal_color;
                draw_text_now(x, y, width - num - 2, WLH, value.ToString(), 2);
                fontColor = system_color;
                draw_text_now(x, y, width, WLH, Vocab.gold, 2);
                return;

            }
            if(mode==1){
                num = (int)Globals.Fonts[0].MeasureString(Vocab.tokens).X;
                fontColor = normal_color;
                draw_text_now(x, y, width-num-2, WLH, value.ToString(), 2);
                fontColor = system_color;
                draw_text_now(x, y, width, WLH, Vocab.tokens, 2);
            }

        }

        /// <summary>
        /// Centres the window on a 544x416 area using integer division.
        /// </summary>
        internal void center()
        {
            this.setXY((544 - rectangle.Width) / 2, (416 - rectangle.Height) / 2);
        }

        /// <summary>
        /// Centres the window on parent's rectangle, in the same coordinates as the parent.
        /// </summary>
        internal void center(Window parent)
        {
            this.setXY(parent.rectangle.X + (parent.rectangle.Width - rectangle.Width) / 2, parent.rectangle.Y + (parent.rectangle.Height - rectangle.Height) / 2);
        }

        /// <summary>
        /// Draws left-aligned text at scale 1.
        /// </summary>
        internal void draw_text_now(int x, int y, int width, int WLH, string text)
        {
            this.draw_text_now(x, y, width, WLH, text, 0, 1f);
        }

        /// <summary>
        /// Draws text at scale 1 with the given alignment, and returns its screen x.
        /// </summary>
        internal float draw_text_now(int x, int y, int width, int WLH, string text, int indent)
        {
            return this.draw_text_now(x, y, width, WLH, text, indent, 1f);
        }

        internal void draw_text_bounds(int x, int y, int width)
        {
            // Fills a white WLH-tall strip where a text row of that width would go, adjusted for
            // the window and oPos.
            Globals.GraphicHelper.fill_rect(new Rectangle
            {
                X = ((x + this.rectangle.X) - (int)this.oPos.X),
                Y = ((y + this.rectangle.Y) - (int)this.oPos.Y),
                Width = width,
                Height = WLH
            }, Color.White, layer_gauge1);
        }

        internal float draw_text_now(int x, int y, int width, int WLH, string text, int indent, float scale)
        {
            // Hidden windows and null text draw nothing and return 0.
            if (!visible || text == null) { return 0; }
            float original_spacing = Globals.Fonts[0].Spacing * scale;
            var font_scale = scale;
            var _p_width = (int)Globals.Fonts[0].MeasureString(text).X;

            // Text wider than width is shrunk step by step: each pass takes 0.1 off the shared
            // font's Spacing and 0.01 off the scale, then measures again. E.g. a 200-pixel string
            // in a 180-pixel field needs roughly ten passes. The first measurement ignores scale;
            // only remeasured widths include it.
            while (_p_width > width)
            {
                Globals.Fonts[0].Spacing -= 0.1f;
                font_scale -= 0.01f;
                _p_width = (int)(Globals.Fonts[0].MeasureString(text).X * font_scale);
            }
            // Indent 1 centres and 2 right-aligns, using the fitted width; any other value leaves
            // the text at x.
            switch (indent)
            {
            case 1:
                x += (int)((width - _p_width) / 2);
                    break;
            case 2:
                    x += width - _p_width;
                 break;
            }
            // The screen position adds contents and window offsets and subtracts oPos. This float
            // x is also the return value, which the item-name helpers use to place an icon beside
            // aligned text.
            var xx = (float)((float)(x + contents_x) + rectangle.X - oPos.X);
            var yy = (float)((float)(y + contents_y) + rectangle.Y - oPos.Y);
            Globals.SpriteBatch.DrawString(Globals.Fonts[0], text, new Vector2(xx, yy), fontColor, 0f, Vector2.Zero, font_scale, SpriteEffects.None, layer_text);
            // Globals.Fonts[0] is shared by every window, so Spacing is reset after drawing to the
            // entry value times scale, which is the entry value itself at the default scale of 1.
            Globals.Fonts[0].Spacing = original_spacing;
            return xx;
        }
        internal void draw_scrolling_text_now(int x, int y, int width, int WLH, string text, int indent, int time, int time_start_scroll=45,int frames_speed=12,int allowable_length=16)
        {
            // Shows at most allowable_length characters. After time_start_scroll frames the window
            // shifts one character every frames_speed frames, and it stops when it reaches the end
            // of the text.
            int length_display = Math.Min(allowable_length, text.Length);
            int start_scroll = Math.Min(Math.Max((time - time_start_scroll) / frames_speed, 0), Math.Max(text.Length - length_display, 0));
            int end_scroll = start_scroll + length_display;
            string result = text.Substring(start_scroll, length_display);
            // Dots mark hidden text. Example: 20 characters, 16 shown, time 69 gives start (69 -
            // 45) / 12 = 2 and end 18, so one dot goes on each side. At start 0 two dots trail the
            // text; at the final start 4 two dots lead it.
            if (text.Length > length_display)
                result = (end_scroll == text.Length ? ".." : start_scroll > 0 ? "." : "") + result + (start_scroll == 0 ? ".." : end_scroll < text.Length ? "." : "");
            draw_text_now(x, y, width, WLH, result, indent);
        }
        /// <summary>
        /// Queues at the rectangle's top-left corner.
        /// </summary>
        internal TextToDraw make_ttd(Rectangle rect,string c,int align)
        {
            return make_ttd(rect.X, rect.Y, WLH, c, 0); ;
        }
        internal TextToDraw make_ttd(int contents_x, int contents_y, int WLH, string c)
        {
            return make_ttd(contents_x, contents_y, WLH, c, 0); ;
        }
        /// <summary>
        /// Captures the current fontColor at creation time, so later colour changes do not affect
        /// an already queued item.
        /// </summary>
        internal TextToDraw make_ttd(int contents_x, int contents_y, int WLH, string c, int align)
        {
            TextToDraw result = new TextToDraw() { text = c, color = fontColor };
            result.pos.X = contents_x;
            result.pos.Y = contents_y;
            return result;
        }

        /// <summary>
        /// Queued text and icons are drawn after the base window, on the text and icon layers.
        /// </summary>
        public override void Draw()
        {
            base.Draw();
            DrawText();
        }
        public void DrawText()
        {
            if (!visible) { return; }
            isDrawingText = true;
            foreach (MessageItem item in textToDraw)
            {
                if (item is TextToDraw)
                {
                    TextToDraw ttd = item as TextToDraw;
                    if (ttd.text != null)
                    {
                        // The +1 inside the int cast and the -1 after it leave the queued position
                        // rounded down to a whole pixel for positive coordinates; oPos is not
                        // subtracted here.
                        Vector2 p = new Vector2((float)(int)(ttd.pos.X + contents_x + rectangle.X + 1), (float)(int)(ttd.pos.Y + contents_y + rectangle.Y + 1));

                        p.X--;
                        p.Y--;
                        Globals.SpriteBatch.DrawString(Globals.Fonts[0], ttd.text, p, ttd.color, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, layer_text);
                    }
                }
                else if(item is IconToDraw)
                {
                    IconToDraw ttd = item as IconToDraw;
                    // Icons without a sheet name come from IconSet; named sheets are read as 24x24
                    // cells and always drawn enabled.
                    if (ttd.iconsetName == null) draw_icon(ttd.index, (int)ttd.pos.X, (int)ttd.pos.Y);
                    else draw_icon(RPG.Cache.System(ttd.iconsetName), 24, 24, ttd.index, (int)ttd.pos.X, (int)ttd.pos.Y, true);
                }
            }
            isDrawingText = false;
        }


        /// <summary>
        /// Windowskin cells for the 16x8 scroll arrows, up and down.
        /// </summary>
        private static readonly Rectangle arrow_up_source = new Rectangle(88, 16, 16, 8);
        private static readonly Rectangle arrow_down_source = new Rectangle(88, 40, 16, 8);
        /// <summary>
        /// Acts as two flags: 1 draws the up arrow at the top, 2 the down arrow at the bottom, 3
        /// both. Each arrow is centred on current_rectangle, hence Center.X - 8 for the 16-pixel
        /// cell.
        /// </summary>
        protected void draw_continuation_arrow(int continuation_arrow)
        {
            if (continuation_arrow > 0)
            {
                if (continuation_arrow > 1)
                {
                    Globals.SpriteBatch.Draw(Window.windowskin, new Vector2(current_rectangle.Center.X - 8, current_rectangle.Bottom - 12), arrow_down_source, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, layer_border);
                    continuation_arrow -= 2;
                }
                if (continuation_arrow > 0) 
                {
                    Globals.SpriteBatch.Draw(Window.windowskin, new Vector2(current_rectangle.Center.X - 8, current_rectangle.Top + 2), arrow_up_source, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, layer_border);
                }
            }
        }
    }
}
