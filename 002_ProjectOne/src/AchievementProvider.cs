/*
 * Connects local achievements to Google Play Games on Android. Sign-in and sign-out go through the
 * game's BaseGameActivity, and each publish or display call first checks the sign-in state, then
 * gets an achievements client for the last signed-in account. Local ids are mapped to Play Games
 * ids through a static table. Progress is sent as a step count for multi-step achievements or as
 * an unlock for single-step ones. Failures while publishing or showing are ignored, so they never
 * interrupt play.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Games;
using Android.Gms.Games.Achievement;
using Android.Gms.Tasks;
using BaseGameUtils;
using Common;
using Microsoft.Xna.Framework;
using Android.Gms.Common;
using Object = Java.Lang.Object;


namespace ProjectOne
{
    public class AchievementProvider : AchievementProviderBase
    {
        public enum AchievementProviderError { Success, NotReady }


        /// <summary>
        /// Request code passed with the achievements screen intent to StartActivityForResult, so
        /// its result can be told apart from other activity results.
        /// </summary>
        const int REQUEST_ACHIEVEMENTS = 0x9004;

        /// <summary>
        /// Keys are the local achievement ids 1 to 44 used by Game_Achievements. A missing key
        /// throws KeyNotFoundException, which publish_steps catches and ignores.
        /// </summary>
        public static Dictionary<int, string> GoogleAchievementsId = new Dictionary<int, string>()
        {
            {1, "YOUR_ACHIEVEMENT_ID_1"},
            {2, "YOUR_ACHIEVEMENT_ID_2"},
            {3, "YOUR_ACHIEVEMENT_ID_3"},
            {4, "YOUR_ACHIEVEMENT_ID_4"},
            {5, "YOUR_ACHIEVEMENT_ID_5"},
            {6, "YOUR_ACHIEVEMENT_ID_6"},
            {7, "YOUR_ACHIEVEMENT_ID_7"},
            {8, "YOUR_ACHIEVEMENT_ID_8"},
            {9, "YOUR_ACHIEVEMENT_ID_9"},
            {10, "YOUR_ACHIEVEMENT_ID_10"},
            {11, "YOUR_ACHIEVEMENT_ID_11"},
            
            {12, "YOUR_ACHIEVEMENT_ID_12"},
            {13, "YOUR_ACHIEVEMENT_ID_13"},
            {14, "YOUR_ACHIEVEMENT_ID_14"},
            {15, "YOUR_ACHIEVEMENT_ID_15"},
            {16, "YOUR_ACHIEVEMENT_ID_16"},
            {17, "YOUR_ACHIEVEMENT_ID_17"},
            {18, "YOUR_ACHIEVEMENT_ID_18"},
            {19, "YOUR_ACHIEVEMENT_ID_19"},
            {20, "YOUR_ACHIEVEMENT_ID_20"},
            {21, "YOUR_ACHIEVEMENT_ID_21"},
            {22, "YOUR_ACHIEVEMENT_ID_22"},
            {23, "YOUR_ACHIEVEMENT_ID_23"},
            {24, "YOUR_ACHIEVEMENT_ID_24"},

            {25, "YOUR_ACHIEVEMENT_ID_25"},
            {26, "YOUR_ACHIEVEMENT_ID_26"},
            {27, "YOUR_ACHIEVEMENT_ID_27"},
            {28, "YOUR_ACHIEVEMENT_ID_28"},
            {29, "YOUR_ACHIEVEMENT_ID_29"},
            {30, "YOUR_ACHIEVEMENT_ID_30"},
            {31, "YOUR_ACHIEVEMENT_ID_31"},
            {32, "YOUR_ACHIEVEMENT_ID_32"},
            {33, "YOUR_ACHIEVEMENT_ID_33"},
            {34, "YOUR_ACHIEVEMENT_ID_34"},
            {35, "YOUR_ACHIEVEMENT_ID_35"},
            {36, "YOUR_ACHIEVEMENT_ID_36"},
            {37, "YOUR_ACHIEVEMENT_ID_37"},
            {38, "YOUR_ACHIEVEMENT_ID_38"},
            {39, "YOUR_ACHIEVEMENT_ID_39"},

            {40, "YOUR_ACHIEVEMENT_ID_40"},
            {41, "YOUR_ACHIEVEMENT_ID_41"},
            {42, "YOUR_ACHIEVEMENT_ID_42"},
            {43, "YOUR_ACHIEVEMENT_ID_43"},
            {44, "YOUR_ACHIEVEMENT_ID_44"},
        };

        /// <summary>
        /// The game argument is not kept. The base constructor has already called Connect, so
        /// creating the provider starts a silent sign-in.
        /// </summary>
        public AchievementProvider(Game1 game)
        {

        }

        public override bool can_show_achievements
        {
            get { return true; }
        }

        /// <summary>
        /// Attempts sign-in without showing any UI.
        /// </summary>
        public override void Connect()
        {
            (Game1.Activity as BaseGameActivity).SignInSilently();
        }

        public override void UserConnect()
        {
            (Game1.Activity as BaseGameActivity).StartExplicitSignInIntent();
        }

        public override void UserDisconnect() {
            (Game1.Activity as BaseGameActivity).StartExplicitSignOut();
        }
        public override bool CanDisconnect => true;

        /// <summary>
        /// Gives null when no account has signed in. The callers here check apiIsReady before using
        /// it.
        /// </summary>
        public IAchievementsClient AchiClient
        {
            get
            {
                GoogleSignInAccount acct = GoogleSignIn.GetLastSignedInAccount(Game1.Activity);

                if (acct == null)
                {
                    return null;
                }

                return GamesClass.GetAchievementsClient(Game1.Activity, acct);
            }
        }

        /// <summary>
        /// Example: achievement 14 with max_steps 8 and steps 3 calls SetSteps with 3, while
        /// achievement 1 with max_steps 1 calls Unlock. Zero or negative steps return before any
        /// call is made. set_steps in the base class has already stored the local value, so a
        /// failure here loses only the remote update.
        /// </summary>
        public override void publish_steps(int achi_id, int steps, int max_steps)
        {
            if (steps <= 0) return;
            try
            {
                if (!apiIsReady) return;        // Not ready
                if (max_steps > 1)
                    AchiClient.SetSteps(GoogleAchievementsId[achi_id], steps);
                else
                   AchiClient.Unlock(GoogleAchievementsId[achi_id]);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the sign-in flag kept by the activity.
        /// </summary>
        public bool apiIsReady
        {
            get
            {
                if (!(Game1.Activity as BaseGameActivity).IsGPGSignedIn()) return false;
                return true;
            }
        }

        /// <summary>
        /// The base method clears only local step counts and leaves Play Games progress as it is.
        /// For that reason the player is told where to reset the online achievements.
        /// </summary>
        public override void reset_achievements()
        {
            base.reset_achievements();
            Messages_Manager.ShowMessage("You can reset all achievements for this game from the google play games specific game options.");
        }

        /// <summary>
        /// Polls every 100 ms until the intent task completes, blocking the calling thread
        /// meanwhile, and then opens the achievements screen. If the task failed, reading Result
        /// throws and the empty catch drops it.
        /// </summary>
        public override void show_achievements()
        {
            if (!apiIsReady) return;
            Task achievementsIntent = AchiClient.GetAchievementsIntent();
            while (!achievementsIntent.IsComplete)
                System.Threading.Tasks.Task.Delay(100).Wait();
            try
            {
                Android.Content.Intent result = (Android.Content.Intent)achievementsIntent.Result;
                Game1.Activity.StartActivityForResult(result, REQUEST_ACHIEVEMENTS);
            } catch {}
        }

        /// <summary>
        /// Based on the cached last signed-in account, not on the activity's flag used by
        /// apiIsReady.
        /// </summary>
        public override bool Connected
        {
            get
            {
                return GoogleSignIn.GetLastSignedInAccount(Game1.Activity) != null;
            }
        }


    }
}
