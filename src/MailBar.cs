/*
 * Fills one mail row in Start from fields set by its creator: an item icon built from m_jItem, an
 * elapsed-time label and the wrapped message. UIMail assigns these fields right after Instantiate,
 * which works because Unity calls Start later, before the object's first frame update.
 */
using UnityEngine;
using UnityEngine.UI;

public class MailBar : MonoBehaviour
{
    public int m_iMailId;
    public string m_strMsg;
    public int m_iElapseTime;
    public JSONObject m_jItem;

    public GameObject m_goGetBtn;
    public GameObject m_goTimeText;
    public GameObject m_goInfoText;

    private GameObject m_goItemBtnPrefab;
    public BagItemData m_bagItemData;

    void Start ()
    {
        m_goItemBtnPrefab = (GameObject)Resources.Load("Prefabs/UIBag/BagItemBtn");

        GameObject goItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab, new Vector3(0, 0), Quaternion.identity);
        // The icon is parented to this row and shrunk to 0.35 scale at a fixed local offset.
        goItemBtn.GetComponent<Transform>().parent = gameObject.GetComponent<Transform>();
        goItemBtn.GetComponent<Transform>().localPosition = new Vector3(32, -13, -1);
        goItemBtn.GetComponent<Transform>().localScale = new Vector3(0.35f, 0.35f, 0.35f);

        BagItemData bagItemData = new BagItemData();
        bagItemData.m_itemData = ItemManager.getInstance().getItemDataByJson(m_jItem);

        ItemManager.getInstance().setItemSpr(goItemBtn, bagItemData);

        // Cost, level and BP labels are hidden and the star is shown. The count label turns on
        // only for stacks above 1.
        goItemBtn.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
        goItemBtn.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
        goItemBtn.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
        goItemBtn.GetComponent<BagItemBtn>().m_goStar.SetActive(true);

        if (bagItemData.m_itemData.m_iNum > 1)
        {
            goItemBtn.GetComponent<BagItemBtn>().m_goNumText.SetActive(true);
        }

        m_bagItemData = bagItemData;

        // Elapsed seconds are shown in the largest whole unit reached: 90,000 s gives 1 day, 7,200
        // s gives 2 hours, 150 s gives 2 minutes, and 45 s stays in seconds.
        if (m_iElapseTime >= 86400)
        {
            m_goTimeText.GetComponent<TextMesh>().text = Mathf.FloorToInt(m_iElapseTime / 86400.0f) + "日前";
        }
        else if (m_iElapseTime >= 3600)
        {
            m_goTimeText.GetComponent<TextMesh>().text = Mathf.FloorToInt(m_iElapseTime / 3600.0f) + "小時前";
        }
        else if (m_iElapseTime >= 60)
        {
            m_goTimeText.GetComponent<TextMesh>().text = Mathf.FloorToInt(m_iElapseTime / 60.0f) + "分鐘前";
        }
        else
        {
            m_goTimeText.GetComponent<TextMesh>().text = m_iElapseTime + "秒前";
        }

        // The public message field is overwritten with the breakLine result for argument 12.
        m_strMsg = GeneralManager.getInstance().breakLine(m_strMsg, 12);
        m_goInfoText.GetComponent<TextMesh>().text = m_strMsg;
    }
	
}
