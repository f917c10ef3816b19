/*
 * Acts as the scene's central controller: a MonoBehaviour that registers itself as a static
 * singleton in Start and keeps process-wide state in statics, such as user data, volumes, the
 * quality choice, the trial timer and the last leaderboard posts. Awake must run first, because it
 * allocates the UserData objects that Start then initialises and loads. Start also picks the
 * starting world and builds the celebration bitmask. Update drives each frame's work: challenges,
 * achievements, ads, the trial countdown, the game-over reveal, the delayed stop of the Everyplay
 * recording, the login check and the Escape key. OnRunStart and OnRunEnd bracket a run, and the
 * run snapshot stored at the end becomes the recording's metadata.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using GooglePlayGames;

public class Game : MonoBehaviour
{
    /// <summary>
    /// Serializable so the m_fonts array can be filled in the inspector; entries are looked up by
    /// index through GetFont, and index 0 is the fallback.
    /// </summary>
    [System.Serializable]
    public struct FontInfo
    {
        public Font font;
        public int pointSize;
        public Color color;
        public float outlineSize;
        public Color oulineColor;
    }

    [SerializeField]
    private GameCamera m_gameCamera;
    [SerializeField]
    private World m_world;
    /// <summary>
    /// Taken from m_world in Start and left null when there is no world, in which case OnRestart
    /// does nothing.
    /// </summary>
    private WorldMesh m_worldMesh;
    [SerializeField]
    private WorldInfo[] m_worldInfoList;
    [SerializeField]
    GameObject m_playerObject;
    /// <summary>
    /// Resolved from m_playerObject in Start or replaced by SetPlayer; while it is null, Update
    /// skips all per-state handling.
    /// </summary>
    private Player m_player;
    [SerializeField]
    private WorldDirectionalLight m_light;
    [SerializeField]
    private Material m_invincibleMaterial;
    [SerializeField]
    FontInfo[] m_fonts;
    // sound
    [SerializeField]
    AudioSource m_audioSource;
    [SerializeField]
    public AudioSource m_musicSource;
    [SerializeField]
    AudioClip m_menuButtonSound;
    [SerializeField]
    AudioClip m_pickupSound;
    [SerializeField]
    AudioClip m_explosionSound;
    // effects
    [SerializeField]
    private ParticleSystem m_windEmitter;
    [SerializeField]
    private GameObject m_challengeMainDisplay;
    [SerializeField]
    private ParticleSystem[] m_celebrationEmitterList;
    /// <summary>
    /// Each flag is a distinct bit, so they combine into m_nCelebrationFlags and into
    /// FirePartyCannon's argument, which fires only when the two share a bit.
    /// </summary>
    public const int knCelebrationFlagAnnouncement = 1 << 0;
    public const int knCelebrationFlagNewChallenge = 1 << 1;
    public const int knCelebrationFlagHighScore = 1 << 2;
    public const int knCelebrationFlagObjective = 1 << 3;
    /// <summary>
    /// Aliases of the celebration bits for callers; the high-score bit has no alias here.
    /// </summary>
    public static class CannonTriggerType
    {
        public const int Announcement = knCelebrationFlagAnnouncement;
        public const int ChallengeProgress = knCelebrationFlagObjective;
        public const int ChallengeComplete = knCelebrationFlagNewChallenge;
    }
    [SerializeField]
    private bool m_bAllowAnnouncementCelebration;
    [SerializeField]
    private bool m_bAllowNewChallengeCelebration;
    [SerializeField]
    private bool m_bAllowHighScoreCelebration;
    [SerializeField]
    private bool m_bAllowObjectiveCelebration;
    /// <summary>
    /// Built in Start from the four m_bAllow fields and zero before that, so every FirePartyCannon
    /// call made before Start returns early.
    /// </summary>
    private int m_nCelebrationFlags;
    // layers
    public  const int knLayerTerrain = 8;
    public  const int knLayerTerrainMask = (1 << knLayerTerrain);
    public  const int knLayerUI = 5;
    public const int knLayerUIMask = (1 << knLayerUI);
    public const int knLayerObjects = 9;
    public const int knLayerObjectsMask = (1 << knLayerObjects);
    public const int knLayerTerrainObjects = 10;
    public const int knLayerTerrainObjectsMask = (1 << knLayerTerrainObjects);
    /// <summary>
    /// Unlike the other knLayer names, this already holds a shifted value, 2048, so it is used as a
    /// mask.
    /// </summary>
    public const int knLayerCabinet = (1 << 11);
    /// <summary>
    /// 256 | 1024 = 1280 for terrain, while the next line gives 512 | 1024 = 1536 for objects;
    /// layer 10 falls in both masks.
    /// </summary>
    public const int knLayerAllTerrainMask = (knLayerTerrainMask | knLayerTerrainObjectsMask);
    public const int knLayerAllObjectsMask = (knLayerObjectsMask | knLayerTerrainObjectsMask);
    // video
    private bool m_bAllowEveryplayRecording = false;
    /// <summary>
    /// Seconds left before Update stops the recording; Update counts down only while this is
    /// positive, so 0 means no stop is scheduled.
    /// </summary>
    private float m_fDelayEveryplayRecordingEnd = 0.0f;
    /// <summary>
    /// Both flags are read and then cleared in RecordingStoppedDelegate, which finishes a restart
    /// or upload that had to wait for the stop.
    /// </summary>
    private bool m_bRestartRecordingAfterStopped = false;
    private bool m_bUploadRecordingAfterStopped = false;

    /// <summary>
    /// With a value of 1, only slot 0 exists; GetUserData(nId) falls back to slot 0 for any index
    /// out of range.
    /// </summary>
    private const int k_nMaxUsers = 1;
    static Game s_instance = null;
    /// <summary>
    /// The array's slots are null until Awake fills them, so GetUserData returns null before then.
    /// </summary>
    static UserData[] s_userData = new UserData[k_nMaxUsers];
    static int s_nUiLevel = 0;
    public static class UiLevel
    {
        public const int Full = 0;
        public const int Minimal = 1;
    }
    /// <summary>
    /// Statics, so they outlive this component. Neither setter clamps its value.
    /// </summary>
    static float s_fVolume = 0.8f;
    static float s_fMusicVolume = 1.0f;
    static bool s_bIsVFXOn = true;
    /// <summary>
    /// Replaced in Awake by the index of the quality level named "Simple" when one exists;
    /// otherwise it stays 2. s_nLowGraphics, index 0, is the lowest quality level.
    /// </summary>
    static int s_nDefaultGraphics = 2;
    static int s_nLowGraphics = 0;
    [SerializeField]
    private float m_fSpeedBoostTime = 3.0f;
    [SerializeField]
    private float m_fSpeedBoostAmount = 0.75f;
    [SerializeField]
    private float m_fJumpBoostSpeedTime = 1.0f;
    [SerializeField]
    private float m_fJumpBoostAmount = 4.0f;
    [SerializeField]
    private float m_fMonsterTime = 8.0f;
    [SerializeField]
    private float m_fMonsterAmount = 3.0f;
    [SerializeField]
    private float m_fFlyTime = 8.0f;
    [SerializeField]
    private float m_fFlyHeight = 4.0f;
    [SerializeField]
    private float m_fFlySpeedAmount = 0.3f;
    /// <summary>
    /// Four minutes, in seconds.
    /// </summary>
    [SerializeField]
    private float m_fAdTime = 4 * 60.0f;
    private bool m_bUserRecordingEnabled = true;
    [SerializeField]
    private Vector3 m_v3WindPower = new Vector3(0.3f, 0.0f, 3.0f);
    /// <summary>
    /// Created in Awake, so ResetTrialTime and EndTrial must not run before it.
    /// </summary>
    private static PFloat s_fTrialTime = null;
    private FrameRateTester m_frameRateTester;
    private bool m_bEnableGOText = true;
    private static bool s_bTrackPlatformLogin = true;
    private static bool s_bPlatformLoginAttempted = false;
    /// <summary>
    /// PostScore and PostRank keep a confirmed value (s_nLastLeaderboardScore, s_nLastRank) and a
    /// pending value (the Posted fields); a callback copies pending to confirmed only on success,
    /// so a failed post is tried again on the next call.
    /// </summary>
    private static string s_strLastLeaderboardPosted = string.Empty;
    private static int s_nLastLeaderboardScore = 0;
    private static int s_nLastLeaderboardScorePosted = 0;
    private static int s_nLastRankPosted = 0;
    private static int s_nLastRank = 0;
    public float GetAdTime()
    {
        return m_fAdTime;
    }
    public Material GetInvincibleMaterial()
    {
        return m_invincibleMaterial;
    }
    /// <summary>
    /// Reads m_fonts[0] directly, so an empty array throws IndexOutOfRangeException.
    /// </summary>
    public FontInfo GetDefaultFont()
    {
        return m_fonts[0];
    }
    /// <summary>
    /// With three fonts, GetFont(5) or GetFont(-1) returns m_fonts[0].
    /// </summary>
    public FontInfo GetFont(int id)
    {
        if (id >= 0 && id < m_fonts.Length)
        {
            return m_fonts[id];
        }
        return m_fonts[0];
    }
    public AudioClip GetMenuButtonSound()
    {
        return m_menuButtonSound;
    }
    public AudioClip GetPickupSound()
    {
        return m_pickupSound;
    }
    public AudioClip GetExplosionSound()
    {
        return m_explosionSound;
    }
    public ParticleSystem GetWindEmitter()
    {
        return m_windEmitter;
    }
    public Vector3 GetWindPower()
    {
        return m_v3WindPower;
    }
    public static UserData GetUserData()
    {
        return s_userData[0];
    }
    public static UserData GetUserData(int nId)
    {
        if (nId >= 0 && nId < k_nMaxUsers)
        {
            return s_userData[nId];
        }
        return s_userData[0];
    }
    public static int GetUiLevel()
    {
        return s_nUiLevel;
    }
    public static void SetUiLevel(int nLevel)
    {
        s_nUiLevel = nLevel;
    }
    public static float GetVolume()
    {
        return s_fVolume;
    }
    public static void SetVolume(float fVolume)
    {
        s_fVolume = fVolume;
    }
    public static float GetMusicVolume()
    {
        return s_fMusicVolume;
    }
    /// <summary>
    /// Also pushes the new value to the music source now playing. SetVolume does not do this, since
    /// PlayClip reads the effects volume only when it starts a clip.
    /// </summary>
    public static void SetMusicVolume(float fVolume)
    {
        s_fMusicVolume = fVolume;
        Game game = Game.GetInstance();
        if (game != null && game.m_musicSource != null)
        {
            game.m_musicSource.volume = s_fMusicVolume;
        }
    }
    public static void ResetTrialTime()
    {
        // Draws a random length between 210 and 240 seconds, then has the game-over HUD refresh
        // its display.
        s_fTrialTime.Set(UnityEngine.Random.Range(3.5f * 60.0f, 4 * 60.0f));
        if (GameOverHud.GetInstance())
        {
            GameOverHud.GetInstance().OnItemPurchased();
        }
    }
    public static void EndTrial()
    {
        s_fTrialTime.Set(0.0f);
    }
    /// <summary>
    /// Returns true whatever the trial timer holds.
    /// </summary>
    public static bool IsInTrial()
    {
        return true;
    }

    /// <summary>
    /// Snapshot of the last finished run, filled in OnRunEnd and sent as Everyplay metadata by
    /// SetEveryplayMetaData.
    /// </summary>
    struct RunInfo
    {
        public string worldName;
        public string vehicle;
        public PInt score;
        public PInt challengeRank;
    }

    RunInfo m_runInfo;
    private bool m_bSocialFailureMessageShown = false;

    /// <summary>
    /// The PInt objects are created only on the first call; later calls reuse them and reset every
    /// field to empty or zero.
    /// </summary>
    void InitialiseRunInfo()
    {
        if (m_runInfo.score == null)
        {
            m_runInfo.score = new PInt();
        }
        if (m_runInfo.challengeRank == null)
        {
            m_runInfo.challengeRank = new PInt();
        }
        m_runInfo.worldName = string.Empty;
        m_runInfo.vehicle = string.Empty;
        m_runInfo.score.Set(0);
        m_runInfo.challengeRank.Set(0);
    }

    /// <summary>
    /// s_instance is set here, not in Awake, so GetInstance returns null to code running in other
    /// objects' Awake.
    /// </summary>
    void Start()
    {
        s_instance = this;
        if (m_world != null)
        {
            m_worldMesh = m_world.GetWorldMesh();

            // make a random world the first world
            if (m_worldInfoList.Length > 0)
            {
                WorldInfo worldInfo = m_worldInfoList[UnityEngine.Random.Range(0, m_worldInfoList.Length)];
                int nSafeMax = 0;
                string strWorldIAP = worldInfo.GetIAP();
                // Re-rolls while the picked world has an empty or null IAP string, so the starting
                // world is always one that carries an IAP value. After more than three re-rolls
                // the entries are taken in order, from the first, until one has an IAP value.
                while (strWorldIAP == null || strWorldIAP.Length < 1)
                {
                    worldInfo = m_worldInfoList[UnityEngine.Random.Range(0, m_worldInfoList.Length)];
                    strWorldIAP = worldInfo.GetIAP();
                    ++nSafeMax;
                    if (nSafeMax > 3)
                    {
                        // The fourth re-roll sets nSafeMax to 4, which reads index 0; the next
                        // reads index 1, and the modulo wraps past the last entry.
                        worldInfo = m_worldInfoList[(nSafeMax - 4) % m_worldInfoList.Length];
                        strWorldIAP = worldInfo.GetIAP();
                    }
                }
                m_world.SetWorldInfo(worldInfo);

                // Ids are set to array indices so that GetWorldInfo(id) returns the entry carrying
                // that id.
                for (int i = 0; i < m_worldInfoList.Length; ++i)
                {
                    m_worldInfoList[i].SetId(i);
                }
            }
        }

        for (int i = 0; i < k_nMaxUsers; ++i)
        {
            // Every slot is initialised, but only slot 0 is loaded from storage.
            s_userData[i].Initialise();
        }
        s_userData[0].Load();

        if (m_player == null && m_playerObject != null)
        {
            m_player = m_playerObject.GetComponent<Player>();
        }

        // parse celebration settings
        m_nCelebrationFlags = 0;
        if (m_bAllowAnnouncementCelebration)
        {
            m_nCelebrationFlags |= knCelebrationFlagAnnouncement;
        }
        if (m_bAllowNewChallengeCelebration)
        {
            m_nCelebrationFlags |= knCelebrationFlagNewChallenge;
        }
        if (m_bAllowHighScoreCelebration)
        {
            m_nCelebrationFlags |= knCelebrationFlagHighScore;
        }
        if (m_bAllowObjectiveCelebration)
        {
            m_nCelebrationFlags |= knCelebrationFlagObjective;
        }

        Admanager.Initialise();
        Everyplay.Initialize();

        GameAchievements.Initialise();

        // The tester is added only until user data records that the frame-rate test has been
        // completed.
        if (s_userData[0].m_nFrameRateTestComplete.Get() == 0)
        {
            m_frameRateTester = gameObject.AddComponent<FrameRateTester>();
        }

        InitialiseRunInfo();
    }

    /// <summary>
    /// Shares the AuthenticatedSocial callback with the automatic login in OnFlyInComplete.
    /// </summary>
    public void AuthenticateSocialUser()
    {
        Social.Active.localUser.Authenticate(AuthenticatedSocial);
    }

    /// <summary>
    /// Shown at most once per Game instance. The flag is set only when the HUD exists, so a failure
    /// with no HUD can still show the message later. Any open message box is force-closed first.
    /// </summary>
    void ShowSocialLoginFailureMessage()
    {
        if (!s_bTrackPlatformLogin)
        {
            return;
        }
        if (m_bSocialFailureMessageShown)
        {
            return;
        }
        GameHud hud = GameHud.GetInstance();
        if (hud != null)
        {
            if (hud.GetMessageBox() != null)
            {
                hud.GetMessageBox().ForceClose();
            }
            hud.MessageBox("Google Play", "Google Play Games failed to login.\nYou can login again with the leaderboard and achievement buttons.");
            m_bSocialFailureMessageShown = true;
        }
    }

    /// <summary>
    /// With login tracking on, the result is stored and saved: a cancel makes OnFlyInComplete skip
    /// automatic login later. Setting s_bPlatformLoginAttempted lets Update's sign-out check begin.
    /// </summary>
    void AuthenticatedSocial(bool bSuccess)
    {
        if (bSuccess)
        {
            GameAchievements.Fetch();
        }

        if (s_bTrackPlatformLogin)
        {
            if (bSuccess)
            {
                s_userData[0].m_nPlatformAutoLogin.Set(UserData.k_nPlatformLoginAccepted);
            }
            else
            {
                s_userData[0].m_nPlatformAutoLogin.Set(UserData.k_nPlatformLoginCancelled);
                ShowSocialLoginFailureMessage();
            }
            s_userData[0].Save();
        }
        if (GameOverHud.GetInstance() != null)
        {
            GameOverHud.GetInstance().UpdateLeaderboardButtons();
        }

        s_bPlatformLoginAttempted = true;
    }

    /// <summary>
    /// Each missing link in the chain from instance to world, world info and leaderboard id makes
    /// this return without opening any UI.
    /// </summary>
    public static void ShowWorldLeaderboard()
    {
        Game game = Game.GetInstance();
        if (game == null)
        {
            return;
        }
        World world = game.GetWorld();
        if (world == null)
        {
            return;
        }
        WorldInfo worldInfo = world.GetWorldInfo();
        if (worldInfo == null)
        {
            return;
        }
        string strScoreId = worldInfo.GetLeaderboard();
        if (strScoreId == null)
        {
            return;
        }
        PlayGamesPlatform.Instance.ShowLeaderboardUI(strScoreId);
    }
    public static void ShowChallengeLeaderboard()
    {
        string ss = "oüðÎ$\u001FÌPÃ5åÀ\u0010\t+×";
        // The id passes through Iap.DecryptString with key 44; PostRank uses the same string and
        // key, so rank is posted to and shown from one leaderboard.
        PlayGamesPlatform.Instance.ShowLeaderboardUI(Iap.DecryptString(44, ss));
    }
    public static void ShowAchievements()
    {
        PlayGamesPlatform.Instance.ShowAchievementsUI();
    }
    private static void PostScoreCB(bool bSuccess)
    {
        if (bSuccess)
        {
            s_nLastLeaderboardScore = s_nLastLeaderboardScorePosted;
        }
    }
    /// <summary>
    /// Posts the stored high score, not this run's score. With a confirmed 1200 and a high score of
    /// 1500 it posts 1500, and 1500 becomes confirmed on success; a later call with the high score
    /// still 1500 posts nothing. Changing to another leaderboard id resets the baseline to 0.
    /// </summary>
    public static void PostScore()
    {
        Game game = Game.GetInstance();
        if (game == null)
        {
            return;
        }
        World world = game.GetWorld();
        if (world == null)
        {
            return;
        }
        WorldInfo worldInfo = world.GetWorldInfo();
        if (worldInfo == null)
        {
            return;
        }
        string strScoreId = worldInfo.GetLeaderboard();
        if (strScoreId == null)
        {
            return;
        }
        if (s_strLastLeaderboardPosted != strScoreId)
        {
            s_nLastLeaderboardScore = 0;
        }
        s_strLastLeaderboardPosted = strScoreId;
        int score = s_userData[0].GetHiScore();

        if (score > s_nLastLeaderboardScore)
        {
            s_nLastLeaderboardScorePosted = score;
            Social.ReportScore(score, strScoreId, PostScoreCB);
        }
    }
    private static void PostRankCB(bool bSuccess)
    {
        if (bSuccess)
        {
            s_nLastRank = s_nLastRankPosted;
        }
    }
    /// <summary>
    /// Follows the same pending and confirmed pattern as PostScore, but reports through
    /// PlayGamesPlatform.Instance with the rank from ChallengeManager.
    /// </summary>
    public static void PostRank()
    {
        int nRank = ChallengeManager.GetRank();
        if (nRank > s_nLastRank)
        {
            s_nLastRankPosted = nRank;
            string ss = "oüðÎ$\u001FÌPÃ5åÀ\u0010\t+×";
            PlayGamesPlatform.Instance.ReportScore(nRank, Iap.DecryptString(44, ss), PostRankCB);
        }
    }

    /// <summary>
    /// The trial timer starts at 0, so Update's countdown stays idle until ResetTrialTime sets it.
    /// The UserData objects are created here for Start to initialise. SetVFX applies the chosen
    /// quality level; the restart it triggers runs only if an instance is already registered.
    /// </summary>
    void Awake()
    {
        s_fTrialTime = new PFloat(0.0f);
        if (Everyplay.IsRecordingSupported())
        {
            // Sets the flag at once when recording is already supported, instead of waiting for
            // the ReadyForRecording event.
            OnReadyForRecording(true);
        }
        Everyplay.RecordingStarted += RecordingStartedDelegate;
        Everyplay.RecordingStopped += RecordingStoppedDelegate;
        Everyplay.ReadyForRecording += OnReadyForRecording;

        Iap.Initialise();

        for (int i = 0; i < k_nMaxUsers; ++i)
        {
            s_userData[i] = new UserData();
        }

        string[] graphicNames = QualitySettings.names;
        for (int i = 0; i < graphicNames.Length; ++i)
        {
            if (graphicNames[i] == "Simple")
            {
                s_nDefaultGraphics = i;
                break;
            }
        }
        SetVFX(true);
    }

    /// <summary>
    /// Unsubscribes the handlers added in Awake, so Everyplay events do not reach a destroyed Game.
    /// </summary>
    void OnDestroy()
    {
        Everyplay.RecordingStarted -= RecordingStartedDelegate;
        Everyplay.RecordingStopped -= RecordingStoppedDelegate;
        Everyplay.ReadyForRecording -= OnReadyForRecording;
    }

    public void OnReadyForRecording(bool enabled)
    {
        m_bAllowEveryplayRecording = enabled;
        GameOverHud goHud = GameOverHud.GetInstance();
        if (goHud != null)
        {
            goHud.UpdateVideoButtons();
        }
    }

    /// <summary>
    /// Recording needs both platform readiness, from OnReadyForRecording, and the user's own
    /// setting.
    /// </summary>
    public bool AllowEveryplayRecording()
    {
        return (m_bAllowEveryplayRecording && m_bUserRecordingEnabled);
    }

    public void RecordingStartedDelegate()
    {
        m_fDelayEveryplayRecordingEnd = 0.0f;
    }

    /// <summary>
    /// A pending upload wins over a pending restart: when both are set, only the sharing modal
    /// opens, and both flags are cleared.
    /// </summary>
    public void RecordingStoppedDelegate()
    {
        if (m_bUploadRecordingAfterStopped)
        {
            Everyplay.ShowSharingModal();
        }
        else if (m_bRestartRecordingAfterStopped)
        {
            StartRecording();
        }
        m_bRestartRecordingAfterStopped = false;
        m_bUploadRecordingAfterStopped = false;
        m_fDelayEveryplayRecordingEnd = 0.0f;
    }

    /// <summary>
    /// Copies toggle.isOn into the user's recording setting.
    /// </summary>
    public void OnToggleRecording(Toggle toggle)
    {
        if (toggle.isOn)
        {
            m_bUserRecordingEnabled = true;
        }
        else
        {
            m_bUserRecordingEnabled = false;
        }
    }

    public void ToggleRecording()
    {
        m_bUserRecordingEnabled = !m_bUserRecordingEnabled;
    }

    public bool IsUserRecordingEnabled()
    {
        return m_bUserRecordingEnabled;
    }
    public void SetUserRecordingEnabled(bool enabled)
    {
        m_bUserRecordingEnabled = enabled;
    }

    public static Game GetInstance()
    {
        return s_instance;
    }

    /// <summary>
    /// The flag is set before the HUD check, so the vehicle is still taken back at the next crash
    /// even when no HUD announces the trial's end.
    /// </summary>
    private void OnTrialEnded()
    {
        m_bTrialEnded = true;
        GameHud hud = GameHud.GetInstance();
        if (hud == null)
        {
            return;
        }
        hud.Announce("Trial over", Announcer.Priority.TrialEnd);
    }

    /// <summary>
    /// Replaces the player with the first spawn prefab of the current world, placed at the respawn
    /// transform. Any missing world, info, spawn entry or prefab leaves the player unchanged.
    /// </summary>
    private void RevokeTrialVehicle()
    {
        // teleport to respawn
        if (m_world == null)
        {
            return;
        }
        WorldInfo worldInfo = m_world.GetWorldInfo();
        if (worldInfo == null)
        {
            return;
        }
        if (worldInfo.m_playersToSpawn.Length < 1)
        {
            return;
        }
        GameObject playerPrefab = worldInfo.m_playersToSpawn[0].playerPrefab;
        if (playerPrefab == null)
        {
            return;
        }
        GetInstance().SetPlayer(playerPrefab.name, m_world.GetRespawnTransform());
    }

    private bool m_bTrialEnded = false;
    /// <summary>
    /// Keeps the last non-zero frame delta, so while time is paused it holds the previous frame's
    /// value.
    /// </summary>
    public static float s_fTimeDelta = 0.0f;
    void Update()
    {
        float fDeltaTime = Time.deltaTime;
        if (fDeltaTime > 0.0f)
        {
            s_fTimeDelta = fDeltaTime;
        }

        ChallengeManager.Update();
        GameAchievements.Update();

        GameOverHud hud = GameOverHud.GetInstance();
        GameHud gameHud = GameHud.GetInstance();

        bool bRunning = false;
        if (m_player != null)
        {
            Player.State playerState = m_player.GetState();
            if (playerState == Player.State.Running)
            {
                bRunning = true;
                Admanager.Update(Time.deltaTime);

                // Counts down only during a run and only while time remains. Setting the timer to
                // exactly 0 makes OnTrialEnded fire once, because the greater-than-zero test fails
                // on later frames.
                if (s_fTrialTime.Get() > 0.0f)
                {
                    s_fTrialTime.Sub(Time.deltaTime);
                    if (s_fTrialTime.Get() <= 0.0f)
                    {
                        s_fTrialTime.Set(0.0f);
                        OnTrialEnded();
                    }
                }
            }
            else if (playerState == Player.State.Crashed)
            {
                // Taking back the trial vehicle is deferred to the crash, so the vehicle is never
                // swapped during a run.
                if (m_bTrialEnded)
                {
                    m_bTrialEnded = false;
                    RevokeTrialVehicle();
                }

                Admanager.UpdateInGameOver(Time.deltaTime);
                if (hud != null)
                {
                    // On the first crashed frame the game-over HUD is activated and
                    // m_bEnableGOText is re-armed for this crash.
                    if (!hud.gameObject.activeSelf)
                    {
                        hud.gameObject.SetActive(true);
                        hud.CancelWorldTimer();
                        m_bEnableGOText = true;
                    }
                    // Waits until the player has exploded and its squared speed is under 0.01 (a
                    // speed under 0.1). It then shows Continue once per crash and schedules the
                    // recording to stop 2 seconds later.
                    if (m_bEnableGOText && m_player.IsExploded() && m_player.GetMagnitudeSquared() < 0.01f)
                    {
                        hud.SetContinueActive(true);
                        hud.ResetWorldTimer();

                        if (m_challengeMainDisplay != null)
                        {
                            m_challengeMainDisplay.SetActive(true);
                        }
                        m_fDelayEveryplayRecordingEnd = 2.0f;

                        m_bEnableGOText = false;
                    }
                }
            }
            else if (playerState == Player.State.Ready)
            {
                Admanager.UpdateInGameOver(Time.deltaTime);
            }
        }

        if (m_fDelayEveryplayRecordingEnd > 0.0f)
        {
            m_fDelayEveryplayRecordingEnd -= Time.deltaTime;
            if (m_fDelayEveryplayRecordingEnd <= 0.0f)
            {
                EndRecording();
                m_fDelayEveryplayRecordingEnd = 0.0f;
            }
        }

        // check login status when not showing a popup
        if (s_bTrackPlatformLogin == true &&
            bRunning == false &&
            s_bPlatformLoginAttempted)
        {
            // Checked only outside a run. If the stored state says accepted but the local user is
            // no longer authenticated, the state becomes cancelled and is saved, so automatic
            // login is skipped next time.
            int nPlatformAutoLogin = s_userData[0].m_nPlatformAutoLogin.Get();
            if (nPlatformAutoLogin == UserData.k_nPlatformLoginAccepted && !Social.localUser.authenticated)
            {
                if (hud != null)
                {
                    hud.UpdateLeaderboardButtons();
                }
                s_userData[0].m_nPlatformAutoLogin.Set(UserData.k_nPlatformLoginCancelled);
                s_userData[0].Save();
            }
        }

        // Escape pauses during a run; outside a run it asks to quit only at the full UI level, and
        // it is ignored at the minimal level.
        if (gameHud != null && Input.GetKeyUp(KeyCode.Escape))
        {
            if (bRunning)
            {
                gameHud.OnPauseClicked();
            }
            else if (GetUiLevel() == UiLevel.Full)
            {
                GameMessageBox messageBox = gameHud.GetMessageBox();
                if (messageBox != null)
                {
                    messageBox.Open("Quit", "Are you sure?", GameMessageBox.Type.YesNo);
                    messageBox.SetConfirmText("Quit");
                    messageBox.SetCancelText("Cancel");
                    messageBox.AddConfirmListener(QuitGame);
                }
            }
        }
    }

    public static void QuitGame()
    {
        // Quitting is done by loading the scene named "QuitGame".
        SceneManager.LoadScene("QuitGame");
    }

    public int GetWorldInfoCount()
    {
        if (m_worldInfoList == null)
        {
            return 0;
        }
        return m_worldInfoList.Length;
    }

    /// <summary>
    /// Returns null for a missing list or an index out of range, instead of throwing.
    /// </summary>
    public WorldInfo GetWorldInfo(int id)
    {
        if (m_worldInfoList == null)
        {
            return null;
        }
        if (id < 0 || id >= m_worldInfoList.Length)
        {
            return null;
        }
        return m_worldInfoList[id];
    }

    public World GetWorld()
    {
        return m_world;
    }
    public WorldMesh GetWorldMesh()
    {
        return m_worldMesh;
    }

    public void OnCameraFollowXChange(Toggle toggle)
    {
        if (!m_gameCamera)
        {
            return;
        }
        m_gameCamera.SetFollowX(toggle.isOn);
    }

    /// <summary>
    /// Rebuilds the world mesh, then teleports the player to respawn, and does nothing unless both
    /// exist; SetVFX calls this after changing quality.
    /// </summary>
    public void OnRestart()
    {
        if (m_player != null && m_worldMesh != null)
        {
            m_worldMesh.Initialise();
            m_player.TeleportToRespawn();
        }
    }

    public void OnContinue(Button button)
    {
        if (m_player != null)
        {
            m_player.Respawn();
        }
    }

    public void OnRunStart()
    {
        // Recording support is refreshed before StartRecording, so the start uses the current
        // state.
        OnReadyForRecording(Everyplay.IsRecordingSupported());
        StartRecording();
        ChallengeManager.ResetMission();
        if (m_challengeMainDisplay != null)
        {
            m_challengeMainDisplay.SetActive(false);
        }
        GameOverHud goHud = GameOverHud.GetInstance();
        if (goHud)
        {
            goHud.SetGameOverMessage(string.Empty);
            goHud.SetContinueActive(false);
            goHud.gameObject.SetActive(false);
        }
        GameHud hud = GameHud.GetInstance();
        if (hud)
        {
            hud.OnRunStart();
        }
        ChallengeManager.OnRunStart();
        // Gates OnRunEnd, so saving, posting and achievements happen only for a run that started.
        m_bRunStarted = true;
    }

    private bool m_bRunStarted = false;

    /// <summary>
    /// The HUD and ad updates at the end run whether or not a run had started.
    /// </summary>
    public void OnRunEnd()
    {
        if (m_bRunStarted)
        {
            s_userData[0].Save();
            PostScore();
            PostRank();

            if (m_world.GetWorldInfo() != null && m_player != null)
            {
                m_runInfo.worldName = m_world.GetWorldInfo().GetName();
                m_runInfo.vehicle = m_player.GetVehicleName();
                // The score is truncated when cast: 14999.9 is stored as 14999. The achievement
                // test below compares the float, so 14999.9 falls short of 15000.
                m_runInfo.score.Set((int)m_player.GetScore());
                m_runInfo.challengeRank.Set(ChallengeManager.GetRank());

                if (m_player.GetScore() >= 15000.0f)
                {
                    GameAchievements.IncrementAchievement("CggIqfT4wBIQAhAI", 1, true);
                }
                if (ChallengeManager.GetRank() >= 15)
                {
                    GameAchievements.IncrementAchievement("CggIqfT4wBIQAhAJ", 1, true);
                }
            }
            else
            {
                // Without world info or a player, the run snapshot is zeroed rather than left from
                // an older run.
                InitialiseRunInfo();
            }
            // Incremented once for each started run, whatever the result.
            GameAchievements.IncrementAchievement("CggIqfT4wBIQAhAF", 1, true);
            GameAchievements.OnRunEnd();
        }
        m_bRunStarted = false;
        if (GameHud.GetInstance() != null)
        {
            GameHud.GetInstance().SetHiScoreText(s_userData[0].GetHiScore());
            GameHud.GetInstance().OnRunEnd();
        }
        if (GameOverHud.GetInstance() != null)
        {
            GameOverHud.GetInstance().OnItemPurchased();
            GameOverHud.GetInstance().UpdateLeaderboardButtons();
        }
        Admanager.OnRunEnd();
    }

    public void WatchVideos()
    {
        Everyplay.Show();
    }

    private void SetEveryplayMetaData()
    {
        Everyplay.SetMetadata("world", m_runInfo.worldName);
        Everyplay.SetMetadata("score", m_runInfo.score.Get());
        Everyplay.SetMetadata("challenge_rank", m_runInfo.challengeRank.Get());
        Everyplay.SetMetadata("vehicle", m_runInfo.vehicle);
    }

    /// <summary>
    /// Metadata is set before stopping. While recording, the sharing modal opens from
    /// RecordingStoppedDelegate once the stop is reported; otherwise it opens at once.
    /// </summary>
    public void UploadVideo()
    {
        SetEveryplayMetaData();
        if (AllowEveryplayRecording() && Everyplay.IsRecording())
        {
            m_bUploadRecordingAfterStopped = true;
            m_fDelayEveryplayRecordingEnd = 0.0f;
            Everyplay.StopRecording();
        }
        else
        {
            Everyplay.ShowSharingModal();
        }
    }

    /// <summary>
    /// If a recording is already running, it is stopped and the new start happens in
    /// RecordingStoppedDelegate. Clearing the delay cancels any stop still pending from a game
    /// over.
    /// </summary>
    public void StartRecording()
    {
        m_fDelayEveryplayRecordingEnd = 0.0f;
        if (AllowEveryplayRecording())
        {
            if (Everyplay.IsRecording())
            {
                m_bRestartRecordingAfterStopped = true;
                Everyplay.StopRecording();
            }
            else
            {
                Everyplay.StartRecording();
            }
        }
    }

    /// <summary>
    /// Clearing the delay first means Update will not try to stop again.
    /// </summary>
    public void EndRecording()
    {
        m_fDelayEveryplayRecordingEnd = 0.0f;
        if (AllowEveryplayRecording())
        {
            if (Everyplay.IsRecording())
            {
                Everyplay.StopRecording();
            }
        }
    }

    public Player GetPlayer()
    {
        return m_player;
    }
    /// <summary>
    /// The old player object is destroyed before the prefab, named by its Resources path, is
    /// loaded. The camera and light both follow the first Rigidbody found in the new object's
    /// children.
    /// </summary>
    public void SetPlayer(string prefab, Transform respawn)
    {
        if (m_playerObject != null)
        {
            Destroy(m_playerObject);
            m_playerObject = null;
        }
        m_playerObject = Instantiate(Resources.Load(prefab, typeof(GameObject))) as GameObject;
        m_player = null;
        m_player = m_playerObject.GetComponent<Player>();
        if (m_player != null)
        {
            m_player.SetRespawnTransform(respawn);
        }
        if (m_gameCamera != null)
        {
            m_gameCamera.SetTarget(m_playerObject.GetComponentInChildren<Rigidbody>());
        }
        if (m_light)
        {
            Rigidbody rb = m_playerObject.GetComponentInChildren<Rigidbody>();
            if (rb != null)
            {
                m_light.SetTarget(rb.transform);
            }
        }
    }

    public void OnWorldMeshChanged()
    {
        m_gameCamera.OnWorldMeshChanged();
    }

    public GameCamera GetGameCamera()
    {
        return m_gameCamera;
    }

    /// <summary>
    /// Calls both HUD singletons and the camera without null checks, so each must exist; only the
    /// player is optional.
    /// </summary>
    public void OnScreenResize()
    {
        GameHud.GetInstance().OnScreenResize();
        GameOverHud.GetInstance().OnScreenResize();
        m_gameCamera.OnScreenResize();
        if (m_player != null)
        {
            m_player.OnScreenResize();
        }
    }

    public float GetSpeedBoostTime()
    {
        return m_fSpeedBoostTime;
    }
    public float GetSpeedBoostAmount()
    {
        return m_fSpeedBoostAmount;
    }
    public float GetJumpBoostSpeedTime()
    {
        return m_fJumpBoostSpeedTime;
    }
    public float GetJumpBoostAmount()
    {
        return m_fJumpBoostAmount;
    }
    public float GetMonsterTime()
    {
        return m_fMonsterTime;
    }
    public float GetMonsterAmount()
    {
        return m_fMonsterAmount;
    }
    public float GetFlyTime()
    {
        return m_fFlyTime;
    }
    public float GetFlyHeight()
    {
        return m_fFlyHeight;
    }
    public float GetFlySpeedAmount()
    {
        return m_fFlySpeedAmount;
    }

    // music
    public void PlayMusic(AudioClip clip)
    {
        if (m_musicSource == null)
        {
            return;
        }

        // A null clip stops the music and nothing more.
        if (clip == null)
        {
            m_musicSource.Stop();
        }

        // A change of clip carries over the playback position: if the old clip was at sample
        // 44100, the new one starts at sample 44100. Asking for the clip already set leaves it
        // playing untouched.
        if (clip != null && clip != m_musicSource.clip)
        {
            int nTimeSamples = 0;
            if (m_musicSource.isPlaying)
            {
                nTimeSamples = m_musicSource.timeSamples;
            }
            m_musicSource.Stop();
            m_musicSource.clip = clip;
            m_musicSource.volume = Game.GetMusicVolume();
            m_musicSource.loop = true;
            m_musicSource.timeSamples = nTimeSamples;
            m_musicSource.Play();
        }
    }

    // sound
    public void PlayClip(AudioClip clip, bool bLoop = false)
    {
        // All effects share one source, so a new clip cuts off any clip still playing; the volume
        // is read from GetVolume each time.
        if (m_audioSource == null || clip == null)
        {
            return;
        }
        m_audioSource.clip = clip;
        m_audioSource.volume = Game.GetVolume();
        m_audioSource.loop = bLoop;
        m_audioSource.Play();
    }
    public void PlayMenuClick()
    {
        PlayClip(m_menuButtonSound, false);
    }
    public void PlayPickupSound()
    {
        PlayClip(m_pickupSound, false);
    }

    public void RestoreTransactions()
    {
        Iap.RestoreTransactions();
    }

    public void OnVisualFXToggle(Toggle toggle)
    {
        SetVFX(toggle.isOn);
    }

    /// <summary>
    /// Changes the global quality level and then restarts the world through OnRestart.
    /// </summary>
    public static void SetVFX(bool enabled)
    {
        s_bIsVFXOn = enabled;
        if (enabled)
        {
            QualitySettings.SetQualityLevel(s_nDefaultGraphics);
        }
        else
        {
            QualitySettings.SetQualityLevel(s_nLowGraphics);
        }
        if (Game.GetInstance() != null)
        {
            Game.GetInstance().OnRestart();
        }
    }

    public static bool IsVFXOn()
    {
        return s_bIsVFXOn;
    }

    /// <summary>
    /// These handlers open fixed external pages in the system browser through Application.OpenURL.
    /// </summary>
    public void GotoWebsite()
    {
        Application.OpenURL("https://www.studio.example");
    }

    public void GotoFacebook()
    {
        Application.OpenURL("https://www.facebook.com/ExampleStudio/");
    }

    public void GotoInstagram()
    {
        Application.OpenURL("https://www.instagram.com/example_studio/");
    }

    public void GotoTwitter()
    {
        Application.OpenURL("https://twitter.com/ExampleStudio");
    }

    public void GotoLinkedin()
    {
        Application.OpenURL("https://www.linkedin.com/in/example-person/");
    }
    public void GotoSupport()
    {
        Application.OpenURL("https://www.studio.example/contact/");
    }

    static bool s_bFlyInComplete = false;
    public static bool IsFlyInComplete()
    {
        return s_bFlyInComplete;
    }

    /// <summary>
    /// PlayGamesPlatform is activated before authenticating. Automatic login is skipped only when
    /// tracking is on and the user previously cancelled. The control tips open on the first fly-in,
    /// and user data marks them as shown.
    /// </summary>
    public void OnFlyInComplete()
    {
        s_bFlyInComplete = true;

        PlayGamesPlatform.Activate();

        if (!s_bTrackPlatformLogin || s_userData[0].m_nPlatformAutoLogin.Get() != UserData.k_nPlatformLoginCancelled)
        {
            Social.Active.localUser.Authenticate(AuthenticatedSocial);
        }

        GameHud hud = GameHud.GetInstance();
        if (hud != null)
        {
            hud.OnFlyInComplete();

            if (s_userData[0].m_nControlTipsShown.Get() == 0)
            {
                ShowControlTips();
                s_userData[0].m_nControlTipsShown.Set(1);
            }
        }

        GameOverHud goHud = GameOverHud.GetInstance();
        if (goHud != null)
        {
            goHud.OnFlyInComplete();
        }
    }

    /// <summary>
    /// Closes any open box before showing the tips; onClose is attached to the box's other-button
    /// listener.
    /// </summary>
    public static void ShowControlTips(UnityEngine.Events.UnityAction onClose = null)
    {
        GameHud hud = GameHud.GetInstance();
        if (hud != null)
        {
            GameMessageBox messageBox = hud.GetMessageBox();
            if (messageBox != null)
            {
                messageBox.ForceClose();
                messageBox.Open("Control Tips", TipManager.GetTip(TipManager.Tip.DragAndHold) + "\n\n" + TipManager.GetTip(TipManager.Tip.ReleaseTouch), GameMessageBox.Type.MessageCenterButton);
                if (onClose != null)
                {
                    messageBox.AddOtherListener(onClose);
                }
            }
        }
    }

    /// <summary>
    /// With flags 1|8 = 9 set, an argument of 2 gives 2 &amp; 9 = 0, so nothing fires. Only idle
    /// emitters are started, so a burst already playing is not restarted.
    /// </summary>
    public void FirePartyCannon(int nCelebrationFlag)
    {
        if (!IsFlyInComplete())
        {
            return;
        }
        if (m_celebrationEmitterList == null)
        {
            return;
        }
        // celebration settings
        if ((nCelebrationFlag & m_nCelebrationFlags) == 0)
        {
            return;
        }

        int nNum = m_celebrationEmitterList.Length;
        for (int i = 0; i < nNum; ++i)
        {
            if (m_celebrationEmitterList[i] != null)
            {
                if (!m_celebrationEmitterList[i].isPlaying)
                {
                    m_celebrationEmitterList[i].Play();
                }
            }
        }
    }

    /// <summary>
    /// pauseStatus is not read, so this runs on both pause and resume. It pauses the run only when
    /// time scale is above 0.9, meaning the game is not already paused.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (m_bRunStarted)
        {
            GameHud hud =  GameHud.GetInstance();
            if (hud != null)
            {
                if (Time.timeScale > 0.9f)
                {
                    hud.OnPauseClicked();
                }
            }
        }
    }


}
