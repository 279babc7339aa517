/*
 * Plays the win animation. On start the win text fades in while its posY moves from 0 to -180, and
 * every fifth frame a spinning, falling sprite appears at a random spot in the container and is
 * destroyed when its tween ends. Three seconds after Start, any registered end callbacks run and
 * the effect destroys itself; with none registered it keeps spawning sprites.
 */
using UnityEngine;

public class WinEffect : MonoBehaviour
{
	public delegate void doWinEndCallback(GameObject gameObject2);

	public GameObject m_goContainer;
	public GameObject m_goWinText;
	private GameObject m_goWinEffectSprPrefab;
	private doWinEndCallback m_callback;
	private float m_fDelayTime;
	private int m_iFrame = 0;

	public void addEndCallback(doWinEndCallback callback) {
		// Callbacks combine, so every registered one runs and each receives this effect's
		// gameObject.
		m_callback += callback;
	}

	private void Start()
    {
		m_fDelayTime = Time.time;
		m_goWinEffectSprPrefab = Resources.Load<GameObject>("Prefabs/UIEnd/WinEffectSpr");
		m_goWinText.GetComponent<Transform>().localPosition = new Vector3(43f, 0f, -1f);
		GeneralManager.getInstance().setColor(m_goWinText, 1f, 1f, 1f, 0f);
		m_goWinText.AddComponent<TweenNode>().addParams("alpha", 0f, 1f).addParams("posY", 0f, -180f).setDuration(0.5f);
    }

	protected void createWinEffect() {
		GameObject goEffectSpr = (GameObject)Instantiate(m_goWinEffectSprPrefab, new Vector3(0f, 0f, 0f),
               Quaternion.identity);
		goEffectSpr.GetComponent<Transform>().parent = m_goContainer.GetComponent<Transform>();
		float fX = UnityEngine.Random.Range(0f, 640f);
		float fY = UnityEngine.Random.Range(0f, -480f);
		float fY2 = UnityEngine.Random.Range(-480f, -960f);
		float fTime = UnityEngine.Random.Range(3f, 5f);
		goEffectSpr.GetComponent<Transform>().localPosition = new Vector3(fX, fY, -2f);
		goEffectSpr.GetComponent<Transform>().localScale = new Vector3(1f, 1f, 1f);
		goEffectSpr.AddComponent<TweenNode>().addParams("rotateZ", 0f, 1f).addParams("posY", fY, fY2).setDuration(fTime).addEndCallback((GameObject gameObject2) =>
			{
				Destroy(goEffectSpr);
			});
	}

    private void Update()
    {
		// Counts frames, so a sprite spawns on frames 5, 10, 15 and so on, and the spawn rate
		// follows frame rate.
		if (++m_iFrame >= 5) {
			createWinEffect();
			m_iFrame = 0;
		}
		float elapsed = Time.time - m_fDelayTime;
		if (elapsed >= 3f && m_callback != null) {
			m_callback(gameObject);
			Destroy(gameObject);
		}
    }
}
