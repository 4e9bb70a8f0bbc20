/*
 * Adds Google sign-in for Play Games, with snapshot access, to a MonoGame Android activity.
 * SignInSilently first checks for a cached account with the needed scopes, then tries a silent
 * sign-in, and on any exception opens the interactive sign-in screen, whose result comes back
 * through OnActivityResult and HandleSignInResult. The signing_in flag is shared along this path
 * so only one attempt runs at a time. Every success ends in OnSignInSucceeded, which hands the
 * recorded content view to Play Games for its pop-ups.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Android.Gms.Extensions;
using Android.Gms.Games;
using Android.OS;
using Android.Views;
using Common;
using Java.Lang;
using Microsoft.Xna.Framework;
using static Android.Gms.Auth.Api.Auth;
using static Android.Gms.Games.GamesClass;

namespace BaseGameUtils
{
	/**
	 * Enables GoogleSignIn for an Android game. Derive from this activity for easy support.
	 */
	[Activity(Label = "BaseGameActivity")]
	public abstract class BaseGameActivity : AndroidGameActivity
	{
		public class GoogleProfile
		{
			public GoogleProfile(GoogleSignInAccount acct)
			{
				this.GivenName = acct.GivenName;
				this.FamilyName = acct.FamilyName;
				this.DisplayName = acct.DisplayName;
				this.Email = acct.Email;
				this.Id = acct.Id;
			}
			public string GivenName { get; private set; }
			public string FamilyName { get; private set; }
			public string DisplayName { get; private set; }
			public string Email { get; private set; }
			public string Id { get; private set; }
		}

		/// <summary>
		/// Filled only after a successful silent or interactive sign-in; StartExplicitSignOut
		/// leaves it as it is.
		/// </summary>
		private GoogleProfile googleProfile = null;

		/// <summary>
		/// Request code sent with the sign-in intent; OnActivityResult treats only results carrying
		/// this same code as sign-in results.
		/// </summary>
		private static int RC_SIGN_IN = 9001;
		/// <summary>
		/// Set at the start of SignInSilently and cleared after a success, or, when the interactive
		/// screen was opened, only once OnActivityResult receives its result.
		/// </summary>
		private bool signing_in = false;

		// The game view that the activity shows; OnSignInSucceeded hands it to Play Games for its pop-ups.
		private View content_view;
		/// <summary>
		/// Stores the view before handing it to the base so getContentView returns what is on
		/// screen.
		/// </summary>
		public override void SetContentView(View view) { content_view = view; base.SetContentView(view); }
		protected View getContentView() { return content_view; }


		protected override void OnStart()
        {
			base.OnStart();
		}

		protected override void OnResume() 
		{
			base.OnResume();
		}

		/** Returns whether or not the user is signing in. Used to avoid invalid state. */
		public bool SigningInProgress { get { return signing_in; } }

		/** Tries to silently sign in the user. Upon failure, the explicit sign-in flow is started. */
		internal async void SignInSilently() 
		{
			if (this.signing_in) {
				MyDebug.WriteLine("Signing to GPG already in progress...");
				return;
			}
			this.signing_in = true;
			MyDebug.WriteLine("Silently Signing In to GPG...");
			var client = this.MakeClient();

			if (! this.IsGPGSignedIn()) 
			{
				try 
				{
					// Throws when no cached credentials allow a silent sign-in; the catch then
					// opens the interactive screen and leaves signing_in set for OnActivityResult
					// to clear.
					GoogleSignInAccount account = (GoogleSignInAccount) await client.SilentSignIn();
					this.googleProfile = new GoogleProfile(account);
					this.OnSignInSucceeded();
					this.signing_in = false;
				} catch (System.Exception) {
					StartExplicitSignInIntent();
				}
			} 
			else 
			{
				// Already signed in with every requested scope, so no client call is made.
				this.OnSignInSucceeded();
				this.signing_in = false;
			}
		}

		public void OnSignInFailed()
		{
		}

		public void OnSignInSucceeded()
		{
			View game_view = this.getContentView();
            // Does nothing until SetContentView has supplied a view.
            if (game_view != null)
            {
				var account = GoogleSignIn.GetLastSignedInAccount(this);
				if(account == null) return;

				GamesClass.GetGamesClient(this, account).SetViewForPopups(game_view);
			}
		}

		public bool IsGPGSignedIn()
		{
			GoogleSignInOptions options = MakeSignInOptions();
			GoogleSignInAccount account = GoogleSignIn.GetLastSignedInAccount(this);
			if(account == null) return false;
			// A cached account counts only if it holds every scope MakeSignInOptions asks for, so
			// an account without snapshot access is sent through sign-in again.
			return GoogleSignIn.HasPermissions(account, options.GetScopeArray());
		}

		public void StartExplicitSignInIntent()
		{
			GoogleSignInClient signInClient = this.MakeClient();
			this.StartActivityForResult( signInClient.SignInIntent, RC_SIGN_IN );
		}

		private GoogleSignInClient MakeClient() 
		{
			GoogleSignInOptions options = MakeSignInOptions();
			return GoogleSignIn.GetClient(this, options);
		}

		private static GoogleSignInOptions MakeSignInOptions() 
		{
			// Default games sign-in plus the snapshot scope; IsGPGSignedIn and every client use
			// this same set, so the scope check matches what was requested.
			return new GoogleSignInOptions
				.Builder(GoogleSignInOptions.DefaultGamesSignIn)
				.RequestScopes(GamesClass.ScopeGamesSnapshots)
				.Build();
		}

		protected override void OnActivityResult( int requestCode, Result resultCode, Intent data)            
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (requestCode == RC_SIGN_IN)
			{
				GoogleSignInResult result = GoogleSignInApi.GetSignInResultFromIntent(data);
				HandleSignInResult(result);
				// Cleared whatever the outcome, ending the attempt SignInSilently started.
				signing_in = false;
			}
		}

		private GoogleProfile HandleSignInResult(GoogleSignInResult result) 
		{
			if (result.IsSuccess)
			{
				var account = result.SignInAccount;
				googleProfile = new GoogleProfile(account);
				this.OnSignInSucceeded();
			}
			else
			{
				this.OnSignInFailed();
			}

			// On failure this is the earlier profile, which may be null.
			return googleProfile;
		}

		internal void StartExplicitSignOut()
		{
			GoogleSignInClient client = MakeClient();
			client.SignOut();
		}
	}
}
