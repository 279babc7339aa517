/*
 * Registration page. The register button runs every field check in order and stops at the first
 * failure with a fail dialog; otherwise it posts acc, pwd and email through GSAppGateway. A reply
 * with is_reg true goes to UIGSApp.doLoginCallback just as a login does, so a successful
 * registration ends the whole flow. The rule button switches to the Rule page, whose enter button
 * comes back here as a freshly built page, so typed fields are not kept.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GSARegPage : MonoBehaviour{

    private GSAPage m_gsaPage;
    private UIGSApp m_uiGSApp;
    public GameObject m_goAccText;
    public GameObject m_goPwdText;
    public GameObject m_goCPwdText;
    public GameObject m_goEmailText;
    public GameObject m_goRuleBtn;
    public GameObject m_goAgreeBtn;
    public GameObject m_goRegBtn;

    // Use this for initialization
    void Start () {
        this.m_gsaPage = this.gameObject.GetComponent<GSAPage> ();
        this.m_uiGSApp = this.m_gsaPage.m_goGSApp.GetComponent<UIGSApp>();

        this.gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(this.doTouchCallback);
    }
	
	// Update is called once per frame
	void Update () {
	    
	}

    protected void setFocus(GameObject goInputText){
        EventSystem.current.SetSelectedGameObject(goInputText , null);
        goInputText.GetComponent<InputField>().OnPointerClick(new PointerEventData(EventSystem.current));
    }

    protected void doTouchCallback(GameObject sender, TouchEvent evt){
        if (evt.Target == this.m_goRegBtn)
        {
            this.regAcc();
        }
        else if (evt.Target == this.m_goRuleBtn)
        {
            this.m_uiGSApp.changePage(UIGSApp.UIPage.Rule);
        }
    }

    protected bool isValidInput()
    {
        string strAcc = this.m_goAccText.GetComponent<InputField>().text;
        string strPwd = this.m_goPwdText.GetComponent<InputField>().text;
        string strCPwd = this.m_goCPwdText.GetComponent<InputField>().text;
        string strEmail = this.m_goEmailText.GetComponent<InputField>().text;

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

        // The confirmation must equal the password exactly; e.g. "abcd1234" against "abcd1234 "
        // fails.
        if (strPwd == null || !strPwd.Equals(strCPwd))
        {
            this.m_uiGSApp.showFailUI("密碼與重複密碼不相符！", null);
            return false;
        }

        // Email is optional: an empty field skips the format check and is sent as an empty value.
        if (strEmail.Length > 0 && !this.m_uiGSApp.isValidEmail(strEmail))
        {
            this.m_uiGSApp.showFailUI("Email格式不正確！", null);
            return false;
        }

        // The agree toggle is checked last, so any field error is reported before it.
        if (!this.m_goAgreeBtn.GetComponent<Toggle>().isOn)
        {
            this.m_uiGSApp.showFailUI("請同意《會員帳號使用規章》！", null);
            return false;
        }

        return true;
    }

    protected void regAcc()
    {
        if(!this.isValidInput()){
            return;
        }

        this.m_uiGSApp.showLoadingUI();

        string strAcc = this.m_goAccText.GetComponent<InputField>().text;
        string strPwd = this.m_goPwdText.GetComponent<InputField>().text;
        // The confirmation field is not sent; it only serves the match check.
        string strEmail = this.m_goEmailText.GetComponent<InputField>().text;

        JSONObject jBody = new JSONObject();
        jBody.Add("type", "reg");
        jBody.Add("acc", strAcc);
        jBody.Add("pwd", strPwd);
        jBody.Add("email", strEmail);

        GSAppGateway.getInstance().addRequest(jBody, (JSONObject jResult) =>
        {
            if (jResult.optBoolean("is_reg"))
            {
                this.m_uiGSApp.clearLoadingUI();
                this.m_uiGSApp.doLoginCallback(jResult);
            }
        });
    }
        
}
