/*
 * Decides when to show a Unity Ads advertisement and shows it. ShouldShowAd allows an ad once the
 * timer reaches the ad time, unless ads are disabled or a purchase exists. ShowAd then calls
 * Advertisement.Show with HandleAdResult as the callback, or it records an error kind. That error
 * kind is shared state, and UpdateInGameOver later turns it into a message box, so a failure
 * appears on the game-over screen rather than at the call. Initialise reads the ad time from the
 * Game instance when one exists and resets the timer.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class Admanager
{
    static PFloat s_fAdTime = new PFloat(60.0f);
    static PFloat s_fTimer = new PFloat(0.0f);
    /// <summary>
    /// Works as a sticky flag. Once ShouldShowAd sets it to 1 after finding a purchase, every later
    /// ad check fails while the static state lasts.
    /// </summary>
    static PInt s_nDisabled = new PInt(0);

    private const int k_nGameId = 0;

    private enum ErrorMessage
    {
        None,
        NotInitialised,
        NotSupported,
    }

    /// <summary>
    /// Holds the pending error to report, where None means nothing to show. ShowAd and
    /// HandleAdResult set it, and UpdateInGameOver clears it once it is shown.
    /// </summary>
    static ErrorMessage s_messageToShow = ErrorMessage.None;

    public static void Initialise()
    {
        var game = Game.GetInstance();
        if (game != null)
        {
            s_fAdTime.Set(Game.GetInstance().GetAdTime());
        }
        s_fTimer.Set(0.0f);
    }

    static void InitialiseUnityAds()
    {
        if (!Advertisement.isInitialized)
        {
            int nGameId = 0;
            // Concatenation turns the integer into its decimal text, because
            // Advertisement.Initialize takes the id as a string.
            string strGameId = string.Empty + nGameId;
            Debug.Log("GameId: " + strGameId);
            Advertisement.Initialize(strGameId);
        }
    }

    public static void OnRunEnd()
    {
        InitialiseUnityAds();
    }

    public static void UpdateInGameOver(float fTime)
    {
        // The message waits until the UI level is at most Full. NotInitialised keeps the default
        // text set just below.
        if (s_messageToShow != ErrorMessage.None && Game.GetUiLevel() <= Game.UiLevel.Full)
        {
            string text = "No advertisement could be shown.\nTry restarting the game or connecting to the internet.";

            switch (s_messageToShow)
            {
                case ErrorMessage.NotSupported:
                    text = "Unity Ads are not supported on this device.";
                    break;
            }
            // The error is cleared before the box opens, so each recorded error appears once.
            s_messageToShow = ErrorMessage.None;
            GameHud hud = GameHud.GetInstance();

            hud.MessageBox("Unity Ads", text);
        }
    }

    public static void Update(float fTime)
    {
    }

    public static bool ShouldShowAd()
    {
        if (s_nDisabled.Get() == 1)
        {
            return false;
        }
        if (s_fTimer.Get() < s_fAdTime.Get())
        {
            return false;
        }
        // The purchase check runs only after the timer test passes. When it finds a purchase, it
        // turns ads off for good through s_nDisabled.
        if (Iap.HasAnyPurchases())
        {
            s_nDisabled.Set(1);
            return false;
        }
        return true;
    }

    public static void ShowAd()
    {
        if (!Advertisement.isShowing)
        {
            if (!Advertisement.isSupported)
            {
                s_messageToShow = ErrorMessage.NotSupported;
            }
            else if (!Advertisement.isInitialized)
            {
                // This call only starts initialisation and does not retry the ad, so the caller
                // sees the not-initialised message.
                InitialiseUnityAds();
                s_messageToShow = ErrorMessage.NotInitialised;
            }
            else if (!Advertisement.IsReady())
            {
                s_messageToShow = ErrorMessage.NotInitialised;
            }
            else
            {
                ShowOptions options = new ShowOptions
                {
                    resultCallback = HandleAdResult
                };
                Advertisement.Show(options);
            }
        }
    }

    public static void HandleAdResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Failed:
                s_messageToShow = ErrorMessage.NotInitialised;
                break;

            case ShowResult.Skipped:
                GameHud.GetInstance().MessageBox("Trial", "To trial this world, make sure you watch the whole advertisement.");
                break;

            case ShowResult.Finished:
                Game.ResetTrialTime();
                break;
        }
    }
}
