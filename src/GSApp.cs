/*
 * Entry object for the login flow. getInstance creates a host object, and startApp loads and
 * parents the UIGSApp prefab and wires its login result to this object. When UIGSApp reports a
 * result, the caller's callback runs, then the UI, this object and the singleton reference are
 * torn down, so a later getInstance builds a fresh one.
 */
using UnityEngine;
using UnityEngine.UI;

public class GSApp : MonoBehaviour{
    
    public delegate void doGSAppCallback(JSONObject jResult);

    public GSApp.doGSAppCallback m_callback;

    public static string m_strAppType = "ninjamaze";
    public static string m_strFBReadPermission = "email";
    public static string m_strFBPublishPermission = "publish_actions";

    private static GSApp s_oInstance = null;
    GameObject m_goGSApp;

    // Use this for initialization
    void Start () {
        
    }

    public void startApp(GSApp.doGSAppCallback callback)
    {
        this.m_callback += callback;

        GameObject goGSApp = Resources.Load<GameObject>("GSApp/Prefabs/UIGSApp");
        GameObject goGSApp2 = Instantiate(goGSApp) as GameObject;
        goGSApp2.GetComponent<Transform>().SetParent(this.gameObject.GetComponent<Transform>(), false);
        goGSApp2.GetComponent<UIGSApp>().addGSAppLoginCallback(this.doGSAppLoginCallback);

        this.m_goGSApp = goGSApp2;
    }

    public static GSApp getInstance()
    {
        if (s_oInstance == null)
        {
            GameObject goGSApp = new GameObject("GSApp");

            s_oInstance = goGSApp.AddComponent<GSApp>();
        }

        return s_oInstance;
    }

    protected void doGSAppLoginCallback(JSONObject jResult){
        if (this.m_callback != null)
        {
            this.m_callback(jResult);
        }

        // The callback is cleared before teardown, so the caller receives a result only once.
        this.m_callback = null;

        this.clearGSApp();
    }

    protected void clearGSApp()
    {
        if (this.m_goGSApp != null)
        {
            this.m_goGSApp.GetComponent<UIGSApp>().clearApp();
            Destroy(this.m_goGSApp);
            this.m_goGSApp = null;
        }

        // Clearing the static reference makes the next getInstance create a new object instead of
        // returning one being destroyed.
        GSApp.s_oInstance = null;

        Destroy(this.gameObject);
        Resources.UnloadUnusedAssets();
    }
        
}
