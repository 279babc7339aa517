/*
 * Shows the battle-win result panel. On start it shows the money line and places each dropped item
 * into a reward slot. It then adds a point reward to the clear and complete slots according to the
 * account's rule and battle clear flags, and adds m_iMoney to the account balance. After that, one
 * touch handler closes the panel through the enter button, showing the next-character UI first
 * when one is set. The same handler turns a one-second press on a reward item into a detail popup.
 */
using UnityEngine;

public class UIWin2 : MonoBehaviour
{
    /// <summary>
    /// This value, the drop money, m_jArrItem and m_iNextChar are read in Start, so the creator
    /// must assign them before the panel's first frame.
    /// </summary>
    public int m_iMoney;
	public int m_iDropMoney;
    public JSONArray m_jArrItem;
	/// <summary>
	/// Nonzero means the next-character UI is shown before the battle ends.
	/// </summary>
	public int m_iNextChar;
    private GameMain m_gameMain;
    public GameObject m_goWinText;
	public GameObject m_goMoneyText;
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
    private GameObject m_goItemBtnPrefab;
	private GameObject m_goGetIconPrefab;
	public GameObject m_goEnterBtn;
	/// <summary>
	/// Press tracking for the long-press detail: whether a press is active, which item button it
	/// started on, and when it started.
	/// </summary>
	private bool m_bDown;
	private GameObject m_goDown;
	private float m_fDownTime;

    private void Start()
    {
        m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
        m_goItemBtnPrefab = Resources.Load<GameObject>("Prefabs/UIBag/ItemBtn");
		m_goGetIconPrefab = Resources.Load<GameObject>("Prefabs/UIDaily/GetIcon");
        // E.g. m_iMoney 500 and m_iDropMoney 120 display as "500(+120)".
        m_goMoneyText.GetComponent<TextMesh>().text = m_iMoney.ToString() + "(+"+ m_iDropMoney +")";
        // Item i goes into slot i, so m_jArrItem must hold at most eight entries.
        GameObject[] arrRewardBtn = new GameObject[] {m_goRewardBtn1, m_goRewardBtn2, m_goRewardBtn3, m_goRewardBtn4,
		 m_goRewardBtn5, m_goRewardBtn6, m_goRewardBtn7, m_goRewardBtn8};
        int i = 0;
        JSONObject jItem = null;
        BagItemData bagItemData = null;
        GameObject goItemBtn = null;
        int iLen = m_jArrItem.Count;
        GameObject goRewardBtn = null;
        for (i = 0; i < iLen; i++)
        {
            jItem = m_jArrItem.optJSONObject(i);
            goRewardBtn = arrRewardBtn[i];
            bagItemData = new BagItemData();
            bagItemData.m_iAccId = jItem.optInt("acc_id");
            bagItemData.m_iBagId = jItem.optInt("bag_id");
            bagItemData.m_itemData = ItemManager.getInstance().getItemDataByJson(jItem.optJSONObject("item"));
            goItemBtn = getItemBtn(bagItemData);
            goItemBtn.GetComponent<Transform>().parent = goRewardBtn.GetComponent<Transform>();
            goItemBtn.GetComponent<Transform>().localPosition = new Vector3(0f, 0f, 0f);
			// Shrinks the full-size item button to fit the reward slot.
			goItemBtn.GetComponent<Transform>().localScale = new Vector3(0.36f, 0.36f, 1);
        }
		//劇情題目獎勵
		JSONObject jPoint = new JSONObject();
		// One POINT item worth 1 is built here and reused for both the clear and the complete
		// reward.
		jPoint.Add("type", "POINT");
		jPoint.Add("num", 1);
		bagItemData = new BagItemData();
		bagItemData.m_itemData = ItemManager.getInstance().getItemDataByJson(jPoint);
		GameObject goGetIcon = null;
		bool bRuleClear = AccData.getInstance().m_bRuleClear1;
		bool bBattleClear = AccData.getInstance().m_bBattleClear1;
        // A rule clear takes precedence and gets a static collected icon at scale 2, a battle-only
        // clear gets one shrinking from 4 to 2 over 1.5 seconds, and with neither flag the slot
        // stays empty.
        if (bRuleClear) {
			goItemBtn = getItemBtn(bagItemData);
			goItemBtn.GetComponent<Transform>().parent = m_goClearRewardBtn.GetComponent<Transform>();
			goItemBtn.GetComponent<Transform>().localPosition = new Vector3(0f, 0f, 0f);
			goItemBtn.GetComponent<Transform>().localScale = new Vector3(0.36f, 0.36f, 1);
			//獎勵領取Icon
			goGetIcon = (GameObject)Instantiate(m_goGetIconPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
			goGetIcon.GetComponent<Transform>().parent = goItemBtn.GetComponent<Transform>();
			goGetIcon.GetComponent<Transform>().localPosition = new Vector3(236f, -251f, 0f);
			goGetIcon.GetComponent<Transform>().localScale = new Vector3(2f, 2f, 1f);
		} else if (bBattleClear) {
			goItemBtn = getItemBtn(bagItemData);
			goItemBtn.GetComponent<Transform>().parent = m_goClearRewardBtn.GetComponent<Transform>();
			goItemBtn.GetComponent<Transform>().localPosition = new Vector3(0f, 0f, 0f);
			goItemBtn.GetComponent<Transform>().localScale = new Vector3(0.36f, 0.36f, 1);
			//獎勵領取Icon
			goGetIcon = (GameObject)Instantiate(m_goGetIconPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
			goGetIcon.GetComponent<Transform>().parent = goItemBtn.GetComponent<Transform>();
			goGetIcon.GetComponent<Transform>().localPosition = new Vector3(236f, -251f, 0f);
			goGetIcon.GetComponent<Transform>().localScale = new Vector3(4f, 4f, 1f);
			goGetIcon.AddComponent<TweenNode>().addParams("scaleX", 4f, 2f).addParams("scaleY", 4f, 2f).setDuration(1.5f);
		}
		//劇情完成獎勵
		bool bRuleComplete = (AccData.getInstance().m_bRuleClear1 && AccData.getInstance().m_bRuleClear2 && AccData.getInstance().m_bRuleClear3);
		bool bBattleComplete = ((AccData.getInstance().m_bRuleClear1 || AccData.getInstance().m_bBattleClear1) && (AccData.getInstance().m_bRuleClear2 || AccData.getInstance().m_bBattleClear2)
					&& (AccData.getInstance().m_bRuleClear3 || AccData.getInstance().m_bBattleClear3));
		if (bRuleComplete) {
			goItemBtn = getItemBtn(bagItemData);
			goItemBtn.GetComponent<Transform>().parent = m_goCompleteRewardBtn.GetComponent<Transform>();
			goItemBtn.GetComponent<Transform>().localPosition = new Vector3(0f, 0f, 0f);
			goItemBtn.GetComponent<Transform>().localScale = new Vector3(0.36f, 0.36f, 1);
			//獎勵領取Icon
			goGetIcon = (GameObject)Instantiate(m_goGetIconPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
			goGetIcon.GetComponent<Transform>().parent = goItemBtn.GetComponent<Transform>();
			goGetIcon.GetComponent<Transform>().localPosition = new Vector3(236f, -251f, 0f);
			goGetIcon.GetComponent<Transform>().localScale = new Vector3(2f, 2f, 1f);
		} else if (bBattleComplete) {
			goItemBtn = getItemBtn(bagItemData);
			goItemBtn.GetComponent<Transform>().parent = m_goCompleteRewardBtn.GetComponent<Transform>();
			goItemBtn.GetComponent<Transform>().localPosition = new Vector3(0f, 0f, 0f);
			goItemBtn.GetComponent<Transform>().localScale = new Vector3(0.36f, 0.36f, 1);
			//獎勵領取Icon
			goGetIcon = (GameObject)Instantiate(m_goGetIconPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
			goGetIcon.GetComponent<Transform>().parent = goItemBtn.GetComponent<Transform>();
			goGetIcon.GetComponent<Transform>().localPosition = new Vector3(236f, -251f, 0f);
			goGetIcon.GetComponent<Transform>().localScale = new Vector3(4f, 4f, 1f);
			goGetIcon.AddComponent<TweenNode>().addParams("scaleX", 4f, 2f).addParams("scaleY", 4f, 2f).setDuration(1.5f);
		}
		// Adds only m_iMoney to the account, not m_iDropMoney, and does so once when the panel
		// starts.
		AccData.getInstance().m_iMoney = AccData.getInstance().m_iMoney + m_iMoney;

		// All three listeners share one handler, which branches on evt.Type.
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Down).addCallback(doTouchCallback);
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Move).addCallback(doTouchCallback);
    }

    /// <summary>
    /// Creates an item button showing only the item sprite, with cost, level, star and BP texts
    /// hidden; callers parent, place and scale it.
    /// </summary>
    protected GameObject getItemBtn(BagItemData bagItemData)
    {
        GameObject goItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab, new Vector3(0f, 0f, 0f),
               Quaternion.identity);
        ItemManager.getInstance().setItemSpr(goItemBtn, bagItemData);
        goItemBtn.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
        goItemBtn.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
        goItemBtn.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
		goItemBtn.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
        return (goItemBtn);
    }

    private void Update()
    {
        
    }

	protected void doTouchCallback(GameObject sender, TouchEvent evt) {
        if (evt.Type == TouchEvent.EventType.Click) {
			// Any click ends press tracking, so a quick tap never opens the detail popup.
			m_bDown = false;
			if (evt.Target == m_goEnterBtn) {
				if (m_iNextChar != 0) {
					// Ending the battle and destroying the panel are deferred until the
					// next-character UI reports back.
					m_gameMain.showNextCharUI(m_iNextChar, (GameObject gameObject2) => {
						m_gameMain.endBattle();
						Destroy(gameObject);
					});
				} else {
					m_gameMain.endBattle();
					Destroy(gameObject);
				}
			}
		} else if (evt.Type == TouchEvent.EventType.Down || evt.Type == TouchEvent.EventType.Move) {
			BagItemBtn bagItemBtn = evt.Target.GetComponentInChildren<BagItemBtn>();
			// Presses are ignored while m_bTeach is set or when the target holds no item button.
			if (AccData.getInstance().m_bTeach || bagItemBtn == null) {
				return;
			}
			if (!m_bDown) {
				m_goDown = bagItemBtn.gameObject;
				m_fDownTime = Time.time;
				m_bDown = true;
			} else {
				// The popup opens once Down/Move events on the same item span one second, e.g. a
				// press at 10.0 s shows details on a move at 11.05 s but not at 10.6 s; moving
				// onto another item cancels.
				if (m_goDown == bagItemBtn.gameObject) {
					float elapsed = Time.time - m_fDownTime;
					if (elapsed >= 1f) {
						m_gameMain.showDetailUI(bagItemBtn.m_itemData);
						m_bDown = false;
					}
				} else {
					m_bDown = false;
				}
			}
		}
    }
}
