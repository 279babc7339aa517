/*
 * Message dialog. Start copies m_strMsg into the text object, so the message must be set before
 * the first frame, which UIGSApp.showFailUI does right after instantiating it. Clicking the enter
 * button runs any added callbacks with this dialog's object and then destroys the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class GSAUIFail : MonoBehaviour{

    public delegate void doFailCallback(GameObject gameObject2);

    public string m_strMsg;
    public GameObject m_goMsgText;
    public GameObject m_goEnterBtn;

    public GSAUIFail.doFailCallback m_callback;

    // Use this for initialization
    void Start () {
        this.m_goMsgText.GetComponent<Text>().text = this.m_strMsg;

        this.gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(this.doTouchCallback);
    }

    protected void doTouchCallback(GameObject sender, TouchEvent evt){
        if (evt.Target == this.m_goEnterBtn)
        {
            if (this.m_callback != null)
            {
                m_callback(this.gameObject);
            }
            Destroy(this.gameObject);
        }
    }

    public void addCallback(GSAUIFail.doFailCallback callback){
        this.m_callback += callback;
    }
        
}
