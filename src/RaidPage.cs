/*
 * Raid lobby page where a single click listener routes the create, quick-join and join buttons.
 * Create and quick-join send the account, token, character and raid id to the server. On success
 * they store the returned room in AccData and then switch UIMain to the RaidRoom page. Join opens
 * a join dialog and switches page only when its callback reports a successful join.
 */
using UnityEngine;

public class RaidPage : MonoBehaviour {
	public GameObject m_goCreateBtn;
	public GameObject m_goQuickBtn;
	public GameObject m_goJoinBtn;
	
	private int m_iRaidId;
	
	private GameMain m_gameMain;
	private UIMain m_uiMain;
	
	// Use this for initialization
	void Start () {
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain>();
		// The raid id is read once here, so later changes to AccData.m_iRaidId are not seen by
		// this page's requests.
		m_iRaidId = AccData.getInstance().m_iRaidId;
		
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	/// <summary>
	/// 觸動callback
	/// </summary>
	protected void doTouchCallback(GameObject sender, TouchEvent evt) {
		if (evt.Target == m_goCreateBtn) {
			createRoom();
		} else if (evt.Target == m_goQuickBtn) {
			quickJoinRoom();
		} else if (evt.Target == m_goJoinBtn) {
			// The dialog reports the outcome through bJoin; when it is false the page stays on the
			// lobby.
			m_gameMain.showRaidJoinUI((sender2, bJoin) => {
				if (bJoin) {
					m_uiMain.changePage(UIMain.UIPage.RaidRoom);
				}
			});
		}
	}
	
	/// <summary>
	/// 快速加入
	/// </summary>
	protected void quickJoinRoom() {
		m_gameMain.showJSLoadingUI("Raid.quickJoinRoom");
		
		JSONObject jParam = new JSONObject();
		jParam.Add("acc_id", AccData.getInstance().m_iAccId);
		jParam.Add("token", AccData.getInstance().m_strToken);
		jParam.Add("char_id", AccData.getInstance().m_iCharId);
		jParam.Add("raid_id", m_iRaidId);
		
		JSGateway.getInstance().addRequest("Raid.quickJoinRoom", jParam, (JSONObject jResult) => {
			if (jResult.optBoolean("is_join")) {
				// The room is stored before the page change so it is already set when RaidRoom is
				// shown; a failed reply leaves both untouched.
				AccData.getInstance().m_jRaidRoom = jResult.optJSONObject("room");
				
				m_uiMain.changePage(UIMain.UIPage.RaidRoom);
			}
		});
	}
	
	/// <summary>
	/// 創建房間
	/// </summary>
	protected void createRoom() {
		m_gameMain.showJSLoadingUI("Raid.createRoom");
		
		JSONObject jParam = new JSONObject();
		jParam.Add("acc_id", AccData.getInstance().m_iAccId);
		jParam.Add("token", AccData.getInstance().m_strToken);
		jParam.Add("char_id", AccData.getInstance().m_iCharId);
		jParam.Add("raid_id", m_iRaidId);
		
		JSGateway.getInstance().addRequest("Raid.createRoom", jParam, (JSONObject jResult) => {
			if (jResult.optBoolean("is_create")) {
				AccData.getInstance().m_jRaidRoom = jResult.optJSONObject("room");
				
				m_uiMain.changePage(UIMain.UIPage.RaidRoom);
			}
		});
	}
}
