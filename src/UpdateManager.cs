using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Asset update and asset-bundle access. The bundles ship with the build; the "bundle" table names
/// each bundle and the assets it holds (paths under Resources). doUpdate brings in the bundles
/// marked update="1" one a frame, counting progress for UIUpdate, then reports Done; the others are
/// loaded when a map or story asks for them. An asset is found only while a bundle holding it is
/// loaded.
/// </summary>
public class UpdateManager : MonoBehaviour
{
    public enum UpdateState
    {
        None,
        Download,
        Done
    }

    private static UpdateManager s_oInstance = null;

    public UpdateState m_updateState = UpdateState.None;

    //バンドル一覧 (名前 -> アセット)
    private Dictionary<string, List<string>> m_dictBundle = new Dictionary<string, List<string>>();
    //ロード済みバンドル (同じ名前は何度でも)
    private List<string> m_listLoaded = new List<string>();
    //更新するバンドル
    private List<string> m_listUpdate = new List<string>();
    private int m_iProgress = 0;

    public static UpdateManager getInstance()
    {
        if (s_oInstance == null)
        {
            GameObject goUpdate = new GameObject("UpdateManager");
            DontDestroyOnLoad(goUpdate);
            s_oInstance = goUpdate.AddComponent<UpdateManager>();
        }
        return s_oInstance;
    }

    /// <summary>
    /// Reads the bundle table and starts bringing in the update bundles; an empty list is Done at once.
    /// </summary>
    public void doUpdate()
    {
        m_dictBundle.Clear();
        m_listUpdate.Clear();
        m_iProgress = 0;

        XmlNode xmlBundleRoot = XMLManager.getInstance().loadAndGetElement("bundle");
        foreach (XmlNode xmlBundle in xmlBundleRoot.SelectNodes("asset_bundle"))
        {
            string strName = xmlBundle.Attributes["name"].Value;
            List<string> listAsset = new List<string>();
            foreach (XmlNode xmlAsset in xmlBundle.SelectNodes("asset"))
            {
                listAsset.Add(xmlAsset.Attributes["name"].Value);
            }
            m_dictBundle[strName] = listAsset;

            if (xmlBundle.Attributes["update"] != null && xmlBundle.Attributes["update"].Value == "1")
            {
                m_listUpdate.Add(strName);
            }
        }

        m_updateState = (m_listUpdate.Count > 0) ? UpdateState.Download : UpdateState.Done;
    }

    void Update()
    {
        // One bundle a frame, so UIUpdate shows the count going up.
        if (m_updateState == UpdateState.Download)
        {
            m_listLoaded.Add(m_listUpdate[m_iProgress]);
            m_iProgress++;
            if (m_iProgress >= m_listUpdate.Count)
            {
                m_updateState = UpdateState.Done;
            }
        }
    }

    public int getTotalNum()
    {
        return m_listUpdate.Count;
    }

    public int getProgress()
    {
        return m_iProgress;
    }

    public bool hasAsset(string strName)
    {
        foreach (string strBundle in m_listLoaded)
        {
            if (m_dictBundle.ContainsKey(strBundle) && m_dictBundle[strBundle].Contains(strName))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Null, with a log line, for an asset no loaded bundle holds.
    /// </summary>
    public T getAsset<T>(string strName) where T : Object
    {
        if (!hasAsset(strName))
        {
            Debug.Log("UpdateManager: no loaded bundle holds " + strName);
            return null;
        }
        return Resources.Load<T>(strName);
    }

    /// <summary>
    /// The sprites of a sheet, in the order the sprite tables index them.
    /// </summary>
    public Sprite[] getSpriteAsset(string strName)
    {
        return Resources.LoadAll<Sprite>(strName);
    }

    /// <summary>
    /// Loads at once, so the state stays Done for callers that test it in the same frame.
    /// </summary>
    public void loadAssetBundle(string[] arrAsset)
    {
        foreach (string strBundle in arrAsset)
        {
            if (!m_dictBundle.ContainsKey(strBundle))
            {
                Debug.Log("UpdateManager: no bundle " + strBundle);
            }
            m_listLoaded.Add(strBundle);
        }
    }

    public void unloadAssetBundle(string[] arrAsset)
    {
        foreach (string strBundle in arrAsset)
        {
            m_listLoaded.Remove(strBundle);
        }
    }
}
