using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the scene named "game" asynchronously as soon as this object starts.
/// </summary>
public class Startup : MonoBehaviour {

	// Use this for initialization
	void Start ()
	{
		StartCoroutine( LoadGameScene() );
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	IEnumerator LoadGameScene()
	{
		AsyncOperation asyncLoad	= SceneManager.LoadSceneAsync( "game" );
		while ( !asyncLoad.isDone )
		{
			yield return null;
		}
	}

}
