// Stand-in for Google Play services as the game calls them: Tasks (with the awaiter of
// Android.Gms.Extensions), sign-in (Android.Gms.Auth.Api), the games and achievements clients
// (Android.Gms.Games) and AdMob (Android.Gms.Ads). Sign-in signs this machine's user in as a local
// player; the achievements client keeps unlocks and steps in memory; ads load and close at once and
// show nothing. Every task is complete when it is returned.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Android.Gms.Tasks;
using Android.Views;

namespace Android.Gms.Tasks {
	public abstract class Task : Java.Lang.Object {
		public abstract bool IsComplete { get; }
		public abstract Java.Lang.Object Result { get; }

		internal static Task FromResult(Java.Lang.Object result) { return new CompletedTask(result); }

		sealed class CompletedTask : Task {
			readonly Java.Lang.Object result;
			public CompletedTask(Java.Lang.Object result) { this.result = result; }
			public override bool IsComplete { get { return true; } }
			public override Java.Lang.Object Result { get { return result; } }
		}
	}
}

namespace Android.Gms.Extensions {
	public static class TasksExtensions {
		public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Task task) {
			// Unlike the Android.Gms.Extensions awaiter, which resumes only once the Java task
			// completes, this one reads Result at once and wraps it in a completed System task. It
			// relies on every task in this stub being complete when returned.
			return System.Threading.Tasks.Task.FromResult(task.Result).GetAwaiter();
		}
	}
}

namespace Android.Gms.Common.Apis {
	public class Scope : Java.Lang.Object {
		internal readonly string uri;
		public Scope(string scopeUri) { uri = scopeUri; }
	}
}

namespace Android.Gms.Auth.Api {
	public static class Auth {
		public static IGoogleSignInApi GoogleSignInApi { get; } = new SignInApi();
	}
}

namespace Android.Gms.Auth.Api.SignIn {
	public interface IGoogleSignInApi {
		GoogleSignInResult GetSignInResultFromIntent(Intent data);
	}

	/// <summary>The sign-in screen needs no answer from the local player: it signs them in.</summary>
	class SignInApi : IGoogleSignInApi {
		public GoogleSignInResult GetSignInResultFromIntent(Intent data) {
			var request = data as SignInIntent;
			// Reading the result signs the player in here and replaces the stored account. The
			// real call only reads the result that the sign-in activity returned. An intent that
			// did not come from SignInIntent gives an unsuccessful result.
			return new GoogleSignInResult(request == null ? null : GoogleSignIn.SignIn(request.options));
		}
	}

	class SignInIntent : Intent {
		internal readonly GoogleSignInOptions options;
		internal SignInIntent(GoogleSignInOptions options) : base("com.google.android.gms.auth.GOOGLE_SIGN_IN") { this.options = options; }
	}

	public class GoogleSignInResult : Java.Lang.Object {
		internal GoogleSignInResult(GoogleSignInAccount account) { SignInAccount = account; }
		public bool IsSuccess { get { return SignInAccount != null; } }
		public GoogleSignInAccount SignInAccount { get; }
	}

	/// <summary>The local player: this machine's user, holding the scopes asked for at sign-in.</summary>
	public class GoogleSignInAccount : Java.Lang.Object {
		internal readonly HashSet<string> granted;
		internal GoogleSignInAccount(IEnumerable<string> scopes) { granted = new HashSet<string>(scopes); }

		public string GivenName { get { return Environment.UserName; } }
		public string FamilyName { get { return ""; } }
		public string DisplayName { get { return Environment.UserName; } }
		public string Email { get { return Environment.UserName + "@localhost"; } }
		public string Id { get { return "local:" + Environment.UserName; } }
	}

	public class GoogleSignIn : Java.Lang.Object {
		static GoogleSignInAccount signed_in;

		public static GoogleSignInClient GetClient(Activity activity, GoogleSignInOptions options) { return new GoogleSignInClient(options); }
		public static GoogleSignInAccount GetLastSignedInAccount(Context context) { return signed_in; }

		public static bool HasPermissions(GoogleSignInAccount account, params Scope[] scopes) {
			return account != null && scopes.All(s => account.granted.Contains(s.uri));
		}

		internal static GoogleSignInAccount SignIn(GoogleSignInOptions options) {
			signed_in = new GoogleSignInAccount(options.scopes);
			return signed_in;
		}

		internal static void SignOut() { signed_in = null; }
	}

	public class GoogleSignInClient : Java.Lang.Object {
		readonly GoogleSignInOptions options;
		internal GoogleSignInClient(GoogleSignInOptions options) { this.options = options; }

		public virtual Intent SignInIntent { get { return new SignInIntent(options); } }

		/// <summary>The local player needs no prompt, so the silent sign-in always succeeds.</summary>
		public virtual Task SilentSignIn() { return Task.FromResult(GoogleSignIn.SignIn(options)); }

		public virtual Task SignOut() {
			GoogleSignIn.SignOut();
			return Task.FromResult(null);
		}
	}

	public class GoogleSignInOptions : Java.Lang.Object {
		internal readonly string[] scopes;
		GoogleSignInOptions(string[] scopes) { this.scopes = scopes; }

		public static GoogleSignInOptions DefaultGamesSignIn { get; } = new GoogleSignInOptions(new[] { "https://www.googleapis.com/auth/games_lite" });

		public virtual Scope[] GetScopeArray() { return scopes.Select(s => new Scope(s)).ToArray(); }

		public class Builder : Java.Lang.Object {
			readonly List<string> scopes;
			public Builder(GoogleSignInOptions googleSignInOptions) { scopes = new List<string>(googleSignInOptions.scopes); }

			public Builder RequestScopes(Scope scope, params Scope[] scopes) {
				this.scopes.Add(scope.uri);
				this.scopes.AddRange(scopes.Select(s => s.uri));
				return this;
			}

			public GoogleSignInOptions Build() { return new GoogleSignInOptions(scopes.Distinct().ToArray()); }
		}
	}
}

namespace Android.Gms.Games {
	using Android.Gms.Games.Achievement;

	public interface IGamesClient {
		Task SetViewForPopups(View view);
	}

	public class GamesClass : Java.Lang.Object {
		public static Scope ScopeGamesSnapshots { get; } = new Scope("https://www.googleapis.com/auth/drive.appdata");

		public static IGamesClient GetGamesClient(Activity activity, GoogleSignInAccount account) { return new GamesClient(); }
		public static IAchievementsClient GetAchievementsClient(Activity activity, GoogleSignInAccount account) { return AchievementsClient.For(account); }
	}

	/// <summary>Popups go to the log (see AchievementsClient.Unlock), so there is no view to keep.</summary>
	class GamesClient : IGamesClient {
		public Task SetViewForPopups(View view) { return Task.FromResult(null); }
	}
}

namespace Android.Gms.Games.Achievement {
	public interface IAchievementsClient {
		Task GetAchievementsIntent();
		void SetSteps(string id, int numSteps);
		void Unlock(string id);
	}

	/// <summary>
	/// Each player's unlocks and steps, kept in memory for the life of the process. Steps only go
	/// up, as on the service. The achievements screen's intent lists them, so the log shows them.
	/// </summary>
	class AchievementsClient : IAchievementsClient {
		static readonly Dictionary<string, AchievementsClient> by_player = new Dictionary<string, AchievementsClient>();
		readonly SortedSet<string> unlocked = new SortedSet<string>();
		readonly SortedDictionary<string, int> steps = new SortedDictionary<string, int>();

		internal static AchievementsClient For(GoogleSignInAccount account) {
			lock (by_player) {
				if (!by_player.TryGetValue(account.Id, out var client)) by_player[account.Id] = client = new AchievementsClient();
				return client;
			}
		}

		public void Unlock(string id) {
			lock (this)
				if (unlocked.Add(id)) Console.WriteLine("[Play Games] achievement unlocked: " + id);
		}

		public void SetSteps(string id, int numSteps) {
			lock (this) {
				steps.TryGetValue(id, out int old);
				steps[id] = Math.Max(old, numSteps);
			}
		}

		public Task GetAchievementsIntent() {
			lock (this) {
				string list = "unlocked=" + string.Join(",", unlocked) + ";steps=" + string.Join(",", steps.Select(s => s.Key + ":" + s.Value));
				return Task.FromResult(new Intent("com.google.android.gms.games.SHOW_ACHIEVEMENTS", Android.Net.Uri.Parse("achievements:" + list)));
			}
		}
	}
}

namespace Android.Gms.Ads {
	public class AdError : Java.Lang.Object {
		public AdError(string message, AdError cause) { Message = message; Cause = cause; }
		public string Message { get; }
		public AdError Cause { get; }
	}

	public class LoadAdError : AdError {
		public LoadAdError(string message, AdError cause) : base(message, cause) { }
	}

	public class AdRequest : Java.Lang.Object {
		public class Builder : Java.Lang.Object {
			public virtual AdRequest Build() { return new AdRequest(); }
		}
	}

	/// <summary>A banner shows nothing: there is nothing to load or release.</summary>
	public class AdView : View {
		public AdView(Context context) : base(context) { }
		public virtual void LoadAd(AdRequest request) { }
		public virtual void Destroy() { }
	}

	public abstract class FullScreenContentCallback : Java.Lang.Object {
		public virtual void OnAdDismissedFullScreenContent() { }
		public virtual void OnAdFailedToShowFullScreenContent(AdError adError) { }
		public virtual void OnAdShowedFullScreenContent() { }
	}

	public class MobileAds : Java.Lang.Object {
		/// <summary>No ad network to reach: nothing to set up.</summary>
		public static void Initialize(Context context) { }
	}
}

namespace Android.Gms.Ads.Interstitial {
	public abstract class InterstitialAd : Java.Lang.Object {
		public abstract FullScreenContentCallback FullScreenContentCallback { get; set; }
		public abstract void Show(Activity activity);

		/// <summary>An empty ad is ready at once.</summary>
		public static void Load(Context context, string adUnitId, AdRequest adRequest, InterstitialAdLoadCallback loadCallback) {
			// The callback runs on the caller's thread before Load returns, and OnAdFailedToLoad
			// is never called. The real AdMob load calls back later and can fail.
			loadCallback.OnAdLoaded(new EmptyAd());
		}

		/// <summary>Shows nothing and closes at once.</summary>
		sealed class EmptyAd : InterstitialAd {
			public override FullScreenContentCallback FullScreenContentCallback { get; set; }
			public override void Show(Activity activity) {
				FullScreenContentCallback?.OnAdShowedFullScreenContent();
				FullScreenContentCallback?.OnAdDismissedFullScreenContent();
			}
		}
	}

	public abstract class InterstitialAdLoadCallback : Java.Lang.Object {
		public virtual void OnAdFailedToLoad(LoadAdError loadAdError) { }
		public virtual void OnAdLoaded(InterstitialAd interstitialAd) { }
	}
}
