/*
 * Schedules adverts by counting frames. Second-based delays are turned into frames using the
 * graphics frame rate, or 60 when graphics is not yet set, and Update must run once per frame to
 * count them down. The constructor sets the first advert and banner delays. It then asks the
 * subclass to start the ad engine, load an interstitial and, unless banners are disabled, set up a
 * banner. Subclass load callbacks come back through the interstitial_ methods, which retry after a
 * delay on failure and reload once an ad closes. Check_And_Launch_Scene shows an advert scene once
 * the advert timer has run out.
 */
using Common;
using RPG;

namespace ProjectOne
{
    public abstract class AdProviderBase
    {

        /// <summary>
        /// At 60 frames per second, 360 seconds is 21600 frames before the first advert.
        /// </summary>
        protected const int betweenAdvTimerStartSeconds = 360;
        protected const int betweenAdvTimerMaxSeconds = 360;
        protected const int betweenTryLoadAdvertSeconds = 120;
        protected const int betweenBannerTimerStartSeconds = 600;
        protected const int betweenBannerTimerMaxSeconds = 180;

        bool _interstitialIsLoaded;


        public abstract void InitAdEngine();
        public abstract void InitInterstitial();
        public abstract void InitBanner();
        public abstract void showInterstitial();


 

        /// <summary>
        /// With 8, internal_advert_mandate is true when interstitials_shown is 0, 8, 16 and so on.
        /// </summary>
        protected int external_interstitials_each_internal = 8;

        /// <summary>
        /// A value of -1 means no timer is running. The banner timer stays at -1 when banners are
        /// disabled.
        /// </summary>
        protected int frames_to_next_banner = -1;
        protected int frames_to_next_advert = -1;
        protected int frames_to_next_try_to_load = -1;

        public AdProviderBase()
        {
            frames_to_next_advert = betweenAdvTimerStartSeconds * (Globals.Graphics != null ? Globals.Graphics.frame_rate : 60);
            if (!Constants.disable_advertising_banners)
                frames_to_next_banner = betweenBannerTimerStartSeconds * (Globals.Graphics != null ? Globals.Graphics.frame_rate : 60);

            InitAdEngine();
            InitInterstitial();
            if (!Constants.disable_advertising_banners) InitBanner();
        }

        internal virtual void interstitial_FailedToReceiveAd()
        {
            // At 60 fps this waits 7200 frames, then Update calls InitInterstitial once the count
            // reaches zero.
            frames_to_next_try_to_load = betweenTryLoadAdvertSeconds * (Globals.Graphics != null ? Globals.Graphics.frame_rate : 60);
        }

        /// <summary>
        /// Clears the showing flag and immediately requests the next interstitial.
        /// </summary>
        internal virtual void interstitial_AdClosed()
        {
            Globals.showing_ad = false;
            InitInterstitial();
        }
        internal virtual void interstitial_ReceivedAd()
        {
            _interstitialIsLoaded = true;
        }
        bool interstitialIsLoaded
        {
            get
            {
                return _interstitialIsLoaded;
            }
        }
        /// <summary>
        /// Returns false, so Check_And_Launch_Scene always takes its Scene_Adv branch.
        /// </summary>
        public bool ShowInterstitialIfReady()
        {
            return false;
        }
        public virtual void showbanner()
        {
            // How long until we can request the next banner
            frames_to_next_banner = betweenBannerTimerMaxSeconds * (Globals.Graphics != null ? Globals.Graphics.frame_rate : 60);
       }


        public bool internal_advert_mandate
        {
            get { return interstitials_shown % external_interstitials_each_internal == 0; }
        }
        int interstitials_shown = 0;


        // also AND we have to load the banner...!!!!
        public virtual void Update()
        {
            if (!Constants.disable_advertising_banners)
            {
                // At zero, showbanner runs on every frame until it sets the timer again. The base
                // version sets it to 180 seconds.
                if (frames_to_next_banner > 0) frames_to_next_banner--;
                else
                    showbanner();
            }

            if (frames_to_next_advert > 0) 
                frames_to_next_advert--;


            // Only a failed load sets this timer positive. Counting down to exactly zero triggers
            // one reload, after which it stays at 0 until the next failure.
            if (frames_to_next_try_to_load > 0)
            {
                frames_to_next_try_to_load--;
                if (frames_to_next_try_to_load == 0)
                    InitInterstitial();
            }
        }

        public bool isPromoTime
        {
            get
            {

                return false;
            }
        }

        /// <summary>
        /// Does nothing while the advert timer is running. Otherwise it either pushes an advert
        /// scene and restarts the 360-second timer, or marks an external ad as showing. The shown
        /// counter rises in both cases.
        /// </summary>
        internal void Check_And_Launch_Scene()
        {
            if (frames_to_next_advert > 0)
                return;

            if (isPromoTime || !ShowInterstitialIfReady())
            {
                // Used later in the scene_advert creation
                Globals.scene_stack_push(new Scene_Adv(isPromoTime));
                // The timer restarts only on this branch, so the other branch leaves it at zero.
                ResetInterstitialTimer();
            }
            else
            {
                Globals.showing_ad = true;
            }

            interstitials_shown++;
        }

        private void ResetInterstitialTimer()
        {
            frames_to_next_advert = betweenAdvTimerMaxSeconds * (Globals.Graphics != null ? Globals.Graphics.frame_rate : 60);
        }
    }
}
