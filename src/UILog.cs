/*
 * Shows a list of log strings as stacked rows and closes itself when the close button is touched.
 * Start loads the row prefab, builds one row per entry of m_listLog, then attaches a click
 * listener. Rows are built only once, so m_listLog must be filled before Start runs, and later
 * changes to it are not drawn.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UILog : MonoBehaviour
{
    public GameObject m_goCloseBtn;
    public GameObject m_goContain;

    GameObject m_goLogBarPrefab;

    public List<String> m_listLog;

    private void Start()
    {
        m_goLogBarPrefab = Resources.Load<GameObject>("Prefabs/UIStory/LogBar");
        changePage();
        gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
    }

    protected void changePage()
    {
        LogBar logBar = null;
        GameObject goLogBar = null;
        int iLog = 0;
        string strLog = null;
        int iLogCount = m_listLog.Count;
        for ( iLog = 0; iLog < iLogCount; iLog ++ ) {
            strLog = m_listLog[iLog];

            goLogBar = (GameObject)Instantiate( m_goLogBarPrefab, new Vector3( 0f, 0f, 0f ), Quaternion.identity );
            // The parent is set before localPosition so that the position is relative to the
            // container.
            goLogBar.GetComponent<Transform>().parent = m_goContain.GetComponent<Transform>();
            // Rows step 195 units down from y -53, so row 0 sits at -53 and row 2 at -(2*195+53) =
            // -443.
            goLogBar.GetComponent<Transform>().localPosition = new Vector3( 70f, -( iLog * 195 + 53 ), -2f );
            goLogBar.GetComponent<Transform>().localScale = new Vector3( 1f, 1f, 1f );
            
            logBar = goLogBar.GetComponent<LogBar>();
            logBar.m_goMsgText.GetComponent<TextMesh>().text = strLog;
        }
    }

    protected void doTouchCallback(GameObject sender, TouchEvent evt)
    {
        // Clicks on any other target are ignored.
        if (evt.Target == m_goCloseBtn)
        {
            Destroy( this.gameObject );
        }
    }

}
