using UnityEngine;

/// <summary>
/// Lose screen shown from the revive offer; bContinue false means the player gives up.
/// </summary>
public class UILose : MonoBehaviour
{
	public delegate void doContinueCallback(GameObject gameObject, bool bContinue);

	private doContinueCallback m_callback;

	public void addCallback(doContinueCallback callback)
	{
		m_callback += callback;
	}
}
