/*
 * Vehicle-selection button drawn by a RawImage. It keeps a prefab and an IAP string that are set
 * from outside, and passes clicks and press-downs to the GameOverHud singleton. Each frame it
 * eases its grey tint toward a target brightness. Pressing lowers that target to 70% of the base
 * level, and releasing restores it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class VehicleButtonImage : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler // required interface when using the OnPointerClick method.
{
	private RawImage m_rawImage;
	private Texture2D m_textureToLoad;
	private GameObject m_prefab;
	private string m_strIAP;
	/// <summary>
	/// m_fBrightness is the level the tint eases toward, and m_fBaseBrightness is the resting level
	/// that pointer-up returns to.
	/// </summary>
	private float m_fBrightness = 1.0f;
	private float m_fBaseBrightness = 1.0f;

	void Start ()
	{
		m_rawImage = GetComponent<RawImage>();
		if (m_rawImage && m_textureToLoad != null)
		{
			m_rawImage.texture = m_textureToLoad;
			m_textureToLoad = null;
		}
	}

	/// <summary>
	/// Moves the red channel toward the target by at most 3 per second and writes it to all three
	/// channels. At 60 fps, going from 1.0 to 0.7 takes six steps of 0.05.
	/// </summary>
	void Update()
	{
		if (m_rawImage.color.r > m_fBrightness)
		{
			float fBrightness = m_rawImage.color.r - Time.deltaTime * 3;
			if (fBrightness < m_fBrightness)
			{
				fBrightness = m_fBrightness;
			}
			m_rawImage.color = new Color(fBrightness, fBrightness, fBrightness);
		}
		else if (m_rawImage.color.r < m_fBrightness)
		{
			float fBrightness = m_rawImage.color.r + Time.deltaTime * 3;
			if (fBrightness > m_fBrightness)
			{
				fBrightness = m_fBrightness;
			}
			m_rawImage.color = new Color(fBrightness, fBrightness, fBrightness);
		}
	}

	/// <summary>
	/// When no press is in progress, the target simply takes the new level. During a press it is
	/// capped at the new level, so the button stays dimmed. The base is updated only after the
	/// comparison.
	/// </summary>
	public void SetBrightness(float brightness)
	{
		if (m_fBrightness == m_fBaseBrightness)
		{
			m_fBrightness = brightness;
		}
		else
		{
			m_fBrightness = Mathf.Clamp(m_fBrightness, 0, brightness);
		}
		m_fBaseBrightness = brightness;
	}

	public void SetPrefab(GameObject o)
	{
		m_prefab = o;
	}

	public string GetIAP()
	{
		return m_strIAP;
	}

	public void SetIAP(string strIAP)
	{
		m_strIAP = strIAP;
	}

	public void SetTexture(Texture2D texture)
	{
		if (m_rawImage == null)
		{
			// Start has not found the RawImage yet, so the texture waits here until Start applies
			// it.
			m_textureToLoad = texture;
		}
		else
		{
			m_rawImage.texture = texture;
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (m_prefab == null)
			return;
        GameOverHud.GetInstance().OnVehicleButtonClick(m_prefab, m_strIAP);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// Presses are ignored while the UI level is above Full.
		if (Game.GetUiLevel() > Game.UiLevel.Full)
		{
			return;
		}
        GameOverHud.GetInstance().SetTouchStartedOnUI(eventData.pointerId);
		GameOverHud.GetInstance().OnVehicleButtonPressDown(this);
		m_fBrightness = Mathf.Clamp(m_fBaseBrightness - (m_fBaseBrightness * 0.3f), 0f, 1f);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		m_fBrightness = m_fBaseBrightness;
	}
}
