/*
 * Shows a read-only detail view of an item passed in through m_bagItemData, with no server
 * request. Start builds a scaled item button inside the info panel with its overlay labels hidden,
 * lights the stars, shows the wrapped description only when there is one, and fills the name and
 * cost. The listener covers the whole screen, but only the enter button closes it.
 */
using UnityEngine;

public class UIResDetail : MonoBehaviour {

    public GameObject m_goNameText;
    public GameObject m_goExpBar;
    public GameObject m_goCostText;
    public GameObject m_goDes;
    public GameObject m_goDesText;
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
    /// Must be assigned before Start; it is dereferenced there with no null check.
    /// </summary>
    public BagItemData m_bagItemData;
    private GameObject m_goItemBtnPrefab;
    public GameObject m_goEnterBtn;

    void Start () {
        m_goItemBtnPrefab = Resources.Load<GameObject>("Prefabs/UIBag/ItemBtn");
        GameObject goItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab,new Vector3(0,0,0),Quaternion.identity);
        goItemBtn.GetComponent<Transform>().parent = m_goInfo.GetComponent<Transform>();
        goItemBtn.GetComponent<Transform>().localPosition = new Vector3(10,-113,-1);
        goItemBtn.GetComponent<Transform>().localScale = new Vector3(0.8f,0.8f,0.8f);
        // The created button is kept in the public field so it can be reached after Start.
        m_goItemBtn = goItemBtn;
        ItemManager.getInstance().setItemSpr(m_goItemBtn,m_bagItemData);
        m_goItemBtn.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
        m_goItemBtn.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
        m_goItemBtn.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
        m_goItemBtn.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
        // The new marker is hidden as well, so the preview never shows it.
        m_goItemBtn.GetComponent<BagItemBtn>().m_goNew.SetActive(false);

        // 星星
        m_goStar1.SetActive((m_bagItemData.m_itemData.m_iStar >= 1));
        m_goStar2.SetActive((m_bagItemData.m_itemData.m_iStar >= 2));
        m_goStar3.SetActive((m_bagItemData.m_itemData.m_iStar >= 3));
        m_goStar4.SetActive((m_bagItemData.m_itemData.m_iStar >= 4));
        m_goStar5.SetActive((m_bagItemData.m_itemData.m_iStar >= 5));
        // The description block starts hidden and is shown only for a non-null description; an
        // empty string still shows the block.
        m_goDes.SetActive(false);
        ItemData item = m_bagItemData.m_itemData;
        if (item.m_strDes != null) {
            // 道具說明
            m_goDes.SetActive(true);
            string strText = GeneralManager.getInstance().breakLine(item.m_strDes,22);
            m_goDesText.GetComponent<TextMesh>().text = strText;
        }
        // 名稱，負重，戰鬥力，等級
        m_goNameText.GetComponent<TextMesh>().text = m_bagItemData.m_itemData.m_strName;
        // The experience bar is always given 0 of 100 here, since the view reads no experience
        // from the item.
        GeneralManager.getInstance().scaleBar(m_goExpBar,395,0,100);
        m_goCostText.GetComponent<TextMesh>().text = "負重:" + m_bagItemData.m_itemData.m_iCost.ToString();

        // 全螢幕偵測
        gameObject.AddComponent<TouchEventListener>().setEventType (TouchEvent.EventType.Click).addCallback (new TouchEventListener.doEventCallback (doTouchCallback));
	}
		
	protected void doTouchCallback(GameObject sender,TouchEvent evt) {
        // Touches anywhere else on the full-screen listener are ignored.
        if (evt.Target == m_goEnterBtn) {
            Destroy(gameObject);
        }
	}
}
