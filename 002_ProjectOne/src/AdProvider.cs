using Android.Gms.Ads;
using Android.Views;
using Android.Widget;

namespace ProjectOne
{
    public partial class AdProvider
    {
        /// <summary>
        /// Builds the hidden banner: the ad view sits in a layout with a close button, and the
        /// button destroys the banner and hides the layout again (ez). showbanner makes it
        /// visible and loads an ad once this has run.
        /// </summary>
        public override void InitBanner()
        {
            requestbuilder = new AdRequest.Builder();
            bannerView = new AdView(Game1.Activity);
            button = new Button(Game1.Activity);
            button.Click += ez;
            linearLayout = new LinearLayout(Game1.Activity);
            linearLayout.AddView(bannerView);
            linearLayout.AddView(button);
            linearLayout.Visibility = ViewStates.Gone;
            banner_initialized = true;
        }
    }
}
