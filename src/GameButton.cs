using UnityEngine;
using UnityEngine.EventSystems;
public class GameButton : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
	private UnityEngine.UI.RawImage m_rawImage = null;
	private Texture2D m_textureToLoad = null;
	private float m_fBrightness = 1.0f;
	private float m_fBaseBrightness = 1.0f;
	public UnityEngine.Events.UnityEvent m_OnPointerClick;
	public UnityEngine.Events.UnityEvent m_OnPointerDown;
	public UnityEngine.Events.UnityEvent m_OnPointerUp;

	private AudioClip m_clickSound = null;
	private int m_nUiLevel = 0;


	//ui levels are used to control which ui buttons can be activated 
	//and when. The standard ui Level is 0 for all game play, so we
	//can put in ui screens which are behind that with a ui level of 
	//1 or more.

	public void SetUiLevel(int nLevel)
	{
		m_nUiLevel = nLevel;
	}

	public int GetUiLevel()
	{
		return m_nUiLevel;
	}



	private void Start()
	{
		InitialiseCallbacks();

		m_rawImage = GetComponent<UnityEngine.UI.RawImage>();
		// A texture set before Start finds no image yet and is kept here, then applied once the
		// image is found.
		if(m_rawImage && m_textureToLoad != null)
		{
			m_rawImage.texture = m_textureToLoad;
			m_rawImage.rectTransform.sizeDelta = new Vector2(m_textureToLoad.width, m_textureToLoad.height);
			m_textureToLoad = null;			
		}

		Game gameInstance = Game.GetInstance();
		if (gameInstance != null)
		{
			m_clickSound = gameInstance.GetMenuButtonSound();
		}
	}

	public void InitialiseCallbacks()
	{
		if (m_OnPointerClick == null)
			m_OnPointerClick = new UnityEngine.Events.UnityEvent();
		if (m_OnPointerDown == null)
			m_OnPointerDown = new UnityEngine.Events.UnityEvent();
		if (m_OnPointerUp == null)
			m_OnPointerUp = new UnityEngine.Events.UnityEvent();
	}

	/// <summary>
	/// This assumes a RawImage on the same object; without one, m_rawImage stays null and this
	/// throws.
	/// </summary>
	private void Update()
	{
		//used for smoothly changing the brightness of a UI button, so that we get a flash for when the button is clicked
		if (m_rawImage.color.r > m_fBrightness)
		{
			// The colour moves toward the target at 3 units per second and is clamped so it does
			// not overshoot, e.g. from 1.0 to 0.7 takes 0.1 s.
			float val = m_rawImage.color.r - Time.deltaTime * 3.0f;
			if(val < m_fBrightness)
			{
				val = m_fBrightness;
			}
			m_rawImage.color = new Color(val, val, val);
		}
		else if (m_rawImage.color.r < m_fBrightness)
		{
			float val = m_rawImage.color.r + Time.deltaTime * 3.0f;
			if (val > m_fBrightness)
			{
				val = m_fBrightness;
			}
			m_rawImage.color = new Color(val, val, val);
		}
	}


	public void SetBrightness(float brightness)
	{
		// When the button is not pressed, the new brightness applies at once; when it is pressed,
		// the dimmed value is only capped by the new base.
		if(m_fBrightness == m_fBaseBrightness)
		{
			m_fBrightness = brightness;
		}
		else
		{
			m_fBrightness = Mathf.Clamp(m_fBrightness, 0.0f, brightness);
		}
		m_fBaseBrightness = brightness;
	}


	//Changes the texture used for the buttons UI image
	public void SetTexture(Texture2D texture)
	{
		if(m_rawImage == null)
		{
			m_textureToLoad = texture;
			return;
		}
		m_rawImage.texture = texture;
		m_rawImage.rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Buttons whose ui level is below the game's current level ignore input, so screens behind
		// the active one cannot be clicked.
		if (Game.GetUiLevel() > m_nUiLevel)
		{
			return;
		}
		if (m_OnPointerClick != null)
		{
			m_OnPointerClick.Invoke();
		}

		if (m_clickSound)
		{
			Game gameInstance = Game.GetInstance();
			if (gameInstance != null)
			{
				gameInstance.PlayClip(m_clickSound, false);
			}
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (Game.GetUiLevel() > m_nUiLevel)
		{
			return;
		}

		// A press dims the button to 70 percent of its base, e.g. base 1.0 gives 0.7.
		m_fBrightness = Mathf.Clamp(m_fBaseBrightness - (m_fBaseBrightness * 0.3f), 0.0f, 1.0f);
		GameOverHud.GetInstance().SetTouchStartedOnUI(eventData.pointerId);
		if (m_OnPointerDown != null)
		{
			m_OnPointerDown.Invoke();
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (Game.GetUiLevel() > m_nUiLevel)
		{
			return;
		}

		m_fBrightness = m_fBaseBrightness;
		if (m_OnPointerUp != null)
		{
			m_OnPointerUp.Invoke();
		}
	}
}
