/*
 * Keeps one static challenge, with a type, progress and goal, plus a rank that sets goal sizes.
 * RandomiseChallenge picks one of the five real types at random, sets a goal based on rank and
 * zeroes progress. If the fly-in is complete, it also announces the new challenge through the HUD
 * announcer. Each Add method counts an event only when it matches the current type. Update checks
 * for completion, raises the rank, picks a new challenge, and reports changes through
 * m_bHasChanged.
 */
using UnityEngine;

public class ChallengeManager
{
    public enum Type
    {
        None,
        JumpObject,
        NearMissObject,
        UnderObject,
        Pickups,
        HugeAir,

        Max
    }

    public class Challenge
    {
        public Type eType;
        public PFloat fProgress = new PFloat(0.0f);
        public PFloat fGoal = new PFloat(0.0f);

        public Challenge()
        {
            Initialise();
        }

        public void Initialise()
        {
            eType = Type.None;
            fProgress.Set(0.0f);
            fGoal.Set(0.0f);
        }
    }

    static PInt m_nRank = new PInt(0);
    static int s_nRunsSinceChallengeChange = 0;
    static Challenge m_currentChallenge = new Challenge();
    /// <summary>
    /// Progress seen by the previous Update, used only to detect a change.
    /// </summary>
    static float m_fPreviousProgress = 0.0f;
    /// <summary>
    /// Set true on every new challenge and every progress change. Nothing in this class sets it
    /// back to false.
    /// </summary>
    public static bool m_bHasChanged = false;

    public static int GetRank()
    {
        return m_nRank.Get();
    }

    public static void SetRank(int nRank)
    {
        m_nRank.Set(nRank);
        RandomiseChallenge();
    }

    public static void RandomiseChallenge()
    {
        // Resetting the counter here makes OnRunStart count runs since the last new challenge,
        // whatever caused it.
        s_nRunsSinceChallengeChange = 0;

        m_currentChallenge.Initialise();
        // Random.Range with int bounds excludes the upper bound, so the type is never None or Max.
        m_currentChallenge.eType = (Type)Random.Range(1, (int)ChallengeManager.Type.Max);
        // Make a random type
        switch (m_currentChallenge.eType)
        {
            case Type.JumpObject:
                // Goals at rank 3: jump (int)(2 + 2.1) = 4, near miss 9, under and huge air max(1,
                // 1.5) = 1.5, pickups (9 + 4 + 4) * 0.33333 ≈ 5.67. Every goal is at least 1.
                m_currentChallenge.fGoal.Set((int)(2 + m_nRank.Get() * 0.7f));
                break;

            case Type.NearMissObject:
                // At rank 0 the product is 0, and Mathf.Max raises the goal to 1.
                m_currentChallenge.fGoal.Set(Mathf.Max(1.0f, m_nRank.Get() * 3.0f));
                break;

            case Type.UnderObject:
                m_currentChallenge.fGoal.Set(Mathf.Max(1.0f, m_nRank.Get() * 0.5f));
                break;

            case Type.Pickups:
                float fNearMiss = (m_nRank.Get() * 3.0f);
                float fJumpOver = (int)(2 + m_nRank.Get() * 0.7f);
                // The pickups goal is the mean of three times the rank and twice the jump goal.
                m_currentChallenge.fGoal.Set((fNearMiss + fJumpOver + fJumpOver) * 0.33333f);
                break;

            case Type.HugeAir:
                float fUnderObject = Mathf.Max(1.0f, m_nRank.Get() * 0.5f);
                m_currentChallenge.fGoal.Set(fUnderObject);
                break;

            default:
                m_currentChallenge.fGoal.Set(0.0f);
                break;
        }
        m_bHasChanged = true;

        // The announcement is made only after the fly-in, and only when both the HUD and its
        // announcer exist.
        if (Game.IsFlyInComplete())
        {
            GameHud hud = GameHud.GetInstance();
            if (hud != null)
            {
                Announcer announcer = hud.GetAnnouncer();
                if (announcer != null)
                {
                    // ForceNextSubText puts the full challenge text in the challenge line. It
                    // takes effect only if Announce actually queued "New Challenge".
                    announcer.Announce("New Challenge", Announcer.Priority.NewChallenge, 0, 0.8f);
                    announcer.ForceNextSubText("New Challenge", ChallengeManager.GetChallengeString(), 1);
                }
            }
        }
    }

    public static void OnRunStart()
    {
        s_nRunsSinceChallengeChange++;
        // Because every new challenge resets the counter, the 11th run start after one triggers
        // another.
        if (s_nRunsSinceChallengeChange > 10)
        {
            RandomiseChallenge();
        }
    }

    public static void Update()
    {
        if (IsComplete())
        {
            // The rank rises before the new challenge is picked, so its goal uses the higher rank.
            m_nRank.Add(1);
            Game.GetInstance().FirePartyCannon(Game.CannonTriggerType.ChallengeComplete);

            RandomiseChallenge();
        }

        float fProgress = m_currentChallenge.fProgress.Get();
        // Progress changes in whole steps of 1, so an exact float comparison detects each change.
        if (m_fPreviousProgress != fProgress)
        {
            m_bHasChanged = true;
        }
        m_fPreviousProgress = fProgress;
    }

    public static bool IsComplete()
    {
        // GetRoundedInt is applied to both progress and goal, so fractional goals such as the
        // pickups one are never compared directly as floats.
        if (m_currentChallenge.fProgress.GetRoundedInt() >= m_currentChallenge.fGoal.GetRoundedInt())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Counts one near miss toward the challenge, plays the pickup sound and fires the cannon.
    /// False means the event does not belong to the current challenge, and the other Add methods
    /// follow the same pattern.
    /// </summary>
    public static bool AddNearMiss()
    {
        if (m_currentChallenge.eType == Type.NearMissObject)
        {
            m_currentChallenge.fProgress.Add(1.0f);
            Game.GetInstance().PlayPickupSound();
            Game.GetInstance().FirePartyCannon(Game.CannonTriggerType.ChallengeProgress);
            return true;
        }
        return false;
    }

    public static bool AddJumpOver()
    {
        if (m_currentChallenge.eType == Type.JumpObject)
        {
            m_currentChallenge.fProgress.Add(1.0f);
            Game.GetInstance().PlayPickupSound();
            Game.GetInstance().FirePartyCannon(Game.CannonTriggerType.ChallengeProgress);
            return true;
        }
        return false;
    }

    public static bool AddUnderObject()
    {
        if (m_currentChallenge.eType == Type.UnderObject)
        {
            m_currentChallenge.fProgress.Add(1.0f);
            Game.GetInstance().PlayPickupSound();
            Game.GetInstance().FirePartyCannon(Game.CannonTriggerType.ChallengeProgress);
            return true;
        }
        return false;
    }

    public static bool AddPickup()
    {
        if (m_currentChallenge.eType == Type.Pickups)
        {
            m_currentChallenge.fProgress.Add(1.0f);
            Game.GetInstance().PlayPickupSound();
            Game.GetInstance().FirePartyCannon(Game.CannonTriggerType.ChallengeProgress);
            return true;
        }
        return false;
    }

    public static bool AddHugeAir()
    {
        if (m_currentChallenge.eType == Type.HugeAir)
        {
            m_currentChallenge.fProgress.Add(1.0f);
            Game.GetInstance().PlayPickupSound();
            Game.GetInstance().FirePartyCannon(Game.CannonTriggerType.ChallengeProgress);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds the full progress text with a unit per type, such as "3 / 9 Near Misses". It is empty
    /// when the type is None.
    /// </summary>
    public static string GetChallengeString()
    {
        string strString = string.Empty;
        switch (m_currentChallenge.eType)
        {
            case Type.JumpObject:
                strString = string.Empty + m_currentChallenge.fProgress.GetRoundedInt() + " / " + m_currentChallenge.fGoal.GetRoundedInt() + " Objects Jumped";
                break;

            case Type.NearMissObject:
                strString = string.Empty + m_currentChallenge.fProgress.GetRoundedInt() + " / " + m_currentChallenge.fGoal.GetRoundedInt() + " Near Misses";
                break;

            case Type.UnderObject:
                strString = string.Empty + m_currentChallenge.fProgress.GetRoundedInt() + " / " + m_currentChallenge.fGoal.GetRoundedInt() + " Objects Through";
                break;

            case Type.Pickups:
                strString = string.Empty + m_currentChallenge.fProgress.GetRoundedInt() + " / " + m_currentChallenge.fGoal.GetRoundedInt() + " Chests";
                break;

            case Type.HugeAir:
                strString = string.Empty + m_currentChallenge.fProgress.GetRoundedInt() + " / " + m_currentChallenge.fGoal.GetRoundedInt() + " Huge Airs";
                break;
        }
        return strString;
    }

    /// <summary>
    /// Progress and goal without a unit, used as the announcer's challenge line.
    /// </summary>
    public static string GetShortChallengeString()
    {
        return string.Empty + m_currentChallenge.fProgress.GetRoundedInt() + " / " + m_currentChallenge.fGoal.GetRoundedInt();
    }

    /// <summary>
    /// Resets progress only. The type and goal stay as they are.
    /// </summary>
    public static void ResetMission()
    {
        m_currentChallenge.fProgress.Set(0.0f);
    }

    public static float GetGoal()
    {
        return m_currentChallenge.fGoal.Get();
    }
    public static float GetProgress()
    {
        return m_currentChallenge.fProgress.Get();
    }
    public static float GetPercentageComplete()
    {
        // Returns progress as a fraction of the goal, so 3 of 9 gives about 0.33. The announcer
        // clamps it to the range 0 to 1.
        return m_currentChallenge.fProgress.Get() / m_currentChallenge.fGoal.Get();
    }

    public static Type GetChallengeType()
    {
        return m_currentChallenge.eType;
    }
}
