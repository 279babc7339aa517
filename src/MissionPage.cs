/*
 * Builds the mission list. On start it asks the server through JSGateway for the account's
 * missions, clears the container, and instantiates one MissionBar prefab per mission, filling in
 * its name, progress, state button and reward icons. A single click listener on the page receives
 * every touch. Touches on a MissionBtn are traced back to their MissionBar and either claim the
 * reward or switch UIMain to the page tied to the mission type. Claiming a reward reloads account
 * data and then requests the mission list again, so the whole list is rebuilt from the server
 * reply each time.
 */
using UnityEngine;
using System;

public class MissionPage : MonoBehaviour {
	public GameObject m_goContain;
	public GameObject m_goScrollBar;
	
	private GameMain m_gameMain;
	private UIMain m_uiMain;
	
	private GameObject m_goMissionBarPrefab;

	// Use this for initialization
	void Start () {
		// GameMain and UIMain are looked up once here and used by every later request and touch
		// handler.
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain>();
		m_goMissionBarPrefab = Resources.Load<GameObject>("Prefabs/UIMission/MissionBar");
		
		getMissionData();

		// Teach 8 is shown only when the account has cleared teaching and GameMain reports it has
		// not been shown yet.
		if (AccData.getInstance().m_bClearTeach && !m_gameMain.hasTeach(8)) {
			m_gameMain.showTeach(8);
		}
		
		// One listener on the page object handles clicks for every bar; doTouchCallback works out
		// which button was hit from evt.Target.
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	/// <summary>
	/// 取得使命資料
	/// </summary>
	protected void getMissionData() {
		m_gameMain.showJSLoadingUI("Mission.getMissionData");
		
		JSONObject jParam = new JSONObject();
		jParam.Add("acc_id", AccData.getInstance().m_iAccId);
		jParam.Add("token", AccData.getInstance().m_strToken);
		
		// The reply is handled in this callback; when is_mission is false nothing is redrawn and
		// the current bars stay.
		JSGateway.getInstance().addRequest("Mission.getMissionData", jParam, (JSONObject jResult) => {
			if (jResult.optBoolean("is_mission")) {
				JSONArray jArrMission = jResult.optJSONArray("mission");
				
				showMissionPage(jArrMission);
			}
		});
	}
	
	/// <summary>
	/// 顯示使命頁面
	/// </summary>
	protected void showMissionPage(JSONArray jArrMission) {
		// Old MissionBar children are removed first, so a refresh after claiming a reward replaces
		// the rows rather than stacking new ones on top.
		GeneralManager.getInstance().clearChild(m_goContain, typeof(MissionBar));

		int i = 0;
		GameObject goMissionBar = null;
		JSONObject jMission = null;
		int iLen = jArrMission.Count;
		for (i = 0; i < iLen; i++) {
			jMission = jArrMission.optJSONObject(i);
			
			goMissionBar = getMissionBar(jMission);
			goMissionBar.GetComponent<Transform>().parent = m_goContain.GetComponent<Transform>();
			// Rows stack downward 200 units apart: mission 0 at y 0, mission 2 at y -400, with x
			// fixed at 50.
			goMissionBar.GetComponent<Transform>().localPosition = new Vector3(50, -(i * 200), 0);
			// Scale is reset to 1 after reparenting so the bar keeps its prefab size inside the
			// container.
			goMissionBar.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
		}
	}

	/// <summary>
	/// 取得使命單
	/// </summary>
	protected GameObject getMissionBar(JSONObject jMission) {
		GameObject goBar = (GameObject)Instantiate(m_goMissionBarPrefab, new Vector3(), Quaternion.identity);
		MissionBar missionBar = goBar.GetComponent<MissionBar>();
		
		missionBar.m_iMissionId = jMission.optInt("mission_id");
		missionBar.m_strName = jMission.optString("name");
		// Type and state are upper-cased so the string comparisons below match whatever case the
		// server sends.
		missionBar.m_strType = jMission.optString("type").ToUpper();
		missionBar.m_iNum = jMission.optInt("num");
		missionBar.m_iMaxNum = jMission.optInt("max_num");
		// Progress is capped at the maximum, so num 7 with max_num 5 shows 5/5.
		missionBar.m_iNum = Mathf.Min(missionBar.m_iNum, missionBar.m_iMaxNum);
		missionBar.m_jArrReward = jMission.optJSONArray("reward");
		missionBar.m_strState = jMission.optString("state").ToUpper();
		
		// Every optional element starts hidden; only the ones matching the state and the rewards
		// are turned back on.
		missionBar.m_goMoney.SetActive(false);
		missionBar.m_goPoint.SetActive(false);
		missionBar.m_goExp.SetActive(false);
		missionBar.m_goGoBtn.SetActive(false);
		missionBar.m_goGetBtn.SetActive(false);
		missionBar.m_goDone.SetActive(false);
		
		
		missionBar.m_goNameText.GetComponent<TextMesh>().text = missionBar.m_strName;
		missionBar.m_goNumText.GetComponent<TextMesh>().text = missionBar.m_iNum + "/" + missionBar.m_iMaxNum;
		
		// STILL shows Go, FINISH shows Get and DONE shows the done mark; any other state leaves
		// all three hidden.
		if (missionBar.m_strState == "STILL") {
			missionBar.m_goGoBtn.SetActive(true);
		} else if (missionBar.m_strState == "FINISH") {
			missionBar.m_goGetBtn.SetActive(true);
		} else if (missionBar.m_strState == "DONE") {
			missionBar.m_goDone.SetActive(true);
		}
		
		int i = 0;
		JSONObject jReward = null;
		ItemData itemData = null;
		// Each reward type has one slot, so a second reward of the same type overwrites the first
		// one's text and position.
		JSONArray jArrReward = jMission.optJSONArray("reward");
		int iLen = jArrReward.Count;
		for (i = 0; i < iLen; i++) {
			jReward = jArrReward.optJSONObject(i);
			itemData = ItemManager.getInstance().getItemDataByJson(jReward);
			
			if (itemData.m_itemType == ItemData.ItemType.Money) {
				missionBar.m_goMoney.SetActive(true);
				missionBar.m_goMoneyText.GetComponent<TextMesh>().text = itemData.m_iNum.ToString();
				// Slot x comes from the reward's index as 100 + i*100 + 20, so index 0 sits at 120
				// and index 2 at 320.
				missionBar.m_goMoney.GetComponent<Transform>().localPosition = new Vector3(100 + (i * 100) + 20, -106, -2);
			} else if (itemData.m_itemType == ItemData.ItemType.Point) {
				missionBar.m_goPoint.SetActive(true);
				missionBar.m_goPointText.GetComponent<TextMesh>().text = itemData.m_iNum.ToString();
				missionBar.m_goPoint.GetComponent<Transform>().localPosition = new Vector3(100 + (i * 100) + 20, -106, -2);
			} else if (itemData.m_itemType == ItemData.ItemType.Exp) {
				missionBar.m_goExp.SetActive(true);
				missionBar.m_goExpText.GetComponent<TextMesh>().text = itemData.m_iNum.ToString();
				missionBar.m_goExp.GetComponent<Transform>().localPosition = new Vector3(100 + (i * 100) + 20, -106, -2);
			}
		}

		// CLEAR_MISSION bars never show Go, even in STILL state, and goMission has no page for
		// that type.
		if (missionBar.m_strType.Equals("CLEAR_MISSION")) {
			missionBar.m_goGoBtn.SetActive(false);
		}
		
		return goBar;
	}
	
	protected void doTouchCallback(GameObject sender, TouchEvent evt) {
		// Only touches on a MissionBtn count; its m_goParent must hold the MissionBar it belongs
		// to.
		MissionBtn missionBtn = evt.Target.GetComponent<MissionBtn>();
		if (missionBtn != null) {
			MissionBar missionBar = missionBtn.m_goParent.GetComponent<MissionBar>();
			// The button is identified by comparing its object with the bar's Get and Go objects.
			if (missionBtn.gameObject == missionBar.m_goGetBtn) {
				getMissionReward(missionBar.m_iMissionId);
			} else if (missionBtn.gameObject == missionBar.m_goGoBtn) {
				goMission(missionBar.m_strType);
			}
		}
	}
	
	/// <summary>
	/// 使命GO
	/// </summary>
	protected void goMission(string strType) {
		// Each type maps to a UIMain page, and several types share one page; CLEAR_MISSION and
		// unknown types leave the page unchanged.
		if (strType.Equals("CLEAR_BATTLE")) {
			m_uiMain.changePage(UIMain.UIPage.Stage);
		} else if (strType.Equals("UPGRADE")) {
			m_uiMain.changePage(UIMain.UIPage.Upgrade);
		} else if (strType.Equals("EXCHANGE")) {
			m_uiMain.changePage(UIMain.UIPage.Exchange);
		} else if (strType.Equals("N_GOTCHA")) {
			m_uiMain.changePage(UIMain.UIPage.Gotcha);
		} else if (strType.Equals("P_GOTCHA")) {
			m_uiMain.changePage(UIMain.UIPage.Gotcha);
		} else if (strType.Equals("ONLINE_BOX")) {
			m_uiMain.changePage(UIMain.UIPage.Main);
		} else if (strType.Equals("SUPPORT")) {
			m_uiMain.changePage(UIMain.UIPage.Stage);
		} else if (strType.Equals("DRAW")) {
			m_uiMain.changePage(UIMain.UIPage.Stage);
		} else if (strType.Equals("EXPAND_BAG")) {
			m_uiMain.changePage(UIMain.UIPage.Shop);
		} else if (strType.Equals("SHUFFLE_PREFIX")) {
			m_uiMain.changePage(UIMain.UIPage.Bag);
		} else if (strType.Equals("PURCHASE_POINT")) {
			m_uiMain.changePage(UIMain.UIPage.Purchase);
		} else if (strType.Equals("BUY_POINT")) {
			m_uiMain.changePage(UIMain.UIPage.Purchase);
		} else if (strType.Equals("RAID")) {
			m_uiMain.changePage(UIMain.UIPage.RaidStage);
		} else if (strType.Equals("CLEAR_MISSION")) {

		}
	}
	
	/// <summary>
	/// 取得使大獎品
	/// </summary>
	protected void getMissionReward(int iMissionId) {
		m_gameMain.showJSLoadingUI("Mission.getMissionReward");
		
		JSONObject jParam = new JSONObject();
		jParam.Add("acc_id", AccData.getInstance().m_iAccId);
		jParam.Add("token", AccData.getInstance().m_strToken);
		jParam.Add("mission_id", iMissionId);
		
		// On success, account data is reloaded and the mission list requested again, so the
		// claimed mission's new state comes from the server.
		JSGateway.getInstance().addRequest("Mission.getMissionReward", jParam, (JSONObject jResult) => {
			if (jResult.optBoolean("is_mission")) {
				m_gameMain.getAccData();
				
				getMissionData();
			}
		});
	}
}
