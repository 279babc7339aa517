/*
 * Shows the daily reward items in a grid and marks the days already collected. m_jDailyReward is
 * read under the keys "1" up to its Count and m_iDailyNum gives the number of collected days; both
 * must be set before Start runs. Each reward becomes an item button, eight to a row, and every
 * collected day gets a get icon, the latest one with a shrinking tween. Touches close the panel
 * only after m_bReward is set, either by the end of that tween or at once when no day is the
 * latest.
 */
using UnityEngine;

public class UIDaily : MonoBehaviour {

    private GameObject m_goItemBtnPrefab;
    private GameObject m_goGetIconPrefab;
    public JSONObject m_jDailyReward;
    public int m_iDailyNum;
    public GameObject m_goContain;
    private bool m_bReward;

	void Start () {
        m_goItemBtnPrefab = Resources.Load<GameObject>("Prefabs/UIBag/ItemBtn");
        m_goGetIconPrefab = Resources.Load<GameObject>("Prefabs/UIDaily/GetIcon");
        GameObject goItemBtn = null;
        GameObject goGetIcon = null;
        GameObject goOldItem = null;
        for (int i=1;i<=m_jDailyReward.Count;i++) {
            // Integer division picks the row and the remainder picks the column; for i = 10, idx =
            // 1 and idy = 1, so the button sits at (72, -80).
            int idx = Mathf.FloorToInt((i-1) / 8);
            int idy = (i-1) - (idx * 8);
            JSONObject jReward = m_jDailyReward.optJSONObject(i.ToString());
            goItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab,new Vector3(0,0,0),Quaternion.identity);
            goItemBtn.GetComponent<Transform>().parent = m_goContain.GetComponent<Transform>();
            goItemBtn.GetComponent<Transform>().localPosition = new Vector3(idy * 72, -idx * (80), -1);
            goItemBtn.GetComponent<Transform>().localScale = new Vector3(0.25f,0.25f,1.0f);
            BagItemData itemBag = new BagItemData();
            itemBag.m_itemData = ItemManager.getInstance().getItemDataByJson(jReward);
            ItemManager.getInstance().setItemSpr(goItemBtn,itemBag);
            // The count label is shown only for stacks larger than one.
            if (itemBag.m_itemData.m_iNum > 1) {
                goItemBtn.GetComponent<BagItemBtn>().m_goNumText.SetActive(true);
            }
            if (i <= m_iDailyNum) {
                goGetIcon = (GameObject)Instantiate(m_goGetIconPrefab,new Vector3(0,0,0),Quaternion.identity);
                goGetIcon.GetComponent<Transform>().parent = goItemBtn.GetComponent<Transform>();
                goGetIcon.GetComponent<Transform>().localPosition = new Vector3(236,-251,0);
                // The latest collected day starts at scale 4 and its tween runs both axes from 4
                // to 2 over one second, ending at the size used for earlier days.
                if (i == m_iDailyNum) {
                    goOldItem = goItemBtn;
                    goGetIcon.GetComponent<Transform>().localScale = new Vector3(4f,4f,1.0f);
                    goGetIcon.AddComponent<TweenNode>().addParams("scaleX",4f,2f).addParams("scaleY",4f,2f).setDuration(1.0f).addEndCallback(doGetEndCallback);
                } else {
                    goGetIcon.GetComponent<Transform>().localScale = new Vector3(2f,2f,1.0f);
                }
            }
        }
        // When m_iDailyNum is 0 or larger than the reward count no tween is made, so touch is
        // enabled here or the panel could never close.
        if (goOldItem == null) {
            m_bReward = true;
        }
        gameObject.AddComponent<TouchEventListener>().setEventType (TouchEvent.EventType.Click).addCallback (new TouchEventListener.doEventCallback (doTouchCallback));
	}

    protected void doGetEndCallback(GameObject gameObject2) {
        m_bReward = true;
    }
	
    protected void doTouchCallback(GameObject sender,TouchEvent evt) {
        // Touches during the get animation are ignored.
        if (m_bReward) {
            Destroy(gameObject);
        }
    }
}
