/*
 * Hosts the game on Android: on creation it records whether another package is installed, measures
 * the display, forces fullscreen immersive mode and reads the storage permission state, then
 * builds Game1 and runs it inside its root view. Visibility events from both the window decor and
 * the game's root view re-hide the system bars, sharing one flag that decides when a Visible
 * notification triggers a hide. Storage permission results end up in
 * RPG.Constants.FileAccessPermitted; the start-up path only reads the current grants, while
 * StartEnforcePermissions may request one missing permission and finishes when
 * OnRequestPermissionsResult calls back into it.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Microsoft.Xna.Framework;
using Android.Net;
using Android.Content;

using rpg = RPG;

namespace ProjectOne
{
    public class Activity1 : BaseGameUtils.BaseGameActivity
    {
        public const string free_game_package_name = "hb.doom_and_destiny_free";

        /// <summary>
        /// True while a permission check or enforcement is running; enforcement clears it only on
        /// the pass that issues no request.
        /// </summary>
        private bool _isRequestingPermissions = false;
        public bool isRequestingPermissions { get { return _isRequestingPermissions; } }
        Android.Util.DisplayMetrics metrics;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The result is stored globally before any window or game setup, so it is already set
            // when Game1 is created.
            rpg.Constants.has_dd1free_installed = getInstalledPackage(free_game_package_name);
            Common.ExceptionSupport.Activity = this;

            try
            {
                metrics = this.Window.Context.Resources.DisplayMetrics;

                // GetRealMetrics fills the full physical size, including system-bar areas; the
                // rectangle then takes the longer side as width, so a 1080x2340 portrait reading
                // logs as a 2340 by 1080 landscape rectangle.
                this.WindowManager.DefaultDisplay.GetRealMetrics(metrics);
                Rectangle bounds = new Rectangle(0, 0, Math.Max(metrics.HeightPixels, metrics.WidthPixels),
                Math.Min(metrics.HeightPixels, metrics.WidthPixels));

                Common.MyDebug.WriteLine(bounds.ToString());

                // Cleaning window
                this.Window.ClearFlags(WindowManagerFlags.ForceNotFullscreen);

                this.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

                this.Window.DecorView.SystemUiVisibilityChange += DecorView_SystemUiVisibilityChange;
                // Configure layout visibility change event
                this.Window.DecorView.LayoutChange += DecorView_LayoutChange;

                // Hide UI
                HideSystemUI();
                // Only reads the current grants here; no permission dialog is shown during
                // start-up.
                StartCheckPermissions();
            }

            catch (Exception e)
            {
                Common.ExceptionSupport.ShowException(e);
            }
            // A separate try block lets the game still start when the window setup above throws.
            try { 
                start_game();
            }
            catch (Exception e)
            {
                Common.ExceptionSupport.ShowException(e);
            }
        }

        private void DecorView_LayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
        }

        /// <summary>
        /// When the bars become visible while the flag is set, they are hidden and the flag
        /// cleared; any other notification sets it again. So after the hide, the following
        /// notification only re-arms the flag, and a second Visible in a row is not hidden.
        /// </summary>
        private void DecorView_SystemUiVisibilityChange(object sender, View.SystemUiVisibilityChangeEventArgs e)
        {
            // If system ui is visible, hide it
            if (e.Visibility == StatusBarVisibility.Visible && visibilityAknowledged)
            {
                HideSystemUI();
                visibilityAknowledged = false;
            }
            else
                visibilityAknowledged = true;
        }

        private void Window_LayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
        }

        /// <summary>
        /// Same toggle as the decor-view handler and shares the same flag, so events from both
        /// views step one common sequence.
        /// </summary>
        private void Window_SystemUiVisibilityChange(object sender, View.SystemUiVisibilityChangeEventArgs e)
        {
            if (e.Visibility == StatusBarVisibility.Visible && visibilityAknowledged)
            {
                HideSystemUI();
                visibilityAknowledged = false;
            }
            else
                visibilityAknowledged = true;
        }

        private class NetworkStateReceiver : BroadcastReceiver
        {
            public override void OnReceive(Android.Content.Context context, Intent intent)
            {
                if (
                    ((ConnectivityManager)context.GetSystemService(Android.Content.Context.ConnectivityService))
                    .ActiveNetworkInfo != null) ;
            }
        }

        /// <summary>
        /// Registered in start_game for connectivity-change broadcasts.
        /// </summary>
        NetworkStateReceiver networkStateReceiver = new NetworkStateReceiver();
        /// <summary>
        /// Starts set so that the first Visible notification causes a hide.
        /// </summary>
        private bool visibilityAknowledged = true;
        internal bool isLicensed = true;
        internal bool isCheckingLicense;


        /// <summary>
        /// Game.Activity is assigned before Game1 is constructed, and the visibility handlers are
        /// attached before the root view becomes the content view and is hidden.
        /// </summary>
        private void start_game()
        {
            Game.Activity = this;
            game = new Game1();

            game.Window.RootView.LayoutChange += Window_LayoutChange;
            game.Window.RootView.SystemUiVisibilityChange += Window_SystemUiVisibilityChange;

            base.SetContentView(game.Window.RootView);
            GraphicsDeviceManager.HideSystemUI(game.Window.RootView);

           game.Run();
            // Push registration runs only when this instance is a PhoneActivity.
            if (this is PhoneActivity)
            {
                RegisterForPushRequests();
            }            
            // Registered after game.Run has been called, using the connectivity-change action as
            // the filter.
            RegisterReceiver(networkStateReceiver, new Android.Content.IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));
        }

        private Game1 game;

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnDestroy()
        {
            game.Dispose();

            base.OnDestroy();
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnRestart()
        {
            base.OnRestart();
        }

        /**
      * Enables sticky immersive mode.
      * This hides the navigation bar, browser bar, and activity title.
      */
        public bool HideSystemUI()
        {
            // Immersive sticky mode needs API 19 or later; on older versions nothing changes and
            // the method returns false.
            if ((int)Build.VERSION.SdkInt >= 19)
            {
                View decorView = Window.DecorView;
                int uiOptions = (int)decorView.SystemUiVisibility;
                int reducedUIFlags = uiOptions;

                // The flags are ORed into the current visibility value, so flags that are already
                // set are kept.
                reducedUIFlags |= (int)SystemUiFlags.LayoutFullscreen;
                reducedUIFlags |= (int)SystemUiFlags.Fullscreen;
                reducedUIFlags |= (int)SystemUiFlags.HideNavigation;
                reducedUIFlags |= (int)SystemUiFlags.ImmersiveSticky;

                // Returns true only when at least one of the four flags was missing and had to be
                // applied.
                if ((int)decorView.SystemUiVisibility != reducedUIFlags)
                {
                    decorView.SystemUiVisibility = (StatusBarVisibility)reducedUIFlags;
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Fullscreen is applied again on each resume, through GraphicsDeviceManager on the decor
        /// view rather than through HideSystemUI.
        /// </summary>
        protected override void OnResume()
        {
            this.Window.ClearFlags(WindowManagerFlags.ForceNotFullscreen);

            this.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            GraphicsDeviceManager.HideSystemUI(Window.DecorView);

            base.OnResume();

            Insights.PostResume(this);
        }
        public override Android.Content.Intent RegisterReceiver(BroadcastReceiver receiver, Android.Content.IntentFilter filter)
        {         
            return base.RegisterReceiver(receiver, filter);
        }
        public void StartCheckPermissions()
        {
            // Both flags are reset first, although CheckPermissionsGranted sets them again without
            // using them.
            FileAccessRequested = false;
            FileWriteRequested = false;

            CheckPermissionsGranted();
        }
        public void StartEnforcePermissions()
        {
            // Resetting the flags allows one new request in this enforcement cycle.
            FileAccessRequested = false;
            FileWriteRequested = false;

            EnforcePermissionsGranted();
        }
        public static int AndroidSdkInt
        {
            get
            {
                return (int)Build.VERSION.SdkInt;
            }
        }

        private void EnforcePermissionsGranted()
        {
            // Below API 23 storage permissions are granted at install time, so access is allowed
            // without checking.
            if (AndroidSdkInt < 23)
            {
                RPG.Constants.FileAccessPermitted = true;
                return;
            }

            _isRequestingPermissions = true;
            bool can_write = (CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Granted);

            // Write is checked first. Both flags are set together after either request, so at most
            // one dialog is shown per cycle; when OnRequestPermissionsResult re-enters, both
            // checks are skipped and execution falls through to the final assignment.
            if (!can_write && !FileWriteRequested)
            {
                Request(new[]
                {
                        Android.Manifest.Permission.WriteExternalStorage
                }, null, 0);
                FileAccessRequested = true;
                FileWriteRequested = true;
                return;
            }           
            
            bool can_Read = (CheckSelfPermission(Android.Manifest.Permission.ReadExternalStorage) == Android.Content.PM.Permission.Granted);

            if (!can_Read && !FileAccessRequested)
            {
                Request(new[]
                {
                        Android.Manifest.Permission.ReadExternalStorage
                }, null, 0);
                FileAccessRequested = true;
                FileWriteRequested = true;
                return;
            }                       
            
             
            // Access is allowed only when both read and write are granted, e.g. write granted but
            // read denied gives false.
            RPG.Constants.FileAccessPermitted = can_Read && can_write;
            FileWriteRequested = true;
            FileAccessRequested = true;

            _isRequestingPermissions = false;
        }
        private void CheckPermissionsGranted()
        {
            // Same API 23 rule as the enforcement path, but this method never requests anything
            // and only records the present state.
            if (AndroidSdkInt < 23)
            {
                RPG.Constants.FileAccessPermitted = true;
                return;
            }

            _isRequestingPermissions = true;
            bool read = (CheckSelfPermission(Android.Manifest.Permission.ReadExternalStorage) == Android.Content.PM.Permission.Granted);
            bool write = (CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Granted);

            RPG.Constants.FileAccessPermitted = read && write;
            FileWriteRequested = true;
            FileAccessRequested = true;

            _isRequestingPermissions = false;
        }

        /// <summary>
        /// Each requested permission is logged. Both callers pass a null explanation, so the toast
        /// branch is not taken from this class, and the request is issued with the given id in
        /// every case.
        /// </summary>
        private void Request(String[] permission, String explanation, int request_id)
        {
            Common.MyDebug.WriteLine("------");
            Common.MyDebug.WriteLine("-- Requesting permissions :" );
            foreach (String p in permission)
            {
                Common.MyDebug.WriteLine(p);

                if (ShouldShowRequestPermissionRationale(p) && explanation != null)
                {
                    Toast.MakeText(this, explanation, ToastLength.Long);
                    break;
                }
            }

            Common.MyDebug.WriteLine("------");
            RequestPermissions(permission, request_id);
        }

        private bool FileAccessRequested;
        private bool FileWriteRequested;

        /// <summary>
        /// Logs each permission with its result, lets the base class handle the result, then
        /// re-runs enforcement so FileAccessPermitted reflects the new grants.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, String[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            Common.MyDebug.WriteLine("------");
            Common.MyDebug.WriteLine("-- Permission received : ");
            for (int i = 0; i < permissions.Length; ++i)
                Common.MyDebug.WriteLine(String.Format("{0}:{1}", permissions[i], grantResults[i]));

            Common.MyDebug.WriteLine("------");
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            EnforcePermissionsGranted();
        }

        /// <summary>
        /// Determine whether the named application(package) is installed on the device.
        /// </summary>
        /// <param name="pName">package name</param>
        /// <returns> true if package found, otherwise false </returns>
        public bool getInstalledPackage(String pName)
        {
            // GetPackageInfo throws when the package is not installed; the exception is logged and
            // the method returns false.
            try
            {
                Java.Lang.Object pinfo = PackageManager.GetPackageInfo(pName, 0);

                return pinfo != null;
            }
            catch (Exception e)
            {
                Common.MyDebug.WriteLine(e.ToString());
            }

            return false;
        }
        /// <summary>
        /// Same check but with the Activities flag, and only NameNotFoundException is caught; other
        /// exceptions reach the caller.
        /// </summary>
        private bool isAppInstalled(String packageName)
        {
            PackageManager pm = PackageManager;
            bool installed = false;
            try
            {
                PackageInfoFlags flags = PackageInfoFlags.Activities;
                installed = pm.GetPackageInfo(packageName, flags) != null;
            }
            catch (PackageManager.NameNotFoundException)
            {
                installed = false;
            }
            return installed;
        }

        /// <summary>
        /// A delete intent with a "package:" URI starts the uninstall activity for that package;
        /// exceptions from starting it are logged.
        /// </summary>
        public void Uninstall(String packageName)
        {
            Common.MyDebug.WriteLine("Starting intent to delete " + packageName);
            try
            {
                Android.Net.Uri packageURI = Android.Net.Uri.Parse("package:" + packageName);
                Intent uninstallIntent = new Intent(Intent.ActionDelete, packageURI);
                this.StartActivity(uninstallIntent);
            }
            catch (Exception e)
            {
                Common.MyDebug.WriteLine(e);
            }
        }

        public Android.Content.Context getPublicContext()
        {
            return BaseContext;
        }
        protected override void OnStop()
        {
            base.OnStop();
        }
        private void RegisterForPushRequests()
        {
        }
    }

}
