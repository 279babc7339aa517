/*
 * Builds the shop menu: on start it stacks four or five buttons in a column, depending on the
 * account's MyCard flag, slides them in with staggered tweens, and may show tutorial step 6.
 * Clicks on the page go to doTouchCallback, which either switches the UI page or opens a dialog
 * for bag space, naming or serial codes. Update keeps the naming price labels in step with whether
 * the account already has a name.
 */
using UnityEngine;

/// <summary>
/// 商店頁面
/// </summary>
public class ShopPage : MonoBehaviour
{
	#region 宣告區
	//==================== 宣告區 =======================
	
	public GameObject m_goPurchaseBtn; //購買鈕
	public GameObject m_goBagBtn; //背包鈕
	public GameObject m_goMyCardBtn; //我的卡片鈕
	public GameObject m_goNameBtn; //命名鈕
	public GameObject m_goSerialBtn; //序號兌換鈕
	public GameObject m_goNameCost; //命名價格標示
	public GameObject m_goNameCostO; //命名價格標示背景

	private GameMain m_gameMain; //遊戲主程式
	private UIMain m_uiMain; //介面主程式

	#endregion
	
	#region 生命週期
	//==================== 生命週期 =======================
	
	// Use this for initialization
	void Start()
	{
		// doTouchCallback depends on these references, so it needs Start to have run before the
		// first click.
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain>();

		//調整位置或刪除邏輯
		if (AccData.getInstance().m_bMyCard)
		{
			// With MyCard the column runs from y 618 down to y 223 with MyCard on top. The other
			// four rows get the same y in both branches, so only the top slot differs.
			m_goMyCardBtn.GetComponent<Transform>().localPosition = new Vector3(700, 618, -2);
			m_goPurchaseBtn.GetComponent<Transform>().localPosition = new Vector3(700, 518, -2);
			m_goBagBtn.GetComponent<Transform>().localPosition = new Vector3(700, 421, -2);
			m_goNameBtn.GetComponent<Transform>().localPosition = new Vector3(700, 324, -2);
			m_goSerialBtn.GetComponent<Transform>().localPosition = new Vector3(700, 223, -2);
		}
		else
		{
			// Without MyCard that button is hidden and doPageIn gives it no tween, so the slot at
			// y 618 stays empty.
			m_goMyCardBtn.SetActive(false);
			m_goPurchaseBtn.GetComponent<Transform>().localPosition = new Vector3(700, 518, -2);
			m_goBagBtn.GetComponent<Transform>().localPosition = new Vector3(700, 421, -2);
			m_goNameBtn.GetComponent<Transform>().localPosition = new Vector3(700, 324, -2);
			m_goSerialBtn.GetComponent<Transform>().localPosition = new Vector3(700, 223, -2);
		}
		
		//教學引導
		if (AccData.getInstance().m_bClearTeach && !m_gameMain.hasTeach(6))
		{
			// Step 6 appears only after the main tutorial is cleared, and only if it has not been
			// shown yet.
			m_gameMain.showTeach(6);
		}

		//點擊穿透
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);

		//進場動畫
		doPageIn();
	}

	/// <summary>
	/// Each button slides its x from 700 to 290 over 0.2 s, and each row waits 0.1 s longer than
	/// the one above. With MyCard the serial button starts at 0.4 s and ends at 0.6 s. Without
	/// MyCard it starts at 0.3 s.
	/// </summary>
	protected void doPageIn()
	{
		if (AccData.getInstance().m_bMyCard)
		{
			m_goMyCardBtn.AddComponent<TweenNode>().addParams("posX", 700, 290)
				.setDuration(0.2f).setTransition(TweenEquations.easeOutSine);
				
			m_goPurchaseBtn.AddComponent<TweenNode>().setDelay(0.1f).addParams("posX", 700, 290)
				.setDuration(0.2f).setTransition(TweenEquations.easeOutSine);

			m_goBagBtn.AddComponent<TweenNode>().setDelay(0.2f).addParams("posX", 700, 290)
				.setDuration(0.2f).setTransition(TweenEquations.easeOutSine);

			m_goNameBtn.AddComponent<TweenNode>().setDelay(0.3f).addParams("posX", 700, 290)
				.setDuration(0.2f).setTransition(TweenEquations.easeOutSine);

			m_goSerialBtn.AddComponent<TweenNode>().setDelay(0.4f).addParams("posX", 700, 290)
				.setDuration(0.2f).setTransition(TweenEquations.easeOutSine);
		}
		else
		{
			m_goPurchaseBtn.AddComponent<TweenNode>().addParams("posX", 700, 290)
				.setDuration(0.2f).setTransition(TweenEquations.easeOutSine);

			m_goBagBtn.AddComponent<TweenNode>().setDelay(0.1f).addParams("posX", 700, 290)
				.setDuration(0.2f).setTransition(TweenEquations.easeOutSine);

			m_goNameBtn.AddComponent<TweenNode>().setDelay(0.2f).addParams("posX", 700, 290)
				.setDuration(0.2f).setTransition(TweenEquations.easeOutSine);

			m_goSerialBtn.AddComponent<TweenNode>().setDelay(0.3f).addParams("posX", 700, 290)
				.setDuration(0.2f).setTransition(TweenEquations.easeOutSine);
		}
	}

	// Update is called once per frame
	void Update()
	{
		//是否有命名
		m_goNameCost.SetActive(AccData.getInstance().m_bName);
		// This is polled every frame rather than set on change, so the price appears as soon as
		// the account gains a name elsewhere.
		m_goNameCostO.SetActive(AccData.getInstance().m_bName);
	}
	
	#endregion
	
	#region 觸控邏輯
	//==================== 觸控統一邏輯 =======================
	
	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if (evt.Target == m_goPurchaseBtn)
		{
			m_uiMain.changePage(UIMain.UIPage.Purchase);
		}
		else if (evt.Target == m_goMyCardBtn)
		{
			m_uiMain.changePage(UIMain.UIPage.MyCard);
		}
		else if (evt.Target == m_goBagBtn)
		{
			m_gameMain.showConfirmUI("使用[P]3擴充背包5格，\n是否使用?"
			, (gameObject, bConfirm) =>
			{
				if (bConfirm)
				{
					m_gameMain.buyBagSize();
				}
			});
		}
		else if (evt.Target == m_goNameBtn)
		{
			//靈石是否足夠
			if (AccData.getInstance().m_bName && AccData.getInstance().m_iPoint < 3)
			{
				// Naming is blocked only for an account that already has a name and fewer than 3
				// points. An unnamed account always reaches the naming dialog, even with 0 points.
				m_gameMain.showFailUI("所持靈石不足！");
			}
			else
			{
				m_gameMain.showSetNameUI(null);
			}
		}
		else if (evt.Target == m_goSerialBtn)
		{
			m_gameMain.showSerialUI();
		}
	}
	
	#endregion
}
