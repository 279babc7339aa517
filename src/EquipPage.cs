/*
 * Shows one character's equipped items and computed stats, and lets the player open the bag for a
 * slot or long-press an equipped item to see its details. m_iCharId must be set before Start,
 * which loads the body and weapon-background sprites for that id. Start then clears the eight slot
 * buttons and places an item icon on each filled slot from AccData.m_listTeamData[m_iCharId - 1].
 * Finally it recalculates that member's stats, colors the cost line against the maximum and fills
 * the stat texts. Down, Move and Click events share m_bDown, m_goDown and m_fDownTime to time long
 * presses.
 */
using UnityEngine;

/// <summary>
/// 裝備頁類別。
/// </summary>
public class EquipPage:MonoBehaviour
{
	private GameMain m_gameMain;
	private UIMain m_uiMain;
	/// <summary>
	/// One-based id; the team entry used is at index m_iCharId - 1.
	/// </summary>
	public int m_iCharId;
	public GameObject m_goCostText;
	public GameObject m_goCharBody;
	public GameObject m_goWeapBtn;
	public GameObject m_goHeadBtn;
	public GameObject m_goHandBtn;
	public GameObject m_goBodyBtn;
	public GameObject m_goLegBtn;
	public GameObject m_goOrnamentBtn;
	public GameObject m_goActiveBtn;
	public GameObject m_goPassiveBtn;
	public GameObject m_goWeapBGSpr;
	public GameObject m_goAtkText;
	public GameObject m_goDefText;
	public GameObject m_goAtsText;
	public GameObject m_goAdfText;
	public GameObject m_goHpText;
	public GameObject m_goSpdText;
	public GameObject m_goAtkSpdText;
	public GameObject m_goCriText;
	public GameObject m_goCriDmgText;
	public GameObject m_goAgiText;
	public GameObject m_goFireText;
	public GameObject m_goWaterText;
	public GameObject m_goWindText;
	public GameObject m_goEarthText;
	/// <summary>
	/// Long-press tracking: whether a press is being timed, which item icon it started on, and when
	/// it started.
	/// </summary>
	private bool m_bDown;
	private GameObject m_goDown;
	private float m_fDownTime;
	private GameObject m_goItemBtnPrefab;

	void Start()
	{
		// Stat texts start at 0 and are overwritten by showStatusText at the end of Start.
		this.clearStatusText();
		m_goItemBtnPrefab = Resources.Load<GameObject>("Prefabs/UIBag/ItemBtn");
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain>();
		m_goCharBody.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIChar/char_body" + m_iCharId);
		m_goWeapBGSpr.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIChar/weap_checker" + m_iCharId);
		// Removes any item icons already on the slots, so each slot holds at most the one icon
		// added below.
		GeneralManager.getInstance().clearChild(m_goWeapBtn, typeof(BagItemBtn));
		GeneralManager.getInstance().clearChild(m_goHeadBtn, typeof(BagItemBtn));
		GeneralManager.getInstance().clearChild(m_goHandBtn, typeof(BagItemBtn));
		GeneralManager.getInstance().clearChild(m_goBodyBtn, typeof(BagItemBtn));
		GeneralManager.getInstance().clearChild(m_goLegBtn, typeof(BagItemBtn));
		GeneralManager.getInstance().clearChild(m_goOrnamentBtn, typeof(BagItemBtn));
		GeneralManager.getInstance().clearChild(m_goActiveBtn, typeof(BagItemBtn));
		GeneralManager.getInstance().clearChild(m_goPassiveBtn, typeof(BagItemBtn));
		TeamData teamData = AccData.getInstance().m_listTeamData[m_iCharId - 1];
		if (teamData.m_weapData != null) {
			this.setEquipSprite(m_goWeapBtn, teamData.m_weapData);
		}
		if (teamData.m_headData != null) {
			this.setEquipSprite(m_goHeadBtn, teamData.m_headData);
		}
		if (teamData.m_handData != null) {
			this.setEquipSprite(m_goHandBtn, teamData.m_handData);
		}
		if (teamData.m_bodyData != null) {
			this.setEquipSprite(m_goBodyBtn, teamData.m_bodyData);
		}
		if (teamData.m_legData != null) {
			this.setEquipSprite(m_goLegBtn, teamData.m_legData);
		}	
		if (teamData.m_ornamentData != null) {
			this.setEquipSprite(m_goOrnamentBtn, teamData.m_ornamentData);
		}
		if (teamData.m_activeData != null) {
			this.setEquipSprite(m_goActiveBtn, teamData.m_activeData);
		}
		if (teamData.m_passiveData != null) {
			this.setEquipSprite(m_goPassiveBtn, teamData.m_passiveData);
		}
		// Recomputed here so the cost and stats match the slots just drawn.
		teamData.calcStatus();
		// A cost above the maximum turns the text red, otherwise it is black; a cost of 45 against
		// a maximum of 40 shows 45/40 in red.
		if (teamData.m_iCost > AccData.getInstance().m_iMaxCost) {
			m_goCostText.GetComponent<TextMesh>().color = new Color(1f, 0f, 0f, 1f);
		} else {
			m_goCostText.GetComponent<TextMesh>().color = new Color(0f, 0f, 0f, 1f);
		}
		m_goCostText.GetComponent<TextMesh>().text = "負重:" + teamData.m_iCost + "/" + AccData.getInstance().m_iMaxCost;
		this.showStatusText(teamData);
		// Down, Move and Click events all reach doTouchCallback.
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Down).addCallback(this.doTouchCallback);
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Move).addCallback(this.doTouchCallback);
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(this.doTouchCallback);
	}

	// Update is called once per frame
	void Update()
	{
	}

	/// <summary>
	/// 清除狀態文字。
	/// </summary>
	protected void clearStatusText()
	{
		// Resets all fourteen stat texts to 0.
		m_goAtkText.GetComponent<TextMesh>().text = "0";
		m_goDefText.GetComponent<TextMesh>().text = "0";
		m_goAtsText.GetComponent<TextMesh>().text = "0";
		m_goAdfText.GetComponent<TextMesh>().text = "0";
		m_goHpText.GetComponent<TextMesh>().text = "0";
		m_goSpdText.GetComponent<TextMesh>().text = "0";
		m_goAtkSpdText.GetComponent<TextMesh>().text = "0";
		m_goCriText.GetComponent<TextMesh>().text = "0";
		m_goCriDmgText.GetComponent<TextMesh>().text = "0";
		m_goAgiText.GetComponent<TextMesh>().text = "0";
		m_goFireText.GetComponent<TextMesh>().text = "0";
		m_goWaterText.GetComponent<TextMesh>().text = "0";
		m_goWindText.GetComponent<TextMesh>().text = "0";
		m_goEarthText.GetComponent<TextMesh>().text = "0";
	}

	/// <summary>
	/// 顯示狀態文字。
	/// </summary>
	/// <param name="teamData">Team data.</param>
	protected void showStatusText(TeamData teamData)
	{
		// Writes each stat with default float formatting, in the same order as clearStatusText.
		m_goAtkText.GetComponent<TextMesh>().text = teamData.m_fAtk.ToString();
		m_goDefText.GetComponent<TextMesh>().text = teamData.m_fDef.ToString();
		m_goAtsText.GetComponent<TextMesh>().text = teamData.m_fAts.ToString();
		m_goAdfText.GetComponent<TextMesh>().text = teamData.m_fAdf.ToString();
		m_goHpText.GetComponent<TextMesh>().text = teamData.m_fHp.ToString();
		m_goSpdText.GetComponent<TextMesh>().text = teamData.m_fSpd.ToString();
		m_goAtkSpdText.GetComponent<TextMesh>().text = teamData.m_fAtkSpd.ToString();
		m_goCriText.GetComponent<TextMesh>().text = teamData.m_fCri.ToString();
		m_goCriDmgText.GetComponent<TextMesh>().text = teamData.m_fCriDmg.ToString();
		m_goAgiText.GetComponent<TextMesh>().text = teamData.m_fAgi.ToString();
		m_goFireText.GetComponent<TextMesh>().text = teamData.m_fFireEle.ToString();
		m_goWaterText.GetComponent<TextMesh>().text = teamData.m_fWaterEle.ToString();
		m_goWindText.GetComponent<TextMesh>().text = teamData.m_fWindEle.ToString();
		m_goEarthText.GetComponent<TextMesh>().text = teamData.m_fEarthEle.ToString();
	}

	/// <summary>
	/// 設定裝備圖示。
	/// </summary>
	/// <param name="goEquipBtn">GameObject equipBtn.</param>
	/// <param name="bagItemData">BagItemData.</param>
	protected void setEquipSprite(GameObject goEquipBtn, BagItemData bagItemData)
	{
		// The icon comes from the bag item button prefab. Its cost, level, star, BP and new
		// markers are hidden, and it is scaled to 0.55 at z -1 in front of the slot.
		GameObject goItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		ItemManager.getInstance().setItemSpr(goItemBtn, bagItemData);
		goItemBtn.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
		goItemBtn.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
		goItemBtn.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
		goItemBtn.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
		goItemBtn.GetComponent<BagItemBtn>().m_goNew.SetActive(false);
		// Parenting comes before the position and scale are set, so both are relative to the slot
		// button.
		goItemBtn.transform.parent = goEquipBtn.transform;
		goItemBtn.transform.localPosition = new Vector3(0, 0, -1f);
		goItemBtn.transform.localScale = new Vector3(0.55f, 0.55f, 0.55f);
	}

	/// <summary>
	/// 觸擊事件處理。
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="evt">Evt.</param>
	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if (evt.Type == TouchEvent.EventType.Click) {
			// Any click ends long-press timing, so a tap never also opens the detail menu.
			m_bDown = false;
			// A slot click stores the slot being edited in AccData.m_equipState and opens the bag
			// page; CharPage.doPageIn checks that state on re-entry.
			if (evt.Target == m_goWeapBtn) {
				AccData.getInstance().m_equipState = AccData.EquipState.Weap;
				m_uiMain.changePage(UIMain.UIPage.Bag);
			} else if (evt.Target == m_goHeadBtn) {
				AccData.getInstance().m_equipState = AccData.EquipState.Head;
				m_uiMain.changePage(UIMain.UIPage.Bag);
			} else if (evt.Target == m_goHandBtn) {
				AccData.getInstance().m_equipState = AccData.EquipState.Hand;
				m_uiMain.changePage(UIMain.UIPage.Bag);
			} else if (evt.Target == m_goBodyBtn) {
				AccData.getInstance().m_equipState = AccData.EquipState.Body;
				m_uiMain.changePage(UIMain.UIPage.Bag);
			} else if (evt.Target == m_goLegBtn) {
				AccData.getInstance().m_equipState = AccData.EquipState.Leg;
				m_uiMain.changePage(UIMain.UIPage.Bag);
			} else if (evt.Target == m_goOrnamentBtn) {
				AccData.getInstance().m_equipState = AccData.EquipState.Ornament;
				m_uiMain.changePage(UIMain.UIPage.Bag);
			} else if (evt.Target == m_goActiveBtn) {
				AccData.getInstance().m_equipState = AccData.EquipState.Active;
				m_uiMain.changePage(UIMain.UIPage.Bag);
			} else if (evt.Target == m_goPassiveBtn) {
				AccData.getInstance().m_equipState = AccData.EquipState.Passive;
				m_uiMain.changePage(UIMain.UIPage.Bag);
			}
		} else if ((evt.Type == TouchEvent.EventType.Down) || (evt.Type == TouchEvent.EventType.Move)) {
			BagItemBtn bagItemBtn = evt.Target.GetComponentInChildren<BagItemBtn>();
			// Long presses are ignored while m_bTeach is set, and on slots without an item icon.
			if (AccData.getInstance().m_bTeach || (bagItemBtn == null)) {
				return;
			}
			// The first Down or Move event starts timing on that icon.
			if (!m_bDown) {
				m_goDown = bagItemBtn.gameObject;
				m_fDownTime = Time.time;
				m_bDown = true;
			} else {
				// A later event on the same icon opens the detail menu once at least 1 second has
				// passed, for example a Move 1.2 s after the Down; an event on a different icon
				// cancels the press.
				if (m_goDown == bagItemBtn.gameObject) {
					float fTime = Time.time - m_fDownTime;
					if (fTime >= 1) {
						m_gameMain.showDetailMenuUI(bagItemBtn.m_itemData);
						m_bDown = false;
					}
				} else {
					m_bDown = false;
				}
			}
		}
	}
}
