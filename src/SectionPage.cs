/*
 * Shows one chapter's sections as a scrollable list of buttons, dimming those the account has not
 * reached. Start picks the chapter from AccData. If doPageIn ran before Start, it fetches the
 * reached locations from the gateway first; otherwise it builds straight from the cached
 * AccData.m_jArrLocation. isSectionOpen decides each button's state, and changePage scrolls so the
 * second-to-last open section lines up with the view. Tapping an open section stores its ids in
 * AccData and switches UIMain to the Stage page, while two other buttons switch to the Event or
 * Chapter page.
 */
using UnityEngine;
using System.Xml;

public class SectionPage : MonoBehaviour
{
    public GameObject m_goTitleText;
    public GameObject m_goContain;
    public GameObject m_goView;
    public GameObject m_goTouchMask;
    public GameObject m_goVisibleMask;
    public GameObject m_goEventBtn;
    public GameObject m_goChapterBtn;
    
    private GameMain m_gameMain;
    private UIMain m_uiMain;
    private GameObject m_goSectionBtnPrefab;
    private int m_iChapterId;
    /// <summary>
    /// Set by doPageIn; it must be true before Start runs for the location data to be refreshed
    /// from the server.
    /// </summary>
    private bool m_bInit;

    private void Start()
    {
        m_iChapterId = AccData.getInstance().m_iChapterId;
        
        // One title numeral per chapter id; indexing with m_iChapterId - 1 means only ids 1 to 15
        // are valid, and chapter 3 uses the third entry.
        string[] strNums = { "一", "二", "三", "四", "五", "六", "七", "八", "九", "十", "十一", "十二", "十三", "十四", "十五" };
        string strNum = strNums[m_iChapterId - 1];

        m_goTitleText.GetComponent<TextMesh>().text = "第" + strNum + "章";

        m_goSectionBtnPrefab = Resources.Load<GameObject>("Prefabs/UISection/SectionBtn");
        m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
        m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain>();

        // After doPageIn, changePage waits for the reply, which also tells UIMain the page-in has
        // finished; otherwise the page builds at once from cached locations.
        if (m_bInit == true)
        {
            getLocationData();
        }
        else
        {
            changePage();
        }
        gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);

        m_goView.AddComponent<ScrollEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doScrollTouchCallback);
    }

    /// <summary>
    /// bMain is not read; the call only marks the page so that Start fetches fresh location data,
    /// and it returns true.
    /// </summary>
    public bool doPageIn(bool bMain)
    {
        m_bInit = true;
        return true;
    }

    protected void scaleView()
    {
        // Extra screen height, in game units, above the design height once the width is matched:
        // with m_gameW 640, m_gameH 960 and a 640x1136 screen, fScale is 1136 - 960 = 176. A wider
        // screen gives a negative value that shrinks the view.
        float fScale = (float)Screen.height / (float)Screen.width * GameConfig.getInstance().m_gameW - GameConfig.getInstance().m_gameH;
        ScrollView scrollView = m_goView.GetComponent<ScrollView>();
        // The scroll bounds and both masks grow by the same amount, so they stay aligned.
        scrollView.m_rcBounds.height += fScale;

        Vector3 v3Scale = m_goTouchMask.GetComponent<Transform>().localScale;
        v3Scale.y += fScale;
        m_goTouchMask.GetComponent<Transform>().localScale = v3Scale;

        v3Scale = m_goVisibleMask.GetComponent<Transform>().localScale;
        v3Scale.y += fScale;
        m_goVisibleMask.GetComponent<Transform>().localScale = v3Scale;
    }

    protected void getLocationData()
    {
        JSONObject jPost = new JSONObject();
        jPost.Add("acc_id", AccData.getInstance().m_iAccId);
        jPost.Add("token", AccData.getInstance().m_strToken);
        jPost.Add("chapter_id", m_iChapterId);
        JSGateway.getInstance().addRequest("Location.getLocationData", jPost, delegate(JSONObject jResult)
        {
            if (jResult.optBoolean("is_location") == true)
            {
                JSONArray jLocations = jResult.optJSONArray("location");
                // Cached in AccData so that isSectionOpen and later builds can read it.
                AccData.getInstance().m_jArrLocation = jLocations;

                changePage();

                m_uiMain.doPageInEnd();
            }
        });
    }

    /// <summary>
    /// Linear scan of the cached location list; a section is open only if some entry matches both
    /// its chapter_id and its section_id. AccData.m_jArrLocation must be set before this runs.
    /// </summary>
    protected bool isSectionOpen(int iChapterId, int iSectionId)
    {
        JSONArray jLocations = AccData.getInstance().m_jArrLocation;
        JSONObject jLocation = null;

        int iRepeat = 0;

        for (iRepeat = 0; iRepeat < jLocations.Count; iRepeat++)
        {
            jLocation = jLocations.optJSONObject(iRepeat);
            if (jLocation.optInt("chapter_id") == iChapterId && jLocation.optInt("section_id") == iSectionId)
            {
                return true;
            }
        }

        return false;
    }

    protected void changePage()
    {
        // The chapter's XML element has one child node per section, so its child count decides how
        // many buttons are made.
        XmlNode xnodeChapter = XMLManager.getInstance().getElementById("chapter", AccData.getInstance().m_iChapterId.ToString());
        int iRepeat = 0;
        GameObject goNewSectionBtn1 = null;
        GameObject goNewSectionBtn2 = null;

        // Sections are numbered from 1 to match the sprite names, button names and section ids.
        for (iRepeat = 1; iRepeat <= xnodeChapter.ChildNodes.Count; iRepeat++)
        {

            GameObject goNewSectionBtn = (GameObject)Instantiate(m_goSectionBtnPrefab, new Vector3(0, 0, 0), Quaternion.identity);
            goNewSectionBtn.name = "Section/SectionBtn" + iRepeat;
            goNewSectionBtn.GetComponent<SimpleBtn>().m_goOut.GetComponentInChildren<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UISection/section_btn" + iRepeat);
            goNewSectionBtn.GetComponent<SimpleBtn>().m_goOver.GetComponentInChildren<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UISection/section_btn" + iRepeat + "_o");

            goNewSectionBtn.GetComponent<Transform>().parent = m_goContain.GetComponent<Transform>();
            // Section n sits at y -(n-1)*160, so section 3 is at -320.
            goNewSectionBtn.GetComponent<Transform>().localPosition = new Vector3(57, -(iRepeat - 1) * 160, 0);
            goNewSectionBtn.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

            SectionBtn sectionBtn = goNewSectionBtn.GetComponent<SectionBtn>();
            sectionBtn.m_iChapterId = m_iChapterId;
            sectionBtn.m_iSectionId = iRepeat;
            if (isSectionOpen(sectionBtn.m_iChapterId, sectionBtn.m_iSectionId) == false)
            {
                sectionBtn.m_bOpen = false;
                // Locked sections are dimmed to half brightness and keep m_bOpen false, so taps on
                // them do nothing.
                GeneralManager.getInstance().setColor(goNewSectionBtn, 0.5f, 0.5f, 0.5f, 1);
            }
            else
            {
                sectionBtn.m_bOpen = true;

                // Keeps the last two open buttons seen: goNewSectionBtn1 is the latest and
                // goNewSectionBtn2 the one before it. With sections 1 to 4 open, goNewSectionBtn2
                // ends up as section 3.
                goNewSectionBtn2 = goNewSectionBtn1;
                goNewSectionBtn1 = goNewSectionBtn;
            }
        }

        ScrollView scrollView = m_goView.GetComponent<ScrollView>();
        // Sizes are updated after all buttons are added and before the container position is set.
        scrollView.doUpdateSize();

        // With fewer than two open sections, the list stays at its start.
        if (goNewSectionBtn2 != null)
        {
            // Converts the button's world position into the view's local space, then moves the
            // container by the opposite y so the button lines up with the view origin.
            Vector3 v3 = m_goView.GetComponent<Transform>().InverseTransformPoint(goNewSectionBtn2.GetComponent<Transform>().position);
            Vector3 v3Pos = m_goContain.GetComponent<Transform>().localPosition;
            v3Pos.y = -v3.y;
            scrollView.setContainPos(v3Pos);
        }
    }

    private void Update()
    {
    }

    protected void doTouchCallback(GameObject sender, TouchEvent evt)
    {
        if (evt.Target == m_goEventBtn)
        {
            m_uiMain.changePage(UIMain.UIPage.Event);
        }
        else if (evt.Target == m_goChapterBtn)
        {
            m_uiMain.changePage(UIMain.UIPage.Chapter);
        }
    }

    protected void doScrollTouchCallback(GameObject sender, TouchEvent evt)
    {
        SectionBtn sectionBtn = evt.Target.GetComponent<SectionBtn>();

        if (sectionBtn != null)
        {
            // Taps on locked sections are ignored.
            if (sectionBtn.m_bOpen == true)
            {
                AccData.getInstance().m_iChapterId = sectionBtn.m_iChapterId;
                AccData.getInstance().m_iSectionId = sectionBtn.m_iSectionId;
                m_uiMain.changePage(UIMain.UIPage.Stage);
            }
        }
    }
}
