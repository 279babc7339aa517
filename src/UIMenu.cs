/*
 * Builds the in-battle menu from AccData: money earned, stage name, character body, the stage's
 * three rule names, cleared-rule stars and one card per earned gold, silver or copper reward. The
 * character slides in with a tween. Continue reports false to the callback and closes the menu;
 * quit asks for confirmation first and reports true only when confirmed.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using UnityEngine;
using UnityEngine.UI;

public class UIMenu : MonoBehaviour
{
	private GameObject m_goCardSprPrefab;
	public GameObject m_goContinueBtn;
	public GameObject m_goChar;
	public GameObject m_goCharBody;
	public GameObject m_goStar1;
	public GameObject m_goStar2;
	public GameObject m_goStar3;
	public GameObject m_goMoneyText;
	public GameObject m_goTitleText;
	public GameObject m_goRuleText1;
	public GameObject m_goRuleText2;
	public GameObject m_goRuleText3;
	public GameObject m_goRewardBtn1;
	public GameObject m_goRewardBtn2;
	public GameObject m_goRewardBtn3;
	public GameObject m_goRewardBtn4;
	public GameObject m_goRewardBtn5;
	public GameObject m_goRewardBtn6;
	public GameObject m_goRewardBtn7;
	public GameObject m_goRewardBtn8;
	public GameObject m_goQuitBtn;

	private GameMain m_gameMain;
	/// <summary>
	/// Receives this menu's GameObject, with true when the player quits and false when continuing.
	/// </summary>
	private doContinueCallback m_callback;

	public delegate void doContinueCallback(GameObject gameObject, bool bContinue);

	void Start()
	{
		this.m_goMoneyText.GetComponent<TextMesh>().text = AccData.getInstance().m_iBattleGetMoney.ToString();
		this.m_goTitleText.GetComponent<TextMesh>().text = AccData.getInstance().m_xmlStage.Attributes["name"].Value;

		this.m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		
		this.m_goCardSprPrefab = Resources.Load<GameObject>("Prefabs/UIEnd/CardSpr");

		this.m_goCharBody.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIBattle/char_body" + AccData.getInstance().m_iCharId);
		// Character 4 uses a different body offset, y 314 instead of 55, in the same body slot.
		if (AccData.getInstance().m_iCharId == 4) this.m_goCharBody.GetComponent<Transform>().localPosition = new Vector3(-29f, 314f, 0f);
		else this.m_goCharBody.GetComponent<Transform>().localPosition = new Vector3(-29f, 55f, 0f);
		
		this.m_goChar.GetComponent<Transform>().localPosition = new Vector3(150f, -62f, 0f);
		// Slides posX from 150 to 96 over one second; the position set just above matches the
		// tween's start value.
		this.m_goChar.AddComponent<TweenNode>().addParams("posX", 150f, 96f).setDuration(1f);

		XmlNode xmlStage = AccData.getInstance().m_xmlStage;
		XmlNode xmlRule = XMLManager.getInstance().getElementById(xmlStage, "rule");
		XmlNode xmlRuleItem = null;
		// Rule names come from the children with ids "0", "1" and "2" of the stage's rule element.
		xmlRuleItem = XMLManager.getInstance().getElementById(xmlRule, "0");
		this.m_goRuleText1.GetComponent<TextMesh>().text = xmlRuleItem.Attributes["name"].Value;
		xmlRuleItem = XMLManager.getInstance().getElementById(xmlRule, "1");
		this.m_goRuleText2.GetComponent<TextMesh>().text = xmlRuleItem.Attributes["name"].Value;
		xmlRuleItem = XMLManager.getInstance().getElementById(xmlRule, "2");
		this.m_goRuleText3.GetComponent<TextMesh>().text = xmlRuleItem.Attributes["name"].Value;

		// A star stays visible when either its rule flag or its battle flag is set; it is hidden
		// only when both are false.
		if (AccData.getInstance().m_bRuleClear1 == false && AccData.getInstance().m_bBattleClear1 == false)
		{
			this.m_goStar1.SetActive(false);
		}
		if (AccData.getInstance().m_bRuleClear2 == false && AccData.getInstance().m_bBattleClear2 == false)
		{
			this.m_goStar2.SetActive(false); 
		}
		if (AccData.getInstance().m_bRuleClear3 == false && AccData.getInstance().m_bBattleClear3 == false)
		{
			this.m_goStar3.SetActive(false); 
		}

		GameObject[] goRewardBtns = { this.m_goRewardBtn1, this.m_goRewardBtn2, this.m_goRewardBtn3, this.m_goRewardBtn4, this.m_goRewardBtn5, this.m_goRewardBtn6, this.m_goRewardBtn7, this.m_goRewardBtn8 };
		// Cards are listed gold first (3), then silver (2), then copper (1); e.g. 1 gold and 2
		// silver give [3, 2, 2] in buttons 1 to 3. The total must not exceed the eight reward
		// buttons.
		List<int> rewardTypes = new List<int>();
		for (int i = 0; i < AccData.getInstance().m_iGoldNum; i++)
		{
			rewardTypes.Add(3);
		}
		for (int i = 0; i < AccData.getInstance().m_iSilverNum; i++)
		{
			rewardTypes.Add(2);
		}
		for (int i = 0; i < AccData.getInstance().m_iCopperNum; i++)
		{
			rewardTypes.Add(1);
		}
		int rewardType = 0;
		WorldReward worldReward = null;
		GameObject goReward = null;
		int iRewardLength = rewardTypes.Count;
		for (int i = 0; i < iRewardLength; i++)
		{
			rewardType = rewardTypes[i];
			goReward = (GameObject)GameObject.Instantiate(this.m_goCardSprPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
			goReward.GetComponent<Transform>().parent = goRewardBtns[i].GetComponent<Transform>();
			goReward.GetComponent<Transform>().localPosition = new Vector3(0f, 0f, -1f);
			goReward.GetComponent<Transform>().localScale = new Vector3(1f, 1f, 1f);
			worldReward = goReward.GetComponent<WorldReward>();
			if (rewardType == 3)
			{
				worldReward.m_goSpr.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIBattle/gold_card");
			}
			else if (rewardType == 2)
			{
				worldReward.m_goSpr.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIBattle/silver_card");
			}
			else if (rewardType == 1)
			{
				worldReward.m_goSpr.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIBattle/copper_card");
			}
		}

		this.gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
	}

	public void addCallback(doContinueCallback callback)
	{
		this.m_callback += callback;
	}

	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if (evt.Target == this.m_goContinueBtn)
		{
			if (this.m_callback != null)
			{
				this.m_callback(this.gameObject, false);
			}
			GameObject.Destroy(this.gameObject);
		}
		else if (evt.Target == this.m_goQuitBtn)
		{
			// The menu stays open when the confirmation is declined; on confirm the callback gets
			// this menu's GameObject (this.gameObject), not the dialog passed as the parameter.
			this.m_gameMain.showConfirmUI("確認要退出關卡？", delegate(GameObject gameObject, bool bConfirm) {
				if (bConfirm)
				{
					if (this.m_callback != null)
					{
						this.m_callback(this.gameObject, bConfirm);
					}
					GameObject.Destroy(this.gameObject);
				}
			});
		}
	}
}
