/*
 * Skill draw page. Clicks on the page's view are routed by target to one of eight draw buttons,
 * and each calls getGotchaReward with a currency code (1 spends money, 2 spends points), the fixed
 * type 3 and a draw count. getGotchaReward checks the count, bag space and balance locally, then
 * sends one GotCha.getGotChaReward request. On success it copies the server's balances into
 * AccData, opens a UIDraw scene with the returned items and refreshes the max-draw labels. Start
 * must run first, because it loads the UIDraw prefab and looks up the GameMain that the callback
 * uses.
 */
using UnityEngine;
using UnityEngine.UI;

public class DrawSkillPage : MonoBehaviour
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

    /// <summary>
    /// Largest money draw count the balance allows, capped at 100. It is set only by updateDrawText
    /// and used by the 100 button, so it reflects the balance at the last refresh.
    /// </summary>
    private int m_iMaxNDrawNum;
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

    /// <summary>
    /// Each money draw costs 1000 and each point draw costs 10, matching the checks in
    /// getGotchaReward. For example, money 25,300 gives 25, money 250,000 gives 250 and then 100
    /// after the cap, and points 47 gives 4.
    /// </summary>
    protected void updateDrawText ()
    {
        m_iMaxNDrawNum = Mathf.FloorToInt(AccData.getInstance().m_iMoney / 1000f);
        m_iMaxNDrawNum = Mathf.Min(100, m_iMaxNDrawNum);

        m_iMaxPDrawNum = Mathf.FloorToInt(AccData.getInstance().m_iPoint / 10f);
        m_iMaxPDrawNum = Mathf.Min(100, m_iMaxPDrawNum);

        GeneralManager.getInstance().setChildText(m_go100NDrawText, m_iMaxNDrawNum.ToString());
        GeneralManager.getInstance().setChildText(m_go100PDrawText, m_iMaxPDrawNum.ToString());
    }


    protected void doScrollTouchCallback (GameObject sender, TouchEvent evt)
    {
        if (evt.Target == m_go1NDrawBtn)
        {
            getGotchaReward(1, 3, 1);
        }
        else if (evt.Target == m_go10NDrawBtn)
        {
            getGotchaReward(1, 3, 10);
        }
        else if (evt.Target == m_go50NDrawBtn)
        {
            getGotchaReward(1, 3, 50);
        }
        else if (evt.Target == m_go100NDrawBtn)
        {
            // Sends the capped count rather than a fixed 100. With under 1000 money this is 0, and
            // getGotchaReward returns at once.
            getGotchaReward(1, 3, m_iMaxNDrawNum);
        }
        else if (evt.Target == m_go1PDrawBtn)
        {
            getGotchaReward(2, 3, 1);
        }
        else if (evt.Target == m_go10PDrawBtn)
        {
            getGotchaReward(2, 3, 10);
        }
        else if (evt.Target == m_go50PDrawBtn)
        {
            getGotchaReward(2, 3, 50);
        }
        else if (evt.Target == m_go100PDrawBtn)
        {
            getGotchaReward(2, 3, m_iMaxPDrawNum);
        }
    }

    protected void getGotchaReward (int iLv, int iType, int iNum)
    {
        if (iNum <= 0)
        {
            return;
        }

        // A full bag stops the draw and offers a bag expansion through GameMain.buyBagSize
        // instead. This check comes before the balance check, so the bag prompt wins when both
        // fail.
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

        if (iLv == 1)
        {
            // The check multiplies the count by the unit cost, so 10 money draws need at least
            // 10,000 money and 50 point draws need at least 500 points.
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

        // The server's is_gotcha flag decides success, and when it is false this callback changes
        // nothing. The money, point and bag_item_num values replace the local ones rather than
        // adjusting them.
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

                // Recomputed from the replaced balances, so the 100 buttons next draw what the new
                // balance affords.
                updateDrawText();

                // While the teaching flag is set, a successful draw stores is_teach = 1 in
                // PlayerPrefs and reports it to the server through clearTeach.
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

        // The request passes a null callback, so no reply is handled.
        JSGateway.getInstance().addRequest("Login.clearTeach", jSend, null);
    }
}
