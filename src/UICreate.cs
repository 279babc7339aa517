/*
 * Lets the player type a display name with the on-screen keyboard and submit it to the server.
 * Start loads the stored name and puts one click listener on the whole panel, and doTouchCallback
 * routes each click by its target. The text button sets m_state to Type so the next OnGUI pass
 * opens the keyboard, and Update copies m_strName into the name text every frame so the typed name
 * appears once the keyboard finishes. Enter sends Login.setName; a successful reply updates
 * AccData, fires the callbacks and destroys the panel, as the close button does straight away.
 */
using UnityEngine;

public class UICreate : MonoBehaviour {

    public GameObject m_goCloseBtn;
    public GameObject m_goEnterBtn;
    public GameObject m_goTextBtn;
    public GameObject m_goNameText;
    private TouchScreenKeyboard m_keyboard;
    private GameMain m_gameMain;
    public delegate void doCreateCallback(GameObject gameObject2);
    public doCreateCallback m_callback;

    public enum State {
        None,
        Type
    }
    public string m_strName = string.Empty;
    /// <summary>
    /// Starting in Type makes the keyboard open on the very first OnGUI pass, before the player
    /// taps anything.
    /// </summary>
    public State m_state = State.Type;

	void Start () {
        m_strName = AccData.getInstance().m_strName;
        
        m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
        gameObject.AddComponent<TouchEventListener>().setEventType (TouchEvent.EventType.Click).addCallback (new TouchEventListener.doEventCallback (doTouchCallback));
	}

	// Update is called once per frame
	void Update () {
        m_goNameText.GetComponent<TextMesh>().text = m_strName;
	}

    void OnGUI() {
        if (m_state == State.Type) {
            // OnGUI can run several times per frame, so the state is dropped to None right after
            // Open to keep the keyboard from being reopened on every pass.
            m_keyboard = TouchScreenKeyboard.Open(m_strName, TouchScreenKeyboardType.Default, false, false);
            m_state = State.None;
        }

        if (m_keyboard != null) {
            if (m_keyboard.done) {
                // The name changes only once the keyboard reports done; clearing the reference
                // stops later passes from polling it.
                m_strName = m_keyboard.text;
                m_keyboard = null;
            }
        }
    }

    public void addCallback(doCreateCallback callback) {
        // Delegates are combined, so each registered callback runs, and one added twice runs
        // twice.
        m_callback += callback;
    }

    protected void doTouchCallback(GameObject sender,TouchEvent evt) {
        if (evt.Target == m_goTextBtn) {
            m_state = State.Type;
        } else if (evt.Target == m_goEnterBtn) {
            setName();
        } else if (evt.Target == m_goCloseBtn) {
            if (m_callback != null) {
                m_callback(gameObject);
            }
            Destroy(gameObject);
        }
    }

    protected void setName() {
        m_gameMain.showJSLoadingUI("Login.setName");
        JSONObject jParams = new JSONObject();
        jParams.Add("acc_id", AccData.getInstance().m_iAccId);
        jParams.Add("token", AccData.getInstance().m_strToken);
        jParams.Add("name", m_strName);

        JSGateway.getInstance().addRequest("Login.setName",jParams,delegate(JSONObject jResult) {
            bool bIsSet = jResult.optBoolean("is_set");
            // When is_set is false nothing changes and the panel stays open, so the player can
            // edit the name and send again.
            if (bIsSet) {
                AccData.getInstance().m_strName = jResult.optString("name");
                AccData.getInstance().m_iPoint = jResult.optInt("point");
                AccData.getInstance().m_bName = true;

                // Callbacks run before Destroy so they still receive a live panel object.
                if (m_callback != null) {
                    m_callback(gameObject);
                }
                Destroy(gameObject);
            }
        });
    }
}
