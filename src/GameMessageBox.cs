using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The HUD's dialog: a title, a text and up to three buttons. While open it holds the UI level above
/// Minimal, so only its own buttons take presses. Listeners run once, on their button's press, and
/// are cleared whenever the box closes.
/// </summary>
public class GameMessageBox : MonoBehaviour
{
	public enum Type
	{
		YesNo,
		YesNoMaybe,
		MessageCenterButton
	}

	[SerializeField]
	private GameObject m_panel;
	[SerializeField]
	private Text m_title;
	[SerializeField]
	private Text m_text;
	[SerializeField]
	private Button m_confirmButton;
	[SerializeField]
	private Button m_cancelButton;
	[SerializeField]
	private Button m_otherButton;

	private const int k_nUiLevel = Game.UiLevel.Minimal + 1;

	private List<UnityAction> m_confirmListeners = new List<UnityAction>();
	private List<UnityAction> m_otherListeners = new List<UnityAction>();
	private bool m_bOpen = false;
	private int m_nPreviousUiLevel = 0;
	private Vector3 m_v3OtherButtonPosition;

	private void Awake()
	{
		m_confirmButton.onClick.AddListener(OnConfirmPressed);
		m_cancelButton.onClick.AddListener(OnCancelPressed);
		m_otherButton.onClick.AddListener(OnOtherPressed);
		m_v3OtherButtonPosition = m_otherButton.transform.localPosition;
		m_panel.SetActive(false);
	}

	public void Open(string title, string text, Type type)
	{
		if (!m_bOpen)
		{
			m_nPreviousUiLevel = Game.GetUiLevel();
			Game.SetUiLevel(k_nUiLevel);
			m_bOpen = true;
		}
		m_title.text = title;
		m_text.text = text;

		m_confirmButton.gameObject.SetActive(type != Type.MessageCenterButton);
		m_cancelButton.gameObject.SetActive(type != Type.MessageCenterButton);
		m_otherButton.gameObject.SetActive(type != Type.YesNo);

		Vector3 v3OtherPosition = m_v3OtherButtonPosition;
		if (type == Type.MessageCenterButton)
		{
			v3OtherPosition.x = 0.0f;
		}
		m_otherButton.transform.localPosition = v3OtherPosition;

		SetConfirmText("Yes");
		SetCancelText("No");
		SetOtherText(type == Type.MessageCenterButton ? "OK" : "Maybe");
		m_panel.SetActive(true);
	}

	public void SetConfirmText(string text)
	{
		m_confirmButton.GetComponentInChildren<Text>(true).text = text;
	}

	public void SetCancelText(string text)
	{
		m_cancelButton.GetComponentInChildren<Text>(true).text = text;
	}

	public void SetOtherText(string text)
	{
		m_otherButton.GetComponentInChildren<Text>(true).text = text;
	}

	public void AddConfirmListener(UnityAction listener)
	{
		m_confirmListeners.Add(listener);
	}

	public void AddOtherListener(UnityAction listener)
	{
		m_otherListeners.Add(listener);
	}

	/// <summary>
	/// Closes without running any listener.
	/// </summary>
	public void ForceClose()
	{
		m_confirmListeners.Clear();
		m_otherListeners.Clear();
		m_panel.SetActive(false);
		if (m_bOpen)
		{
			m_bOpen = false;
			Game.SetUiLevel(m_nPreviousUiLevel);
		}
	}

	private void OnConfirmPressed()
	{
		CloseAndRun(m_confirmListeners);
	}

	private void OnCancelPressed()
	{
		CloseAndRun(null);
	}

	private void OnOtherPressed()
	{
		CloseAndRun(m_otherListeners);
	}

	// The box closes before the listeners run, so a listener may open it again.
	private void CloseAndRun(List<UnityAction> listeners)
	{
		UnityAction[] toRun = listeners == null ? new UnityAction[0] : listeners.ToArray();
		ForceClose();
		for (int i = 0; i < toRun.Length; i++)
		{
			toRun[i]();
		}
	}
}
