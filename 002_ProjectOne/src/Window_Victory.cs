/*
 * Runs the post-battle results screen in four phases chosen by the public battle_state field: 1
 * drains experience into the party, 2 lets each actor spend level-up points on four stats, 3
 * drains gold and then grants drops and kill counts, and 4 animates star progress for sidequests.
 * Update and Draw both dispatch on battle_state, so the two always show the same phase. Setup must
 * run before phases 1 to 3, since it stores the reward arrays and lays out the experience bars.
 * Phase 3 fills the sidequest lists that phase 4 reads, so phase 4 depends on phase 3 having
 * finished. Each phase sets readyForNextMode to true when it completes and sets
 * blockingMessageWindowUpdate while its count-up animation is running; the looping experience
 * sound is shared by phases 1, 3 and 4 through play_exp_sound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
	class Window_Victory : Window_Selectable
	{
		/// <summary>
		/// The bar and star textures are loaded from Cache in the constructor; Dispose only clears
		/// these references.
		/// </summary>
		Texture2D expBarTex;
		Texture2D expBarFullTex;
		Texture2D levelBarTex;
		Texture2D levelBarFullTex;
		Texture2D starTex;

		/// <summary>
		/// Position in members of the actor being searched for or edited in phase 2. Update_LevelUp
		/// only moves it forward and nothing here resets it, so each member is visited at most once
		/// per window.
		/// </summary>
		private int current_levelup_actor;
		
		/// <summary>
		/// Party snapshot taken in Setup. The experience phase loops over it and the level-up phase
		/// indexes it with current_levelup_actor.
		/// </summary>
		private List<Game_Actor> members;
		private List<Game_Actor> existing_members;
		/// <summary>
		/// Actor currently spending level-up points. Null means Update_LevelUp must look for the
		/// next member who still has points.
		/// </summary>
		private Game_Actor actor = null;
		private bool gaining_exp = false;
		/// <summary>
		/// Recomputed on each frame in which an animation is not being started. It doubles the
		/// per-frame experience or gold chunk while ACCEPT is held, turbo is on or a benchmark is
		/// running.
		/// </summary>
		private bool doubleRate = false;
		/// <summary>
		/// Counts seconds on the assumption of 60 updates per second. Experience starts draining on
		/// its own after 3 seconds and the phase finishes on its own after 4 more seconds with
		/// nothing left to drain.
		/// </summary>
		private float exp_timer;
        private float golz_timer;
		/// <summary>
		/// Stat indexes (0 to 3) raised for the current actor, in the order they were raised, so
		/// BACK can undo them one at a time. It is replaced with an empty list whenever a new actor
		/// is selected.
		/// </summary>
		List<int> addedIndexes = new List<int>();
		/// <summary>
		/// Parallel to sidequest_real_state and sidequest_slow_state. Entry i in each of the three
		/// lists refers to the same quest, and all three are appended together in Update_Items.
		/// </summary>
		public List<Game_Sidequest> sidequests_to_show = new List<Game_Sidequest>();
		/// <summary>
		/// Progress currently drawn, from 0 to 50. Update_Sidequests moves it toward the real
		/// value, and Draw_Sidequests draws one star for every 10.
		/// </summary>
		List<int> sidequest_slow_state = new List<int>();
		/// <summary>
		/// Target progress, equal to the party's sidequest_state value (0 to 1) times 50,
		/// truncated. For example 0.5 becomes 25, which is two and a half stars.
		/// </summary>
		List<int> sidequest_real_state = new List<int>();
        /// <summary>
        /// Index of the last sidequest revealed. It starts at -1, so nothing is drawn until the
        /// first wait ends.
        /// </summary>
        private int current_sdq = -1;
        private bool current_sdq_finished = true;

        /// <summary>
        /// Frames between progress steps. Because current_frames counts down to below zero, a value
        /// of 4 means one step every 5 frames.
        /// </summary>
        private int frames_to_advance = 4;
        private int current_frames = 4;
        /// <summary>
        /// Frames to wait before the next action. It is 20 before each quest, 60 after a completed
        /// quest pays out and 10 after a partial one. Fast mode counts it down by 4 per frame.
        /// </summary>
        private int sdq_wait = 20;

        private float sdq_timer;
        private bool sdq_show_fast;

        /// <summary>
        /// The star sheet uses 22-pixel cells on a 24-pixel grid with a 1-pixel border. Columns 0
        /// to 8 are partial fills, column 9 is full and column 10 is the background cell, and the
        /// row is the quest level minus 1.
        /// </summary>
        private Rectangle starSource = new Rectangle(1, 1, 22, 22);
        private Rectangle starDest = new Rectangle(1, 1, 22, 22);

        /// <summary>
        /// Vertical scroll of the sidequest list in pixels. It only grows, once entries pass the
        /// bottom of the window.
        /// </summary>
        private int yoff = 0;
        /// <summary>
        /// Experience still to hand out, indexed by actor index. This is the caller's array and not
        /// a copy, so the countdown is visible to the caller.
        /// </summary>
        private int[] exp;
        /// <summary>
        /// Per-actor totals as they were at Setup. They fix the per-frame chunk size while exp
        /// counts down.
        /// </summary>
        private int[] startExp;
        private int[] koPercent;
        private int gold;
        private int startGold;
        private List<BaseItem> items;
        private Window_VictoryMessage victorymessage_window;
        private bool gaining_gold = false;
        
        /// <summary>
        /// The per-actor layout arrays hold four entries, so actor.index must lie between 0 and 3.
        /// </summary>
        private Rectangle[] expBarSource = new Rectangle[4];
        private Vector2[] expBarPos = new Vector2[4];
        private Vector2[] expBarBackPos = new Vector2[4];

        /// <summary>
        /// Source rectangles for the four stat bars in the level-up phase, rebuilt by updateRects
        /// whenever a stat changes or a new actor is selected.
        /// </summary>
        private Rectangle[] backRects;
        private Rectangle[] frontRects;

        private Color coverBarColor = new Color(255, 255, 255, 255);

        /// <summary>
        /// True while an experience, gold or level-up interaction is in progress. Each phase clears
        /// it once the player confirms the end.
        /// </summary>
        public bool blockingMessageWindowUpdate = false;
        public int battle_state = 0;
        public bool readyForNextMode = true;

        /// <summary>
        /// Frames left until the experience sound plays again while play_exp_sound is on.
        /// </summary>
        private int play_exp_timer = 0;
        private int play_exp_duration = 30;
        private bool _play_exp_sound = false;
        /// <summary>
        /// The setter resets the timer only when the sound turns from off to on. The next Update
        /// then decrements it to -1 and plays at once, and plays again every 30 frames after that;
        /// setting it on again while already on does not restart the cycle.
        /// </summary>
        private bool play_exp_sound
        {
            get
            {
                return _play_exp_sound;
            }
            set
            {
                if (_play_exp_sound == value) return;
                _play_exp_sound = value;
                if (_play_exp_sound)
                {
                    play_exp_timer = 0;
                }
            }
        }

		/// <summary>
		/// The window is initialized before the textures are loaded. The timers start at zero, so
		/// the automatic start delays count from the first Update of each phase.
		/// </summary>
		public Window_Victory (Window_VictoryMessage victorymessage_window)
		{
			this.victorymessage_window = victorymessage_window;
			initialize(0, 0);
			expBarTex = Cache.System("ExperienceBar");
			expBarFullTex = Cache.System("ExperienceBarFull");
			levelBarTex = Cache.System("LevelUpBar");
			levelBarFullTex = Cache.System("LevelUpFill");
			starTex = Cache.System("Stars");
			exp_timer = 0;
            golz_timer = 0;
		}

		/// <summary>
		/// Triggers the sidequest achievement check only when the screen listed at least one
		/// sidequest, then drops the texture references before the base cleanup.
		/// </summary>
		public override void Dispose()
		{
			if(sidequests_to_show.Count > 0)
				Globals.AchiProvider.check_achi(AchievementContext.SidequestStateChanged);
			expBarFullTex = null;
			expBarTex = null;
			levelBarFullTex = null;
			levelBarTex = null;
			starTex = null;
			base.Dispose();
		}
		
		/// <summary>
		/// The window is 544 pixels wide (32 times 17) and 240 high. It starts inactive with index
		/// -1, so no cursor is shown until the level-up phase sets index to 0.
		/// </summary>
		public void initialize(int x, int y)
		{
			base.initialize(new Rectangle(x, y, 32 * 17, 240));
			refresh();
			active = false;
			index = -1;
		}

		/// <summary>
		/// Keeps exp by reference and copies it into startExp. The counts can then fall to zero
		/// while the chunk size still depends on the original totals.
		/// </summary>
		internal void Setup(int[] exp, int[] koPercent, int gold, List<BaseItem> drop_items)
		{
			this.exp = exp;
			this.startExp = new int[exp.Length];
			for (int i = 0; i < exp.Length; i++)
                this.startExp[i] = exp[i];
			this.koPercent = koPercent;
			this.startGold = gold;
			this.gold = gold;
			this.items = drop_items;
			members = new List<Game_Actor>();
			foreach (Game_Actor actor in Globals.game_party.members())
            {
                members.Add(actor);
                int actor_index = actor.index;
                // Actors sit two per row. Indexes 0 and 1 use the first row and indexes 2 and 3
                // start 96 + WLH pixels lower, each offset by WLH/2.
                int offs_y = ((actor_index / 2) * (96 + WLH)) + (WLH / 2);
                expBarSource[actor_index] = new Rectangle(1, 0, 133, 8);
                // The fill width is the share of the current level already earned, times the
                // texture width, using integer division. For example, with level thresholds 100
                // and 200, 150 experience and a 134-pixel texture, the width is 50 * 134 / 100 =
                // 67.
                expBarSource[actor_index].Width = ((actor.exp - actor.exp_list[actor.level]) * expBarFullTex.Width) / (actor.exp_list[actor.level + 1] - actor.exp_list[actor.level]);
                // (index + 1) % 2 is 1 for even indexes, so the left column is shifted left by one
                // bar width plus 3 WLH from the shared right-column position. The bar's bottom
                // edge sits 92 pixels below the top of its row.
                expBarPos[actor_index] = new Vector2(rectangle.Width/2 - ((actor.index + 1) % 2) * (expBarFullTex.Width + WLH * 3) + WLH * 3/2 + 1, offs_y + 92 - expBarTex.Height);
                // The empty bar is drawn 2 pixels left and 1 pixel above the fill, so the fill
                // sits inside its frame.
                expBarBackPos[actor_index] = new Vector2(expBarPos[actor_index].X - 2, expBarPos[actor_index].Y - 1);
            }
			existing_members = new List<Game_Actor>();
			foreach (Game_Actor actor in Globals.game_party.members())
                existing_members.Add(actor);
		}

		public void refresh()
		{
			this.item_max = 4;
		}
		
		public override void update_cursor()
		{

		}

        /// <summary>
        /// The sound loop runs before the phase logic, so a phase that turns the sound on plays it
        /// on the next frame. Any battle_state outside 1 to 4 only updates the base window.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (play_exp_sound)
            {
                play_exp_timer--;
                if (play_exp_timer <= 0)
                {
                    play_exp_timer = play_exp_duration;
                    Globals.Sound.play_SE("Audio/BGS/exp", 90, 0);
                }
            }
            switch (battle_state)
            {
                case 1:
                    this.hideCursor = true;
                    this.Update_Exp();
                    break;
                case 2:
                    this.hideCursor = false;
                    this.Update_LevelUp();
                    break;
                case 3:
                    this.hideCursor = true;
                    this.Update_Items();
                    break;
                case 4:
                    this.hideCursor = true;
                    this.Update_Sidequests();
                    break;
            }
        }

        /// <summary>
        /// Gold starts draining after a confirm, turbo, a benchmark run or 2 seconds. While it
        /// drains the first branch is skipped, so holding ACCEPT can switch doubleRate on and off
        /// frame by frame.
        /// </summary>
        private void Update_Items()
        {
            golz_timer += 1f / 60f;
            if ((Globals.Input.click(Command.ACCEPT) || Globals.Input.turbo || ApplicationUtilities.isBenchmarkRunning || golz_timer > 2f) && !gaining_gold)
            {
                this.gaining_gold = true;
                this.play_exp_sound = true;
                this.blockingMessageWindowUpdate = true;
            }
            else if (Globals.Input.hold(Command.ACCEPT) || Globals.Input.turbo || ApplicationUtilities.isBenchmarkRunning)
            {
                this.doubleRate = true;
            }
            else
            {
                this.doubleRate = false;
            }

            if (this.gaining_gold)
            {
                if (this.gold > 0)
                {
                    // Each frame moves 1% of the starting gold plus 1, doubled when fast, and
                    // never more than what is left. For example, 250 starting gold moves 3 per
                    // frame, or 6 when fast, and a final remainder of 2 moves just 2.
                    int delta = Math.Min(this.gold, (this.startGold / 100 + 1) * ((this.doubleRate) ? 2 : 1));
                    Globals.game_party.gain_gold(delta);
                    this.gold -= delta;
                    this.golz_timer = 0f;
                }
                else
                {
                    // Once the gold is gone the sound stops and the window waits for a confirm.
                    // Only then are the drops, kill counts and sidequest changes applied, even
                    // when the battle gave no gold at all.
                    this.play_exp_sound = false;
                    if (Globals.Input.click(Command.ACCEPT) || Globals.Input.turbo || ApplicationUtilities.isBenchmarkRunning)
                    {
                        foreach (BaseItem item in items)
                        {
                            Globals.game_party.gain_item(item, 1);
                            Globals.game_party.stats.items_obtained++;
                        }
                        foreach (Member mb in Globals.game_troop.troop.members)
                        {
                            // Enemy ids are 1-based, hence the -1 when indexing the unlock and
                            // enemy data tables. Each defeated member counts once by name and once
                            // for each of its tags.
                            Globals.game_party.unlocks.enemies[mb.enemy_id - 1]++;
                            Globals.game_party.unlocks.add_kills(Globals.data_enemies[mb.enemy_id - 1].name);
                            foreach (string type in Globals.data_enemies[mb.enemy_id - 1].tags)
                                Globals.game_party.unlocks.add_kills(type);
                        }
                        // The sidequest state is refreshed before being compared with
                        // old_sidequest_state. A quest is queued when its progress rose, or when
                        // it is at 1 but not yet marked completed, and only if it is enabled.
                        Globals.game_party.update_sidequest_state();
                        for (int i = 0; i < Globals.game_party.sidequest_state.Count; i++)
                        {
                            if (Globals.game_party.sidequest_state[i] > Globals.game_party.old_sidequest_state[i] ||
                               (Globals.game_party.sidequest_state[i] == 1f && !Globals.game_sidequests[i].completed))
                            {
                                if (Globals.game_sidequests[i].isEnabled)
                                {
                                    sidequests_to_show.Add(Globals.game_sidequests[i]);
                                    sidequest_real_state.Add((int)(Globals.game_party.sidequest_state[i] * 50));
                                    sidequest_slow_state.Add(0);
                                }
                            }
                        }
                        // Setting readyForNextMode hands the sidequest list, now filled, on to
                        // phase 4.
                        this.readyForNextMode = true;
                        this.gaining_gold = false;
                        this.blockingMessageWindowUpdate = false;
                    }
                }
            }
        }

        /// <summary>
        /// With no actor selected, this skips members who have no points left. Because a finished
        /// actor's points are 0, the next search passes over it without current_levelup_actor
        /// having to be advanced explicitly.
        /// </summary>
        private void Update_LevelUp()
        {
            if (this.actor == null)
            {
                while (this.current_levelup_actor < Globals.game_party.actors.Count && members[this.current_levelup_actor].levelup_points <= 0)
                {
                    this.current_levelup_actor++;
                }
                if (this.current_levelup_actor < Globals.game_party.actors.Count && members[this.current_levelup_actor].levelup_points > 0)
                {
                    this.actor = members[this.current_levelup_actor];
                    updateRects();
                    addedIndexes = new List<int>();
                }
                else
                {
                    // No remaining member has points, so the level-up phase is complete.
                    this.readyForNextMode = true;
                }
            }
            else
            {
                if (this.actor.levelup_points > 0)
                {
                    // The message window shows a line chosen by actor_id - 1 for the actor being
                    // edited.
                    this.victorymessage_window.actor = this.actor;
                    this.victorymessage_window.text = Vocab.VictoryLevel[this.actor.actor_id - 1];
                    this.active = true;
                    if (this.index < 0)
                        this.index = 0;
                    // During a benchmark the cursor moves through the four stats one per frame,
                    // and the block below spends a point on each.
                    if (ApplicationUtilities.isBenchmarkRunning)
                        index = (index + 1) % 4;
                    if (Globals.Input.click(Command.ACCEPT) || ApplicationUtilities.isBenchmarkRunning)
                    {
                        int n = 0;
                        switch (this.index)
                        {
                            case 0: n = actor.atk; break;
                            case 1: n = actor.spi; break;
                            case 2: n = actor.def; break;
                            case 3: n = actor.agi; break;
                        }
                        // A stat at 78 or higher can only be raised when the actor's all_78 flag
                        // is set. Otherwise the buzzer sounds and no point is spent.
                        if (n >= 78 && !actor.all_78)
                        {
                            Globals.Sound.play_buzzer();
                            return;
                        }
                        switch (this.index)
                        {
                            case 0: actor.atk += 1; break;
                            case 1: actor.spi += 1; break;
                            case 2: actor.def += 1; break;
                            case 3: actor.agi += 1; break;
                        }
                        updateRects();
                        this.addedIndexes.Add(index);
                        // HP and MP are raised to at least the cached maxima after the stat change
                        // and are never lowered.
                        actor.hp = Math.Max(actor.hp, actor.cached_maxhp);
                        actor.mp = Math.Max(actor.mp, actor.cached_maxmp);
                        actor.levelup_points--;
                        Globals.Sound.play_decision();
                    }
                    else if (Globals.Input.click(Command.BACK))
                    {
                        // BACK takes back the last recorded raise and refunds its point. With
                        // nothing recorded it only plays the buzzer.
                        if (this.addedIndexes.Count > 0)
                        {
                            int n = this.addedIndexes.pop();
                            switch (n)
                            {
                                case 0: this.actor.atk -= 1; break;
                                case 1: this.actor.spi -= 1; break;
                                case 2: this.actor.def -= 1; break;
                                case 3: this.actor.agi -= 1; break;
                            }
                            updateRects();
                            this.actor.levelup_points++;
                            Globals.Sound.play_decision();
                        }
                        else
                        {
                            Globals.Sound.play_buzzer();
                        }
                    }
                }
                else
                {
                    // All points are spent. The cursor is hidden until the player confirms, which
                    // clears actor so the next frame searches on, or presses BACK, which reopens
                    // editing.
                    this.active = false;
                    if (Globals.Input.click(Command.ACCEPT) || ApplicationUtilities.isBenchmarkRunning)
                    {
                        this.actor = null;
                        this.blockingMessageWindowUpdate = false;
                    }
                    else if (Globals.Input.click(Command.BACK))
                    {
                        if (this.addedIndexes.Count > 0)
                        {
                            int n = this.addedIndexes.pop();
                            switch (n)
                            {
                                case 0: this.actor.atk -= 1; break;
                                case 1: this.actor.spi -= 1; break;
                                case 2: this.actor.def -= 1; break;
                                case 3: this.actor.agi -= 1; break;
                            }
                            updateRects();
                            this.actor.levelup_points++;
                            Globals.Sound.play_decision();
                            this.active = true;
                        }
                        else
                        {
                            Globals.Sound.play_buzzer();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When any stat is above 54, both bars switch to their long layout: the back bar uses the
        /// lower half of its texture, and the fill uses rows 4 to 7 of its eight rows instead of
        /// rows 0 to 3. In both layouts, row i of the fill texture belongs to stat i.
        /// </summary>
        private void updateRects()
        {
            int[] stats = new int[] { actor.atk, actor.spi, actor.def, actor.agi };
            bool longs = stats.Max() > 54;
            backRects = new Rectangle[4];
            frontRects = new Rectangle[4];
            for (int i = 0; i < 4; i++)
            {
                int ye = longs ? levelBarTex.Height / 2 : 0;
                backRects[i] = new Rectangle(0, ye, calcBarBackWidth(stats[i], longs), levelBarTex.Height / 2);
                ye = longs ? (levelBarFullTex.Height / 8) * 4 : 0;
                frontRects[i] = new Rectangle(0, i * levelBarFullTex.Height / 8 + ye, calcBarWidth(stats[i], longs), levelBarFullTex.Height / 8);
            }
        }

        /// <summary>
        /// Experience drains on the same pattern as gold: a confirm, turbo, a benchmark or 3 idle
        /// seconds starts it, and each frame every member takes 1% of its starting total plus 1,
        /// doubled when fast. For example, 1234 experience moves 13 per frame, or 26 when fast.
        /// </summary>
        private void Update_Exp()
        {
            this.exp_timer += 1f / 60f;
            if ((Globals.Input.click(Command.ACCEPT) || Globals.Input.turbo || ApplicationUtilities.isBenchmarkRunning || exp_timer > 3) && !gaining_exp)
            {
                this.gaining_exp = true;
                this.play_exp_sound = true;
                this.blockingMessageWindowUpdate = true;
            }
            else if (Globals.Input.hold(Command.ACCEPT) || Globals.Input.turbo || ApplicationUtilities.isBenchmarkRunning)
            {
                this.doubleRate = true;
            }
            else
            {
                this.doubleRate = false;
            }

            if (this.gaining_exp)
            {
                short gained = 0;
                foreach (Game_Actor a in this.members)
                {
                    if (this.exp[a.index] > 0)
                    {
                        int delta = Math.Min(this.exp[a.index], (this.startExp[a.index] / 100 + 1) * ((this.doubleRate) ? 2 : 1));
                        this.exp[a.index] -= delta;
                        a.gain_exp(delta, false);
                        // The timer restarts on every frame in which anyone still gains, so the
                        // 4-second automatic finish counts from the last transfer.
                        this.exp_timer = 0f;
                    }
                    else
                    {
                        gained++;
                    }
                }

                // The phase ends only when every actor has nothing left to gain, compared against
                // the party's actor count.
                if (gained == Globals.game_party.actors.Count)
                {
                    this.play_exp_sound = false;
                    if (Globals.Input.click(Command.ACCEPT) || Globals.Input.turbo || ApplicationUtilities.isBenchmarkRunning || exp_timer > 4)
                    {
                        this.readyForNextMode = true;
                        this.gaining_exp = false;
                        this.blockingMessageWindowUpdate = false;
                        Globals.game_message.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Fast mode latches on at the first confirm, turbo or benchmark frame and stays on for the
        /// rest of the phase.
        /// </summary>
        private void Update_Sidequests()
        {
            this.sdq_show_fast = this.sdq_show_fast || Globals.Input.click(Command.ACCEPT) || Globals.Input.turbo || ApplicationUtilities.isBenchmarkRunning;
            this.sdq_timer += 1f / 60f;
            // Scrolls by 6 pixels per frame, or 12 when fast, while the newest entry's lower edge
            // (60 pixels per entry) is below the window height.
            if ((current_sdq + 1) * 60 - yoff > this.rectangle.Height)
            {
                yoff += this.sdq_show_fast ? 12 : 6;
            }
            if (sdq_wait > 0)
            {
                sdq_wait -= this.sdq_show_fast ? 4 : 1;
            }
            else
            {
                if (current_sdq_finished)
                {
                    // Also true at the start when no sidequests are queued, since current_sdq is
                    // -1, so the phase goes straight to waiting for a confirm.
                    if (current_sdq >= sidequests_to_show.Count - 1)
                    {
                        this.play_exp_sound = false;
                        if (Globals.Input.click(Command.ACCEPT) || Globals.Input.turbo || ApplicationUtilities.isBenchmarkRunning)
                        {
                            this.readyForNextMode = true;
                            this.blockingMessageWindowUpdate = false;
                            Globals.game_message.Clear();
                            Globals.game_party.update_sidequest_state();
                        }
                    }
                    else
                    {
                        current_sdq++;
                        Globals.Sound.play_SE("Audio/SE/Earth6", 90, 0);
                        current_sdq_finished = false;
                        sdq_wait = 20;
                    }
                }
                else
                {
                    current_frames--;
                    // The countdown reaches -1 after frames_to_advance + 1 frames, or on the very
                    // next frame when fast, because fast mode resets it to 0.
                    if (current_frames < 0)
                    {
                        if (sidequest_real_state[current_sdq] > sidequest_slow_state[current_sdq])
                        {
                            if (sidequest_slow_state[current_sdq] == 0)
                            {
                                this.play_exp_sound = true;
                            }
                            // Progress grows by 1 per step, or 4 when fast, and is clamped to the
                            // target. For example, a target of 25 takes 25 steps at 5 frames each
                            // (125 frames) normally, or 7 steps when fast.
                            sidequest_slow_state[current_sdq] = Math.Min(sidequest_real_state[current_sdq], sidequest_slow_state[current_sdq] + (this.sdq_show_fast ? 4 : 1));
                        }
                        else
                        {
                            // A target of 50 means five full stars: the reward sound plays,
                            // rewards are granted and the quest level is recorded, followed by a
                            // longer pause. A target of 0 skips straight here without starting the
                            // sound.
                            if (sidequest_real_state[current_sdq] >= 50)
                            {
                                Globals.Sound.play_SE("Audio/SE/Reward", 90, 100);
                                Globals.game_party.gain_rewards(sidequests_to_show[current_sdq].rewards);
                                Globals.game_party.unlocks.complete_quest_level(sidequests_to_show[current_sdq]);
                                sdq_wait = 60;
                            }
                            else
                                sdq_wait = 10;
                            current_sdq_finished = true;
                            this.play_exp_sound = false;
                        }
                        current_frames = sdq_show_fast ? 0 : frames_to_advance;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the base window, then the content for the same phase that Update runs.
        /// </summary>
        public override void Draw()
        {
            base.Draw();
            switch (battle_state)
            {
                case 1:
                    Draw_Exp();
                    break;
                case 2:
                    Draw_LevelUp();
                    break;
                case 3:
                    Draw_Items();
                    break;
                case 4:
                    Draw_Sidequests();
                    break;
            }
        }

        private void Draw_Exp()
        {
            Vector2 my_pos = new Vector2(rectangle.X, rectangle.Y);
            foreach (Game_Actor a in this.members)
            {
                int actor_index = a.index;
                // Odd indexes move right by 13 * 32 + WLH/2 pixels, and their faces are drawn
                // mirrored with their text right-aligned.
                int offs_x = ((actor_index % 2) * (13 * 32 + (WLH/2))) + (WLH / 2);
                int offs_y = ((actor_index / 2) * (96 + WLH)) + (WLH / 2);
                draw_actor_face(a.actor, offs_x, offs_y, 96 - 4, actor_index % 2 == 1);
                int align = actor_index % 2 > 0 ? 2 : 0;
                // The fill width is recomputed each frame from live experience, so it grows as
                // gain_exp adds experience and starts again from the new level's threshold after a
                // level-up.
                expBarSource[actor_index].Width = ((a.exp - a.exp_list[a.level]) * expBarFullTex.Width) / (a.exp_list[a.level+1] - a.exp_list[a.level]);
                Globals.SpriteBatch.Draw(expBarTex, this.expBarBackPos[actor_index] + my_pos, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.8f);
                Globals.SpriteBatch.Draw(expBarFullTex, this.expBarPos[actor_index] + my_pos, expBarSource[actor_index], Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.85f);
                // Three text lines are stacked above the back bar: the remaining experience at 3
                // WLH (only while some is left), the next-level line at 2 WLH and the KO line at 1
                // WLH (only when koPercent is below 100, showing 100 minus it).
                draw_text_now((int)this.expBarBackPos[actor_index].X, (int)this.expBarBackPos[actor_index].Y - 2 * WLH, expBarTex.Width, 24, string.Format(Vocab.victory_next, a.level + 1), align);
                if (this.exp[actor_index] > 0)
                {
                    draw_text_now((int)this.expBarBackPos[actor_index].X, (int)this.expBarBackPos[actor_index].Y - 3 * WLH, expBarTex.Width, 24, string.Format(Vocab.victory_exp, this.exp[actor_index]), align);
                }
                if (this.koPercent[a.index] < 100)
                {
                    draw_text_now((int)this.expBarBackPos[actor_index].X, (int)this.expBarBackPos[actor_index].Y - 1 * WLH, expBarTex.Width, 24, string.Format(Vocab.victory_ko, 100 - this.koPercent[actor_index]), align);
                }
            }
        }

        /// <summary>
        /// The "found" amount counts down while the amount owned counts up, because Update_Items
        /// moves gold between them each frame.
        /// </summary>
        private void Draw_Items()
        {
            draw_text_now(WLH, WLH, 16 * 31, 24, string.Format(Vocab.some_gold_found, this.gold, Vocab.gold), 1);
            draw_text_now(WLH, 2 * WLH, 16 * 31, 24, string.Format(Vocab.gold_owned, Globals.game_party.gold, Vocab.gold), 1);
            int y = 3 * WLH + 12;
            int x = (2 * WLH);
            // Centers the item columns: up to 3 items start 165 pixels in, 4 to 6 items start 83
            // pixels in, and 7 or more start 5 pixels in.
            int off_x = 5 + ((this.items.Count > 3) ? ((this.items.Count > 6) ? 0 : 78) : (16 * 5 + 16 * 5));
            if (this.items.Count == 0)
            {
                draw_text_now(WLH, y, 16 * 31, 24, Vocab.no_item_found, 1);
            }
            else
            {
                draw_text_now(WLH, y, 16 * 31, 24, Vocab.some_item_found, 1);
                y += WLH;
                int i = 0;
                foreach (BaseItem item in this.items)
                {
                    // Items fill columns of three, each 164 pixels wide, with rows 36 pixels apart
                    // starting at y = 120.
                    x = (i / 3) * 164 + off_x;
                    y = (i % 3) * 36 + 120;
                    draw_item_name(item, x, y, true, 1);
                    i++;
                }
            }
        }

        private void Draw_LevelUp()
        {
            base.Draw();
            if (this.actor != null)
            {
                fontColor = normal_color;
                draw_text_now(12 + WLH / 2, WLH / 2, 108, WLH, actor.loc_name, 0);
                draw_parameters(WLH, WLH / 2);
            }
        }

        /// <summary>
        /// Only revealed entries (0 to current_sdq) are drawn. The gap between entries drops from
        /// 24 to 12 once a fourth entry appears, and every entry is shifted up by yoff.
        /// </summary>
        private void Draw_Sidequests()
        {
            draw_text_now(WLH / 2, WLH / 2, rectangle.Width - WLH, 24, Vocab.op_side_quests, 1);
            int spacing = 24;
            if (current_sdq >= 3)
                spacing = 12;
            for (int i = 0; i <= current_sdq; i++)
            {
                int x = WLH / 2;
                int y = i * (36 + spacing) - yoff + spacing + 24;
                draw_text_now(x, y, rectangle.Width - WLH, 24, sidequests_to_show[i].description_loc, 1);
                // Five star slots with a 28-pixel pitch are centered in the window.
                x = (rectangle.Width - 5 * 28) / 2;
                starDest.Y = rectangle.Y + contents_y + y + 24 + 1;
                starSource.X = 1 + 10 * 24;
                starSource.Y = (sidequests_to_show[i].level - 1) * 24 + 1;
                // A completed quest shows its rewards in place of stars.
                if (sidequest_slow_state[i] == 50)
                {
                    starSource.X = 1 + 9 * 24;
                    draw_rewards(sidequests_to_show[i].rewards, rectangle.X + contents_x, y + rectangle.Y + contents_y + 24, rectangle.Width);
                }
                else
                {
                    // Background cells are drawn at depth 0.9 and filled cells at 0.95 on top of
                    // them.
                    int j = 0;
                    for (; j < 5; j++)
                    {
                        starDest.X = rectangle.X + contents_x + j * 28 + x + 1;
                        Globals.SpriteBatch.Draw(starTex, starDest, starSource, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.9f);
                    }
                    starSource.X = 1 + 9 * 24;
                    int full_stars = sidequest_slow_state[i] / 10;
                    for (j = 0; j < full_stars; j++)
                    {
                        starDest.X = rectangle.X + contents_x + j * 28 + x + 1;
                        Globals.SpriteBatch.Draw(starTex, starDest, starSource, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.95f);
                    }
                    // The remainder picks a partial-fill column for the next slot. For example,
                    // progress 37 draws three full cells and then column 6 in the fourth slot.
                    int last_star = sidequest_slow_state[i] % 10;
                    if(last_star > 0)
                    {
                        starDest.X = rectangle.X + contents_x + j * 28 + x + 1;
                        starSource.X = 1 + (last_star - 1) * 24;
                        Globals.SpriteBatch.Draw(starTex, starDest, starSource, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.95f);
                    }
                }
            }
        }

        /// <summary>
        /// Makes two passes over the rewards: the first measures each "+n" label plus 28 pixels for
        /// the icon and gap, the second draws them centered in the given width. The draw pass
        /// advances by the text width plus 2, then 26, so both passes agree on 28.
        /// </summary>
        private int draw_rewards(List<Sidequest_Reward> list, int x, int y, int width)
        {
            int total_width = 0;
            int j = 0;
            foreach (Sidequest_Reward item in list)
            {
                Sidequest_Reward reward = item;
                string loc_count = ((j == 0) ? "" : " ") + ((reward.count > 0) ? " +" : " ") + reward.count.ToString() + " ";
                total_width += (int)Globals.Fonts[0].MeasureString(loc_count).X + 28;
                j++;
            }
            x += (width - total_width) / 2;
            j = 0;
            foreach (Sidequest_Reward item2 in list)
            {
                Sidequest_Reward reward = item2;
                string loc_count = ((j == 0) ? "" : " ") + ((reward.count > 0) ? " +" : " ") + reward.count.ToString() + " ";
                // x and y arrive in screen coordinates, so the window origin is subtracted before
                // they are passed to the text and icon helpers.
                draw_text_now(x - rectangle.X, y - rectangle.Y, 64, WLH, loc_count);
                x += (int)Globals.Fonts[0].MeasureString(loc_count).X + 2;
                draw_icon(reward.icon_id, x - rectangle.X, y - rectangle.Y);
                x += 26;
                j++;
            }
            return total_width;
        }

        /// <summary>
        /// Draws HP, MP, CP and state on four lines, starting one line below y.
        /// </summary>
        public void draw_basic_info(int x, int y)
        {
            draw_actor_hp(this.actor, x, y + WLH);
            draw_actor_mp(this.actor, x, y + WLH * 2);
            draw_actor_cp(this.actor, x, y + WLH * 3);
            draw_actor_state(this.actor, x, y + WLH * 4);
        }

        /// <summary>
        /// Draws four rows, one per stat, 48 pixels apart. Each row holds the base stat (0 to 3),
        /// two related parameters (4 to 11), the back bar and the fill bar.
        /// </summary>
        public void draw_parameters(int x, int y)
        {
            int off = 16;
            int off_x = 320 - off / 2;
            int mid_off = off*3/4;
            int spacing = 3 * off;
            if (this.actor.levelup_points > 0)
            {
                draw_text_now(x + 128, y, 128, WLH, Vocab.levelup_points, 0);
                fontColor = (this.actor.levelup_points > 0) ? power_up_color : normal_color;
                draw_text_now(x + 128 + 18, y, 128, WLH, this.actor.levelup_points.ToString(), 2);
            }
            draw_actor_parameter(this.actor, rectangle.Width - 188, y, 12, (int)this.actor.CP_CALC_DELTA_PLUS1(index), Window.normalFontColor);
            // A width of 0 hides the cursor once the actor has no points left and the window is
            // inactive.
            this.cursor_Width = this.active ? 96 + WLH : 0;
            this.cursor_Height = WLH;
            int cursor_m = 0;
            y += spacing - 8;
            // The cursor and its highlight flag follow whichever row matches index, and each row
            // repeats the same pattern with its own parameter numbers and bar rectangles.
            if (this.index == 0 && this.active)
            {
                this.cursor_X = x - 4;
                this.cursor_Y = y - mid_off;
                cursor_m = 1;
            }
            this.draw_actor_parameter(this.actor, x, y - mid_off, 0, cursor_m, statColor[0]);
            this.draw_actor_parameter(this.actor, x + off_x - 128, y - mid_off, 4, cursor_m, statColor[0]);
            this.draw_actor_parameter(this.actor, x + off_x + 64, y - mid_off, 5, cursor_m, statColor[0]);
            Globals.SpriteBatch.Draw(levelBarTex, new Vector2(x + rectangle.X, y + rectangle.Y + 12), backRects[0], this.coverBarColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0.8f);
            Globals.SpriteBatch.Draw(this.levelBarFullTex, new Vector2(x + rectangle.X + 1, y + rectangle.Y + 13), frontRects[0], Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.85f);
            y += spacing;
            cursor_m = 0;
            if (this.index == 1 && this.active)
            {
                this.cursor_X = x - 4;
                this.cursor_Y = y - mid_off;
                cursor_m = 1;
            }
            this.draw_actor_parameter(this.actor, x, y - mid_off, 1, cursor_m, statColor[1]);
            this.draw_actor_parameter(this.actor, x + off_x - 128, y - mid_off, 6, cursor_m, statColor[1]);
            this.draw_actor_parameter(this.actor, x + off_x + 64, y - mid_off, 7, cursor_m, statColor[1]);
            Globals.SpriteBatch.Draw(levelBarTex, new Vector2(x + rectangle.X, y + rectangle.Y + 12), backRects[1], this.coverBarColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0.8f);
            Globals.SpriteBatch.Draw(this.levelBarFullTex, new Vector2(x + rectangle.X + 1, y + rectangle.Y + 13), frontRects[1], Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.85f);
            y += spacing;
            cursor_m = 0;
            if (this.index == 2 && this.active)
            {
                this.cursor_X = x - 4;
                this.cursor_Y = y - mid_off;
                cursor_m = 1;
            }
            this.draw_actor_parameter(this.actor, x, y - mid_off, 2, cursor_m, statColor[2]);
            this.draw_actor_parameter(this.actor, x + off_x - 128, y - mid_off, 8, cursor_m, statColor[2]);
            this.draw_actor_parameter(this.actor, x + off_x + 64, y - mid_off, 9, cursor_m, statColor[2]);
            Globals.SpriteBatch.Draw(levelBarTex, new Vector2(x + rectangle.X, y + rectangle.Y + 12), backRects[2], this.coverBarColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0.8f);
            Globals.SpriteBatch.Draw(this.levelBarFullTex, new Vector2(x + rectangle.X + 1, y + rectangle.Y + 13), frontRects[2], Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.85f);
            y += spacing;
            cursor_m = 0;
            if (this.index == 3 && this.active)
            {
                this.cursor_X = x - 4;
                this.cursor_Y = y - mid_off;
                cursor_m = 1;
            }
            this.draw_actor_parameter(this.actor, x, y - mid_off, 3, cursor_m, statColor[3]);
            this.draw_actor_parameter(this.actor, x + off_x - 128, y - mid_off, 10, cursor_m, statColor[3]);
            this.draw_actor_parameter(this.actor, x + off_x + 64, y - mid_off, 11, cursor_m, statColor[3]);
            Globals.SpriteBatch.Draw(levelBarTex, new Vector2(x + rectangle.X, y + rectangle.Y + 12), backRects[3], this.coverBarColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0.8f);
            Globals.SpriteBatch.Draw(this.levelBarFullTex, new Vector2(x + rectangle.X + 1, y + rectangle.Y + 13), frontRects[3], Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.85f);
        }

        /// <summary>
        /// Measures the bar for the value reached after one more point, found by converting to
        /// points, adding one and converting back. The long layout uses (value - 10) * 6 + 3 *
        /// points + 17, and the short layout uses value * 8 + 2 * points. Either way the result is
        /// capped at the texture width.
        /// </summary>
        private int calcBarBackWidth(int stat, bool longs)
        {
            int nextStat = Game_Actor.pp_to_char(Game_Actor.char_to_pp(stat) + 1);
            int full = 0;
            if (longs)
            {
                full += (nextStat - 10) * 6;
                full += Game_Actor.char_to_pp(nextStat) * 3 + 32 / 2 + 1;
            }
            else
            {
                full += nextStat * 8;
                full += Game_Actor.char_to_pp(nextStat) * 2;
            }
            return Math.Min(full, levelBarTex.Width);
        }

        /// <summary>
        /// Uses the same formula as calcBarBackWidth, but for the current stat value, so the fill
        /// stops short of the back bar by one step.
        /// </summary>
        private int calcBarWidth(int stat, bool longs)
        {
            int full = 0;
            if (longs)
            {
                full += (stat - 10) * 6;
                full += Game_Actor.char_to_pp(stat) * 3 + 32 / 2 + 1;
            }
            else
            {
                full += stat * 8;
                full += Game_Actor.char_to_pp(stat) * 2;
            }
            return Math.Min(full, levelBarFullTex.Width);
        }

        /// <summary>
        /// Labels are drawn left-aligned in the system color and values right-aligned in the normal
        /// color, inside the same 180-pixel boxes.
        /// </summary>
        public void draw_exp_info(int x, int y)
        {
            string actor_exp_s = this.actor.exp_s;
            string actor_next_rest_exp_s = this.actor.next_rest_exp_s;
            string s = this.actor.level.ToString();
            string s2 = string.Format(Vocab.ExpNext, Vocab.level);
            x += WLH / 2;
            y += WLH / 2;
            fontColor = system_color;
            draw_text_now(x, y + 0, 180, WLH, Vocab.level, 0);
            draw_text_now(x, y + WLH, 180, WLH, Vocab.ExpTotal, 0);
            draw_text_now(x, y + WLH * 2, 180, WLH, s2, 0);
            fontColor = normal_color;
            draw_text_now(x, y + 0, 180, WLH, s, 2);
            draw_text_now(x, y + WLH, 180, WLH, actor_exp_s, 2);
            draw_text_now(x, y + WLH * 2, 180, WLH, actor_next_rest_exp_s, 2);
        }

	}
}
