using UnityEngine;

/// <summary>
/// Lose screen shown from the revive offer: Enter gives up (bContinue false), Cancel goes back to
/// the offer (bContinue true). It closes either way.
/// </summary>
public class UILose : MonoBehaviour
{
	public delegate void doContinueCallback(GameObject gameObject, bool bContinue);

	public GameObject m_goMsgText;
	public GameObject m_goEnterBtn;
	public GameObject m_goCancelBtn;

	private doContinueCallback m_callback;

	void Start()
	{
		m_goMsgText.GetComponent<TextMesh>().text = "確定要放棄這次的冒險嗎？";
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
	}

	public void addCallback(doContinueCallback callback)
	{
		m_callback += callback;
	}

	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if (evt.Target == m_goEnterBtn || evt.Target == m_goCancelBtn)
		{
			if (m_callback != null)
			{
				m_callback(gameObject, evt.Target == m_goCancelBtn);
			}
			Destroy(gameObject);
		}
	}
}
