/*
 * Polls the screen size each frame and calls the game's OnScreenResize whenever width or height
 * differs from the previous frame.
 */
using UnityEngine;

public class GameCanvas : MonoBehaviour
{
	private int screenWidth;
	private int screenHeight;

    void Start()
	{
		// Starting at zero makes the first Update with a nonzero screen size report a resize.
		screenWidth = 0;
		screenHeight = 0;
	}

	// Update is called once per frame
	void Update()
	{
		int width = Screen.width;
		int height = Screen.height;
		if(width != screenWidth || height != screenHeight)
		{
			Game.GetInstance().OnScreenResize();
		}
		screenWidth = width;
		screenHeight = height;
	}
}
