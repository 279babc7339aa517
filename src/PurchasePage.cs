/*
 * Lists fixed-price point packs and sells them through the GSIAP component's store billing. A tap
 * on a pack first checks that billing was set up. It then maps the pack's point count to an item
 * number and starts a purchase with a product id built from that number. A successful result
 * passes the item type, signature and signed data to GameMain, while a failed one shows a failure
 * message and clears the loading UI.
 */
using UnityEngine;

public class PurchasePage : MonoBehaviour
{
    public GameObject m_goContain;
    public GameObject m_goView;
    public GameObject m_goTouchMask;
    public GameObject m_goVisibleMask;

    private GameMain m_gameMain;
    private GameObject m_goPointBtnPrefab;

    public enum PurchaseState
    {
        None,
        Purchase,
        Consume
    };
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
        // Keys are prices parsed into m_iAmount and shown after the currency label; values are
        // point counts shown on the button and later used to choose the item.
        JSONObject jAmount = new JSONObject();
        string strName = string.Empty;
        strName = "HKD";
        jAmount.Add("8", 5);
        jAmount.Add("38", 25);
        jAmount.Add("115", 75);
        jAmount.Add("225", 150);
        jAmount.Add("420", 300);
        jAmount.Add("590", 450);
        jAmount.Add("800", 700);

        int iRepeat = 0;
        int iPointLevel = 0;
        PointBtn pointBtn = null;
        GameObject goNewPointBtn = null;

        // Seven entries give seven buttons; the last, key "800", has iRepeat 6, so its y is -1200
        // and Mathf.Min keeps its icon at point_icon6.
        foreach (string strKey in jAmount.Keys)
        {
            iPointLevel = iRepeat + 1;
            iPointLevel = Mathf.Min(6, iPointLevel);

            goNewPointBtn = (GameObject)Instantiate(m_goPointBtnPrefab, new Vector3(0, 0, 0), Quaternion.identity);
            pointBtn = goNewPointBtn.GetComponent<PointBtn>();
            pointBtn.m_iPoint = jAmount.optInt(strKey);
            pointBtn.m_iAmount = int.Parse(strKey);
            pointBtn.m_goIconSpr.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIPurchase/point_icon" + iPointLevel);
            pointBtn.m_goNumText.GetComponent<TextMesh>().text = pointBtn.m_iPoint.ToString();
            pointBtn.m_goPriceText.GetComponent<TextMesh>().text = strName + " " + pointBtn.m_iAmount.ToString();

            goNewPointBtn.GetComponent<Transform>().parent = m_goContain.GetComponent<Transform>();
            goNewPointBtn.GetComponent<Transform>().localPosition = new Vector3(54, -iRepeat * 200, 0);
            goNewPointBtn.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

            iRepeat++;
        }
    }

    protected void doScrollTouchCallback(GameObject sender, TouchEvent evt)
    {
        // Only taps that hit a PointBtn start a purchase.
        PointBtn pointBtn = evt.Target.GetComponent<PointBtn>();
        if ( pointBtn != null )
        {
            startPurchase(pointBtn);
        }
    }

    protected void startPurchase(PointBtn pointBtn)
    {
        m_gameMain.showJSLoadingUI("LOOP");

        GameObject goGSIAP = GameObject.Find("GSIAP");
        // Without billing set up, no purchase starts; the failure message is shown and the method
        // returns.
        if (goGSIAP.GetComponent<GSIAP>().m_bGIABSetup == false)
        {
            m_gameMain.showFailUI("Google In-App Billing\n初始化失敗！");
            return;
        }

        // Maps a button's point count to an item number: the 25-point pack becomes item 5 and the
        // 700-point pack item 140.
        JSONObject jItem = new JSONObject();
        jItem.Add("5", 1);
        jItem.Add("25", 5);
        jItem.Add("75", 15);
        jItem.Add("150", 30);
        jItem.Add("300", 60);
        jItem.Add("450", 90);
        jItem.Add("700", 140);

        // The lookup key is m_iPoint as text, so it must match one of the keys above exactly.
        int iItem = jItem.optInt(pointBtn.m_iPoint.ToString());

        // The product id is a fixed prefix followed by the item number, so the 75-point pack asks
        // for an id ending in "point15".
        goGSIAP.GetComponent<GSIAP>().startGIABPurchase("hk.com.veltelix.ninjamaze.billing.point" + iItem, delegate(JSONObject jResult)
        {
            if (jResult.optBoolean("is_purchase") == true)
            {
                string strItemType = jResult.optString("item_type");
                string strSignature = jResult.optString("signature");
                string strSignedData = jResult.optString("signed_data");

                // GameMain receives the signed purchase data for further handling.
                m_gameMain.doGIABPurchaseItem(strItemType, strSignature, strSignedData);
            }
            else
            {
                m_gameMain.showFailUI("購買失敗！");

                m_gameMain.clearLoadingUI();
            }
        });
    }
}
