using UnityEngine;

public class WorldItem : MonoBehaviour
{
	public GameObject m_goSpr;
    public GameObject m_goDirect;
	
	/// <summary>
	/// Turns the object off when no camera sees it and back on when one does.
	/// </summary>
	void OnBecameInvisible()
	{
		gameObject.SetActive(false);
	}

	void OnBecameVisible() 
	{
		gameObject.SetActive(true);
	}
}
