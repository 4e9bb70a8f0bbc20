/*
 * Static front for crash reporting. Init runs the AppCenter hook and then DorriRelInsights.Init,
 * LogUnhandledException forwards to DorriRelInsights, and the lifecycle hooks have empty bodies.
 */
using System;
using RPG;
using Android.App;

namespace ProjectOne
{
    public static class Insights
    {
        static bool appcenter_started;

        /// <summary>
        /// DorriRelInsights.Init ignores repeat calls, so calling this more than once is harmless.
        /// </summary>
        public static void Init()
        {
            AppCenter_Initialize();
            DorriRelInsights.Init();
        }

        public static void AppCenter_Initialize()
        {

        }



        internal static void ForceIntegrityCheck()
        {
            RPG.ShutDownDetect.EmulateCrash(RPG.CrashPhase.DeactivatedCrash);
        }

        #region Errors
        internal static void Update()
        {
            // Drains InsightsPool and returns only once GetMessage yields null.
            while (true)
            {
                var msg = InsightsPool.GetMessage();
                if (null == msg) return;
                if (msg.Exception != null)
                {
                    var parms = msg.Parameters;
                }
            }

        }
        #endregion

        internal static void AppContstructor()
        {

        }

        public static void PostResume(Activity activity)
        {

        }




        /// <summary>
        /// Follows the same single-report and expiry rules as
        /// DorriRelInsights.LogUnhandledException.
        /// </summary>
        public static void LogUnhandledException(Exception e) {
            DorriRelInsights.LogUnhandledException(e);
        }
        #region game activated and deactivated methods

        public static void GameActivated()
        {

        }

        internal static void GameCreating()
        {
        }
        internal static void GameDeactivated()
        {
        }
        #endregion
    }
}
