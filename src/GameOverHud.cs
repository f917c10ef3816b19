/*
 * Builds and drives the game-over screen, all laid out in screen pixels. It shows video,
 * leaderboard, restart, menu, worlds and garage buttons, plus two rows of world and vehicle
 * thumbnails that fan out. Start creates the fixed buttons and then calls OnScreenResize, which
 * derives the shared scale m_fScale and rebuilds or repositions everything from it. Update then
 * places the thumbnail rows again every frame from two 0-to-1 animation times; the worlds and
 * garage toggles drive these times, and at most one row is open at a time. Update also runs a
 * short press cooldown, read by other code through IsButtonPressed, and a five-second countdown
 * that restarts the world while the player is not Running. Clicks are passed to the Game
 * singleton, the social platform, the IAP helper and a purchase message box.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class GameOverHud : MonoBehaviour
{
    /// <summary>
    /// Initialise is the world row's starting state. UpdateWorldButtonPositions leaves the row's
    /// time alone in this state, so the row stays collapsed at time 0, and OnWorldsPressed treats
    /// it like Closed, so the first press opens the row.
    /// </summary>
    private enum ButtonState
    {
        Initialise,
        Open,
        Closed
    }

    /// <summary>
    /// Set in Start, so GetInstance returns null until this component's first Start has run; a
    /// later instance's Start replaces it.
    /// </summary>
    private static GameOverHud s_instance = null;

    [SerializeField]
    private Text m_message;
    [SerializeField]
    private GameText m_continueMessage;

    /// <summary>
    /// Set by OnFlyInComplete. Until then SetContinueActive ignores every request, so the continue
    /// prompt cannot appear during the fly-in.
    /// </summary>
    private bool    m_bFlyInComplete;
    /// <summary>
    /// Seconds during which IsButtonPressed reports true. It is held at 0.1 while a press that
    /// began on this HUD is still down, then decays to zero in Update.
    /// </summary>
    private float   m_fButtonPressCooldown;
    /// <summary>
    /// Set by SetTouchStartedOnUI. Update clears it once no touches remain and the left mouse
    /// button is up.
    /// </summary>
    private bool    m_pressStartedOnUi;

    private GameButton     m_watchVideoButton;
    private GameButton     m_uploadVideoButton;
    private GameButton     m_recordButton;
    private GameButton     m_restartButton;
    private GameButton     m_worldsButton;
    private GameButton     m_garageButton;
    private GameButton     m_menuButton;
    private Texture2D      m_textureRecOn;
    private Texture2D      m_textureRecOff;
    private GameButton     m_lbChallengeRank;
    private GameButton     m_lbScore;
    private GameButton     m_achievements;

    /// <summary>
    /// Optional. OnScreenResize forwards to it when assigned, and OnMenuPressed does nothing
    /// without it.
    /// </summary>
    [SerializeField]
    private GameMenu m_menu;

    // World buttons
    private float   m_fScale = 1.0f;
    /// <summary>
    /// One thumbnail cell in unscaled pixels. Every position and spacing below multiplies these
    /// values by m_fScale, so a 128-pixel cell plus 10 of padding spans 138 * 0.75 = 103.5 pixels
    /// at scale 0.75.
    /// </summary>
    [SerializeField]
    private int     m_nWorldButtonWidth = 128;
    [SerializeField]
    private int     m_nWorldButtonHeight = 128;
    [SerializeField]
    private int     m_nWorldButtonPadding = 10;
    /// <summary>
    /// OnScreenResize multiplies this into the HUD scale, and UpdateLeaderboardButtons applies it a
    /// second time.
    /// </summary>
    [SerializeField]
    private float   m_fButtonScale = 0.75f;
    private WorldButton[]  m_worldButtons;
    private VehicleButton[] m_vehicleButtons;
    /// <summary>
    /// Each row has a state and a 0-to-1 time. The state sets which way UpdateWorldButtonPositions
    /// moves the time, and the time sets how far the row is fanned out.
    /// </summary>
    private ButtonState     m_eWorldButtonState = ButtonState.Initialise;
    private float           m_fWorldButtonTime;
    private ButtonState     m_eGarageButtonState = ButtonState.Open;
    private float           m_fGarageButtonTime;
    /// <summary>
    /// Positive while counting down to an automatic restart, zero when idle, and -0.1 after
    /// CancelWorldTimer. Update only counts down while it is above zero.
    /// </summary>
    private float           m_fWorldResetTimer;
    private string          m_strContinueText = "TAP TO PLACE VEHICLE";

    private struct WorldButton
    {
        /// <summary>
        /// The index passed to Game.GetWorldInfo when CreateWorldButtons built this entry.
        /// </summary>
        public int                  worldId;
        public WorldButtonImage     button;
    }

    private struct VehicleButton
    {
        /// <summary>
        /// The index into the current world's m_playersToSpawn array.
        /// </summary>
        public int                  vehicleId;
        public VehicleButtonImage   button;
    }

    public void SetContinueActive(bool bSet)
    {
        // Does nothing before OnFlyInComplete, so an early call can neither show nor hide the
        // prompt.
        if (m_continueMessage != null &&
            m_bFlyInComplete)
        {
            m_continueMessage.gameObject.SetActive(bSet);
        }
    }

    /// <summary>
    /// Clones the DefaultButton prefab into the field passed by ref, gives it its own texture and
    /// click handler, and parents it to this HUD. If the prefab fails to load, the as-cast yields
    /// null and the field stays null. A null onClick leaves the button with no click listener.
    /// </summary>
    private void InititaliseButton(ref GameButton button, string imageResource, UnityAction onClick)
    {
        button = Instantiate(Resources.Load("DefaultButton", typeof(GameButton))) as GameButton;
        if (button)
        {
            Texture2D   texture;

            // Instantiate clones the loaded texture, so each button gets its own copy.
            texture = Instantiate(Resources.Load(imageResource, typeof (Texture2D))) as Texture2D;
            button.InitialiseCallbacks();
            button.SetTexture(texture);
            if (onClick != null)
            {
                button.m_OnPointerClick.AddListener(onClick);
            }
            button.transform.SetParent(transform);
        }
    }

    /// <summary>
    /// With an empty world mesh there is nothing to reset, so the timer is switched off and the
    /// prompt text restored. Otherwise a five-second countdown starts, which Update turns into a
    /// restart. If the game or its world mesh is missing, the method returns early and leaves the
    /// timer as it was.
    /// </summary>
    public void ResetWorldTimer()
    {
        Game        game;
        WorldMesh   world;

        game = Game.GetInstance();
        if (game == null)
        {
            return;
        }
        world = game.GetWorldMesh();
        if (world == null)
        {
            return;
        }
        if (world.GetObjectCount() <= 0)
        {
            m_fWorldResetTimer = 0.0f;
            if (m_continueMessage != null)
            {
                m_continueMessage.SetText(m_strContinueText);
            }
            return;
        }
        // Set the world reset timer going
        m_fWorldResetTimer = 5.0f;
    }

    // Call this to cancel the world timer as it should only be based on how long the user wants to play the world for
    // for use cases when you dont want it to end the world like placing poops etc.
    public void CancelWorldTimer()
    {
        // A negative value fails Update's greater-than-zero test, so the countdown stops and the
        // prompt keeps whatever text it last had until ResetWorldTimer runs.
        m_fWorldResetTimer = -0.1f;
    }

    // Use this for initialization
    void Start()
    {
        // Published before any button is built, so click handlers and other scripts can reach this
        // HUD through GetInstance.
        s_instance = this;

        if (m_continueMessage != null)
        {
            // Hidden here and only shown once OnFlyInComplete calls SetContinueActive.
            m_continueMessage.gameObject.SetActive(false);
        }

        // The watch, upload, restart and menu buttons follow the InititaliseButton pattern inline,
        // each with its own extra setup.
        m_watchVideoButton = Instantiate(Resources.Load("DefaultButton", typeof(GameButton))) as GameButton;
        if (m_watchVideoButton)
        {
            Texture2D   texture;

            texture = Instantiate(Resources.Load("video_watch", typeof (Texture2D))) as Texture2D;
            m_watchVideoButton.InitialiseCallbacks();
            m_watchVideoButton.SetTexture(texture);
            m_watchVideoButton.m_OnPointerClick.AddListener(OnWatchVideoPressed);
            m_watchVideoButton.transform.SetParent(transform);
        }

        m_uploadVideoButton = Instantiate(Resources.Load("DefaultButton", typeof(GameButton))) as GameButton;
        if (m_uploadVideoButton)
        {
            Texture2D   texture;

            texture = Instantiate(Resources.Load("video_upload", typeof (Texture2D))) as Texture2D;
            m_uploadVideoButton.InitialiseCallbacks();
            m_uploadVideoButton.SetTexture(texture);
            // The upload button only gets a listener when the game allows recording; otherwise it
            // is dimmed to 0.7 and does not respond. UpdateVideoButtons repeats this check on
            // every resize.
            if (Game.GetInstance().AllowEveryplayRecording())
            {
                m_uploadVideoButton.SetBrightness(1.0f);
                m_uploadVideoButton.m_OnPointerClick.AddListener(OnUploadVideoPressed);
            }
            else
            {
                m_uploadVideoButton.SetBrightness(0.7f);
            }
            m_uploadVideoButton.transform.SetParent(transform);
        }

        // Cleared so InititaliseButton builds fresh buttons into these fields.
        m_lbChallengeRank = null;
        m_lbScore = null;
        m_achievements = null;
        InititaliseButton(ref m_lbChallengeRank, "rank_button_03", OnChallengeRankPressed);
        InititaliseButton(ref m_lbScore, "leaderboard_button_02", OnLeaderboardPressed);
        InititaliseButton(ref m_achievements,  "achievement_button_02", OnAchievementPressed);

        m_textureRecOn = Instantiate(Resources.Load("rec_on", typeof(Texture2D))) as Texture2D;
        m_textureRecOff = Instantiate(Resources.Load("rec_off", typeof(Texture2D))) as Texture2D;

        m_restartButton = Instantiate(Resources.Load("DefaultButton", typeof(GameButton))) as GameButton;
        if (m_restartButton)
        {
            Texture2D   texture;

            texture = Instantiate(Resources.Load("restart_button", typeof (Texture2D))) as Texture2D;
            m_restartButton.InitialiseCallbacks();
            m_restartButton.SetTexture(texture);
            m_restartButton.m_OnPointerClick.AddListener(OnRestartPressed);
            m_restartButton.transform.SetParent(transform);
        }

        m_menuButton = Instantiate(Resources.Load("DefaultButton", typeof(GameButton))) as GameButton;
        if (m_menuButton)
        {
            Texture2D   texture;

            texture = Instantiate(Resources.Load("menu_button", typeof (Texture2D))) as Texture2D;
            m_menuButton.InitialiseCallbacks();
            m_menuButton.SetTexture(texture);
            m_menuButton.m_OnPointerClick.AddListener(OnMenuPressed);
            m_menuButton.transform.SetParent(transform);
            // Given the Minimal UI level, the same level OnMenuPressed tests to choose between
            // closing and opening the menu.
            m_menuButton.SetUiLevel(Game.UiLevel.Minimal);
        }

        // Nulled so CreateWorldButtons and CreateVehicleButtons create these two buttons
        // themselves.
        m_worldsButton = null;
        m_garageButton = null;
        // Has to run after the fixed buttons exist. OnScreenResize computes the scale, positions
        // the video and leaderboard buttons, and builds both thumbnail rows.
        OnScreenResize();
        // Sets vehicle brightness from purchase and trial state, and returns at once if no vehicle
        // buttons were built.
        OnItemPurchased();
    }

    // Update is called once per frame
    void Update()
    {
        // The cooldown decays with frame time and is clamped at zero, so IsButtonPressed turns
        // false as soon as it runs out.
        if (m_fButtonPressCooldown > 0.0f)
        {
            m_fButtonPressCooldown -= Time.deltaTime;
            if (m_fButtonPressCooldown < 0.0f)
            {
                m_fButtonPressCooldown = 0.0f;
            }
        }
        // While a press that began on this HUD is held, the cooldown stays pinned at 0.1, so
        // IsButtonPressed stays true for about another 0.1 seconds after release.
        if (m_pressStartedOnUi)
        {
            // Keep button press cooldown true as we pressed the down button for this gameover hud
            m_fButtonPressCooldown = 0.1f;
            if (Input.touchCount == 0 && !Input.GetMouseButton(0))
            {
                // Release mouse button on a pc
                m_pressStartedOnUi = false;
            }
        }
        // The countdown only advances while a player exists and is not in the Running state, so it
        // pauses whenever the player is Running.
        if (m_fWorldResetTimer > 0.0f)
        {
            Game    game;

            game = Game.GetInstance();
            if (game != null)
            {
                Player  player;

                player = Game.GetInstance().GetPlayer();
                if (player != null &&
                    player.GetState() != Player.State.Running)
                {
                    m_fWorldResetTimer -= Time.deltaTime;
                    if (m_fWorldResetTimer <= 0.0f)
                    {
                        // On reaching zero it restarts through the restart button's own handler,
                        // click sound included. The timer is left at or below zero, so this fires
                        // only once.
                        OnRestartPressed();
                        if (m_continueMessage != null)
                        {
                            m_continueMessage.SetText(m_strContinueText);
                        }
                    }
                    else if (m_continueMessage != null)
                    {
                        // Shows whole seconds rounded up: 4.3 seconds left displays 5 and 0.2
                        // displays 1, so the prompt never reads 0 before the restart happens.
                        m_continueMessage.SetText(m_strContinueText + "\nReset World in " + ((int)m_fWorldResetTimer + 1));
                    }
                }
            }
        }
        // Runs every frame, so the next Update replaces the positions that CreateWorldButtons and
        // CreateVehicleButtons set with the animated layout.
        UpdateWorldButtonPositions();
    }

    public bool IsButtonPressed()
    {
        // True during the short window kept by m_fButtonPressCooldown, which SetTouchStartedOnUI
        // starts and Update extends while the press is held.
        return m_fButtonPressCooldown > 0.0f;
    }

    public static GameOverHud GetInstance()
    {
        return s_instance;
    }

    public void OnFlyInComplete()
    {
        // Marked before the prompt is enabled, because SetContinueActive refuses to act until this
        // flag is set.
        m_bFlyInComplete = true;
        SetContinueActive(true);
    }

    // Method for changing the context of the hud when the screen rotates
    public void OnScreenResize()
    {
        // The base scale for every button on this HUD, taken from the GameHud singleton, which
        // must already exist when this runs.
        m_fScale = GameHud.GetInstance().GetScale() * m_fButtonScale;

        // Check for landscape aspect screens and if only 5 buttons fit then reduce scale
        float buttonWidth = (m_nWorldButtonWidth + m_nWorldButtonPadding) * 6 * m_fScale;
        // Example: a HUD scale of 1.0 and a button scale of 0.75 give 0.75. Six padded cells are
        // then 138 * 6 * 0.75 = 621 pixels, so on a screen 540 pixels wide the scale shrinks by
        // 540 / 621 to about 0.652, and exactly six cells fit.
        if (buttonWidth > Screen.width)
        {
            m_fScale *= (float)Screen.width / buttonWidth;
        }
        // Rebuilds both thumbnail rows with the new scale (CreateWorldButtons goes on to
        // CreateVehicleButtons), then places the fixed buttons again.
        CreateWorldButtons();
        UpdateVideoButtons();
        UpdateLeaderboardButtons();
        if (m_menu != null)
        {
            m_menu.OnScreenResize();
        }
    }

    public void OnItemPurchased()
    {
        if (m_vehicleButtons == null ||
            m_vehicleButtons.Length == 0)
        {
            return;
        }
        // Update which buttons are enabled or not accordingly
        WorldInfo   info;

        // Only serves as a guard here: when the current world has no info, no brightness is
        // changed.
        info = Game.GetInstance().GetWorld().GetWorldInfo();
        if (info == null)
        {
            return;
        }

        // Brightness 1.0 marks a usable vehicle and 0.4 a locked one. OnVehicleButtonClick uses
        // the same purchased-or-trial test to decide whether a click selects the vehicle or opens
        // the purchase box.
        for (int i = 0; i < m_vehicleButtons.Length; i++)
        {
            string iap = m_vehicleButtons[i].button.GetIAP();
            if (Iap.IsPurchased(iap) ||
                Game.IsInTrial())
            {
                m_vehicleButtons[i].button.SetBrightness(1.0f);
            }
            else
            {
                m_vehicleButtons[i].button.SetBrightness(0.4f);
            }
        }
    }

    public void UpdateVideoButtons()
    {
        int        verticalOffset;
        int        horizontalOffset;

        verticalOffset = GameHud.GetBottomOffset();
        horizontalOffset = GameHud.GetRightOffset();

        m_watchVideoButton.transform.localScale = new Vector3(m_fScale, m_fScale, m_fScale);
        m_uploadVideoButton.transform.localScale = new Vector3(m_fScale, m_fScale, m_fScale);

        float   horizontalPos, verticalPos;

        // Example at scale 0.75 with zero HUD offsets: horizontalPos = (10 + 128 + 64) * 0.75 =
        // 151.5 and verticalPos = (10 + 64 - 2) * 0.75 = 54. The upload button's centre is 151.5
        // pixels from the right edge, and the watch button sits one scaled width (96 pixels)
        // further left.
        horizontalPos = (m_nWorldButtonPadding + m_nWorldButtonWidth + (m_nWorldButtonWidth >> 1)) * m_fScale + horizontalOffset;
        verticalPos = (m_nWorldButtonPadding + (m_nWorldButtonHeight >> 1) - 2) * m_fScale + verticalOffset;
        m_watchVideoButton.transform.position = new Vector3(Screen.width - horizontalPos - m_nWorldButtonWidth * m_fScale, verticalPos, 0.0f);
        m_uploadVideoButton.transform.position = new Vector3(Screen.width - horizontalPos, verticalPos, 0.0f);
        // Listeners are cleared before the conditional re-add. Repeated resizes or record toggles
        // therefore never attach OnUploadVideoPressed twice, and a button that has become
        // disallowed loses its listener.
        m_uploadVideoButton.m_OnPointerClick.RemoveAllListeners();
        // Set brightness on video upload button
        if (Game.GetInstance().AllowEveryplayRecording())
        {
            m_uploadVideoButton.SetBrightness(1.0f);
            m_uploadVideoButton.m_OnPointerClick.AddListener(OnUploadVideoPressed);
        }
        else
        {
            m_uploadVideoButton.SetBrightness(0.7f);
        }
    }

    public void UpdateLeaderboardButtons()
    {
        int        verticalOffset;
        int        horizontalOffset;

        verticalOffset = GameHud.GetTopOffset();
        horizontalOffset = GameHud.GetRightOffset();

        float   scale;
        float   ySize = 0.09f;
        float   horizontalPos, verticalPos;
        // m_fScale already includes the button scale, so applying it again gives 0.75 * 0.75 =
        // 0.5625 at a HUD scale of 1.0.
        scale = m_fScale * m_fButtonScale;

        if (Screen.width > Screen.height)
        {
            ySize = 0.1f; // Larger y size in landscape otherwise the text gets cut off
        }

        // The three buttons are laid out right to left from this anchor, one scaled width apart:
        // achievements at the anchor, score one width left, challenge rank two widths left.
        // Example: width 1080, scale 0.5625 and no offset give 54 + 36 = 90, so achievements is
        // centred at x 990.
        horizontalPos = Screen.width * 0.05f + (m_nWorldButtonWidth>>1)*scale + horizontalOffset;
        // On a portrait screen 1920 pixels high this puts the row at 1920 * 0.91 = 1747.2, before
        // the top offset is subtracted.
        verticalPos = Screen.height * (1.0f-ySize);
        
        m_lbChallengeRank.transform.localScale = new Vector3(scale, scale, scale);
        m_lbScore.transform.localScale = new Vector3(scale, scale, scale);
        m_achievements.transform.localScale = new Vector3(scale, scale, scale);
        m_lbChallengeRank.transform.position = new Vector3(Screen.width - horizontalPos - m_nWorldButtonWidth * 2.0f * scale, verticalPos - verticalOffset, 0.0f);
        m_lbScore.transform.position = new Vector3(Screen.width - horizontalPos - m_nWorldButtonWidth * 1.0f * scale, verticalPos - verticalOffset, 0.0f);
        m_achievements.transform.position = new Vector3(Screen.width - horizontalPos, verticalPos - verticalOffset, 0.0f);
        // Dimmed to 0.7 while the social user is not signed in. The click handlers still respond,
        // and start authentication instead.
        if (Social.Active.localUser.authenticated)
        {
            m_lbScore.SetBrightness(1.0f);
            m_lbChallengeRank.SetBrightness(1.0f);
            m_achievements.SetBrightness(1.0f);
        }
        else
        {
            m_lbScore.SetBrightness(0.7f);
            m_lbChallengeRank.SetBrightness(0.7f);
            m_achievements.SetBrightness(0.7f);
        }
    }

    void OnWatchVideoPressed()
    {
        Game game = Game.GetInstance();
        game.WatchVideos();
        PlayClickSound();
    }

    void OnUploadVideoPressed()
    {
        Game game = Game.GetInstance();
        game.UploadVideo();
        PlayClickSound();
    }

    void OnChallengeRankPressed()
    {
        PlayClickSound();
        // Each social button first signs the user in if needed. The requested screen only opens on
        // a later press, once the user is authenticated.
        if (Social.Active.localUser.authenticated)
        {
            Game.ShowChallengeLeaderboard();
        }
        else
        {
            Game.GetInstance().AuthenticateSocialUser();
        }
    }

    void OnLeaderboardPressed()
    {
        PlayClickSound();
        if (Social.Active.localUser.authenticated)
        {
            Game.ShowWorldLeaderboard();
        }
        else
        {
            Game.GetInstance().AuthenticateSocialUser();
        }
    }

    void OnAchievementPressed()
    {
        PlayClickSound();
        Debug.Log("Achievement Pressed");
        if (Social.Active.localUser.authenticated)
        {
            Social.Active.ShowAchievementsUI();
        }
        else
        {
            Game.GetInstance().AuthenticateSocialUser();
        }
    }

    /// <summary>
    /// Refreshes the video buttons after toggling, so the upload button's brightness and listener
    /// are checked again against the game's current recording permission.
    /// </summary>
    void OnRecordToggle()
    {
        Game game = Game.GetInstance();

        game.ToggleRecording();
        UpdateVideoButtons();
        PlayClickSound();
    }

    /// <summary>
    /// Also reached from Update when the world reset countdown expires.
    /// </summary>
    void OnRestartPressed()
    {
        Game game = Game.GetInstance();

        game.OnRestart();
        PlayClickSound();
    }

    /// <summary>
    /// A toggle keyed on the game's UI level: at Minimal it closes the menu, and at any other level
    /// it opens it.
    /// </summary>
    public void OnMenuPressed()
    {
        if (m_menu == null)
        {
            return;
        }
        if (Game.GetUiLevel() == Game.UiLevel.Minimal)
        {
            m_menu.Close();
        }
        else
        {
            m_menu.Open();
        }
    }

    /// <summary>
    /// Starts the cooldown immediately, so IsButtonPressed is already true in the same frame,
    /// before Update sees the held press.
    /// </summary>
    public void SetTouchStartedOnUI(int id)
    {
        m_pressStartedOnUi = true;
        m_fButtonPressCooldown = 0.1f;
    }

    public void SetGameOverMessage(string message)
	{
        // Leaves the message untouched when no Text component is assigned.
        if (m_message != null)
        {
            m_message.text = message;
        }
	}

    void UpdateWorldButtonPositions()
    {
        bool    bUpdate = false;

        // Times move at two units per second, so a full open or close takes half a second, and any
        // overshoot is clamped to 0 or 1. In the Initialise state neither branch runs and the time
        // stays where it is.
        if (m_eWorldButtonState == ButtonState.Open)
        {
            if (m_fWorldButtonTime < 1.0f)
            {
                m_fWorldButtonTime += Time.deltaTime * 2.0f;
                bUpdate = true;
            }
            if (m_fWorldButtonTime > 1.0f)
            {
                m_fWorldButtonTime = 1.0f;
            }
        }
        else if (m_eWorldButtonState == ButtonState.Closed)
        {
            if (m_fWorldButtonTime > 0.0f)
            {
                m_fWorldButtonTime -= Time.deltaTime * 2.0f;
                bUpdate = true;
            }
            if (m_fWorldButtonTime < 0.0f)
            {
                m_fWorldButtonTime = 0.0f;
            }
        }

        bool    bGarageUpdate = false;
        // The garage row animates the same way, from its own state and time.
        if (m_eGarageButtonState == ButtonState.Open)
        {
            if (m_fGarageButtonTime < 1.0f)
            {
                m_fGarageButtonTime += Time.deltaTime * 2.0f;
                bGarageUpdate = true;
            }
            if (m_fGarageButtonTime > 1.0f)
            {
                m_fGarageButtonTime = 1.0f;
            }
        }
        else if (m_eGarageButtonState == ButtonState.Closed)
        {
            if (m_fGarageButtonTime > 0.0f)
            {
                m_fGarageButtonTime -= Time.deltaTime * 2.0f;
                bGarageUpdate = true;
            }
            if (m_fGarageButtonTime < 0.0f)
            {
                m_fGarageButtonTime = 0.0f;
            }
        }

        // Simple function to position buttons, therefore it can be called on resize
        int     xPos;
        int     yPos;
        int     buttonHalfWidth;
        int     buttonHalfHeight;
        int     verticalOffset;
        int     horizontalOffset;
        int     rightOffset;


        // xPos and yPos both hold the same scaled padding and are used interchangeably below.
        xPos = (int)(m_nWorldButtonPadding * m_fScale);
        yPos = (int)(m_nWorldButtonPadding * m_fScale);
        buttonHalfHeight = (int)((m_nWorldButtonHeight>>1) * m_fScale);
        buttonHalfWidth = (int)((m_nWorldButtonWidth>>1) * m_fScale);

        verticalOffset = GameHud.GetBottomOffset();
        horizontalOffset = GameHud.GetLeftOffset();
        rightOffset = GameHud.GetRightOffset();

        if (m_worldButtons != null)
        {
            int     currentX;
            int     currentY;
            int     xStep;

            currentX = yPos + buttonHalfWidth + horizontalOffset;
            currentY = xPos + buttonHalfWidth;
            // The step eases with sin(t * pi / 2): 0 when closed and full cell spacing when open.
            // Example at scale 0.75: a cell is 103.5 pixels, and at t = 0.5 the step is
            // (int)(103.5 * 0.707) = 73 pixels.
            xStep = (int)((m_nWorldButtonHeight+m_nWorldButtonPadding) * m_fScale * Mathf.Sin(m_fWorldButtonTime * 3.1415926f * 0.5f));
            // Lifting the row by one step lifts it off the worlds button's spot. With the default
            // square cell, every world button shares the worlds button's position at t = 0.
            currentY += xStep;
            for (int i = 0; i < m_worldButtons.Length; i++)
            {
                // The z value of i + 1 gives each button its own depth.
                m_worldButtons[i].button.transform.position = new Vector3(currentX, currentY + verticalOffset, 1.0f*(i + 1));
                currentX += xStep;
            }
        }
        if (m_vehicleButtons != null)
        {
            int     currentX;
            int     currentY;
            int     xStep;

            // The vehicle row mirrors the world row from the right edge, stepping leftwards and
            // driven by the garage time.
            currentX = Screen.width - yPos - buttonHalfWidth - rightOffset;
            currentY = xPos + buttonHalfWidth;
            xStep = (int)((m_nWorldButtonHeight+m_nWorldButtonPadding) * m_fScale * Mathf.Sin(m_fGarageButtonTime * 3.1415926f * 0.5f));
            currentY += xStep;
            for (int i = 0; i < m_vehicleButtons.Length; i++)
            {
                m_vehicleButtons[i].button.transform.position = new Vector3(currentX, currentY + verticalOffset, 1.0f*(i + 1));
                currentX -= xStep;
            }
        }
    }

    public void CreateWorldButtons()
    {

        // With the time at 0.01, UpdateWorldButtonPositions starts from almost collapsed and
        // climbs back to 1 over about half a second.
        if (m_eWorldButtonState == ButtonState.Open)
        {
            m_fWorldButtonTime = 0.01f; // Prevent button hide animation when the screen resizes
        }
        if (m_eGarageButtonState == ButtonState.Open)
        {
            m_fGarageButtonTime = 0.01f; // Prevent button hide animation when the screen resizes
        }
        // Simple function to position buttons, therefore it can be called on resize
        int     xPos;
        int     yPos;
        int     buttonHalfWidth;
        int     buttonHalfHeight;

        int     verticalOffset;
        int     horizontalOffset;

        // The old thumbnails are destroyed before new ones are made, so repeated resizes do not
        // pile up buttons under this HUD.
        if (m_worldButtons != null)
        {
            // Destroy previous buttons
            for (int i = 0; i < m_worldButtons.Length; i++)
            {
                Destroy(m_worldButtons[i].button.gameObject);
                m_worldButtons[i].button = null;
            }
            m_worldButtons = null;
        }

        xPos = (int)(m_nWorldButtonPadding * m_fScale);
        yPos = (int)(m_nWorldButtonPadding * m_fScale);
        buttonHalfHeight = (int)((m_nWorldButtonHeight>>1) * m_fScale);
        buttonHalfWidth = (int)((m_nWorldButtonWidth>>1) * m_fScale);

        verticalOffset = GameHud.GetBottomOffset();
        horizontalOffset = GameHud.GetLeftOffset();
        if (m_restartButton != null)
        {
            float   xPos2, yPos2;

            xPos2 = yPos + buttonHalfWidth + m_nWorldButtonWidth * m_fScale + horizontalOffset;
            yPos2 = (m_nWorldButtonPadding + (m_nWorldButtonHeight >> 1) - 2.0f) * m_fScale + verticalOffset;
            m_restartButton.transform.position = new Vector3(xPos2, yPos2, 0);
            m_restartButton.transform.localScale = new Vector3(m_fScale, m_fScale, 1.0f);
        }
        if (m_menuButton != null)
        {
            float   xPos2, yPos2;

            xPos2 = yPos + buttonHalfWidth + m_nWorldButtonWidth * 2.0f * m_fScale + horizontalOffset;
            yPos2 = (m_nWorldButtonPadding + (m_nWorldButtonHeight >> 1) - 2.0f) * m_fScale + verticalOffset;
            m_menuButton.transform.position = new Vector3(xPos2, yPos2, 0);
            m_menuButton.transform.localScale = new Vector3(m_fScale, m_fScale, 1.0f);
        }

        // Work out the amount of buttons that can fit on the screen
        int     maxAmountOfButtons;
        // Example: a screen 1080 pixels wide at scale 0.75 fits (int)(1080 / 103.5) = 10 buttons,
        // so worlds after the tenth get no button.
        maxAmountOfButtons = (int)(Screen.width / ((m_nWorldButtonWidth + m_nWorldButtonPadding) * m_fScale));

        int numWorlds;
        numWorlds = Game.GetInstance().GetWorldInfoCount();
        if (numWorlds > maxAmountOfButtons)
        {
            numWorlds = maxAmountOfButtons;
        }

        m_worldButtons = new WorldButton[numWorlds];

        int     currentX;
        int     currentY;

        currentX = yPos + buttonHalfWidth + horizontalOffset;
        currentY = xPos + buttonHalfWidth;
        int   xStep = currentX;

        for (int i = 0; i < m_worldButtons.Length; i++)
        {
            m_worldButtons[i].worldId = i;

            WorldInfo info;
            info = Game.GetInstance().GetWorldInfo(i);
            if (info != null)
            {
                // Create button and set texture
                if (m_worldButtons[i].button == null)
                {
                    // Only the first button loads the prefab; each later button is a clone of the
                    // first.
                    if (i == 0)
                    {
                        m_worldButtons[i].button = Instantiate(Resources.Load("WorldButtonImage", typeof(WorldButtonImage))) as WorldButtonImage;
                    }
                    else
                    {
                        m_worldButtons[i].button = Instantiate(m_worldButtons[0].button);
                    }
                }
                m_worldButtons[i].button.SetWorldInfo(info);
                m_worldButtons[i].button.SetTexture(info.m_thumbnail);
                m_worldButtons[i].button.transform.SetParent(transform);

                // Worlds without a purchase id are dimmed to 0.4, and OnWorldButtonClick shows a
                // coming-soon box for the same worlds.
                if (!WorldButtonEnabled(info))
                {          
                    m_worldButtons[i].button.SetBrightness(0.4f);
                }
            }
            if (i == 0)
            {
                xStep += (int)((m_nWorldButtonWidth + m_nWorldButtonPadding) * m_fScale);
            }

            m_worldButtons[i].button.transform.localScale = new Vector3(m_fScale, m_fScale, 1.0f);
            // This vertical column is only the initial placement, since UpdateWorldButtonPositions
            // lays the row out again on the next frame.
            m_worldButtons[i].button.transform.position = new Vector3(currentX, currentY + verticalOffset, 0.1f * (i + 1));

            currentY += (int)((m_nWorldButtonHeight + m_nWorldButtonPadding) * m_fScale);
        }

        // Create world button
        if (m_worldsButton != null)
        {
            Destroy(m_worldsButton.gameObject);
            m_worldsButton = null;
        }
        // The worlds button is destroyed and recreated on every call, so it always has the current
        // scale and a single listener.
        if (m_worldsButton == null)
        {
            m_worldsButton = Instantiate(Resources.Load("DefaultButton", typeof(GameButton))) as GameButton;
            if (m_worldsButton)
            {
                Texture2D   texture;

                // Uses the loaded texture asset directly rather than a clone.
                texture = Resources.Load("world_button", typeof(Texture2D)) as Texture2D;
                m_worldsButton.InitialiseCallbacks();
                m_worldsButton.SetTexture(texture);
                m_worldsButton.m_OnPointerClick.AddListener(OnWorldsPressed);
                m_worldsButton.transform.SetParent(transform);
            }
        }
        m_worldsButton.transform.localScale = new Vector3(m_fScale, m_fScale, 1.0f);
        // currentX is unchanged by the loop, so the worlds button sits in the leftmost column at
        // the bottom, under the collapsed world row.
        m_worldsButton.transform.position = new Vector3(currentX, yPos + buttonHalfHeight + verticalOffset, 0.1f);
        // The vehicle row is rebuilt every time the world row is, so one resize refreshes both
        // rows.
        CreateVehicleButtons();
    }

    public void CreateVehicleButtons()
    {
        int     xPos;
        int     yPos;
        int     buttonHalfWidth;
        int     buttonHalfHeight;

        int     verticalOffset;
        int     horizontalOffset;

        xPos = (int)(m_nWorldButtonPadding * m_fScale);
        yPos = (int)(m_nWorldButtonPadding * m_fScale);


        verticalOffset = GameHud.GetBottomOffset();
        horizontalOffset = GameHud.GetRightOffset();
        // And for the vehicles too
        if (m_vehicleButtons != null)
        {
            for (int i = 0; i < m_vehicleButtons.Length; i++)
            {
                Destroy(m_vehicleButtons[i].button.gameObject);
                m_vehicleButtons[i].button = null;
            }
            m_vehicleButtons = null;
        }
        // Get the world info so we can get vehicles to display
        WorldInfo   info = Game.GetInstance().GetWorld().GetWorldInfo();

        // Work out the amount of buttons that can fit on the screen
        int     maxAmountOfButtons;
        // Capped the same way as the world row, so vehicles that do not fit across the screen get
        // no button.
        maxAmountOfButtons = (int)(Screen.width / ((m_nWorldButtonWidth + m_nWorldButtonPadding) * m_fScale));

        int numVehicles;
        numVehicles = info.m_playersToSpawn.Length;
        if (numVehicles > maxAmountOfButtons)
        {
            numVehicles = maxAmountOfButtons;
        }

        m_vehicleButtons = new VehicleButton[numVehicles];
        buttonHalfHeight = (int)((m_nWorldButtonHeight>>1) * m_fScale);
        buttonHalfWidth = (int)((m_nWorldButtonWidth>>1) * m_fScale);

        int     currentX;
        int     currentY;

        currentX = Screen.width - yPos - buttonHalfWidth - horizontalOffset;
        currentY = xPos + buttonHalfHeight;
        // The right-edge column, taken before any step, is where the garage button goes.
        int   garageButtonX = currentX;

        for (int i = 0; i < m_vehicleButtons.Length; i++)
        {
            m_vehicleButtons[i].vehicleId = i;

            GameObject player = info.m_playersToSpawn[i].playerPrefab;
            if (player != null)
            {
                // Create button and set texture
                if (m_vehicleButtons[i].button == null)
                {
                    if (i == 0)
                    {
                        m_vehicleButtons[i].button = Instantiate(Resources.Load("VehicleButtonImage", typeof(VehicleButtonImage))) as VehicleButtonImage;
                    }
                    else
                    {
                        m_vehicleButtons[i].button = Instantiate(m_vehicleButtons[0].button);
                    }
                }
                m_vehicleButtons[i].button.SetPrefab(player);
                m_vehicleButtons[i].button.SetTexture(info.m_playersToSpawn[i].thumbnail);
                m_vehicleButtons[i].button.transform.SetParent(transform);


                // Get IAP to see if we can buy this vehicle
                if (i == 0) // first player is free
                {
                    // The first vehicle gets a null IAP id. Every later vehicle shares the world's
                    // single IAP id, so one purchase passes the IsPurchased check for all of them.
                    m_vehicleButtons[i].button.SetIAP(null);
                }
                else
                {
                    m_vehicleButtons[i].button.SetIAP(info.GetIAP());
                }
            }
            // The extra step before the first vehicle leaves the rightmost column free for the
            // garage button.
            if (i == 0)
            {
                currentX -= (int)((m_nWorldButtonWidth + m_nWorldButtonPadding) * m_fScale);
            }

            m_vehicleButtons[i].button.transform.localScale = new Vector3(m_fScale, m_fScale, 1.0f);
            m_vehicleButtons[i].button.transform.position = new Vector3(currentX, currentY + verticalOffset, 0.1f * (i + 1));

            currentX -= (int)((m_nWorldButtonWidth + m_nWorldButtonPadding) * m_fScale);
        }

        // Create Garage button
        if (m_garageButton != null)
        {
            Destroy(m_garageButton.gameObject);
            m_garageButton = null;
        }
        if (m_garageButton == null)
        {          
            m_garageButton = Instantiate(Resources.Load("DefaultButton", typeof(GameButton))) as GameButton;
            if (m_restartButton)
            {
                Texture2D   texture;

                texture = Resources.Load("garage_button", typeof(Texture2D)) as Texture2D;
                m_garageButton.InitialiseCallbacks();
                m_garageButton.SetTexture(texture);
                m_garageButton.m_OnPointerClick.AddListener(OnGaragePressed);
                m_garageButton.transform.SetParent(transform);
            }
        }
        m_garageButton.transform.localScale = new Vector3(m_fScale, m_fScale, 1.0f);
        // The garage button takes the rightmost column saved before the loop, at the bottom of the
        // screen.
        m_garageButton.transform.position = new Vector3(garageButtonX, yPos + buttonHalfHeight + verticalOffset, 0.1f);
        // Applies locked or unlocked brightness to the vehicle buttons just built.
        OnItemPurchased();
    }

    /// <summary>
    /// A world counts as enabled only when it has a non-empty IAP id; null and empty ids both
    /// return false.
    /// </summary>
    private bool WorldButtonEnabled(WorldInfo info)
    {
        // Get IAP to see if we can buy this world.
        string iap = info.GetIAP();
        if (iap == null)
        {
            return false;
        }
        if (iap.Length < 1)
        {
            return false;
        }
        return true;
    }

    public void OnWorldButtonClick(WorldInfo info)
    {
        // Clicks are ignored at any UI level ordered after Full; OnVehicleButtonClick,
        // OnWorldsPressed and OnGaragePressed use the same check.
        if (Game.GetUiLevel() > Game.UiLevel.Full)
        {
            return;
        }
        // Only acts while the world row is open, so a click on a collapsed row just plays the
        // click sound.
        if (m_eWorldButtonState == ButtonState.Open)
        {
            if (!WorldButtonEnabled(info))
            {
                GameHud hud = GameHud.GetInstance();
                if (hud != null)
                {
                    hud.MessageBox(info.GetName(), "Coming Soon!", GameMessageBox.Type.MessageCenterButton);
                }
            }
            else
            {
                // Switching world rebuilds the vehicle row for the new world through the static
                // instance, then ends any trial.
                Game.GetInstance().GetWorld().SetWorldInfo(info);
                GetInstance().CreateVehicleButtons();
                Game.EndTrial();
            }
        }
        PlayClickSound();
    }

    /// <summary>
    /// Holds the vehicle IAP id between opening the purchase box and its confirm callback. It is
    /// cleared after one purchase, so a repeated confirm does nothing.
    /// </summary>
    string      m_vehicleClickIAP;
    public void OnPurchaseConfirmed()
    {
        if (m_vehicleClickIAP == null)
        {
            return;
        }
        Iap.PurchaseItem(m_vehicleClickIAP);
        m_vehicleClickIAP = null;
    }

    public void OnTrialWorld()
    {
        // Registered as the message box's third option, which the box labels Trial.
        Admanager.ShowAd();
    }

    public void OnWorldButtonPressDown(WorldButtonImage button)
    {
    }

    public void OnVehicleButtonClick(GameObject prefab, string strIAP)
    {
        if (Game.GetUiLevel() > Game.UiLevel.Full)
        {
            return;
        }
        if (m_eGarageButtonState == ButtonState.Open)
        {
            PlayClickSound();
            // A purchased or trial vehicle is spawned by prefab name at the world's respawn
            // transform; any other vehicle starts a purchase.
            if (Iap.IsPurchased(strIAP) ||
                Game.IsInTrial())
            {
                Game.GetInstance().SetPlayer(prefab.name, Game.GetInstance().GetWorld().GetRespawnTransform());
            }
            else // Buy vehicle
            {
                GameHud hud = GameHud.GetInstance();
                if (hud == null)
                {
                    // With no HUD to show a confirmation, the purchase starts immediately.
                    Iap.PurchaseItem(strIAP);
                }
                else
                {
                    // The id is stored first, because OnPurchaseConfirmed reads it when the box's
                    // confirm button fires.
                    m_vehicleClickIAP = strIAP;
                    Product product = Iap.GetProduct(strIAP);
                    GameMessageBox messageBox = hud.GetMessageBox();
                    messageBox.AddConfirmListener(OnPurchaseConfirmed);
                    // When Iap.GetProduct returns null, fixed text is shown. Otherwise the
                    // product's localized description, title and price build the message.
                    if (product == null)
                    {
                        WorldInfo worldInfo = Game.GetInstance().GetWorld().GetWorldInfo();
                        messageBox.AddOtherListener(OnTrialWorld);
                        string text = "Fully unlock " + worldInfo.GetName() + " for $1.49?";
                        text += "\n\nOr you can trial the world by watching an ad";
                        messageBox.Open(worldInfo.GetName(), text, GameMessageBox.Type.YesNoMaybe);
                        messageBox.SetOtherText("Trial");
                        messageBox.SetCancelText("Cancel");
                        messageBox.SetConfirmText("Purchase");
                    }
                    else
                    {
                        WorldInfo worldInfo = Game.GetInstance().GetWorld().GetWorldInfo();
                        messageBox.AddOtherListener(OnTrialWorld);
                        string text = product.metadata.localizedDescription;
                        // The blank-line separator is only added when the description is
                        // non-empty.
                        if (text.Length > 0)
                        {
                            text += "\n\n";
                        }
                        text += "Purchase " + product.metadata.localizedTitle + " for " + product.metadata.localizedPriceString + "?";
                        text += "\n\nOr watch an ad to access a free trial!";
                        messageBox.Open(worldInfo.GetName(), text, GameMessageBox.Type.YesNoMaybe);
                        messageBox.SetOtherText("Trial");
                        messageBox.SetCancelText("Cancel");
                        messageBox.SetConfirmText("Purchase");
                    }
                }
            }
        }
    }

    public void OnVehicleButtonPressDown(VehicleButtonImage button)
    {
    }

    public void OnWorldsPressed()
    {
        if (Game.GetUiLevel() > Game.UiLevel.Full)
        {
            return;
        }
        // Opening the world row closes the garage row, so at most one row is fanned out.
        // Initialise counts as closed here.
        if (m_eWorldButtonState == ButtonState.Open)
        {
            m_eWorldButtonState = ButtonState.Closed;
        }
        else
        {
            m_eWorldButtonState = ButtonState.Open;
            if (m_eGarageButtonState == ButtonState.Open)
            {
                m_eGarageButtonState = ButtonState.Closed;
            }
        }
        PlayClickSound();
    }

    public void OnGaragePressed()
    {
        if (Game.GetUiLevel() > Game.UiLevel.Full)
        {
            return;
        }
        if (m_eGarageButtonState == ButtonState.Open)
        {
            m_eGarageButtonState = ButtonState.Closed;
        }
        else
        {
            // Opening the garage refreshes vehicle brightness first, so the row shows the current
            // purchase state as it fans out, and the world row closes.
            m_eGarageButtonState = ButtonState.Open;
            OnItemPurchased();
            if (m_eWorldButtonState == ButtonState.Open)
            {
                m_eWorldButtonState = ButtonState.Closed;
            }
        }
        PlayClickSound();
    }

    private void PlayClickSound()
    {
        // Skips the sound when no Game instance exists.
        Game game = Game.GetInstance();
        if (game != null)
        {
            game.PlayMenuClick();
        }
    }
}
