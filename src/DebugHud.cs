/*
 * Each frame, shows "GROUND" or "AIR" in the first child Text, depending on whether the assigned
 * player is on the ground. It does nothing if either the player or the Text is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugHud : MonoBehaviour
{
    [SerializeField]
    Player m_player;

    Text m_textOnGround;

    // Use this for initialization
    void Start ()
    {
        m_textOnGround = GetComponentInChildren<Text>();
    }

    // Update is called once per frame
    void Update ()
    {
        if (m_player && m_textOnGround)
        {
            if (m_player.IsOnGround())
            {
                m_textOnGround.text = "GROUND";
            }
            else
            {
                m_textOnGround.text = "AIR";
            }
        }
    }
}
