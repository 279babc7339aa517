using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of idle clones keyed by name (e.g. "PBullet1"). Objects are inactive while pooled and
/// active again when popped; the caller sets parent and position after popping.
/// </summary>
public class ObjectPool
{
    private static ObjectPool s_oInstance = null;

    public static ObjectPool getInstance()
    {
        if (s_oInstance == null)
        {
            s_oInstance = new ObjectPool();
        }
        return s_oInstance;
    }

    // Sets up a new clone (sprite etc.) and returns it.
    public delegate GameObject doInitCallback(GameObject goClone);

    private Dictionary<string, List<GameObject>> m_dictPool = new Dictionary<string, List<GameObject>>();

    public void initPool(string strKey, string strPrefab, int iNum, doInitCallback callback)
    {
        for (int i = 0; i < iNum; i++)
        {
            addObject(strKey, strPrefab, callback);
        }
    }

    public void addObject(string strKey, string strPrefab, doInitCallback callback)
    {
        GameObject goPrefab = Resources.Load<GameObject>(strPrefab);
        GameObject goClone = (GameObject)Object.Instantiate(goPrefab);
        if (callback != null)
        {
            goClone = callback(goClone);
        }
        pushObject(strKey, goClone);
    }

    /// <summary>
    /// Idle objects under the key; 0 for an unknown key. Destroyed ones are dropped first.
    /// </summary>
    public int getObjectNum(string strKey)
    {
        if (!m_dictPool.ContainsKey(strKey))
        {
            return 0;
        }
        List<GameObject> listObject = m_dictPool[strKey];
        listObject.RemoveAll(go => go == null);
        return listObject.Count;
    }

    /// <summary>
    /// Returns null when the pool is empty.
    /// </summary>
    public GameObject popObject(string strKey)
    {
        if (getObjectNum(strKey) <= 0)
        {
            return null;
        }
        List<GameObject> listObject = m_dictPool[strKey];
        GameObject goObject = listObject[listObject.Count - 1];
        listObject.RemoveAt(listObject.Count - 1);
        goObject.SetActive(true);
        return goObject;
    }

    public void pushObject(string strKey, GameObject goObject)
    {
        if (!m_dictPool.ContainsKey(strKey))
        {
            m_dictPool.Add(strKey, new List<GameObject>());
        }
        goObject.SetActive(false);
        m_dictPool[strKey].Add(goObject);
    }

    /// <summary>
    /// Destroys every pooled object; objects popped and not pushed back are left to their owners.
    /// </summary>
    public void clearPool()
    {
        foreach (List<GameObject> listObject in m_dictPool.Values)
        {
            foreach (GameObject goObject in listObject)
            {
                if (goObject != null)
                {
                    Object.Destroy(goObject);
                }
            }
        }
        m_dictPool.Clear();
    }
}
