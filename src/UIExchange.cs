/*
 * Plays the exchange result animation: the used items fly off and shrink, a hammer strikes, then
 * the new item drops in with its stars and a success label. ExchangePage sets m_listResData and
 * m_jItem right after creating this object, and Start reads them. Each step starts the next from a
 * TweenNode end callback: doShowRes, then the doHammerDown and doHammerUp swing loop, then
 * doShowItem, showNextItem, and finally the star and success effects. m_drawState goes from Hammer
 * to Item to End. A click during Hammer skips straight to the item; any later click opens the
 * item's details and destroys the scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIExchange : MonoBehaviour
{
	/// <summary>
	/// Hammer while the swings play, Item once the result starts to show, End when it has landed;
	/// the default is Hammer.
	/// </summary>
	public enum DrawState : int
	{
		Hammer = 0,
		Item,
		End
	}

	public GameObject m_goContainer;
	public GameObject m_goBG1;
	public GameObject m_goBG2;
	public GameObject m_goHammer;
	public GameObject m_goHitEffect;
	public GameObject m_goItemBtn;
	public GameObject m_goResBtn1;
	public GameObject m_goResBtn2;
	public GameObject m_goResBtn3;
	public GameObject m_goStar;
	public GameObject m_goStar1;
	public GameObject m_goStar2;
	public GameObject m_goStar3;
	public GameObject m_goStar4;
	public GameObject m_goStar5;
	public GameObject m_goSuccessText1;
	public GameObject m_goSuccessText2;
	public List<BagItemData> m_listResData;
	public JSONObject m_jItem;
	/// <summary>
	/// Counts finished upswings; the loop in doHammerUp stops at 3.
	/// </summary>
	int m_iHitNum;
	GameObject m_goItemBtnPrefab;
	GameMain m_gameMain;

	public DrawState m_drawState;

	void Start()
	{
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		m_goItemBtnPrefab = Resources.Load<GameObject>("Prefabs/UIBag/ItemBtn");

		// Four buttons are made from the same prefab: the result at the top and three item slots
		// below it.
		GameObject goBagItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		goBagItemBtn.GetComponent<Transform>().parent = m_goContainer.GetComponent<Transform>();
		goBagItemBtn.GetComponent<Transform>().localPosition = new Vector3(188f, 456f, -11f);
		goBagItemBtn.GetComponent<Transform>().localScale = new Vector3(1f, 1f, 1f);
		m_goItemBtn = goBagItemBtn;

		goBagItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		goBagItemBtn.GetComponent<Transform>().parent = m_goContainer.GetComponent<Transform>();
		goBagItemBtn.GetComponent<Transform>().localPosition = new Vector3(216f, -44f, -1f);
		goBagItemBtn.GetComponent<Transform>().localScale = new Vector3(0.8f, 0.8f, 0.8f);
		m_goResBtn1 = goBagItemBtn;

		goBagItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		goBagItemBtn.GetComponent<Transform>().parent = m_goContainer.GetComponent<Transform>();
		goBagItemBtn.GetComponent<Transform>().localPosition = new Vector3(30f, -339f, -1f);
		goBagItemBtn.GetComponent<Transform>().localScale = new Vector3(0.8f, 0.8f, 0.8f);
		m_goResBtn2 = goBagItemBtn;

		goBagItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		goBagItemBtn.GetComponent<Transform>().parent = m_goContainer.GetComponent<Transform>();
		goBagItemBtn.GetComponent<Transform>().localPosition = new Vector3(409f, -339f, -1f);
		goBagItemBtn.GetComponent<Transform>().localScale = new Vector3(0.8f, 0.8f, 0.8f);
		m_goResBtn3 = goBagItemBtn;

		// The second background is parked off-screen and fully transparent until doShowItem moves
		// it to z -10 and fades it in.
		m_goBG2.GetComponent<Transform>().localPosition = new Vector3(5000f, 5000f, 5000f);
		GeneralManager.getInstance().setColor(m_goBG2, 1f, 1f, 1f, 0f);
		resetItemEffect();
		// The hammer starts raised at -30 degrees, the angle the swing tweens start from and
		// return to.
		m_goHammer.GetComponent<Transform>().Rotate(Vector3.forward, -30f);
		GeneralManager.getInstance().setColor(m_goHitEffect, 1f, 1f, 1f, 0f);
		// The slots are parked off-screen; doShowRes moves back only the slots that have an item.
		m_goResBtn1.GetComponent<Transform>().localPosition = new Vector3(5000f, 5000f, 5000f);
		m_goResBtn2.GetComponent<Transform>().localPosition = new Vector3(5000f, 5000f, 5000f);
		m_goResBtn3.GetComponent<Transform>().localPosition = new Vector3(5000f, 5000f, 5000f);
		doShowRes();

		TouchEventListener evtListener = this.gameObject.AddComponent<TouchEventListener>();
		evtListener.setEventType(TouchEvent.EventType.Click);
		evtListener.addCallback(doTouchCallback);
	}

	protected void resetItemEffect()
	{
		m_goItemBtn.GetComponent<Transform>().localPosition = new Vector3(188f, 456f, -11f);
		GeneralManager.getInstance().setColor(m_goStar1, 1f, 1f, 1f, 0f);
		GeneralManager.getInstance().setColor(m_goStar2, 1f, 1f, 1f, 0f);
		GeneralManager.getInstance().setColor(m_goStar3, 1f, 1f, 1f, 0f);
		GeneralManager.getInstance().setColor(m_goStar4, 1f, 1f, 1f, 0f);
		GeneralManager.getInstance().setColor(m_goStar5, 1f, 1f, 1f ,0f);
		GeneralManager.getInstance().setColor(m_goSuccessText1, 1f, 1f, 1f, 0f);
		GeneralManager.getInstance().setColor(m_goSuccessText2, 1f, 1f, 1f, 0f);
	}

	protected void doShowRes()
	{
		BagItemData bagItemData = null;

		// Each slot is placed and filled only when the list has an entry for it, with its level,
		// BP, cost and star markers hidden.
		if(m_listResData.Count >= 1)
		{
			m_goResBtn1.GetComponent<Transform>().localPosition = new Vector3(216f, -44f, -1f);
			bagItemData = m_listResData[0];
			ItemManager.getInstance().setItemSpr(m_goResBtn1, bagItemData);
			m_goResBtn1.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
			m_goResBtn1.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
			m_goResBtn1.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
			m_goResBtn1.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
		}

		if(m_listResData.Count >= 2)
		{
			m_goResBtn2.GetComponent<Transform>().localPosition = new Vector3(30f, -339f, -1f);
			bagItemData = m_listResData[1];
			ItemManager.getInstance().setItemSpr(m_goResBtn2, bagItemData);
			m_goResBtn2.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
			m_goResBtn2.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
			m_goResBtn2.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
			m_goResBtn2.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
		}

		if(m_listResData.Count >= 3)
		{
			m_goResBtn3.GetComponent<Transform>().localPosition = new Vector3(409f, -339f, -1f);
			bagItemData = m_listResData[2];
			ItemManager.getInstance().setItemSpr(m_goResBtn3, bagItemData);
			m_goResBtn3.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
			m_goResBtn3.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
			m_goResBtn3.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
			m_goResBtn3.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
		}

		// Each slot moves to (316, -824) and shrinks to zero in 0.5 s, starting 0.2 s after the
		// one before; only the third one's end callback starts the hammer, about 0.9 s in.
		m_goResBtn1.AddComponent<TweenNode>()
			.addParams("posX", 216f, 316f)
			.addParams("posY", -44f, -824f)
			.addParams("scaleX", 0.8f, 0f)
			.addParams("scaleY", 0.8f, 0f)
			.setDuration(0.5f);
		m_goResBtn2.AddComponent<TweenNode>()
			.setDelay(0.2f)
			.addParams("posX", 30f, 316f)
			.addParams("posY", -339f, -824f)
			.addParams("scaleX", 0.8f, 0f)
			.addParams("scaleY", 0.8f, 0f)
			.setDuration(0.5f);
		m_goResBtn3.AddComponent<TweenNode>()
			.setDelay(0.4f)
			.addParams("posX", 409f, 316f)
			.addParams("posY", -339f, -824f)
			.addParams("scaleX", 0.8f, 0f)
			.addParams("scaleY", 0.8f, 0f)
			.setDuration(0.5f)
			.addEndCallback(delegate(GameObject gameObject)
				{
					doHammerDown();
				});
	}

	protected void doHammerDown()
	{
		// The downswing takes 0.25 s; on impact the flash plays and the upswing starts.
		m_goHammer.AddComponent<TweenNode>()
			.addParams("rotateZ", -30f, 0f)
			.setDuration(0.25f)
			.addEndCallback(delegate(GameObject gameObject)
				{
					doHitEffect();
					doHammerUp();
				});
	}

	protected void doHammerUp()
	{
		m_goHammer.AddComponent<TweenNode>()
			.addParams("rotateZ", 0f, -30f)
			.setDuration(0.25f)
			.addEndCallback(delegate(GameObject gameObject)
				{
					// e.g. the first upswing ends with m_iHitNum 1 and swings again; the second
					// reaches 2, moves to Item, shows the item and still swings a third time
					// because 2 < 3; the third reaches 3 and stops. If a click has already set
					// Item, doShowItem is not run twice.
					m_iHitNum++;
					if(m_iHitNum >= 2 && m_drawState == DrawState.Hammer)
					{
						m_drawState = DrawState.Item;
						doShowItem();
					}
					if(m_iHitNum < 3)
					{
						doHammerDown();
					}
				});
		
	}

	protected void doHitEffect()
	{
		// The flash is made visible, then the tween fades it in while it grows to 1.7 by 1.5 over
		// 0.2 s, and it is hidden again when the tween ends.
		GeneralManager.getInstance().setColor(m_goHitEffect, 1f, 1f, 1f, 1f);
		m_goHitEffect.AddComponent<TweenNode>()
			.addParams("alpha", 0f, 1f)
			.addParams("scaleX", 1f, 1.7f)
			.addParams("scaleY", 1f, 1.5f)
			.setDuration(0.2f)
			.addEndCallback(delegate(GameObject gameObject)
				{
					GeneralManager.getInstance().setColor(m_goHitEffect, 1f, 1f, 1f, 0f);
				});
	}

	protected void doShowItem()
	{
		GeneralManager.getInstance().clearComponent(this.gameObject, typeof(TweenNode));
		// Brings the second background in front at z -10 and fades it in over 0.2 s before the
		// item is shown.
		m_goBG2.GetComponent<Transform>().localPosition = new Vector3(0f, 0f, -10f);
		m_goBG2.AddComponent<TweenNode>()
			.addParams("alpha", 0f, 1f)
			.setDuration(0.2f)
			.addEndCallback(delegate(GameObject gameObject)
				{
					showNextItem();
				});
	}

	protected void showNextItem()
	{
		// Hides the stars and success texts again and resets the result button to its start
		// position before the new item is drawn.
		resetItemEffect();
		JSONObject jBagData = m_jItem;
		// Rebuilds the item from the bag_id, acc_id and item fields of the server reply.
		BagItemData bagItemData = new BagItemData();
		bagItemData.m_iBagId = jBagData.optInt("bag_id");
		bagItemData.m_iAccId = jBagData.optInt("acc_id");
		bagItemData.m_itemData = ItemManager.getInstance().getItemDataByJson(jBagData.optJSONObject("item"));

		ItemManager.getInstance().setItemSpr(m_goItemBtn, bagItemData);
		m_goItemBtn.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
		m_goItemBtn.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
		m_goItemBtn.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
		m_goItemBtn.GetComponent<BagItemBtn>().m_goStar.SetActive(false);

		m_goItemBtn.GetComponent<Transform>().localPosition = new Vector3(188f, 456f, -11f);
		// The result drops from y 456 to -308 in 0.2 s; once it lands, the star and success
		// effects play and the state becomes End.
		m_goItemBtn.AddComponent<TweenNode>()
			.addParams("posY", 456f, -308f)
			.setDuration(0.2f)
			.addEndCallback(delegate(GameObject gameObject)
				{
					doStarEffect(bagItemData.m_itemData.m_iStar);
					doSuccessEffect(bagItemData.m_itemData.m_iColor);
					m_drawState = DrawState.End;
				});
	}

	protected void doStarEffect(int iStar)
	{
		// The star row shifts with the star count: even counts put it at x 370, odd counts at x
		// 320.
		if(iStar % 2 == 0)
		{
			m_goStar.GetComponent<Transform>().localPosition = new Vector3(370f, -140f, -11f);
		}
		else
		{
			m_goStar.GetComponent<Transform>().localPosition = new Vector3(320f, -140f, -11f);
		}

		// One star fades in per level up to five; e.g. iStar 3 animates stars 1 to 3, values above
		// 5 still show five, and 0 or less shows none.
		if(iStar >= 1)
		{
			m_goStar1.AddComponent<TweenNode>()
				.addParams("scaleX", 1.5f, 1f)
				.addParams("scaleY", 1.5f, 1f)
				.addParams("alpha", 0f, 1f)
				.setDuration(0.2f);
		}
		if(iStar >= 2)
		{
			m_goStar2.AddComponent<TweenNode>()
				.addParams("scaleX", 1.5f, 1f)
				.addParams("scaleY", 1.5f, 1f)
				.addParams("alpha", 0f, 1f)
				.setDuration(0.2f);
		}
		if(iStar >= 3)
		{
			m_goStar3.AddComponent<TweenNode>()
				.addParams("scaleX", 1.5f, 1f)
				.addParams("scaleY", 1.5f, 1f)
				.addParams("alpha", 0f, 1f)
				.setDuration(0.2f);
		}
		if(iStar >= 4)
		{
			m_goStar4.AddComponent<TweenNode>()
				.addParams("scaleX", 1.5f, 1f)
				.addParams("scaleY", 1.5f, 1f)
				.addParams("alpha", 0f, 1f)
				.setDuration(0.2f);
		}
		if(iStar >= 5)
		{
			m_goStar5.AddComponent<TweenNode>()
				.addParams("scaleX", 1.5f, 1f)
				.addParams("scaleY", 1.5f, 1f)
				.addParams("alpha", 0f, 1f)
				.setDuration(0.2f);
		}
	}

	protected void doSuccessEffect(int iColor)
	{
		// Colour values up to 3 use the first success text; higher values use the second.
		if(iColor <= 3)
		{
			m_goSuccessText1.AddComponent<TweenNode>()
				.addParams("scaleX", 1.5f, 1f)
				.addParams("scaleY", 1.5f, 1f)
				.addParams("alpha", 0f, 1f)
				.setDuration(0.2f);
		}
		else
		{
			m_goSuccessText2.AddComponent<TweenNode>()
				.addParams("scaleX", 1.5f, 1f)
				.addParams("scaleY", 1.5f, 1f)
				.addParams("alpha", 0f, 1f)
				.setDuration(0.2f);
		}
	}

	/// <summary>
	/// Clicks on this scene object are handled here. During Hammer a click skips to the item; in
	/// Item or End it rebuilds the item, opens its details and destroys this scene, even if the
	/// drop has not finished.
	/// </summary>
	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if(m_drawState == DrawState.Hammer)
		{
			m_drawState = DrawState.Item;
			doShowItem();
		}
		else
		{
			BagItemData bagItemData = new BagItemData();
			bagItemData.m_iBagId = m_jItem.optInt("bag_id");
			bagItemData.m_iAccId = m_jItem.optInt("acc_id");
			bagItemData.m_itemData = ItemManager.getInstance().getItemDataByJson(m_jItem.optJSONObject("item"));
			m_gameMain.showDetailUI(bagItemData);
			Destroy(this.gameObject);
		}
	}
}
