/*
 * Shows one character's equipment page at a time and moves between four character ids with the
 * prev and next buttons or a horizontal swipe. When doPageIn has marked a fresh entry, Start first
 * fetches the team's equipment through JSGateway, rebuilds AccData.m_listTeamData from the reply,
 * and only then builds the page. Otherwise it shows the page for AccData.m_iCharId straight away.
 * The current character id and the team list, indexed by character id minus one, live in the
 * AccData singleton and are shared with EquipPage. Leaving a character is refused while that
 * character's equipment cost exceeds the account's maximum.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 角色頁類別。
/// </summary>
public class CharPage:MonoBehaviour
{
	/// <summary>
	/// Called by saveTeamEquip once the server confirms the save.
	/// </summary>
	public delegate void doSaveTeamCallback();

	public GameObject m_goContain;
	private GameObject m_goEquipPagePrefab;
	private GameMain m_gameMain;
	private UIMain m_uiMain; 
	public GameObject m_goPrevBtn;
	public GameObject m_goNextBtn;
	/// <summary>
	/// Position and time of the last Down event, which the Up handler uses to measure a swipe.
	/// </summary>
	private Vector3 m_vDown;
	private float m_fDownTime;
	/// <summary>
	/// Read once in Start: if doPageIn has set it beforehand, Start reloads the team from the
	/// server instead of using the list already in AccData.
	/// </summary>
	private bool m_bInit;

	void Start(){
		// No upgrade or exchange state is left pending when this page starts.
		AccData.getInstance().m_upgradeState = AccData.UpgradeState.None;
		AccData.getInstance().m_exchangeState = AccData.ExchangeState.None;
		
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain>();
		m_goEquipPagePrefab = Resources.Load<GameObject>("Prefabs/UIChar/EquipPage");
		if (m_bInit) {
			this.getTeamEquip();
		} else {
			this.changePage(AccData.getInstance().m_iCharId);
		}
		// All three listeners feed doTouchCallback, which tells the events apart by type.
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Down).addCallback(this.doTouchCallback);
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Up).addCallback(this.doTouchCallback);
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(this.doTouchCallback);
	}

	/// <summary>
	/// 頁離開前呼叫。
	/// </summary>
	/// <param name="bMain">If set to <c>true</c> b main.</param>
	public bool doPageOut(bool bMain)
	{
		// Only an exit from the main page clears the slot selection, and the method returns false
		// in both cases.
		if (bMain) {
			AccData.getInstance().m_equipState = AccData.EquipState.None;
		}
		
		return false;
	}

	/// <summary>
	/// 頁進入前呼叫。
	/// </summary>
	/// <returns><c>true</c>, if page in was done, <c>false</c> otherwise.</returns>
	/// <param name="bMain">If set to <c>true</c> b main.</param>
	public bool doPageIn(bool bMain)
	{
		// A main-page entry with no slot pending counts as a fresh entry; EquipPage sets a slot
		// before it opens the bag. A fresh entry flags a server reload and returns true, and any
		// other entry returns false so Start reuses the current team list.
		if (bMain && (AccData.getInstance().m_equipState == AccData.EquipState.None)) {
			m_bInit = true;
			return true;
		}
		
		return false;
	}

	// Update is called once per frame
	void Update ()
	{
	}

	/// <summary>
	/// 觸擊事件處理。
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="evt">Evt.</param>
	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if (evt.Type == TouchEvent.EventType.Click) {
			if (evt.Target == m_goPrevBtn) {
				this.changePrev();
			} else if (evt.Target == m_goNextBtn) {
				this.changeNext();
			}
		} else if (evt.Type == TouchEvent.EventType.Down) {
			m_fDownTime = Time.time;
			m_vDown = evt.LocalPos;
		} else if (evt.Type == TouchEvent.EventType.Up) {    
			Vector3 vTouch = evt.LocalPos;
			// The swipe vector runs from the Down point to the Up point, in the listener's local
			// coordinates.
			Vector3 vVector = new Vector3(vTouch.x - m_vDown.x, vTouch.y - m_vDown.y, 0);
			float fTime = Time.time - m_fDownTime;
			// Speed is in local units per second: a 120-unit swipe over 0.5 s gives 240, which is
			// above the threshold of 60.
			float fVelocity = vVector.magnitude / fTime; //m / s
			if (fVelocity > 60) {
				// A leftward swipe goes to the previous character and a rightward swipe to the
				// next; a purely vertical swipe changes nothing.
				if (vVector.x < 0) {
					this.changePrev();
				} else if (vVector.x > 0) {
					this.changeNext();
				}
			}
		}
	}

	/// <summary>
	/// 檢查隊伍負重。
	/// </summary>
	protected bool chkTeamCost()
	{
		int i = 0;
		TeamData teamData = null;

		int l = AccData.getInstance().m_listTeamData.Count;
		// Returns false as soon as any member's cost exceeds the maximum, and an empty team
		// passes.
		for (i = 0; i < l; i ++) {
			teamData = AccData.getInstance().m_listTeamData[i];
			if (teamData.m_iCost > AccData.getInstance().m_iMaxCost) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// 儲存隊伍裝備。
	/// </summary>
	/// <param name="callback">Callback.</param>
	protected void saveTeamEquip(doSaveTeamCallback callback)
	{
		m_gameMain.showJSLoadingUI("Equip.saveTeamEquip");
		int i = 0;
		JSONArray jTeamArray = new JSONArray();
		JSONObject jTeam = null;
		TeamData teamData = null;

		int l = AccData.getInstance().m_listTeamData.Count;
		for (i = 0; i < l; i ++) {
			teamData = AccData.getInstance().m_listTeamData[i];
			jTeam = new JSONObject();
			jTeam.Add("char_id", teamData.m_iCharId);
			// Each slot sends the equipped item's bag id, or 0 when the slot is empty.
			jTeam.Add("weap_id", (teamData.m_weapData == null) ? 0 : teamData.m_weapData.m_iBagId);
			jTeam.Add("head_id", (teamData.m_headData == null) ? 0 : teamData.m_headData.m_iBagId);
			jTeam.Add("hand_id", (teamData.m_handData == null) ? 0 : teamData.m_handData.m_iBagId);
			jTeam.Add("body_id", (teamData.m_bodyData == null) ? 0 : teamData.m_bodyData.m_iBagId);
			jTeam.Add("leg_id", (teamData.m_legData == null) ? 0 : teamData.m_legData.m_iBagId);
			jTeam.Add("ornament_id", (teamData.m_ornamentData == null) ? 0 : teamData.m_ornamentData.m_iBagId);
			jTeam.Add("active_id", (teamData.m_activeData == null) ? 0 : teamData.m_activeData.m_iBagId);
			jTeam.Add("passive_id", (teamData.m_passiveData == null) ? 0 : teamData.m_passiveData.m_iBagId);
			jTeamArray.Add(jTeam);
		}
		
		JSONObject jRequest = new JSONObject();
		jRequest.Add("acc_id", AccData.getInstance().m_iAccId);
		jRequest.Add("token", AccData.getInstance().m_strToken);
		jRequest.Add("team_id", AccData.getInstance().m_iTeamId);
		jRequest.Add("team", jTeamArray);
		
		// The save callback runs only when the reply has is_save true; any other reply ends here.
		JSGateway.getInstance().addRequest("Equip.saveTeamEquip", jRequest, delegate(JSONObject jResult) {
			if (jResult.optBoolean("is_save")) {
				callback();
			}
		});
	}

	/// <summary>
	/// 取得隊伍裝備。
	/// </summary>
	protected void getTeamEquip()
	{
		m_gameMain.showJSLoadingUI("Equip.getTeamEquip");
		JSONObject jRequest = new JSONObject();
		jRequest.Add("acc_id", AccData.getInstance().m_iAccId);
		jRequest.Add("token", AccData.getInstance().m_strToken);
		jRequest.Add("team_id", AccData.getInstance().m_iTeamId);
		
		// The reply is handled asynchronously. If is_equip is false, the list and page stay
		// unchanged and doPageInEnd is not called.
		JSGateway.getInstance().addRequest("Equip.getTeamEquip", jRequest, delegate(JSONObject jResult) {
			if (jResult.optBoolean("is_equip")) {
				List<TeamData> listTeamData = new List<TeamData> ();
				JSONArray jTeamArray = jResult.optJSONArray("equip");
				int i = 0;
				JSONObject jTeam = null;
				TeamData teamData = null;
				
				int l = jTeamArray.Count;
				for (i = 0; i < l; i ++) {
					jTeam = jTeamArray.optJSONObject(i);
					teamData = this.getTeamData(jTeam);
					// Stats and cost are computed before the list is stored, so the cost check in
					// changePage sees current values.
					teamData.calcStatus();
					listTeamData.Add(teamData);
				}
				AccData.getInstance().m_listTeamData = listTeamData;
				// The page is built only after the list is replaced, so the new EquipPage reads
				// the fresh team data.
				this.changePage(AccData.getInstance().m_iCharId);
				m_uiMain.doPageInEnd();
			}
		});
	}

	/// <summary>
	/// 取得背包物品資料。
	/// </summary>
	/// <returns>The bag item data.</returns>
	/// <param name="jItem">J item.</param>
	protected BagItemData getBagItemData(JSONObject jItem)
	{
		BagItemData bagItemData = new BagItemData();
		bagItemData.m_iAccId = jItem.optInt("acc_id");
		bagItemData.m_iBagId = jItem.optInt("bag_id");
		bagItemData.m_itemData = ItemManager.getInstance().getItemDataByJson(jItem.optJSONObject("item"));
		return bagItemData;
	}

	/// <summary>
	/// 取得隊伍資料。
	/// </summary>
	/// <returns>The team data.</returns>
	/// <param name="jTeam">J team.</param>
	protected TeamData getTeamData(JSONObject jTeam)
	{
		TeamData teamData = new TeamData();
		teamData.m_iCharId = jTeam.optInt("char_id");
		JSONObject jEquip = null;
		// A slot is filled only when the reply contains that slot's object; any missing slot is
		// left unset.
		jEquip = jTeam.optJSONObject("weap_data");
		if (jEquip != null) {
			teamData.m_weapData = this.getBagItemData(jEquip);
		}
		jEquip = jTeam.optJSONObject("head_data");
		if (jEquip != null) {
			teamData.m_headData = this.getBagItemData(jEquip);
		}
		jEquip = jTeam.optJSONObject("hand_data");
		if (jEquip != null) {
			teamData.m_handData = this.getBagItemData(jEquip);
		}
		jEquip = jTeam.optJSONObject("body_data");
		if (jEquip != null) {
			teamData.m_bodyData = this.getBagItemData(jEquip);
		}
		jEquip = jTeam.optJSONObject("leg_data");
		if (jEquip != null) {
			teamData.m_legData = this.getBagItemData(jEquip);
		}
		jEquip = jTeam.optJSONObject("ornament_data");
		if (jEquip != null) {
			teamData.m_ornamentData = this.getBagItemData(jEquip);
		}
		jEquip = jTeam.optJSONObject("active_data");
		if (jEquip != null) {
			teamData.m_activeData = this.getBagItemData(jEquip);
		}
		jEquip = jTeam.optJSONObject("passive_data");
		if (jEquip != null) {
			teamData.m_passiveData = this.getBagItemData(jEquip);
		}
		return teamData;
	}

	/// <summary>
	/// 換到上一頁。
	/// </summary>
	protected void changePrev()
	{
		// Steps down one id, wraps from below 1 to 4, then falls through locked characters in
		// descending order. From id 1, with character 4 locked and character 3 unlocked, the
		// result is 3.
		int iNextCharId = AccData.getInstance().m_iCharId - 1;
		if (iNextCharId < 1) {
			iNextCharId = 4;
		}
		if ((iNextCharId == 4) && (AccData.getInstance().m_bChar4 == false)) {
			iNextCharId = 3;
		}
		if ((iNextCharId == 3) && (AccData.getInstance().m_bChar3 == false)) {
			iNextCharId = 2;
		}
		if ((iNextCharId == 2) && (AccData.getInstance().m_bChar2 == false)) {
			iNextCharId = 1;
		}
		if ((iNextCharId == 1) && (AccData.getInstance().m_bChar1 == false)) {
			iNextCharId = 4;
		}
		this.changePage(iNextCharId);		
	}

	/// <summary>
	/// 換到下一頁。
	/// </summary>
	protected void changeNext()
	{		
		// Steps up one id, wraps from above 4 to 1, then skips locked characters in ascending
		// order. From id 4 with character 1 locked, the result is 2.
		int iNextCharId = AccData.getInstance().m_iCharId + 1;
		if (iNextCharId > 4) {
			iNextCharId = 1;
		}
		if ((iNextCharId == 1) && (AccData.getInstance().m_bChar1 == false)) {
			iNextCharId = 2;
		}
		if ((iNextCharId == 2) && (AccData.getInstance().m_bChar2 == false)) {
			iNextCharId = 3;
		}
		if ((iNextCharId == 3) && (AccData.getInstance().m_bChar3 == false)) {
			iNextCharId = 4;
		}
		if ((iNextCharId == 4) && (AccData.getInstance().m_bChar4 == false)) {
			iNextCharId = 1;
		}
		this.changePage(iNextCharId);
	}

	/// <summary>
	/// 換頁。
	/// </summary>
	protected void changePage(int iNextCharId)
	{
		EquipPage equipPage = m_goContain.GetComponentInChildren<EquipPage>();
		// The check uses the page being left, so an overweight character blocks the switch, shows
		// the failure message and leaves m_iCharId unchanged.
		if (equipPage != null) {
			TeamData teamData = AccData.getInstance().m_listTeamData[equipPage.m_iCharId - 1];
			if (teamData.m_iCost > AccData.getInstance().m_iMaxCost) {
				m_gameMain.showFailUI("裝備過重，\n請返回修改！");
				return;
			}
		}
		// Stored so that later prev/next steps and page restarts begin from this character.
		AccData.getInstance().m_iCharId = iNextCharId;
		GeneralManager.getInstance().clearChild(m_goContain, typeof(EquipPage));
		GameObject goEquipPage = (GameObject)Instantiate(m_goEquipPagePrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		goEquipPage.transform.parent = m_goContain.transform;
		goEquipPage.transform.localPosition = new Vector3(0f, 0f, 0f);
		goEquipPage.transform.localScale = new Vector3(1f, 1f, 1f);
		EquipPage equipPageNew = goEquipPage.GetComponent<EquipPage>();
		// Set right after instantiation, before the new page's Start runs on a later frame,
		// because Start picks its sprites and team entry by this id.
		equipPageNew.m_iCharId = iNextCharId;
	}
}
