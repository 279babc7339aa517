/*
 * Drives the startup scene as a state machine over m_loginState. It waits for ObbManager to finish
 * fetching, then, when chkLogin is called, it tries a saved account id and token or else starts
 * GSApp sign-in, and sends login or account-creation requests through JSGateway. A successful
 * response stores the account in AccData and checks the server version; a passing check sets End,
 * and Update then saves the credentials, unhooks the gateway callbacks and loads the Game scene.
 * Loading, confirm and fail dialogs are prefabs placed under m_goUIScene, and sounds are placed
 * under m_goAudioListen.
 */
using UnityEngine;

public class GameStart : MonoBehaviour
{
    /// <summary>
    /// Created by showObbUI in Start and destroyed by Update once ObbManager reports Done.
    /// </summary>
    private GameObject m_goUIObb;
    /// <summary>
    /// Holds the single loading overlay: showLoadingUI creates it only when this is null, and
    /// clearLoadingUI destroys it and resets it to null.
    /// </summary>
    private GameObject m_goUILoading;

    public GameObject m_goBGCamera;
    public GameObject m_goWorldCamera;
    public GameObject m_goMaskCamera;
    public GameObject m_goUICamera;
    public GameObject m_goTeachCamera;
    public GameObject m_goNewsCamera;
    public GameObject m_goPopupCamera;

    public GameObject m_goMainScene;
    public GameObject m_goUIScene;
    public GameObject m_goAudioListen;

    public LoginState m_loginState = LoginState.Obb;

    /// <summary>
    /// Obb waits for the fetch; Login is the only state in which chkLogin acts; GSApp waits for the
    /// sign-in callback; End triggers the scene switch once; Outdate is left in place after a
    /// failed version check.
    /// </summary>
    public enum LoginState
    {
        Obb, 
        Login, 
        GSApp, 
        End,
        Outdate,
    }

    void Awake()
    {
        // With vSync off, targetFrameRate is what caps the frame rate at 60.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;

        GameConfig.getInstance().m_goStage = this.gameObject;
        GameConfig.getInstance().m_mainCamera = m_goUICamera.GetComponent<Camera>();
        // m_strVersion is the value that chkAccLogin sends and chkVersion compares; the shown
        // version is not read in this class.
        GameConfig.getInstance().m_strShowVersion = "1.1.3";
        GameConfig.getInstance().m_strVersion = "2.1.3";

        // These three registrations are removed again in Update's End branch, just before the Game
        // scene is loaded.
        JSGateway.getInstance().addJSFailCallback(doJSFailCallback);
        JSGateway.getInstance().addJSErrorCallback(doJSErrorCallback);
        JSGateway.getInstance().addJSLoadingCallback(doJSLoadingCallback);

        XMLManager.getInstance().loadXml("sprite");
        XMLManager.getInstance().loadXml("obb");

        // Reset on every Awake; while it is true, both login callbacks use mycard_link instead of
        // link as the update link.
        AccData.getInstance().m_bMyCard = false;
    }

	void Start()
    {
        // Background music loops with priority 0.
        playBmg("battle");

        // The fetch and its progress UI start only when the scene begins in the Obb state.
        if (m_loginState == LoginState.Obb)
        {
            ObbManager.getInstance().doFetchObb();

            showObbUI();
        }
	}
	
	void Update()
    {
        // Polled every frame until the fetch is Done; moving to Login is what allows chkLogin to
        // proceed.
        if (m_loginState == LoginState.Obb)
        {
            if (ObbManager.getInstance().m_obbState == ObbManager.ObbState.Done)
            {
                m_loginState = LoginState.Login;

                Destroy(m_goUIObb);
            }
        }
        else if (m_loginState == LoginState.End)
        {
            // Saving the id and token lets the next chkLogin skip GSApp and call chkAccLogin
            // directly.
            PlayerPrefs.SetInt("acc_id", AccData.getInstance().m_iAccId);
            PlayerPrefs.SetString("token", AccData.getInstance().m_strToken);

            PlayerPrefs.Save();

            JSGateway.getInstance().removeJSErrorCallback(doJSErrorCallback);
            JSGateway.getInstance().removeJSFailCallback(doJSFailCallback);
            JSGateway.getInstance().removeJSLoadingCallback(doJSLoadingCallback);
            Application.LoadLevel("Game");

            // LoadLevel does not stop this frame, so resetting the state keeps this branch from
            // saving and loading again on the next Update.
            m_loginState = LoginState.Login;
        }
        else if (m_loginState == LoginState.Outdate)
        {
            // Outdate has no exit here: the credentials are saved again on every frame, and the
            // fail dialog shown by chkVersion offers the update link.
            PlayerPrefs.SetInt("acc_id", AccData.getInstance().m_iAccId);
            PlayerPrefs.SetString("token", AccData.getInstance().m_strToken);

            PlayerPrefs.Save();
        }

        // Each release of Escape or Home creates a new confirm dialog; the game quits only if the
        // player confirms.
        if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Home))
        {
            showConfirmUI("確認要退出遊戲？", delegate(GameObject gameObject, bool bConfirm) {
                if (bConfirm)
                {
                    Application.Quit();
                }
            });
        }
	}

    public void playBmg(string strBmg)
    {
        playAudio(strBmg, 0, true);
    }

    /// <summary>
    /// Passing -1 makes playAudio choose a random priority, and the sound does not loop.
    /// </summary>
    public void playAudioFx(string strAudio)
    {
        playAudio(strAudio, -1, false);
    }

    /// <summary>
    /// Each call creates a new AudioFx prefab under the listener and loads its clip from Resources
    /// under Sounds/ plus the given name. The mute flag is copied from GameConfig at creation time,
    /// so a later change to m_bMute does not reach sounds that already exist.
    /// </summary>
    public void playAudio(string strAudio, int iPriority, bool bLoop)
    {
        // Random.Range with floats returns a value from 0 to 255; flooring turns, for example,
        // 127.6 into priority 127.
        if (iPriority == -1)
            iPriority = Mathf.FloorToInt(Random.Range(0f, 255f));

        GameObject playObj = Resources.Load<GameObject>("Prefabs/Audio/AudioFx");
        GameObject audioObj = (GameObject)Instantiate(playObj, new Vector3(0, 0, 0), Quaternion.identity);

        // Reparenting to the listener, then resetting local position and scale, keeps the sound
        // centred on it.
        audioObj.GetComponent<Transform>().parent = m_goAudioListen.GetComponent<Transform>();
        audioObj.GetComponent<Transform>().localPosition = new Vector3(0, 0, 0);
        audioObj.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

        AudioSource audioSource = audioObj.GetComponent<AudioSource>();

        audioSource.clip = (AudioClip)Resources.Load("Sounds/" + strAudio, typeof(AudioClip));
        audioSource.priority = iPriority;
        audioSource.loop = bLoop;
        audioSource.mute = GameConfig.getInstance().m_bMute;
    }

    /// <summary>
    /// The instance is kept in m_goUIObb so that Update can destroy it when the fetch ends.
    /// </summary>
    protected void showObbUI()
    {
        GameObject playObj = Resources.Load<GameObject>("Prefabs/UILoading/UIObb");
        GameObject ui = (GameObject)Instantiate(playObj, new Vector3(0, 0, 0), Quaternion.identity);

        ui.GetComponent<Transform>().parent = m_goUIScene.GetComponent<Transform>();
        ui.GetComponent<Transform>().localPosition = new Vector3(0, 0, 0);
        ui.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

        m_goUIObb = ui;
    }

    protected void showLoadingUI()
    {
        // This guard means repeated requests share one overlay instead of stacking new ones.
        if (m_goUILoading == null)
        {
            GameObject playObj = Resources.Load<GameObject>("Prefabs/UILoading/UILoading");
            GameObject ui = (GameObject)Instantiate(playObj, new Vector3(0, 0, 0), Quaternion.identity);

            ui.GetComponent<Transform>().parent = m_goUIScene.GetComponent<Transform>();
            ui.GetComponent<Transform>().localPosition = new Vector3(0, 0, 0);
            ui.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

            m_goUILoading = ui;
        }
    }

    protected void clearLoadingUI()
    {
        if (m_goUILoading != null)
        {
            Destroy(m_goUILoading);
            m_goUILoading = null;
        }
    }

    /// <summary>
    /// Closes the overlay when the gateway reports is_fail or when the finished method equals the
    /// one the overlay records in m_strMethod. Nothing happens if no overlay is open.
    /// </summary>
    protected void doJSLoadingCallback(string strMethod, JSONObject jResult)
    {
        if (m_goUILoading != null)
        {
            UILoading uiLoading = m_goUILoading.GetComponent<UILoading>();

            if (jResult.optBoolean("is_fail") || uiLoading.m_strMethod.Equals(strMethod))
            {
                clearLoadingUI();
            }
        }
    }

    public void chkLogin()
    {
        // Returns at once unless the state is Login, so it does nothing while the fetch runs or
        // while GSApp sign-in is pending.
        if (m_loginState != LoginState.Login)
            return;

        // Both keys are written together in the End and Outdate branches of Update, so a past
        // successful login goes straight to the account check.
        if (PlayerPrefs.HasKey("acc_id") && PlayerPrefs.HasKey("token"))
        {
            chkAccLogin(PlayerPrefs.GetInt("acc_id"), PlayerPrefs.GetString("token"));
        }
        else
        {
            // The state is set before startApp, so further chkLogin calls are ignored until
            // doGSAppLoginCallback resets it to Login.
            m_loginState = LoginState.GSApp;

            GSApp.getInstance().startApp(doGSAppLoginCallback);
        }
    }

    /// <summary>
    /// Resets the state to Login before branching, so if neither is_login nor is_reg is set,
    /// nothing else happens and chkLogin can be called again.
    /// </summary>
    protected void doGSAppLoginCallback(JSONObject jResult)
    {
        m_loginState = LoginState.Login;

        if (jResult.optBoolean("is_login"))
        {
            if (jResult.optBoolean("is_playnow")) //立即遊戲
            {
                // The play-now path creates an account with user id 0 and token "0" instead of
                // user credentials.
                createAcc(0, "0");
            }
            else
            {
                loginUser(jResult);
            }
        }
        else if (jResult.optBoolean("is_reg"))
        {
            loginUser(jResult);
        }
    }

    protected void loginUser(JSONObject jResult)
    {
        // Expects a user object carrying user_id and token; the same reader serves both the
        // logged-in and the registered branches.
        JSONObject jUser = jResult.optJSONObject("user");

        int iUserId = jUser.optInt("user_id");
        string strToken = jUser.optString("token");

        chkUserLogin(iUserId, strToken);
    }

    protected void chkUserLogin(int iUserId, string strToken)
    {
        showLoadingUI();

        JSONObject jData = new JSONObject();

        jData.Add("user_id", iUserId);
        jData.Add("token", strToken);

        // The lambda captures the user id and token, because createAcc needs them if the server
        // reports no account yet.
        JSGateway.getInstance().addRequest("Login.chkUserLogin", jData, delegate(JSONObject jResult) {
            doChkUserLoginCallback(iUserId, strToken, jResult);
        });
    }

    protected void doChkUserLoginCallback(int iUserId, string strToken, JSONObject jResult)
    {
        // When is_login holds, is_create means an account already exists, so its acc_id and token
        // go to chkAccLogin; otherwise an account is created from the user credentials. When
        // is_login is false, nothing happens here.
        if (jResult.optBoolean("is_login"))
        {
            if (jResult.optBoolean("is_create"))
            {
                chkAccLogin(jResult.optInt("acc_id"), jResult.optString("token"));
            }
            else
            {
                createAcc(iUserId, strToken);
            }
        }
    }

    protected void chkAccLogin(int iAccId, string strToken)
    {
        showLoadingUI();

        JSONObject jData = new JSONObject();

        jData.Add("acc_id", iAccId);
        jData.Add("token", strToken);
        // The client version travels with the request, and the reply carries the server version
        // that chkVersion compares against.
        jData.Add("version", GameConfig.getInstance().m_strVersion);

        JSGateway.getInstance().addRequest("Login.chkAccLogin", jData, doChkAccLoginCallback);
    }

    /// <summary>
    /// On success, records the account and links in AccData, then chkVersion decides between End
    /// and Outdate. On failure, the saved or returned credentials were rejected, so the code falls
    /// back to GSApp sign-in.
    /// </summary>
    protected void doChkAccLoginCallback(JSONObject jResult)
    {
        if (jResult.optBoolean("is_login"))
        {
            AccData.getInstance().m_iAccId = jResult.optInt("acc_id");
            AccData.getInstance().m_strToken = jResult.optString("token");

            string strVersion = jResult.optString("version");
            string strLink = jResult.optString("link");

            AccData.getInstance().m_strNewsLink = jResult.optString("news_link");

            // MyCard mode replaces only the update link; the news link stays as returned.
            if (AccData.getInstance().m_bMyCard)
            {
                strLink = jResult.optString("mycard_link");
            }

            AccData.getInstance().m_strLink = strLink;

            if (chkVersion(strVersion, strLink))
            {
                m_loginState = LoginState.End;
            }
            else
            {
                m_loginState = LoginState.Outdate;
            }
        }
        else
        {
            m_loginState = LoginState.GSApp;

            GSApp.getInstance().startApp(doGSAppLoginCallback);
        }
    }

    /// <summary>
    /// Compares dotted versions as integers, major then minor then patch. The client passes if its
    /// major is higher, or the majors match and its minor is higher, or both match and its patch is
    /// equal or higher. For example, client 2.1.3 passes against server 2.0.9 or 2.1.3 but fails
    /// against 2.1.4. Both strings need at least three numeric parts, or the parsing throws.
    /// </summary>
    protected bool chkVersion(string strVersion, string strLink)
    {
        string[] arrClientVersion = GameConfig.getInstance().m_strVersion.Split(new char[]{'.'});
        string[] arrServerVersion = strVersion.Split(new char[] {'.'});

        bool bGo = false;

        if (int.Parse(arrClientVersion[0]) > int.Parse(arrServerVersion[0]))
        {
            bGo = true;
        }
        else if (int.Parse(arrClientVersion[0]) == int.Parse(arrServerVersion[0]) && int.Parse(arrClientVersion[1]) > int.Parse(arrServerVersion[1]))
        {
            bGo = true;
        }
        else if (int.Parse(arrClientVersion[0]) == int.Parse(arrServerVersion[0]) && int.Parse(arrClientVersion[1]) == int.Parse(arrServerVersion[1]) 
            && int.Parse(arrClientVersion[2]) >= int.Parse(arrServerVersion[2]))
        {
            bGo = true;
        }

        if (!bGo)
        {
            // The dialog callback captures strLink, so dismissing it opens the update page.
            showFailUI("請更新新版本", delegate(GameObject gameObject) {
                Application.OpenURL(strLink);
            });

            return false;
        }

        return true;
    }

    /// <summary>
    /// Shared by the play-now path, with id 0 and token "0", and by users the server reports as
    /// having no account.
    /// </summary>
    protected void createAcc(int iUserId, string strToken)
    {
        showLoadingUI();

        JSONObject jData = new JSONObject();

        jData.Add("user_id", iUserId);
        jData.Add("token", strToken);

        JSGateway.getInstance().addRequest("Login.createAcc", jData, doCreateAccCallback);
    }

    /// <summary>
    /// Mirrors doChkAccLoginCallback but keys on is_create; if it is false, nothing follows, and
    /// the loading overlay is left to doJSLoadingCallback.
    /// </summary>
    protected void doCreateAccCallback(JSONObject jResult)
    {
        if (jResult.optBoolean("is_create"))
        {
            AccData.getInstance().m_iAccId = jResult.optInt("acc_id");
            AccData.getInstance().m_strToken = jResult.optString("token");

            string strVersion = jResult.optString("version");
            string strLink = jResult.optString("link");

            AccData.getInstance().m_strNewsLink = jResult.optString("news_link");

            if (AccData.getInstance().m_bMyCard)
            {
                strLink = jResult.optString("mycard_link");
            }

            AccData.getInstance().m_strLink = strLink;

            if (chkVersion(strVersion, strLink))
            {
               m_loginState = LoginState.End;
            }
            else
            {
                m_loginState = LoginState.Outdate;
            }
        }
    }

    /// <summary>
    /// Only NO_NETWORK, ERROR and TIMEOUT set a message; any other code still opens the dialog with
    /// a null message. Confirming retries the request through the gateway, and declining reloads
    /// the Start scene.
    /// </summary>
    protected void doJSErrorCallback(string strErrorCode)
    {
        string strErrMsg = null;

        if (strErrorCode.Equals("NO_NETWORK"))
        {
            strErrMsg = "無法連接網絡，\n請檢查網絡設定！";
        }
        else if (strErrorCode.Equals("ERROR"))
        {
            strErrMsg = "伺服器連接失敗，\n是否重試？";
        }
        else if (strErrorCode.Equals("TIMEOUT"))
        {
            strErrMsg = "伺服器連接逾時，\n是否重試？";
        }

        showConfirmUI(strErrMsg, delegate(GameObject gameObject, bool bConfirm)
        {
            if (bConfirm)
            {
                JSGateway.getInstance().retryRequest();
            }
            else
            {
                Application.LoadLevel("Start");
            }
        });
    }

    /// <summary>
    /// Shows the server's msg text in a fail dialog with no callback.
    /// </summary>
    protected void doJSFailCallback(JSONObject jFail)
    {
        showFailUI(jFail.optString("msg"));
    }

    /// <summary>
    /// The confirm dialog sits at local z 0 under the UI scene; its callback receives the dialog
    /// object and the player's choice.
    /// </summary>
    public void showConfirmUI(string strMsg, UIConfirm.doConfirmCallback callback)
    {
        GameObject playObj = Resources.Load<GameObject>("Prefabs/UIConfirm/UIConfirm");
        GameObject wedObj = (GameObject)Instantiate(playObj);

        wedObj.GetComponent<Transform>().parent = m_goUIScene.GetComponent<Transform>();
        wedObj.GetComponent<Transform>().localPosition = new Vector3(0, 0, 0);
        wedObj.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

        UIConfirm uiConfirm = wedObj.GetComponent<UIConfirm>();

        uiConfirm.m_strMsg = strMsg;
        uiConfirm.addCallback(callback);
    }

    public void showFailUI(string strMsg)
    {
        showFailUI(strMsg, null);
    }

    public void showFailUI(string strMsg, UIFail.doFailCallback callback)
    {
        GameObject playObj = Resources.Load<GameObject>("Prefabs/UIConfirm/UIFail");
        GameObject wedObj = (GameObject)Instantiate(playObj);

        wedObj.GetComponent<Transform>().parent = m_goUIScene.GetComponent<Transform>();
        // The fail dialog is placed at z -10, unlike the confirm dialog at z 0.
        wedObj.GetComponent<Transform>().localPosition = new Vector3(0, 0, -10);
        wedObj.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

        UIFail uiFail = wedObj.GetComponent<UIFail>();

        uiFail.m_strMsg = strMsg;

        // The callback is optional; the one-argument overload passes null, so that dialog does
        // nothing extra when dismissed.
        if (callback != null)
            uiFail.addCallback(callback);
    }
}
