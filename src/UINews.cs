/*
 * Shows a news page in a web view and removes itself when closed. Start registers a click listener
 * and, only on Android, builds the web view from the stored news link. The close button, or
 * releasing Escape or Home, destroys this whole game object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UINews : MonoBehaviour {

    public GameObject m_goCloseBtn;
    private WebViewObject m_oWebView;

    void Start()
    {
        gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
        if (Application.platform == RuntimePlatform.Android)
        {
            showWebView();
        }
    }
    public void showWebView()
    {
        m_oWebView = gameObject.AddComponent<WebViewObject>();
        m_oWebView.Init(null);
        m_oWebView.SetMargins(0, 80, 0, 80);
        m_oWebView.SetVisibility(true);
        m_oWebView.LoadURL(AccData.getInstance().m_strNewsLink);
    }
    public void closeWebView()
    {
        // Destroying the game object also removes the web view component that was added to it.
        Destroy(gameObject);
    }
    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyUp (KeyCode.Escape) || Input.GetKeyUp (KeyCode.Home))
        {
            closeWebView();
        }
    }
    /** 버튼 처리 */
    protected void doTouchCallback(GameObject sender, TouchEvent evt)
    {
        // Clicks on any other target are ignored.
        if (evt.Target == m_goCloseBtn)
        {
            closeWebView();
        }
    }
}
