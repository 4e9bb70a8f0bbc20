/*
 * Shows one full-screen advert for another game. Each advert comes from a static table, and a
 * shuffled order advances by one each time create_graphic runs. create_graphic builds the
 * background, a panel (sale or full version), a logo, an optional sale tag and a skip button,
 * scales them to the render height, and sets up the text blocks that post_draw draws on top. The
 * sale percentage is parsed from remotely downloaded text. Update turns touches into skip or buy
 * actions, runs the skip countdown and drives the fade in and out. When closing, the scene fades
 * the background out and then pops itself from the scene stack.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using RPG;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectOne
{
    /// <summary>
    /// A menu-type scene. Leaving through returnScene goes to the title.
    /// </summary>
    class Scene_Adv : Scene_Base
    {
        /// <summary>
        /// One table entry. An empty url makes buy_now open the in-app buy screen. game_index
        /// selects the logo texture, the line of the sale file, download mode (value 2) and the
        /// alternate layout used for values above 3.
        /// </summary>
        private class Advertisement {
            public string texture_name;
            public string ok_name;
            public string url;
            public string description;
            public int game_index;
            public List<TextInfo> list_textinfos = new List<TextInfo>();
        }

        /// <summary>
        /// Drawing parameters for DrawString. width is used only when center is true. scale
        /// multiplies both the measured size and the drawn size.
        /// </summary>
        private class TextInfo {
            public int fontsize; 
            public string text; 
            public Vector2 position; 
            public float angle; 
            public Color color; 
            public int width; 
            public bool center;
            public float scale = 1f;
            public TextInfo(int fontsize, string text, Vector2 position, float angle, Color color, int width = 0, bool center = false, float scale = 1)
            {
                this.fontsize = fontsize;
                this.text = text; 
                this.position = position; 
                this.angle = angle; 
                this.color = color; 
                this.width = width;
                this.center = center;
                this.scale = scale;
            }
        }
        Sprite mask_sprite = null;
        Sprite background_sprite = null;
        Sprite skip_sprite = null;
        Sprite logoDD_sprite = null;
        Sprite sale_sprite = null;
        /// <summary>
        /// Discount percent for the current advert. 0 selects the full panel, the lower logo
        /// position and no sale tag.
        /// </summary>
        int sale = 0;
        /// <summary>
        /// True only for adverts with game_index 2. It forces sale to 0 and swaps the buy/regret
        /// texts for the download/try texts.
        /// </summary>
        bool download = false;
        bool old_banners = false;
        /// <summary>
        /// Skip delay in seconds. It is converted to frames in timer.
        /// </summary>
        const int max_timer_seconds = 5;
        /// <summary>
        /// Set by each constructor, so it refers to the most recently built advert scene.
        /// </summary>
        static Scene_Adv _instance;
        bool _isPromoTime;
        /// <summary>
        /// Rebuilt by every constructor through init_adverts. It is static so the shared counter
        /// and ads_order keep indexing the same table.
        /// </summary>
        static Advertisement[] adverts;
        public static Scene_Adv instance
        {
            get { return _instance; }
        }

        bool was_faded_out;
        bool ready_to_close;
        /// <summary>
        /// Yields only the sprites that exist, in draw order: background, panel, sale tag, logo,
        /// skip. This lets loops run before a sale tag is created or when there is none.
        /// </summary>
        IEnumerable<Sprite> sprites
        {
            get
            {
                if (background_sprite != null)
                    yield return background_sprite;
                if (mask_sprite != null)
                    yield return mask_sprite;
                if (sale_sprite != null)
                    yield return sale_sprite;
                if (logoDD_sprite != null)
                    yield return logoDD_sprite;
                if (skip_sprite != null)
                    yield return skip_sprite;
            }
        }
        /// <summary>
        /// Countdown in frames. For example, at a frame rate of 60 it starts at 5 × 60 = 300.
        /// </summary>
        int timer = max_timer_seconds * Globals.Graphics.frame_rate;
        public Game_Interpreter interpreter { get; set; }
        private string texname = "";
        /// <summary>
        /// Scale applied to the sale tag sprite and its percentage text for adverts with game_index
        /// above 3.
        /// </summary>
        float scale_sale_ns = 0.85f;
        protected override void returnScene()
        {
            command_to_title();
        }
        public override Screen_Type screen_type
        {
            get { return Screen_Type.MenuScreen; }
        }
        public override Scene_Type scene_type
        {
            get { return Scene_Type.Menu; }
        }
        /// <summary>
        /// Store pages opened by buy_now for adverts whose url field uses them.
        /// </summary>
        static string doom1freeurl { get { return "https://play.google.com/store/apps/details?id=hb.doom_and_destiny_free"; } }
        static string doom2freeurl { get { return "https://play.google.com/store/apps/details?id=hb.doom_and_destiny_advanced_free"; } }
        static string doom3url { get { return "https://play.google.com/store/apps/details?id=hb.DoomAndDestiny3"; } }
        static string nerdsurvurl { get { return "https://play.google.com/store/apps/details?id=com.sylavik.nerdsurvivors&pli=1"; } }
        string text_skip = "";
        /// <summary>
        /// init_adverts must run before the shuffle, which needs adverts.Length. ads_order is
        /// static and built only once, so later scenes keep the same shuffled order and simply step
        /// through it with the static counter.
        /// </summary>
        public Scene_Adv(bool isPromoTime)
        {
            init_adverts();
            if (ads_order == null)
                ads_order = Enumerable.Range(0, adverts.Length).shuffle().ToArray();
            _instance = this;
            _isPromoTime = isPromoTime;
            // Fonts are looked up here because post_draw measures and draws every TextInfo with
            // them.
            font24 = Cache.Font("Myriad_24");
            font24.Spacing = -3.5f;
            font40 = Cache.Font("Myriad_40");
            font40.Spacing = -2;
            font114 = Cache.Font("Myriad_114");
            font114.Spacing = 0;

            // Builds the first advert immediately. Touch overriding stays on until terminate turns
            // it off.
            this.start();
            Globals.Input.override_touch_system = true;
        }

        /// <summary>
        /// Positions in the text lists are in scene coordinates. DrawString pulls any x left of the
        /// screen margin back to the edge.
        /// </summary>
        private void init_adverts()
        {
            adverts = new Advertisement[]
            {
                new Advertisement() {
                    // This first entry has an empty url, so buy_now opens the in-app buy screen
                    // instead of a store page.
                    texture_name = "DDBuyAssets/buy_D1",
                    ok_name = Vocab.adv_buy_now,
                    url = "",
                    game_index = 1,
                    list_textinfos = new List<TextInfo>() { 
                        new TextInfo(40, Vocab.scene_adv_buy_D1_l1, new Vector2(-115, 10), -0.02356194715347241f, new Color (255,255,255)), 
                        new TextInfo(24, Vocab.scene_adv_buy_D1_l2, new Vector2(-120, 80), 0f, new Color (255,255,255)),
                        new TextInfo(24, Vocab.scene_adv_buy_D1_l3, new Vector2(-120, 120), 0f, new Color (255,255,255)), 
                        new TextInfo(24, Vocab.scene_adv_buy_D1_l4, new Vector2(-120, 160), 0f, new Color (255,255,255)), 
                        new TextInfo(24, Vocab.scene_adv_buy_D1_l5, new Vector2(-120, 200), 0f, new Color (255,255,255)), 
                        new TextInfo(24, Vocab.scene_adv_buy_D1_l6, new Vector2(-120, 240), 0f, new Color (255,255,255))  
                    }
                },
                new Advertisement() {
                    texture_name = "DDBuyAssets/try_D2", 
                    ok_name = Vocab.adv_buy_now,
                    url = doom2freeurl,
                    game_index = 2,
                    list_textinfos = new List<TextInfo>() { 
                        new TextInfo(24, Vocab.scene_adv_try_D2_l1, new Vector2(35, 0), 0f, new Color (255,255,255), 224, true), 
                        new TextInfo(24, Vocab.scene_adv_try_D2_l2, new Vector2(235, 35), 0f, new Color (255,255,255)),
                        new TextInfo(24, Vocab.scene_adv_try_D2_l3, new Vector2(35, 70), 0f, new Color (255,255,255), 224, true)  
                    }
                },
                
                new Advertisement() {
                    texture_name = "DDBuyAssets/ddw_1", 
                    ok_name = Vocab.adv_buy_now,
                    url = doom3url,
                    game_index = 3
                },
                
                new Advertisement() {
                    texture_name = "DDBuyAssets/ddw_2", 
                    ok_name = Vocab.adv_buy_now,
                    url = doom3url,
                    game_index = 3
                },
                
                new Advertisement() {
                    texture_name = "DDBuyAssets/ddw_3", 
                    ok_name = Vocab.adv_buy_now,
                    url = doom3url,
                    game_index = 3
                },

                new Advertisement() {
                    texture_name = "DDBuyAssets/nerd_surv_back", 
                    ok_name = Vocab.adv_buy_now,
                    url = nerdsurvurl,
                    game_index = 13,
                    list_textinfos = new List<TextInfo>() { 
                        new TextInfo(24, Vocab.scene_adv_ns, new Vector2(-90, 20), 0f, new Color (255,0,0)), 
                        new TextInfo(24, Vocab.scene_adv_ns_l2, new Vector2(-90, 55), 0f, new Color (255,0,0)),
                        new TextInfo(24, Vocab.scene_adv_ns_l3, new Vector2(-90, 90), 0f, new Color (255,0,0))  
                    }
                }
            };
        }
        /// <summary>
        /// Starts at -1 so the first create_graphic call advances it to 0, the first slot of
        /// ads_order.
        /// </summary>
        static int counter = -1;
        static int[] ads_order = null;
        /// <summary>
        /// Calls base.start first, then builds the advert graphics.
        /// </summary>
        public override void start()
        {
            base.start();
            start_message();
        }
        private void start_message()
        {
            create_graphic();
        }

        /// <summary>
        /// Releases the graphics and interpreter, then restores normal touch handling before
        /// base.terminate.
        /// </summary>
        public override void terminate()
        {
            dispose_graphic();
            if (interpreter != null)
            {
                interpreter.clear();
                interpreter = null;
            }
            Globals.Input.override_touch_system = false;
            base.terminate();
        }
        /// <summary>
        /// Each call moves to the next advert. For example, with 6 entries a counter of 5 wraps to
        /// (5 + 1) % 6 = 0. The sale text download started here is not awaited, so get_sale_for
        /// parses whatever info_saleDD holds at that moment.
        /// </summary>
        public void create_graphic()
        {
            counter = (counter + 1) % adverts.Length;
            
            get_stringfromfile();
            download = (adverts[ads_order[counter]].game_index == 2);
            sale = get_sale_for(adverts[ads_order[counter]].game_index);
            old_banners = false;
            // Only game_index 13 in the table exceeds 3. It selects the logoNS texture and shifted
            // positions.
            bool ns_mode = adverts[ads_order[counter]].game_index > 3;
            // Advertising a download never shows a discount.
            if (download)
                sale = 0;

            background_sprite = new Sprite();
            string texname = "Promo/" + adverts[ads_order[counter]].texture_name;
            background_sprite.bitmap = Cache.System(texname);
            // 272 and 208 are half of 544 and 416. Combined with oPos at the sprite's centre, this
            // centres the background on that point.
            background_sprite.x = 272;
            background_sprite.y = 208;
            background_sprite.oPos = new Vector2(background_sprite.width / 2, background_sprite.height / 2);
            background_sprite.update();

            
            if (!old_banners)
            {
                this.mask_sprite = new Sprite();
                if (sale > 0)
                    this.mask_sprite.bitmap = Cache.System("Promo/DDBuyAssets/Base_Sale");
                else
                    this.mask_sprite.bitmap = Cache.System("Promo/DDBuyAssets/Base_Full");
                this.mask_sprite.y = 208;
                this.mask_sprite.z += 10;
                // With renderSize.X of 640, the margin (640 − 544) / 2 is 48, so x is 592. Because
                // oPos is the full width, the panel's right edge sits at that x.
                this.mask_sprite.x = Globals.renderSize.X - (Globals.renderSize.X - 544) / 2;
                this.mask_sprite.oPos = new Vector2(this.mask_sprite.width, this.mask_sprite.height / 2);
                this.mask_sprite.update();

                this.logoDD_sprite = new Sprite();
                if (ns_mode)
                    this.logoDD_sprite.bitmap = Cache.System($"Promo/DDBuyAssets/logoNS");
                else
                    this.logoDD_sprite.bitmap = Cache.System($"Promo/DDBuyAssets/logoDD{adverts[ads_order[counter]].game_index}");
                // The logo sits higher when a sale tag is shown. The download layout moves it
                // highest of all.
                if (sale > 0)
                {
                    
                    if (ns_mode)
                        logoDD_sprite.y = 65;
                    else
                        this.logoDD_sprite.y = 75;

                    if (download)
                        logoDD_sprite.y = 55;
                }
                else {
                    if (ns_mode)
                        logoDD_sprite.y = 140;
                    else
                        this.logoDD_sprite.y = 150;
                }
                // Horizontally centres the logo on the panel: the panel's right-edge x minus half
                // its zoomed width.
                this.logoDD_sprite.x = this.mask_sprite.x - (int)((this.mask_sprite.width / 2) * (this.mask_sprite.zoom_x / 100f));
                this.logoDD_sprite.z = this.mask_sprite.z + 10;
                this.logoDD_sprite.oPos = new Vector2(this.logoDD_sprite.width/2, this.logoDD_sprite.height/2);
                this.logoDD_sprite.update();

                if (sale > 0)
                {
                    this.sale_sprite = new Sprite();
                    this.sale_sprite.bitmap = Cache.System("Promo/DDBuyAssets/Etichetta");
                    this.sale_sprite.x = 272;
                    this.sale_sprite.y = 208;
                    if (ns_mode)
                        this.sale_sprite.y += 10;

                    this.sale_sprite.z = this.mask_sprite.z + 10;
                    this.sale_sprite.x = Globals.renderSize.X - (Globals.renderSize.X - 544) / 2;
                    this.sale_sprite.oPos = new Vector2(this.sale_sprite.width, this.sale_sprite.height / 2);
                    this.sale_sprite.update();
                }
                
                this.skip_sprite = new Sprite();
                this.skip_sprite.bitmap = Cache.System("Promo/DDBuyAssets/SkipButton");
                // The skip button's bottom-left corner (oPos = (0, height)) is placed at the same
                // margin on the left and bottom edges. For example, with renderSize.X of 640 this
                // is x -48.
                this.skip_sprite.x = -(Globals.renderSize.X - 544) / 2;
                this.skip_sprite.y = Globals.renderSize.Y - (Globals.renderSize.Y - 416) / 2;
                this.skip_sprite.z = this.mask_sprite.z + 10;
                this.skip_sprite.oPos = new Vector2(0, this.skip_sprite.height);
                this.skip_sprite.update();

                foreach (Sprite sprite in this.sprites) {
                    // Each sprite is zoomed to fill the render height relative to the panel, but
                    // never below 100. For example, a 416-pixel panel on a 480-pixel height gives
                    // 100 × 480 / 416 ≈ 115.4.
                    sprite.zoom_y = Math.Max(100, 100 * Globals.renderSize.Y / (float)mask_sprite.height);
                    sprite.zoom_x = sprite.zoom_y;
                }
                // Runs after the zoom loop, so the loop does not overwrite the smaller scale on
                // the sale tag.
                if (ns_mode && sale_sprite != null)
                    sale_sprite.set_scale(scale_sale_ns);
            }
            else {
                background_sprite.opacity = 0;
            }

             if (!old_banners) {
                int resize_buy_lines = 0;
                // Without a sale tag the panel has free space at the top, so the title and
                // description move up by 100 unscaled pixels.
                if (sale == 0)
                    resize_buy_lines = 100;

                string text_buy = Vocab.scene_adv_buy;
                string text_regret = Vocab.scene_adv_regret;
                if (download) {
                    text_buy = Vocab.scene_adv_download;
                    text_regret = Vocab.scene_adv_try;
                }
                // Positions and width are panel offsets multiplied by the panel zoom, so the text
                // follows the panel's scaling.
                mask_title_info = new TextInfo(40, text_buy, new Vector2(mask_sprite.x - 248 * mask_sprite.zoom_x / 100f, mask_sprite.y + (108-resize_buy_lines) * (mask_sprite.zoom_y / 100f)), 0f, new Color(255, 255, 255), (int)(230 * mask_sprite.zoom_x / 100f), true);

                // A regret text containing the two characters backslash and n becomes two real
                // lines. It is drawn at 0.75 scale to fit.
                float mltpl = text_regret.Contains("\\n") ? 0.75f : 1;
                mask_desc_info = new TextInfo(24, text_regret.Replace("\\n", "\n"), new Vector2(mask_sprite.x - mask_sprite.width + (6 * mask_sprite.zoom_x / 100f), mask_sprite.y + (164-resize_buy_lines) * (mask_sprite.zoom_y / 100f)), 0f, new Color(255, 255, 255), (int)(265 * mask_sprite.zoom_x / 100f), true, mltpl);

                if (sale > 0)
                {
                    float mlt_etichetta = 1;
                    Vector2 pos_etichetta = new Vector2(mask_sprite.x - (276 * mask_sprite.zoom_x / 100f), mask_sprite.y - (92 * mask_sprite.zoom_y / 100f));
                    if (ns_mode) {
                        mlt_etichetta = scale_sale_ns;
                        pos_etichetta = new Vector2(sale_sprite.x - (300 * sale_sprite.zoom_x / 100f), sale_sprite.y - (100 * sale_sprite.zoom_y / 100f));
                    }

                    // Builds text such as "-30%" for a sale of 30. It uses the 114 font, is tilted
                    // by 0.28 radians and is centred in a band 250 pixels wide at the panel zoom.
                    etichetta_info = new TextInfo(114, $"-{sale}%", pos_etichetta, 0.28f, new Color(255, 255, 255), (int)(250 * mask_sprite.zoom_x / 100f), true, mlt_etichetta);
                }
            }
        }

        TextInfo mask_title_info = null;
        TextInfo mask_desc_info = null;
        TextInfo etichetta_info = null;
        /// <summary>
        /// Panel texts shared by all adverts. Null entries are skipped, as in sprites.
        /// </summary>
        IEnumerable<TextInfo> still_textinfos {
            get {
                if (mask_title_info != null)
                    yield return mask_title_info;
                if (mask_desc_info != null)
                    yield return mask_desc_info;
                if (etichetta_info != null)
                    yield return etichetta_info;
            }
        }

        /// <summary>
        /// async void returns to the caller at the first unfinished await. info_saleDD is assigned
        /// only when the download completes.
        /// </summary>
        public async void get_stringfromfile()
        {
            string path = "https://www.game-news.example/Broadcast/game_sales.txt";
            info_saleDD = await new RemoteFileDownloader().DownloadFileAsString(path);

        }
        string info_saleDD;
        
        /// <summary>
        /// Reads line DD of the downloaded text (1-based). Fields 1 and 2 are start and end dates
        /// parsed with the invariant culture; field 3 is the percentage. For example, DD 3 reads
        /// lines[2], and its value is returned only when start ≤ now ≤ end. A missing line, fewer
        /// than four fields, or any parse failure gives 0. A trailing carriage return on field 3
        /// still parses because int.TryParse allows trailing white space.
        /// </summary>
        int get_sale_for(int DD)
        {
            if (string.IsNullOrEmpty(info_saleDD) || download)
                return 0;
            string[] lines = info_saleDD.Split('\n');
            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
            if (DD < 1 || DD > lines.Length)
                return 0;
            string[] info = lines[DD-1].Split(',');
            if (info.Length < 4)
                return 0;
            DateTime input1;
            DateTime input2;
            int value;
            if (!DateTime.TryParse(info[1], provider, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out input1)
                || !DateTime.TryParse(info[2], provider, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out input2)
                || !int.TryParse(info[3], out value))
                return 0;
            DateTime now = DateTime.Now;
            if (input1 <= now && input2 >= now)
                return value;
            else
                return 0;
        }
        /// <summary>
        /// Disposes the bitmap of each existing sprite, then releases the texname entry from the
        /// system cache.
        /// </summary>
        public void dispose_graphic()
        {
            foreach (Sprite sprite in this.sprites)
                sprite.bitmap.Dispose();
            Cache.ReleaseSystem(texname);
        }
        /// <summary>
        /// close is called first so the fade-out starts on the next Update. The browser or buy
        /// screen is then opened for the current advert.
        /// </summary>
        private void buy_now()
        {
            close();
            string url = adverts[ads_order[counter]].url;
            if (string.IsNullOrEmpty(url))
                ApplicationUtilities.open_buy_screen();
            else
                ApplicationUtilities.open_http(url);
        }

        private void maybe_later()
        {
            close();
        }

        /// <summary>
        /// Screen fade as a 0–1 factor. It is set in post_draw and read by DrawString to fade text
        /// along with the screen.
        /// </summary>
        float opacity_f;
        /// <summary>
        /// Touches are mapped back to scene coordinates through the inverse menu matrix. The skip
        /// test comes first and applies only after the countdown. Its area starts 12 pixels inside
        /// the button, matching where the skip label is drawn. Any other press inside the panel's
        /// box buys.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (!old_banners &&  Globals.Input.realTouches.Count > 0) {
                foreach (TouchLocation touch in Globals.Input.realTouches) {
                    if (touch.State == TouchLocationState.Pressed) {
                        Vector2 t_pos = Vector2.Transform(touch.Position, Globals.inverseMenuTranslateScaleMatrix);
                        if (can_skip && (skip_sprite.x + 12) < t_pos.X && (skip_sprite.x + skip_sprite.width) > t_pos.X && (skip_sprite.y - skip_sprite.oPos.Y) < t_pos.Y && (skip_sprite.y + skip_sprite.height + skip_sprite.oPos.Y) > t_pos.Y) {
                            maybe_later();
                        } else if ((mask_sprite.x - mask_sprite.oPos.X) < t_pos.X && (mask_sprite.x + mask_sprite.width - mask_sprite.oPos.X) > t_pos.X && (mask_sprite.y - mask_sprite.oPos.Y) < t_pos.Y && (mask_sprite.y + mask_sprite.height-mask_sprite.oPos.Y) > t_pos.Y) {
                            buy_now();
                        }
                    }
                }
            }

            // While closing, a screen fade-out is started once, but only if this scene did the
            // fade-in. The background loses 5 opacity per frame, so it drops from 255 to 0 in 51
            // frames. The scene is popped once the background is at 0 and no fade-out is still
            // running.
            if (ready_to_close)
            {
                if (was_faded_out && !Globals.Graphics.fadingOut) {
                    was_faded_out = false;
                    Globals.Graphics.fadeout(30);
                }
                if (background_sprite.opacity > 0)
                    background_sprite.opacity = (byte)Math.Max((int)background_sprite.opacity - 5, 0);
                if (background_sprite.opacity == 0 && !Globals.Graphics.fadingOut)
                    Globals.scene_stack_pop_last();
                background_sprite.update();
            }
            else
            {
                // If the screen is not fully shown and no fade is running, a 30-frame fade-in
                // starts. was_faded_out records this so closing can fade back out.
                if (Globals.Graphics.fadeAmount < 255 && !Globals.Graphics.fadingIn && !Globals.Graphics.fadingOut) {
                    was_faded_out = true;
                    Globals.Graphics.fadein(30);
                }

                if (background_sprite.opacity < 255)
                {
                    background_sprite.opacity = (byte)Math.Min((int)background_sprite.opacity + 5, 255);
                    // Reaching full opacity calls start_message, which runs create_graphic again
                    // and so advances counter.
                    if (background_sprite.opacity == 255)
                        start_message();
                }
            }
            // While counting down, the label shows the whole seconds left, rounded up. For
            // example, at 60 fps a timer of 299 gives 1 + 299 / 60 = 5. Once the timer reaches 0,
            // skipping is enabled, and the label gets a ">> " prefix in every language except
            // Polish.
            if (timer <= 0) {
                if (Preferences.instance.favored_language == (int)Language.Polish)
                    text_skip = Vocab.scene_adv_skip;
                else
                    text_skip = ">> " + Vocab.scene_adv_skip;
                can_skip = true;
            } else {
                timer--;
                text_skip = (1 + timer / Globals.Graphics.frame_rate).ToString();
            }
        }
        bool can_skip = false;
        /// <summary>
        /// Once ready_to_close is set, nothing of this scene is drawn, including DrawWindows.
        /// Otherwise the order is sprites, panel texts, advert texts, then the skip label, all in
        /// one deferred batch.
        /// </summary>
        public override void post_draw()
        {
            opacity_f = Globals.Graphics.fadeAmount / 255f;
            if (ready_to_close)
                return;
            
            base.post_draw();
            Globals.SpriteBatchBegin(nameof(Scene_Adv) + "." + nameof(post_draw), DrawContext.Menu, SpriteSortMode.Deferred);
            foreach (Sprite sprite in sprites)
                sprite.Draw(0);
            foreach (TextInfo tinfo in still_textinfos)
                DrawString(tinfo);
            foreach (TextInfo tinfo in adverts[ads_order[counter]].list_textinfos) {
                DrawString(tinfo);
            }
            if (!old_banners) {
                // The label fills the button after a 12-pixel left inset. Its top is 6 pixels
                // below the button's top, because the button's origin is its bottom-left corner.
                TextInfo tinfo_skip = new TextInfo(24, text_skip, new Vector2(skip_sprite.x + 12, skip_sprite.y - skip_sprite.height + 6), 0f, new Color(255, 255, 255), skip_sprite.width-12, true);
                DrawString(tinfo_skip);
            }
            Globals.SpriteBatch.End();
            DrawWindows();
        }

        /// <summary>
        /// Colour is multiplied by opacity_f, so the text fades with the screen. For centred text
        /// the x shift is (width − scaled text width) / 2; for example, width 224 and text 160 wide
        /// gives +32. x is then clamped so the text never starts left of the screen edge.
        /// </summary>
        private void DrawString(TextInfo textInfo) {
            SpriteFont font = get_spritefont(textInfo.fontsize);
            Vector2 position = textInfo.position;
            Color c = new Color(textInfo.color.ToVector4() * opacity_f);
            Vector2 textdim = font.MeasureString(textInfo.text) * textInfo.scale;
            if (textInfo.center) {
                position += Vector2.UnitX * (textInfo.width - textdim.X) / 2;
            }
            if ((position.X + (Globals.renderSize.X - 544) / 2) < 0) {
                position.X = -(Globals.renderSize.X - 544) / 2;
            }
            Globals.SpriteBatch.DrawString(font, textInfo.text, position, c, textInfo.angle, 0.5f * Vector2.One, textInfo.scale, SpriteEffects.None, 0.5f);
        }

        SpriteFont font24, font40, font114;
        /// <summary>
        /// Any size other than 40 or 114 falls back to the 24-point font.
        /// </summary>
        private SpriteFont get_spritefont(int fontsize)
        {
            switch (fontsize) {
                case 24:
                    return font24;
                case 40:
                    return font40;
                case 114:
                    return font114;
            }
            return font24;
        }

        /// <summary>
        /// The map screen tone's colour channels are scaled by the fade amount, so the tint darkens
        /// with the fade. Alpha is left unchanged.
        /// </summary>
        public override void pre_draw()
        {
            Vector4 tone = Globals.game_map.screen.tone.toAlphaMultiplyColor();
            tone.X *= (Globals.Graphics.fadeAmount / 255f);
            tone.Y *= (Globals.Graphics.fadeAmount / 255f);
            tone.Z *= (Globals.Graphics.fadeAmount / 255f);
            Globals.tintColor = new Color(tone);
            
        }

        public override void post_start()
        {
            base.post_start();

        }

        public override void pre_terminate()
        {
            base.pre_terminate();

        }


        /// <summary>
        /// Only sets the flag. The fade-out and popping of the scene happen in Update.
        /// </summary>
        public void close()
        {
            ready_to_close = true;
        }
    }
}
