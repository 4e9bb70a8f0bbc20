/*
 * Builds and runs the visual side of a battle: it picks a battleback from the player's map tile,
 * creates enemy and party sprites, the 20 picture sprites and a target pointer, then updates and
 * draws them each frame. Construction runs every create step in a fixed order, because sprite
 * positions depend on the static offset taken from the menu translation matrix and the battle map
 * must be set up before anything is drawn on it. Per-frame work goes through update, which
 * advances a shared animation clock, ages collapsing sprites and floating damage messages, and
 * moves the pointer; Draw then layers map, enemies, actors, fading corpses, lighting and pointer
 * in that order. The display_* methods turn battle results into animations, floating numbers, log
 * lines and waits on the current Scene_Battle, which must be the active scene for most of them to
 * work.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using RPG;

namespace ProjectOne {
    class Spriteset_Battle {
        /// <summary>
        /// The three viewports are created with identical 544x416 rectangles; only viewport1 and
        /// viewport2 are handed to sprites here.
        /// </summary>
        Rectangle viewport1;
        Rectangle viewport2;
        Rectangle viewport3;

        public Spriteset_Map mapset;
        public List<Sprite_BattleCharacter> enemy_sprites;
        public List<Sprite_BattleCharacter> actor_sprites;
        List<Sprite_Picture> picture_sprites;

        public Sprite pointer;
        /// <summary>
        /// Animation clock in the range [0, 4), advanced by 0.05 per update, so one full cycle
        /// takes 80 updates.
        /// </summary>
        private float t;
        /// <summary>
        /// Frame index derived from t that steps 0, 1, 2, 1 and repeats; it is also copied into the
        /// static field on Sprite_BattleCharacter so every battle sprite animates in step.
        /// </summary>
        public int T_030;
        /// <summary>
        /// Keeps the sprite of the last non-null active or selected battler; an update with both
        /// arguments null leaves it unchanged.
        /// </summary>
        public Sprite_BattleCharacter active_character = null;

        /// <summary>
        /// While false the pointer fades out and is parked off screen; while true it fades back in.
        /// </summary>
        public bool show_pointer;

        /// <summary>
        /// Shared by every instance and built once: maps a tile behaviour group to the candidate
        /// battleback ids that create_battleback chooses from.
        /// </summary>
        static Dictionary<int, int[]> world_tile_to_battleg_id;

        /// <summary>
        /// Static screen offset read from the menu translation matrix; it is added to every actor
        /// and enemy position, and the static CreateEnemyPositions reads it too, so it must be
        /// refreshed before positions are computed.
        /// </summary>
        static Point delta;

        public static void destroy() {
        }

        public Spriteset_Battle() {
            initialize();
        }

        /// <summary>
        /// Sets up the whole battle display; delta is taken before enemies and actors are created
        /// because both add it to their coordinates, and the final update with no battlers sets the
        /// first animation frame and sends the pointer off screen.
        /// </summary>
        public void initialize() {
            // Populate the dictionary only once
            if (world_tile_to_battleg_id == null) {
                world_tile_to_battleg_id = new Dictionary<int, int[]>();
                world_tile_to_battleg_id[(int)TileBehaviour.Road] = new int[] { 428 };
                world_tile_to_battleg_id[(int)TileBehaviour.Grass] = new int[] { 323, 324 };
                world_tile_to_battleg_id[(int)TileBehaviour.Forest1] = new int[] { 325, 326 };
                world_tile_to_battleg_id[(int)TileBehaviour.GrassHill] = new int[] { 327, 328 };
                world_tile_to_battleg_id[(int)TileBehaviour.Mountain1] = new int[] { 327, 328 };
                world_tile_to_battleg_id[(int)TileBehaviour.Cliff] = new int[] { 329, 330 };
                world_tile_to_battleg_id[(int)TileBehaviour.Dungeon] = new int[] { 455, 456 };
                world_tile_to_battleg_id[(int)TileBehaviour.Swamp] = new int[] { 331, 332 };
                world_tile_to_battleg_id[(int)TileBehaviour.SwampHill] = new int[] { 333, 334 };
            }
            delta = new Point((int)Globals.menuTranslateMatrix.Translation.X, (int)Globals.menuTranslateMatrix.Translation.Y);
            create_viewports();
            create_battleback();
            create_enemies();
            create_actors();
            create_pictures();
            create_pointer();
            update(null, null);
        }

        public void create_viewports() {
            viewport1 = new Rectangle(0, 0, 544, 416);
            viewport2 = new Rectangle(0, 0, 544, 416);
            viewport3 = new Rectangle(0, 0, 544, 416);
        }

        /// <summary>
        /// A positive game variable forces the battleback id; otherwise it is chosen from the
        /// terrain under the player.
        /// </summary>
        public void create_battleback() {
            int battleback_id = Globals.game_variables.battleback_id;
            if (battleback_id <= 0) {
                int[] id_array = null;
                // Checks the tile layers from the top (2) down to 0 and stops at the first layer
                // whose group has an entry, so an upper layer such as a road overrides the ground
                // beneath it.
                for (int i = 2; id_array == null && i >= 0; i--) {
                    // Converts the raw tile value into a group index by subtracting 2048 and
                    // dividing by 48; a value of 2144, for instance, gives group 2, and values
                    // below 2048 give zero or negative groups that are only used if present in the
                    // dictionary.
                    int tile = (Globals.game_map.data[Globals.game_player.x, Globals.game_player.y, i] - 2048) / 48;
                    world_tile_to_battleg_id.TryGetValue(tile, out id_array);
                }
                // When no layer matches, the Road candidates serve as the default.
                if (id_array == null) {
                    id_array = world_tile_to_battleg_id[(int)TileBehaviour.Road];
                }
                // The candidate array is handed to random with the shared draw generator, so tiles
                // with two ids can give either backdrop.
                battleback_id = id_array.random(Globals.rangen_draw);
            }

            
            // setup must run before the display position is set, since the centring reads the
            // battle map's width and height.
            Globals.game_battle.setup(battleback_id);
            // Centres the battle area on the map in units of 256 per tile: with width 20 and a
            // battle width of 544 (17 tiles) X becomes (3/2)*256 = 256. Y multiplies by 256 before
            // halving, so an odd difference such as 3 gives 384, while X truncates first; a map
            // smaller than the view clamps to 0.
            Globals.game_battle.set_display_pos(
                (Math.Max(0,(Globals.game_battle.width - Globals.getBattleSize().X / 32)/2)) * 256, 
                (Math.Max(0,(256*(Globals.game_battle.height - Globals.getBattleSize().Y / 32))/2)));
            // The map spriteset is created after the battle map is set up and positioned, so it
            // draws the chosen battleback.
            mapset = new Spriteset_Map();
        }

        /// <summary>
        /// Creates one sprite per troop member, using a named character sheet when the enemy name
        /// (or its base name) is registered, and otherwise the battler's own graphic, name and
        /// index.
        /// </summary>
        public void create_enemies() {
            enemy_sprites = new List<Sprite_BattleCharacter>();
            List<Game_Battler> troop = Globals.game_troop.members();
            // With this kept at 0, n equals the troop size and every member gets a position.
            int start_next_group = 0;

            // Positions
            int n = troop.Count - start_next_group;
            int[] xx = new int[n];
            int[] yy = new int[n];
            int[] zz = new int[n];

            CreateEnemyPositions(n, xx, yy, zz, troop);

            for (int i = 0; i < n + start_next_group; i++) {
                Game_BattleCharacter character = null;
                Sprite_BattleCharacter battleCharacter = null;
                // An enemy with a blank name is re-initialized from its enemy id until a name is
                // set; the member is cast to Game_Enemy here.
                while (String.IsNullOrWhiteSpace(troop[i].name)) {
                    (troop[i] as Game_Enemy).initialize(0, (troop[i] as Game_Enemy).enemy_id - 1);
                }
                // Names are looked up as given and also with their last two characters removed, so
                // a suffixed copy such as a second instance of the same enemy can reuse its base
                // entry; a name shorter than two characters is only looked up as given.
                if (Globals.EnemyToCharName.ContainsKey(troop[i].name) || (troop[i].name.Length >= 2 && Globals.EnemyToCharName.ContainsKey(troop[i].name.Remove(troop[i].name.Length-2)))) {
                    Game_EnemyCharacterData enemyData;
                    if(Globals.EnemyToCharName.ContainsKey(troop[i].name)) {
                        enemyData = new Game_EnemyCharacterData(Globals.EnemyToCharName[troop[i].name]);
                    }
                    else {
                        // Builds the data from the base entry and appends the removed
                        // two-character suffix back onto its name, so the data name still matches
                        // the full troop name.
                        enemyData = new Game_EnemyCharacterData(Globals.EnemyToCharName[troop[i].name.Remove(troop[i].name.Length - 2)]);
                        enemyData.enemyName += troop[i].name.Substring(troop[i].name.Length-2);
                    }

                    character = new Game_BattleCharacter(enemyData);
                    battleCharacter = new Sprite_BattleCharacter(viewport1, character, troop[i]);
                    // Registered sheets can carry a pointer hook that update_pointer uses instead
                    // of the default placement above the sprite.
                    battleCharacter.pointer_hook = enemyData.pointer_hook;
                }
                else{
                    character = new Game_BattleCharacter(new Game_EnemyCharacterData(troop[i].battler_name, troop[i].index, troop[i].name));
                    battleCharacter = new Sprite_BattleCharacter(viewport1, character, troop[i]);
                }
                // The sprite keeps the full troop name; battler_do_animation finds enemy sprites
                // by comparing this value with the battler's name.
                battleCharacter.enemyName = troop[i].name;
                battleCharacter.y = yy[i];
                battleCharacter.x = xx[i];
                battleCharacter.z = zz[i];
                // Source rectangle is refreshed after position is set so the first frame is valid
                // before any update runs.
                battleCharacter.update_src();
                battleCharacter.opacity = 255;
                battleCharacter.mirror = false;
                enemy_sprites.Add(battleCharacter);
            }

        }

        /// <summary>
        /// Keeps the troop's formation but moves it so its centre lands on the enemy base line.
        /// </summary>
        private static void CreateEnemyPositions(int n, int[] xx, int[] yy, int[] zz, List<Game_Battler> troop) {
            // Enemy anchor point on screen, shifted by the same offset as the actors.
            Vector2 baseLine = new Vector2(444 + delta.X,
                                            224 + delta.Y);

            Vector2 base_vector = Vector2.Zero;
            // Accumulates the mean screen position; each term is divided by n, so an empty troop
            // never enters either loop.
            for (int i = 0; i < n; i++) {
                base_vector.X += (float)troop[i].screen_x / (float)n;
                base_vector.Y += (float)troop[i].screen_y / (float)n;
            }
            for (int i = 0; i < n; i++) {


                // Each enemy keeps its offset from the mean: members at screen_x 100 and 200 have
                // mean 150 and end at 394 and 494 before delta; results are truncated to int.
                yy[i] = (int)(troop[i].screen_y - base_vector.Y + baseLine.Y);
                xx[i] = (int)(troop[i].screen_x - base_vector.X + baseLine.X);

                // All enemies share one depth, the same as actors.
                zz[i] = 103;
            }
            
        }

        /// <summary>
        /// Returns a new list on every call, actors first then enemies, so callers may change it
        /// without touching the stored lists.
        /// </summary>
        public List<Sprite_BattleCharacter> battlers_sprites {
            get {
                List<Sprite_BattleCharacter> sprites = new List<Sprite_BattleCharacter>(actor_sprites);
                sprites.AddRange(enemy_sprites);

                return sprites;
            }
        }

        /// <summary>
        /// Party members are laid out diagonally from (64, 176): each next member moves 6 left and
        /// 30 down, and position adds 24 per step, so the second member at position 1 sits at x
        /// 58+24 = 82 and y 206, plus delta.
        /// </summary>
        public void create_actors() {
            actor_sprites = new List<Sprite_BattleCharacter>();
            int start_x = 64;
            int start_y = 176;
            int dy = 30;

            foreach (Game_Actor actor in Globals.game_party.members()) {
                Game_BattleCharacter character = new Game_BattleCharacter(
                    actor.character_name, actor.character_index);

                Sprite_BattleCharacter battleCharacter = new Sprite_BattleCharacter(viewport1, character, actor);
                battleCharacter.x = start_x + delta.X + actor.position* 24;
                battleCharacter.y = start_y + delta.Y;
                battleCharacter.z = 103;
                battleCharacter.update_src();

                // Actors are mirrored while enemies are not, so the two sides face each other.
                battleCharacter.mirror = true;
                actor_sprites.Add(battleCharacter);
                start_x -= 6;
                start_y += dy;
            }
        }

        public void create_pictures() {
            picture_sprites = new List<Sprite_Picture>();
            // One sprite per screen picture slot, 20 in all, drawn on viewport2 rather than the
            // character viewport.
            for (int i = 0; i < 20; i++) {
                picture_sprites.Add(new Sprite_Picture(viewport2, Globals.game_battle.screen.pictures[i]));
            }
        }

        private void create_pointer() {
            pointer = new Sprite(viewport1);
            // Starting at x -1000 keeps it out of view and makes update_pointer snap it straight
            // to the first target instead of sliding in.
            pointer.x = -1000;
            pointer.bitmap = Cache.System(Globals.game_options.cursor_name);

            // The cursor sheet is read as 32x32 frames stacked vertically; update_pointer changes
            // only the row.
            pointer.src_rect = new Rectangle(0, 0, 32, 32);
            // Drawn above the battle characters, which sit at depth 103.
            pointer.z = 162;

        }

        /// <summary>
        /// Tears down the map spriteset, enemy, actor and picture sprites; the battleback is the
        /// map spriteset, so mapset is disposed through dispose_battleback.
        /// </summary>
        public void dispose() {
            dispose_battleback_bitmap();
            dispose_battleback();
            dispose_battlefloor();
            dispose_enemies();
            dispose_actors();
            dispose_pictures();
            dispose_timer();
            dispose_viewports();
        }

        public void dispose_battleback_bitmap() {

        }

        public void dispose_battleback() {
            mapset.Dispose();
        }

        public void dispose_battlefloor() {

        }

        public void dispose_enemies() {
            foreach (Sprite_BattleCharacter enemy in enemy_sprites) {
                enemy.dispose();
            }
            enemy_sprites.Clear();
        }

        public void dispose_actors() {
            foreach (Sprite_BattleCharacter actor in actor_sprites) {
                actor.dispose();
            }
            actor_sprites.Clear();
        }

        public void dispose_pictures() {
            foreach (Sprite_Picture picture_sprite in picture_sprites) {
                picture_sprite.dispose();
            }
        }

        public void dispose_timer() {
        }

        public void dispose_viewports() {

        }

        /// <summary>
        /// Runs once per frame; the battler arguments choose what the pointer follows, with the
        /// selected battler taking precedence over the active one.
        /// </summary>
        public void update(Game_Battler active_battler, Game_Battler selected_battler) {
            t = (t + .05f) % 4;
            // Maps int(t) 0, 1, 2, 3 to 0, 1, 2, 1, giving a back-and-forth frame sequence.
            T_030 = (int)t - 2 * ((int)t / 3);
            Sprite_BattleCharacter.T_030 = T_030;

            if (active_battler != null || selected_battler != null) {
                active_character = (active_battler ?? selected_battler).sprite;
            }
            // Enemies and actors reset their opacity to 255 here before update_pointer runs, so
            // only the currently pointed sprite keeps the pulsing opacity set later in the frame.
            update_battleback();
            update_enemies();
            update_actors();

            update_collapsing();

            update_pointer(selected_battler ?? active_battler);


            // Messages advance by a fixed 1/60 second; a message that is no longer alive is
            // removed and the index is stepped back so the next entry is not skipped.
            for (int i = 0;i<gpMessages.Count;i++) {
                gpMessages[i].Update(0.016666668f);
                if (!gpMessages[i].isAlive) {
                    gpMessages.Remove(gpMessages[i]);
                    i--;
                }
            }

        }

        /// <summary>
        /// Each collapsing sprite loses 0.016 from its timer per update; starting from 1.3 it goes
        /// below zero after 82 updates, when its bitmap and sprite are disposed and both parallel
        /// lists drop that index together.
        /// </summary>
        private void update_collapsing() {
            for (int i = 0; i < collapsing_sprites.Count; i++) {
                collapsing_timers[i] -= 0.016f;
                if (collapsing_timers[i] < 0) {
                    MC.Dispose(collapsing_sprites[i].bitmap);
                    collapsing_sprites[i].dispose();
                    collapsing_timers.RemoveAt(i);
                    collapsing_sprites.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Lets the map spriteset prepare its render work before Draw is called.
        /// </summary>
        public void pre_Draw() {
            mapset.pre_draw();
        }

        /// <summary>
        /// Draw order sets layering: battleback first, then enemies, actors, fading corpses, the
        /// map lighting for battle, and the pointer on top of everything.
        /// </summary>
        public void Draw() {
            draw_battleback();
            draw_enemies();
            draw_actors();
            draw_collapsing();


            mapset.DrawLight4Battle();
            draw_pointer();
        }

        /// <summary>
        /// collapsing_sprites and collapsing_timers are parallel lists that stay aligned by index;
        /// Collapse adds to both and update_collapsing removes from both.
        /// </summary>
        List<Sprite> collapsing_sprites = new List<Sprite>();
        List<float> collapsing_timers = new List<float>();
        private float collapseDuration = 1.3f;
        List<GameplayMessage> gpMessages = new List<GameplayMessage>();

        private void draw_collapsing() {
            if (collapsing_sprites.Count > 0) {
                for (int i = 0; i < collapsing_sprites.Count; i++) {
                    // Opacity follows the remaining time: a timer of 0.65 out of 1.3 gives 127,
                    // and the result is clamped to 0..255 so a negative timer before removal draws
                    // fully transparent.
                    collapsing_sprites[i].opacity = (byte)Math.Min(Math.Max((int)(collapsing_timers[i] / collapseDuration * 255), 0), 255);
                    collapsing_sprites[i].Draw((int)Globals.game_battle.screen.shake);
                }
            }
        }

        /// <summary>
        /// Places the pointer over the selected battler's sprite, animates its frame and fade, and
        /// moves it smoothly toward its target.
        /// </summary>
        private void update_pointer(Game_Battler selected_battler) {
            Sprite_BattleCharacter locationRef = null;
            if (selected_battler != null) {
                locationRef = selected_battler.sprite;
            }

            // Held at 0, so the horizontal gap term below is always 4 * 1 = 4 pixels.
            int selected_index =0;
            Vector2 position = Vector2.Zero;
            if (locationRef != null) {
                pointer.mirror = selected_battler.isRightUnit;
                // A non-zero X in the sprite's pointer hook means an explicit anchor offset from
                // the sprite position; otherwise the pointer goes beside and above the sprite.
                if (locationRef.pointer_hook.X != 0) {
                    position.X = locationRef.x - pointer.width / 2 + locationRef.pointer_hook.X;
                    position.Y = locationRef.y - pointer.height / 2 + locationRef.pointer_hook.Y;

                }
                else {
                    // Puts the pointer half the sprite width plus 4 pixels to the side given by
                    // mirror: a sprite at x 400, width 32, with a 32-wide pointer and mirror false
                    // gives 400 - 16 - 20 = 364.
                    position.X = locationRef.x - pointer.width / 2 + (pointer.mirror ? 1 : -1) *
                        ((locationRef.width / 2) + 4 * (((selected_index + 1) % 3)));
                    position.Y = locationRef.y - pointer.height / 2 - locationRef.height - 8;
                }

                // Pulses the pointed sprite between opacity 145 and 255, peaking when t is 1.5.
                locationRef.opacity = ((byte)(200+55* Math.Cos( (t -1.5) / 1.5  * 6.28)));
            }
            else {
                // With nothing selected the pointer is parked off screen, so the next selection
                // snaps rather than slides.
                position.X = -1000;
                pointer.x = -1000;
            }

            // Sheets taller than three 32-pixel rows are stepped through four rows with int(t);
            // shorter sheets use the 0, 1, 2, 1 sequence so row 3 is never read.
            if (pointer.bitmap.Height > (3) * 32) {
                pointer.src_rect.Y = (int)t * 32;
            }
            else {
                pointer.src_rect.Y =  T_030* 32;
            }

            if (!show_pointer) {
                // Fades by 25 alpha per update down to 0, with the colour channels set to the
                // previous alpha; parking at -1000 also forces a snap when the pointer is shown
                // again.
                pointer.bitmapColor = new Color(pointer.bitmapColor.A, pointer.bitmapColor.A, pointer.bitmapColor.A,
                                                        (byte)Math.Max(pointer.bitmapColor.A - 25, 0));
                pointer.x = -1000;
            }
            else {
                // Fades in by 25 per update, reaching 255 after 11 updates from 0.
                pointer.bitmapColor = new Color(pointer.bitmapColor.A, pointer.bitmapColor.A, pointer.bitmapColor.A,
                                                        (byte)Math.Min(pointer.bitmapColor.A + 25, 255));
            }

            // A pointer that was off screen jumps straight to the target.
            if (pointer.x < 0) {
                pointer.x = (int)position.X;
                pointer.y = (int)position.Y;
            }
            else {
                Vector2 dir = position - new Vector2(pointer.x, pointer.y) * 1f;
                // Moves at most 20 pixels per update along the direction to the target and stops
                // once within 2 pixels; a target 50 pixels away is reached in three updates.
                if (dir.Length() > 2) {
                    Vector2 vel = (Math.Min(dir.Length(), 20)) * Vector2.Normalize(dir);
                    pointer.x += (int)vel.X;
                    pointer.y += (int)vel.Y;
                }
            }

        }

        private void draw_pointer() {
            pointer.Draw(0);
        }

        /// <summary>
        /// The battleback is the map spriteset, so updating it updates the map.
        /// </summary>
        public void update_battleback() {
            mapset.update();
        }

        public void DrawParallax(bool batching) {
            mapset.DrawParallax(batching);
        }
        public void draw_battleback() {
            mapset.DrawNoLight();
        }

        /// <summary>
        /// Opacity is reset before each sprite update, clearing the pulse left by a previous
        /// pointer target.
        /// </summary>
        public void update_enemies() {
            foreach (Sprite_BattleCharacter enemy in enemy_sprites) {
                enemy.opacity = 255;
                enemy.update();
            }
        }

        public void draw_enemies() {
            foreach (Sprite_BattleCharacter enemy in enemy_sprites) {

                // Screen shake is passed as a whole-pixel offset to each sprite.
                enemy.Draw((int)Globals.game_battle.screen.shake);
            }
        }

        public void update_actors() {
            foreach (Sprite_BattleCharacter actor in actor_sprites) {
                actor.opacity = 255;
                actor.update();
            }
        }

        public void draw_actors() {
            foreach (Sprite_BattleCharacter actor in actor_sprites) {

                actor.Draw((int)Globals.game_battle.screen.shake);
            }
        }


        /// <summary>
        /// True while any enemy or actor sprite is still playing an animation; enemies are checked
        /// first.
        /// </summary>
        public bool animation {
            get {
                foreach (Sprite_BattleCharacter enemy in enemy_sprites) {
                    if (enemy.isAnimation) {
                        return true;
                    }
                }
                foreach (Sprite_BattleCharacter actor in actor_sprites) {
                    if (actor.isAnimation) {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Reads the battler's sprite position, so the battler must already have a sprite.
        /// </summary>
        internal Vector2 findPos(Game_Battler active_battler) {
            return new Vector2(active_battler.sprite.x, active_battler.sprite.y);
        }

        /// <summary>
        /// Finds the sprite by identity data rather than the battler's sprite field: enemies by
        /// their full troop name, actors by character sheet name and index. The animation is then
        /// started with no targets and animation id 0.
        /// </summary>
        internal void battler_do_animation(Game_Battler active_battler, string p) {
            Sprite_BattleCharacter chara;
            if (active_battler is Game_Enemy) {
                chara = enemy_sprites.Find((s) => { return s.enemyName == active_battler.name; });
            }
            else {
                chara = actor_sprites.Find((s) => { return s.character.character_name == (active_battler as Game_Actor).character_name && s.character.character_index == (active_battler as Game_Actor).character_index; });
            }
            // The name selects an animation definition in Animations.DefAanimation, which is
            // parsed before being started.
            AnimatiOne anime = Animations.Parse(Animations.DefAanimation[p]);
            chara.start_animation(anime, null, 0);
        }
        /// <summary>
        /// Plays the named animation from the acting battler's sprite toward the sprites of every
        /// target.
        /// </summary>
        internal void battler_do_animation(Game_Battler active_battler, List<Game_Battler> targets, string p) {
            List<Sprite_BattleCharacter> chars = targets.ConvertAll(b => { return b.sprite; });
            Sprite_BattleCharacter chara = active_battler.sprite;
            AnimatiOne anime = Animations.Parse(Animations.DefAanimation[p]);
            chara.start_animation(anime, chars);
        }
        internal void battler_do_animation(Game_Battler active_battler, List<Game_Battler> targets, string p, int animation_id) {
            battler_do_animation(active_battler, targets, p, animation_id, -1);
        }

        internal void battler_do_animation(Game_Battler active_battler, List<Game_Battler> targets, String p, int animation_id, int item_icon_index) {
            List<Sprite_BattleCharacter> chars = targets.ConvertAll(b => { return b.sprite; });
            Sprite_BattleCharacter chara = active_battler.sprite;
            // Trailing spaces are stripped from the name before the lookup, so padded skill names
            // still find their definition.
            AnimatiOne anime = Animations.Parse(Animations.DefAanimation[p.TrimEnd(' ')]);
            // The icon index is stored on the acting sprite before the animation starts; -1 is
            // passed by the shorter overload when no icon is given.
            chara.inuse_icon_index = item_icon_index;
            chara.start_animation(anime, chars, animation_id);
        }

        /// <summary>
        /// parames holds, in order, the animation id, the icon index and an event x and y;
        /// display_animation builds it from a summon skill in exactly that layout.
        /// </summary>
        internal void battler_do_animation(Game_Battler active_battler, List<Game_Battler> targets, string p, int[] parames) {
            List<Sprite_BattleCharacter> chars = targets.ConvertAll(b => { return b.sprite; });
            Sprite_BattleCharacter chara = active_battler.sprite;
            AnimatiOne anime = Animations.Parse(Animations.DefAanimation[p]);
            chara.inuse_icon_index = parames[1];
            chara.event_x = parames[2];
            chara.event_y = parames[3];
            chara.start_animation(anime, chars, parames[0]);
        }

        /// <summary>
        /// Takes a collapse sprite from the dying battler and gives it the full fade time;
        /// update_collapsing and draw_collapsing fade and remove it.
        /// </summary>
        internal void Collapse(Sprite_BattleCharacter sprite_Character) {
            collapsing_sprites.Add(sprite_Character.collapse_sprite());
            collapsing_timers.Add(collapseDuration);
        }

        /// <summary>
        /// Picks the tile sheet for layer z: a positive tilemap index from the game variables
        /// becomes a name suffix. Layers below 8, or any layer with a suffix, load "Tile" plus the
        /// layer name plus the suffix, for example layer 9 with index 2 loads the layer 9 name
        /// followed by "2"; other layers fall back to the sheet chosen from the map id.
        /// </summary>
        internal Texture2D get_bitmap(int z) {
            // Configure la tuile correspondante
            int index = Globals.game_variables.get_tilemap_index(z);
            string indexString = (index > 0 ? index.ToString() : "");
            if (z < 8 || indexString != "") {
                return Cache.System("Tile" + Spriteset_Map.tilemap_names[z] + indexString);
            }
            else {
                return Spriteset_Map.TileEBasedOnMapId();
            }
        }

        public bool has_parallax {
            get {
                return mapset.has_parallax;
            }
        }

        /// <summary>
        /// Rebuilds the battle map after a tilemap change in the order the map needs: tiles, then
        /// the centred display position, then characters. delta is re-read and the actors are
        /// recreated so their positions use the new offset, while enemy sprites are left where they
        /// are.
        /// </summary>
        internal void refresh_tilemap() {
            mapset.dispose_tilemap();
            mapset.dispose_characters();
            mapset.create_tilemap();
            Globals.game_battle.set_display_pos(
                (Math.Max(0, (Globals.game_battle.width - Globals.getBattleSize().X / 32) / 2)) * 256,
                (Math.Max(0, (256 * (Globals.game_battle.height - Globals.getBattleSize().Y / 32)) / 2)));
            mapset.create_characters();
            delta = new Point((int)Globals.menuTranslateMatrix.Translation.X, (int)Globals.menuTranslateMatrix.Translation.Y);

            mapset.update();
            dispose_actors();
            create_actors();
        }

        internal void refresh() {
            refresh_tilemap();
        }

        public void addMessage(GameplayMessage gpm) {
            gpMessages.Add(gpm);
        }

        /// <summary>
        /// Delegates to the current scene, so it requires Scene_Battle to be active.
        /// </summary>
        public void wait(int time) {
            (Globals.scene as Scene_Battle).wait(time);
        }

        public void display_animation(List<Game_Battler> targets, int animation_id, AnimationType type) {
            display_animation(targets, animation_id, -1, type);
        }

        /// <summary>
        /// Dispatches to an animation style for the acting battler. It throws when the scene is not
        /// a battle scene, and logs and skips the whole animation when the target list, any target
        /// or any target sprite is null.
        /// </summary>
        public void display_animation(List<Game_Battler> targets, int animation_id, int icon_index, AnimationType type) {
            Scene_Battle scene_battle = Globals.scene as Scene_Battle;
            if (scene_battle == null) {
                throw new NullReferenceException("battlescene");
            }

            Game_Battler active_battler = scene_battle.active_battler;

            if (targets == null) {
                if (Globals.Log != null)
                    Globals.Log.log("targets was null, skipping animation");
                return;
            }
            foreach (var target in targets) {
                if (target == null || target.sprite == null) {
                    if (Globals.Log != null)
                        Globals.Log.log("one of the target was null, skipping animation");
                    return;
                }
            }

            switch (type) {
                case AnimationType.None:
                    display_normal_animation(targets, animation_id);
                    break;
                case AnimationType.Summon:
                    if (active_battler == null)
                        throw new NullReferenceException("active_battler1");
                    if (active_battler.action == null)
                        throw new NullReferenceException("active_battler.action1");
                    if (active_battler.action.skill == null)
                        throw new NullReferenceException("active_battler.action.skill1");

                    // The summon array follows the parames layout read by battler_do_animation:
                    // animation id, summon index, summon x, summon y.
                    display_summon_animation(targets, new int[] { animation_id,
                            active_battler.action.skill.summon_index,
                            active_battler.action.skill.summon_x,
                            active_battler.action.skill.summon_y});
                    break;
                case AnimationType.Contact:
                    display_contact_animation(targets, animation_id);
                    break;
                case AnimationType.Attack:
                    display_attack_animation(targets, animation_id);
                    break;
                case AnimationType.ItemUsed:
                    // Items use the given icon index; other actions show the acting sprite's
                    // weapon icon.
                    if (active_battler.action.isItem) {
                        display_item_animation(targets, animation_id, icon_index);
                    }
                    else {
                        if (active_battler == null)
                            throw new NullReferenceException("active_battler2");
                        if (active_battler.sprite == null)
                            throw new NullReferenceException("active_battler.sprite2");


                        display_item_animation(targets, animation_id, active_battler.sprite.weapon_icon_index);
                    }
                    break;
                case AnimationType.RangedAttack:
                    display_ranged_animation(targets, animation_id, icon_index);
                    break;
                case AnimationType.LaunchBullet:
                    if (active_battler == null)
                        throw new NullReferenceException("active_battler3");
                    if (active_battler.action == null)
                        throw new NullReferenceException("active_battler.action3");
                    if (active_battler.action.skill == null)
                        throw new NullReferenceException("active_battler.action.skill3");

                    display_launch_animation(targets, animation_id, active_battler.action.skill.ranged_bullet_icon);
                    break;
                case AnimationType.Guard:
                    display_guard_animation();
                    break;
                default:
                    if (active_battler.action.isSkill && active_battler == null)
                        throw new NullReferenceException("active_battler4");
                    if (active_battler.action== null)
                        throw new NullReferenceException("active_battler.action4");
                    if (active_battler.action.skill == null)
                        throw new NullReferenceException("active_battler.action.skill4");

                    // Without a specific type, the skill's own name selects the animation
                    // definition.
                    battler_do_animation(active_battler, targets, active_battler.action.skill.name, active_battler.action.skill.animation_id);
                    break;
            }

        }
        public void display_attack_animation(List<Game_Battler> targets, int animationId) {
            Game_Battler active_battler = (Globals.scene as Scene_Battle).active_battler;
            // A negative id means the animation comes from the attacker's weapon: an unarmed enemy
            // or an actor with no first weapon uses animation 1, otherwise the weapon's animation
            // id.
            if (animationId < 0) {
                if (active_battler is Game_Enemy) {
                    Game_Enemy enemy = (Game_Enemy)active_battler;
                    // Empty hand
                    if (enemy.weapon == null) {
                        animationId = 1;
                    }
                    else {
                        animationId = enemy.weapon.animation_id;
                    }
                }
                else {
                    Game_Actor actor = (Game_Actor)active_battler;
                    if (actor.weapons[0] == null) {
                        animationId = 1;
                    }
                    else {
                        animationId = actor.weapons[0].animation_id;
                    }
                }
            }

            battler_do_animation(active_battler, targets, "RunSlash", animationId);

        }

        public void display_guard_animation() {
            Game_Battler target = (Globals.scene as Scene_Battle).active_battler;
            // Any current animation setup is cleared before the guard animation starts.
            target.sprite.setup_animation(null);

            battler_do_animation(target, "Guard");

        }

        public void display_normal_animation(List<Game_Battler> targets, int animation_id) {
            display_normal_animation(targets, animation_id, false);
        }

        public void display_normal_animation(List<Game_Battler> targets, int animation_id, bool mirror) {
            Game_Battler active_battler = (Globals.scene as Scene_Battle).active_battler;
            battler_do_animation(active_battler, targets, "StandardCast", animation_id);
        }

        public void display_contact_animation(List<Game_Battler> targets, int animation_id) {
            display_contact_animation(targets, animation_id, false);
        }

        public void display_contact_animation(List<Game_Battler> targets, int animation_id, bool mirror) {
            Game_Battler active_battler = (Globals.scene as Scene_Battle).active_battler;
            battler_do_animation(active_battler, targets, "StandardContact", animation_id);
        }

        private void display_summon_animation(List<Game_Battler> targets, int[] parames) {
            Game_Battler active_battler = (Globals.scene as Scene_Battle).active_battler;
            battler_do_animation(active_battler, targets, "StandardSummon", parames);
        }

        private void display_item_animation(List<Game_Battler> targets, int animation_id, int item_icon_index) {
            Game_Battler active_battler = (Globals.scene as Scene_Battle).active_battler;
            battler_do_animation(active_battler, targets, "StandardItem", animation_id, item_icon_index);
        }

        private void display_ranged_animation(List<Game_Battler> targets, int animation_id, int item_icon_index) {
            Game_Battler active_battler = (Globals.scene as Scene_Battle).active_battler;
            battler_do_animation(active_battler, targets, "StandardRanged", animation_id, item_icon_index);
        }

        private void display_launch_animation(List<Game_Battler> targets, int animation_id, int item_icon_index) {
            Game_Battler active_battler = (Globals.scene as Scene_Battle).active_battler;
            battler_do_animation(active_battler, targets, "StandardLaunch", animation_id, item_icon_index);
        }


        public void display_action_effects(Game_Battler target) {
            display_action_effects(target, null);
        }

        /// <summary>
        /// Targets marked as skipped show nothing; otherwise a short wait, then critical, damage
        /// and state messages in that order, each adding its own waits.
        /// </summary>
        public void display_action_effects(Game_Battler target, UsableItem obj) {
            if (!target.skipped) {
                wait(5);
                display_critical(target, obj);
                display_damage(target, obj);
                display_state_changes(target, obj);
            }
        }

        public void display_critical(Game_Battler target) {
            display_critical(target, null);
        }

        /// <summary>
        /// Logs a critical line worded by the target's side; the 20-frame wait happens whether or
        /// not the hit was critical.
        /// </summary>
        public void display_critical(Game_Battler target, UsableItem obj) {
            string text = null;
            if (target.critical) {
                if (target.isActor) {
                    text = Vocab.CriticalToActor;
                }
                else {
                    text = Vocab.CriticalToEnemy;
                }
                Globals.game_battlelog.AddLine(text);
            }
            wait(20);
        }

        /// <summary>
        /// A miss is checked before evasion, so a target flagged as both is reported as a miss;
        /// only hits show HP and MP results.
        /// </summary>
        public void display_damage(Game_Battler target, UsableItem obj) {
            if (target.missed) {
                display_miss(target, obj);
            }
            else if (target.evaded) {
                display_evasion(target, obj);
            }
            else {
                display_hp_damage(target, obj);
                display_mp_damage(target, obj);
            }
        }

        public void display_miss(Game_Battler target) {
            display_miss(target, null);
        }

        public void display_miss(Game_Battler target, UsableItem obj) {
            string text;
            // A miss without an item, or with a physical one, gets a side-specific message and the
            // miss sound; a non-physical action gets the failure message and no sound.
            if (obj == null || obj.physical_attack) {
                if (target.isActor) {
                    text = string.Format(Vocab.ActorNoHit, target.loc_name);
                }
                else {
                    text = string.Format(Vocab.EnemyNoHit, target.loc_name);
                }
                Globals.Sound.play_miss();
            }
            else {
                text = string.Format(Vocab.ActionFailure, target.loc_name);
            }
            Globals.game_battlelog.AddLine(text);

            wait(30);
        }

        public void display_evasion(Game_Battler target) {
            display_evasion(target, null);
        }

        public void display_evasion(Game_Battler target, UsableItem obj) {
            string text;
            if (target.isActor) {
                text = string.Format(Vocab.ActorEvasion, target.loc_name);
            }
            else {
                text = string.Format(Vocab.EnemyEvasion, target.loc_name);
            }
            Globals.Sound.play_evasion();
            Globals.game_battlelog.AddLine(text);
            wait(30);
        }

        /// <summary>
        /// Shows floating HP numbers and a log line. time is passed to GameplayMessage and goes up
        /// by 5 on a critical; enemy numbers use StayFrom and actor numbers StayParent unless the
        /// value is a recovery.
        /// </summary>
        public void display_hp_damage(Game_Battler target, UsableItem obj) {
            string value, text;
            int time = 1;
            MessageBehaviour behaviour = target is Game_Enemy ? MessageBehaviour.StayFrom : MessageBehaviour.StayParent;
            Vector2 offset = Vector2.Zero;


            //Damage message
            if (target.hp_damage == 0) {
                // Zero HP damage stays silent for actions that damage MP or have no base damage;
                // otherwise a "0" and a no-damage line are shown.
                if (obj != null && obj.damage_to_mp)
                    return;
                if (obj != null && obj.base_damage == 0)
                    return;
                value = 0.ToString();
                text = string.Format(Vocab.EnemyNoDamage, target.loc_name);
                time = 1;
            }
            else if (target.hp_damage > 0) {
                // A critical doubles the shake length from 15 to 30; actors and enemies shake with
                // different first two arguments, and damaged enemies also blink.
                int damageLevel = target.critical ? 2 : 1;
                if (target.isActor) {
                    value = target.hp_damage.ToString();
                    Globals.Sound.play_actor_damage();
                    Globals.game_battle.screen.start_shake(3, 7, 15 * damageLevel);
                }
                else {
                    value = target.hp_damage.ToString();
                    Globals.Sound.play_enemy_damage();
                    Globals.game_battle.screen.start_shake(-2, 5, 15 * damageLevel);
                    target.blink = true;
                }
                text = string.Format(
                    Vocab.EnemyDamage, target.loc_name,
                    Vocab.hp_a, value);
                time = 1;
            }
            else {
                // Negative damage is a recovery: the number is shown positive, fades with StayFade
                // and sits 8 pixels left so it does not overlap an MP recovery placed 24 pixels
                // right.
                value = (-target.hp_damage).ToString();
                Globals.Sound.play_recovery();
                time = 0;
                behaviour = MessageBehaviour.StayFade;
                offset.X -=8;
                text = string.Format(
                    Vocab.EnemyRecovery, target.loc_name,
                    Vocab.hp_a, value);
            }
            if (target.critical)
                time += 5;

            if (target is Game_Enemy) {
                // Enemy numbers are shifted 32 pixels right of the sprite position; actor numbers
                // sit at it.
                gpMessages.Add(new GameplayMessage(value, 0.75f, findPos(target) + Vector2.UnitX * 32  + offset, time, behaviour));
            }
            else {
                gpMessages.Add(new GameplayMessage(value, 0.75f, findPos(target) + offset, time, behaviour));
            }
            Globals.game_battlelog.AddLine(text);
            wait(30);
        }

        public void display_mp_damage(Game_Battler target) {
            display_mp_damage(target, null);
        }

        /// <summary>
        /// Mirrors display_hp_damage for MP, but dead targets and zero MP change show nothing at
        /// all.
        /// </summary>
        public void display_mp_damage(Game_Battler target, UsableItem obj) {
            string value, text;
            int time = 3;
            Vector2 offset = Vector2.Zero;
            MessageBehaviour behaviour = target is Game_Enemy ? MessageBehaviour.StayFrom : MessageBehaviour.StayParent;

            if (target.dead)
                return;

            if (target.mp_damage == 0) {
                return;
            }
            if (target.mp_damage > 0) {
                value = target.mp_damage.ToString();
                time = 3;
                text = string.Format(
                    Vocab.EnemyDamage, target.loc_name,
                    Vocab.mp_a, value);
            }
            else {
                value = (-target.mp_damage).ToString();
                Globals.Sound.play_recovery();
                // MP recovery uses time 2 and an offset of 24 pixels right, while MP damage keeps
                // time 3 and no offset.
                time = 2;
                behaviour = MessageBehaviour.StayFade;
                offset.X += 24;
                text = string.Format(
                    Vocab.EnemyRecovery, target.loc_name,
                    Vocab.mp_a, value);
            }
            if (target.critical)
                time += 5;

            if (target is Game_Enemy) {
                gpMessages.Add(new GameplayMessage(value, 0.75f, findPos(target) + Vector2.UnitX * 32 + offset, time, behaviour));
            }
            else {
                gpMessages.Add(new GameplayMessage(value, 0.75f, findPos(target) + offset, time, behaviour));
            }
            Globals.game_battlelog.AddLine(text);
            wait(30);
        }

        public void display_state_changes(Game_Battler target) {
            display_state_changes(target, null);
        }

        /// <summary>
        /// State messages appear only for hits on targets whose state flags are active, in the
        /// order added, removed, then remaining.
        /// </summary>
        public void display_state_changes(Game_Battler target, UsableItem obj) {
            if (target.missed || target.evaded) {
                return;
            }
            if (!target.states_active) {
                return;
            }
            display_added_states(target, obj);
            display_removed_states(target, obj);
            display_remained_states(target, obj);
        }

        public void display_added_states(Game_Battler target) {
            display_added_states(target, null);
        }

        public void display_added_states(Game_Battler target, UsableItem obj) {
            foreach (State state in target.added_states) {
                string text;
                if (target.isActor) {
                    text = string.Format(Vocab.StatusChange, target.loc_name, state.name);
                }
                else {
                    text = string.Format(Vocab.StatusChange, target.loc_name, state.name);
                }
                // State id 1 triggers the collapse and replaces the status text with the knockout
                // message.
                if (state.id == 1) {
                    target.perform_collapse();
                    text = string.Format(Vocab.Ko, target.loc_name);
                }
                Globals.game_battlelog.AddLine(text);

                wait(20);
            }
        }

        public void display_removed_states(Game_Battler target) {
            display_removed_states(target, null);
        }

        public void display_removed_states(Game_Battler target, UsableItem obj) {
            foreach (State state in target.removed_states) {
                // A removed state is logged only when its message4 is filled; the text itself
                // comes from Vocab.state_no_more.
                if (!String.IsNullOrEmpty(state.message4)) {
                    string text= string.Format(Vocab.state_no_more,target.loc_name, state.name);
                    Globals.game_battlelog.AddLine(text);

                    wait(20);
                }
            }
        }

        public void display_remained_states(Game_Battler target) {
            display_remained_states(target, null);
        }

        public void display_remained_states(Game_Battler target, UsableItem obj) {
            foreach (State state in target.remained_states) {
                // message3 only decides whether a remaining state is logged; the line written
                // comes from Vocab.state_has_still.
                if (!String.IsNullOrEmpty(state.message3)) {
                    string text = target.loc_name + state.message3;

                    text = string.Format(Vocab.state_has_still, target.loc_name, state.name);
                    Globals.game_battlelog.AddLine(text);

                    wait(20);
                }
            }
        }

        public void display_failure(Game_Battler target) {
            display_failure(target, null);
        }

        public void display_failure(Game_Battler target, UsableItem obj) {
            string text = string.Format(Vocab.ActionFailure, target.loc_name);
            Globals.game_battlelog.AddLine(text);
            wait(20);
        }

        /// <summary>
        /// Every floating message is drawn with the first loaded font.
        /// </summary>
        internal void DrawMessages() {
            foreach (var item in gpMessages) {
                item.Draw(Globals.Device, Globals.Fonts[0]);
            }
        }

        public bool hasMessages {
            get { return gpMessages.Count > 0; }
        }

        internal void display_targeting_message(Skill skill) {
            display_targeting_message((Globals.scene as Scene_Battle).active_battler, skill);
        }

        /// <summary>
        /// A null skill means a plain attack and only logs the attack line. If the battler's sprite
        /// already has a live balloon, the method returns before showing a new one or writing the
        /// log line.
        /// </summary>
        internal void display_targeting_message(Game_Battler battler, RPG.Skill skill) {
            String text;
            if (skill == null) {
                text = string.Format(Vocab.DoAttack, battler.loc_name);
                Globals.game_battlelog.AddLine(text);
                return;
            }
            if (gpMessages.Any(gpm => gpm.isBalloon && gpm.isAlive && gpm.parent == battler.sprite)) {
                return;
            }
            text = skill.message1;
            if (text.Length > 0) {
                // message1 may hold two variants split by '|': enemies show the second and actors
                // the first, so "Ha!|Grr" shows "Grr" over an enemy. A text without '|' is shown
                // as is; the balloon follows the scene's active battler.
                string[] texts = text.Split('|');
                Game_Battler active_battler = (Globals.scene as Scene_Battle).active_battler;

                if (texts.Length <=1) {
                    addMessage(new GameplayMessage(text, 0, 2f, Window_Base.rpgBrown, active_battler.sprite) { behaviour = MessageBehaviour.BalloonFollower });
                }
                else {
                    if (active_battler is Game_Enemy) {
                        addMessage(new GameplayMessage(texts[1], 0, 2f, Window_Base.rpgBrown, active_battler.sprite) { behaviour = MessageBehaviour.BalloonFollower });
                    }
                    else {
                        addMessage(new GameplayMessage(texts[0], 0, 2f, Window_Base.rpgBrown, active_battler.sprite) { behaviour = MessageBehaviour.BalloonFollower });
                    }
                }
            }
            // message2, when set, is appended directly to the battler's name; otherwise a generic
            // "<name> uses <skill>!" line is logged.
            if (skill.message2.Length != 0)
                Globals.game_battlelog.AddLine(battler.loc_name + skill.message2);
            else
                Globals.game_battlelog.AddLine(battler.loc_name + " uses " + skill.loc_name + "!");
        }
    }
}
