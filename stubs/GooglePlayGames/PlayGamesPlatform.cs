// Stand-in for Google Play Games: activating it makes Social.localUser a PlayGamesLocalUser over the engine's
// local sign-in, whose Email is SOCIAL_USER_EMAIL or made from the signed-in user's name.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static readonly PlayGamesPlatform Instance = new PlayGamesPlatform();
		public static bool DebugLogEnabled { get; set; }

		public static void InitializeInstance(PlayGamesClientConfiguration configuration) { Debug.Log("[PlayGames] InitializeInstance"); }

		/// <summary>
		/// Unlike the Google Play Games plug-in, whose Activate makes its platform Social.Active,
		/// this only wraps Social.localUser; Social.Active is left as it was.
		/// </summary>
		public static PlayGamesPlatform Activate()
		{
			if (!(Social.localUser is PlayGamesLocalUser)) Social.localUser = new PlayGamesLocalUser(Social.localUser);
			return Instance;
		}

		public void SignOut()
		{
			var user = Social.localUser as PlayGamesLocalUser;
			if (user != null) user.signedOut = true;
			Debug.Log("[PlayGames] SignOut");
		}
	}

	public class PlayGamesLocalUser : ILocalUser
	{
		readonly ILocalUser engineUser;
		internal bool signedOut;

		internal PlayGamesLocalUser(ILocalUser engineUser) { this.engineUser = engineUser; }

		public void Authenticate(Action<bool> callback)
		{
			signedOut = false;
			engineUser.Authenticate(callback);
		}

		public bool authenticated { get { return !signedOut && engineUser.authenticated; } }
		public string id { get { return engineUser.id; } }
		public string userName { get { return engineUser.userName; } }

		public string Email
		{
			get { return authenticated ? Environment.GetEnvironmentVariable("SOCIAL_USER_EMAIL") ?? userName + "@localhost" : ""; }
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}
