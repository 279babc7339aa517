using UnityEngine;

/// <summary>
/// Empty behaviour; it has no logic of its own.
/// </summary>
public class TeachSprite : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
