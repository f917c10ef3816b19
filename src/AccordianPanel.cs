/*
 * Tracks a panel's open or closed state and its expand direction. Open and Close only set the
 * in-between Opening or Closing state, and SetExpandDirection stores the direction, which defaults
 * to Right.
 */
using UnityEngine;

public class AccordianPanel : MonoBehaviour
{
    public enum State
    {
        Closed,
        Open,

        Opening,
        Closing,
    }

    public enum ExpandDirection
    {
        Left,
        Right,
    }

    State m_state;
    ExpandDirection m_expandDirection = ExpandDirection.Right;

    // Use this for initialization
    void Start ()
    {
		
	}

    public void SetExpandDirection(ExpandDirection direction)
    {
        m_expandDirection = direction;
    }

    public void Open()
    {
        m_state = State.Opening;
    }

    public void Close()
    {
        m_state = State.Closing;
    }

    void Update()
    {
    }
}
