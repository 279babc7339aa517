using UnityEngine;

/// <summary>
/// Win screen after a battle; GameMain.showWinUI fills the fields from Battle.endBattle. Start
/// shows the money, exp, level and the dropped items (up to eight) with the goal point rewards,
/// and credits money, exp and the new caps to AccData once. Enter goes on through the next
/// character (when one was unlocked) and the card draw (not in raids) to GameMain.endBattle().
/// </summary>
public class UIWin : MonoBehaviour
{
	public int m_iMoney;
	public int m_iDropMoney;
	public int m_iExp;
	public int m_iMaxEnergy;
	public int m_iMaxCost;
	public int m_iNextChar;
	public JSONArray m_jArrItem;

	public GameObject m_goMoneyText;
	public GameObject m_goExpText;
	public GameObject m_goLvText;
	public GameObject m_goExpBar;
	public GameObject m_goRewardBtn1;
	public GameObject m_goRewardBtn2;
	public GameObject m_goRewardBtn3;
	public GameObject m_goRewardBtn4;
	public GameObject m_goRewardBtn5;
	public GameObject m_goRewardBtn6;
	public GameObject m_goRewardBtn7;
	public GameObject m_goRewardBtn8;
	public GameObject m_goClearRewardBtn;
	public GameObject m_goCompleteRewardBtn;
	public GameObject m_goEnterBtn;

	private GameMain m_gameMain;
	private GameObject m_goItemBtnPrefab;
	private GameObject m_goGetIconPrefab;
	private bool m_bEnter;
	private bool m_bDown;
	private GameObject m_goDown;
	private float m_fDownTime;

	void Start()
	{
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		m_goItemBtnPrefab = Resources.Load<GameObject>("Prefabs/UIBag/ItemBtn");
		m_goGetIconPrefab = Resources.Load<GameObject>("Prefabs/UIDaily/GetIcon");

		//経験値とレベル
		AccData accData = AccData.getInstance();
		accData.m_iTotalExp += m_iExp;
		accData.m_iExp += m_iExp;
		// Level-ups as the server counts them: the exp needed for the rank is used up, the rank rises.
		while (accData.m_iExp >= accData.getExpNeedByLv(accData.m_iRank))
		{
			accData.m_iExp -= accData.getExpNeedByLv(accData.m_iRank);
			accData.m_iRank++;
		}
		accData.m_iMaxEnergy = m_iMaxEnergy;
		accData.m_iMaxCost = m_iMaxCost;
		accData.m_iMoney += m_iMoney;

		// For example, m_iMoney 120 and m_iDropMoney 30 display "120(+30)".
		m_goMoneyText.GetComponent<TextMesh>().text = m_iMoney.ToString() + "(+" + m_iDropMoney + ")";
		m_goExpText.GetComponent<TextMesh>().text = "+" + m_iExp;
		m_goLvText.GetComponent<TextMesh>().text = "等級 " + accData.m_iRank;
		GeneralManager.getInstance().scaleBar(m_goExpBar, 245.0f, accData.m_iExp, accData.getExpNeedByLv(accData.m_iRank));

		//ドロップアイテム
		GameObject[] arrRewardBtn = new GameObject[] {m_goRewardBtn1, m_goRewardBtn2, m_goRewardBtn3, m_goRewardBtn4,
			m_goRewardBtn5, m_goRewardBtn6, m_goRewardBtn7, m_goRewardBtn8};
		JSONObject jItem = null;
		BagItemData bagItemData = null;
		int iLen = Mathf.Min(m_jArrItem.Count, arrRewardBtn.Length);
		for (int i = 0; i < iLen; i++)
		{
			jItem = m_jArrItem.optJSONObject(i);
			bagItemData = new BagItemData();
			bagItemData.m_iAccId = jItem.optInt("acc_id");
			bagItemData.m_iBagId = jItem.optInt("bag_id");
			bagItemData.m_itemData = ItemManager.getInstance().getItemDataByJson(jItem.optJSONObject("item"));
			setItemBtn(getItemBtn(bagItemData), arrRewardBtn[i]);
		}

		//目標の報酬 (1靈石): クリアと全目標達成
		JSONObject jPoint = new JSONObject();
		jPoint.Add("type", "POINT");
		jPoint.Add("num", 1);
		bagItemData = new BagItemData();
		bagItemData.m_itemData = ItemManager.getInstance().getItemDataByJson(jPoint);
		bool bClear = accData.m_bRuleClear1 || accData.m_bBattleClear1;
		bool bComplete = (accData.m_bRuleClear1 || accData.m_bBattleClear1) && (accData.m_bRuleClear2 || accData.m_bBattleClear2)
			&& (accData.m_bRuleClear3 || accData.m_bBattleClear3);
		// Goals reached before keep a still icon; goals reached in this battle get a shrinking one.
		if (bClear)
		{
			showGoalReward(bagItemData, m_goClearRewardBtn, !accData.m_bRuleClear1);
		}
		if (bComplete)
		{
			showGoalReward(bagItemData, m_goCompleteRewardBtn, !(accData.m_bRuleClear1 && accData.m_bRuleClear2 && accData.m_bRuleClear3));
		}

		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Down).addCallback(doTouchCallback);
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Move).addCallback(doTouchCallback);
	}

	/// <summary>
	/// An item button without cost, level, stars and BP.
	/// </summary>
	protected GameObject getItemBtn(BagItemData bagItemData)
	{
		GameObject goItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		ItemManager.getInstance().setItemSpr(goItemBtn, bagItemData);
		BagItemBtn bagItemBtn = goItemBtn.GetComponent<BagItemBtn>();
		bagItemBtn.m_goCostText.SetActive(false);
		bagItemBtn.m_goLvText.SetActive(false);
		bagItemBtn.m_goStar.SetActive(false);
		bagItemBtn.m_goBPText.SetActive(false);
		return goItemBtn;
	}

	protected void setItemBtn(GameObject goItemBtn, GameObject goRewardBtn)
	{
		goItemBtn.GetComponent<Transform>().parent = goRewardBtn.GetComponent<Transform>();
		goItemBtn.GetComponent<Transform>().localPosition = new Vector3(0f, 0f, 0f);
		goItemBtn.GetComponent<Transform>().localScale = new Vector3(0.36f, 0.36f, 1);
	}

	protected void showGoalReward(BagItemData bagItemData, GameObject goRewardBtn, bool bNew)
	{
		GameObject goItemBtn = getItemBtn(bagItemData);
		setItemBtn(goItemBtn, goRewardBtn);
		//獲得アイコン
		GameObject goGetIcon = (GameObject)Instantiate(m_goGetIconPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		goGetIcon.GetComponent<Transform>().parent = goItemBtn.GetComponent<Transform>();
		goGetIcon.GetComponent<Transform>().localPosition = new Vector3(236f, -251f, 0f);
		goGetIcon.GetComponent<Transform>().localScale = new Vector3(2f, 2f, 1f);
		if (bNew)
		{
			goGetIcon.GetComponent<Transform>().localScale = new Vector3(4f, 4f, 1f);
			goGetIcon.AddComponent<TweenNode>().addParams("scaleX", 4f, 2f).addParams("scaleY", 4f, 2f).setDuration(1.5f);
		}
	}

	/// <summary>
	/// Enter goes on once; a Down or Move held on an item button for 1 s opens its detail.
	/// </summary>
	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if (evt.Type == TouchEvent.EventType.Click)
		{
			m_bDown = false;
			if (evt.Target == m_goEnterBtn && !m_bEnter)
			{
				m_bEnter = true;
				if (m_iNextChar != 0)
				{
					m_gameMain.showNextCharUI(m_iNextChar, (GameObject gameObject2) => {
						showBattleDraw();
					});
				}
				else
				{
					showBattleDraw();
				}
			}
		}
		else if (evt.Type == TouchEvent.EventType.Down || evt.Type == TouchEvent.EventType.Move)
		{
			BagItemBtn bagItemBtn = evt.Target.GetComponentInChildren<BagItemBtn>();
			if (AccData.getInstance().m_bTeach || bagItemBtn == null)
			{
				return;
			}
			if (!m_bDown || m_goDown != bagItemBtn.gameObject)
			{
				m_goDown = bagItemBtn.gameObject;
				m_fDownTime = Time.time;
				m_bDown = true;
			}
			else if (Time.time - m_fDownTime >= 1f)
			{
				m_gameMain.showDetailUI(bagItemBtn.m_itemData);
				m_bDown = false;
			}
		}
	}

	/// <summary>
	/// The card draw follows a stage or event win; raids have none and end at once.
	/// </summary>
	protected void showBattleDraw()
	{
		if (AccData.getInstance().m_strBattleType.Equals("RAID"))
		{
			endWin();
			return;
		}
		m_gameMain.showBattleDrawUI((GameObject gameObject2) => {
			endWin();
		});
	}

	protected void endWin()
	{
		m_gameMain.endBattle();
		Destroy(gameObject);
	}
}
