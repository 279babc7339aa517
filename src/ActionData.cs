using System.Collections.Generic;

/// <summary>
/// アクションデータクラス
/// </summary>
public class ActionData
{
    /// <summary>
    /// フレーム数
    /// </summary>
    public int m_iFrameNum;

    /// <summary>
    /// アクション
    /// </summary>
    public string m_strAction;

    /// <summary>
    /// フレームデータリスト
    /// </summary>
    public List<FrameData> m_listFrameData;
}
