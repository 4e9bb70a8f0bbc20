// Stand-in for MonoGame for Android's Microsoft.Xna.Framework.AndroidGameActivity: the base of the game's activity.
namespace Microsoft.Xna.Framework {
	public class AndroidGameActivity : Android.App.Activity {
	}
}
