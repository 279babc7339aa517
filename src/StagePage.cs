/*
 * Shows one chapter's stages as a horizontal strip of section buttons and a vertical list of stage
 * buttons. Both come from the chapter's XML table and the account's location array, where an entry
 * for a chapter, section and stage marks that stage as opened. Start builds from the cached array,
 * or fetches the array first when doPageIn ran before Start. Dragging or tapping the strip calls
 * doSelectSection, which centres a section and rebuilds the stage list through changePage when the
 * section changes.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// 關卡頁面
/// </summary>
public class StagePage : MonoBehaviour
{
	#region 宣告區
	//==================== 宣告區 =======================

	public GameObject m_goTitleText; //標題文字
	public GameObject m_goStageContain; //關卡容器
	public GameObject m_goStageView; //關卡檢視器
	public GameObject m_goSectionContain; //話選擇容器
	public GameObject m_goSectionView; //話選擇檢視器
	public GameObject m_goTouchMask; //點擊遮罩
	public GameObject m_goVisibleMask; //顯示遮罩
	public GameObject m_goEventBtn; //活動鈕
	public GameObject m_goFlipBtn; //翻面鈕
	public GameObject m_goChapterBtn; //章節鈕

	private GameMain m_gameMain; //遊戲主程式
	private UIMain m_uiMain; //介面主程式

	private GameObject m_goStageBtnPrefab; //關卡鈕預置品
	private GameObject m_goSectionBtnPrefab; //話選擇鈕預置品
	private GameObject m_goSectionDummyPrefab; //話假按鈕預置品

	private int m_iChapterId = 0; //預設章編號
	private int m_iSectionId = 0; //話編號

	private List<GameObject> m_listStageBtn; //關卡鈕列表
	private List<GameObject> m_listSectionBtn; //話選擇鈕列表

	private bool m_bFlip = false; //是否翻面
	/// <summary>
	/// doPageIn sets this flag, and Start reads it to choose the server fetch over the cached
	/// array. The fetch path therefore needs doPageIn to run before Start.
	/// </summary>
	private bool m_bInit = false; //初始化

	#endregion

	#region 生命週期
	//==================== 生命週期 =======================

	// Use this for initialization
	void Start()
	{
		m_listStageBtn = new List<GameObject>();
		m_listSectionBtn = new List<GameObject>();
		
		//當前章節資料
		m_iChapterId = AccData.getInstance().m_iChapterId;
		// changeSectionPage overwrites this with the last open section, so the section stored in
		// AccData is not what the first list shows.
		m_iSectionId = AccData.getInstance().m_iSectionId;

		//換頁標題
		string[] strChapter = {"一", "二", "三", "四", "五", "六", "七", "八", "九", "十","十一", "十二", "十三", "十四", "十五"};
		// The array holds fifteen numerals, so chapter ids 1 to 15 work. Id 0 or any id above 15
		// throws IndexOutOfRangeException.
		string strNum = strChapter[m_iChapterId - 1];
		m_goTitleText.GetComponent<TextMesh>().text = "第" + strNum + "章";

		//讀取預置品
		m_goStageBtnPrefab = Resources.Load<GameObject>("Prefabs/UIStage/StageBtn");
		m_goSectionBtnPrefab = Resources.Load<GameObject>("Prefabs/UIStage/SectionBtn");
		m_goSectionDummyPrefab = Resources.Load<GameObject>("Prefabs/UIStage/SectionDummy");

		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain>();

		//初始化
		if (!m_bInit)
		{
			// changeSectionPage runs first because it sets m_iSectionId, which changePage uses to
			// pick the stage list.
			changeSectionPage();
			changePage();
		}
		else
		{
			// Nothing is built until the reply arrives. A reply without is_location leaves the
			// page empty.
			getLocationData();
		}

		//觸控事件
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
		m_goStageView.AddComponent<ScrollEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doScrollTouchCallback);
	}

	/// <summary>
	/// 初始化資料
	/// </summary>
	public bool doPageIn(bool bMain)
	{
		//初始化參數
		m_bInit = true;
		return true;
	}
	
	/// <summary>
	/// 變更話選擇頁面
	/// </summary>
	protected void changeSectionPage()
	{
		//讀取章節資料
		XmlNode chapterNode = XMLManager.getInstance().getElementById("chapter", m_iChapterId + "");
		XmlNode sectionNode = null;
		// Sections are looked up by ids 1 through the child count, so their ids must run
		// consecutively from 1.
		int iLength = chapterNode.ChildNodes.Count;
		
		string[] strChapter = {"一", "二", "三", "四", "五", "六", "七", "八", "九", "十","十一", "十二", "十三", "十四", "十五"};
		string strNum = null;
		SectionSelectBtn sectionSelectBtn = null;
		GameObject goSectionBtn = null;
		GameObject goInitBtn = null;
		
		for (int i = 1; i <= iLength; i++)
		{
			sectionNode = XMLManager.getInstance().getElementById(chapterNode, i + "");
			
			goSectionBtn = (GameObject)Instantiate(m_goSectionBtnPrefab, new Vector3(0, 0, 0), Quaternion.identity);
			goSectionBtn.GetComponent<Transform>().parent = m_goSectionContain.GetComponent<Transform>();
			// Buttons sit 140 apart starting at x 5, so section 3 lands at x 285.
			goSectionBtn.GetComponent<Transform>().localPosition = new Vector3(5 + (i - 1) * 140, 5, 0);
			goSectionBtn.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
			
			sectionSelectBtn = goSectionBtn.GetComponent<SectionSelectBtn>();
			
			// The chapter numerals are reused for section labels, so a chapter with more than 15
			// sections throws here.
			strNum = strChapter[i - 1];

			sectionSelectBtn.m_iSectionId = i;
			sectionSelectBtn.m_bOpen = isSectionOpen(m_iChapterId, i);
			
			if (sectionNode.Attributes["spr_name"] != null)
			{
				sectionSelectBtn.m_goSectionSpr.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIStage/" + sectionNode.Attributes["spr_name"].Value + "_btn");
			}
			
			sectionSelectBtn.m_goSectionText.GetComponent<TextMesh>().text = "第" + strNum + "話";

			m_listSectionBtn.Add(goSectionBtn);
			
			//未開啟變灰
			if (!sectionSelectBtn.m_bOpen)
			{
				GeneralManager.getInstance().setColor(goSectionBtn, 0.5f, 0.5f, 0.5f, 1);
			}
			else
			{
				// Each open section overwrites these values, so after the loop they hold the last
				// open one. For example, sections 1 to 3 open and section 4 closed leaves section
				// 3 selected. At least one section must be open, because goInitBtn is dereferenced
				// below.
				goInitBtn = goSectionBtn;
				m_iSectionId = i;
			}
		}

		//話選擇位置
		ScrollView scrollView = m_goSectionView.GetComponent<ScrollView>();
		Vector3 goSectionContainPos = m_goSectionContain.GetComponent<Transform>().localPosition;
		Vector3 goLocalPosSelect = m_goSectionContain.GetComponent<Transform>().InverseTransformPoint(goInitBtn.GetComponent<Transform>().position);
		// With a view width of 600 and section 3 at local x 285, the container x becomes 300 -
		// (285 + 52) = -37.
		goSectionContainPos.x = scrollView.m_rcBounds.width / 2 - (goLocalPosSelect.x + 52);
		scrollView.setContainPos(goSectionContainPos);
	}

	/// <summary>
	/// 加入話選的假按鈕
	/// </summary>
	/// <param name="iStart">起始</param>
	protected void addSectionDummy(int iStart)
	{
		// Puts two dummies at slots iStart and iStart + 1 on the same 140 grid. For example,
		// iStart 4 gives x 565 and x 705.
		GameObject goDummyBtn = null;
		for (int i = 0; i < 2; i++)
		{
			goDummyBtn = (GameObject)Instantiate(m_goSectionDummyPrefab, new Vector3(0, 0, 0), Quaternion.identity);
			goDummyBtn.GetComponent<Transform>().parent = m_goSectionContain.GetComponent<Transform>();
			goDummyBtn.GetComponent<Transform>().localPosition = new Vector3(5 + (iStart + i) * 140, 5, 0);
		}
	}

	/// <summary>
	/// 取得已開啟的關卡地點資料
	/// </summary>
	protected JSONObject getLocationData(int iChapterId, int iSectionId, int iStageId)
	{
		// A linear scan returns the first entry that matches all three ids, or null. changePage
		// treats null as a stage that is not yet opened.
		JSONArray jsonArrLocation = AccData.getInstance().m_jArrLocation;
		JSONObject jsonLocation = null;
		
		int i = 0;
		int iLength = jsonArrLocation.Count;
		for (i = 0; i < iLength; i++)
		{
			jsonLocation = jsonArrLocation.optJSONObject(i);
			
			//判斷話編號
			if (jsonLocation.optInt("chapter_id") == iChapterId
			&& jsonLocation.optInt("section_id") == iSectionId
			&& jsonLocation.optInt("stage_id") == iStageId)
			{
				return jsonLocation;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// 話是否開啟
	/// </summary>
	protected bool isSectionOpen(int iChapterId, int iSectionId)
	{
		// A section counts as open when any entry has its chapter and section, whatever the stage
		// id.
		JSONArray jsonArrLocation = AccData.getInstance().m_jArrLocation;
		JSONObject jsonLocation = null;
		
		int i = 0;
		int iLength = jsonArrLocation.Count;
		for (i = 0; i < iLength; i++)
		{
			jsonLocation = jsonArrLocation.optJSONObject(i);
			
			//判斷話編號
			if (jsonLocation.optInt("chapter_id") == iChapterId
			&&jsonLocation.optInt("section_id") == iSectionId)			
			{				
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// 變更頁面
	/// </summary>
	protected void changePage()
	{
		//資料初始化
		m_bFlip = false;
		// The list and the container's StageBtn children are both cleared before rebuilding, so
		// flipStageBtn only touches the current section's buttons.
		m_listStageBtn.Clear();
		GeneralManager.getInstance().clearChild(m_goStageContain, typeof(StageBtn));

		//表格讀取
		XmlNode chapterNode = XMLManager.getInstance().getElementById("chapter", m_iChapterId + "");
		XmlNode sectionNode = XMLManager.getInstance().getElementById(chapterNode, m_iSectionId + "");
		XmlNode stageNode = null;
		int i = 0;
		int iLength = sectionNode.ChildNodes.Count;

		GameObject goStageBtn = null;
		StageBtn stageBtn = null;
		XmlNode ruleParentNode = null;
		XmlNode ruleNode = null;
		JSONObject json = null;
		GameObject goInitBtn = null;
		GameObject goInitPrevBtn = null;
		XmlNode stagebgNode = null;
		int iId = 0;
		string strChar = null;

		//生成關卡鈕
		for (i = 1; i <= iLength; i++)
		{
			json = getLocationData(m_iChapterId, m_iSectionId, i);

			stageNode = XMLManager.getInstance().getElementById(sectionNode, i + "");
			ruleParentNode = XMLManager.getInstance().getElementById(stageNode, "rule");
			ruleNode = XMLManager.getInstance().getElementById(ruleParentNode, "0");
		
			goStageBtn = (GameObject)Instantiate(m_goStageBtnPrefab, new Vector3(0, 0, 0), Quaternion.identity);
			goStageBtn.name = "Stage/StageBtn" + i; //修改名稱方便debug
			goStageBtn.GetComponent<Transform>().parent = m_goStageContain.GetComponent<Transform>();
			// Stages stack downward 160 apart, so stage 4 sits at y -480.
			goStageBtn.GetComponent<Transform>().localPosition = new Vector3(48, -(i - 1) * 160, 0);
			goStageBtn.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
			
			stageBtn = goStageBtn.GetComponent<StageBtn>();
			stageBtn.m_iChapterId = m_iChapterId;
			stageBtn.m_iSectionId = m_iSectionId;
			stageBtn.m_iStageId = i;
			
			if (json != null)
			{
				stageBtn.m_bOpen = true;
				stageBtn.m_goStar1.SetActive(json.optBoolean("is_rule1"));
				stageBtn.m_goStar2.SetActive(json.optBoolean("is_rule2"));
				stageBtn.m_goStar3.SetActive(json.optBoolean("is_rule3"));

				stageBtn.m_goBackStar1.SetActive(json.optBoolean("is_rule1"));
				stageBtn.m_goBackStar2.SetActive(json.optBoolean("is_rule2"));
				stageBtn.m_goBackStar3.SetActive(json.optBoolean("is_rule3"));

				// goInitPrevBtn trails goInitBtn by one open stage. With stages 1 to 4 open it
				// ends on stage 3. With only stage 1 open it stays null.
				goInitPrevBtn = goInitBtn;
				goInitBtn = goStageBtn;
			}
			else
			{
				stageBtn.m_bOpen = false;
				stageBtn.m_goStar1.SetActive(false);
				stageBtn.m_goStar2.SetActive(false);
				stageBtn.m_goStar3.SetActive(false);
				
				stageBtn.m_goBackStar1.SetActive(false);
				stageBtn.m_goBackStar2.SetActive(false);
				stageBtn.m_goBackStar3.SetActive(false);

				// Closed stages are greyed and keep m_bOpen false, and doScrollTouchCallback
				// checks that flag before starting a battle.
				GeneralManager.getInstance().setColor(goStageBtn, 0.5f, 0.5f, 0.5f, 1);
			}
			
			stageBtn.m_goNameText.GetComponent<TextMesh>().text = stageNode.Attributes["name"].Value;
			stageBtn.m_goRuleText.GetComponent<TextMesh>().text = ruleNode.Attributes["name"].Value;
			stageBtn.m_goDifficultText.GetComponent<TextMesh>().text = stageNode.Attributes["difficult"].Value;
			stageBtn.m_goEpText.GetComponent<TextMesh>().text = stageNode.Attributes["ep"].Value;

			//char不為null
			if (stageNode.Attributes["char"] != null)
			{
				strChar = stageNode.Attributes["char"].Value;
				// Each digit 1 to 4 found in the char attribute shows that icon, so "13" shows
				// icons 1 and 3. Without the attribute, the icons keep the prefab's state.
				stageBtn.m_goCharIcon1.SetActive(strChar.IndexOf("1") != -1 ? true : false);
				stageBtn.m_goCharIcon2.SetActive(strChar.IndexOf("2") != -1 ? true : false);
				stageBtn.m_goCharIcon3.SetActive(strChar.IndexOf("3") != -1 ? true : false);
				stageBtn.m_goCharIcon4.SetActive(strChar.IndexOf("4") != -1 ? true : false);
			}
			
			//設定星星文字
			ruleNode = XMLManager.getInstance().getElementById(ruleParentNode, "0");
			stageBtn.m_goRuleText1.GetComponent<TextMesh>().text = ruleNode.Attributes["name"].Value;

			ruleNode = XMLManager.getInstance().getElementById(ruleParentNode, "1");
			stageBtn.m_goRuleText2.GetComponent<TextMesh>().text = ruleNode.Attributes["name"].Value;

			ruleNode = XMLManager.getInstance().getElementById(ruleParentNode, "2");
			stageBtn.m_goRuleText3.GetComponent<TextMesh>().text = ruleNode.Attributes["name"].Value;

			//關卡背景
			stageBtn.m_goBack.SetActive(false);
			stageBtn.m_goFront.SetActive(true);

			//stage_bg不為null
			if (stageNode.Attributes["stage_bg"] != null)
			{
				// The stage_bg value picks two consecutive World/stage_bg entries: iId for m_goOut
				// and iId + 1 for m_goOver. A value of 7 reads entries 7 and 8. The value must
				// parse as an integer.
				iId = int.Parse(stageNode.Attributes["stage_bg"].Value);
				stagebgNode = XMLManager.getInstance().getElementById("World/stage_bg", iId + "");
				goStageBtn.GetComponent<SimpleBtn>().m_goOut.GetComponent<Transform>().localPosition = new Vector3(float.Parse(stagebgNode.Attributes["x"].Value), float.Parse(stagebgNode.Attributes["y"].Value), 0);
				goStageBtn.GetComponent<SimpleBtn>().m_goOut.GetComponentInChildren<SpriteRenderer>().sprite = UpdateManager.getInstance().getSpriteAsset(stagebgNode.Attributes["tex_name"].Value)[0];

				stagebgNode = XMLManager.getInstance().getElementById("World/stage_bg", (iId + 1) + "");
				goStageBtn.GetComponent<SimpleBtn>().m_goOver.GetComponent<Transform>().localPosition = new Vector3(float.Parse(stagebgNode.Attributes["x"].Value), float.Parse(stagebgNode.Attributes["y"].Value), 0);
				goStageBtn.GetComponent<SimpleBtn>().m_goOver.GetComponentInChildren<SpriteRenderer>().sprite = UpdateManager.getInstance().getSpriteAsset(stagebgNode.Attributes["tex_name"].Value)[0];
			}

			m_listStageBtn.Add(goStageBtn);
		}

		//更新排版
		ScrollView scrollView = m_goStageView.GetComponent<ScrollView>();
		// The size is recomputed after every button exists and before the container is moved.
		scrollView.doUpdateSize();

		//關卡容器位置
		if (goInitPrevBtn != null)
		{
			// With stages 1 to 4 open, stage 3 sits at local y -320, so the container moves to y
			// 320. With fewer than two open stages, the list keeps its position.
			Vector3 goLocalPosOpen = m_goStageContain.GetComponent<Transform>().InverseTransformPoint(goInitPrevBtn.GetComponent<Transform>().position);
			Vector3 goStageListPos = m_goStageContain.GetComponent<Transform>().localPosition;
			// Negating the button's local y in the container brings that button to the top.
			goStageListPos.y = -goLocalPosOpen.y;
			m_goStageView.GetComponent<ScrollView>().setContainPos(goStageListPos);
		}
	}

	void Update()
	{
		//話選是否拖拉
		if (m_goSectionView.GetComponent<ScrollView>().m_state == ScrollView.State.Drag)
		{
			// The flag records that a drag happened. The first frame in any other state snaps the
			// strip to the nearest section once, then clears the flag.
			m_bSectionDrag = true;
		}
		else
		{
			if (m_bSectionDrag)
			{
				doSelectSection();
				m_bSectionDrag = false;
			}
		}
	}
	
	private bool m_bSectionDrag = false; //話選擇是否在拖拉關卡容器

	/// <summary>
	/// 選擇話
	/// </summary>
	protected void doSelectSection()
	{
		// This needs at least one section button, because an empty strip yields null.
		GameObject goSectionBtn = getClosetSectionBtn();
		doSelectSection(goSectionBtn);
	}
	
	/// <summary>
	/// 點選話
	/// </summary>
	protected void doSelectSection(GameObject goSectionBtn)
	{
		//話選擇位置
		ScrollView scrollView = m_goSectionView.GetComponent<ScrollView>();
		Vector3 goLocalPosSelect = m_goSectionContain.GetComponent<Transform>().InverseTransformPoint(goSectionBtn.GetComponent<Transform>().position);
		Vector3 goSectionContainPos = m_goSectionContain.GetComponent<Transform>().localPosition;
		goSectionContainPos.x = scrollView.m_rcBounds.width / 2 - (goLocalPosSelect.x + 52);
		scrollView.setContainPos(goSectionContainPos);

		//是否切換章節
		if (m_iSectionId != goSectionBtn.GetComponent<SectionSelectBtn>().m_iSectionId)
		{
			// Only a different section rebuilds the list. Reselecting the current section just
			// recentres it and keeps the flip state.
			m_iSectionId = goSectionBtn.GetComponent<SectionSelectBtn>().m_iSectionId;
			
			changePage();
		}
	}

	/// <summary>
	/// 讀取地點（後端）
	/// </summary>
	protected void getLocationData()
	{
		//明文
		JSONObject jObj = new JSONObject();
		// The reply's location array replaces AccData.m_jArrLocation as a whole. Then both
		// builders run, and UIMain is told that the page has finished entering.
		jObj.Add("acc_id", AccData.getInstance().m_iAccId);
		jObj.Add("token", AccData.getInstance().m_strToken);
		jObj.Add("chapter_id", m_iChapterId);
		
		JSGateway.getInstance().addRequest("Location.getLocationData", jObj
		, (jResult) =>
		{
			//正常回覆
			if (jResult.optBoolean("is_location"))
			{
				JSONArray jsonArrLocation = jResult.optJSONArray("location");
				AccData.getInstance().m_jArrLocation = jsonArrLocation;
				
				changeSectionPage();
				changePage();

				m_uiMain.doPageInEnd();
			}
		});
	}

	/// <summary>
	/// 翻閱關卡鈕
	/// </summary>
	protected void flipStageBtn()
	{
		// One shared flag is applied to every button, so all stage buttons show the same face.
		m_bFlip = !m_bFlip;
		
		GameObject goStageBtn = null;
		int i = 0;
		StageBtn stageBtn = null;
		int iLength = m_listStageBtn.Count;
		for (i = 0; i < iLength; i++)
		{
			goStageBtn = m_listStageBtn[i];
			stageBtn = goStageBtn.GetComponent<StageBtn>();
			stageBtn.m_goBack.SetActive(m_bFlip);
			stageBtn.m_goFront.SetActive(!m_bFlip);
		}
	}

	/// <summary>
	/// 最接近中心的話選擇鈕
	/// </summary>
	protected GameObject getClosetSectionBtn()
	{
		ScrollView scrollView = m_goSectionView.GetComponent<ScrollView>();

		int i = 0;
		GameObject goClosetBtn = null;
		GameObject goSectionBtn = null;
		Vector3 localPos;
		// Any button nearer than 9999 wins. On a tie, the earlier button stays.
		float fDistance = 9999;
		float fCurDistance = 0;
		int iLength = m_listSectionBtn.Count;
		for (i = 0; i < iLength; i++)
		{
			goSectionBtn = m_listSectionBtn[i];

			//轉換容器位置
			localPos = m_goSectionView.GetComponent<Transform>().InverseTransformPoint(goSectionBtn.GetComponent<Transform>().position);
			// This computes |(x + 52) - width / 2| in view space, the same offset used for
			// centring. A button at view x 250 in a 600-wide view scores 2.
			fCurDistance = Mathf.Abs(localPos.x - scrollView.m_rcBounds.width / 2 + 52);

			//判斷選擇
			if (fCurDistance < fDistance)
			{
				fDistance = fCurDistance;
				goClosetBtn = goSectionBtn;
			}
		}

		return goClosetBtn;
	}

	#endregion
	
	#region 觸控邏輯
	//==================== 觸控統一邏輯 =======================
	
	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if (evt.Target == m_goEventBtn)
		{
			m_uiMain.changePage(UIMain.UIPage.Event);
		}
		else if (evt.Target == m_goFlipBtn)
		{
			flipStageBtn();
		}
		else if (evt.Target == m_goTitleText)
		{
			m_uiMain.changePage(UIMain.UIPage.Chapter);
		}
		else if (evt.Target == m_goChapterBtn)
		{
			m_uiMain.changePage(UIMain.UIPage.Chapter);
		}
		else
		{
			// Other targets are checked for a SectionSelectBtn, so tapping any section button
			// selects it.
			SectionSelectBtn sectionBtn = evt.Target.GetComponent<SectionSelectBtn>();
			if (sectionBtn != null)
			{
				doSelectSection(sectionBtn.gameObject);
			}
		}
	}
	
	protected void doScrollTouchCallback(GameObject sender, TouchEvent evt)
	{
		//點選關卡
		StageBtn stageBtn = evt.Target.GetComponent<StageBtn>();
		if (stageBtn != null && stageBtn.m_bOpen)
		{
			// Closed stages are ignored. An open stage starts a battle with the ids stored on its
			// button.
			m_gameMain.initBattle(stageBtn.m_iChapterId, stageBtn.m_iSectionId, stageBtn.m_iStageId);
		}
		
		//點選獎勵鈕
		StageRewardBtn stageRewardBtn = evt.Target.GetComponent<StageRewardBtn>();
		// The reward button finds its stage through m_goParent's StageBtn, and this runs whether
		// or not that stage is open.
		if (stageRewardBtn != null)
		{
			stageBtn = stageRewardBtn.m_goParent.GetComponent<StageBtn>();
			m_gameMain.showStageRewardUI(stageBtn.m_iChapterId, stageBtn.m_iSectionId, stageBtn.m_iStageId);
		}
	}
	
	#endregion
}
