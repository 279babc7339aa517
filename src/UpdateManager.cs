using UnityEngine;

/// <summary>
/// Asset update and asset-bundle access. For now every asset comes from Resources, so the update is
/// Done at once and bundle loading does nothing.
/// </summary>
public class UpdateManager
{
    public enum UpdateState
    {
        None,
        Download,
        Done
    }

    private static UpdateManager s_oInstance = null;

    public static UpdateManager getInstance()
    {
        if (s_oInstance == null)
        {
            s_oInstance = new UpdateManager();
        }
        return s_oInstance;
    }

    public UpdateState m_updateState = UpdateState.None;

    public void doUpdate()
    {
        m_updateState = UpdateState.Done;
    }

    public int getTotalNum()
    {
        return 0;
    }

    public int getProgress()
    {
        return 0;
    }

    public T getAsset<T>(string strName) where T : Object
    {
        return Resources.Load<T>(strName);
    }

    public Sprite[] getSpriteAsset(string strName)
    {
        return Resources.LoadAll<Sprite>(strName);
    }

    public bool hasAsset(string strName)
    {
        return Resources.Load(strName) != null;
    }

    // State stays Done, so callers that test it right after loading go on at once.
    public void loadAssetBundle(string[] arrAsset)
    {
    }

    public void unloadAssetBundle(string[] arrAsset)
    {
    }
}
