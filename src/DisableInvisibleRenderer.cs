/*
 * Switches off this object's renderer once no camera can see it.
 */
using UnityEngine;

public class DisableInvisibleRenderer : MonoBehaviour {
	void OnBecameInvisible()
	{
		GetComponent<Renderer>().enabled = false;
	}
}
