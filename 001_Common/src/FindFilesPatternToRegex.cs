using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace RPGVista.Common.Utility {
	/// <summary>
	/// File-name patterns as Windows' FindFiles reads them: '*' any run of characters, '?' one
	/// character, case ignored, and "*.*" everything (also names without a dot).
	/// </summary>
	public static class FindFilesPatternToRegex {
		/// <summary>
		/// The names whose last path part matches the pattern, in their order and as given.
		/// </summary>
		public static string[] FindFilesEmulator(string pattern, List<string> names) {
			if (string.IsNullOrEmpty(pattern) || pattern == "*.*") pattern = "*";
			var regex = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
				RegexOptions.IgnoreCase | RegexOptions.Singleline);
			return names.Where(n => regex.IsMatch(n.Substring(n.LastIndexOfAny(new[] { '/', '\\' }) + 1))).ToArray();
		}
	}
}
