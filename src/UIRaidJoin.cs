/*
 * Popup for entering a raid room number and joining that room. Tapping the room field opens a
 * numeric on-screen keyboard from OnGUI, and the finished text replaces m_strRoomNo, which Update
 * copies to the label every frame. Enter sends a join request only once the text parses as a
 * number. A successful join stores the room in AccData, reports true to the registered callbacks
 * and destroys the popup; Cancel reports false and destroys it at once.
 */
using UnityEngine;

public class UIRaidJoin : MonoBehaviour
{
    private GameMain m_gameMain;
    public GameObject m_goRoomBtn;
    public GameObject m_goRoomText;
    public GameObject m_goEnterBtn;
    public GameObject m_goCancelBtn;
    /// <summary>
    /// Multicast delegate that addCallback appends to; it is set to null before the popup is
    /// destroyed.
    /// </summary>
    public doRaidJoinCallback m_callback;
    public delegate void doRaidJoinCallback(GameObject gameObject2, bool bJoin);
    /// <summary>
    /// Placeholder text; its underscores block Enter until the player types a number.
    /// </summary>
    private string m_strRoomNo = "_ _ _ _ _";
    private TouchScreenKeyboard m_keyboard;
    public enum State
    {
        None,
        Type
    }
    public State m_state;
    private void Start()
    {
        m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();

        gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
    }

    public void addCallback(doRaidJoinCallback callback)
    {
        m_callback += callback;
    }

    private void Update()
    {
        m_goRoomText.GetComponent<TextMesh>().text = m_strRoomNo;
    }

    private void OnGUI()
    {
        if (m_state == State.Type)
        {
            // Opened once per tap: the state drops back to None right away, since OnGUI can run
            // several times per frame.
            m_keyboard = TouchScreenKeyboard.Open(m_strRoomNo, TouchScreenKeyboardType.NumberPad, false, false);
            m_state = State.None;
        }

        // The keyboard's text is taken only when the keyboard reports done; the reference is then
        // dropped so the text is not copied again.
        if (m_keyboard != null && m_keyboard.done)
        {
            m_strRoomNo = m_keyboard.text;
            m_keyboard = null;
        }
    }

    protected void doTouchCallback(GameObject sender, TouchEvent evt)
    {
        if (evt.Target == m_goRoomBtn)
        {
            m_state = State.Type;
        }
        else if (evt.Target == m_goEnterBtn)
        {
            // Text that still contains an underscore, such as the placeholder, makes Enter do
            // nothing.
            if (m_strRoomNo.IndexOf("_") != -1)
            {
            }
            else
            {
                // Text that is empty, non-numeric or too large for an int is ignored, like the placeholder.
                int iRoomNo;
                if (int.TryParse(m_strRoomNo, out iRoomNo))
                {
                    joinRoom(iRoomNo);
                }
            }
        }
        else if (evt.Target == m_goCancelBtn)
        {
            if (m_callback != null)
            {
                m_callback(gameObject, false);
            }
            m_callback = null;
            Destroy(gameObject);
        }
    }

    protected void joinRoom(int iRoomNo)
    {
        m_gameMain.showJSLoadingUI("Raid.joinRoom");
        JSONObject jPost = new JSONObject();
        jPost.Add("acc_id", AccData.getInstance().m_iAccId);
        jPost.Add("token", AccData.getInstance().m_strToken);
        jPost.Add("raid_id", AccData.getInstance().m_iRaidId);
        jPost.Add("char_id", AccData.getInstance().m_iCharId);
        jPost.Add("room_no", iRoomNo);

        JSGateway.getInstance().addRequest("Raid.joinRoom", jPost, delegate(JSONObject jResult)
        {
            if (jResult.optBoolean("is_join") == true)
            {
                AccData.getInstance().m_jRaidRoom = jResult.optJSONObject("room");

                if (m_callback != null)
                {
                    m_callback(gameObject, true);
                }
                m_callback = null;
                Destroy(gameObject);
            }
            else
            {
                // On failure the popup stays open so the player can try another number.
                m_gameMain.showFailUI("加入房間失敗！");
            }
        });
    }

}
