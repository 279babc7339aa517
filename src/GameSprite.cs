/*
 * Plays frame-by-frame sprite animations described in XML. initSprite reads a sprite element,
 * found through m_strName or passed in, loads its sprites from Resources and builds one ActionData
 * per action, then initAction shows the first frame of m_strAction. Each Update first applies any
 * action queued by changeAction, then, in Play, handleFrame counts time and advances frames,
 * looping at the end of the list. A frame marked as an end, or with no time, stops playback once
 * its time is up and fires the end callbacks once. m_fActionTime and m_bFrame, set by changeAction
 * or replay, can replace the XML frame times.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ゲームスプライトクラス
/// </summary>
public class GameSprite : MonoBehaviour
{
    /// <summary>
    /// 状態
    /// </summary>
    public enum State
    {
         /// <summary>
         /// Init makes Start load and begin playing; Play lets Update advance frames; End freezes
         /// the current frame and lets the same action be requested again.
         /// </summary>
         Init = 1       //!< 初期化
        ,Play = 2       //!< プレイ
        ,End = 3        //!< 終了
    }

    /// <summary>
    /// スプライトコールバック
    /// </summary>
    public delegate void doSpriteCallback(GameObject gameObject);

    /// <summary>
    /// 状態
    /// </summary>
    public State m_state = State.Init;

    /// <summary>
    /// アクションデータ
    /// </summary>
    private Dictionary<String, ActionData> m_dictActionData;

    /// <summary>
    /// 名前
    /// </summary>
    public string m_strName;

    /// <summary>
    /// スプライトリスト
    /// </summary>
    private Sprite[] m_arrSprite;

    /// <summary>
    /// アクション
    /// </summary>
    public string m_strAction;

    /// <summary>
    /// ネクストアクション
    /// </summary>
    public string m_strNextAction;

    /// <summary>
    /// 現在のフレーム
    /// </summary>
    public int m_iCurFrame;

    /// <summary>
    /// アクションタイム
    /// </summary>
    private float m_fActionTime;

    /// <summary>
    /// フレームデータ
    /// </summary>
    private FrameData m_frameData;
    
    /// <summary>
    /// フレームデータリスト
    /// </summary>
    private List<FrameData> m_listFrameData;

    /// <summary>
    /// 経過時間
    /// </summary>
    private float m_fElapseTime;

    /// <summary>
    /// フレームタイム
    /// </summary>
    private float m_fFrameTime;

    /// <summary>
    /// フレーム
    /// </summary>
    private bool m_bFrame;

    /// <summary>
    /// 現在フレームの時間
    /// </summary>
    private float m_fCurFrameTime;

    /// <summary>
    /// 現在フレームの終了
    /// </summary>
    private bool m_bCurFrameEnd;

    /// <summary>
    /// コールバック
    /// </summary>
    private doSpriteCallback m_delEndCallback;

    // Use this for initialization
    void Start ()
    {
        // Only Init loads here; until some initSprite overload has run, m_dictActionData is null,
        // and changeAction and hasAction read it.
        if (m_state == State.Init)
        {
            initSprite();
            play();
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        chkNextAction();

        if (m_state == State.Play)
        {
            handleFrame();
        }
	}

    /// <summary>
    /// ネクストアクションのチェック
    /// </summary>
    protected void chkNextAction()
    {
        // A new action applies only when it exists and differs from the current one, or the current
        // one has ended. changeAction sets m_strNextAction for this check in the next Update, which
        // uses it up.
        if (!String.IsNullOrEmpty(m_strNextAction) && (m_state == State.End || !m_strAction.Equals(m_strNextAction)) && m_dictActionData.ContainsKey(m_strNextAction))
        {
            m_strAction = m_strNextAction;
            initAction();
            play();
        }
        // Cleared on every Update, applied or not, so a request this check rejects is dropped
        // rather than retried.
        m_strNextAction = null;
    }

    /// <summary>
    /// フレームの処理
    /// </summary>
    protected void handleFrame()
    {
        // On reaching the frame time the counter restarts at 0 instead of subtracting, so
        // overshoot is dropped: with a 0.1 s frame and two 0.06 s updates the frame changes at
        // 0.12 s and the extra 0.02 s is lost.
        m_fElapseTime += Time.deltaTime;

        if (m_fElapseTime >= m_fCurFrameTime)
        {
            m_fElapseTime = 0;

            if (!m_bCurFrameEnd)
            {
                // Frames wrap: with 3 frames, index 2 increments to 3, which is not below Count,
                // so playback returns to frame 0.
                if (++m_iCurFrame >= m_listFrameData.Count)
                {
                    m_iCurFrame = 0;
                }

                setFrame();
                showFrame();
            }
            else 
            {
                m_state = State.End;
                // Invoking a copy and then subtracting it removes exactly the callbacks that ran,
                // so each fires once; any added during the call stay for the next end.
                doSpriteCallback callback = m_delEndCallback;

                if (callback != null)
                {
                    callback(gameObject);
                    m_delEndCallback -= callback;
                }
            }
        }
    }

    /// <summary>
    /// スプライトの初期化
    /// </summary>
    public void initSprite(XmlNode xmlSprite)
    {
        String strTexName = xmlSprite.Attributes["tex_name"].Value;
        Sprite[] arrSprite = Resources.LoadAll<Sprite>(strTexName);

        initSprite(xmlSprite, arrSprite);
    }

    /// <summary>
    /// スプライトの初期化
    /// </summary>
    public void initSprite(XmlNode xmlSprite, Sprite[] arrSprite)
    {
        // アクションリスト
        XmlNodeList listXmlAction = xmlSprite.SelectNodes("action");
        int iActionNum = listXmlAction.Count;

        Dictionary<String, ActionData> dictActionData = new Dictionary<String, ActionData>();

        for (int i = 0; i < iActionNum; i++)
        {
            XmlNode xmlAction = listXmlAction[i];
            string strAction = xmlAction.Attributes["id"].Value;
            // Frames are looked up by the ids "0", "1" and so on up to the child count minus one,
            // in that order, so list position equals that id.
            int iFrameNum = xmlAction.ChildNodes.Count;

            ActionData actionData = new ActionData();
            actionData.m_strAction = strAction;

            if (xmlAction.Attributes["frame"] != null)
            {
                // The optional "frame" attribute is the divisor initAction uses when m_bFrame is
                // set; without it the value stays 0.
                actionData.m_iFrameNum = int.Parse(xmlAction.Attributes["frame"].Value);
            }

            List<FrameData> listFrameData = new List<FrameData>();

            for (int j = 0; j < iFrameNum; j++)
            {
                XmlNode xmlFrame = XMLManager.getInstance().getElementById(xmlAction, j.ToString());

                FrameData frameData = new FrameData();
                frameData.m_iFrameId = int.Parse(xmlFrame.Attributes["frame"].Value);
                frameData.m_fWidth = float.Parse(xmlFrame.Attributes["w"].Value);
                frameData.m_fHeight = float.Parse(xmlFrame.Attributes["h"].Value);
                frameData.m_fPosX = float.Parse(xmlFrame.Attributes["x"].Value);
                frameData.m_fPosY = float.Parse(xmlFrame.Attributes["y"].Value);
                // "t" is read as milliseconds: t="250" gives 0.25 seconds.
                frameData.m_fTime = float.Parse(xmlFrame.Attributes["t"].Value) / 1000.0f;

                if (xmlFrame.Attributes["f"] != null)
                {
                    // The optional "f" count is multiplied by the per-unit time in setFrame when
                    // m_bFrame is set; without it the value stays 0.
                    frameData.m_iFrameNum = int.Parse(xmlFrame.Attributes["f"].Value);
                }

                if (xmlFrame.Attributes["is_end"] != null)
                {
                    frameData.m_bEnd = int.Parse(xmlFrame.Attributes["is_end"].Value) == 1;
                }

                listFrameData.Add(frameData);
            }

            actionData.m_listFrameData = listFrameData;
            // Dictionary.Add throws on a duplicate action id, ending the load before
            // m_dictActionData and m_arrSprite are replaced.
            dictActionData.Add(strAction, actionData);

            if (String.IsNullOrEmpty(m_strAction))
            {
                m_strAction = strAction;
            }
        }

        m_dictActionData = dictActionData;
        m_arrSprite = arrSprite;
        // m_strAction must name a loaded action here, since initAction reads it with the
        // dictionary indexer, which throws for a missing key.
        initAction();
    }

    /// <summary>
    /// スプライトの初期化
    /// </summary>
    public void initSprite()
    {
        XmlNode xmlSprite = XMLManager.getInstance().getElementById("sprite", m_strName);
        initSprite(xmlSprite);
    }

    /// <summary>
    /// アクションの初期化
    /// </summary>
    public void initAction()
    {
        m_iCurFrame = 0;
        m_fFrameTime = 0;

        ActionData actionData = m_dictActionData[m_strAction];
        m_listFrameData = actionData.m_listFrameData;

        // With no action time the XML times are used as they are. Without m_bFrame the time is
        // split evenly, 1.2 s over 4 frames giving 0.3 s each; with m_bFrame it is divided by the
        // action's "frame" count, 1.2 s over 12 giving 0.1 s per unit for setFrame.
        if( m_fActionTime > 0.0f )
        {
            if (!m_bFrame)
            {
                m_fFrameTime = m_fActionTime / m_listFrameData.Count;
            }
            else
            {
                m_fFrameTime = m_fActionTime / actionData.m_iFrameNum;
            }
        }

        setFrame();
        showFrame();
    }

    /// <summary>
    /// フレーム設定
    /// </summary>
    protected void setFrame()
    {
        m_frameData = m_listFrameData[m_iCurFrame];
        m_fCurFrameTime = m_frameData.m_fTime;

        if( m_fFrameTime > 0.0f )
        {
            if (!m_bFrame)
            {
                // This sets the time for the current play only; the shared FrameData stays as
                // loaded.
                m_fCurFrameTime = m_fFrameTime;
            }
            else
            {
                // Example: with 0.1 s per unit and f="3" this frame lasts 0.3 s; f missing or 0
                // gives 0, which makes it an end frame.
                m_fCurFrameTime = m_frameData.m_iFrameNum * m_fFrameTime;
            }
        }

        // A time of 0 or less counts as an end, so handleFrame stops on it at the next Update, the
        // elapsed time already being at least that value.
        m_bCurFrameEnd = m_frameData.m_bEnd || m_fCurFrameTime <= 0.0f;
    }

    /// <summary>
    /// フレーム表示
    /// </summary>
    protected void showFrame()
    {
        Vector3 vPos = gameObject.GetComponent<Transform>().localPosition;
        // The object needs a SpriteRenderer; the frame's x and y replace the local position while
        // z is kept.
        gameObject.GetComponent<SpriteRenderer>().sprite = m_arrSprite[m_frameData.m_iFrameId];
        gameObject.GetComponent<Transform>().localPosition = new Vector3(m_frameData.m_fPosX, m_frameData.m_fPosY, vPos.z );
    }

    /// <summary>
    /// 終了時コールバック
    /// </summary>
    public void addEndCallback(doSpriteCallback callback)
    {
        m_delEndCallback += callback;
    }

    /// <summary>
    /// 再生
    /// </summary>
    public void replay(float fTime)
    {
        m_fActionTime = fTime;
        initAction();
        m_state = State.Play;
    }

    /// <summary>
    /// 再生
    /// </summary>
    public void replay()
    {
        initAction();
        m_state = State.Play;
    }

    /// <summary>
    /// リセットの実行
    /// </summary>
    public void reset()
    {
        // Rewinds to and shows frame 0 but stays in End, so nothing plays until play or replay,
        // and chkNextAction accepts even the current action again.
        initAction();
        m_state = State.End;
    }

    /// <summary>
    /// 停止の実行
    /// </summary>
    public void stop()
    {
        m_state = State.End;
    }
    
    /// <summary>
    /// 再生の実行
    /// </summary>
    public void play()
    {
        m_state = State.Play;
    }

    /// <summary>
    /// アクションの変更
    /// </summary>
    public void changeAction(string strAction, float fTime, bool bFrame)
    {
        if (!string.IsNullOrEmpty(strAction))
        {
            // Only queues the change: m_bFrame and m_fActionTime take effect now, but the switch
            // happens in the next Update's chkNextAction. The playing action is ignored unless the
            // state is End, and unknown names are always ignored.
            if (m_state == State.End || !m_strAction.Equals(strAction))
            {
                if (m_dictActionData.ContainsKey(strAction))
                {
                    m_bFrame = bFrame;
                    m_fActionTime = fTime;
                    m_strNextAction = strAction;
                }
            }
        }
    }

    /// <summary>
    /// アクションの変更
    /// </summary>
    public void changeAction(string strAction )
    {
        // Passes time 0, so the new action uses the frame times from the XML.
        changeAction(strAction, 0.0f );
    }

    /// <summary>
    /// アクションの保有チェック
    /// </summary>
    public bool hasAction( string strAction )
    {
        return !string.IsNullOrEmpty(strAction) && m_dictActionData.ContainsKey(strAction);
    }

    /// <summary>
    /// アクションの変更
    /// </summary>
    public void changeAction(string strAction, float fTime)
    {
        changeAction(strAction, fTime, false);
    }
}
