/*
 * Places, scales, styles and pulses one piece of game text, held in either a UI Text or a TextMesh
 * on the same object. Start caches the components and the initial scale, registers with GameHud,
 * and ends by calling OnResizeScreen. OnResizeScreen applies the font from Game and derives a base
 * scale from the hud's text or announcer scale. That base scale drives screen positioning for UI
 * text and local placement for a TextMesh. It is also the lower bound that Update pulses above, so
 * it must be set before pulsing looks right.
 */
using UnityEngine;
using UnityEngine.UI;

// used to manage any text in the game.
public class GameText : MonoBehaviour {

    /// <summary>
    /// Fractions of the screen width and height. For UI text, y is measured down from the top; a
    /// TextMesh uses m_yScreenPercent directly as its local height.
    /// </summary>
    [SerializeField]
    private float m_xScreenPercent = 0.5f;
    [SerializeField]
    private float m_yScreenPercent = 0.5f;
    [SerializeField]
    private int m_fontId;
    [SerializeField]
    private float m_fPulseSpeed = 3.0f;
    /// <summary>
    /// Pulse amplitude, given in UI units; zero or less turns pulsing off. Start converts it for a
    /// TextMesh.
    /// </summary>
    [SerializeField]
    private float m_fPulseSize;
    [SerializeField]
    private bool m_bIgnoreGlobalTextScale;
    [SerializeField]
    private bool m_bOffsetFromParent;
    [SerializeField]
    private bool m_bUseDeviceTopOffset;
    [SerializeField]
    private bool m_bUseDeviceBottomOffset;

    [SerializeField]
    private TextType m_type;
    /// <summary>
    /// UI uses the Text component. CameraSpace3D is reparented under the main camera in Start.
    /// WorldSpace3D keeps its parent.
    /// </summary>
    public enum TextType
    {
        UI,
        CameraSpace3D,
        WorldSpace3D
    }

    private Text m_text;
    private TextMesh m_textMesh;
    private GameObject m_canvas;
    private Text m_parentText;

    private Vector3 m_v3InitialScale = Vector3.one;
    private float m_fBaseScale = 1.0f;
    private Vector2 m_v2FromParent = Vector2.zero;

    private float m_fPulseTimer;

    /// <summary>
    /// Converts pixel-sized UI values to world units; for example, a pulse size of 8 becomes 0.1.
    /// </summary>
    private const float k_fUiTo3D = 0.0125f;

    private Announcer m_announcer;

    private bool m_bFontSet;    // debug variable to tell if set font has been done.

    private void Start()
    {
        // A parent is required here; with none, this line throws.
        m_canvas = transform.parent.gameObject;
        m_text = GetComponent<Text>();
        m_textMesh = GetComponent<TextMesh>();
        if (m_text != null)
        {
            // Captured before any reparenting, so later scaling multiplies the authored scale.
            // Only its x is used later, so a non-uniform scale becomes uniform.
            m_v3InitialScale = m_text.rectTransform.localScale;
        }
        else if (m_textMesh != null)
        {
            m_fPulseSize *= k_fUiTo3D;          // UI elements work in terms of pixels, so need to account for that with world space objects.
            m_v3InitialScale = m_textMesh.transform.localScale;
        }

        if (m_type == TextType.CameraSpace3D)
        {
            // Reparented after the scale is read, so the localPosition set in OnResizeScreen is
            // relative to the camera.
            transform.parent = Camera.main.transform;
        }

        GameHud.AddTextObject(this);

        // Must be fetched before OnResizeScreen, which picks the announcer scale and forwards
        // scales when an Announcer exists.
        m_announcer = GetComponent< Announcer >();

        if (m_bOffsetFromParent && transform.parent != null)
        {
            m_parentText = transform.parent.GetComponent<Text>();
            if (m_parentText != null)
            {
                // With the offset flag set, OnResizeScreen leaves the position alone and only
                // rescales.
                m_v2FromParent = m_text.rectTransform.position;
            }
        }
        OnResizeScreen();               // set up positioning of text object on screen.
    }

    private void SetFont()
    {
        Game game = Game.GetInstance();
        if (game == null)
        {
            return;
        }
        if (m_text)
        {
            Game.FontInfo info = game.GetFont(m_fontId);
            m_text.font = info.font;
            m_text.fontSize = info.pointSize;
            m_text.color = info.color;

            m_text.verticalOverflow = VerticalWrapMode.Overflow;

            // Centred text may run past the rect horizontally, while left- or right-aligned text
            // wraps inside it. Vertical overflow is always allowed.
            if (m_text.alignment == TextAnchor.LowerCenter || m_text.alignment == TextAnchor.MiddleCenter || m_text.alignment == TextAnchor.UpperCenter)
            {
                m_text.horizontalOverflow = HorizontalWrapMode.Overflow;
            }
            else
            {
                m_text.horizontalOverflow = HorizontalWrapMode.Wrap;
            }
            m_bFontSet = true;
        }
        else if (m_textMesh != null)
        {
            Game.FontInfo info = game.GetFont(m_fontId);
            m_textMesh.font = info.font;
            m_textMesh.fontSize = info.pointSize;
            m_textMesh.color = info.color;
            m_bFontSet = true;
        }
    }

    private void Update()
    {
        // Scale swings between base and base plus twice the pulse size. For example, base 1 and
        // size 0.1 give 1.0 to 1.2, with one cycle every 2π/m_fPulseSpeed seconds (about 2.1 s at
        // 3).
        if (m_fPulseSize > 0)
        {
            m_fPulseTimer += Time.deltaTime * m_fPulseSpeed;
            float rScale = m_fBaseScale + m_fPulseSize + Mathf.Sin( m_fPulseTimer ) * m_fPulseSize;
            // Every non-UI type writes to the TextMesh transform instead.
            if (m_type == TextType.UI)
            {
                m_text.rectTransform.localScale = new Vector3(rScale, rScale, rScale);
            }
            else
            {
                m_textMesh.transform.localScale = new Vector3(rScale, rScale, rScale);
            }
        }        
    }

    public void OnResizeScreen()
    {
        GameHud hud = GameHud.GetInstance();
        // Uses a scale of 1 without a hud or when global scale is ignored, the announcer scale
        // when an Announcer is attached, and otherwise the global text scale.
        if (hud == null || m_bIgnoreGlobalTextScale)
        {
            OnResizeScreen(1.0f);
        }
        else
        {
            if (m_announcer != null)
            {
                OnResizeScreen(hud.GetAnnouncerScale());
            }
            else
            {
                OnResizeScreen(hud.GetTextScale());
            }
        }
    }

    public void OnResizeScreen(float fScale)
    {
        // Repeated here because callers can pass a scale directly.
        if (m_bIgnoreGlobalTextScale)
        {
            fScale = 1.0f;
        }

        // The font is reapplied on every resize and skipped silently while no Game instance
        // exists.
        SetFont();

        // For example, scale 1.5 with an initial x scale of 2 gives 3.
        m_fBaseScale = fScale * m_v3InitialScale.x;
        float fAnnouncerScale = m_fBaseScale;

        // For camera-space text the hud scale is discarded. Base becomes initial x times 0.008 on
        // screens more than twice as tall as wide, else times 0.01. The announcer value reduces to
        // fScale / (0.007 or 0.009 × initial x); with fScale 1 and initial 1 on a normal screen,
        // that is 1/0.009 ≈ 111.1.
        if (m_type == TextType.CameraSpace3D)
        {
            // hacked scaling for 3d text, i think the canvas is too small            
            // figure out if this is ipad or iphone based on screen dimensions
            if (Screen.height > Screen.width * 2.0f)
            {
                // iphone X
                m_fBaseScale = m_v3InitialScale.x * 0.008f;
                fAnnouncerScale /= m_v3InitialScale.x * 0.007f * m_v3InitialScale.x;
            }
            else
            {
                // anything else
                m_fBaseScale = m_v3InitialScale.x * 0.01f;
                fAnnouncerScale /= m_v3InitialScale.x * 0.009f * m_v3InitialScale.x;
            }
        }

        // need to work out scaling a different way when using an announcer
        if (m_announcer != null)
        {
            // Receives both the applied scale and the separately derived announcer value.
            m_announcer.SetScale(m_fBaseScale, fAnnouncerScale);
        }

        // font size
        if (m_text != null)
        {
            if (!m_bOffsetFromParent)
            {
                float offsetHeight = 0.0f;
                // The top offset moves the text down and the bottom offset moves it up; top wins
                // if both flags are set.
                if (m_bUseDeviceTopOffset)
                {
                    offsetHeight = -GameHud.GetTopOffset();
                }
                else if (m_bUseDeviceBottomOffset)
                {
                    offsetHeight = GameHud.GetBottomOffset();
                }
                // Screen y grows upward, so y percent is flipped. On a 1080×1920 screen with 0.5
                // and 0.25, the anchor is (540, 1440) before offsets.
                var pos = new Vector3(Screen.width * m_xScreenPercent, Screen.height * (1.0f - m_yScreenPercent) + offsetHeight, 0);
                // Left-aligned text shifts right and right-aligned text shifts left by half its
                // scaled width; for example, a width of 200 at scale 1.5 moves 150 pixels. Centred
                // text stays on the anchor.
                if (m_text.alignment == TextAnchor.LowerLeft || m_text.alignment == TextAnchor.MiddleLeft || m_text.alignment == TextAnchor.UpperLeft)
                {
                    pos.x += m_text.rectTransform.sizeDelta.x * 0.5f * m_fBaseScale;
                }
                else if (m_text.alignment == TextAnchor.LowerRight || m_text.alignment == TextAnchor.MiddleRight || m_text.alignment == TextAnchor.UpperRight)
                {
                    pos.x -= m_text.rectTransform.sizeDelta.x * 0.5f * m_fBaseScale;
                }
                m_text.rectTransform.position = pos;
            }

            m_text.rectTransform.localScale = new Vector3(m_fBaseScale, m_fBaseScale, m_fBaseScale);
        }
        if (m_textMesh != null)
        {
            m_textMesh.transform.localScale = new Vector3(m_fBaseScale, m_fBaseScale, m_fBaseScale);
            // Placed 3.5 units along the parent's local z, with m_yScreenPercent as a raw local
            // height and rotation reset to the parent's orientation.
            m_textMesh.transform.localPosition = new Vector3(0.0f, m_yScreenPercent, 3.5f);
            m_textMesh.transform.localRotation = Quaternion.identity;
        }
    }

    public void SetText( string text )
    {        
        if (m_text != null)
        {
            m_text.text = text;
        }
        else if (m_textMesh != null)
        {
            m_textMesh.text = text;
        }
    }

    public string GetText()
    {
        if (m_text != null)
        {
            return m_text.text;
        }
        if (m_textMesh != null)
        {
            return m_textMesh.text;
        }
        // Returns empty when neither component exists.
        return string.Empty;
    }

    public TextType GetTextType()
    {
        return m_type;
    }
}
