using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game HUD on the canvas: score and hi-score texts, the announcer, the message box and the
/// pause state. It scales every registered GameText to the screen.
/// </summary>
public class GameHud : MonoBehaviour
{
	private static GameHud s_instance = null;
	private static List<GameText> s_textObjects = new List<GameText>();

	[SerializeField]
	private Text m_scoreText;
	[SerializeField]
	private Text m_hiScoreText;
	[SerializeField]
	private Announcer m_announcer;
	[SerializeField]
	private GameMessageBox m_messageBox;
	// The screen's shorter side at which the HUD is drawn at scale 1.
	[SerializeField]
	private float m_fReferenceSize = 1080.0f;
	[SerializeField]
	private float m_fTextScale = 1.0f;
	[SerializeField]
	private float m_fAnnouncerScale = 1.5f;

	private float m_fScale = 1.0f;
	private bool m_bFlyInComplete = false;
	private bool m_bRunning = false;
	private bool m_bPaused = false;

	public static GameHud GetInstance()
	{
		return s_instance;
	}

	private void Awake()
	{
		s_instance = this;
		s_textObjects.Clear();
		UpdateTextVisibility();
	}

	public static void AddTextObject(GameText text)
	{
		s_textObjects.Add(text);
	}

	// Pixels outside the device's safe area on each side.
	public static int GetTopOffset()
	{
		return (int)(Screen.height - Screen.safeArea.yMax);
	}

	public static int GetBottomOffset()
	{
		return (int)Screen.safeArea.yMin;
	}

	public static int GetLeftOffset()
	{
		return (int)Screen.safeArea.xMin;
	}

	public static int GetRightOffset()
	{
		return (int)(Screen.width - Screen.safeArea.xMax);
	}

	public GameMessageBox GetMessageBox()
	{
		return m_messageBox;
	}

	public Announcer GetAnnouncer()
	{
		return m_announcer;
	}

	public float GetScale()
	{
		return m_fScale;
	}

	public float GetTextScale()
	{
		return m_fScale * m_fTextScale;
	}

	public float GetAnnouncerScale()
	{
		return m_fScale * m_fAnnouncerScale;
	}

	/// <summary>
	/// Opens the message box with one centre button.
	/// </summary>
	public void MessageBox(string title, string text)
	{
		MessageBox(title, text, GameMessageBox.Type.MessageCenterButton);
	}

	public void MessageBox(string title, string text, GameMessageBox.Type type)
	{
		if (m_messageBox != null)
		{
			m_messageBox.Open(title, text, type);
		}
	}

	public void Announce(string text, Announcer.Priority ePriority = Announcer.Priority.None, int nScore = 0)
	{
		if (m_announcer != null)
		{
			m_announcer.Announce(text, ePriority, nScore);
		}
	}

	public void SetScoreText(int nScore)
	{
		m_scoreText.text = nScore.ToString();
	}

	public void SetHiScoreText(int nHiScore)
	{
		m_hiScoreText.text = "HiScore " + nHiScore;
	}

	public void OnChangeWorldInfo()
	{
		UserData userData = Game.GetUserData();
		if (userData != null)
		{
			SetHiScoreText(userData.GetHiScore());
		}
	}

	public void OnRunStart()
	{
		m_bRunning = true;
		SetScoreText(0);
		UpdateTextVisibility();
	}

	public void OnRunEnd()
	{
		m_bRunning = false;
		UpdateTextVisibility();
	}

	public void OnFlyInComplete()
	{
		m_bFlyInComplete = true;
		UpdateTextVisibility();
	}

	// Nothing shows during the fly-in; then the score during a run and the hi-score after it.
	private void UpdateTextVisibility()
	{
		m_scoreText.enabled = m_bFlyInComplete && m_bRunning;
		m_hiScoreText.enabled = m_bFlyInComplete && !m_bRunning;
	}

	public void OnPauseClicked()
	{
		if (m_bPaused)
		{
			Resume();
			return;
		}
		m_bPaused = true;
		Time.timeScale = 0.0f;
		if (m_messageBox != null)
		{
			m_messageBox.ForceClose();
			m_messageBox.Open("Paused", string.Empty, GameMessageBox.Type.MessageCenterButton);
			m_messageBox.SetOtherText("Resume");
			m_messageBox.AddOtherListener(Resume);
		}
	}

	private void Resume()
	{
		if (!m_bPaused)
		{
			return;
		}
		m_bPaused = false;
		Time.timeScale = 1.0f;
		if (m_messageBox != null)
		{
			m_messageBox.ForceClose();
		}
	}

	public void OnScreenResize()
	{
		m_fScale = Mathf.Min(Screen.width, Screen.height) / m_fReferenceSize;
		for (int i = 0; i < s_textObjects.Count; i++)
		{
			if (s_textObjects[i] != null)
			{
				s_textObjects[i].OnResizeScreen();
			}
		}
	}
}
