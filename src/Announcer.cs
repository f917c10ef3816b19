/*
 * Shows one short, animated announcement at a time, with a score line and a challenge line beneath
 * it. Announce stores the text in the "next" fields and rejects it when its priority is below the
 * priority already held. Update then runs the states None, Intro, Displaying, Outro and back to
 * None. Intro scales the message up along a sine curve over 0.3 seconds, and Outro scales it down
 * along a cosine. A queued text ends Displaying early, and when the Outro finishes it starts the
 * next Intro directly instead of passing through None.
 */
using UnityEngine;
using UnityEngine.UI;

public class Announcer : MonoBehaviour
{
    public enum Priority
    {
        None,
        NearMiss,
        OverObject,
        UnderObject,
        HugeAir,
        Pickup,
        HighScore,
        Achievement,
        NewChallenge,
        TrialEnd,
        End,
    }

    enum State
    {
        None,
        Intro,
        Displaying,
        Outro
    }

    /// <summary>
    /// Start sets either m_messageUiText or m_messageMesh, depending on the GameText's text type,
    /// and SetMessageScale scales whichever one is set.
    /// </summary>
    GameText m_message;
    Text m_messageUiText;
    TextMesh m_messageMesh;

    [SerializeField]
    Text m_scoreText;
    [SerializeField]
    Text m_challengeText;
    [SerializeField]
    Text m_relatedUiText;

    int m_nScore = 0;

    State m_eState = State.None;
    float m_fStateTime = 0.0f;

    const int k_nStringIdNone = -1;
    const int k_nStringIdCustom = -2;
    /// <summary>
    /// A sentinel value. k_nStringIdNone means nothing is queued, and k_nStringIdCustom means a
    /// text waits in m_strNextString.
    /// </summary>
    int m_nNextStringId = k_nStringIdNone;
    string m_strNextString = string.Empty;
    string m_strNextScore = string.Empty;
    string m_strNextChallenge = string.Empty;
    /// <summary>
    /// Priority of the text that is queued or showing. Announce rejects lower values, and only
    /// entering None resets it to 0.
    /// </summary>
    int m_nTextPriority = 0;
    const float k_fTransitionTime = 0.3f;
    const float k_fInvTransitionTime = 1.0f / k_fTransitionTime;

    float m_fScale = 1.0f;
    float m_fAdditionalScale = 1.0f;
    /// <summary>
    /// Scale factor for m_relatedUiText, used instead of the additional scale when the message is a
    /// 3D text mesh.
    /// </summary>
    float m_fScale3DTo2D = 1.0f;

    // Use this for initialization
    void Start()
    {
        m_message = GetComponent<GameText>();
        if (m_message != null)
        {
            if (m_message.GetTextType() == GameText.TextType.UI)
            {
                m_messageUiText = GetComponent<Text>();
            }
            else
            {
                m_messageMesh = GetComponent<TextMesh>();
            }
        }
        SetState(State.None);
    }

    void SetMessageScale(Vector3 v3Scale)
    {
        if (m_messageUiText != null)
        {
            // The additional scale comes from the latest Announce that was queued and multiplies
            // the animated scale.
            m_messageUiText.rectTransform.localScale = v3Scale * m_fAdditionalScale;
        }
        if (m_messageMesh != null)
        {
            m_messageMesh.transform.localScale = v3Scale * m_fAdditionalScale;
            if (m_relatedUiText != null)
            {
                m_relatedUiText.rectTransform.localScale = v3Scale * m_fScale3DTo2D;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (m_message == null)
        {
            return;
        }

        switch (m_eState)
        {
            case State.Intro:
                UpdateIntro();
                break;

            case State.Outro:
                UpdateOutro();
                break;

            case State.Displaying:
                UpdateDisplaying();
                break;

            default:
                // In None, a queued text is applied and Intro begins in the same frame.
                if (m_nNextStringId != k_nStringIdNone)
                {
                    UpdateWithNextText();
                    SetState(State.Intro);
                }
                break;
        }

        // Time advances after the state handler, so a state entered this frame starts its next
        // frame at deltaTime rather than zero.
        m_fStateTime += Time.deltaTime;
    }

    void UpdateIntro()
    {
        if (m_fStateTime < k_fTransitionTime)
        {
            // At 0.15 s the sine argument is π/4, which gives about 0.71 times m_fScale. The scale
            // reaches the full m_fScale at 0.3 s.
            SetMessageScale(Vector3.one * Mathf.Sin(Mathf.PI * 0.5f * (m_fStateTime * k_fInvTransitionTime)) * m_fScale);
        }
        else
        {
            SetMessageScale(Vector3.one * m_fScale);
            SetState(State.Displaying);
        }
    }

    void UpdateWithNextText()
    {
        m_message.SetText(m_strNextString);
        m_scoreText.text = m_strNextScore;
        m_challengeText.text = m_strNextChallenge;

        // The score colour shifts from cyan toward green as the score rises. Blue is 1 minus
        // score/150, so 75 points gives 0.5 and 150 or more gives pure green.
        if (m_nScore > 0)
        {
            float fOverScore = m_nScore / 150.0f;
            m_scoreText.color = new Color(0.0f, 1.0f, 1.0f - Mathf.Clamp(fOverScore, 0.0f, 1.0f));
        }

        // The challenge colour shifts from yellow toward red as the challenge nears completion. A
        // challenge text of one character or less keeps its old colour.
        if (m_strNextChallenge != null && m_strNextChallenge.Length > 1)
        {
            float fPercentageComplete = ChallengeManager.GetPercentageComplete();
            m_challengeText.color = new Color(1.0f, 1.0f - Mathf.Clamp(fPercentageComplete, 0.0f, 1.0f), 0.0f);
        }

        // Clearing the queue here is how Update and UpdateOutro later see that nothing else is
        // waiting.
        m_strNextString = string.Empty;
        m_strNextScore = string.Empty;
        m_strNextChallenge = string.Empty;
        m_nNextStringId = k_nStringIdNone;
    }

    void UpdateOutro()
    {
        if (m_fStateTime < k_fTransitionTime)
        {
            // The cosine mirrors the intro. The scale is about 0.71 at 0.15 s and falls to 0 at
            // 0.3 s.
            SetMessageScale(Vector3.one * Mathf.Cos(Mathf.PI * 0.5f * (m_fStateTime * k_fInvTransitionTime)) * m_fScale);
        }
        else
        {
            bool bHasAlreadyStarted = false; // This should increase responsiveness.
            if (m_nNextStringId != k_nStringIdNone)
            {
                // Announce only ever queues k_nStringIdCustom. A text queued during the outro
                // therefore goes straight into a new Intro, skipping None and the priority and
                // score reset it performs.
                if (m_nNextStringId == k_nStringIdCustom)
                {
                    bHasAlreadyStarted = true;
                    UpdateWithNextText();
                    SetState(State.Intro);
                }
            }

            if (!bHasAlreadyStarted)
            {
                SetMessageScale(Vector3.zero);
                SetState(State.None);
            }
        }
    }

    void UpdateDisplaying()
    {
        // A message stays up for about 1.5 seconds, or ends at once when another text is queued.
        if (m_nNextStringId != k_nStringIdNone || m_fStateTime > 1.5f)
        {
            SetState(State.Outro);
        }
    }

    void SetState(State state)
    {
        // Zeroing the time here is why every transition curve starts from its beginning.
        m_fStateTime = 0.0f;
        m_eState = state;
        if (m_message)
        {
            // Entering None clears all three texts and zeroes the held priority, so the next
            // Announce is accepted at any priority.
            if (m_eState == State.None)
            {
                m_message.SetText(string.Empty);
                m_scoreText.text = string.Empty;
                m_challengeText.text = string.Empty;

                m_nScore = 0;
                m_nTextPriority = 0;

                if (m_messageUiText != null)
                {
                    m_messageUiText.enabled = false;
                }
            }
            else if (m_eState == State.Intro)
            {
                if (m_messageUiText != null)
                {
                    m_messageUiText.enabled = true;
                }
            }
        }
    }

    public void Announce(string text)
    {
        Announce(text, Priority.None);
    }

    public void Announce(string text, Priority ePriority)
    {
        Announce(text, ePriority, 0);
    }

    /// <summary>
    /// Maps an announcement priority to the challenge type it counts toward. Priorities with no
    /// matching challenge give None.
    /// </summary>
    public ChallengeManager.Type GetChallengeTypeForPriority(Priority ePriority)
    {
        switch (ePriority)
        {
            case Priority.NearMiss:
                return ChallengeManager.Type.NearMissObject;
            case Priority.OverObject:
                return ChallengeManager.Type.JumpObject;
            case Priority.UnderObject:
                return ChallengeManager.Type.UnderObject;
            case Priority.Pickup:
                return ChallengeManager.Type.Pickups;
            case Priority.HugeAir:
                return ChallengeManager.Type.HugeAir;
            default:
                break;
        }
        return ChallengeManager.Type.None;
    }

    public void Announce(string text, Priority ePriority, int nScore, float fAdditionalScale = 1.0f)
    {
        int nPriorityAsInt = (int)ePriority;

        if (m_message == null)
        {
            return;
        }

        // An equal priority passes, so a newer text of the same kind replaces the one queued.
        if ((m_nTextPriority > nPriorityAsInt))
        {
            return;
        }

        // The text is compared with the one displayed. A different text is queued for the next
        // intro, while a repeat of the shown text updates the sub-lines in place.
        if (text != m_message.GetText())
        {
            m_nNextStringId = k_nStringIdCustom;
            m_strNextString = text;
            m_nTextPriority = nPriorityAsInt;
            m_fAdditionalScale = fAdditionalScale;

            if (nScore > 0)
            {
                m_strNextScore = nScore.ToString() + " pts";
                m_nScore = nScore;
            }
            else
            {
                m_strNextScore = string.Empty;
                m_nScore = 0;
            }

            ChallengeManager.Type eChallengeType = ChallengeManager.GetChallengeType();
            ChallengeManager.Type eChallengeTypeForPriority = GetChallengeTypeForPriority(ePriority);

            // The challenge line appears only when this announcement's kind matches the active
            // challenge type.
            if (eChallengeTypeForPriority == eChallengeType)
            {
                m_strNextChallenge = ChallengeManager.GetShortChallengeString();
            }
            else
            {
                m_strNextChallenge = string.Empty;
            }

            var game = Game.GetInstance();
            if (game != null)
            {
                game.FirePartyCannon(Game.CannonTriggerType.Announcement);
            }
        }
        else
        {
            // Repeating the shown text pulls a display that has run past 0.75 s back to 0.75 s.
            // The message then stays up for roughly another 0.75 s before the 1.5 s limit.
            if (m_eState == State.Displaying && m_fStateTime > 0.75f)
            {
                m_fStateTime = 0.75f;
            }

            if (nScore > 0)
            {
                m_scoreText.text = nScore.ToString() + " pts";
                m_nScore = nScore;
            }
            else
            {
                m_scoreText.text = string.Empty;
                m_nScore = 0;
            }
            ChallengeManager.Type eChallengeType = ChallengeManager.GetChallengeType();
            ChallengeManager.Type eChallengeTypeForPriority = GetChallengeTypeForPriority(ePriority);

            if (eChallengeTypeForPriority == eChallengeType)
            {
                m_challengeText.text = ChallengeManager.GetShortChallengeString();
            }
            else
            {
                m_challengeText.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Replaces a sub-line of the queued announcement, but only while the queued main text equals
    /// expectedMainText. nSubId 1 selects the challenge line and any other value the score line. It
    /// must follow Announce, because Announce overwrites both lines.
    /// </summary>
    public void ForceNextSubText(string expectedMainText, string text, int nSubId = 0)
    {
        if (m_strNextString == expectedMainText)
        {
            if (nSubId == 1)
            {
                m_strNextChallenge = text;
            }
            else
            {
                m_strNextScore = text;
            }
        }
    }

    /// <summary>
    /// m_fScale multiplies the animated message scale, and m_fScale3DTo2D scales m_relatedUiText.
    /// </summary>
    public void SetScale(float fScale, float fScale3DTo2D = 1.0f)
    {
        m_fScale = fScale;
        m_fScale3DTo2D = fScale3DTo2D;
    }
}
