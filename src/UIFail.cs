/*
 * Shows a message popup: the message is wrapped with a width argument of 12, moved up one step per
 * extra line, and any touch anywhere fires the registered callbacks and closes it.
 */
using UnityEngine;
using System;

public class UIFail : MonoBehaviour {

    public string m_strMsg;
    public delegate void doFailCallback(GameObject gameObject2);
    public GameObject m_goMsgText;
    private doFailCallback m_callback;

    void Start () {
        if (m_strMsg != null) {
            m_strMsg = GeneralManager.getInstance().breakLine(m_strMsg, 12);
            String[] arr = m_strMsg.Split('\n');
            // Each extra line raises the text by 21 units; a three-line message sits at y = -94 +
            // 42 = -52.
            m_goMsgText.GetComponent<Transform>().localPosition = new Vector3(241, -94 + (arr.Length-1) * 21, -1);
            m_goMsgText.GetComponent<TextMesh>().text = m_strMsg;
        } else {
            m_goMsgText.GetComponent<TextMesh>().text = string.Empty;
        }
        gameObject.AddComponent<TouchEventListener>().setEventType (TouchEvent.EventType.Click).addCallback (new TouchEventListener.doEventCallback (doTouchCallback));
    }

    void Update () {
    }
	
	protected void doTouchCallback(GameObject sender,TouchEvent evt) {
        if (m_callback != null) {
            m_callback(gameObject);
        }
        Destroy(gameObject);
	}

    /// <summary>
    /// Delegates are combined, so callbacks must be added before the first touch to run.
    /// </summary>
    public void addCallback(doFailCallback callback) {
        m_callback += callback;
    }
}
