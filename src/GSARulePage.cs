/*
 * Rules page with a single action: its enter button sends the shell back to the registration page,
 * the same page that back or Escape in UIGSApp leads to from here.
 */
using UnityEngine;
using UnityEngine.UI;

public class GSARulePage : MonoBehaviour{

    private GSAPage m_gsaPage;
    private UIGSApp m_uiGSApp;
    public GameObject m_goEnterBtn;

    // Use this for initialization
    void Start () {
        this.m_gsaPage = this.gameObject.GetComponent<GSAPage> ();
        this.m_uiGSApp = this.m_gsaPage.m_goGSApp.GetComponent<UIGSApp> ();

        this.gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(this.doTouchCallback);
    }
	
	// Update is called once per frame
	void Update () {
	    
	}

    protected void doTouchCallback(GameObject sender, TouchEvent evt){
        if (evt.Target == this.m_goEnterBtn)
        {
            this.m_uiGSApp.changePage(UIGSApp.UIPage.Reg);
        }
    }
        
}
