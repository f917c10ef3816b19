/*
 * World-selection button drawn by a RawImage. It holds a WorldInfo, sends clicks and press-downs
 * to GameOverHud, and eases its grey tint toward a target brightness. The target is dimmed to 70%
 * of the base level while pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class WorldButtonImage : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler // required interface when using the OnPointerClick method.
{
	private WorldInfo m_info;
	private RawImage m_rawImage;

	private Texture2D m_textureToLoad;
	private float m_fBrightness = 1.0f;
	/// <summary>
	/// Resting level that pointer-up restores; m_fBrightness is the current target.
	/// </summary>
	private float m_fBaseBrightness = 1.0f;

	void Start()
	{
		m_rawImage = GetComponent<RawImage>();
		if (m_rawImage && m_textureToLoad != null)
		{
			m_rawImage.texture = m_textureToLoad;
			m_textureToLoad = null;
		}
	}

	/// <summary>
	/// Steps the red channel toward the target by up to 3 per second and copies it into all three
	/// channels.
	/// </summary>
	void Update()
	{
		if(m_rawImage.color.r > m_fBrightness)
		{
			float fBrightness = m_rawImage.color.r - Time.deltaTime * 3;
			if(fBrightness < m_fBrightness)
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

	public void SetWorldInfo(WorldInfo info)
	{
		m_info = info;
	}

	public void SetTexture(Texture2D texture)
	{
		if (m_rawImage == null)
		{
			// Before Start, no RawImage is known, so the texture is held until Start applies it.
			m_textureToLoad = texture;
		}
		else
		{
			m_rawImage.texture = texture;
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// A button without a WorldInfo ignores clicks.
		if (m_info == null)
			return;
		GameOverHud.GetInstance().OnWorldButtonClick(m_info);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if(Game.GetUiLevel() > Game.UiLevel.Full)
		{
			return;
		}
        GameOverHud.GetInstance().SetTouchStartedOnUI(eventData.pointerId);
		GameOverHud.GetInstance().OnWorldButtonPressDown(this);
		// A base level of 0.5 gives a pressed target of 0.35.
		m_fBrightness = Mathf.Clamp(m_fBaseBrightness - (m_fBaseBrightness * 0.3f), 0f, 1f);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		m_fBrightness = m_fBaseBrightness;
	}

	public void SetBrightness(float brightness)
	{
		// Unpressed, the target follows the new level; pressed, it is capped by it. The base
		// changes after this test.
		if(m_fBrightness == m_fBaseBrightness)
		{
			m_fBrightness = brightness;
		}
		else
		{
			m_fBrightness = Mathf.Clamp(m_fBrightness, 0, brightness);
		}
		m_fBaseBrightness = brightness;
	}
}
