using UnityEngine;

/// <summary>
/// Defeat animation; the end callbacks lead to the revive offer.
/// </summary>
public class LoseEffect : MonoBehaviour
{
	public delegate void doLoseEndCallback(GameObject gameObject2);

	private doLoseEndCallback m_callback;

	public void addEndCallback(doLoseEndCallback callback)
	{
		m_callback += callback;
	}
}
