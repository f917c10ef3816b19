/*
 * Measures frame rate for up to 30 seconds of play. If the running average stays below 20 FPS for
 * more than 50 frames in a row, it turns off visual effects and user recording, marks the test
 * complete in saved user data, shows a message, and removes itself.
 */
using UnityEngine;

public class FrameRateTester : MonoBehaviour
{
    private float m_fAvgFPS = 0.0f;

    private int m_nCount = 0;
    private int m_nErrorCount = 0;
    private float m_fTestingTime = 0.0f;

    void Start()
    {
    }

    void Update()
    {
        m_fTestingTime += Time.deltaTime;
        // After 30 seconds without a trigger, the component removes itself and leaves settings
        // unchanged.
        if (m_fTestingTime > 30.0f)
        {
            Destroy(this);
            return;
        }

        float fFPS = 1.0f / Time.deltaTime;
        m_nCount++;
        // This is the incremental mean of all frames so far. For example, an average of 30 over
        // two frames plus a 15 FPS frame gives 30 + (15 − 30) / 3 = 25.
        m_fAvgFPS += (fFPS - m_fAvgFPS) / m_nCount;

        if (m_fAvgFPS < 20.0f)
        {
            // Any frame whose average reaches 20 or more resets the streak.
            m_nErrorCount++;
        }
        else
        {
            m_nErrorCount = 0;
        }

        if (m_nErrorCount > 50)
        {
            Game.SetVFX(false);
            if (Game.GetInstance() != null)
                Game.GetInstance().SetUserRecordingEnabled(false);
            UserData ud = Game.GetUserData();
            if (ud != null)
            {
                ud.m_nFrameRateTestComplete.Set(1);
                ud.Save();
            }
            if (GameHud.GetInstance() != null)
                GameHud.GetInstance().MessageBox("Frame Rate", "Low performance has been detected and graphical settings have been reduced to improve gameplay.");

            Destroy(this);
            return;
        }
    }

}
