using UnityEngine;

public class QuitGame : MonoBehaviour {

	// Use this for initialization
	void Start ()
	{
		// Quits as soon as the object holding this component starts.
		Application.Quit();
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
