/*
 * Implements AdMob advertising for Android and holds notification hub settings. AdProvider loads
 * interstitials through an InterstitialLoadHandler, which forwards load success or failure back
 * into the provider. On success the provider keeps the ad and attaches a FullscreenContentHandler.
 * Its dismiss and show-failure callbacks both report the ad as closed, so the base class requests
 * the next one. Banners load only after banner setup has marked them initialized, and only when
 * the banner layout is not already visible.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using BaseGameUtils;
using Android.Gms.Games;
using Android.Gms.Games.Achievement;
using Microsoft.Xna.Framework;
using Android.Content;
using Android.Graphics;
using Android.Gms.Ads;
using Android.Gms.Ads.Interstitial;
using Java.Lang;
using Object = Java.Lang.Object;
using RPG;
using Common;

namespace ProjectOne
{
    /// <summary>
    /// Settings for push notifications through Azure Notification Hubs. SenderID must hold the
    /// project number, not the project id.
    /// </summary>
    public class AzureConstants
    {
        // Project Number, NOT Project ID, from https://console.developers.google.com/iam-admin/settings/project
        public const string SenderID = "YOUR_SENDER_ID";

        // Azure Hub config data
        // Connection string has DefaultListenSharedAccessSignature privileges only
        public const string ConnectionString =
            "Endpoint=sb://notification-hub.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";

        public const string NotificationHubPath = "YOUR_NOTIFICATION_HUB";
    }

    /// <summary>
    /// Routes full-screen ad events from the ads SDK to the provider that showed the ad.
    /// </summary>
    public class FullscreenContentHandler : FullScreenContentCallback
    {
        private AdProvider provider;

        public FullscreenContentHandler(AdProvider adProvider)
        {
            provider = adProvider;
        }

        public override void OnAdDismissedFullScreenContent()
        {
            base.OnAdDismissedFullScreenContent();
            provider.interstitial_AdClosed();
        }

        public override void OnAdFailedToShowFullScreenContent(AdError p0)
        {
            base.OnAdFailedToShowFullScreenContent(p0);
            // A failure to show is handled like a dismissal, so showing_ad is cleared and a new
            // interstitial is requested.
            provider.interstitial_AdClosed();
        }

        public override void OnAdShowedFullScreenContent()
        {
            base.OnAdShowedFullScreenContent();
        }
    }

    /// <summary>
    /// Forwards interstitial load results from the ads SDK to the owning provider.
    /// </summary>
    class InterstitialLoadHandler : InterstitialAdLoadCallback
    {
        private AdProvider provider;

        public InterstitialLoadHandler(AdProvider adProvider)
        {
            provider = adProvider;
        }

        public override void OnAdFailedToLoad(LoadAdError loadError)
        {
            base.OnAdFailedToLoad(loadError);
            provider.interstitial_AdMobFailedToReceiveAd(loadError);
        }

        public override void OnAdLoaded(InterstitialAd interstitialAd)
        {
            base.OnAdLoaded(interstitialAd);
            provider.interstitial_AdMobReceivedAd(interstitialAd);
        }
    }

    public partial class AdProvider : AdProviderBase
    {
        InterstitialAd interstitial;
        bool initiated = false;
        bool banner_initialized = false;
        AdView bannerView;
        LinearLayout linearLayout;
        AdRequest.Builder requestbuilder;
        Button button;
        FullScreenContentCallback fullscreenContentHandler = null;
        InterstitialLoadHandler loadHandler = null;

        /// <summary>
        /// Each call starts a new load. The handler is created once and reused, so every result
        /// reaches this provider. It is called from the base constructor, after an ad closes, and
        /// when the retry timer expires.
        /// </summary>
        public override void InitInterstitial()
        {
            if (!initiated)
            {
                initiated = true;
            }
            var request = new AdRequest.Builder().Build();
            if (loadHandler == null)
            {
                loadHandler = new InterstitialLoadHandler(this);
            }
            InterstitialAd.Load(Game1.Activity.ApplicationContext, "ca-app-pub-0000000000000000/0000000000",
                request,
                loadHandler);
        }


        public override void InitAdEngine()
        {
            // Runs before the first ad request because the base constructor calls InitAdEngine
            // before InitInterstitial.
            MobileAds.Initialize(Game1.Activity);
        }

        public void InitNativeAd()
        {
        }

        public override void showbanner()
        {
            // Returns without restarting the banner timer when no banner has been set up.
            if (!banner_initialized) return;

            base.showbanner();
            // A banner that is already visible is not reloaded, although the timer has still been
            // restarted.
            if (linearLayout.Visibility == ViewStates.Visible) return;
            linearLayout.Visibility = ViewStates.Visible;
            bannerView.LoadAd(requestbuilder.Build());

        }

        /// <summary>
        /// Event-handler signature. It destroys the banner view and removes its layout from view.
        /// </summary>
        private void ez(object sender, EventArgs e)
        {
            bannerView.Destroy();
            linearLayout.Visibility = ViewStates.Gone;
        }

        public override void showInterstitial()
        {
            // Shows the ad stored by the most recent successful load.
            interstitial.Show(Game1.Activity);
        }

        // Fires when ad is loaded
        internal void interstitial_AdMobReceivedAd(Object interstitialAd)
        {
            // The SDK hands over a Java object, which is cast back to InterstitialAd before the
            // callbacks are attached.
            interstitial = (InterstitialAd)interstitialAd;
            if (fullscreenContentHandler == null)
            {
                fullscreenContentHandler = new FullscreenContentHandler(this);
            }
            interstitial.FullScreenContentCallback = fullscreenContentHandler;
            base.interstitial_ReceivedAd();
        }

        internal void interstitial_AdMobFailedToReceiveAd(LoadAdError loadError)
        {
            // Logs the cause and message, then the base class schedules a retry.
            MyDebug.WriteLine(string.Format("Ad failed to load: {0}; Message {1}", loadError.Cause, loadError.Message));
            base.interstitial_FailedToReceiveAd();
        }



    }

}
