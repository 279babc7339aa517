/*
 * Runs the lobby of one raid room, where up to four players gather, pick avatars, mark themselves
 * ready and the leader starts the raid. Start reads the room cached in AccData, fills the stage
 * card through getRaidData, and builds the player bars; after that, Update polls getRoomData every
 * m_fPeriod seconds while m_state is Wait. Each server answer that carries a room (poll, kick,
 * update) replaces m_jRaidRoom and calls showPlayerData to redraw the bars and buttons. Touches
 * are routed through doTouchCallback to the flip, avatar, ready, start, quit, kick and reward
 * actions. Polling stops once m_state becomes Start (the room reached START and joinRaidBattle
 * ran) or Quit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class RaidRoomPage : MonoBehaviour {

	/// <summary>
	/// Lobby phase; only Wait keeps the room poll running, and getRoomData drops any response that
	/// arrives once the state has left Wait.
	/// </summary>
	public enum State
	{
		Wait,
		Start,
		Quit,
		End
	};
	
//	Prefabs
	public GameObject m_goRoomText;
	
	public GameObject m_goFlipBtn;
	public GameObject m_goStageBtn;
	
	public GameObject m_goPlayerBtn1;
	public GameObject m_goPlayerBtn2;
	public GameObject m_goPlayerBtn3;
	public GameObject m_goPlayerBtn4;
	
	public GameObject m_goQuitBtn;
	public GameObject m_goReadyBtn;
	public GameObject m_goStartBtn;
	public GameObject m_goSelectAvatar;
	
//	Variables
	protected JSONObject m_jRaidRoom;
	/// <summary>
	/// Which face of the stage card is shown; true means the back with the three rule texts.
	/// </summary>
	protected bool m_bFlip;
	
	protected GameMain m_gameMain;
	protected UIMain m_uiMain;
	
	protected GameObject m_goPlayerBarPrefab;
	/// <summary>
	/// Player bars keyed by slot number 1 to 4, so a refresh can reuse a slot's bar instead of
	/// creating a new one.
	/// </summary>
	protected Dictionary<int, GameObject> m_dictPlayerBar;
	/// <summary>
	/// Last frame's delta time; m_fUpdateElapseTime adds these up until it reaches m_fPeriod.
	/// </summary>
	protected float m_fElapseTime;
	protected float m_fUpdateElapseTime;
	protected float m_fPeriod = 2f;
	protected int m_iRoomNo;
	protected int m_iRaidId;
	/// <summary>
	/// Set by showPlayerData when this account is the room's leader_id; setPlayerBar and the touch
	/// handler read it.
	/// </summary>
	protected bool m_bLeader;
	
	/// <summary>
	/// This account's own bar; touches on other players' bars are ignored, and the Ready button
	/// writes to this bar.
	/// </summary>
	protected GameObject m_goPlayerBar;
	
	public State m_state;
	
//	==============Init==============
	void Start(){
		
		m_goQuitBtn.SetActive(false);
		m_goStartBtn.SetActive(false);
		m_goReadyBtn.SetActive(false);
		
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain>();
		// Parks the avatar picker far off screen; showSelectAvatar brings it to the front and its
		// callback parks it again.
		m_goSelectAvatar.transform.localPosition = new Vector3(5000, 5000, 5000);
		
		m_dictPlayerBar = new Dictionary<int, GameObject>();
		m_goPlayerBarPrefab = Resources.Load<GameObject>("Prefabs/UIRaid/PlayerBar");
		
		// The room JSON stored by the previous page lets the bars be drawn right away, before the
		// first poll answers.
		m_jRaidRoom = AccData.getInstance().m_jRaidRoom;
		m_iRoomNo = m_jRaidRoom.optInt("room_no");
		m_iRaidId = m_jRaidRoom.optInt("raid_id");
		
		m_goRoomText.GetComponent<TextMesh>().text = m_iRoomNo.ToString();
		
		getRaidData();
		showPlayerData();
		
		this.gameObject.AddComponent<TouchEventListener>()
						.setEventType(TouchEvent.EventType.Click)
						.addCallback(doTouchCallback);
	}
	
	/// <summary>
	/// Page-entry hook that accepts entry straight away; the page-in is finished later by
	/// doPageInEnd in getRaidData's callback.
	/// </summary>
	public bool doPageIn( bool bMain ){
		return true;
	}
	
	/// <summary>
	/// Fetches this raid's star progress for the stage card, then ends the page-in transition;
	/// nothing happens if is_get is false.
	/// </summary>
	protected void getRaidData(){
		
		m_gameMain.showJSLoadingUI("Raid.getRaidData");
		
		JSONObject jArg = new JSONObject();
		jArg.Add("acc_id", AccData.getInstance().m_iAccId);
		jArg.Add("token", AccData.getInstance().m_strToken);
		jArg.Add("raid_id", m_iRaidId);
		
		JSGateway.getInstance().addRequest(
			"Raid.getRaidData",
			jArg,
			delegate(JSONObject jResult) {
			
				bool bGet = jResult.optBoolean("is_get");
				if(bGet){
					JSONObject jRaid = jResult.optJSONObject("raid");
					setStageBtn(jRaid);
					m_uiMain.doPageInEnd();
				}
			}
		);
	}
	
	/// <summary>
	/// One poll of the room state. A true is_get replaces the cached room and redraws it; a false
	/// one shows a failure and returns to the Raid page.
	/// </summary>
	protected void getRoomData(){

		JSONObject jArg = new JSONObject();
		jArg.Add("acc_id", AccData.getInstance().m_iAccId);
		jArg.Add("token", AccData.getInstance().m_strToken);
		
		JSGateway.getInstance().addRequest(
			"Raid.getRoomData",
			jArg,
			delegate(JSONObject jResult) {
				
				// A poll still in flight when the player quits or the battle starts must not
				// redraw or rejoin, so late answers are dropped.
				if(m_state != State.Wait) return;
				
				bool bGet = jResult.optBoolean("is_get");
				if(bGet){
					
					m_jRaidRoom = jResult.optJSONObject("room");
					showPlayerData();
					
					string strRoomState = m_jRaidRoom.optString("room_state");
					// ToUpper makes the match case-insensitive, so "start" and "Start" both
					// trigger the join; setting Start then ends polling in Update.
					if(strRoomState.ToUpper().Equals("START")){
						joinRaidBattle();
						m_state = State.Start;
					}
				}else{
					m_gameMain.showFailUI("加入房間失敗！");
					m_uiMain.changePage(UIMain.UIPage.Raid);
				}
			}
		);
	}
	
	/// <summary>
	/// Rebuilds the four slots from m_jRaidRoom: a slot with no playerN object loses its bar, a
	/// filled slot gets its bar reused or created, and the buttons are switched to match the role.
	/// If none of the bars belongs to this account, the player was removed or timed out, so a
	/// failure is shown and the page returns to the Raid list.
	/// </summary>
	protected void showPlayerData(){
		
		GameObject[] goPlayerBtn = new GameObject[]{
			m_goPlayerBtn1, m_goPlayerBtn2, m_goPlayerBtn3, m_goPlayerBtn4
		};
		
		JSONObject jRoom = m_jRaidRoom;
		int i;
		bool bFind = false;
		bool bAcc;
		
		PlayerBar playerBar = null;
		GameObject goPlayerBar = null;
		JSONObject jPlayer = null;
		
		// The leader flag must be set before the loop, because setPlayerBar reads m_bLeader to
		// decide whether kick buttons are shown.
		if(AccData.getInstance().m_iAccId == jRoom.optInt("leader_id")){
			m_bLeader = true;
		}
		
		// Slots are numbered 1 to 4 to match the "player1".."player4" keys; goPlayerBtn is indexed
		// with i-1.
		for(i = 1 ; i <= 4 ; i++ ){
			
			jPlayer = jRoom.optJSONObject("player" + i);
			
			if(jPlayer == null){
				
				// A player who left frees the slot, so the stale bar is destroyed and removed from
				// the dictionary.
				if(m_dictPlayerBar.ContainsKey(i)){
					goPlayerBar = m_dictPlayerBar[i];
					m_dictPlayerBar.Remove(i);
					Destroy(goPlayerBar);
				}
				
			}else{
				
				if(m_dictPlayerBar.ContainsKey(i)){
					goPlayerBar = m_dictPlayerBar[i];
				}else{
					// A new bar is parented under its slot button, so the touch handler can find
					// it with GetComponentInChildren.
					goPlayerBar = Instantiate( m_goPlayerBarPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
					goPlayerBar.transform.parent = goPlayerBtn[i-1].transform;
					goPlayerBar.transform.localPosition = new Vector3(0, 5, -1);
					goPlayerBar.transform.localScale = new Vector3(1, 1, 1);
					m_dictPlayerBar[i] = goPlayerBar;
				}
				
				setPlayerBar(goPlayerBar, jRoom, jPlayer);
				
				playerBar = goPlayerBar.GetComponent<PlayerBar>();
				// Compared after setPlayerBar, because setPlayerBar is what copies acc_id from the
				// JSON into the bar.
				bAcc = AccData.getInstance().m_iAccId == playerBar.m_iAccId;
				
				if(bAcc){
					m_goPlayerBar = goPlayerBar;
				}
				
				if(bAcc) bFind = true;
			}
		}
		
		// The leader sees Start and the other players see Ready; only one of the two is active at
		// a time.
		if(m_bLeader){
			m_goReadyBtn.SetActive(false);
			m_goStartBtn.SetActive(true);
		}else{
			m_goStartBtn.SetActive(false);
			m_goReadyBtn.SetActive(true);
		}
		
		m_goQuitBtn.SetActive(true);
		
		// Redirects to the Raid page, for example after a kick reply or a poll that no longer
		// lists this account.
		if(!bFind){
			m_gameMain.showFailUI("連線逾時\n或已被踢出房間！");
			m_uiMain.changePage(UIMain.UIPage.Raid);
		}
	}
	
	/// <summary>
	/// Copies one player's JSON into a bar and sets its level, name, avatar sprite, ready icon,
	/// kick button and leader crown. The crown is hidden first and turned back on at the end only
	/// for the leader.
	/// </summary>
	protected void setPlayerBar(GameObject goPlayerBar, JSONObject jRaidRoom, JSONObject jPlayer){
		
		PlayerBar playerBar = goPlayerBar.GetComponent<PlayerBar>();
		
		playerBar.m_goLeader.SetActive(false);
		
		playerBar.m_iAccId = jPlayer.optInt("acc_id");
		playerBar.m_iAvatarId = jPlayer.optInt("avatar");
		playerBar.m_iReady = jPlayer.optInt("ready");
		playerBar.m_bLeader = (playerBar.m_iAccId == jRaidRoom.optInt("leader_id"));
		
		playerBar.m_goLvText.GetComponent<TextMesh>().text = "等級: " + jPlayer.optInt("lv");
		playerBar.m_goNameText.GetComponent<TextMesh>().text = jPlayer.optString("name");
		playerBar.m_goAvatarSpr.GetComponent<SpriteRenderer>().sprite = 
			Resources.Load<Sprite>("Textures/UIRaid/avatar" + playerBar.m_iAvatarId);
		
		// The leader never shows the ready icon, even with ready 1, since the leader starts the
		// raid instead of readying up.
		if(playerBar.m_iReady == 1 && !playerBar.m_bLeader){
			playerBar.m_goStateSpr.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIRaid/ready");
		}else{
			playerBar.m_goStateSpr.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIRaid/not_ready");
		}
		
		// Kick buttons appear only when the viewer is the leader, and never on the leader's own
		// bar.
		if(m_bLeader && playerBar.m_iAccId != AccData.getInstance().m_iAccId){
			playerBar.m_goKickBtn.SetActive(true);
		}else{
			playerBar.m_goKickBtn.SetActive(false);
		}
		
		if(playerBar.m_bLeader){
			playerBar.m_goLeader.SetActive(true);
		}
	}
	
	/// <summary>
	/// Fills the stage card: stars from the server's is_rule flags (all hidden when jRaidData is
	/// null), and name, ep, rule texts and character icons from the "raid" XML entry for m_iRaidId.
	/// The card is then reset to its front face.
	/// </summary>
	protected void setStageBtn(JSONObject jRaidData){
		
		GameObject goRaidBtn = m_goStageBtn;
		RaidBtn raidBtn = goRaidBtn.GetComponent<RaidBtn>();
		
		raidBtn.m_iRaidId = m_iRaidId;
		
		if(jRaidData != null){
			raidBtn.m_goStar1.SetActive(jRaidData.optBoolean("is_rule1"));
			raidBtn.m_goStar2.SetActive(jRaidData.optBoolean("is_rule2"));
			raidBtn.m_goStar3.SetActive(jRaidData.optBoolean("is_rule3"));
			
			raidBtn.m_goBackStar1.SetActive(jRaidData.optBoolean("is_rule1"));
			raidBtn.m_goBackStar2.SetActive(jRaidData.optBoolean("is_rule2"));
			raidBtn.m_goBackStar3.SetActive(jRaidData.optBoolean("is_rule3"));
		}else{
			raidBtn.m_goStar1.SetActive(false);
			raidBtn.m_goStar2.SetActive(false);
			raidBtn.m_goStar3.SetActive(false);
			
			raidBtn.m_goBackStar1.SetActive(false);
			raidBtn.m_goBackStar2.SetActive(false);
			raidBtn.m_goBackStar3.SetActive(false);
		}
		
		// The raid's XML node must have a "rule" child with entries "0" to "2", whose names fill
		// the card.
		XmlNode raidNode = XMLManager.getInstance().getElementById("raid", raidBtn.m_iRaidId.ToString());
		XmlNode ruleRootNode = XMLManager.getInstance().getElementById(raidNode, "rule");
		XmlNode ruleNode = XMLManager.getInstance().getElementById(ruleRootNode, "0");
		
		raidBtn.m_goNameText.GetComponent<TextMesh>().text = raidNode.Attributes["name"].Value;
		raidBtn.m_goRuleText.GetComponent<TextMesh>().text = ruleNode.Attributes["name"].Value;
		raidBtn.m_goEpText.GetComponent<TextMesh>().text = raidNode.Attributes["ep"].Value;
		
		if(raidNode.Attributes["char"] != null){
			
			string strChar = raidNode.Attributes["char"].Value;
			
			// Each digit found in the char attribute turns on one icon; for example "13" shows
			// icons 1 and 3 and hides 2 and 4.
			raidBtn.m_goCharIcon1.SetActive(strChar.IndexOf("1") != -1);
			raidBtn.m_goCharIcon2.SetActive(strChar.IndexOf("2") != -1);
			raidBtn.m_goCharIcon3.SetActive(strChar.IndexOf("3") != -1);
			raidBtn.m_goCharIcon4.SetActive(strChar.IndexOf("4") != -1);
		}
		
		ruleNode = XMLManager.getInstance().getElementById(ruleRootNode, "0");
		raidBtn.m_goRuleText1.GetComponent<TextMesh>().text = ruleNode.Attributes["name"].Value;
		
		ruleNode = XMLManager.getInstance().getElementById(ruleRootNode, "1");
		raidBtn.m_goRuleText2.GetComponent<TextMesh>().text = ruleNode.Attributes["name"].Value;
		
		ruleNode = XMLManager.getInstance().getElementById(ruleRootNode, "2");
		raidBtn.m_goRuleText3.GetComponent<TextMesh>().text = ruleNode.Attributes["name"].Value;
		
		raidBtn.m_goBack.SetActive(false);
		raidBtn.m_goFront.SetActive(true);
	}
	
	/// <summary>
	/// Toggles the stage card between its front and back; only one face is active at a time.
	/// </summary>
	protected void flipStageBtn(){
		
		m_bFlip = !m_bFlip;
		
		GameObject goRaidBtn = m_goStageBtn;
		RaidBtn raidBtn = goRaidBtn.GetComponent<RaidBtn>();
		raidBtn.m_goBack.SetActive(m_bFlip);
		raidBtn.m_goFront.SetActive(!m_bFlip);
	}
	
	/// <summary>
	/// Opens the avatar picker on the given bar's current avatar. A choice hides the picker and
	/// sends the new avatar with the bar's current ready value.
	/// </summary>
	protected void showSelectAvatar(GameObject goPlayerBar){
		
		PlayerBar playerBar = goPlayerBar.GetComponent<PlayerBar>();
		
		// Bringing the picker to z -20 puts it in front of the bars.
		m_goSelectAvatar.transform.localPosition = new Vector3(0, 0, -20);
		
		SelectAvatar selectAvatar = m_goSelectAvatar.GetComponent<SelectAvatar>();
		selectAvatar.setAvatar(playerBar.m_iAvatarId);
		// SelectAvatar clears its callback after it fires, so the callback has to be added again
		// each time the picker opens.
		selectAvatar.addAvatarCallback(delegate(GameObject gameObject2, int iAvatarId) {
			
			m_goSelectAvatar.transform.localPosition = new Vector3(5000, 5000, 5000);
			
			playerBar.m_iAvatarId = iAvatarId;
			updateRoomData(playerBar.m_iAvatarId, playerBar.m_iReady);
		});
	}
	
	/// <summary>
	/// Routes a click on this page by which object was hit; anything not matched below is checked
	/// for kick and reward button components.
	/// </summary>
	protected void doTouchCallback( GameObject sender, TouchEvent evt ){
		
		if(evt.Target == m_goFlipBtn){
			flipStageBtn();
			
		}else if(evt.Target == m_goPlayerBtn1
		|| evt.Target == m_goPlayerBtn2
		|| evt.Target == m_goPlayerBtn3
		|| evt.Target == m_goPlayerBtn4
		){
			PlayerBar playerBar = evt.Target.GetComponentInChildren<PlayerBar>();
			// Only the player's own bar opens the picker; clicks on empty slots or other players'
			// bars do nothing.
			if(playerBar != null && playerBar.gameObject == m_goPlayerBar){
				
				// A player who is ready cannot change avatar any more, but the leader always can.
				if(playerBar.m_iReady != 1 || m_bLeader){
					showSelectAvatar(playerBar.gameObject);	
				}
			}
		}else if(evt.Target == m_goQuitBtn){
			quitRoom();
			
		}else if(evt.Target == m_goStartBtn){
			startRaid();
			
		}else if(evt.Target == m_goReadyBtn){
			
			// Marks this player ready locally and sends it; the server's reply redraws every bar.
			GameObject goPlayerBar = m_goPlayerBar;
			PlayerBar playerBar = goPlayerBar.GetComponent<PlayerBar>();
			playerBar.m_iReady = 1;
			updateRoomData(playerBar.m_iAvatarId, playerBar.m_iReady);
			
		}else {
			// Kick and reward buttons are matched by component rather than by field, because they
			// live inside the bars and the stage card.
			RaidKickBtn raidKickBtn = evt.Target.GetComponent<RaidKickBtn>();
			if(raidKickBtn != null){
				PlayerBar playerBar = raidKickBtn.m_goPlayerBar.GetComponent<PlayerBar>();
				kickPlayer(playerBar.m_iAccId);
			}
			
			StageRewardBtn stageRewardBtn = evt.Target.GetComponent<StageRewardBtn>();
			if(stageRewardBtn != null){
				RaidBtn parentRaidBtn = stageRewardBtn.m_goParent.GetComponent<RaidBtn>();
				m_gameMain.showRaidRewardUI(parentRaidBtn.m_iRaidId);
			}
		}
	}
	
	/// <summary>
	/// Asks the server to remove the given account. When is_kick is true, the returned room is
	/// drawn, which drops the kicked player's slot.
	/// </summary>
	protected void kickPlayer(int iKickId){
		
		m_gameMain.showJSLoadingUI("Raid.kickPlayer");
		
		JSONObject jArg = new JSONObject();
		jArg.Add("acc_id", AccData.getInstance().m_iAccId);
		jArg.Add("token", AccData.getInstance().m_strToken);
		jArg.Add("kick_id", iKickId);
		
		JSGateway.getInstance().addRequest(
			"Raid.kickPlayer",
			jArg,
			delegate(JSONObject jResult) {
				
				bool bKick = jResult.optBoolean("is_kick");
				
				if(bKick){
					m_jRaidRoom = jResult.optJSONObject("room");
					showPlayerData();
				}
			}
		);
		
	}
	
	/// <summary>
	/// Sends the leader's start request. On success the "LOOP" loading screen stays up; the poll
	/// that sees room_state START runs joinRaidBattle, whose reply clears it.
	/// </summary>
	protected void startRaid(){
		
		m_gameMain.showJSLoadingUI("LOOP");
		
		JSONObject jArg = new JSONObject();
		jArg.Add("acc_id", AccData.getInstance().m_iAccId);
		jArg.Add("token", AccData.getInstance().m_strToken);
		
		JSGateway.getInstance().addRequest(
			"Raid.startRaid",
			jArg,
			delegate(JSONObject jResult) {
				
				bool bStart = jResult.optBoolean("is_start");
				
				// Only a refused start clears the loading screen here, so the leader can try
				// again.
				if(!bStart){
					m_gameMain.clearLoadingUI();
				}
			}
		);
		
	}
	
	/// <summary>
	/// Joins the battle once the room has started: success marks the battle type as RAID and loads
	/// battle data, failure returns to the Raid page.
	/// </summary>
	protected void joinRaidBattle(){
		
		m_gameMain.showJSLoadingUI("Raid.joinRaidBattle");
		
		JSONObject jArg = new JSONObject();
		jArg.Add("acc_id", AccData.getInstance().m_iAccId);
		jArg.Add("token", AccData.getInstance().m_strToken);
		
		JSGateway.getInstance().addRequest(
			"Raid.joinRaidBattle",
			jArg,
			delegate(JSONObject jResult) {
				
				bool bJoin = jResult.optBoolean("is_join");
				
				if(bJoin){
					// Set before getBattleData, so the battle loading can read which kind of
					// battle it is.
					AccData.getInstance().m_strBattleType = "RAID";
					m_gameMain.getBattleData();
				}else{
					m_gameMain.showFailUI("加入戰鬥失敗！");
					m_uiMain.changePage(UIMain.UIPage.Raid);
				}
				
				// Cleared on both branches, which also removes the "LOOP" screen left up by
				// startRaid.
				m_gameMain.clearLoadingUI();
			}
		);
		
	}
	
	/// <summary>
	/// Leaves the room; on success the previous page is restored and the state becomes Quit, which
	/// stops polling.
	/// </summary>
	protected void quitRoom(){
		
		m_gameMain.showJSLoadingUI("Raid.quitRoom");
		
		JSONObject jArg = new JSONObject();
		jArg.Add("acc_id", AccData.getInstance().m_iAccId);
		jArg.Add("token", AccData.getInstance().m_strToken);
		
		JSGateway.getInstance().addRequest(
			"Raid.quitRoom",
			jArg,
			delegate(JSONObject jResult) {
				
				bool bQuit = jResult.optBoolean("is_quit");
				
				// Setting Quit also makes any poll answer still in flight be ignored.
				if(bQuit){
					m_uiMain.changeLastPage();
					m_state = State.Quit;
				}
			}
		);
	}
	
	/// <summary>
	/// Sends this player's avatar and ready value. On is_update the returned room replaces the
	/// cache and the bars are redrawn.
	/// </summary>
	protected void updateRoomData(int iAvatarId, int iReady){
		
		m_gameMain.showJSLoadingUI("Raid.updateRoomData");
		
		JSONObject jArg = new JSONObject();
		jArg.Add("acc_id", AccData.getInstance().m_iAccId);
		jArg.Add("token", AccData.getInstance().m_strToken);
		jArg.Add("avatar", iAvatarId);
		jArg.Add("ready", iReady);
		
		JSGateway.getInstance().addRequest(
			"Raid.updateRoomData",
			jArg,
			delegate(JSONObject jResult) {
				
				bool bUpdate = jResult.optBoolean("is_update");
				
				if(bUpdate){
					JSONObject jRaidRoom = jResult.optJSONObject("room");
					
					m_jRaidRoom = jRaidRoom;
					showPlayerData();
					
				}
			}
		);
	}
	
	/// <summary>
	/// Room poll timer: while in Wait it adds up frame times and fires getRoomData each time the
	/// total reaches m_fPeriod.
	/// </summary>
	void Update() {
		
		m_fElapseTime = Time.deltaTime;

		if(m_state == State.Wait){
			
			m_fUpdateElapseTime += m_fElapseTime;
			
			// With a period of 2 and frames of 0.5 s, the fourth frame reaches 2.0, resets the
			// total to 0 and polls.
			if(m_fUpdateElapseTime >= m_fPeriod){
				
				m_fUpdateElapseTime = 0;
					
				if(m_state == State.Wait){
					getRoomData();
				}
			}
		}
	}
}
