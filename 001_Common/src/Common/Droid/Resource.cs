/*
 * Generated resource ids for the Android library; each static constructor refreshes the id values
 * through the runtime before a field is read.
 */
#pragma warning disable 1591

namespace Common.Droid {
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		public class String {
			
			// aapt resource value: 0x7f020000
			public static int library_name = 2130837504;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}
	}
}
