/*
 * Shell of the login UI. It shows one page prefab at a time under m_goPageContain, keeps the title
 * bar in step, and layers loading and fail overlays under m_goTopScene. Start subscribes to the
 * gateway's fail and error callbacks and opens the GS page; clearApp removes those subscriptions
 * again. Pages call back into it for navigation, validation, overlays and doLoginCallback, which
 * passes the server result once to whoever registered through addGSAppLoginCallback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class UIGSApp : MonoBehaviour{

    public delegate void doGSAppLoginCallback(JSONObject jResult);

    /// <summary>
    /// None is the initial value, so the first changePage to GS is never skipped as a same-page
    /// change.
    /// </summary>
    public enum UIPage
    {
        None = 0,
        GS = 1,
        Login = 2,
        Reg = 3,
        Rule = 4
    };

    public GameObject m_goBackBtn;
    public GameObject m_goTitleText;
    public GameObject m_goLogo;
    public GameObject m_goPageContain;
    public GameObject m_goTopScene;

    private GameObject m_goUILoading;
    public UIGSApp.doGSAppLoginCallback m_callback;

    public UIGSApp.UIPage m_curPage;
    GameObject m_goPage;

    /// <summary>
    /// Used with IgnoreCase in isValidEmail; the domain's last label must be 2 to 24 letters,
    /// digits or hyphens and may not start or end with a hyphen.
    /// </summary>
    private static string EMAIL_PATTERN = @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))"  + @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";
    /// <summary>
    /// Password: 8 to 20 letters, digits, @, #, _ or -; e.g. "pass_word1" matches and "pass word1"
    /// does not.
    /// </summary>
    private static string PASSWORD_PATTERN = @"^[a-zA-Z0-9@#_-]{8,20}$";
    /// <summary>
    /// Account: 6 to 20 ASCII letters or digits; the pages check the same length range first, so
    /// failing here means a disallowed character.
    /// </summary>
    private static string ACCOUNT_PATTERN = @"^[a-zA-Z0-9]{6,20}$";

    // Use this for initialization
    void Start () {
        GSAppGateway.getInstance().addGSAppFailCallback(this.doGSAppFailCallback);
        GSAppGateway.getInstance().addGSAppErrorCallback(this.doGSAppErrorCallback);

        this.changePage(UIGSApp.UIPage.GS);

        this.gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(this.doTouchCallback);
    }
	
	// Update is called once per frame
	void Update () {
        // The Escape key steps back just as the on-screen back button does.
        if(Input.GetKeyUp(KeyCode.Escape)){
            this.changeLastPage();
        }
    }

    public void clearGSAppGateway()
    {
        GSAppGateway.getInstance().removeGSAppFailCallback(this.doGSAppFailCallback);
        GSAppGateway.getInstance().removeGSAppErrorCallback(this.doGSAppErrorCallback);
    }

    public void clearApp()
    {
        this.clearGSAppGateway();
        this.clearPage();
        this.clearLoadingUI();
    }

    // =================== 頁面 ===================
    public void changePage(UIGSApp.UIPage nextPage)
    {
        if (nextPage == this.m_curPage)
        {
            return;
        }

        // getPagePrefab returns null for None, so only real pages may be passed here.
        GameObject goPagePrefab = this.getPagePrefab(nextPage);
        string strPageTitle = this.getPageTitle(nextPage);
        GameObject goPage = Instantiate(goPagePrefab, new Vector3(0, 0, 0f), Quaternion.identity) as GameObject;
        goPage.GetComponent<Transform>().SetParent(this.m_goPageContain.GetComponent<Transform>(), false);

        GSAPage gsaPage = goPage.GetComponent<GSAPage>();
        gsaPage.m_goGSApp = this.gameObject;

        this.setPageTitle(strPageTitle);

        // The new page is built before the old one is destroyed; clearPage resets m_curPage to
        // None, so m_curPage is assigned after it.
        this.clearPage();
        
        this.m_goPage = goPage;
        this.m_curPage = nextPage;

        // Runs on every page change to release assets that nothing references any more.
        Resources.UnloadUnusedAssets();
    }

    protected void setPageTitle(string strTitle)
    {
        // A null title, as for the GS page, shows the logo instead of the title text.
        if (strTitle != null)
        {
            this.m_goLogo.SetActive(false);
            this.m_goTitleText.SetActive(true);
            this.m_goTitleText.GetComponent<Text>().text = strTitle;
        }
        else
        {
            this.m_goLogo.SetActive(true);
            this.m_goTitleText.SetActive(false);
        }
    }


    /// <summary>
    /// Going back runs Rule to Reg to Login to GS; on GS or None nothing happens.
    /// </summary>
    protected void changeLastPage()
    {
        if (this.m_curPage == UIGSApp.UIPage.Rule)
        {
            this.changePage(UIGSApp.UIPage.Reg);
        }
        else if (this.m_curPage == UIGSApp.UIPage.Reg)
        {
            this.changePage(UIGSApp.UIPage.Login);
        }
        else if (this.m_curPage == UIGSApp.UIPage.Login)
        {
            this.changePage(UIGSApp.UIPage.GS);
        }
    }

    protected void clearPage()
    {
        if (this.m_goPage != null)
        {
            Destroy(this.m_goPage);
            this.m_goPage = null;
        }

        this.m_curPage = UIGSApp.UIPage.None;
    }

    protected string getPageTitle(UIGSApp.UIPage uiPage)
    {
        string strTitle = null;

        if (uiPage == UIGSApp.UIPage.Login)
        {
            strTitle = "登入帳號";
        }
        else if (uiPage == UIGSApp.UIPage.Reg)
        {
            strTitle = "註冊帳號";
        }
        else if (uiPage == UIGSApp.UIPage.Rule)
        {
            strTitle = "會員帳號使用規章";
        }

        return strTitle;
    }

    protected GameObject getPagePrefab(UIGSApp.UIPage uiPage)
    {
        GameObject goPagePrefab = null;

        if (uiPage == UIGSApp.UIPage.GS)
        {
            GameObject goPage = Resources.Load<GameObject>("GSApp/Prefabs/GSPage");

            goPagePrefab = goPage;
        }
        else if (uiPage == UIGSApp.UIPage.Login)
        {
            GameObject goPage = Resources.Load<GameObject>("GSApp/Prefabs/LoginPage");

            goPagePrefab = goPage;
        }
        else if (uiPage == UIGSApp.UIPage.Reg)
        {
            GameObject goPage = Resources.Load<GameObject>("GSApp/Prefabs/RegPage");

            goPagePrefab = goPage;
        }
        else if (uiPage == UIGSApp.UIPage.Rule)
        {
            GameObject goPage = Resources.Load<GameObject>("GSApp/Prefabs/RulePage");

            goPagePrefab = goPage;
        }

        return goPagePrefab;
    }
    // ================================================

    protected void doTouchCallback(GameObject sender, TouchEvent evt){
        if (evt.Target == this.m_goBackBtn)
        {
            this.changeLastPage();
        }
    }

    protected void doGSAppFailCallback(JSONObject jFail)
    {
        // The reply's error object is expected to carry its text under m_strMsg.
        string strMsg = jFail.optString("m_strMsg");
        this.showFailUI(strMsg, null);
    }

    protected void doGSAppErrorCallback()
    {
        string strMsg = "伺服器連接失敗，\n是否重試？";
        // The dialog's enter button resends the failed request; the gateway stays in Start until
        // then, so queued requests wait.
        this.showFailUI(strMsg, (GameObject gameObject2) => {
            GSAppGateway.getInstance().retryRequest();
        });
    }
        
    public void showFailUI(string strMsg, GSAUIFail.doFailCallback callback)
    {
        GameObject goUIFailPrefab = Resources.Load<GameObject>("GSApp/Prefabs/UIFail");
        GameObject goUIFail = Instantiate(goUIFailPrefab, new Vector3(0, 0, 0f), Quaternion.identity) as GameObject;
        goUIFail.GetComponent<Transform>().SetParent(this.m_goTopScene.GetComponent<Transform>(), false);

        GSAUIFail comUIFail = goUIFail.GetComponent<GSAUIFail>();
        comUIFail.m_strMsg = strMsg;
        comUIFail.addCallback(callback);

        // Every fail dialog removes the loading overlay, so a failed step never leaves the spinner
        // showing.
        this.clearLoadingUI();
    }

    public void showLoadingUI()
    {
        GameObject goUILoadingPrefab = Resources.Load<GameObject>("GSApp/Prefabs/UILoading");
        GameObject goUILoading = Instantiate(goUILoadingPrefab, new Vector3(0, 0, 0f), Quaternion.identity) as GameObject;
        goUILoading.GetComponent<Transform>().SetParent(this.m_goTopScene.GetComponent<Transform>(), false);

        // The old overlay is cleared only after the new one exists, so back-to-back calls, such as
        // doFBLogin followed by doFBInit, replace the spinner instead of stacking them.
        this.clearLoadingUI();

        this.m_goUILoading = goUILoading;
    }

    public void clearLoadingUI()
    {
        if (this.m_goUILoading != null)
        {
            Destroy(this.m_goUILoading);
            this.m_goUILoading = null;
        }
    }

    public bool isValidAcc(string strAcc)
    {
        Regex accRegex = new Regex(ACCOUNT_PATTERN);
        return accRegex.IsMatch(strAcc);
    }

    public bool isValidPwd(string strPwd)
    {
        Regex pwdRegex = new Regex(PASSWORD_PATTERN);
        return pwdRegex.IsMatch(strPwd);
    }

    public bool isValidEmail(string strEmail)
    {
        Regex emailRegex = new Regex(EMAIL_PATTERN, RegexOptions.IgnoreCase);
        return emailRegex.IsMatch(strEmail);
    }

    public void addGSAppLoginCallback(UIGSApp.doGSAppLoginCallback callback){
        this.m_callback += callback;
    }

    public void doLoginCallback(JSONObject jResult){
        if (this.m_callback != null)
        {
            m_callback(jResult);
        }

        // Clearing after one delivery means any later result is ignored.
        this.m_callback = null;
    }
        
}
