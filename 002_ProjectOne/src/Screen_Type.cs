/*
 * Screen layouts reported through screen_type; both the options and shop scenes use MenuScreen.
 */
namespace ProjectOne
{
    public enum Screen_Type { MenuScreen, FullScreen, FullResolution }
}
