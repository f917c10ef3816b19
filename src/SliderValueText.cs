using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the slider's value in the Text on this object each frame.
/// </summary>
public class SliderValueText : MonoBehaviour {

	[ SerializeField ]
	private Slider			slider;
	private Text			text;

	// Use this for initialization
	void Start ()
	{
		text	= GetComponent<Text>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Unformatted, so fractional values show every digit.
		text.text	= slider.value.ToString();
	}
}
