/*
 * Combines up to three bag items into one new item made by the server. The chosen items are kept
 * in AccData.m_listExchangeData, which this page shares with the bag page. Each slot button sets
 * m_exchangeState, and the select button sets m_mSelectState, before switching to the Bag page;
 * when this page starts again, Start draws the chosen items into the slots. exchangeItem sends
 * their bag ids. On success it opens a UIExchange scene with the result and the used items, raises
 * the exchange count and clears the slots. Down and Move touches on an item open its details after
 * a one-second press.
 */
using UnityEngine;
using IFacebook;
using System.Collections.Generic;

public class ExchangePage : MonoBehaviour
{
	private GameMain m_gameMain;
	private UIMain m_uiMain;
	public GameObject m_goResBtn1;
	public GameObject m_goResBtn2;
	public GameObject m_goResBtn3;
	public GameObject m_goExchangeBtn;
	public GameObject m_goSelectBtn;
	private GameObject m_goItemBtnPrefab;
	private GameObject m_goUIExchangePrefab;
	public GameObject m_goCost;
	public GameObject m_goCostText;
	/// <summary>
	/// Long-press state: m_bDown marks a press in progress, m_goDown is the pressed item button and
	/// m_fDownTime is when the press began.
	/// </summary>
	bool m_bDown;
	GameObject m_goDown;
	float m_fDownTime;

	void Start ()
	{
		// Clears the upgrade and equip modes in AccData, leaving the exchange state that this page
		// sets as the only mode it changes.
		AccData.getInstance().m_upgradeState = AccData.UpgradeState.None;
		AccData.getInstance().m_equipState = AccData.EquipState.None;

		m_goUIExchangePrefab = Resources.Load<GameObject>("Prefabs/UIExchange/UIExchange");
		m_goItemBtnPrefab = Resources.Load<GameObject>("Prefabs/UIBag/ItemBtn");
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain>();

		List<GameObject> listBtnObj = new List<GameObject>();
		listBtnObj.Add (m_goResBtn1);
		listBtnObj.Add (m_goResBtn2);
		listBtnObj.Add (m_goResBtn3);
		int i = 0;
		GameObject goResBtn = null;
		BagItemData bagItemData = null;
		List<BagItemData> listResData = AccData.getInstance().m_listExchangeData;
		int num = listResData.Count;
		// Slot i shows list entry i; the list is read into these three buttons in order.
		for(i = 0; i < num; i++)
		{
			bagItemData = listResData[i];
			goResBtn = listBtnObj[i];
			setResSprite(goResBtn, bagItemData);
		}
		// The exchange button appears only when three or more items are chosen; clearRes hides it
		// again.
		if(num >= 3)
		{
			m_goExchangeBtn.SetActive(true);
		}
		else
		{
			m_goExchangeBtn.SetActive(false);
		}

		updateExchangeText();

		// Tutorial step 5 is shown once, after the first tutorial has been cleared and only if
		// hasTeach reports that step unseen.
		if(AccData.getInstance().m_bClearTeach)
		{
			if(m_gameMain.hasTeach(5) == false)
			{
				m_gameMain.showTeach(5);
			}
		}

		// Three listeners on the page object, for Click, Down and Move, all call doTouchCallback,
		// which branches on evt.Type.
		TouchEventListener evtListener = this.gameObject.AddComponent<TouchEventListener> ();
		evtListener.setEventType (TouchEvent.EventType.Click);
		evtListener.addCallback (doTouchCallback);

		evtListener = this.gameObject.AddComponent<TouchEventListener> ();
		evtListener.setEventType (TouchEvent.EventType.Down);
		evtListener.addCallback (doTouchCallback);

		evtListener = this.gameObject.AddComponent<TouchEventListener> ();
		evtListener.setEventType (TouchEvent.EventType.Move);
		evtListener.addCallback (doTouchCallback);
	}

	/// <summary>
	/// Leaving with bMain true drops the selection and the exchange mode; leaving any other way
	/// keeps them for the bag page. The method always returns false.
	/// </summary>
	public bool doPageOut(bool bMain)
	{
		if(bMain)
		{
			AccData.getInstance().m_exchangeState = AccData.ExchangeState.None;
			AccData.getInstance().m_listExchangeData = new List<BagItemData>();
		}

		return false;
	}

	/// <summary>
	/// Places a copy of the item icon at 0.55 scale inside the slot, at z -1, with the level, BP,
	/// cost, star and new markers hidden.
	/// </summary>
	protected void setResSprite(GameObject goResBtn, BagItemData bagItemData)
	{
		GameObject goBagItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		ItemManager.getInstance().setItemSpr(goBagItemBtn, bagItemData);
		goBagItemBtn.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
		goBagItemBtn.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
		goBagItemBtn.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
		goBagItemBtn.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
		goBagItemBtn.GetComponent<BagItemBtn>().m_goNew.SetActive(false);
		goBagItemBtn.GetComponent<Transform>().parent = goResBtn.GetComponent<Transform>();
		goBagItemBtn.GetComponent<Transform>().localPosition = new Vector3(0f, 0f, -1f);
		goBagItemBtn.GetComponent<Transform>().localScale = new Vector3(0.55f, 0.55f, 0.55f);
	}

	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if(evt.Type == TouchEvent.EventType.Click)
		{
			// A click ends any press being tracked for the long-press detail view.
			m_bDown = false;
			if(evt.Target == m_goResBtn1)
			{
				AccData.getInstance().m_exchangeState = AccData.ExchangeState.Exchange1;
				AccData.getInstance().m_mSelectState = AccData.MSelectState.None;
				m_uiMain.changePage(UIMain.UIPage.Bag);
			}
			else if(evt.Target == m_goResBtn2)
			{
				AccData.getInstance().m_exchangeState = AccData.ExchangeState.Exchange2;
				AccData.getInstance().m_mSelectState = AccData.MSelectState.None;
				m_uiMain.changePage(UIMain.UIPage.Bag);
			}
			else if(evt.Target == m_goResBtn3)
			{
				AccData.getInstance().m_exchangeState = AccData.ExchangeState.Exchange3;
				AccData.getInstance().m_mSelectState = AccData.MSelectState.None;
				m_uiMain.changePage(UIMain.UIPage.Bag);
			}
			else if(evt.Target == m_goExchangeBtn)
			{
				exchangeItem();
			}
			else if(evt.Target == m_goSelectBtn)
			{
				// Unlike the slot buttons, the select button turns on multi-select mode for the
				// bag page.
				AccData.getInstance().m_exchangeState = AccData.ExchangeState.Exchange;
				AccData.getInstance().m_mSelectState = AccData.MSelectState.MSelect;
				m_uiMain.changePage(UIMain.UIPage.Bag);
			}
		}
		else if(evt.Type == TouchEvent.EventType.Down || evt.Type == TouchEvent.EventType.Move)
		{
			// Presses count only on an object that has a BagItemBtn under the target, and are
			// ignored while the tutorial runs.
			BagItemBtn bagItemBtn = evt.Target.GetComponentInChildren<BagItemBtn>();
			if(AccData.getInstance().m_bTeach || bagItemBtn == null)
			{
				return;
			}

			// e.g. Down on item A at t=2.0 records A; a Move on A at 2.6 does nothing; one at 3.1
			// is a second or more later, so details open and the press ends. Moving onto another
			// item cancels, and the next event starts a new press.
			if(m_bDown == false)
			{
				m_goDown = bagItemBtn.gameObject;
				m_fDownTime = Time.time;
				m_bDown = true;
			}
			else if(m_goDown == bagItemBtn.gameObject)
			{
				float fTime = Time.time - m_fDownTime;
				if(fTime >= 1.0f)
				{
					m_gameMain.showDetailUI(bagItemBtn.m_itemData);
					m_bDown = false;
				}
			}
			else
			{
				m_bDown = false;
			}
		}
	}

	/// <summary>
	/// Empties the shared selection and removes the slot icons. A new list is assigned rather than
	/// the old one being cleared, so the list already passed to UIExchange keeps its items.
	/// </summary>
	protected void clearRes()
	{
		AccData.getInstance().m_listExchangeData = new List<BagItemData>();
		GeneralManager.getInstance().clearChild(m_goResBtn1, typeof(BagItemBtn));
		GeneralManager.getInstance().clearChild(m_goResBtn2, typeof(BagItemBtn));
		GeneralManager.getInstance().clearChild(m_goResBtn3, typeof(BagItemBtn));
		m_goExchangeBtn.SetActive(false);
	}

	protected void updateExchangeText()
	{
		// The label shows a cost that grows with exchanges made, capped at 5; e.g. m_iExchangeNum
		// 7 shows 5, and 0 shows the free-first-use text.
		int iCostNum = AccData.getInstance().m_iExchangeNum;
		iCostNum = Mathf.Min(iCostNum, 5);
		if(iCostNum > 0)
		{
			m_goCostText.GetComponent<TextMesh>().text = "使用靈石 " + iCostNum.ToString();
		}
		else
		{
			m_goCostText.GetComponent<TextMesh>().text = "每日首次免費";
		}
	}

	protected void exchangeItem()
	{
		// The callback keeps this reference so it can still pass these items to UIExchange after
		// clearRes replaces the AccData list.
		List<BagItemData> listResData = AccData.getInstance().m_listExchangeData;
		JSONArray jArrBagId = new JSONArray();
		int i = 0;
		int num = listResData.Count;
		BagItemData bagItemData = null;
		for(i = 0; i < num; i++)
		{
			bagItemData = listResData[i];
			jArrBagId.Add(bagItemData.m_iBagId);
		}
			
		m_gameMain.showJSLoadingUI("Exchange.exchangeItem");
		JSONObject jPacket = new JSONObject();
		jPacket.Add("acc_id", AccData.getInstance().m_iAccId);
		jPacket.Add("token", AccData.getInstance().m_strToken);
		jPacket.Add("bag_id", jArrBagId);

		// Acts only when is_exchange is true; points and bag count come from the reply, and money
		// is left alone.
		JSGateway.getInstance().addRequest("Exchange.exchangeItem", jPacket, delegate(JSONObject jResult)
			{
				if(jResult.optBoolean("is_exchange"))
				{
					JSONObject jItemData = jResult.optJSONObject("item");
					AccData.getInstance().m_iPoint = jResult.optInt("point");
					AccData.getInstance().m_iBagItemNum = jResult.optInt("bag_item_num");
					GameObject goUIExchange = (GameObject)Instantiate(m_goUIExchangePrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
					goUIExchange.GetComponent<UIExchange>().m_jItem = jItemData;
					goUIExchange.GetComponent<UIExchange>().m_listResData = listResData;
					m_gameMain.addUIScene(goUIExchange);

					// Raised locally so the next label shows the higher cost without asking the
					// server.
					AccData.getInstance().m_iExchangeNum++;

					updateExchangeText();

					clearRes();
				}
			}
		);
	}
}
