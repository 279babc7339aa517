/*
 * Weapon draw page. It works like the skill page but sends type 1: eight buttons on the view pick
 * a currency code (1 for money, 2 for points) and a count, and getGotchaReward screens the request
 * locally before calling GotCha.getGotChaReward. A successful reply overwrites the AccData
 * balances, shows the returned items in a new UIDraw scene and recomputes the affordable counts.
 * Start loads the UIDraw prefab and finds GameMain before any click can reach the callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class DrawWeapPage : MonoBehaviour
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

    private GameMain m_gameMain;
    private GameObject m_goUIDrawPrefab;

    private int m_iMaxNDrawNum;
    /// <summary>
    /// Largest point draw count, at 10 points each and never above 100, computed by updateDrawText
    /// and sent by the 100 point button.
    /// </summary>
    private int m_iMaxPDrawNum;

    void Start ()
    {
        m_goUIDrawPrefab = (GameObject)Resources.Load("Prefabs/UIDraw/UIDraw");
        m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();

        m_goView.AddComponent<ScrollEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(new ScrollEventListener.doEventCallback(doScrollTouchCallback));

        updateDrawText();
    }
	
	void Update ()
    {
		
	}

    protected void updateDrawText()
    {
        // The float division then floor gives whole draws. For example, money 9,999 gives 9, and
        // points 1,234 gives 123, which the cap lowers to 100.
        m_iMaxNDrawNum = Mathf.FloorToInt(AccData.getInstance().m_iMoney / 1000f);
        m_iMaxNDrawNum = Mathf.Min(100, m_iMaxNDrawNum);

        m_iMaxPDrawNum = Mathf.FloorToInt(AccData.getInstance().m_iPoint / 10f);
        m_iMaxPDrawNum = Mathf.Min(100, m_iMaxPDrawNum);

        GeneralManager.getInstance().setChildText(m_go100NDrawText, m_iMaxNDrawNum.ToString());
        GeneralManager.getInstance().setChildText(m_go100PDrawText, m_iMaxPDrawNum.ToString());
    }

    protected void doScrollTouchCallback(GameObject sender, TouchEvent evt)
    {
        if (evt.Target == m_go1NDrawBtn)
        {
            getGotchaReward(1, 1, 1);
        }
        else if (evt.Target == m_go10NDrawBtn)
        {
            getGotchaReward(1, 1, 10);
        }
        else if (evt.Target == m_go50NDrawBtn)
        {
            getGotchaReward(1, 1, 50);
        }
        else if (evt.Target == m_go100NDrawBtn)
        {
            // The "100" money button draws as many as the last refresh allowed. A value of 0 is
            // dropped by the first check in getGotchaReward.
            getGotchaReward(1, 1, m_iMaxNDrawNum);
        }
        else if (evt.Target == m_go1PDrawBtn)
        {
            getGotchaReward(2, 1, 1);
        }
        else if (evt.Target == m_go10PDrawBtn)
        {
            getGotchaReward(2, 1, 10);
        }
        else if (evt.Target == m_go50PDrawBtn)
        {
            getGotchaReward(2, 1, 50);
        }
        else if (evt.Target == m_go100PDrawBtn)
        {
            getGotchaReward(2, 1, m_iMaxPDrawNum);
        }
    }

    protected void getGotchaReward(int iLv, int iType, int iNum)
    {
        // Zero or negative counts return before any prompt or request.
        if (iNum <= 0)
        {
            return;
        }

        // When the bag holds more items than its size, the player only gets a confirm prompt that
        // can call buyBagSize, and no draw is sent.
        if (AccData.getInstance().m_iBagItemNum > AccData.getInstance().m_iBagSize)
        {
            m_gameMain.showConfirmUI("背包空間不足，\n使用[P]3可擴充背包5格，\n是否使用?", delegate (GameObject gameObject, bool bConfirm)
            {
                if (bConfirm)
                {
                    m_gameMain.buyBagSize();
                }
            });

            return;
        }

        // Code 1 needs count × 1000 money and code 2 needs count × 10 points; a failure shows a
        // message and stops here.
        if (iLv == 1)
        {
            if (AccData.getInstance().m_iMoney < iNum * 1000)
            {
                m_gameMain.showFailUI("鍛造失敗，金錢不足！");
                return;
            }
        }
        else if (iLv == 2)
        {
            if (AccData.getInstance().m_iPoint < iNum * 10)
            {
                m_gameMain.showFailUI("鍛造失敗，靈石不足！");
                return;
            }
        }

        m_gameMain.showJSLoadingUI("GotCha.getGotChaReward");

        JSONObject jSend = new JSONObject();

        jSend.Add("acc_id", AccData.getInstance().m_iAccId);
        jSend.Add("token", AccData.getInstance().m_strToken);
        jSend.Add("lv", iLv);
        jSend.Add("type", iType);
        jSend.Add("num", iNum);

        // Nothing happens here unless is_gotcha is true. Then the returned item array goes to the
        // UIDraw component before the scene is added, and the server's money, point and bag counts
        // replace the local ones.
        JSGateway.getInstance().addRequest("GotCha.getGotChaReward", jSend, delegate (JSONObject jResult)
        {
            if (jResult.optBoolean("is_gotcha"))
            {
                JSONArray jArrItem = jResult.optJSONArray("item");

                AccData.getInstance().m_iMoney = jResult.optInt("money");
                AccData.getInstance().m_iPoint = jResult.optInt("point");
                AccData.getInstance().m_iBagItemNum = jResult.optInt("bag_item_num");

                GameObject goUIDraw = (GameObject)Instantiate(m_goUIDrawPrefab, new Vector3(0, 0, 0), Quaternion.identity);
                goUIDraw.GetComponent<UIDraw>().m_jArrItem = jArrItem;
                m_gameMain.addUIScene(goUIDraw);

                updateDrawText();

                // The first successful draw during teaching stores is_teach = 1 and sends
                // Login.clearTeach.
                if (AccData.getInstance().m_bTeach)
                {
                    PlayerPrefs.SetInt("is_teach", 1);
                    PlayerPrefs.Save();

                    clearTeach();
                }
            }
        });
    }


    protected void clearTeach ()
    {
        JSONObject jSend = new JSONObject();
        jSend.Add("acc_id", AccData.getInstance().m_iAccId);
        jSend.Add("token", AccData.getInstance().m_strToken);

        // Sent with a null callback, so the reply is ignored.
        JSGateway.getInstance().addRequest("Login.clearTeach", jSend, null);
    }
}
