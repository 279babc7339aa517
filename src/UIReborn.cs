/*
 * Popup offering to continue a lost battle. Start shows m_iRank times 1000 in both text objects
 * and lays out the reborn buttons: only option 2 in a raid, all three otherwise. A reborn button
 * sends its number as the continue type. On success, money and points are refreshed from the
 * reply, the registered callbacks get true and that type, and the popup is destroyed. Close opens
 * the lose UI, and only if the player declines there are the callbacks told false and the popup
 * destroyed.
 */
using UnityEngine;

public class UIReborn : MonoBehaviour
{
    public GameObject m_goRebornBtn1;
    public GameObject m_goRebornBtn2;
    public GameObject m_goRebornBtn3;
    public GameObject m_goRebornText;
    public GameObject m_goRebornTextO;
    public GameObject m_goCloseBtn;
    public bool m_bRaid;

    private GameMain m_gameMain;
    private doRebornCallback m_callback;
    public delegate void doRebornCallback(GameObject gameObject2, bool bReborn, int iReborn);

    private void Start()
    {
        m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
        // Rank 3 shows 3000; the same text goes to both text objects.
        m_goRebornText.GetComponent<TextMesh>().text = (AccData.getInstance().m_iRank * 1000).ToString();
        m_goRebornTextO.GetComponent<TextMesh>().text = (AccData.getInstance().m_iRank * 1000).ToString();

        m_goRebornBtn1.SetActive(false);
        m_goRebornBtn2.SetActive(false);
        m_goRebornBtn3.SetActive(false);

        // In a raid only button 2 is offered, and it takes the top slot; otherwise buttons 1 to 3
        // stack at y -113, -318 and -525.
        if (m_bRaid)
        {
            m_goRebornBtn2.SetActive(true);
            m_goRebornBtn2.GetComponent<Transform>().localPosition = new Vector3(78, -113, -1);
        }
        else
        {
            m_goRebornBtn1.SetActive(true);
            m_goRebornBtn2.SetActive(true);
            m_goRebornBtn3.SetActive(true);
            m_goRebornBtn1.GetComponent<Transform>().localPosition = new Vector3(78, -113, -1);
            m_goRebornBtn2.GetComponent<Transform>().localPosition = new Vector3(78, -318, -1);
            m_goRebornBtn3.GetComponent<Transform>().localPosition = new Vector3(78, -525, -1);
        }

        gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
    }

    /// <summary>
    /// Callbacks are combined, so every registered one is called.
    /// </summary>
    public void addRebornCallback(doRebornCallback callback)
    {
        m_callback += callback;
    }

    protected void doTouchCallback(GameObject sender, TouchEvent evt)
    {
        if (evt.Target == m_goRebornBtn1)
        {
            continueBattle(1);
        }
        else if (evt.Target == m_goRebornBtn2)
        {
            continueBattle(2);
        }
        else if (evt.Target == m_goRebornBtn3)
        {
            continueBattle(3);
        }
        else if (evt.Target == m_goCloseBtn)
        {
            m_gameMain.showLoseUI(delegate(GameObject gameObject2, bool bContinue)
            {
                // If the lose UI reports that the player continues, this popup stays open.
                if (bContinue == false)
                {
                    m_callback(gameObject, false, 0);
                    Destroy(gameObject);
                }
            });
        }
    }

    /// <summary>
    /// iType is 1 to 3, taken from the button tapped, and is sent to the server as "type".
    /// </summary>
    protected void continueBattle(int iType)
    {
        m_gameMain.showJSLoadingUI("Battle.continueBattle");
        JSONObject jPost = new JSONObject();
        jPost.Add("acc_id", AccData.getInstance().m_iAccId);
        jPost.Add("token", AccData.getInstance().m_strToken);
        jPost.Add("type", iType);

        JSGateway.getInstance().addRequest("Battle.continueBattle", jPost, delegate(JSONObject jResult)
        {
            // Only a successful reply updates balances and closes the popup; any other reply
            // leaves it open.
            if (jResult.optBoolean("is_continue") == true)
            {
                AccData.getInstance().m_iMoney = jResult.optInt("money");
                AccData.getInstance().m_iPoint = jResult.optInt("point");

                if (m_callback != null)
                {
                    m_callback(gameObject, true, iType);
                }

                Destroy(gameObject);
            }
        });
    }
}
