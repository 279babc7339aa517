/*
 * Drives the first page's two buttons. One button switches the shell to the account login page;
 * the other runs an FB login chain that ends in a gateway login request. A click goes through
 * doFBLogin, then doFBInit if needed, then startFBLogin with the read permission. On success, when
 * a publish permission string is set, the callback only sets m_fbState to Publish, and the next
 * Update makes the publish-permission call before chkFBLogin runs. chkFBLogin posts the user id
 * and token through GSAppGateway and hands a reply with is_login true to UIGSApp.doLoginCallback.
 */
using UnityEngine;
using UnityEngine.UI;

public class GSAGSPage : MonoBehaviour{

    /// <summary>
    /// Steps of the publish request; Update acts only on Publish and moves straight to End, so the
    /// second login call fires once per success.
    /// </summary>
    public enum FBState {
        Init = 0,
        Read = 1,
        Publish = 2,
        End = 3
    };

    private GSAPage m_gsaPage;
    private UIGSApp m_uiGSApp;
    public GameObject m_goGSBtn;
    public GameObject m_goFBBtn;
    public GSAGSPage.FBState m_fbState;

    // Use this for initialization
    void Start () {
        this.m_gsaPage = this.gameObject.GetComponent<GSAPage> ();
        // UIGSApp.changePage assigns GSAPage.m_goGSApp right after instantiating this page and
        // before Start runs, so this lookup finds the shell.
        this.m_uiGSApp = this.m_gsaPage.m_goGSApp.GetComponent<UIGSApp>();

        this.gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(this.doTouchCallback);
    }
	
	// Update is called once per frame
	void Update () {
        // The publish call is made from the frame tick, not from inside the first login's
        // callback.
        if (this.m_fbState == GSAGSPage.FBState.Publish)
        {
            this.doFBRequestPublish();
            this.m_fbState = GSAGSPage.FBState.End;
        }
    }

    protected void doTouchCallback(GameObject sender, TouchEvent evt){
        if (evt.Target == this.m_goFBBtn)
        {
            this.doFBLogin();
        }
        else if (evt.Target == this.m_goGSBtn)
        {
            this.m_uiGSApp.changePage(UIGSApp.UIPage.Login);
        }
    }

    private void doFBInit()
    {
        this.m_uiGSApp.showLoadingUI();
        FB.Init(this.doFBInitComplete, this.doFBHideUnity);
    }

    private void doFBInitComplete()
    {
        this.startFBLogin();
    }

    private void doFBHideUnity(bool isGameShown)
    {
        Debug.Log("Is game showing? " + isGameShown);
    }

    public void doFBLogin()
    {
        this.m_uiGSApp.showLoadingUI();

        if (!FB.IsInitialized)
        {
            this.doFBInit();
        }
        else
        {
            this.startFBLogin();
        }
    }

    protected void startFBLogin()
    {
        FB.Login(GSApp.m_strFBReadPermission, this.doFBLoginCallback);
    }

    protected void doFBRequestPublish()
    {
        FB.Login(GSApp.m_strFBPublishPermission, this.doFBRequestCallback);
    }

    protected void doFBLoginCallback(FBResult result)
    {
        // An error, or not being logged in after the call, counts as failure; showFailUI also
        // removes the loading overlay.
        if (result.Error != null || !FB.IsLoggedIn)
        {
            this.m_uiGSApp.showFailUI("Fackbook登入失敗！", null);
            return;
        }
        // GSApp's default publish permission is non-empty, so by default the server check waits
        // for the second, publish-permission login.
        if (GSApp.m_strFBPublishPermission != null && !GSApp.m_strFBPublishPermission.Equals(string.Empty))
        {
            this.m_fbState = GSAGSPage.FBState.Publish;
        }
        else
        {
            this.chkFBLogin(FB.UserId, FB.AccessToken);
        }
    }

    protected void doFBRequestCallback(FBResult result)
    {
        if (result.Error != null || !FB.IsLoggedIn)
        {
            this.m_uiGSApp.showFailUI("Fackbook登入失敗！", null);
            return;
        }
        this.chkFBLogin(FB.UserId, FB.AccessToken);
    }

    protected void chkFBLogin(string strUserId, string strToken)
    {
        JSONObject jBody = new JSONObject();
        jBody.Add("type", "login");
        jBody.Add("login_type", "fb");
        jBody.Add("app_type", GSApp.m_strAppType);
        jBody.Add("user", strUserId);
        jBody.Add("token", strToken);

        // Only a reply with is_login true clears the overlay and finishes login; an error object
        // in the reply is reported separately through the gateway's fail callback, which UIGSApp
        // turns into a fail dialog.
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
