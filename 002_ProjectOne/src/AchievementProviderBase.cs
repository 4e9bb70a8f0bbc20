using System;
using System.Threading.Tasks;
using Common;
using RPG;

namespace ProjectOne
{
    public abstract class AchievementProviderBase
    {
        /// <summary>
        /// 0 means no sync is running; otherwise it holds the id currently being published.
        /// </summary>
        int _syncronizing_id = 0;
        public abstract bool Connected
        {
            get;
        }
        public abstract void Connect();
        public abstract void UserConnect();
        public abstract void UserDisconnect();
        public abstract bool CanDisconnect { get; }

        public enum AchievementProviderError { Success, NotReady }


        /// <summary>
        /// Signs out when connected and signing out is allowed; otherwise starts an explicit
        /// sign-in.
        /// </summary>
        public void loginLogout()
        {
            if (Connected && CanDisconnect)
            {
                UserDisconnect();
                return;
            }
            UserConnect();
        }


        /// <summary>
        /// Publish the number of steps you have OR unlocks the achievements
        /// In the case of a special achievement EX. YOu've found NOTHING
        /// </summary>
        public abstract void publish_steps(int achi_id, int steps, int max_steps);

        /// <summary>
        /// Can show the achievement functionality
        /// </summary>

        public abstract bool can_show_achievements { get; }
        public abstract void show_achievements();


        /// <summary>
        /// Integration in order to sync all achievements
        /// </summary>
        public int current_sync_id
        {
            get { return _syncronizing_id; }
        }
        public bool syncronizing
        {
            get { return _syncronizing_id != 0; }
        }

        /// <summary>
        /// Connect runs from the base constructor, before the derived constructor body. Overrides
        /// must not depend on state set there.
        /// </summary>
        public AchievementProviderBase()
        {
            Connect();
        }

        /// <summary>
        /// Walks the achievements from id 1 on a background task, one id per recursive call.
        /// </summary>
        public void syncronize()
        {
            _syncronizing_id = 1;
            var achi = Globals.game_achieves[1];
            if (achi == null) return;
            Task.Factory.StartNew(() => syncOne(achi)).HandleExceptions();
        }
        /// <summary>
        /// Publishes with override_checks, so the service receives the local count even when it is
        /// not higher. It waits 500 ms after each publish and 50 ms otherwise: 44 started
        /// achievements take about 22 s.
        /// </summary>
        void syncOne(AchievementData achi)
        {
            // id of syncronizing JUST started
            _syncronizing_id = achi.id;

            if (achi.steps > 0)
            {
                set_steps(achi.id, achi.steps, true);
                TaskSupport.Sleep(500);
            }
            else
                TaskSupport.Sleep(50);

            var achi_next = Globals.game_achieves[achi.id + 1];
            if (achi_next != null)
                syncOne(achi_next);
            else
                _syncronizing_id = 0;
        }

        // Internal/Domestic unlocking, generic C# and not dependent on MonoGame and Android

        public void check_achi(AchievementContext context)
        {
            switch (context)
            {
                case AchievementContext.SidequestStateChanged:
                    // Indexed by sidequest level - 1, so levels must be 1 to 3.
                    var sqs = new int[3];
                    foreach (var item in Globals.game_sidequests)
                    {
                        if (item.completed)
                            sqs[item.level - 1]++;
                    }
                    // Each level feeds three tiers with the same count, and set_steps clamps each
                    // one. For example, 6 completed level-1 sidequests gives 4, 6 and 6 for ids 13
                    // to 15.
                    if (sqs[0] > 0)
                    {
                        set_progress(13, sqs[0]);
                        set_progress(14, sqs[0]);
                        set_progress(15, sqs[0]);
                    }
                    if (sqs[1] > 0)
                    {
                        set_progress(16, sqs[1]);
                        set_progress(17, sqs[1]);
                        set_progress(18, sqs[1]);
                    }
                    if (sqs[2] > 0)
                    {
                        set_progress(19, sqs[2]);
                        set_progress(20, sqs[2]);
                        set_progress(21, sqs[2]);
                    }
                    break;
                case AchievementContext.SkillLearnt:
                    int maxskill = 0;
                    int skillnow = 0;
                    // Covers actors 1 to 4. A skill learnable by two of their classes is counted
                    // once for each class.
                    for (int i = 0; i < 4; i++)
                    {
                        var act = Globals.game_actors[i + 1];
                        var cls = Globals.data_classes[act._class_id - 1];
                        foreach (var lrng in cls.learnings)
                        {
                            maxskill++;
                            if (Globals.game_party.unlocks.skills[lrng.skill_id - 1] > 0)
                                skillnow++;
                        }
                    }
                    set_progress(41, skillnow);
                    set_progress(42, skillnow);
                    set_progress(43, skillnow);
                    set_progress(44, skillnow);
                    break;
                default:
                    break;
            }
        }


        public virtual void Resume()
        {
        }

        // Unlocks an achievement automatically, sets steps to 1 and publish
        public void unlock(int achi_id)
        {
            unlock(achi_id, false);
        }

        /// <summary>
        /// Sets steps to 1. This completes only achievements whose steps_max is 1; others just get
        /// one step of progress.
        /// </summary>
        public void unlock(int achi_id, bool override_checks)
        {
            set_steps(achi_id, 1, override_checks);
        }

        // Set the number of steps in the local achievements
        public virtual void set_progress(int achi_id, int steps)
        {
            set_steps(achi_id, steps, false);
        }

        /// <summary>
        /// Clamps to the achievement's maximum, for example steps 6 with max 4 stores 4. Id 0 is
        /// rejected before the lookup.
        /// </summary>
        public void set_steps(int achi_id, int steps, bool override_checks)
        {
            if (achi_id == 0)
            {
                MyDebug.WriteLine("----ERRORE achi_id=0");
                return;
            }

            // Controlla il max di steps nell'achievement
            var new_steps_max = Globals.game_achieves[achi_id].steps_max;
            steps = Math.Min(new_steps_max, steps);

            // If steps are less than the current set, means it's the not newly achieved
            var curr_steps = Globals.game_achieves[achi_id].steps;
            // Progress never goes backwards, and an equal value is not republished, unless
            // override_checks is set.
            if (override_checks || curr_steps < steps)
            {
                // Set steps for the local game achievements
                Globals.game_achieves.SetSteps(achi_id, steps);
                // Publish to the device
                publish_steps(achi_id, steps, new_steps_max);
            }
        }

        /// <summary>
        /// Delete current data of achievements
        /// </summary>
        public virtual void reset_achievements()
        {
            // Clears local steps only; the objects are shared with Game_Achievements, so the
            // change is visible there.
            foreach (var item in Globals.game_achieves.Values)
            {
                item.steps = 0;
            }
        }

        // Stub until proper implementation that handles google play API network
        internal virtual void set_presence(PresenceType presence)
        {
        }

        public virtual void Update()
        {
        }
    }
}
