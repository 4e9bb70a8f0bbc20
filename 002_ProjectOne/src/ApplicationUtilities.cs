/*
 * Static glue between the game and the Android host. Init stores the game and graphics manager
 * that SetGraphic and ExitGame later use, so it must run first. Other members wrap platform calls:
 * reading the package version, opening store or web links through view intents, checking the
 * active network, scaling touch input by screen density and toggling the keep-screen-on flag on
 * the UI thread. Resume callbacks wait on the Resumed event until onResumed fires them, and
 * restart_game rebuilds the scene stack around a fresh loading scene.
 */
using System;

using Android.Content;
using Android.Views;
using Android.App;
using Android.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Android.Content.PM;
using Android.Net;
using RPG;
using Common;

namespace ProjectOne
{
    public static class ApplicationUtilities
    {
        static bool _dimEnabled = true;

        public static bool LockGame = true;

        public const string PingURI = "https://onedrive.live.com";

        public const string doom3url = "https://play.google.com/store/apps/details?id=hb.DoomAndDestiny3";
        static GraphicsDeviceManager graphics;

        public static bool isBenchmarkRunning;

        public static LocalDictionary broadCastMessage;

        public static event System.Action Resumed;

        static Game1 game;
        static byte[] bytes;

        public static void Init(Game1 game1, GraphicsDeviceManager graphics1)
        {
            LockGame = true;
            game = game1;
            graphics = graphics1;
            // Invariant culture makes number formatting and parsing on this thread ignore the
            // device locale, so 1.5 stays "1.5" rather than "1,5".
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        }

        public static void SetGraphic()
        {
            // Without loaded preferences the game keeps a fixed time step; fastRefreshMode
            // switches to variable steps.
            if (Preferences.instance != null)
            {
                game.IsFixedTimeStep = !Preferences.instance.fastRefreshMode;
            }
            else {
                game.IsFixedTimeStep = true;
            }

            // 166666 ticks of 100 ns is about 16.67 ms, roughly 60 updates per second while the
            // time step is fixed.
            game.TargetElapsedTime = TimeSpan.FromTicks (166666);
            game.InactiveSleepTime = TimeSpan.FromSeconds (1);
            graphics.PreferMultiSampling = false;
            graphics.SynchronizeWithVerticalRetrace = false;
            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;
            // Full screen keeps the display mode, as on Android; DesktopGL would otherwise switch it.
            graphics.HardwareModeSwitch = false;
            graphics.IsFullScreen = true;
            graphics.ApplyChanges ();
        }

        public static string GetVersionString()
        {
            string value;
            try { 
                var context = Android.App.Application.Context;
                var packageInfo = context.PackageManager.GetPackageInfo (context.PackageName, 0);
                value = packageInfo.VersionName;
            }
            catch {
                value = intToVersionString (3820) + " EXC";
            }
            return string.Format ("Client {0} {1} {2}", value, "FreeV", " FREE");
        }

        public static string intToVersionString(int version_number) {
            return string.Format (("{0}.{1}.{2}.{3}"), version_number/1000, (version_number/100)%10, (version_number/10)%10, version_number%10);
            
        }


        internal static void open_buy_screen()
        {
            string dd1_storeURL = "market://details?id=hb.doom_and_destiny";
            open_http(dd1_storeURL);
        }

        internal static void open_rate_screen()
        {
            string packagename = Application.Context.PackageName;
            string target = "market://details?id=" + packagename;
            open_http (target);
        }


        public static void checkOnlineStatusAsync(Action if_online)
        {
            checkOnlineStatusAsync (if_online, () => { });
        }

        /// <summary>
        /// Runs synchronously: one of the two callbacks is invoked on the calling thread before the
        /// method returns, chosen by AndroidConnected at that moment.
        /// </summary>
        public static void checkOnlineStatusAsync(Action if_online, Action if_offline)
        {
            if (AndroidConnected)
                if_online();
            else
                if_offline();
            return;
        }

        /// <summary>
        /// The URI goes to whichever app handles a view intent; if starting the activity throws,
        /// the exception is only logged and the call returns normally.
        /// </summary>
        internal static void open_http(string http)
        {
            var uri = Android.Net.Uri.Parse (http);
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
            try{
                Game.Activity.StartActivity(intent);
            }catch(Exception e){
                MyDebug.WriteLine(e);
            }
            return;
        }

        public static bool AndroidConnected {
            get {
                var cons_man = (Android.Net.ConnectivityManager) Game.Activity.GetSystemService (global::Android.Content.Context.ConnectivityService);
                NetworkInfo currentWiFiNetworkInfo = cons_man.ActiveNetworkInfo;
                // ActiveNetworkInfo is null when no network is active, which counts as offline
                // just like a network that exists but is not connected.
                return currentWiFiNetworkInfo != null && currentWiFiNetworkInfo.IsConnected;
            }
        }

        /// <summary>
        /// The scale depends only on display density, e.g. 160 dpi gives 0.96 and 480 dpi gives
        /// 2.88.
        /// </summary>
        public static float GetInputScale (Point renderSize)
        {
            DisplayMetrics metrics = new DisplayMetrics ();
            Game.Activity.WindowManager.DefaultDisplay.GetMetrics (metrics);
            int densityDpi = (int) metrics.DensityDpi;
            float inputScale = 0.006f * densityDpi;
            return inputScale;
        }

        internal static void ExitGame()
        {
            game.Exit ();
        }

        internal static void onResumed ()
        {
            // Handlers are detached before being invoked, so each subscription fires for one
            // resume only; a handler that subscribes again during the call waits for the next
            // resume.
            if (Resumed != null) {
                var res = Resumed;
                Resumed = null;
                res ();
            }
        }

        internal static void restart_game(bool avoid_multithreading)
        {
            // The stack is emptied and database_loaded reset before the new loading scene is
            // pushed, so that scene loads the data again instead of finding it marked loaded.
            Globals.clear_stack ();
            Scene_Loading.database_loaded = false;
            Globals.scene_stack_push (new Scene_Loading(avoid_multithreading));
            Globals.scene.start ();
        }

        internal static void NotifyDataLoaded()
        {
        }

        /// <summary>
        /// The getter reports the last value applied on the UI thread; a value just set is not
        /// visible until the posted delegate has run.
        /// </summary>
        public static bool ScreenDimEnabled {
            get
            {
                return _dimEnabled;
            }

            set
            {
                Game1.RunOnUIThread (delegate {
                    if (_dimEnabled == value)
                        return;
                    _dimEnabled = value;
                    // Enabling dimming clears KeepScreenOn so the system may turn the screen off;
                    // disabling it adds the flag.
                    if (_dimEnabled) {
                        Game.Activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                    }
                    else {
                        Game.Activity.Window.AddFlags (WindowManagerFlags.KeepScreenOn);
                    }
                    
                });
			}
        }
    }
}
