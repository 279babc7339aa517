/*
 * Shows the full detail of one bag item, fetched from the server by m_iBagId. Start hides the main
 * scene and the other open UIs, hides its own pages, preloads prefabs and sends
 * Bag.getBagItemById; the reply fills m_bagItemData and from it the info panel, stats, prefix list
 * and shuffle cost. The next and previous buttons switch between the stat page and the prefix
 * page, and the shuffle button, shown only on the prefix page, sends Point.shufflePrefix and
 * redraws the prefixes and cost from the returned item. The enter button brings the background
 * back and destroys the screen.
 */
using UnityEngine;
using System;
using System.Xml;

/// <summary>
/// Its methods are empty; showPrefix passes this type to clearChild when it clears the prefix
/// container.
/// </summary>
public class PrefixBar : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

public class UIDetail : MonoBehaviour {

    public GameObject m_goNameText;
    public GameObject m_goExpBar;
    public GameObject m_goCostText;
    public GameObject m_goAtkText;
    public GameObject m_goDefText;
    public GameObject m_goAtsText;
    public GameObject m_goAdfText;
    public GameObject m_goHpText;
    public GameObject m_goSpdText;
    public GameObject m_goAtkSpdText;
    public GameObject m_goCriText;
    public GameObject m_goCriDmgText;
    public GameObject m_goAgiText;
    public GameObject m_goFireEleText;
    public GameObject m_goWaterEleText;
    public GameObject m_goWindEleText;
    public GameObject m_goEarthEleText;
    public GameObject m_goBPText;
    public GameObject m_goExpNeedText;
    public GameObject m_goLvText;
    public GameObject m_goStar1;
    public GameObject m_goStar2;
    public GameObject m_goStar3;
    public GameObject m_goStar4;
    public GameObject m_goStar5;
    public GameObject m_goInfo;
    public GameObject m_goItemBtn;
    /// <summary>
    /// Must be set by whoever creates the screen before Start, since it is the only key sent in the
    /// item request.
    /// </summary>
    public int m_iBagId;
    private GameObject m_goItemBtnPrefab;
    private GameObject m_goPrefixBarPrefab;
    public GameObject m_goEnterBtn;
    public GameObject m_goPrefixView;
    public GameObject m_goPrefixContain;
    public GameObject m_goPrevBtn;
    public GameObject m_goNextBtn;
    public GameObject m_goStatus;
    public GameObject m_goShuffleBtn;
    public GameObject m_goShuffleText;
    private GameMain m_gameMain;
    /// <summary>
    /// Stays null until the first request succeeds; the shuffle path can only be reached after
    /// that, because the shuffle button appears only on the prefix page and the next button is
    /// shown only on success.
    /// </summary>
    private BagItemData m_bagItemData;

	void Start () {
        m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
        // Hiding the background first leaves only this screen and any tutorial UI visible.
        setBackSceneActive(false);

        // 隱藏屬性
        m_goPrevBtn.SetActive(false);
        m_goPrefixView.SetActive(false);
        m_goInfo.SetActive(false);
        m_goStatus.SetActive(false);
        m_goNextBtn.SetActive(false);
        // Every page stays hidden until the reply arrives, so a failed request leaves only the
        // enter button to leave the screen.
        m_goShuffleBtn.SetActive(false);

        // 預載
        m_goPrefixBarPrefab = Resources.Load<GameObject>("Prefabs/UIDetail/PrefixBar");
        m_goItemBtnPrefab = Resources.Load<GameObject>("Prefabs/UIBag/ItemBtn");

        // 取資訊
        getBagItemDataById();
        // Tutorial step 3 is shown only after the basic tutorial is cleared and only if it has not
        // been shown yet.
        if (AccData.getInstance().m_bClearTeach && !m_gameMain.hasTeach(3)) {
            m_gameMain.showTeach(3);
        }
        gameObject.AddComponent<TouchEventListener>().setEventType (TouchEvent.EventType.Click).addCallback (new TouchEventListener.doEventCallback (doTouchCallback));
	}

    /// <summary>
    /// Toggles the main scene and each UI in the list, skipping null entries, this screen itself
    /// and any UITeach so the tutorial stays visible while the rest is hidden.
    /// </summary>
    protected void setBackSceneActive(bool bActive) {
        m_gameMain.m_goMainScene.SetActive(bActive);
        GameObject goUI = null;
        for (int i=0;i<m_gameMain.m_listUI.Count;i++) {
            goUI = m_gameMain.m_listUI[i];
            if (goUI == null) {
                continue;
            }
            if (goUI == gameObject) {
                continue;
            }
            if (goUI.GetComponent<UITeach>() != null) {
                continue;
            }
            goUI.SetActive(bActive);
        }
    }

    protected void getBagItemDataById() {
        m_gameMain.showJSLoadingUI("Bag.getBagItemById");
        JSONObject jParams = new JSONObject();
        jParams.Add("acc_id", AccData.getInstance().m_iAccId);
        jParams.Add("token", AccData.getInstance().m_strToken);
        jParams.Add("bag_id", m_iBagId);

        JSGateway.getInstance().addRequest("Bag.getBagItemById",jParams,delegate(JSONObject jResult) {
            bool bIs = jResult.optBoolean("is_bag");
            if (bIs) {
                JSONObject jItem = jResult.optJSONObject("item");
                BagItemData eItem = new BagItemData();

                eItem.m_iAccId = jItem.optInt("acc_id");
                eItem.m_iBagId = jItem.optInt("bag_id");
                eItem.m_itemData = ItemManager.getInstance().getItemDataByJson(jItem.optJSONObject("item"));
                eItem.m_iShuffleNum = jItem.optInt("shuffle_num");
                m_bagItemData = eItem;

                // 顯示屬性
                m_goInfo.SetActive(true);
                m_goStatus.SetActive(true);

                // The bar is first reset to empty; showMainItem then sets it from the item's experience.
                GeneralManager.getInstance().scaleBar(m_goExpBar,395,0,100);
                showMainItem();
                // Skill and Res items are not cast to EquipData, so for them the stat texts keep
                // whatever the prefab shows.
                if (m_bagItemData.m_itemData.m_itemType != ItemData.ItemType.Skill && m_bagItemData.m_itemData.m_itemType != ItemData.ItemType.Res) {
                    EquipData equipData = (EquipData)m_bagItemData.m_itemData;
                    showStatusText(equipData);
                }
                m_goNameText.GetComponent<TextMesh>().text = m_bagItemData.m_itemData.m_strName;
                m_goCostText.GetComponent<TextMesh>().text = "負重:" + m_bagItemData.m_itemData.m_iCost.ToString();

                // showPrefix reads each bar's label with GetComponentInChildren, which by default
                // skips inactive objects, so the view is enabled while bars are built and hidden
                // again so the screen opens on the stat page.
                m_goPrefixView.SetActive(true);
                showPrefix();
                m_goPrefixView.SetActive(false);
                m_goNextBtn.SetActive(true);

                m_goShuffleBtn.SetActive(true);
                updateShuffleText();
                m_goShuffleBtn.SetActive(false);
            }
        });
    }

    protected void showPrefix() {
        // Old bars are cleared first so a reshuffle replaces the list instead of stacking new bars
        // on it.
        GeneralManager.getInstance().clearChild(m_goPrefixContain,typeof(PrefixBar));
        GameObject goPrefixBar = null;
        XmlNode node = null;
        String[] arrPrefix = m_bagItemData.m_itemData.m_arrPrefix;
        for (int i=0;i<arrPrefix.Length;i++) {
            // Prefix ids must be numeric for int.Parse; an id with no XML entry is skipped but
            // still uses its slot index, leaving a blank row.
            int iId = int.Parse(arrPrefix[i]);
            node = XMLManager.getInstance().getElementById("prefix",iId.ToString());
            if (node == null) {
                continue;
            }
            String strText = node.Attributes["name"].Value + "\n" + node.Attributes["des"].Value;
            // Name and description are joined on two lines and then wrapped with a width argument
            // of 22.
            strText = GeneralManager.getInstance().breakLine(strText,22);
            goPrefixBar = (GameObject)Instantiate(m_goPrefixBarPrefab,new Vector3(0,0,0),Quaternion.identity);
            goPrefixBar.GetComponent<Transform>().parent = m_goPrefixContain.GetComponent<Transform>();
            // Rows are 110 units apart, so the third prefix (i = 2) sits at y = -220.
            goPrefixBar.GetComponent<Transform>().localPosition = new Vector3(60,i * -110,0);
            goPrefixBar.GetComponent<Transform>().localScale = new Vector3(1.0f,1.0f,1.0f);
            goPrefixBar.GetComponentInChildren<TextMesh>().text = strText;
        }
    }

    protected void showMainItem() {
        BagItemData eItem = m_bagItemData;
        if (eItem != null) {
            GameObject goItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab,new Vector3(0,0,0),Quaternion.identity);
            goItemBtn.GetComponent<Transform>().parent = m_goInfo.GetComponent<Transform>();
            goItemBtn.GetComponent<Transform>().localPosition = new Vector3(10,-113,-1);
            goItemBtn.GetComponent<Transform>().localScale = new Vector3(0.8f,0.8f,0.8f);
            ItemManager.getInstance().setItemSpr(goItemBtn,eItem);
            goItemBtn.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
            goItemBtn.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
            goItemBtn.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
            goItemBtn.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);

            // 星星
            m_goStar1.SetActive((eItem.m_itemData.m_iStar >= 1));
            m_goStar2.SetActive((eItem.m_itemData.m_iStar >= 2));
            m_goStar3.SetActive((eItem.m_itemData.m_iStar >= 3));
            m_goStar4.SetActive((eItem.m_itemData.m_iStar >= 4));
            m_goStar5.SetActive((eItem.m_itemData.m_iStar >= 5));
            // 名稱，負重，戰鬥力，等級
            m_goNameText.GetComponent<TextMesh>().text = eItem.m_itemData.m_strName;
            m_goCostText.GetComponent<TextMesh>().text = "負重:" + eItem.m_itemData.m_iCost.ToString();
            m_goBPText.GetComponent<TextMesh>().text = "戰鬥力:" + eItem.m_itemData.m_iBP.ToString();
            m_goLvText.GetComponent<TextMesh>().text = "等級:" + eItem.m_itemData.m_iLv.ToString() + "/" + eItem.m_itemData.m_iMaxLv;

            // 經驗條
            int iExpNeed = ItemManager.getInstance().getExpNeed(eItem.m_itemData,eItem.m_itemData.m_iLv);
            // Remaining experience is the requirement minus current experience, floored; with a
            // need of 100 and 37.5 exp it shows 62.
            int iExpNeedLess = Mathf.FloorToInt(iExpNeed - eItem.m_itemData.m_fExp);
            m_goExpNeedText.GetComponent<TextMesh>().text = iExpNeedLess.ToString();
            // At max level the bar is drawn full by passing the requirement as both value and
            // limit, whatever experience is stored.
            if (eItem.m_itemData.m_iLv == eItem.m_itemData.m_iMaxLv) {
                GeneralManager.getInstance().scaleBar(m_goExpBar,395,iExpNeed,iExpNeed);
            } else {
                GeneralManager.getInstance().scaleBar(m_goExpBar,395,eItem.m_itemData.m_fExp,iExpNeed);
            }
        } else {
            // Placeholder values shown when no item data is loaded.
            m_goNameText.GetComponent<TextMesh>().text = string.Empty;
            m_goCostText.GetComponent<TextMesh>().text = "負重:0";
            m_goBPText.GetComponent<TextMesh>().text = "戰鬥力:0";
            m_goLvText.GetComponent<TextMesh>().text = "等級:1/1";
            m_goExpNeedText.GetComponent<TextMesh>().text = "0";
        }
    }

    protected void clearStatusText() {
        m_goAtkText.GetComponent<TextMesh>().text = "0";
        m_goDefText.GetComponent<TextMesh>().text = "0";

        m_goAtsText.GetComponent<TextMesh>().text = "0";
        m_goAdfText.GetComponent<TextMesh>().text = "0";

        m_goHpText.GetComponent<TextMesh>().text = "0";
        m_goSpdText.GetComponent<TextMesh>().text = "0";

        m_goAtkSpdText.GetComponent<TextMesh>().text = "0";
        m_goCriText.GetComponent<TextMesh>().text = "0";

        m_goCriDmgText.GetComponent<TextMesh>().text = "0";
        m_goAgiText.GetComponent<TextMesh>().text = "0";

        m_goFireEleText.GetComponent<TextMesh>().text = "0";
        m_goWaterEleText.GetComponent<TextMesh>().text = "0";

        m_goWindEleText.GetComponent<TextMesh>().text = "0";
        m_goEarthEleText.GetComponent<TextMesh>().text = "0";
    }

    protected void showStatusText(EquipData equipData) {
        m_goAtkText.GetComponent<TextMesh>().text = equipData.m_fAtk.ToString();
        m_goDefText.GetComponent<TextMesh>().text = equipData.m_fDef.ToString();

        m_goAtsText.GetComponent<TextMesh>().text = equipData.m_fAts.ToString();
        m_goAdfText.GetComponent<TextMesh>().text = equipData.m_fAdf.ToString();

        m_goHpText.GetComponent<TextMesh>().text = equipData.m_fHp.ToString();
        m_goSpdText.GetComponent<TextMesh>().text = equipData.m_fSpd.ToString();

        m_goAtkSpdText.GetComponent<TextMesh>().text = equipData.m_fAtkSpd.ToString();
        m_goCriText.GetComponent<TextMesh>().text = equipData.m_fCri.ToString();

        m_goCriDmgText.GetComponent<TextMesh>().text = equipData.m_fCriDmg.ToString();
        m_goAgiText.GetComponent<TextMesh>().text = equipData.m_fAgi.ToString();

        m_goFireEleText.GetComponent<TextMesh>().text = equipData.m_fFireEle.ToString();
        m_goWaterEleText.GetComponent<TextMesh>().text = equipData.m_fWaterEle.ToString();

        m_goWindEleText.GetComponent<TextMesh>().text = equipData.m_fWindEle.ToString();
        m_goEarthEleText.GetComponent<TextMesh>().text = equipData.m_fEarthEle.ToString();
    }

	protected void doTouchCallback(GameObject sender,TouchEvent evt) {
        if (evt.Target == m_goEnterBtn) {
            setBackSceneActive(true);
            Destroy(gameObject);
        } else if (evt.Target == m_goNextBtn) {
            m_goStatus.SetActive(false);
            m_goPrefixView.SetActive(true);
            m_goNextBtn.SetActive(false);
            m_goPrevBtn.SetActive(true);
            m_goShuffleBtn.SetActive(true);
        } else if (evt.Target == m_goPrevBtn) {
            m_goStatus.SetActive(true);
            m_goPrefixView.SetActive(false);
            m_goNextBtn.SetActive(true);
            m_goPrevBtn.SetActive(false);
            m_goShuffleBtn.SetActive(false);
        } else if (evt.Target == m_goShuffleBtn) {
            shufflePrefix();
        }
	}

    protected void updateShuffleText() {
        // The cost rises by 15 per earlier shuffle and is capped at 60: shuffle_num 0 shows 15, 2
        // shows 45, and 3 or more shows 60.
        int iMP = (m_bagItemData.m_iShuffleNum + 1) * 15;
        iMP = Mathf.Min(iMP,60);
        m_goShuffleText.GetComponent<TextMesh>().text = iMP.ToString();
    }

    protected void shufflePrefix() {
        m_gameMain.showJSLoadingUI("Point.shufflePrefix");
        JSONObject jParams = new JSONObject();
        jParams.Add("acc_id", AccData.getInstance().m_iAccId);
        jParams.Add("token", AccData.getInstance().m_strToken);
        jParams.Add("bag_id", m_bagItemData.m_iBagId);

        JSGateway.getInstance().addRequest("Point.shufflePrefix",jParams,delegate(JSONObject jResult) {
            bool bIs = jResult.optBoolean("is_shuffle");
            if (bIs) {
                // The point total comes from the reply, and the whole item is rebuilt from the
                // returned copy rather than patching only its prefixes.
                AccData.getInstance().m_iPoint = jResult.optInt("point");
                JSONObject jItem = jResult.optJSONObject("item");
                BagItemData eItem = new BagItemData();

                eItem.m_iAccId = jItem.optInt("acc_id");
                eItem.m_iBagId = jItem.optInt("bag_id");
                eItem.m_itemData = ItemManager.getInstance().getItemDataByJson(jItem.optJSONObject("item"));
                eItem.m_iShuffleNum = jItem.optInt("shuffle_num");
                m_bagItemData = eItem;

                // 顯示屬性
                showPrefix();
                updateShuffleText();
            }
        });
    }
}
