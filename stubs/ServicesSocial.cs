// Plain stand-in for the sign-in service: Unity's Social API (UnityEngine.Social and
// UnityEngine.SocialPlatforms) and the Google Play Games platform (GooglePlayGames). Written from
// how the game's scripts call them. Records are kept in memory only; no leaderboard or achievement
// id is ever printed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface IAchievement
	{
		string id { get; }
		double percentCompleted { get; }
		bool completed { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void LoadAchievements(Action<IAchievement[]> callback);
		void ShowAchievementsUI();
	}

	// The platform before any other is activated: never signed in, every call answers false.
	internal sealed class LocalPlatform : ISocialPlatform, ILocalUser
	{
		public ILocalUser localUser { get { return this; } }

		public bool authenticated { get { return false; } }

		public void Authenticate(Action<bool> callback)
		{
			Host.Report("Social: sign-in failed, no platform");
			callback?.Invoke(false);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			callback?.Invoke(false);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			callback?.Invoke(false);
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			callback?.Invoke(new IAchievement[0]);
		}

		public void ShowAchievementsUI()
		{
			Host.Report("Social: achievements not shown, signed out");
		}
	}

	internal sealed class Achievement : IAchievement
	{
		public string id { get; set; }
		public double percentCompleted { get; set; }
		public bool completed { get { return percentCompleted >= 100.0; } }
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	// Only so that the namespace exists: the game names it but uses nothing from it.
	internal static class GameCenterPlaceholder
	{
	}
}

namespace GooglePlayGames
{
	public sealed class PlayGamesPlatform : ISocialPlatform, ILocalUser
	{
		static PlayGamesPlatform s_instance;

		// The service's records, kept across sign-outs, emptied by Host.ResetServices.
		internal static readonly Dictionary<string, long> s_scores = new Dictionary<string, long>();
		internal static readonly Dictionary<string, double> s_percents = new Dictionary<string, double>();
		// Ids in the order first recorded, so the shown list keeps a stable order.
		internal static readonly List<string> s_achievementOrder = new List<string>();
		internal static bool s_signedIn;

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new PlayGamesPlatform();
				}
				return s_instance;
			}
		}

		public static void Activate()
		{
			Social.Active = Instance;
		}

		public ILocalUser localUser { get { return this; } }

		public bool authenticated { get { return s_signedIn; } }

		/// <summary>
		/// Answered on the next frame, as a sign-in service answers later rather than within the
		/// call.
		/// </summary>
		public void Authenticate(Action<bool> callback)
		{
			Engine.s_nextFrame.Add(() =>
			{
				s_signedIn = !Host.SignInFails;
				Host.Report(s_signedIn ? "Play Games: signed in" : "Play Games: sign-in failed");
				callback?.Invoke(s_signedIn);
			});
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (!s_signedIn)
			{
				Host.Report("Play Games: score " + score.ToString(CultureInfo.InvariantCulture) + " not posted, signed out");
				callback?.Invoke(false);
				return;
			}
			long best;
			if (!s_scores.TryGetValue(board, out best) || score > best)
			{
				s_scores[board] = score;
			}
			Host.Report("Play Games: score " + score.ToString(CultureInfo.InvariantCulture) + " posted");
			callback?.Invoke(true);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (!s_signedIn)
			{
				Host.Report("Play Games: achievement progress " + Percent(progress) + " not posted, signed out");
				callback?.Invoke(false);
				return;
			}
			double percent;
			if (!s_percents.TryGetValue(achievementID, out percent))
			{
				s_achievementOrder.Add(achievementID);
				s_percents[achievementID] = progress;
			}
			else if (progress > percent)
			{
				s_percents[achievementID] = progress;
			}
			Host.Report("Play Games: achievement progress " + Percent(progress));
			callback?.Invoke(true);
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (!s_signedIn)
			{
				callback?.Invoke(new IAchievement[0]);
				return;
			}
			List<IAchievement> list = new List<IAchievement>();
			foreach (string id in s_achievementOrder)
			{
				list.Add(new Achievement { id = id, percentCompleted = s_percents[id] });
			}
			callback?.Invoke(list.ToArray());
		}

		public void ShowLeaderboardUI(string board)
		{
			if (!s_signedIn)
			{
				Host.Report("Play Games: leaderboard not shown, signed out");
				return;
			}
			long best;
			if (board != null && s_scores.TryGetValue(board, out best))
			{
				Host.Report("Play Games: leaderboard shown, best score " + best.ToString(CultureInfo.InvariantCulture));
			}
			else
			{
				Host.Report("Play Games: leaderboard shown, no score");
			}
		}

		public void ShowAchievementsUI()
		{
			if (!s_signedIn)
			{
				Host.Report("Play Games: achievements not shown, signed out");
				return;
			}
			if (s_achievementOrder.Count == 0)
			{
				Host.Report("Play Games: achievements shown, none started");
				return;
			}
			List<string> percents = new List<string>();
			foreach (string id in s_achievementOrder)
			{
				percents.Add(Percent(s_percents[id]));
			}
			Host.Report("Play Games: achievements shown, " + string.Join(" ", percents));
		}

		static string Percent(double percent)
		{
			return percent.ToString("0.##", CultureInfo.InvariantCulture) + "%";
		}

		internal static void Reset()
		{
			s_instance = null;
			s_signedIn = false;
			s_scores.Clear();
			s_percents.Clear();
			s_achievementOrder.Clear();
		}
	}
}

namespace UnityEngine
{
	// The game names Social with only UnityEngine in use, so it lives there; the platform types it
	// answers are in UnityEngine.SocialPlatforms.
	public static class Social
	{
		static ISocialPlatform s_active = new LocalPlatform();

		public static ISocialPlatform Active
		{
			get { return s_active; }
			internal set { s_active = value; }
		}

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Active.ReportScore(score, board, callback);
		}

		internal static void Reset()
		{
			s_active = new LocalPlatform();
		}
	}

	public static partial class Host
	{
		/// <summary>
		/// When set, Play Games sign-in answers failure (the host's sign-in-fails start option).
		/// </summary>
		public static bool SignInFails { get; set; }

		/// <summary>
		/// Whether the Play Games user is signed in.
		/// </summary>
		public static bool SignedIn { get { return PlayGamesPlatform.s_signedIn; } }

		/// <summary>
		/// Whether PlayGamesPlatform.Activate has made Play Games the active social platform.
		/// </summary>
		public static bool PlayGamesActive { get { return Social.Active is PlayGamesPlatform; } }

		/// <summary>
		/// Each leaderboard's best score, by leaderboard id (a live, read-only view; never printed).
		/// </summary>
		public static IReadOnlyDictionary<string, long> LeaderboardScores { get; } =
			new ReadOnlyDictionary<string, long>(PlayGamesPlatform.s_scores);

		/// <summary>
		/// Each achievement's percent, by achievement id (a live, read-only view; never printed).
		/// </summary>
		public static IReadOnlyDictionary<string, double> AchievementPercents { get; } =
			new ReadOnlyDictionary<string, double>(PlayGamesPlatform.s_percents);

		/// <summary>
		/// Ends the Play Games session as if it were lost; the service keeps its records.
		/// </summary>
		public static void SignOut()
		{
			if (PlayGamesPlatform.s_signedIn)
			{
				PlayGamesPlatform.s_signedIn = false;
				Report("Play Games: signed out");
			}
		}
	}
}
