/*
 * Builds a scrollable list of priced point buttons and runs a two-step purchase: a tap asks the
 * gateway for a transaction id, then hands the amount, that id and a point label to the GSIAP
 * object. When the app resumes from pause while a purchase is in flight, m_purchaseState moves
 * from Purchase to Consume. Once a second has passed, Update sends a consume request. A reply that
 * does not report success re-arms Consume, so requests repeat about once a second until one
 * succeeds or the retry counter runs out and a failure message is shown.
 */
using UnityEngine;

public class MyCardPage : MonoBehaviour
{
    public GameObject m_goContain;
    public GameObject m_goView;
    public GameObject m_goTouchMask;
    public GameObject m_goVisibleMask;

    private GameMain m_gameMain;
    private GameObject m_goPointBtnPrefab;

    /// <summary>
    /// Time.time when Consume was last armed; Update waits until this is at least one second old.
    /// </summary>
    private float m_fLastTime;
    /// <summary>
    /// Count of consume replies that did not report success, compared against 120 in
    /// consumeBilling.
    /// </summary>
    private int m_iConsumeNum;

    public enum PurchaseState
    {
        None,
        Purchase,
        Consume
    };
    /// <summary>
    /// None when idle, Purchase after the purchase has been handed to GSIAP, Consume while waiting
    /// to send the next consume request.
    /// </summary>
    public PurchaseState m_purchaseState;

    private void Start()
    {
        m_goPointBtnPrefab = Resources.Load<GameObject>("Prefabs/UIShop/PointBtn");
        m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();

        changePage();

        m_goView.AddComponent<ScrollEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doScrollTouchCallback);
    }

    protected void changePage()
    {
        // Keys are price amounts, parsed into m_iAmount and shown after the label; values become
        // m_iPoint, the number shown on the button.
        JSONObject jAmount = new JSONObject();
        string strName = string.Empty;
        strName = "MYCARD";
        jAmount.Add("50", 8);
        jAmount.Add("150", 25);
        jAmount.Add("300", 50);
        jAmount.Add("350", 55);
        jAmount.Add("400", 65);
        jAmount.Add("450", 75);
        jAmount.Add("500", 80);
        jAmount.Add("1000", 175);
        jAmount.Add("1150", 200);
        jAmount.Add("2000", 375);
        jAmount.Add("3000", 600);
        jAmount.Add("5000", 1100);

        int iRepeat = 0;
        int iPointLevel = 0;
        PointBtn pointBtn = null;
        GameObject goNewPointBtn = null;

        // Each key produces one button, in the order Keys yields them; the third key, "300", gets
        // 50 points, icon point_icon3 and y -400.
        foreach (string strKey in jAmount.Keys)
        {
            iPointLevel = iRepeat + 1;
            // Icons stop at point_icon6, so the seventh and later buttons reuse it.
            iPointLevel = Mathf.Min(6, iPointLevel);

            goNewPointBtn = (GameObject)Instantiate(m_goPointBtnPrefab, new Vector3(0, 0, 0), Quaternion.identity);
            pointBtn = goNewPointBtn.GetComponent<PointBtn>();
            pointBtn.m_iPoint = jAmount.optInt(strKey);
            pointBtn.m_iAmount = int.Parse(strKey);
            pointBtn.m_goIconSpr.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIPurchase/point_icon" + iPointLevel);
            pointBtn.m_goNumText.GetComponent<TextMesh>().text = pointBtn.m_iPoint.ToString();
            pointBtn.m_goPriceText.GetComponent<TextMesh>().text = strName + " " + pointBtn.m_iAmount.ToString();

            goNewPointBtn.GetComponent<Transform>().parent = m_goContain.GetComponent<Transform>();
            // Buttons stack downward 200 units apart under m_goContain.
            goNewPointBtn.GetComponent<Transform>().localPosition = new Vector3(54, -iRepeat * 200, 0);
            goNewPointBtn.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

            iRepeat++;
        }
    }

    private void Update()
    {

        // Only Consume does work here; Purchase waits for OnApplicationPause.
        if (m_purchaseState == PurchaseState.Consume)
        {
            float fDiff = Time.time - m_fLastTime;
            if (fDiff >= 1)
            {
                consumeBilling();

                // Cleared right after sending so Update does not send again on the following
                // frames; only the reply handler arms Consume again.
                m_purchaseState = PurchaseState.None;
            }
        }
    }

    private void OnApplicationPause(bool bPause)
    {
        // Only a resume (bPause false) while in Purchase starts the consume polling; the first
        // request goes out one second later from Update.
        if (!bPause)
        {
            if (m_purchaseState == PurchaseState.Purchase)
            {
                m_fLastTime = Time.time;
                m_purchaseState = PurchaseState.Consume;
            }
        }
    }

    protected void doScrollTouchCallback(GameObject sender, TouchEvent evt)
    {
        // Taps on the scroll view that do not land on a PointBtn are ignored.
        PointBtn pointBtn = evt.Target.GetComponent<PointBtn>();
        if ( pointBtn != null )
        {
            getCPTransId(pointBtn);
        }
    }

    protected void getCPTransId(PointBtn pointBtn)
    {
        // The loading UI is cleared only in consumeBilling's reply handler.
        m_gameMain.showJSLoadingUI("LOOP");
        JSONObject jPost = new JSONObject();
        jPost.Add("acc_id", AccData.getInstance().m_iAccId);
        jPost.Add("token", AccData.getInstance().m_strToken);

        JSGateway.getInstance().addRequest("MyCard.getCPTransId", jPost, delegate(JSONObject jResult)
        {
            if (jResult.optBoolean("is_query") == true)
            {
                string strCPTransId = jResult.optString("cp_trans_id");
                // Stored in AccData because consumeBilling reads it back later.
                AccData.getInstance().m_strCPTransId = strCPTransId;

                // Set before the purchase starts so that a later resume triggers the consume step.
                m_purchaseState = PurchaseState.Purchase;

                GameObject goGSIAP = GameObject.Find("GSIAP");
                goGSIAP.GetComponent<GSIAP>().startMyCardPurchase(pointBtn.m_iAmount, strCPTransId,
                    "DIA" + pointBtn.m_iPoint);
            }
        });
    }

    protected void consumeBilling()
    {
        GameObject goGSIAP = GameObject.Find("GSIAP");

        JSONObject jPost = new JSONObject();
        jPost.Add("acc_id", AccData.getInstance().m_iAccId);
        jPost.Add("token", AccData.getInstance().m_strToken);
        jPost.Add("cp_trans_id", AccData.getInstance().m_strCPTransId);
        // Sends 1 when the GSIAP component is in debug mode, else 0.
        jPost.Add("is_test", goGSIAP.GetComponent<GSIAP>().m_bDebug ? 1 : 0);

        JSGateway.getInstance().addRequest("MyCard.consumeBilling", jPost, delegate(JSONObject jResult)
        {
            if (jResult.optBoolean("is_consume") == true)
            {
                // On success the point balance is taken from the server reply.
                AccData.getInstance().m_iPoint = jResult.optInt("point");

                m_gameMain.showPurchaseUI();

                m_gameMain.clearLoadingUI();
            }
            else
            {
                // The counter is pre-incremented, so the 120th unsuccessful reply ends polling
                // with the failure message instead of re-arming Consume.
                if ((++m_iConsumeNum) < 120)
                {
                    m_fLastTime = Time.time;
                    m_purchaseState = PurchaseState.Consume;
                }
                else
                {
                    m_gameMain.showFailUI("儲值失敗！");

                    m_gameMain.clearLoadingUI();
                }
            }
        });
    }
}
