/*
 * Fades a UI Text from transparent to its own colour over fadeTime seconds, then removes itself
 * and leaves the text opaque.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextFadeIn : MonoBehaviour 
{
	private Text	text;
	private float	fTimer	= 0.0f;

	public float	fadeTime		= 1.0f;

	private Color	baseColor		= Color.white;

	// Use this for initialization
	private void Start()
	{
		text					= GetComponent<Text>();

		if( text == null )
		{
			UnityEngine.Object.Destroy( this );
			return;
		}

		baseColor	= text.color;

		// Only alpha changes, so the fade keeps the text's colour.
		baseColor.a	= 0.0f;

		text.color				= baseColor;
	}
	
	// Update is called once per frame
	private void Update()
	{
		fTimer += Time.deltaTime;

		if( fTimer < fadeTime )
		{
			// Linear ramp: with fadeTime 2 and 0.5 s elapsed, alpha is 0.25. With fadeTime 0 this
			// branch is skipped, so there is no division by zero.
			baseColor.a	= fTimer / fadeTime;
		}
		else
		{
			baseColor.a	= 1.0f;
		}

		text.color		= baseColor;

		if( fTimer > fadeTime )
		{
			// The final frame has already set alpha to 1, so the text keeps full opacity after the
			// component is destroyed.
			UnityEngine.Object.Destroy( this );
		}
	}
}
