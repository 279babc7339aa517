/*
 * Shows a character introduction: the character's body sprite slides in, and its name and message
 * are read from the char XML data. The message is then typed out one character per frame. It
 * closes after five seconds or on a click, calling any registered callbacks with this object and
 * then destroying it.
 */
using UnityEngine;
using System;
using System.Xml;

public class UINextChar : MonoBehaviour {
	public delegate void doNextCharCallback(GameObject gameObject2);
	
	public GameObject m_goChar;
	public GameObject m_goCharBody;
	public GameObject m_goNameText;
	public GameObject m_goMsgText;
	
	public int m_iCharId = 0;
	
	private int m_iCharLen;
	private string m_strMsg;
	
	private float m_fElapseTime;
	
	private doNextCharCallback m_callback;
	
	// Use this for initialization
	void Start () {
		m_goCharBody.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIBattle/char_body" + m_iCharId);
		
		// Character 4's body is placed at y 314; every other character uses y 55.
		if (m_iCharId == 4) {
			m_goCharBody.GetComponent<Transform>().localPosition = new Vector3(-29, 314, -2);
		} else {
			m_goCharBody.GetComponent<Transform>().localPosition = new Vector3(-29, 55, -2);
		}
		
		m_goChar.GetComponent<Transform>().localPosition = new Vector3(0, 0, 0);
		// The tween moves the character from x 0 to x -82 over one second.
		m_goChar.AddComponent<TweenNode>().addParams("posX", 0.0f, -82.0f).setDuration(1f);
		
		m_fElapseTime = 0;
		
		XmlNode charNode = XMLManager.getInstance().getElementById("char", m_iCharId.ToString());
		m_goNameText.GetComponent<TextMesh>().text = charNode.Attributes["name"].Value;
		m_goMsgText.GetComponent<TextMesh>().text = string.Empty;
		m_strMsg = charNode.Attributes["msg"].Value;
		// Literal backslash-n sequences in the XML text become real newlines before breakLine
		// wraps the message with width 14.
		m_strMsg = m_strMsg.Replace("\\n", "\n");
		
		m_strMsg = GeneralManager.getInstance().breakLine(m_strMsg, 14);
		
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
	}
	
	// Update is called once per frame
	void Update () {
		// One character is revealed per frame, so a 30-character message finishes in 30 frames,
		// independent of the five-second timeout.
		if (m_iCharLen < m_strMsg.Length) {
			m_iCharLen++;
			m_goMsgText.GetComponent<TextMesh>().text = m_strMsg.Substring(0, m_iCharLen);
		}

		m_fElapseTime += Time.deltaTime;
		if (m_fElapseTime >= 5.0f) {
			endNextChar();
		}
	}
	
	/// <summary>
	/// 設定Callback
	/// </summary>
	public void addCallback(doNextCharCallback callback) {
		// Callbacks are combined, so each one added is called in turn by endNextChar.
		m_callback += callback;
	}
	
	/// <summary>
	/// 觸控callback
	/// </summary>
	protected void doTouchCallback(GameObject sender, TouchEvent evt) {	
		endNextChar();
	}
	
	/// <summary>
	/// 結束換角
	/// </summary>
	protected void endNextChar() {
		// Callbacks run before Destroy, so they still receive this object.
		if (m_callback != null) {
			m_callback(gameObject);
		}
		
		Destroy(gameObject);
	}
}
