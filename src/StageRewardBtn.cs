using UnityEngine;

/// <summary>
/// 關卡獎勵按鈕
/// </summary>
public class StageRewardBtn : MonoBehaviour
{
	#region 宣告區
	//==================== 宣告區 =======================

	public GameObject m_goParent; //父物件（關卡按鈕）

	#endregion
}
