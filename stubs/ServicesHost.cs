// The host's side of the outside-service stand-ins (sign-in, billing, ads, recorder), for the
// example and the tests only: putting them back to how a fresh player starts.
using GooglePlayGames;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;

namespace UnityEngine
{
	public static partial class Host
	{
		/// <summary>
		/// Puts every service stand-in back to its start: signed out, Play Games not activated,
		/// records emptied, sign-in not set to fail, no store listener, ads supported and not
		/// initialised, Everyplay not recording with no metadata and no event handlers.
		/// </summary>
		public static void ResetServices()
		{
			SignInFails = false;
			Social.Reset();
			PlayGamesPlatform.Reset();
			UnityPurchasing.Reset();
			Advertisement.Reset();
			Everyplay.Reset();
		}
	}
}
