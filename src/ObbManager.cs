using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Expansion data check at start-up. The data ships with the build, so doFetchObb only walks the
/// files listed in the "obb" table (&lt;obb&gt;&lt;file id="1" name="..."/&gt;...&lt;/obb&gt;), one a frame,
/// and then reports Done.
/// </summary>
public class ObbManager : MonoBehaviour
{
    public enum ObbState
    {
        None,
        Download,
        Done
    }

    public ObbState m_obbState = ObbState.None;

    private static ObbManager s_oInstance = null;

    private List<string> m_listFile;
    private int m_iProgress = 0;

    public ObbManager()
    {
        s_oInstance = this;
        m_listFile = new List<string>();
    }

    public static ObbManager getInstance()
    {
        if (s_oInstance == null)
        {
            s_oInstance = new GameObject("ObbManager").AddComponent<ObbManager>();
        }
        return s_oInstance;
    }

    /// <summary>
    /// Needs the "obb" table loaded first (GameStart.Awake). An empty list is Done at once.
    /// </summary>
    public void doFetchObb()
    {
        m_listFile.Clear();
        m_iProgress = 0;

        XmlNode xmlObb = XMLManager.getInstance().getElement("obb");
        foreach (XmlNode xmlFile in xmlObb.ChildNodes)
        {
            // Comments and whitespace have no attributes.
            if (xmlFile.Attributes == null || xmlFile.Attributes["name"] == null)
            {
                continue;
            }
            m_listFile.Add(xmlFile.Attributes["name"].Value);
        }

        m_obbState = (m_listFile.Count > 0) ? ObbState.Download : ObbState.Done;
    }

    public int getTotalNum()
    {
        return m_listFile.Count;
    }

    public int getProgress()
    {
        return m_iProgress;
    }

    void Update()
    {
        // One file a frame, so UIObb shows the count going up.
        if (m_obbState == ObbState.Download)
        {
            m_iProgress++;
            if (m_iProgress >= m_listFile.Count)
            {
                m_iProgress = m_listFile.Count;
                m_obbState = ObbState.Done;
            }
        }
    }
}
