using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 背包頁類別。
/// The bag list under UIMain, from Bag.getBagData. Opened by another page, it picks items: for a
/// character's slot (AccData.m_equipState, from EquipPage), for an upgrade (m_upgradeState;
/// m_mSelectState for several materials, from UpgradePage) or for an exchange (m_exchangeState,
/// from ExchangePage). A long press shows the item's detail.
/// </summary>
public class BagPage : MonoBehaviour
{
	public GameObject m_goView;
	public GameObject m_goContain;
	public GameObject m_goNumText;
	private GameMain m_gameMain;
	private UIMain m_uiMain;
	private GameObject m_goBagBtnPrefab;
	private List<BagItemData> m_listBagItemData = new List<BagItemData>();
	private bool m_bDown;
	private GameObject m_goDown;
	private float m_fDownTime;

	void Start()
	{
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain>();
		m_goBagBtnPrefab = Resources.Load<GameObject>("Prefabs/UIBag/BagBtn");
		getBagData();
		m_goView.AddComponent<ScrollEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doScrollTouchCallback);
		m_goView.AddComponent<ScrollEventListener>().setEventType(TouchEvent.EventType.Down).addCallback(doScrollTouchCallback);
		m_goView.AddComponent<ScrollEventListener>().setEventType(TouchEvent.EventType.Move).addCallback(doScrollTouchCallback);
	}

	/// <summary>
	/// 頁進入前呼叫。
	/// The loading page stays until the bag data arrives.
	/// </summary>
	public bool doPageIn(bool bMain)
	{
		return true;
	}

	/// <summary>
	/// A pick is for one visit of the bag: whatever way the page is left, the modes end.
	/// </summary>
	void OnDestroy()
	{
		AccData.getInstance().m_equipState = AccData.EquipState.None;
		AccData.getInstance().m_upgradeState = AccData.UpgradeState.None;
		AccData.getInstance().m_exchangeState = AccData.ExchangeState.None;
		AccData.getInstance().m_mSelectState = AccData.MSelectState.None;
	}

	/// <summary>
	/// 取得背包資料。
	/// </summary>
	protected void getBagData()
	{
		JSONObject jData = new JSONObject();
		jData.Add("acc_id", AccData.getInstance().m_iAccId);
		jData.Add("token", AccData.getInstance().m_strToken);
		JSGateway.getInstance().addRequest("Bag.getBagData", jData, delegate(JSONObject jResult) {
			if (jResult.optBoolean("is_bag")) {
				AccData.getInstance().m_iBagItemNum = jResult.optInt("bag_item_num");
				AccData.getInstance().m_iBagSize = jResult.optInt("bag_size");
				JSONArray jArrItem = jResult.optJSONArray("item");
				int i = 0;
				int l = jArrItem.Count;
				for (i = 0; i < l; i++) {
					m_listBagItemData.Add(getBagItemData(jArrItem.optJSONObject(i)));
				}
				showItem();
				m_uiMain.doPageInEnd();
			}
		});
	}

	/// <summary>
	/// 取得背包物品資料。
	/// m_bEquip: worn in the team; m_bSelect: already picked for this upgrade or exchange.
	/// </summary>
	protected BagItemData getBagItemData(JSONObject jItem)
	{
		BagItemData bagItemData = new BagItemData();
		bagItemData.m_iAccId = jItem.optInt("acc_id");
		bagItemData.m_iBagId = jItem.optInt("bag_id");
		bagItemData.m_iShuffleNum = jItem.optInt("shuffle_num");
		bagItemData.m_itemData = ItemManager.getInstance().getItemDataByJson(jItem.optJSONObject("item"));
		bagItemData.m_bEquip = isEquip(bagItemData.m_iBagId);
		AccData accData = AccData.getInstance();
		if (accData.m_upgradeState != AccData.UpgradeState.None) {
			bagItemData.m_bSelect = isMain(bagItemData) || hasBagId(accData.m_listUpgradeData, bagItemData.m_iBagId);
		} else if (accData.m_exchangeState != AccData.ExchangeState.None) {
			bagItemData.m_bSelect = hasBagId(accData.m_listExchangeData, bagItemData.m_iBagId);
		}
		return bagItemData;
	}

	protected bool isEquip(int iBagId)
	{
		int i = 0;
		TeamData teamData = null;
		int l = AccData.getInstance().m_listTeamData.Count;
		for (i = 0; i < l; i++) {
			teamData = AccData.getInstance().m_listTeamData[i];
			BagItemData[] arrEquipData = new BagItemData[8] { teamData.m_weapData, teamData.m_headData, teamData.m_handData, teamData.m_bodyData, teamData.m_legData, teamData.m_ornamentData, teamData.m_activeData, teamData.m_passiveData };
			foreach (BagItemData equipData in arrEquipData) {
				if (equipData != null && equipData.m_iBagId == iBagId) {
					return true;
				}
			}
		}
		return false;
	}

	protected bool isMain(BagItemData bagItemData)
	{
		return AccData.getInstance().m_upgradeMainData != null && AccData.getInstance().m_upgradeMainData.m_iBagId == bagItemData.m_iBagId;
	}

	protected bool hasBagId(List<BagItemData> listBagItemData, int iBagId)
	{
		return listBagItemData.Exists(delegate(BagItemData bagItemData) { return bagItemData.m_iBagId == iBagId; });
	}

	/// <summary>
	/// 是否列出。
	/// A slot lists the unworn items of its kind; an upgrade's main item is anything but a
	/// material (Res); its materials and an exchange's items are unworn, never the main item.
	/// </summary>
	protected bool isShow(BagItemData bagItemData)
	{
		AccData accData = AccData.getInstance();
		ItemData itemData = bagItemData.m_itemData;
		if (accData.m_equipState == AccData.EquipState.Active || accData.m_equipState == AccData.EquipState.Passive) {
			SkillData.SkillType skillType = (accData.m_equipState == AccData.EquipState.Active) ? SkillData.SkillType.Active : SkillData.SkillType.Passive;
			return !bagItemData.m_bEquip && itemData.m_itemType == ItemData.ItemType.Skill && ((SkillData)itemData).m_skillType == skillType;
		} else if (accData.m_equipState != AccData.EquipState.None) {
			// Weap to Ornament have the same numbers in both enums.
			return !bagItemData.m_bEquip && (int)itemData.m_itemType == (int)accData.m_equipState;
		} else if (accData.m_upgradeState == AccData.UpgradeState.UpgradeMain) {
			return itemData.m_itemType != ItemData.ItemType.Res;
		} else if (accData.m_upgradeState != AccData.UpgradeState.None) {
			return !bagItemData.m_bEquip && !isMain(bagItemData);
		} else if (accData.m_exchangeState != AccData.ExchangeState.None) {
			return !bagItemData.m_bEquip;
		}
		return true;
	}

	/// <summary>
	/// 顯示物品。
	/// Four a row from the view's top edge; worn and picked items are dimmed.
	/// </summary>
	protected void showItem()
	{
		int iIdx = 0;
		int i = 0;
		BagItemData bagItemData = null;
		GameObject goItemBtn = null;
		int l = m_listBagItemData.Count;
		for (i = 0; i < l; i++) {
			bagItemData = m_listBagItemData[i];
			if (!isShow(bagItemData)) {
				continue;
			}
			goItemBtn = (GameObject)Instantiate(m_goBagBtnPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
			ItemManager.getInstance().setItemSpr(goItemBtn, bagItemData);
			goItemBtn.GetComponent<BagItemBtn>().m_goLvText.SetActive(true);
			goItemBtn.GetComponent<BagItemBtn>().m_goStar.SetActive(true);
			goItemBtn.transform.parent = m_goContain.transform;
			goItemBtn.transform.localPosition = new Vector3(-300 + (iIdx % 4) * 150, -(iIdx / 4) * 150, 0f);
			goItemBtn.transform.localScale = new Vector3(0.55f, 0.55f, 0.55f);
			setDim(goItemBtn, bagItemData);
			iIdx++;
		}
		m_goNumText.GetComponent<TextMesh>().text = AccData.getInstance().m_iBagItemNum + "/" + AccData.getInstance().m_iBagSize;
	}

	protected void setDim(GameObject goItemBtn, BagItemData bagItemData)
	{
		float fColor = (bagItemData.m_bEquip || bagItemData.m_bSelect) ? 0.5f : 1f;
		GeneralManager.getInstance().setColor(goItemBtn, fColor, fColor, fColor, 1f);
	}

	/// <summary>
	/// 觸擊事件處理。
	/// A tap picks the item in the page's mode; holding an item 1 s shows its detail.
	/// </summary>
	protected void doScrollTouchCallback(GameObject sender, TouchEvent evt)
	{
		BagItemBtn bagItemBtn = evt.Target.GetComponentInChildren<BagItemBtn>();
		if (bagItemBtn == null) {
			return;
		}
		if (evt.Type == TouchEvent.EventType.Click) {
			m_bDown = false;
			selectItem(bagItemBtn);
		} else if (AccData.getInstance().m_bTeach) {
			return;
		} else if (!m_bDown) {
			m_goDown = bagItemBtn.gameObject;
			m_fDownTime = Time.time;
			m_bDown = true;
		} else if (m_goDown == bagItemBtn.gameObject) {
			if (Time.time - m_fDownTime >= 1) {
				m_gameMain.showDetailUI(bagItemBtn.m_itemData);
				m_bDown = false;
			}
		} else {
			// Sliding onto another item cancels the press.
			m_bDown = false;
		}
	}

	/// <summary>
	/// 選擇物品。
	/// One pick goes back to the page that asked; several (m_mSelectState) toggle here until the
	/// player goes back.
	/// </summary>
	protected void selectItem(BagItemBtn bagItemBtn)
	{
		AccData accData = AccData.getInstance();
		BagItemData bagItemData = bagItemBtn.m_itemData;
		if (accData.m_equipState != AccData.EquipState.None) {
			equipItem(bagItemData);
		} else if (accData.m_mSelectState == AccData.MSelectState.MSelect) {
			if (accData.m_upgradeState != AccData.UpgradeState.None) {
				toggleSelect(accData.m_listUpgradeData, 5, bagItemBtn);
			} else if (accData.m_exchangeState != AccData.ExchangeState.None) {
				toggleSelect(accData.m_listExchangeData, 3, bagItemBtn);
			}
			return;
		} else if (bagItemData.m_bSelect) {
			return;
		} else if (accData.m_upgradeState == AccData.UpgradeState.UpgradeMain) {
			accData.m_upgradeMainData = bagItemData;
		} else if (accData.m_upgradeState != AccData.UpgradeState.None) {
			// Upgrade1..5 are slots 0..4.
			setSelect(accData.m_listUpgradeData, (int)accData.m_upgradeState - 1, bagItemData);
		} else if (accData.m_exchangeState != AccData.ExchangeState.None) {
			setSelect(accData.m_listExchangeData, (int)accData.m_exchangeState - 1, bagItemData);
		} else {
			return;
		}
		m_uiMain.changeLastPage();
	}

	/// <summary>
	/// 裝備物品。
	/// Into the slot of the character shown; the team is saved when the team pages are left.
	/// </summary>
	protected void equipItem(BagItemData bagItemData)
	{
		TeamData teamData = AccData.getInstance().m_listTeamData[AccData.getInstance().m_iCharId - 1];
		AccData.EquipState equipState = AccData.getInstance().m_equipState;
		if (equipState == AccData.EquipState.Weap) {
			teamData.m_weapData = bagItemData;
		} else if (equipState == AccData.EquipState.Head) {
			teamData.m_headData = bagItemData;
		} else if (equipState == AccData.EquipState.Hand) {
			teamData.m_handData = bagItemData;
		} else if (equipState == AccData.EquipState.Body) {
			teamData.m_bodyData = bagItemData;
		} else if (equipState == AccData.EquipState.Leg) {
			teamData.m_legData = bagItemData;
		} else if (equipState == AccData.EquipState.Ornament) {
			teamData.m_ornamentData = bagItemData;
		} else if (equipState == AccData.EquipState.Active) {
			teamData.m_activeData = bagItemData;
		} else if (equipState == AccData.EquipState.Passive) {
			teamData.m_passiveData = bagItemData;
		}
		teamData.calcStatus();
		AccData.getInstance().m_bTeamChange = true;
	}

	/// <summary>
	/// A slot past the picked ones adds the item at the end.
	/// </summary>
	protected void setSelect(List<BagItemData> listBagItemData, int iSlot, BagItemData bagItemData)
	{
		if (iSlot < listBagItemData.Count) {
			listBagItemData[iSlot] = bagItemData;
		} else {
			listBagItemData.Add(bagItemData);
		}
	}

	protected void toggleSelect(List<BagItemData> listBagItemData, int iMax, BagItemBtn bagItemBtn)
	{
		BagItemData bagItemData = bagItemBtn.m_itemData;
		if (bagItemData.m_bSelect) {
			listBagItemData.RemoveAll(delegate(BagItemData selectData) { return selectData.m_iBagId == bagItemData.m_iBagId; });
		} else if (listBagItemData.Count < iMax) {
			listBagItemData.Add(bagItemData);
		} else {
			return;
		}
		bagItemData.m_bSelect = !bagItemData.m_bSelect;
		setDim(bagItemBtn.gameObject, bagItemData);
	}
}
