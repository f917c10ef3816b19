// Plain stand-in for Unity Ads (UnityEngine.Advertisements), written from how the game's scripts
// call it. Supported; Initialize makes it initialised and ready; Show plays no ad and answers
// Failed unless a test set the next result with Host.SetNextAdResult.
using System;
using UnityEngine.Advertisements;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished,
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		internal static bool s_supported = true;
		internal static bool s_initialized;
		internal static bool s_ready;
		internal static ShowResult? s_nextResult;

		public static bool isSupported { get { return s_supported; } }
		public static bool isInitialized { get { return s_initialized; } }
		public static bool isShowing { get { return false; } }

		public static void Initialize(string gameId)
		{
			if (!s_supported)
			{
				Host.Report("Unity Ads: not supported, not initialised");
				return;
			}
			s_initialized = true;
			s_ready = true;
			Host.Report("Unity Ads: initialised");
		}

		public static bool IsReady()
		{
			return s_initialized && s_ready;
		}

		/// <summary>
		/// Plays no ad; answers at once through the options' resultCallback.
		/// </summary>
		public static void Show(ShowOptions options)
		{
			ShowResult result = s_nextResult ?? ShowResult.Failed;
			s_nextResult = null;
			Host.Report("Unity Ads: show → " + result);
			if (options != null && options.resultCallback != null)
			{
				options.resultCallback(result);
			}
		}

		internal static void Reset()
		{
			s_supported = true;
			s_initialized = false;
			s_ready = false;
			s_nextResult = null;
		}
	}
}

namespace UnityEngine
{
	public static partial class Host
	{
		/// <summary>
		/// The result the next Advertisement.Show answers (that call only; Failed afterwards).
		/// </summary>
		public static void SetNextAdResult(ShowResult result)
		{
			Advertisement.s_nextResult = result;
		}

		/// <summary>
		/// Puts the ads stand-in in a state: supported or not, initialised or not, ready or not.
		/// </summary>
		public static void SetAds(bool supported, bool initialised, bool ready)
		{
			Advertisement.s_supported = supported;
			Advertisement.s_initialized = initialised;
			Advertisement.s_ready = ready;
		}
	}
}
