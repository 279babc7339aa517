/*
 * Plays a dialogue scene from a "story" XML element: each numbered step sets portraits,
 * backgrounds, a speaker name and a quote that Update reveals one character per frame. Start hides
 * the UI and requests the bundles the steps name. Update stays in State.Init until loading reports
 * Done, then shows the first step and moves to Ready. Taps, auto mode and skip mode all advance
 * through doSelect, which goes to the next step or shows choice buttons whose effects can change
 * battle time, player HP or buffs. When no step remains, collected CG ids are saved if there are
 * any, then callbacks run, bundles unload and the object is destroyed.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
public class UIStory : MonoBehaviour{
	/// <summary>
	/// Read once in Start, so it must be set before Start runs.
	/// </summary>
	public int m_iStoryId = 1;
	public GameObject m_goLeftChar;
	public GameObject m_goRightChar;
	public GameObject m_goBackBG;
	public GameObject m_goFrontBG;
	public GameObject m_goEffect;
	public GameObject m_goName;
	public GameObject m_goTalkUI;
	public GameObject m_goNextBtn;
	public GameObject m_goContain;
	public GameObject m_goUISelect;
	public GameObject m_goSelectContain;
	
	private XmlNode m_xmlStory;
	/// <summary>
	/// Parsed from the story_effect asset in Update; setStep looks up front backgrounds in it.
	/// </summary>
	private XmlNode m_xmlEffect;
	private XmlNode m_xmlStep;
	
	/// <summary>
	/// Step ids start at 1; doNextStep adds one, while a choice's "next" attribute can jump to any
	/// id.
	/// </summary>
	private int m_iCurStep = 1;
	
	GameObject m_goQuotePrefab;
	GameObject m_goSelectBtnPrefab;
	
	GameObject m_goQuote;
	
	doStoryEndCallback m_callback;
	
	GameMain m_gameMain;
	MonsterMap m_monsterMap;
	PlayerMap m_playerMap;
	
	public GameObject m_goSkipBtn;
	public GameObject m_goAutoBtn;
	public GameObject m_goPauseBtn;
	public GameObject m_goLogBtn;
	
	public State m_state;
	/// <summary>
	/// Auto advances only after the quote is fully shown, while skip advances every frame even
	/// mid-reveal; showing choices turns both off.
	/// </summary>
	bool m_bAuto = false;
	bool m_bSkip = false;
	
	/// <summary>
	/// True while choice buttons are shown, which stops auto and skip from advancing.
	/// </summary>
	bool m_bSelect = false;
	
	/// <summary>
	/// Every quote shown, in order and after line breaking, for the log button.
	/// </summary>
	List<string> m_listLog; 
	/// <summary>
	/// Distinct cg_id values from the backgrounds shown, saved to the server when the story ends.
	/// </summary>
	JSONArray m_jArrCGId;
	
	/// <summary>
	/// Kept so clearStory unloads the same bundle names that Start loaded.
	/// </summary>
	string[] m_arrAsset;
	// Use this for initialization
	void Start () {
		m_jArrCGId = new JSONArray ();

		m_listLog = new List<string> ();
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain> ();
		m_monsterMap = m_gameMain.m_goBattle.GetComponent<MonsterMap> ();
		m_playerMap = m_gameMain.m_goBattle.GetComponent<PlayerMap> ();
		
		m_goQuotePrefab = Resources.Load<GameObject> ("Prefabs/UIStory/StoryQuote");
		m_goSelectBtnPrefab = Resources.Load<GameObject> ("Prefabs/UIStory/SelectBtn");
		
		m_xmlStory = XMLManager.getInstance().getElementById("story", m_iStoryId.ToString());
		
		m_goTalkUI.SetActive (false);
		m_goLeftChar.SetActive (false);
		m_goRightChar.SetActive (false);
		
		m_goPauseBtn.SetActive (false);
		m_goUISelect.SetActive (false);
		m_gameMain.showJSLoadingUI ("LOOP");
		m_arrAsset = getStoryAssetBundle();
		UpdateManager.getInstance ().loadAssetBundle (m_arrAsset);
		
		// Every tap on this object is routed to doTouchCallback.
		gameObject.AddComponent<TouchEventListener> ().setEventType (TouchEvent.EventType.Click).addCallback (doTouchCallback);
	}
	
	/// <summary>
	/// Collects bundle names from every story child: a nonzero back_bg n gives "StoryBG"+n and a
	/// nonzero left_char or right_char n gives "StoryChar"+n, so back_bg="3" with left_char="2"
	/// yields StoryBG3 and StoryChar2. Duplicates are kept, front_bg is not read, nodes without
	/// attributes are skipped, and "StoryEffect" is always added last.
	/// </summary>
	protected string[] getStoryAssetBundle()
	{
		List<string> arrAsset = new List<string> ();
		int iTmp = 0;
		int iTmp2 = 0;
		
		XmlNodeList childNodeList = m_xmlStory.ChildNodes;
		foreach(XmlNode xmlNode in childNodeList)
		{
			if(xmlNode.Attributes == null)
				continue;
			
			if(xmlNode.Attributes["back_bg"] != null)
			{
				iTmp = int.Parse(xmlNode.Attributes["back_bg"].Value);
				if(iTmp != 0)
					arrAsset.Add("StoryBG"+iTmp);
			}
			
			if(xmlNode.Attributes["left_char"] != null)
			{
				iTmp2 = int.Parse(xmlNode.Attributes["left_char"].Value);
				if(iTmp2 != 0)
					arrAsset.Add("StoryChar"+iTmp2);
			}
			
			if(xmlNode.Attributes["right_char"] != null)
			{
				iTmp2 = int.Parse(xmlNode.Attributes["right_char"].Value);
				if(iTmp2 != 0)
					arrAsset.Add("StoryChar"+iTmp2);
			}
			
		}
		
		arrAsset.Add ("StoryEffect");
		
		return arrAsset.ToArray ();
	}
	
	/// <summary>
	/// Callbacks are combined; clearStory invokes them once with this GameObject.
	/// </summary>
	public void addEndCallback(doStoryEndCallback callback)
	{
		m_callback += callback;
	}	
	
	// Update is called once per frame
	void Update () {
		// Runs once: story_effect can only be read after the bundles load, and setStep needs
		// m_xmlEffect for front backgrounds, so it must be parsed first.
		if (m_state == State.Init && UpdateManager.getInstance().m_updateState == UpdateManager.UpdateState.Done) {
			m_gameMain.clearLoadingUI();
			m_xmlEffect = XMLManager.getInstance().loadAndGetElement (UpdateManager.getInstance().getAsset<TextAsset>("World/story_effect"));
			
			setStep();
			
			doPreEffect();
					
			m_state = State.Ready;

		} 
		
		if (m_state == State.Ready) {
			
			if (m_goQuote != null) {
				
				StoryQuote storyQuote = m_goQuote.GetComponent<StoryQuote>();
				
				// Reveals one character per frame, so a 30-character quote takes 30 frames.
				if (storyQuote.m_iCurChar < storyQuote.m_strText.Length) {
					storyQuote.m_iCurChar++;
					
					string strText = storyQuote.m_strText.Substring (0, storyQuote.m_iCurChar);
					
					storyQuote.m_goMsgText.GetComponent<TextMesh>().text = strText;
				} else {
					if (m_bAuto && m_bSelect == false) {				
						doSelect();
					}
				}
				
				if (m_bSkip && m_bSelect == false) {	
					doSelect();
				}
						
			} else {
				
				// With no quote object, auto or skip advances at once.
				if ((m_bAuto == true || m_bSkip == true) && m_bSelect == false) {	
					
					doSelect();
				}	
				
			}			
						
			// Refreshed every frame so the buttons follow m_bAuto, including when doSelect turns
			// it off.
			m_goAutoBtn.SetActive(!m_bAuto);
			m_goPauseBtn.SetActive(m_bAuto);
		
		}
		
	}
	
	/// <summary>
	/// Builds the display for m_iCurStep. The step needs back_bg, front_bg, left_char, right_char,
	/// name and text attributes; a missing one throws NullReferenceException and a non-numeric id
	/// throws FormatException. A value of 0 hides that portrait or background.
	/// </summary>
	protected void setStep()
	{		
		m_bSelect = false;
		
		GeneralManager.getInstance().clearChild (m_goContain, typeof(StoryQuote));
		
		m_xmlStep = XMLManager.getInstance().getElementById(m_xmlStory, m_iCurStep.ToString());		
		
		int iBackBG = int.Parse (m_xmlStep.Attributes["back_bg"].Value);
		int iFrontBG = int.Parse (m_xmlStep.Attributes["front_bg"].Value);
		int iLeftChar = int.Parse (m_xmlStep.Attributes["left_char"].Value);
		int iRightChar = int.Parse (m_xmlStep.Attributes["right_char"].Value);
		string strName = m_xmlStep.Attributes["name"].Value.ToString ();
		
		XmlNode xmlChar = null;
		XmlNode xmlBG = null;
		
		// An empty name hides only the name plate; whether the talk UI shows is decided again by
		// the text below.
		if (strName.Equals (string.Empty)) {
			m_goName.SetActive(false);
		} else {
			m_goTalkUI.SetActive(true);
			m_goName.SetActive(true);
			m_goName.GetComponentInChildren<TextMesh>().text = strName;	
		}
		
		XmlNode xmlSpr = null;
		
		if (iLeftChar != 0) {
			m_goLeftChar.SetActive(true);
			// A portrait uses element "1" of its story_char file.
			xmlChar = XMLManager.getInstance ().loadAndGetElement (UpdateManager.getInstance().getAsset<TextAsset>("World/story_char" + iLeftChar));
			xmlSpr = XMLManager.getInstance ().getElementById (xmlChar, "1");
			setSprite(m_goLeftChar, xmlSpr);
		} else {
			m_goLeftChar.SetActive(false);
		}
		
		
		
		if (iRightChar != 0) {
			m_goRightChar.SetActive(true);
			xmlChar = XMLManager.getInstance ().loadAndGetElement (UpdateManager.getInstance().getAsset<TextAsset>("World/story_char" + iRightChar));
			xmlSpr = XMLManager.getInstance ().getElementById (xmlChar, "1");
			setSprite(m_goRightChar, xmlSpr);
		} else {
			m_goRightChar.SetActive(false);
		}
		
		if (iBackBG != 0) {
			m_goBackBG.SetActive(true);
			
			xmlBG = XMLManager.getInstance ().loadAndGetElement(UpdateManager.getInstance().getAsset<TextAsset>("World/story_bg" + iBackBG));
			xmlSpr = XMLManager.getInstance ().getElementById (xmlBG, "1");
			setSprite(m_goBackBG, xmlSpr);
			
			// A cg_id is recorded once even when its background appears in several steps.
			if(xmlSpr.Attributes["cg_id"] != null)
			{
				int iCGId = int.Parse(xmlSpr.Attributes["cg_id"].Value);
				if(!m_jArrCGId.Contains(iCGId))
					m_jArrCGId.Add(iCGId);
			}
		} else {
			m_goBackBG.SetActive(false);
		}

		if (iFrontBG != 0) {
			m_goFrontBG.SetActive(true);
			
			// Front backgrounds come from the effect XML by id, not from a file of their own.
			xmlSpr = XMLManager.getInstance ().getElementById (m_xmlEffect, iFrontBG.ToString ());
			setSprite(m_goFrontBG, xmlSpr);
			
			if(xmlSpr.Attributes["cg_id"] != null)
			{
				int iCGId = int.Parse(xmlSpr.Attributes["cg_id"].Value);
				if(!m_jArrCGId.Contains(iCGId))
					m_jArrCGId.Add(iCGId);
			}
		} else {
			m_goFrontBG.SetActive(false);
		}
		
		
		
		string strMsg = m_xmlStep.Attributes["text"].Value.ToString ();
		
		if (!strMsg.Equals (string.Empty)) {
			m_goTalkUI.SetActive(true);
			
			// These three attributes are needed only when text is not empty; an alignment other
			// than CENTER, LEFT or RIGHT keeps the prefab's anchor and position.
			string strTextAlign = m_xmlStep.Attributes["text_align"].Value.ToString ().ToUpper ();
			float fSize = float.Parse (m_xmlStep.Attributes["text_size"].Value);
			string strQuoteAlign = m_xmlStep.Attributes["quote_align"].Value.ToString ().ToUpper ();
			
			GameObject goQuote = (GameObject) Instantiate (m_goQuotePrefab, new Vector3 (0, 0, 0), Quaternion.identity);
			
			StoryQuote storyQuote = goQuote.GetComponent<StoryQuote>();
						
			// Turns the literal two-character sequence backslash-n from the XML into real newlines
			// before breakLine is applied with 14.
			strMsg = strMsg.Replace("\\n", "\n");
			strMsg = GeneralManager.getInstance().breakLine(strMsg, 14);
			
			storyQuote.m_strText = strMsg;
			
			// Starts empty; Update reveals the text.
			storyQuote.m_goMsgText.GetComponent<TextMesh>().text = string.Empty;			
			
			TextMesh textMesh = storyQuote.m_goMsgText.GetComponent<TextMesh>();
				
			if (strTextAlign.Equals ("CENTER")) {
				textMesh.anchor = TextAnchor.UpperCenter;
				textMesh.alignment = TextAlignment.Center;
				textMesh.transform.localPosition = new Vector3 (281, -20, -1);
			} else if (strTextAlign.Equals ("LEFT")) {
				textMesh.anchor = TextAnchor.UpperLeft;
				textMesh.alignment = TextAlignment.Left;
				textMesh.transform.localPosition = new Vector3 (22, -20, -1);
			} else if (strTextAlign.Equals ("RIGHT")) {	
				textMesh.anchor = TextAnchor.UpperRight;
				textMesh.alignment = TextAlignment.Right;
				textMesh.transform.localPosition = new Vector3 (178, -20, -1);
			}	
			
			textMesh.characterSize = fSize;

			if(strQuoteAlign.Equals("LEFT"))
			{
				storyQuote.m_goQuoteLeft.SetActive(true);
			}
			else if(strQuoteAlign.Equals("RIGHT"))
			{
				storyQuote.m_goQuoteRight.SetActive(true);
			}
			
			goQuote.transform.parent = m_goContain.transform;
			goQuote.transform.localPosition = new Vector3 (0, 0, 0);
			goQuote.transform.localScale = new Vector3 (1, 1, 1);
			
			m_goQuote = goQuote;
			
			m_listLog.Add(strMsg);
			
		} else {
			m_goTalkUI.SetActive(false);
		}		
	}
	
	
	/// <summary>
	/// Removes the SelectBtn children from the choice panel and hides it.
	/// </summary>
	protected void clearSelect()
	{
		GeneralManager.getInstance().clearChild(m_goUISelect, typeof(SelectBtn));	
		m_goUISelect.SetActive (false);
	}
	
	/// <summary>
	/// Looks for a "select" child of the current step; without one, or with no children, it just
	/// moves to the next step.
	/// </summary>
	protected void doSelect()
	{
		XmlNode xmlSelect = XMLManager.getInstance().getElementById(m_xmlStep, "select");	
		
		if (xmlSelect == null) {
			doNextStep ();
			return;
		}
		
		GameObject goSelectBtn = null;
		XmlNode xmlSelectNode = null;
		SelectBtn selectBtn = null;
		
		int m;
		int n = xmlSelect.ChildNodes.Count;
		// Buttons sit 90 units apart from mid downward: for n=3, mid is 135 and the buttons land
		// at y 135, 45 and -45.
		int mid = Mathf.FloorToInt (n * 90 / 2);
		for (m = 1; m <= n; m++) {
			// Choices are fetched by ids "1" to n, so they must be numbered from 1 with no gaps.
			xmlSelectNode = XMLManager.getInstance().getElementById (xmlSelect, m.ToString ());
			

			goSelectBtn = (GameObject)Instantiate (m_goSelectBtnPrefab, new Vector3 (0, 0, 0), Quaternion.identity);				
			goSelectBtn.transform.parent = m_goSelectContain.transform;	
			goSelectBtn.transform.localPosition = new Vector3 (0, mid-(m-1)*90, -1);
			goSelectBtn.transform.localScale = new Vector3 (1, 1, 1);
			
			selectBtn = goSelectBtn.GetComponent<SelectBtn>();
			selectBtn.m_goSelectText.GetComponent<TextMesh>().text = xmlSelectNode.Attributes["name"].Value;
			
			selectBtn.m_xmlSelectNode = xmlSelectNode;
		}
		
		if (n > 0) {
			m_goUISelect.SetActive (true);		
			m_bSelect = true;
			m_bAuto = false;
			m_bSkip = false;
		} else {
			doNextStep();
		}
	}
	
	/// <summary>
	/// Applies the choice's optional type, then jumps to its "next" step. BATTLE_TIME adds time and
	/// clamps at 0, so 10 plus -15 gives 0; HP_RECOVER fills HP; HP_HALF floors, so 25 gives 12;
	/// BOSS_BUFF and P_BUFF add a buff built from the node. Unknown types are ignored.
	/// </summary>
	protected void doSelectEffect(XmlNode xmlSelectNode)
	{	
		if (xmlSelectNode.Attributes["type"] != null) 
		{
			string strType = xmlSelectNode.Attributes["type"].Value.ToUpper();
			if (strType.Equals("BATTLE_TIME")) {
				AccData.getInstance().m_fBattleTime += float.Parse(xmlSelectNode.Attributes["time"].Value);	
				AccData.getInstance().m_fBattleTime = Mathf.Max(AccData.getInstance().m_fBattleTime, 0);
			} else if (strType.Equals("HP_RECOVER")) {
				WorldPlayer worldPlayer = m_playerMap.m_goPlayerSpr.GetComponent<WorldPlayer>();
				TeamData baseTeamData = worldPlayer.m_baseTeamData;
				TeamData curData = baseTeamData.m_curData;
				curData.m_fHp = curData.m_fMaxHp;
			} else if (strType.Equals("HP_HALF")) {
				WorldPlayer worldPlayer = m_playerMap.m_goPlayerSpr.GetComponent<WorldPlayer>();
				TeamData baseTeamData = worldPlayer.m_baseTeamData;
				TeamData curData = baseTeamData.m_curData;
				curData.m_fHp = Mathf.FloorToInt (curData.m_fHp/2);
				
			} else if (strType.Equals("BOSS_BUFF")) {	
				BuffData buffData = SkillManager.getInstance().getBuffData(xmlSelectNode);
				WorldMonster worldMonster = m_monsterMap.m_goBossSpr.GetComponent<WorldMonster>();
				MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
				MonsterData curData = baseMonsterData.m_curData;
				curData.m_listBuff.Add(buffData);
				
			} else if (strType.Equals("P_BUFF")) {	
				BuffData buffData = SkillManager.getInstance().getBuffData(xmlSelectNode);
				WorldPlayer worldPlayer = m_playerMap.m_goPlayerSpr.GetComponent<WorldPlayer>();
				TeamData baseTeamData = worldPlayer.m_baseTeamData;
				TeamData curData = baseTeamData.m_curData;
				curData.m_listBuff.Add(buffData);
				
			}
		}
		
		// "next" is required; an id with no step ends the story.
		int iNextStep = int.Parse(xmlSelectNode.Attributes["next"].Value);		
		m_iCurStep = iNextStep;
		XmlNode xmlStep = XMLManager.getInstance().getElementById(m_xmlStory, m_iCurStep.ToString());
		
		if (xmlStep != null) {
			clearSelect ();
			setStep ();
		} else {
			doStoryEnd();
		}
	}
	
	/// <summary>
	/// From step 4 it tries step 5 and ends the story when there is no step 5.
	/// </summary>
	protected void doNextStep()
	{		
		m_iCurStep++;
		XmlNode xmlStep = XMLManager.getInstance().getElementById(m_xmlStory, m_iCurStep.ToString());
		
		if (xmlStep != null) {
			setStep ();
		} else {
			doStoryEnd();
		}
	}
	
	/// <summary>
	/// The End check makes repeat calls harmless, so the save and destroy run once.
	/// </summary>
	protected void doStoryEnd()
	{	
		if (m_state == State.End)
			return;
		
		m_state = State.End;
		
		if(m_jArrCGId.Count > 0)
		{
			// The end callback and cleanup run once the server answers the save, whether or not
			// is_save is true.
			saveCG(m_jArrCGId);
		}
		else
		{
			clearStory ();
		}
	}
	
	/// <summary>
	/// Runs callbacks before unloading bundles and destroying the object.
	/// </summary>
	protected void clearStory ()
	{
		if (m_callback != null)
			m_callback (this.gameObject);
		
		UpdateManager.getInstance ().unloadAssetBundle (m_arrAsset);
		Destroy (this.gameObject);
	}
	
	protected void doPreEffect() {
		XmlNode xmlPre = XMLManager.getInstance().getElementById(m_xmlStep, "pre");	

		if (xmlPre == null) {
			return;
		}
		
		int m;
		int n = xmlPre.ChildNodes.Count;
		for (m = 0; m < n; m++) {
		
		}
		
	}
	
	
	/// <summary>
	/// Sends account id, token and the CG list; the reply always leads to clearStory.
	/// </summary>
	protected void saveCG(JSONArray jArrCGId)
	{
		m_gameMain.showJSLoadingUI("Login.saveCG");
		
		JSONObject jParam = new JSONObject();
		jParam.Add("acc_id", AccData.getInstance().m_iAccId);
		jParam.Add ("token", AccData.getInstance().m_strToken);
		jParam.Add ("cg_id", jArrCGId);
		
		JSGateway.getInstance().addRequest("Login.saveCG", jParam, (JSONObject jResult)=>{
			
			clearStory();

		});
		
	}	

	
	/// <summary>
	/// Needs tex_name, x and y; uses the first sprite of the named asset and sets z to 0.
	/// </summary>
	protected void setSprite(GameObject goSpr, XmlNode xmlSprite)
	{
		string strTexName = xmlSprite.Attributes ["tex_name"].Value;		
		goSpr.GetComponent<SpriteRenderer> ().sprite = UpdateManager.getInstance().getSpriteAsset (strTexName)[0];
		goSpr.transform.localPosition = new Vector3 (float.Parse (xmlSprite.Attributes ["x"].Value), float.Parse (xmlSprite.Attributes ["y"].Value), 0);
	}
	
	public enum State
	{
		Init,
		Ready,
		End
	}
	
	public delegate void doStoryEndCallback(GameObject gameObject2);
	
	/// <summary>
	/// Dispatches by tapped object; any other target carrying a SelectBtn applies that choice, and
	/// the rest are ignored.
	/// </summary>
	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		
		if (evt.Target == m_goAutoBtn) {
			m_goPauseBtn.SetActive (true);
			m_goAutoBtn.SetActive (false);

			m_bAuto = true;
					
		} else if (evt.Target == m_goLogBtn) {
		
			m_gameMain.showLogUI (m_listLog);
			
		} else if (evt.Target == m_goSkipBtn) {
			
			// Once set, Update advances every frame until a choice appears.
			m_bSkip = true;

			
		} else if (evt.Target == m_goPauseBtn) {
						
			m_goPauseBtn.SetActive (false);
			m_goAutoBtn.SetActive (true);
			
			m_bAuto = false;
			
		} else if (evt.Target == m_goNextBtn) {
						
			// Advances by hand whether or not the quote is fully revealed.
			doSelect ();

		} else {
			
			SelectBtn selectBtn = evt.Target.GetComponent<SelectBtn>();
			
			if (selectBtn != null) {
				doSelectEffect (selectBtn.m_xmlSelectNode);
			}
		}
		
	}
}
