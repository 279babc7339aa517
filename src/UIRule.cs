/*
 * Plays a short stage-rule intro: top and bottom bars slide in from opposite sides, the rule text
 * slides across, and a rule graphic chosen by the first rule's type zooms down from 2.1x while
 * fading in. After 1.5 seconds it runs the end callback and destroys itself.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using UnityEngine;

public class UIRule : MonoBehaviour
{
	public GameObject m_goTop;
	public GameObject m_goBot;
	public GameObject m_goRuleText;
	public GameObject m_goRuleText1;
	
	private float m_fLastTime;

	private doRuleEndCallback m_callback;

	public delegate void doRuleEndCallback(GameObject gameObject);
	
	void Start()
	{
		this.m_fLastTime = Time.time;

		// These start positions equal the from values of the tweens below, so the bars begin at x
		// -640 and 640 and slide to 0 in 0.4 seconds.
		this.m_goTop.GetComponent<Transform>().localPosition = new Vector3(-640f, -16f, -1f);
		this.m_goBot.GetComponent<Transform>().localPosition = new Vector3(640f, -930f, -1f);
		this.m_goRuleText.GetComponent<Transform>().localPosition = new Vector3(-524f, -257f, -1f);
		this.m_goRuleText1.GetComponent<Transform>().localScale = new Vector3(2.1f, 2.1f, 1f);
		// Alpha 0 keeps the graphic invisible until its fade-in starts.
		GeneralManager.getInstance().setColor(this.m_goRuleText1, 1f, 1f, 1f, 0f);

		this.m_goTop.AddComponent<TweenNode>().addParams("posX", -640f, 0f).setDuration(0.4f);
		this.m_goBot.AddComponent<TweenNode>().addParams("posX", 640f, 0f).setDuration(0.4f);
		this.m_goRuleText.AddComponent<TweenNode>().addParams("posX", -524f, 105f).setDuration(0.4f);

		XmlNode xmlStage = AccData.getInstance().m_xmlStage;
		XmlNode xmlRule = XMLManager.getInstance().getElementById(xmlStage, "rule");
		xmlRule = XMLManager.getInstance().getElementById(xmlRule, "0");

		// The type is upper-cased before matching; CLEAR_BOX and EXIT have their own graphics, and
		// every other type uses rule_text1.
		string strRuleType = xmlRule.Attributes["type"].Value.ToUpper();
		if (strRuleType.Equals("CLEAR_BOX") == true)
		{
			this.m_goRuleText1.GetComponentInChildren<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIBattle/rule_text3");
		}
		else if (strRuleType.Equals("EXIT") == true)
		{
			this.m_goRuleText1.GetComponentInChildren<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIBattle/rule_text2");
		}
		else
		{
			this.m_goRuleText1.GetComponentInChildren<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIBattle/rule_text1");
		}

		this.m_goRuleText1.AddComponent<TweenNode>().addParams("scaleX", 2.1f, 1f).addParams("scaleY", 2.1f, 1f).addParams("alpha", 0f, 1f).setDuration(0.5f);
	}

	public void addEndCallback(doRuleEndCallback callback)
	{
		this.m_callback += callback;
	}

	void Update()
	{
		// Measured from the time recorded in Start rather than summed frame by frame.
		float fElapseTime = Time.time - this.m_fLastTime;
		if (fElapseTime >= 1.5f)
		{
			if (this.m_callback != null)
			{
				this.m_callback(this.gameObject);
			}
			GameObject.Destroy(this.gameObject);
		}
	}
}
