/// <summary>
/// フレームデータ
/// </summary>
public class FrameData
{
    /// <summary>
    /// フレームID
    /// </summary>
    public int m_iFrameId;

    /// <summary>
    /// ポジションX
    /// </summary>
    public float m_fPosX;

    /// <summary>
    /// ポジションY
    /// </summary>
    public float m_fPosY;

    /// <summary>
    /// 幅
    /// </summary>
    public float m_fWidth;

    /// <summary>
    /// 高さ
    /// </summary>
    public float m_fHeight;

    /// <summary>
    /// 時間
    /// </summary>
    public float m_fTime;

    /// <summary>
    /// フレーム数
    /// </summary>
    public int m_iFrameNum;

    /// <summary>
    /// 終了
    /// </summary>
    public bool m_bEnd;
}
