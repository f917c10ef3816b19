using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settings panel. Open shows it at UI level Minimal with the game's current settings; Close
/// applies the volume sliders, saves the user data and goes back to level Full.
/// </summary>
public class GameMenu : MonoBehaviour
{
	[SerializeField]
	private GameObject m_panel;
	[SerializeField]
	private Slider m_volumeSlider;
	[SerializeField]
	private Slider m_musicSlider;
	[SerializeField]
	private Toggle m_vfxToggle;
	[SerializeField]
	private Toggle m_recordingToggle;

	public void Open()
	{
		Game.SetUiLevel(Game.UiLevel.Minimal);
		m_panel.SetActive(true);
		// Set without notifying, so opening the menu changes no setting.
		m_volumeSlider.SetValueWithoutNotify(Game.GetVolume());
		m_musicSlider.SetValueWithoutNotify(Game.GetMusicVolume());
		m_vfxToggle.SetIsOnWithoutNotify(Game.IsVFXOn());
		if (Game.GetInstance() != null)
		{
			m_recordingToggle.SetIsOnWithoutNotify(Game.GetInstance().IsUserRecordingEnabled());
		}
	}

	public void Close()
	{
		Game.SetVolume(m_volumeSlider.value);
		Game.SetMusicVolume(m_musicSlider.value);
		UserData userData = Game.GetUserData();
		if (userData != null)
		{
			userData.Save();
		}
		Game.SetUiLevel(Game.UiLevel.Full);
		m_panel.SetActive(false);
	}

	public void OnScreenResize()
	{
		GameHud hud = GameHud.GetInstance();
		if (hud != null)
		{
			m_panel.transform.localScale = Vector3.one * hud.GetScale();
			m_panel.transform.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0.0f);
		}
	}
}
