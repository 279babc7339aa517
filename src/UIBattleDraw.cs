/*
 * Runs a five-slot reward-box draw screen. Start loads the item button prefab, asks
 * Draw.getDrawData for the items kept in m_jArrItem, and issues the first Draw.getDrawItem draw.
 * Each successful draw updates money and points and opens the next box in order, swapping it for
 * an item icon once the open animation ends. After the second draw, showAllItem replaces every
 * remaining box with its item at once, so later draws only mark their slot as obtained. The enter
 * button fires the end callback and destroys the screen.
 */
using System.Xml.XPath;
using UnityEngine;

/// <summary>
/// Per-slot component; m_goBoxSpr is set to null once the box is destroyed, which showNextItem uses
/// to skip the open animation.
/// </summary>
public class BattleDrawItem : MonoBehaviour
{
	public GameObject m_goBoxSpr;
	public GameObject m_goItemBtn;
	public GameObject m_goGetBtn;
	public GameObject m_goCost;
	public GameObject m_goGetIcon;
}

public class UIBattleDraw : MonoBehaviour
{
	public GameObject m_goEnterBtn;
	public GameObject m_goItemBtn1;
	public GameObject m_goItemBtn2;
	public GameObject m_goItemBtn3;
	public GameObject m_goItemBtn4;
	public GameObject m_goItemBtn5;
	public GameObject m_goNpcSpr;

	private GameMain m_gameMain;
	
	/// <summary>
	/// Item JSON for the slots, indexed by slot; filled by the Draw.getDrawData response and read
	/// by showNextItem and showAllItem.
	/// </summary>
	private JSONArray m_jArrItem;
	private int m_iItemNum;
	private GameObject m_goItemBtnPrefab;
	
	public delegate void doDrawEndCallback(GameObject gameObject);
	
	private doDrawEndCallback m_callback;

	void Start()
	{
		// Loaded first because getItemSpr instantiates this prefab for every revealed item.
		this.m_goItemBtnPrefab = Resources.Load<GameObject>("Prefabs/UIBag/ItemBtn");

		this.resetGetBtn();

		this.m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		
		this.getDrawData();
		this.getDrawItem();

		if (this.m_gameMain.hasTeach(15) == false)
		{
			this.m_gameMain.showTeach(15);
		}

		this.gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
	}

	protected void resetGetBtn()
	{
		GameObject[] goItems = { this.m_goItemBtn1, this.m_goItemBtn2, this.m_goItemBtn3, this.m_goItemBtn4, this.m_goItemBtn5 };
		int i = 0;
		BattleDrawItem bItem = null;
		GameObject goItem = null;
		int iItemLength = goItems.Length;
		for (i = 0; i < iItemLength; i++)
		{
			goItem = goItems[i];
			bItem = goItem.GetComponent<BattleDrawItem>();
			bItem.m_goGetBtn.SetActive(false);
			bItem.m_goGetIcon.SetActive(false);
		}
	}

	/// <summary>
	/// A slot button draws only when it is the next unclaimed slot (button N+1 needs m_iItemNum N);
	/// the first slot is drawn by Start.
	/// </summary>
	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if (evt.Target == this.m_goItemBtn2)
		{
			if (this.m_iItemNum == 1)
			{
				this.getDrawItem();
			}
		}
		else if (evt.Target == this.m_goItemBtn3)
		{
			if (this.m_iItemNum == 2)
			{
				this.getDrawItem();
			}
		}
		else if (evt.Target == this.m_goItemBtn4)
		{
			if (this.m_iItemNum == 3)
			{
				this.getDrawItem();
			}
		}
		else if (evt.Target == this.m_goItemBtn5)
		{
			if (this.m_iItemNum == 4)
			{
				this.getDrawItem();
			}
		}
		else if (evt.Target == this.m_goEnterBtn)
		{
			if (this.m_callback != null)
			{
				this.m_callback(this.gameObject);
			}
			
			GameObject.Destroy(this.gameObject);
		}
	}

	protected void getDrawData()
	{
		this.m_gameMain.showJSLoadingUI("Draw.getDrawData");

		JSONObject jParams = new JSONObject();
		jParams.Add("acc_id", AccData.getInstance().m_iAccId);
		jParams.Add("token", AccData.getInstance().m_strToken);

		JSGateway.getInstance().addRequest("Draw.getDrawData", jParams, delegate(JSONObject jResult) {
			if (jResult.optBoolean("is_draw") == true)
			{
				// Stored for later; showNextItem indexes it, so this response must be handled
				// before the first draw response.
				this.m_jArrItem = jResult.optJSONArray("item");
			}
		});		
	}

	protected void getDrawItem()
	{
		this.m_gameMain.showJSLoadingUI("Draw.getDrawItem");

		JSONObject jParams = new JSONObject();
		jParams.Add("acc_id", AccData.getInstance().m_iAccId);
		jParams.Add("token", AccData.getInstance().m_strToken);
		
		JSGateway.getInstance().addRequest("Draw.getDrawItem", jParams, delegate(JSONObject jResult) {
			if (jResult.optBoolean("is_draw") == true)
			{
				AccData.getInstance().m_iMoney = jResult.optInt("money");
				AccData.getInstance().m_iPoint = jResult.optInt("point");

				this.showNextItem();

				// m_iItemNum is 2 right after the second successful draw, so the slots at indices
				// 2 to 4 are revealed at that point; later draws never make it 2 again.
				if (this.m_iItemNum == 2)
				{
					this.showAllItem();
				}
			}
		});
	}

	protected void showAllItem()
	{
		GameObject[] goItems = { this.m_goItemBtn1, this.m_goItemBtn2, this.m_goItemBtn3, this.m_goItemBtn4, this.m_goItemBtn5 };
		JSONObject jItem = null;
		int i = 0;
		GameObject goItemBtn = null;
		BattleDrawItem battleDrawItem = null;
		BagItemData bagItemData = null;
		GameObject goItemSpr = null;
		
		// Starts at the first unclaimed slot: with m_iItemNum 2, slots 3, 4 and 5 get their item
		// icons.
		for (i = this.m_iItemNum; i < 5; i++)
		{
			jItem = this.m_jArrItem.optJSONObject(i);

			goItemBtn = goItems[i];
			battleDrawItem = goItemBtn.GetComponent<BattleDrawItem>();

			GameObject.Destroy(battleDrawItem.m_goBoxSpr);
			// Cleared so that showNextItem finds no box for these slots and skips the open
			// animation when they are drawn later.
			battleDrawItem.m_goBoxSpr = null;

			bagItemData = new BagItemData();
			bagItemData.m_itemData = ItemManager.getInstance().getItemDataByJson(jItem);
			goItemSpr = this.getItemSpr(bagItemData);
			goItemSpr.GetComponent<Transform>().parent = goItemBtn.GetComponent<Transform>();
			goItemSpr.GetComponent<Transform>().localPosition = new Vector3(2f, -2f, -1f);
			goItemSpr.GetComponent<Transform>().localScale = new Vector3(0.225f, 0.225f, 1f);
		}
	}

	protected void showNextItem()
	{
		// Item and slot are taken at the index before the increment; e.g. m_iItemNum 1 reveals
		// slot 2 with item 1 and leaves the counter at 2.
		JSONObject jItem = this.m_jArrItem.optJSONObject(this.m_iItemNum);

		GameObject[] goItems = { this.m_goItemBtn1, this.m_goItemBtn2, this.m_goItemBtn3, this.m_goItemBtn4, this.m_goItemBtn5 };
		GameObject goItemBtn = goItems[this.m_iItemNum];
		
		this.m_iItemNum++;

		BattleDrawItem battleDrawItem = goItemBtn.GetComponent<BattleDrawItem>();
		battleDrawItem.m_goGetBtn.SetActive(true);
		battleDrawItem.m_goGetIcon.SetActive(true);

		if (battleDrawItem.m_goBoxSpr != null)
		{
			GameSprite boxSpr = battleDrawItem.m_goBoxSpr.GetComponentInChildren<GameSprite>();
			// The closure captures this call's slot and item, so it places the right icon even if
			// m_iItemNum has moved on by the time the animation ends.
			boxSpr.addEndCallback(delegate(GameObject gameObject) {
				GameObject.Destroy(battleDrawItem.m_goBoxSpr);
				battleDrawItem.m_goBoxSpr = null;

				BagItemData bagItemData = new BagItemData();
				bagItemData.m_itemData = ItemManager.getInstance().getItemDataByJson(jItem);
				GameObject goItemSpr = this.getItemSpr(bagItemData);
				goItemSpr.GetComponent<Transform>().parent = goItemBtn.GetComponent<Transform>();
				goItemSpr.GetComponent<Transform>().localPosition = new Vector3(2f, -2f, -1f);
				goItemSpr.GetComponent<Transform>().localScale = new Vector3(0.225f, 0.225f, 1f);
			});
			// The end callback is attached before the open action starts, so it is in place when
			// that action finishes.
			boxSpr.changeAction("open");
		}
	}

	protected GameObject getItemSpr(BagItemData bagItemData)
	{
		GameObject goItem = (GameObject)GameObject.Instantiate(this.m_goItemBtnPrefab, Vector3.zero, Quaternion.identity);
		
		ItemManager.getInstance().setItemSpr(goItem, bagItemData);
		
		goItem.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
		goItem.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
		goItem.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
		goItem.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
		// The count text is switched on only for stacks above one, e.g. m_iNum 3; for 1 or less it
		// is left as setItemSpr and the prefab leave it.
		if (bagItemData.m_itemData.m_iNum > 1)
		{
			goItem.GetComponent<BagItemBtn>().m_goNumText.SetActive(true);
		}
		
		return goItem;
	}

	public void addEndCallback(doDrawEndCallback callback)
	{
		this.m_callback += callback;
	}
}
