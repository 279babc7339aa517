using UnityEngine;

/// <summary>
/// Defeat animation: the lose text fades in while it drops, and after 2 s the end callbacks run
/// (they lead to the revive offer) and the effect destroys itself.
/// </summary>
public class LoseEffect : MonoBehaviour
{
	public delegate void doLoseEndCallback(GameObject gameObject2);

	public GameObject m_goLoseText;

	private doLoseEndCallback m_callback;
	private float m_fStartTime;

	public void addEndCallback(doLoseEndCallback callback)
	{
		m_callback += callback;
	}

	void Start()
	{
		m_fStartTime = Time.time;
		m_goLoseText.GetComponent<Transform>().localPosition = new Vector3(43f, 0f, -1f);
		GeneralManager.getInstance().setColor(m_goLoseText, 1f, 1f, 1f, 0f);
		m_goLoseText.AddComponent<TweenNode>().addParams("alpha", 0f, 1f).addParams("posY", 0f, -180f).setDuration(0.5f);
	}

	void Update()
	{
		// Without a callback the effect stays, as WinEffect does.
		if (Time.time - m_fStartTime >= 2f && m_callback != null)
		{
			m_callback(gameObject);
			m_callback = null;
			Destroy(gameObject);
		}
	}
}
