using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
public class GameAchievements
{
	//struct for storing our achievements
    public struct AchievementInfo
    {
		public string name;
		public string id;
		public int steps;
		public int progress;
    };

	public const int s_knMaxAchievements = 5;


	private static int s_nAchievementCount = 0;
	private static AchievementInfo[] s_arrAchievements = new AchievementInfo[s_knMaxAchievements];
	private static float s_fTimer = 0.0f;
   
    //This is where you hardcode all your achievements info
    public static void Initialise()
	{
		// Ids are matched by exact string compare in SetPercentComplete and IncrementAchievement,
		// so these must equal the ids the social service returns.
		AddAchievement("Dedicated Driver", "CggIqfT4wBIQAhAF", 200);
		AddAchievement("Treasure Hunter", "CggIqfT4wBIQAhAG", 50);
		AddAchievement("Super Power", "CggIqfT4wBIQAhAH", 1);
		AddAchievement("High Scorer", "CggIqfT4wBIQAhAI", 1);
		AddAchievement("Challenger", "CggIqfT4wBIQAhAJ", 1);
	}


	//adds an achievements info to our list
	public static void AddAchievement(string name, string id, int steps, int progress = 0)
	{
		// Extra achievements past the limit are dropped with only a log line, and later lookups
		// for their ids silently do nothing.
		if(s_nAchievementCount >= s_knMaxAchievements)
		{
			Debug.Log("Maximum achievements reached");
			return;
		}

		s_arrAchievements[s_nAchievementCount].name = name;
		s_arrAchievements[s_nAchievementCount].id = id;
		s_arrAchievements[s_nAchievementCount].steps = steps;
		s_arrAchievements[s_nAchievementCount].progress = progress;
		++s_nAchievementCount;
	}


	//calls the Game center Hook to fetch the players achievements.
	public static void Fetch()
	{
		if(Social.Active.localUser.authenticated)
		{
			// The results arrive in a callback; each one raises local progress, never lowers it, and
			// is not reported back.
			Social.Active.LoadAchievements((achievements) => AchievementsLoaded(achievements));
		}
	}


	private static void AchievementsLoaded(IAchievement[] achievements)
	{
		for (int i = 0; i < achievements.Length; ++i)
		{
			if(achievements[i].completed)
			{
				SetPercentComplete(achievements[i].id, 100);
			}
			else
			{
				SetPercentComplete(achievements[i].id, achievements[i].percentCompleted);
			}
		}
	}


	private static void ReportProgressResult(bool result)
	{
	}


	//Sets an Achievement to any percent complete
	//id: achievement id
	//percent: perecentage
	//report: if true, will send report to Game Center
	public static void SetPercentComplete(string id, double percent, bool report = false)
	{
		// Unknown ids fall through the loop and are ignored.
		for (int i = 0; i < s_nAchievementCount; ++i)
		{
			if(id.CompareTo(s_arrAchievements[i].id) == 0)
			{
				// Once progress reaches steps, the achievement is frozen and no further percent or
				// report is sent.
				if(s_arrAchievements[i].progress >= s_arrAchievements[i].steps)
				{
					//already completed
					return;
				}

				if(percent >= 100.0)
				{
					s_arrAchievements[i].progress = s_arrAchievements[i].steps;
				}
				else
				{
					// Progress truncates toward zero, e.g. 200 steps at 33.9 percent gives 67. A lower
					// percent, such as a fetch older than unreported local steps, keeps the local count.
					s_arrAchievements[i].progress = Mathf.Max(s_arrAchievements[i].progress, (int)((double)s_arrAchievements[i].steps * percent * 0.01));
				}

				if (report && Social.localUser.authenticated)
				{
                    Social.Active.ReportProgress(id, percent, ReportProgressResult);
				}
				return;
			}
		}
	}



	//Increments progress of an achievement by steps amount.
	//id: achievement id
	//step: cals to progress
	//report: if true, will send report to Game Center	
	public static void IncrementAchievement(string id, int steps, bool report = false)
	{		
		for (int i = 0; i < s_nAchievementCount; ++i)
		{
			if(id.CompareTo(s_arrAchievements[i].id) == 0)
			{
				if(s_arrAchievements[i].progress >= s_arrAchievements[i].steps)
				{
					//already completed
					return;
				}
				// Steps are added without a cap, so progress may exceed steps; the report below
				// still caps the percentage at 100.
				s_arrAchievements[i].progress += steps;
				if (report && Social.localUser.authenticated)
				{
					double percentage = 100.0;
					if(s_arrAchievements[i].progress < s_arrAchievements[i].steps)
					{
						// Example: 30 of 50 steps reports 60 percent.
						percentage = ((double)s_arrAchievements[i].progress / (double)s_arrAchievements[i].steps) * 100.0;
					}
                    Social.Active.ReportProgress(id, percentage, ReportProgressResult);
				}
				return;
			}
		}
	}


	//Call this when you want to Refresh the achievements at a certain interval.
	//We may want to spread out our calls to the Game Center Service to refresh instead
	//of constantly repulling
	public static void Update()
	{
		s_fTimer += Time.deltaTime;
	}


	//Call this every time a player finishes a run
	//Will sync achievement progress every 3 minutes
	public static void OnRunEnd()
	{
		// The timer only advances when Update is called, so without that call this never fetches.
		if(s_fTimer > 180.0f)
		{
			// The timer is reset before fetching, so an unauthenticated user waits another 180
			// seconds before the next try.
			s_fTimer = 0.0f;
			Fetch();
		}
	}
}
