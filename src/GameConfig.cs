using UnityEngine;

/// <summary>
/// Process-wide settings held in a lazily created singleton. Each scene's Awake re-points the stage
/// and the main camera; the other fields keep their defaults unless a host changes them.
/// </summary>
public class GameConfig
{
    private static GameConfig s_oInstance = null;

    public static GameConfig getInstance()
    {
        if (s_oInstance == null)
        {
            s_oInstance = new GameConfig();
        }
        return s_oInstance;
    }

    // The object carrying GameStart or GameMain in the current scene.
    public GameObject m_goStage = null;
    // The UI camera; SimpleBtn raycasts through it.
    public Camera m_mainCamera = null;

    // m_strVersion is compared with the server; m_strShowVersion is display text only.
    public string m_strVersion = null;
    public string m_strShowVersion = null;

    // Design resolution, portrait 640x960.
    public float m_gameW = 640;
    public float m_gameH = 960;

    public bool m_bMute = false;
    // False: the base tables load from Resources/Values instead of asset bundles.
    public bool m_bAssetBundle = false;

    // Game server (JSClient, TCP), raid relay (JSRaidClient, UDP) and account gateway (GSAppGateway).
    public string m_strServerIp = "203.0.113.10";
    public int m_iServerPort = 7098;
    public int m_iRaidServerPort = 7099;
    public string m_strGateway = "http://www.gateway.example/apps/";

    public GameObject Stage {
        get {
            return m_goStage;
        }
    }
}
