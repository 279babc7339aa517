/*
 * Drives the item-upgrade screen: one main item to strengthen and up to five material items, all
 * read from and written to AccData's shared upgrade fields. Start draws the current selection,
 * previews the resulting level and money cost, and registers one touch callback for clicks,
 * presses and moves. Tapping the main slot or a material slot stores a slot-specific state in
 * AccData and switches to the bag page. The upgrade button sends the selection to the server
 * through JSGateway. On success, a UIUpgrade scene gets the before and after values, the materials
 * are cleared, and the page is redrawn from the server's item.
 */
using UnityEngine;
using System.Collections.Generic;

public class UpgradePage : MonoBehaviour
{
    public GameObject m_goNameText;
    public GameObject m_goExpBar;
    public GameObject m_goCostText;
    public GameObject m_goLvText;
    // Star
    public GameObject m_goStar1;
    public GameObject m_goStar2;
    public GameObject m_goStar3;
    public GameObject m_goStar4;
    public GameObject m_goStar5;
    // Btn
    public GameObject m_goSelectBtn;
    public GameObject m_goUpgradeBtn;
    public GameObject m_goItemBtn;
    public GameObject m_goResBtn1;
    public GameObject m_goResBtn2;
    public GameObject m_goResBtn3;
    public GameObject m_goResBtn4;
    public GameObject m_goResBtn5;
    // Cost
    public GameObject m_goUpgradeCostText;
    // Battle
    public GameObject m_goBPText;
    // Exp Need
    public GameObject m_goExpNeedText;
    // Info
    public GameObject m_goInfo;

    /// <summary>
    /// Loaded in Start; every item icon on this page is an instance of this prefab.
    /// </summary>
    private GameObject m_goItemBtnPrefab;
    private GameObject m_goUIUpgradePrefab;
    private GameMain m_gameMain;
    private UIMain m_uiMain;

    // ------------------------------
    // TouchEvent Down/Move
    // ------------------------------
    bool m_bDown = false; // Down State
    /// <summary>
    /// Long-press tracking: the icon first pressed and the time of that press, used by
    /// doTouchCallback to open item details after one second.
    /// </summary>
    private GameObject m_goDown; // Down Item BtnObject
    private float m_fDownTime; // Downtime
    // ------------------------------
    private int m_iMoneyNeed;
    // Point
    public GameObject m_goPointBtn;
    public GameObject m_goPointBtnO;
    /// <summary>
    /// Whether the upgrade also spends points; kept in PlayerPrefs under is_upgrade_point and sent
    /// to the server as is_point.
    /// </summary>
    private bool m_bPoint;

    void Start()
    {
        // Resets the exchange and equip modes to None on entry; m_upgradeState is left as it is.
        AccData.getInstance().m_exchangeState = AccData.ExchangeState.None;
        AccData.getInstance().m_equipState = AccData.EquipState.None;

        m_goItemBtnPrefab = (GameObject)Resources.Load("Prefabs/UIBag/ItemBtn");
        m_goUIUpgradePrefab = (GameObject)Resources.Load("Prefabs/UIUpgrade/UIUpgrade");
        // GameConfig's Stage must carry GameMain, and GameMain's UI root must carry UIMain, or
        // Start fails here.
        m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
        m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain>();

        showMainItem();
        // Order matters: showMainItem writes the plain level text and bar, then updateItemExp
        // overwrites them with the preview that includes the materials.
        updateItemExp();

        List<GameObject> listResBtn = new List<GameObject>();
        listResBtn.Add(m_goResBtn1);
        listResBtn.Add(m_goResBtn2);
        listResBtn.Add(m_goResBtn3);
        listResBtn.Add(m_goResBtn4);
        listResBtn.Add(m_goResBtn5);
        int i = 0;
        GameObject goResBtn = null;
        BagItemData bagItemData = null;
        List<BagItemData> listUpgradeData = AccData.getInstance().m_listUpgradeData;
        int iResNum = listUpgradeData.Count;
        // Material slots are filled in list order; listResBtn holds five buttons, so more than
        // five materials would index past its end.
        for(i=0;i<iResNum;i++)
        {
            bagItemData = listUpgradeData[i];
            goResBtn = listResBtn[i];
            setResSprite(goResBtn,bagItemData);
        }
        // Upgrading is offered only when there is a main item and at least one material.
        if(iResNum > 0 && AccData.getInstance().m_upgradeMainData != null)
        {
            m_goUpgradeBtn.SetActive(true);
        }
        else
        {
            m_goUpgradeBtn.SetActive(false);
        }
        // Point
        if(PlayerPrefs.HasKey("is_upgrade_point"))
        {
            // Stays false when the key is absent.
            m_bPoint = (PlayerPrefs.GetInt("is_upgrade_point") == 1);
        }
        m_goPointBtnO.SetActive(m_bPoint);
        // Check Teach Manager
        if(AccData.getInstance().m_bClearTeach)
        {
            // Teach step 4 is shown only after the tutorial is cleared and only while hasTeach(4)
            // is false.
            if(!m_gameMain.hasTeach(4))
            {
                m_gameMain.showTeach(4);
            }
        }
        //---------------------------------
        // TouchEvent Register
        //---------------------------------
        gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
        gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Down).addCallback(doTouchCallback);
        gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Move).addCallback(doTouchCallback);
    }

    protected void showMainItem()
    {
        BagItemData bagItemData = AccData.getInstance().m_upgradeMainData;
        if(bagItemData != null)
        {
            // Main item icon at 0.8 scale under the main slot, with the icon's own cost, level,
            // star, battle power and new-badge overlays hidden; the page fills its own labels
            // below.
            GameObject goItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab,new Vector3(0,0,0),Quaternion.identity);

            goItemBtn.GetComponent<Transform>().parent = m_goItemBtn.GetComponent<Transform>();
            goItemBtn.GetComponent<Transform>().localPosition = new Vector3(0,0,-1f);
            goItemBtn.GetComponent<Transform>().localScale = new Vector3(0.8f,0.8f,0.8f);
            ItemManager.getInstance().setItemSpr(goItemBtn,bagItemData);
            goItemBtn.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
            goItemBtn.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
            goItemBtn.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
            goItemBtn.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
            goItemBtn.GetComponent<BagItemBtn>().m_goNew.SetActive(false);
            // One star object lights per point of m_iStar, up to five.
            m_goStar1.SetActive((bagItemData.m_itemData.m_iStar >= 1));
            m_goStar2.SetActive((bagItemData.m_itemData.m_iStar >= 2));
            m_goStar3.SetActive((bagItemData.m_itemData.m_iStar >= 3));
            m_goStar4.SetActive((bagItemData.m_itemData.m_iStar >= 4));
            m_goStar5.SetActive((bagItemData.m_itemData.m_iStar >= 5));
            m_goNameText.GetComponent<TextMesh>().text = bagItemData.m_itemData.m_strName;
            m_goCostText.GetComponent<TextMesh>().text = "負重:"+bagItemData.m_itemData.m_iCost.ToString();
            m_goBPText.GetComponent<TextMesh>().text = "戰鬥力:"+bagItemData.m_itemData.m_iBP.ToString();
            m_goLvText.GetComponent<TextMesh>().text = "等級:"+(bagItemData.m_itemData.m_iLv.ToString()+"/"+bagItemData.m_itemData.m_iMaxLv);
            int iExpNeed = ItemManager.getInstance().getExpNeed(bagItemData.m_itemData,bagItemData.m_itemData.m_iLv);
            // Remaining exp to the next level, floored: a need of 100 with 37.5 exp shows 62.
            int iNextExp = Mathf.FloorToInt(iExpNeed - bagItemData.m_itemData.m_fExp);
            m_goExpNeedText.GetComponent<TextMesh>().text = iNextExp.ToString();
            // Bar width is 395 times exp over need.
            GeneralManager.getInstance().scaleBar(m_goExpBar,395,bagItemData.m_itemData.m_fExp,iExpNeed);
        }
        else
        {
            // An empty selection shows placeholder text; the stars and the exp bar keep whatever
            // they showed before.
            m_goNameText.GetComponent<TextMesh>().text = string.Empty;
            m_goCostText.GetComponent<TextMesh>().text = "負重:0";
            m_goBPText.GetComponent<TextMesh>().text = "戰鬥力:0";
            m_goLvText.GetComponent<TextMesh>().text = "等級:1/1";
            m_goExpNeedText.GetComponent<TextMesh>().text = "0";
        }
    }
    protected void updateItemExp()
    {
        List<BagItemData> listUpgradeData = AccData.getInstance().m_listUpgradeData;
        BagItemData bagItemData = AccData.getInstance().m_upgradeMainData;

        if(bagItemData != null)
        {
            int iResNum = listUpgradeData.Count;
            float fCurExp = bagItemData.m_itemData.m_fExp;
            // Money cost is the main item's per-material cost times the material count, so two
            // materials at a cost of 50 need 100.
            int iMoneyNeed = ItemManager.getInstance().getCostNeed(bagItemData.m_itemData) * iResNum;
            int i = 0;
            BagItemData bagResItemData = null;
            for(i=0;i<iResNum;i++)
            {
                bagResItemData = listUpgradeData[i];
                // Preview exp is the main item's current exp plus every material's upgrade exp.
                fCurExp += bagResItemData.m_itemData.m_fUpgradeExp;
            }
            // Exp is floored before the level calculation, so a fractional amount never completes
            // a level.
            int iLv = getItemLv(bagItemData,Mathf.FloorToInt(fCurExp));
            m_goLvText.GetComponent<TextMesh>().text = "等級:"+iLv.ToString()+"/"+bagItemData.m_itemData.m_iMaxLv;

            // Green when the materials would raise the level, white otherwise.
            if(iLv != bagItemData.m_itemData.m_iLv)
            {
                m_goLvText.GetComponent<TextMesh>().color = new Color(0.0f,1.0f,0.2f,1.0f);
            }
            else
            {
                m_goLvText.GetComponent<TextMesh>().color = new Color(1.0f,1.0f,1.0f,1.0f);
            }
            int iExpNeed = ItemManager.getInstance().getExpNeed(bagItemData.m_itemData,bagItemData.m_itemData.m_iLv);
            // The bar is measured against the current level's need and capped at full, so crossing
            // a level shows a full bar rather than progress into the next level: 80 exp plus two
            // 15-exp materials gives 110, drawn as 100 of 100.
            fCurExp = Mathf.Min(fCurExp,iExpNeed);
            // When the predicted level is the max level, the bar is drawn full whatever the exp.
            if(iLv == bagItemData.m_itemData.m_iMaxLv)
            {
                GeneralManager.getInstance().scaleBar(m_goExpBar,395,iExpNeed,iExpNeed);
            }
            else
            {
                GeneralManager.getInstance().scaleBar(m_goExpBar,395,fCurExp,iExpNeed);
            }
            m_goUpgradeCostText.GetComponent<TextMesh>().text = "金錢:"+iMoneyNeed;
            // Kept for the money check on the upgrade button; without a main item it keeps its
            // last value, starting at 0.
            m_iMoneyNeed = iMoneyNeed;
        }
    }

    /**
     * 取得物品的等級
     */ 
    protected int getItemLv(BagItemData bagItemData,int iExp)
    {
        // Walks level by level, subtracting each level's need from the pooled exp until what
        // remains cannot pay for the next level. With level 3, 110 exp, a need of 100 at level 3
        // and 150 at level 4, it pays once, keeps 10 and returns 4. The loop ends only if
        // getExpNeed returns positive values.
        int iExpNeed = ItemManager.getInstance().getExpNeed(bagItemData.m_itemData,bagItemData.m_itemData.m_iLv);
        int iLv = bagItemData.m_itemData.m_iLv;
        while(iExp >= iExpNeed)
        {
            iExp -= iExpNeed;
            iLv++;
            iExpNeed = ItemManager.getInstance().getExpNeed(bagItemData.m_itemData,iLv);
        }
        // Exp beyond the max level is still consumed by the loop, so the cap is applied only here.
        iLv = Mathf.Min(iLv,bagItemData.m_itemData.m_iMaxLv);
        return iLv;
    }
    public bool doPageOut(bool bMain)
    {

        // Only a bMain exit wipes the main item, the materials and the upgrade state; other exits
        // keep them. The return value is false in every case.
        if(bMain)
        {
            AccData.getInstance().m_upgradeState = AccData.UpgradeState.None;
            AccData.getInstance().m_upgradeMainData = null;
            AccData.getInstance().m_listUpgradeData = new List<BagItemData>();
        }
        return false;
    }
    protected void setResSprite(GameObject goResBtn,BagItemData bagItemData)
    {
        // Material icons are drawn at 0.4 scale, offset (4,-4) inside the slot, with every overlay
        // hidden.
        GameObject goItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab,new Vector3(0,0,0),Quaternion.identity);
        ItemManager.getInstance().setItemSpr(goItemBtn,bagItemData);
        goItemBtn.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
        goItemBtn.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
        goItemBtn.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
        goItemBtn.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
        goItemBtn.GetComponent<BagItemBtn>().m_goNew.SetActive(false);
        goItemBtn.GetComponent<Transform>().parent = goResBtn.GetComponent<Transform>();
        goItemBtn.GetComponent<Transform>().localPosition = new Vector3(4,-4,-1);
        goItemBtn.GetComponent<Transform>().localScale = new Vector3(0.4f,0.4f,0.4f);
    }
    void Update()
    {
    }
    // ------------------------------

    protected void doTouchCallback(GameObject sender,TouchEvent evt) {
        // Click
        if(evt.Type == TouchEvent.EventType.Click)
        {
            // Any click ends a pending long press.
            m_bDown = false;
            if(evt.Target == m_goItemBtn)
            {
                // Each slot tap stores its own distinct upgrade state and turns multi-select off
                // before opening the bag page.
                AccData.getInstance().m_upgradeState = AccData.UpgradeState.UpgradeMain;
                AccData.getInstance().m_mSelectState = AccData.MSelectState.None;
                m_uiMain.changePage(UIMain.UIPage.Bag);
            }
            else if(evt.Target == m_goResBtn1)
            {
                AccData.getInstance().m_upgradeState = AccData.UpgradeState.Upgrade1;
                AccData.getInstance().m_mSelectState = AccData.MSelectState.None;
                m_uiMain.changePage(UIMain.UIPage.Bag);
            }
            else if(evt.Target == m_goResBtn2)
            {
                AccData.getInstance().m_upgradeState = AccData.UpgradeState.Upgrade2;
                AccData.getInstance().m_mSelectState = AccData.MSelectState.None;
                m_uiMain.changePage(UIMain.UIPage.Bag);
            }
            else if(evt.Target == m_goResBtn3)
            {
                AccData.getInstance().m_upgradeState = AccData.UpgradeState.Upgrade3;
                AccData.getInstance().m_mSelectState = AccData.MSelectState.None;
                m_uiMain.changePage(UIMain.UIPage.Bag);
            }
            else if(evt.Target == m_goResBtn4)
            {
                AccData.getInstance().m_upgradeState = AccData.UpgradeState.Upgrade4;
                AccData.getInstance().m_mSelectState = AccData.MSelectState.None;
                m_uiMain.changePage(UIMain.UIPage.Bag);
            }
            else if(evt.Target == m_goResBtn5)
            {
                AccData.getInstance().m_upgradeState = AccData.UpgradeState.Upgrade5;
                AccData.getInstance().m_mSelectState = AccData.MSelectState.None;
                m_uiMain.changePage(UIMain.UIPage.Bag);
            }
            else if(evt.Target == m_goUpgradeBtn)
            {
                // Money is checked against the last preview cost; when it is short, a failure
                // message is shown and no request is sent.
                if(AccData.getInstance().m_iMoney < m_iMoneyNeed)
                {
                    m_gameMain.showFailUI("強化失敗，金錢不足！");
                }
                else
                {
                    upgradeItem();
                }
            }
            else if(evt.Target == m_goSelectBtn)
            {
                // The select button opens the bag page in multi-select mode under the general
                // upgrade state.
                AccData.getInstance().m_upgradeState = AccData.UpgradeState.Upgrade;
                AccData.getInstance().m_mSelectState = AccData.MSelectState.MSelect;
                m_uiMain.changePage(UIMain.UIPage.Bag);
            }
            else if(evt.Target == m_goPointBtn)
            {
                m_bPoint = !m_bPoint;
                m_goPointBtnO.SetActive(m_bPoint);
                // The toggle is written and saved at once, so it survives restarts.
                PlayerPrefs.SetInt("is_upgrade_point",m_bPoint?1:0);
                PlayerPrefs.Save();
            }
        }
        else if(evt.Type == TouchEvent.EventType.Down || evt.Type == TouchEvent.EventType.Move)
        {
            // Presses count only on targets that contain an item icon, and all presses are ignored
            // during the tutorial.
            BagItemBtn bagItemBtn = evt.Target.GetComponentInChildren<BagItemBtn>();
            // TeachManager Skip
            if(AccData.getInstance().m_bTeach || bagItemBtn == null)
            {
                return;
            }
            // The first press records the icon and the time. A later Down or Move on the same
            // icon, one second or more later, opens its details once and resets the press. A Down
            // or Move on another icon cancels it. Detection needs those later events to arrive,
            // since Update does nothing.
            if(!m_bDown)
            {
                m_goDown = bagItemBtn.gameObject;
                m_fDownTime = Time.time;
                m_bDown = true;
            }
            else if(m_goDown == bagItemBtn.gameObject)
            {
                float fDownTime = Time.time - m_fDownTime;
                if(fDownTime >= 1.0f)
                {
                    // Open BagItemBtn Detail
                    m_gameMain.showDetailUI(bagItemBtn.m_itemData);

                    m_bDown = false;
                }
            }
            else
            {
                m_bDown = false;
            }
        }
    }
    protected void clearRes()
    {
        // A new list is assigned instead of clearing the old one, so the list already handed to
        // UIUpgrade keeps the consumed materials.
        AccData.getInstance().m_listUpgradeData = new List<BagItemData>();
        // clearChild destroys the material icons at the end of the frame.
        GeneralManager.getInstance().clearChild(m_goResBtn1,typeof(BagItemBtn));
        GeneralManager.getInstance().clearChild(m_goResBtn2,typeof(BagItemBtn));
        GeneralManager.getInstance().clearChild(m_goResBtn3,typeof(BagItemBtn));
        GeneralManager.getInstance().clearChild(m_goResBtn4,typeof(BagItemBtn));
        GeneralManager.getInstance().clearChild(m_goResBtn5,typeof(BagItemBtn));
        m_goUpgradeBtn.SetActive(false);
    }
    protected void upgradeItem()
    {
        List<BagItemData> listResData = AccData.getInstance().m_listUpgradeData;
        // Needs a main item; the upgrade button is activated only in Start when one exists.
        int iMainId = AccData.getInstance().m_upgradeMainData.m_iBagId;
        JSONArray jResIds = new JSONArray();
        int i = 0;
        int iNum = listResData.Count;
        BagItemData bagItemData = null;
        for(i=0;i<iNum;i++)
        {
            bagItemData = listResData[i];
            jResIds.Add(bagItemData.m_iBagId);
        }
        m_gameMain.showJSLoadingUI("Upgrade.upgradeItem");
        JSONObject jData = new JSONObject();
        jData.Add("acc_id",AccData.getInstance().m_iAccId);
        jData.Add("token",AccData.getInstance().m_strToken);
        jData.Add("main_id",iMainId);
        jData.Add("res_id",jResIds);
        jData.Add("is_point",(m_bPoint?1:0));
        // Captured before the request, so the callback still holds the pre-upgrade item after
        // AccData's main item is replaced.
        BagItemData mainItemData = AccData.getInstance().m_upgradeMainData;
        JSGateway.getInstance().addRequest("Upgrade.upgradeItem",jData,delegate(JSONObject jResult) {
            // Only a reply with is_upgrade true changes anything; otherwise this callback does
            // nothing.
            if(jResult.optBoolean("is_upgrade"))
            {
                // Go To UpgradeResult
                JSONObject jItem = jResult.optJSONObject("item");
                // Server values replace the local bag item count, money and points.
                AccData.getInstance().m_iBagItemNum = jResult.optInt("bag_item_num");
                AccData.getInstance().m_iMoney = jResult.optInt("money");
                AccData.getInstance().m_iPoint = jResult.optInt("point");
                // Create UIUpgrade
                GameObject goUIUpgrade = (GameObject)Instantiate(m_goUIUpgradePrefab,new Vector3(0,0,0),Quaternion.identity);
                goUIUpgrade.GetComponent<UIUpgrade>().m_jItem = jItem;
                // UIUpgrade receives the new item JSON along with the pre-upgrade total exp, exp
                // and level, the consumed materials, and is_success as the big-success flag.
                goUIUpgrade.GetComponent<UIUpgrade>().m_iCurTotalExp = Mathf.FloorToInt(mainItemData.m_itemData.m_fTotalExp);
                goUIUpgrade.GetComponent<UIUpgrade>().m_iCurExp = Mathf.FloorToInt(mainItemData.m_itemData.m_fExp);
                goUIUpgrade.GetComponent<UIUpgrade>().m_iCurLv = mainItemData.m_itemData.m_iLv;
                goUIUpgrade.GetComponent<UIUpgrade>().m_listResData = listResData;
                goUIUpgrade.GetComponent<UIUpgrade>().m_bBigSuccess = jResult.optBoolean("is_success");
                m_gameMain.addUIScene(goUIUpgrade);
                // Clear Upgrade
                clearRes();
                // Replace MainItemData
                mainItemData = new BagItemData();
                mainItemData.m_iAccId = jItem.optInt("acc_id");
                mainItemData.m_iBagId = jItem.optInt("bag_id");
                mainItemData.m_itemData = ItemManager.getInstance().getItemDataByJson(jItem.optJSONObject("item"));
                AccData.getInstance().m_upgradeMainData = mainItemData;
                GeneralManager.getInstance().clearChild(m_goItemBtn,typeof(BagItemBtn));
                showMainItem();
                updateItemExp();
            }
        });
    }
}
