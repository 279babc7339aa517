/*
 * Lets the player buy a batch of item draws from the server with either money or points, then
 * shows the items that come back. Start loads the result prefab, finds GameMain on the stage and
 * listens for clicks on the scroll view. Each click is mapped to a currency level and a count and
 * passed to getGotchaReward. That method checks the count, the bag space and the balance before
 * sending the request through JSGateway. On success it writes the new balances back to AccData,
 * opens a UIDraw scene with the items and refreshes the maximum-count labels.
 */
using UnityEngine;
using IFacebook;

public class DrawEquipPage : MonoBehaviour
{
	public GameObject m_go1NDrawBtn;
	public GameObject m_go10NDrawBtn;
	public GameObject m_go50NDrawBtn;
	public GameObject m_go100NDrawBtn;
	public GameObject m_go100NDrawText;
	public GameObject m_go1PDrawBtn;
	public GameObject m_go10PDrawBtn;
	public GameObject m_go50PDrawBtn;
	public GameObject m_go100PDrawBtn;
	public GameObject m_go100PDrawText;
	public GameObject m_goView;
	GameMain m_gameMain;
	GameObject m_goUIDrawPrefab;
	/// <summary>
	/// Count used by the last money and points buttons, from 0 to 100, recomputed by updateDrawText
	/// after every successful draw.
	/// </summary>
	int m_iMaxNDrawNum;
	int m_iMaxPDrawNum;

	void Start ()
	{
		m_goUIDrawPrefab = Resources.Load<GameObject>("Prefabs/UIDraw/UIDraw");

		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();

		// Clicks are caught once on the scroll view and matched by target in
		// doScrollTouchCallback, so the buttons need no listeners of their own.
		ScrollEventListener evtListener = m_goView.AddComponent<ScrollEventListener>();
		evtListener.setEventType(TouchEvent.EventType.Click);
		evtListener.addCallback(doScrollTouchCallback);

		updateDrawText();
	}

	void Update ()
	{
		
	}

	protected void updateDrawText()
	{
		// Uses the same price of 1000 money per draw that getGotchaReward checks; e.g. 23500 money
		// gives 23, and anything from 100000 up gives 100.
		m_iMaxNDrawNum = Mathf.FloorToInt(AccData.getInstance().m_iMoney/ 1000f);
		m_iMaxNDrawNum = Mathf.Min(100, m_iMaxNDrawNum);
		// Points cost 10 per draw; e.g. 347 points gives 34.
		m_iMaxPDrawNum = Mathf.FloorToInt(AccData.getInstance().m_iPoint / 10f);
		m_iMaxPDrawNum = Mathf.Min(100, m_iMaxPDrawNum);

		GeneralManager.getInstance().setChildText(m_go100NDrawText, m_iMaxNDrawNum.ToString());
		GeneralManager.getInstance().setChildText(m_go100PDrawText, m_iMaxPDrawNum.ToString());
	}

	protected void doScrollTouchCallback(GameObject sender, TouchEvent evt)
	{
		if(evt.Target == m_go1NDrawBtn)
		{
			getGotchaReward(1, 2, 1);
		}
		else if(evt.Target == m_go10NDrawBtn)
		{
			getGotchaReward(1, 2, 10);
		}
		else if(evt.Target == m_go50NDrawBtn)
		{
			getGotchaReward(1, 2, 50);
		}
		else if(evt.Target == m_go100NDrawBtn)
		{
			// Asks for whatever updateDrawText last worked out, which can be below 100 or 0; a
			// count of 0 is turned away by getGotchaReward.
			getGotchaReward(1, 2, m_iMaxNDrawNum);
		}
		else if(evt.Target == m_go1PDrawBtn)
		{
			getGotchaReward(2, 2, 1);
		}
		else if(evt.Target == m_go10PDrawBtn)
		{
			getGotchaReward(2, 2, 10);
		}
		else if(evt.Target == m_go50PDrawBtn)
		{
			getGotchaReward(2, 2, 50);
		}
		else if(evt.Target == m_go100PDrawBtn)
		{
			getGotchaReward(2, 2, m_iMaxPDrawNum);
		}
	}

	/// <summary>
	/// iLv picks the balance that is checked: 1 for money, 2 for points; iType and iNum are sent to
	/// the server unchanged.
	/// </summary>
	protected void getGotchaReward(int iLv, int iType, int iNum)
	{
		if(iNum <= 0)
		{
			return;
		}

		// Turns the player away only when the item count is already over the bag size; accepting
		// the dialog calls buyBagSize, but the draw is not retried.
		if(AccData.getInstance().m_iBagItemNum > AccData.getInstance().m_iBagSize)
		{
			m_gameMain.showConfirmUI("背包空間不足，\n使用[P]3可擴充背包5格，\n是否使用?", delegate(GameObject gameObject, bool bConfirm)
				{
					if(bConfirm)
					{
						m_gameMain.buyBagSize();
					}
				}
			);
			return;
		}

		if(iLv == 1)
		{
			// e.g. 10 draws need at least 10000 money.
			if(AccData.getInstance().m_iMoney < 1000 * iNum)
			{
				m_gameMain.showFailUI("鍛造失敗，金錢不足！");
				return;
			}
		}
		else if(iLv == 2)
		{
			if(AccData.getInstance().m_iPoint < 10 * iNum)
			{
				m_gameMain.showFailUI("鍛造失敗，靈石不足！");
				return;
			}
		}

		m_gameMain.showJSLoadingUI("GotCha.getGotChaReward");
		JSONObject jPacket = new JSONObject();
		jPacket.Add("acc_id", AccData.getInstance().m_iAccId);
		jPacket.Add("token", AccData.getInstance().m_strToken);
		jPacket.Add("lv", iLv);
		jPacket.Add("type", iType);
		jPacket.Add("num", iNum);

		// Acts only when is_gotcha is true; the money, points and bag count from the reply replace
		// the local values.
		JSGateway.getInstance().addRequest("GotCha.getGotChaReward", jPacket, delegate(JSONObject jResult)
			{
				if(jResult.optBoolean("is_gotcha"))
				{
					JSONArray jArrItem = jResult.optJSONArray("item");
					AccData.getInstance().m_iMoney = jResult.optInt("money");
					AccData.getInstance().m_iPoint = jResult.optInt("point");
					AccData.getInstance().m_iBagItemNum = jResult.optInt("bag_item_num");
					GameObject goUIDraw = (GameObject)Instantiate(m_goUIDrawPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
					goUIDraw.GetComponent<UIDraw>().m_jArrItem = jArrItem;
					m_gameMain.addUIScene(goUIDraw);

					updateDrawText();

					// While the tutorial flag is set, a successful draw stores is_teach in
					// PlayerPrefs and reports it to the server.
					if(AccData.getInstance().m_bTeach)
					{
						PlayerPrefs.SetInt("is_teach", 1);
						PlayerPrefs.Save();
						clearTeach();
					}
				}
			}
		);
	}

	protected void clearTeach()
	{
		JSONObject jPacket = new JSONObject();
		jPacket.Add("acc_id", AccData.getInstance().m_iAccId);
		jPacket.Add("token", AccData.getInstance().m_strToken);
		// Sent with no callback, so the reply is ignored.
		JSGateway.getInstance().addRequest("Login.clearTeach", jPacket, null);
	}
}
