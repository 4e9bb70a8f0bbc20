/*
 * Holds empty initialize, Update and Draw hooks, so each call does nothing.
 */
using RPG;

namespace ProjectOne {
	public static class Bench_PerformanceTools {
		public static void initialize() {
		}
		public static void Update() {
		}
		public static void Draw() {
		}
	}
}
