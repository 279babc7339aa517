/*
 * Mail inbox overlay. Start hides the main scene, fetches the mail list and shows it ten rows per
 * page as MailBar objects. Claiming one mail, or every mail on the current page, sends
 * Mail.getMailItem, copies the new balances into AccData and reloads the list through getMailData,
 * which also clears the loading overlay. m_jArrMailId always holds the ids of the rows on screen,
 * so "get all" claims only that page. Closing restores the main scene and destroys this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMail : MonoBehaviour
{
    /// <summary>
    /// Full mail list from the last Mail.getMailData reply; it stays null until that reply arrives.
    /// </summary>
    private JSONArray m_jArrMail;

    public GameObject m_goContain;
    public GameObject m_goGetAllBtn;
    public GameObject m_goCancelBtn;
    public GameObject m_goPrevBtn;
    public GameObject m_goNextBtn;
    public GameObject m_goPageText;
    public GameObject m_goEmpty;

    private GameObject m_goMailBarPrefab;

    private GameMain m_gameMain;

    private JSONArray m_jArrMailId;

    /// <summary>
    /// Rows per page, which drives both the page count and each page's start index in changePage.
    /// </summary>
    private int m_iPageNum = 10;
    private int m_iCurPage = 1;

    void Start ()
    {
        m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
        m_gameMain.m_goMainScene.SetActive(false);

        m_jArrMailId = new JSONArray();

        m_goMailBarPrefab = (GameObject)Resources.Load("Prefabs/UIMail/MailBar");

        m_goPrevBtn.SetActive(false);
        m_goNextBtn.SetActive(false);
        m_goEmpty.SetActive(false);

        getMailData();

        gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(new TouchEventListener.doEventCallback(doTouchCallback));
    }
	

    protected void getMailData ()
    {
        // Old rows are removed before the request, so the list stays empty while the request is in
        // flight.
        GeneralManager.getInstance().clearChild(m_goContain, typeof(MailBar));

        JSONObject jSend = new JSONObject();
        jSend.Add("acc_id", AccData.getInstance().m_iAccId);
        jSend.Add("token", AccData.getInstance().m_strToken);

        JSGateway.getInstance().addRequest("Mail.getMailData", jSend, delegate (JSONObject jResult)
        {
            if (jResult.optBoolean("is_mail"))
            {
                m_jArrMail = jResult.optJSONArray("mail");

                // With no mail, the paging buttons are hidden and the ids of the page claimed last
                // and the account's mail flag are cleared.
                if (m_jArrMail.Count <= 0)
                {
                    m_jArrMailId = new JSONArray();
                    m_goPrevBtn.SetActive(false);
                    m_goNextBtn.SetActive(false);
                    m_goEmpty.SetActive(true);

                    AccData.getInstance().m_bMail = false;
                }
                else
                {
                    changePage(1);

                    m_goPrevBtn.SetActive(true);
                    m_goNextBtn.SetActive(true);
                }

                // Called only when is_mail is true; this is where the overlay opened by
                // getMailItem closes.
                m_gameMain.clearLoadingUI();
            }
        });
    }

    protected void changePage (int iPage)
    {
        int iSize = m_jArrMail.Count;
        int iStart = iPage * m_iPageNum - m_iPageNum;

        // With 25 mails, iMaxPageNum = ceil(25 / 10) = 3, and page 3 starts at index 20. At least
        // one page is kept, so the label never reads "x/0".
        int iMaxPageNum = Mathf.CeilToInt((float)iSize / m_iPageNum);
        iMaxPageNum = Mathf.Max(1, iMaxPageNum);

        // Paging wraps around. Going back from page 1 asks for 0 and lands on the last page, and
        // going forward past the last page lands on page 1.
        if (iPage < 1)
        {
            iPage = iMaxPageNum;
        }
        else if (iPage > iMaxPageNum)
        {
            iPage = 1;
        }

        iPage = Mathf.Max(1, iPage);
        m_iCurPage = iPage;

        GeneralManager.getInstance().clearChild(m_goContain, typeof(MailBar));

        iStart = iPage * m_iPageNum - m_iPageNum;
        int i = 0;
        int iNum = 0;

        // Rebuilt from only the rows created below, so the get-all button sends exactly this
        // page's ids.
        m_jArrMailId = new JSONArray();

        JSONObject jObj = null;
        MailBar mailBar = null;
        GameObject goMailBar = null;

        for (i = 0; i<m_iPageNum; i++)
        {
            iNum = iStart + i;
            jObj = m_jArrMail.optJSONObject(iNum);

            // A last page can hold fewer than ten rows, so the loop stops at the first slot with
            // no object, e.g. after index 24 of 25.
            if (jObj == null)
            {
                break;
            }

            goMailBar = (GameObject)Instantiate(m_goMailBarPrefab, new Vector3(0, 0, 0), Quaternion.identity);
            goMailBar.GetComponent<Transform>().parent = m_goContain.GetComponent<Transform>();
            // Rows stack downward 120 units apart.
            goMailBar.GetComponent<Transform>().localPosition = new Vector3(60, i * -120);
            goMailBar.GetComponent<Transform>().localScale = new Vector3(1.0f, 1.0f);

            mailBar = goMailBar.GetComponent<MailBar>();

            mailBar.m_iMailId = jObj.optInt("mail_id");
            mailBar.m_jItem = jObj.optJSONObject("item");
            mailBar.m_strMsg = jObj.optString("msg");
            mailBar.m_iElapseTime = jObj.optInt("elapse_time");

            m_jArrMailId.Add(mailBar.m_iMailId);
        }

        m_goPageText.GetComponent<TextMesh>().text = iPage + "/" + iMaxPageNum;
        
    }


    protected void doTouchCallback (GameObject sender, TouchEvent evt)
    {
        if (evt.Target == m_goCancelBtn)
        {
            m_gameMain.m_goMainScene.SetActive(true);
            Destroy(gameObject);
        }
        else if (evt.Target == m_goGetAllBtn)
        {
            getMailItem(m_jArrMailId);
        }
        else if (evt.Target == m_goPrevBtn)
        {
            changePage(m_iCurPage-1);
        }
        else if (evt.Target == m_goNextBtn)
        {
            changePage(m_iCurPage+1);
        }
        else
        {
            // Any other click counts as a single claim if its target carries a MailBar; all other
            // targets are ignored.
            MailBar mailBar = evt.Target.GetComponent<MailBar>();
            if (mailBar != null)
            {
                getMailItem(mailBar.m_iMailId);
            }
        }
    }

    protected void getMailItem (int iMailId)
    {
        JSONArray jArrItem = new JSONArray();
        jArrItem.Add(iMailId);

        getMailItem(jArrItem);
    }

    protected void getMailItem(JSONArray jArrMailId)
    {
        // An empty id list, as before any page is built, sends nothing.
        if (jArrMailId.Count <= 0)
        {
            return;
        }

        m_gameMain.showJSLoadingUI("LOOP");

        JSONObject jSend = new JSONObject();
        jSend.Add("acc_id", AccData.getInstance().m_iAccId);
        jSend.Add("token", AccData.getInstance().m_strToken);
        jSend.Add("mail_id", jArrMailId);

        JSGateway.getInstance().addRequest("Mail.getMailItem", jSend, delegate (JSONObject jResult)
        {
            if (jResult.optBoolean("is_mail"))
            {
                AccData.getInstance().m_iPoint = jResult.optInt("point");
                AccData.getInstance().m_iMoney = jResult.optInt("money");
                AccData.getInstance().m_iBagItemNum = jResult.optInt("bag_item_num");
                
                // Reloading returns the view to page 1 with the remaining mail.
                getMailData();
            }
        });
    }
}
