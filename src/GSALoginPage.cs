/*
 * Account-and-password login page. A click on the login button validates both fields, shows the
 * loading overlay and queues a login request on GSAppGateway, whose reply goes to
 * UIGSApp.doLoginCallback when is_login is true. The register button switches the shell to the Reg
 * page, and the forget button only shows a fail dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GSALoginPage : MonoBehaviour{

    private GSAPage m_gsaPage;
    private UIGSApp m_uiGSApp;
    public GameObject m_goAccText;
    public GameObject m_goPwdText;
    public GameObject m_goLoginBtn;
    public GameObject m_goForgetBtn;
    public GameObject m_goRegBtn;

    // Use this for initialization
    void Start () {
        this.m_gsaPage = this.gameObject.GetComponent<GSAPage> ();
        this.m_uiGSApp = this.m_gsaPage.m_goGSApp.GetComponent<UIGSApp> ();

        this.gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(this.doTouchCallback);
    }
	
	// Update is called once per frame
	void Update () {
	    
	}

    /// <summary>
    /// Selects the given input field and simulates a pointer click on it, so it takes focus as if
    /// tapped.
    /// </summary>
    protected void setFocus(GameObject goInputText){
        EventSystem.current.SetSelectedGameObject(goInputText , null);
        goInputText.GetComponent<InputField>().OnPointerClick(new PointerEventData(EventSystem.current));
    }

    protected void doTouchCallback(GameObject sender, TouchEvent evt){
        if (evt.Target == this.m_goLoginBtn)
        {
            this.chkLogin();
        }
        else if (evt.Target == this.m_goRegBtn)
        {
            this.m_uiGSApp.changePage(UIGSApp.UIPage.Reg);
        }
        else if (evt.Target == this.m_goForgetBtn)
        {
            this.m_uiGSApp.showFailUI("尚未開放", null);
        }
    }

    protected bool isValidInput()
    {
        string strAcc = this.m_goAccText.GetComponent<InputField>().text;
        string strPwd = this.m_goPwdText.GetComponent<InputField>().text;

        // Length is checked before the pattern so that a bad length gets its own message; e.g. a
        // 5-character account fails here, while a 10-character one containing a dot passes here
        // and fails isValidAcc.
        if (strAcc.Length < 6 || strAcc.Length > 20)
        {
            this.m_uiGSApp.showFailUI("帳號長度必需為6-20位元！", null);
            return false;
        }

        if (!this.m_uiGSApp.isValidAcc(strAcc))
        {
            this.m_uiGSApp.showFailUI("帳號格式含禁用的符號或字元！", null);
            return false;
        }

        if (strPwd.Length < 8 || strPwd.Length > 20)
        {
            this.m_uiGSApp.showFailUI("密碼長度必需為8-20位元！", null);
            return false;
        }

        if (!this.m_uiGSApp.isValidPwd(strPwd))
        {
            this.m_uiGSApp.showFailUI("密碼格式含禁用的符號或字元！", null);
            return false;
        }

        return true;
    }

    protected void chkLogin()
    {
        // Any failed check has already shown its dialog, so nothing else is done here.
        if (!this.isValidInput())
        {
            return;
        }

        // The overlay stays until a reply with is_login true arrives or a fail dialog clears it.
        this.m_uiGSApp.showLoadingUI();

        // The fields are read again after validation; nothing runs in between, so they hold the
        // values just checked.
        string strAcc = this.m_goAccText.GetComponent<InputField>().text;
        string strPwd = this.m_goPwdText.GetComponent<InputField>().text;

        JSONObject jBody = new JSONObject();
        jBody.Add("type", "login");
        jBody.Add("login_type", "acc");
        jBody.Add("acc", strAcc);
        jBody.Add("pwd", strPwd);

        GSAppGateway.getInstance().addRequest(jBody, (JSONObject jResult) =>
        {
            if (jResult.optBoolean("is_login"))
            {
                this.m_uiGSApp.clearLoadingUI();
                this.m_uiGSApp.doLoginCallback(jResult);
            }
        });
    }

}
