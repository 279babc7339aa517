/*
 * Lists every raid stage as a vertical column of cards in a scrollable container. Start requests
 * all raid data; its reply stores the per-raid progress and the list of raid nodes, and changePage
 * builds one card per node from that data plus the XML config. Page taps only flip all cards. Taps
 * inside the scroll view either select a raid or open its reward view.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class RaidStagePage : MonoBehaviour {

//	Prefabs
	public GameObject m_goContain;
	public GameObject m_goView;
	public GameObject m_goTouchMask;
	public GameObject m_goVisibleMask;
	
	public GameObject m_goFlipBtn;
	
//	Variables
	protected bool m_bFlip;
	
	/// <summary>
	/// Stage card prefab, loaded in Start; each entry in m_jArrRaidNode gets one instance of it.
	/// </summary>
	protected GameObject m_goStageBtnPrefab;
	/// <summary>
	/// Every card built by changePage, kept so flipStageBtn can turn all of them together.
	/// </summary>
	protected List<GameObject> m_listStageBtn;
	
	/// <summary>
	/// Per-raid progress from the server, searched by raid_id for the star flags.
	/// </summary>
	protected JSONArray m_jArrRaid;
	/// <summary>
	/// The raids to list, in display order; each entry's raid_id picks its XML config and progress.
	/// </summary>
	protected JSONArray m_jArrRaidNode;
	
	protected GameMain m_gameMain;
	protected UIMain m_uiMain;
	
	void Start(){
	
		m_listStageBtn = new List<GameObject>();
		m_goStageBtnPrefab = Resources.Load<GameObject>("Prefabs/UIRaid/StageBtn");
		
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain>();

		// Sent before the listeners are added; the cards are built only when the reply arrives.
		getRaidData();
		
		// Tutorial step 7 is shown only to accounts that finished the main tutorial, and only if
		// it has not been shown before.
		if(AccData.getInstance().m_bClearTeach){
			
			if( !m_gameMain.hasTeach(7) ){
				m_gameMain.showTeach(7);
			}
		}
		
		this.gameObject.AddComponent<TouchEventListener>()
						.setEventType(TouchEvent.EventType.Click)
						.addCallback(doTouchCallback);
		
		// Card taps go through a scroll listener on the view, separate from the page's own click
		// listener.
		m_goView.AddComponent<ScrollEventListener>()
				.setEventType(TouchEvent.EventType.Click)
				.addCallback(doScrollTouchCallback);
	}
	
	public bool doPageIn( bool bMain ){
		return true;
	}
	
	/// <summary>
	/// Loads the progress and node lists, then builds the cards and ends the page-in transition; a
	/// false is_raid builds nothing.
	/// </summary>
	protected void getRaidData(){
			
		JSONObject jArg = new JSONObject();
		jArg.Add("acc_id", AccData.getInstance().m_iAccId);
		jArg.Add("token", AccData.getInstance().m_strToken);
		
		JSGateway.getInstance().addRequest(
			"Raid.getAllRaidData",
			jArg,
			delegate(JSONObject jResult) {
			
				bool bRaid = jResult.optBoolean("is_raid");
				if(bRaid){
					
					m_jArrRaid = jResult.optJSONArray("raid");
					m_jArrRaidNode = jResult.optJSONArray("raid_node");
					
					changePage();
					m_uiMain.doPageInEnd();
				}
			}
		);
	}
	
	/// <summary>
	/// Linear search that returns the first progress entry with the given raid_id, or null if there
	/// is none. It needs m_jArrRaid to be loaded, which changePage guarantees by running only after
	/// the reply.
	/// </summary>
	protected JSONObject getRaidDataById(int iRaidId){
		
		int i;
		JSONObject jRaidData = null;
		
		int iCount = m_jArrRaid.Count;
		
		for(i = 0 ; i < iCount; i++){
			
			jRaidData = m_jArrRaid.optJSONObject(i);
			if(jRaidData.optInt("raid_id") == iRaidId){
				return jRaidData;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Builds one card per raid node. Cards are stacked downward 180 units apart at x 78 and scale
	/// 1.2, so node 2 sits at y -360. Each card is filled from the server progress (stars) and from
	/// its XML "raid" entry (name, ep, rule texts, character icons), then shown front side up.
	/// </summary>
	protected void changePage(){
	
		XmlNode raidNode;
		XmlNode ruleRootNode;
		XmlNode ruleNode;
		GameObject goRaidBtn = null;
		
		int i;
		JSONObject jRaidNodeData = null;
		RaidBtn raidBtn = null;
		JSONObject jRaidData = null;
		string strChar = null;
		
		int iCount = m_jArrRaidNode.Count;
		
		XmlNode raidStageBgNode;
		int iStageBgId = 0;
		
		for(i = 0 ; i < iCount; i++){
			
			jRaidNodeData = m_jArrRaidNode.optJSONObject(i);
			
			goRaidBtn = Instantiate( m_goStageBtnPrefab, new Vector3(0,0,0), Quaternion.identity ) as GameObject;
			goRaidBtn.name = "RaidStagePage/StageBtn" + i;
			goRaidBtn.transform.parent = m_goContain.transform;
			goRaidBtn.transform.localPosition = new Vector3(78, -i*180, 0);
			goRaidBtn.transform.localScale = new Vector3(1.2f, 1.2f, 1);
			
			raidBtn = goRaidBtn.GetComponent<RaidBtn>();
			raidBtn.m_iRaidId = jRaidNodeData.optInt("raid_id");
			
			jRaidData = getRaidDataById(raidBtn.m_iRaidId);
			
			// A raid with no progress entry shows no stars on either face.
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
			
			raidNode = XMLManager.getInstance().getElementById("raid", raidBtn.m_iRaidId.ToString());
			
			ruleRootNode = XMLManager.getInstance().getElementById(raidNode, "rule");
			ruleNode = XMLManager.getInstance().getElementById(ruleRootNode, "0");
			
			raidBtn.m_goNameText.GetComponent<TextMesh>().text = raidNode.Attributes["name"].Value;
			raidBtn.m_goRuleText.GetComponent<TextMesh>().text = ruleNode.Attributes["name"].Value;
			raidBtn.m_goEpText.GetComponent<TextMesh>().text = raidNode.Attributes["ep"].Value;
			
			if(raidNode.Attributes["char"] != null){
				
				strChar = raidNode.Attributes["char"].Value;
				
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
			
			//Change bg
			if(raidNode.Attributes["stage_bg"] != null){
				iStageBgId = int.Parse(raidNode.Attributes["stage_bg"].Value);
				
				goRaidBtn.GetComponent<SimpleBtn>().m_goOut.GetComponentInChildren<SpriteRenderer>().sprite = 
					UpdateManager.getInstance().getSpriteAsset("StageBG/stage_bg" + iStageBgId)[0];
				goRaidBtn.GetComponent<SimpleBtn>().m_goOver.GetComponentInChildren<SpriteRenderer>().sprite = 
					UpdateManager.getInstance().getSpriteAsset("StageBG/stage_bg" + iStageBgId + "_o")[0];
			}
			
			// Runs after the block above, so m_goOut's sprite ends up from the World/stage_bg
			// entry's tex_name. m_goOver reads entry id+1, so stage_bg 5 uses entries 5 and 6 for
			// position and texture.
			if(raidNode.Attributes["stage_bg"] != null){
				
				iStageBgId = int.Parse(raidNode.Attributes["stage_bg"].Value);
				raidStageBgNode = XMLManager.getInstance().getElementById("World/stage_bg", iStageBgId.ToString());
				
				goRaidBtn.GetComponent<SimpleBtn>().m_goOut.transform.localPosition = 
					new Vector3(
						float.Parse(raidStageBgNode.Attributes["x"].Value),
						float.Parse(raidStageBgNode.Attributes["y"].Value),
						0
					);
				
				goRaidBtn.GetComponent<SimpleBtn>().m_goOut.GetComponentInChildren<SpriteRenderer>().sprite = 
					UpdateManager.getInstance().getSpriteAsset(raidStageBgNode.Attributes["tex_name"].Value)[0];
				
				raidStageBgNode = XMLManager.getInstance().getElementById("World/stage_bg", (iStageBgId+1).ToString());
				
				goRaidBtn.GetComponent<SimpleBtn>().m_goOver.transform.localPosition =  
					new Vector3(
						float.Parse(raidStageBgNode.Attributes["x"].Value),
						float.Parse(raidStageBgNode.Attributes["y"].Value),
						0
					);
				
				goRaidBtn.GetComponent<SimpleBtn>().m_goOver.GetComponentInChildren<SpriteRenderer>().sprite = 
					UpdateManager.getInstance().getSpriteAsset(raidStageBgNode.Attributes["tex_name"].Value)[0];
			}
			
			m_listStageBtn.Add(goRaidBtn);
		}
	}
	
	void Update() {
		
	}
	
	/// <summary>
	/// Flips every card at once; a single shared flag keeps all cards on the same face.
	/// </summary>
	protected void flipStageBtn(){
	
		m_bFlip = !m_bFlip;
		
		int i;
		GameObject goRaidBtn;
		RaidBtn raidBtn;
		
		int iCount = m_listStageBtn.Count;
		
		for(i = 0 ; i < iCount ; i++ ){
			goRaidBtn = m_listStageBtn[i];
			raidBtn = goRaidBtn.GetComponent<RaidBtn>();
			raidBtn.m_goBack.SetActive(m_bFlip);
			raidBtn.m_goFront.SetActive(!m_bFlip);
		}
	}
	
	protected void doTouchCallback( GameObject sender, TouchEvent evt ) {
		
		if(evt.Target == m_goFlipBtn){
			flipStageBtn();
		}
	}
	
	/// <summary>
	/// A tap on a card selects that raid; a tap on a reward button uses the RaidBtn on its
	/// m_goParent to show that raid's rewards.
	/// </summary>
	protected void doScrollTouchCallback( GameObject sender, TouchEvent evt ) {
		
		RaidBtn raidBtn = evt.Target.GetComponent<RaidBtn>();
		if(raidBtn != null){
			m_gameMain.selectRaidStage(raidBtn.m_iRaidId);
		}
		
		StageRewardBtn stageRewardBtn = evt.Target.GetComponent<StageRewardBtn>();
		if(stageRewardBtn != null){
			raidBtn = stageRewardBtn.m_goParent.GetComponent<RaidBtn>();
			m_gameMain.showRaidRewardUI(raidBtn.m_iRaidId);
		}
	}
}
