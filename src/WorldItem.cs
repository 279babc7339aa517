using UnityEngine;

public class WorldItem : MonoBehaviour
{
	public GameObject m_goSpr;
    public GameObject m_goDirect;
	
	/// <summary>
	/// Turns the object's children off when no camera sees it and back on when one does.
	/// </summary>
	void OnBecameInvisible()
	{
		foreach (Transform child in transform) child.gameObject.SetActive(false);
	}

	void OnBecameVisible() 
	{
		foreach (Transform child in transform) child.gameObject.SetActive(true);
	}
}
