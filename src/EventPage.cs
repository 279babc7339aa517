/*
 * Builds the event list page. On start it asks the server for event data. If the reply reports an
 * active event, it creates one EventBtn card per event node, stacked down the scroll container.
 * Each card's names, rules, difficulty, stars, character icons, backgrounds and remaining time
 * come from the reply and from XML config. The flip button turns every card between its front and
 * back faces, and the story button returns to the stage page. A tap inside the scroll view starts
 * a card's event battle or, when its reward button is hit, opens that event's reward UI.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Per-card holder on the event card prefab, with no logic of its own; EventPage writes the id and
/// time fields, fills or toggles these child objects, and reads m_iEventId back when the card or
/// its reward button is tapped.
/// </summary>
public class EventBtn : MonoBehaviour
{
	public int m_iEventId;
	public int m_iEnergy;
	/// <summary>
	/// Seconds from the server; zero or below greys the card, shows m_strTime and the cost object
	/// instead of a countdown.
	/// </summary>
	public int m_iRemainTime;
	public string m_strTime;
	public GameObject m_goStar1;
	public GameObject m_goStar2;
	public GameObject m_goStar3;
	public GameObject m_goNameText;
	public GameObject m_goRuleText;
	public GameObject m_goRewardBtn;
	public GameObject m_goDifficultText;
	public GameObject m_goTimeText;
	public GameObject m_goEpText;
	public GameObject m_goCharIcon1;
	public GameObject m_goCharIcon2;
	public GameObject m_goCharIcon3;
	public GameObject m_goCharIcon4;
	public GameObject m_goFront;
	public GameObject m_goBack;
	public GameObject m_goBackStar1;
	public GameObject m_goBackStar2;
	public GameObject m_goBackStar3;
	public GameObject m_goRuleText1;
	public GameObject m_goRuleText2;
	public GameObject m_goRuleText3;
	public GameObject m_goCost;
	public GameObject m_goCostText;
}

public class EventPage : MonoBehaviour
{
	public GameObject m_goContain;
	public GameObject m_goView;
	public GameObject m_goTouchMask;
	public GameObject m_goVisibleMask;
	public GameObject m_goStoryBtn;
	public GameObject m_goFlipBtn;
	private GameObject m_goEventBtnPrefab;
	/// <summary>
	/// Per-event records carrying the is_rule1..3 star flags, searched by id in getEventDataById.
	/// </summary>
	private JSONArray m_jArrEvent;
	/// <summary>
	/// One entry per card to build; its length decides how many cards changePage creates.
	/// </summary>
	private JSONArray m_jArrEventNode;
	private GameMain m_gameMain;
	private UIMain m_uiMain;
	/// <summary>
	/// Every card created by changePage, kept so flipEventBtn can reach them all.
	/// </summary>
	private List<GameObject> m_listEventBtn;
	/// <summary>
	/// Shared face state for all cards: false means fronts are shown.
	/// </summary>
	private bool m_bFlip;
	
	/// <summary>
	/// The list and prefab must exist before getEventData is sent, because changePage runs inside
	/// the reply callback and uses both.
	/// </summary>
	private void Start()
	{
		m_listEventBtn = new List<GameObject>();
		m_goEventBtnPrefab = Resources.Load<GameObject>("Prefabs/UIEvent/EventBtn");
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain>();
		getEventData();
		// The page-level listener handles the story and flip buttons, while the scroll view
		// listener handles taps on the cards themselves.
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
		m_goView.AddComponent<ScrollEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doScrollTouchCallback);
	}
	
	public bool doPageIn(bool bMain) {
		return true;
	}

	/// <summary>
	/// Sends the account id and token; on reply it builds the cards and then tells UIMain the
	/// page-in is done, and when is_event is false neither step happens.
	/// </summary>
	protected void getEventData() {
		JSONObject jData = new JSONObject();
		jData.Add("acc_id", AccData.getInstance().m_iAccId);
		jData.Add("token", AccData.getInstance().m_strToken);
		JSGateway.getInstance().addRequest("Event.getEventData", jData, (JSONObject jResult) => {
			if (jResult.optBoolean("is_event")) {
				m_jArrEvent = jResult.optJSONArray("event");
				m_jArrEventNode = jResult.optJSONArray("event_node");
				changePage();
				m_uiMain.doPageInEnd();
			}
		});
	}

	/// <summary>
	/// Linear scan of m_jArrEvent returning the first record whose event_id matches, or null when
	/// none does.
	/// </summary>
	protected JSONObject getEventDataById(int iEventId) {
		int i = 0;
		JSONObject jEvent = null;
		int iLen = m_jArrEvent.Count;
		for (i = 0; i < iLen; i++) {
			jEvent = m_jArrEvent.optJSONObject(i);
			if (jEvent.optInt("event_id") == iEventId) {
				return jEvent;
			}
		}
		return null;
	}

	protected void changePage() {
		XmlNode eventNode = null;
		XmlNode ruleNode = null;
		XmlNode node2 = null;
		GameObject goEventBtn = null;
		int i = 0;
		JSONObject jEventNode = null;
		EventBtn eventBtn = null;
		JSONObject jEvent = null;
		string strChar = null;
		XmlNode xnBg = null;
		int iStageBg = 0;
		int iLen = m_jArrEventNode.Count;
		for (i = 0; i < iLen; i++) {
			jEventNode = m_jArrEventNode.optJSONObject(i);
			goEventBtn = (GameObject)Instantiate(m_goEventBtnPrefab, new Vector3(0f, 0f, 0f),
			                                                Quaternion.identity);
			goEventBtn.GetComponent<Transform>().parent = m_goContain.GetComponent<Transform>();
			// Cards sit 160 units apart downwards, e.g. index 0 at y 0 and index 2 at y -320.
			goEventBtn.GetComponent<Transform>().localPosition = new Vector3(48f, -i * 160f, 0);
			goEventBtn.GetComponent<Transform>().localScale = new Vector3(1f, 1f, 1f);
			eventBtn = goEventBtn.GetComponent<EventBtn>();
			eventBtn.m_iEventId = jEventNode.optInt("event_id");
			eventBtn.m_iRemainTime = jEventNode.optInt("remain_time");
			eventBtn.m_strTime = jEventNode.optString("time");
			jEvent = getEventDataById(eventBtn.m_iEventId);
			// Without a matching event record all six star objects are hidden.
			if (jEvent != null) {
				eventBtn.m_goStar1.SetActive(jEvent.optBoolean("is_rule1"));
				eventBtn.m_goStar2.SetActive(jEvent.optBoolean("is_rule2"));
				eventBtn.m_goStar3.SetActive(jEvent.optBoolean("is_rule3"));
				eventBtn.m_goBackStar1.SetActive(jEvent.optBoolean("is_rule1"));
				eventBtn.m_goBackStar2.SetActive(jEvent.optBoolean("is_rule2"));
				eventBtn.m_goBackStar3.SetActive(jEvent.optBoolean("is_rule3"));
			} else {
				eventBtn.m_goStar1.SetActive(false);
				eventBtn.m_goStar2.SetActive(false);
				eventBtn.m_goStar3.SetActive(false);
				eventBtn.m_goBackStar1.SetActive(false);
				eventBtn.m_goBackStar2.SetActive(false);
				eventBtn.m_goBackStar3.SetActive(false);
			}
			eventNode = XMLManager.getInstance().getElementById("event", eventBtn.m_iEventId.ToString());
			ruleNode = XMLManager.getInstance().getElementById(eventNode, "rule");
			// Rule entry "0" supplies the single rule name on the card front.
			node2 = XMLManager.getInstance().getElementById(ruleNode, "0");
			eventBtn.m_goNameText.GetComponent<TextMesh>().text = eventNode.Attributes["name"].Value;
			eventBtn.m_goRuleText.GetComponent<TextMesh>().text = node2.Attributes["name"].Value;
			eventBtn.m_goDifficultText.GetComponent<TextMesh>().text = eventNode.Attributes["difficult"].Value;
			eventBtn.m_goEpText.GetComponent<TextMesh>().text = eventNode.Attributes["ep"].Value;
			// Each digit 1 to 4 found in the char attribute shows that icon, e.g. "13" shows icons
			// 1 and 3 and hides 2 and 4; without the attribute the icons keep their prefab state.
			if (eventNode.Attributes["char"] != null) {
				strChar = eventNode.Attributes["char"].Value;
				eventBtn.m_goCharIcon1.SetActive(strChar.IndexOf("1") != -1);
				eventBtn.m_goCharIcon2.SetActive(strChar.IndexOf("2") != -1);
				eventBtn.m_goCharIcon3.SetActive(strChar.IndexOf("3") != -1);
				eventBtn.m_goCharIcon4.SetActive(strChar.IndexOf("4") != -1);
			}
			if (eventBtn.m_iRemainTime <= 0) {
				GeneralManager.getInstance().setColor(goEventBtn, 0.5f, 0.5f, 0.5f, 1f);
				eventBtn.m_goTimeText.GetComponent<TextMesh>().text = eventBtn.m_strTime;
				eventBtn.m_goCost.SetActive(true);
				GeneralManager.getInstance().setColor(eventBtn.m_goCost, 1f, 1f, 1f, 1f);
			} else {
				eventBtn.m_goCost.SetActive(false);
				int iRemainTime = eventBtn.m_iRemainTime;
				// Strictly greater than an hour shows whole hours, e.g. 7200 gives 2, while
				// exactly 3600 falls to the minute branch as 60; 90 gives 1 minute and 60 shows 60
				// seconds.
				if (iRemainTime > 3600) {
					eventBtn.m_goTimeText.GetComponent<TextMesh>().text = "剩餘:" + Mathf.FloorToInt(iRemainTime / 3600f) + "小時";
				} else if (iRemainTime > 60) {
					eventBtn.m_goTimeText.GetComponent<TextMesh>().text = "剩餘:" + Mathf.FloorToInt(iRemainTime / 60f) + "分鐘";
				} else {
					eventBtn.m_goTimeText.GetComponent<TextMesh>().text = "剩餘:" + iRemainTime + "秒";
				}
			}
			// The back face lists rule entries 0, 1 and 2.
			node2 = XMLManager.getInstance().getElementById(ruleNode, "0");
			eventBtn.m_goRuleText1.GetComponent<TextMesh>().text = node2.Attributes["name"].Value;
			node2 = XMLManager.getInstance().getElementById(ruleNode, "1");
			eventBtn.m_goRuleText2.GetComponent<TextMesh>().text = node2.Attributes["name"].Value;
			node2 = XMLManager.getInstance().getElementById(ruleNode, "2");
			eventBtn.m_goRuleText3.GetComponent<TextMesh>().text = node2.Attributes["name"].Value;
			// Every new card starts on its front face.
			eventBtn.m_goBack.SetActive(false);
			eventBtn.m_goFront.SetActive(true);
			// Two consecutive stage_bg entries place and skin the SimpleBtn's out and over
			// objects, e.g. stage_bg 5 uses entry 5 for out and entry 6 for over, each taking the
			// first sprite of the named asset.
			if (eventNode.Attributes["stage_bg"] != null) {
				iStageBg = int.Parse(eventNode.Attributes["stage_bg"].Value);
				xnBg = XMLManager.getInstance().getElementById("World/stage_bg", iStageBg.ToString());
				goEventBtn.GetComponent<SimpleBtn>().m_goOut.GetComponent<Transform>().localPosition = new Vector3(
					float.Parse(xnBg.Attributes["x"].Value), float.Parse(xnBg.Attributes["y"].Value), 0f);
				goEventBtn.GetComponent<SimpleBtn>().m_goOut.GetComponentInChildren<SpriteRenderer>().sprite =
					UpdateManager.getInstance().getSpriteAsset(xnBg.Attributes["tex_name"].Value)[0];
				xnBg = XMLManager.getInstance().getElementById("World/stage_bg", (iStageBg + 1).ToString());
				goEventBtn.GetComponent<SimpleBtn>().m_goOver.GetComponent<Transform>().localPosition = new Vector3(
					float.Parse(xnBg.Attributes["x"].Value), float.Parse(xnBg.Attributes["y"].Value), 0f);
				goEventBtn.GetComponent<SimpleBtn>().m_goOver.GetComponentInChildren<SpriteRenderer>().sprite =
					UpdateManager.getInstance().getSpriteAsset(xnBg.Attributes["tex_name"].Value)[0];
			}
			m_listEventBtn.Add(goEventBtn);
		}
	}

	private void Update()
    {
        
    }

	/// <summary>
	/// Toggles the shared face flag and applies it to every card, so all cards always show the same
	/// face after a flip.
	/// </summary>
	protected void flipEventBtn() {
		m_bFlip = !m_bFlip;
		GameObject goEventBtn = null;
		int i = 0;
		EventBtn eventBtn = null;
		int iLen = m_listEventBtn.Count;
		for (i = 0; i < iLen; i++) {
			goEventBtn = m_listEventBtn[i];
			eventBtn = goEventBtn.GetComponent<EventBtn>();
			eventBtn.m_goBack.SetActive(m_bFlip);
			eventBtn.m_goFront.SetActive(!m_bFlip);
		}
	}
	
	protected void doTouchCallback(GameObject sender, TouchEvent evt) {
		if (evt.Target == m_goStoryBtn) {
			m_uiMain.changePage(UIMain.UIPage.Stage);
		} else if (evt.Target == m_goFlipBtn) {
			flipEventBtn();
		}
	}

	/// <summary>
	/// Both checks run on each tap: a card target starts its battle, and a reward button target
	/// finds its card through m_goParent to get the event id.
	/// </summary>
	protected void doScrollTouchCallback(GameObject sender, TouchEvent evt) {
		EventBtn eventBtn = evt.Target.GetComponent<EventBtn>();
		if (eventBtn != null) {
			m_gameMain.initEventBattle(eventBtn.m_iEventId);
		}
		StageRewardBtn stageRewardBtn = evt.Target.GetComponent<StageRewardBtn>();
		if (stageRewardBtn != null) {
			eventBtn = stageRewardBtn.m_goParent.GetComponent<EventBtn>();
			m_gameMain.showEventRewardUI(eventBtn.m_iEventId);
		}
	}
}
