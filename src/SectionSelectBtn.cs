using UnityEngine;

/// <summary>
/// 話選擇鈕
/// </summary>
public class SectionSelectBtn : MonoBehaviour
{
	#region 宣告區
	//==================== 宣告區 =======================
	
	public int m_iSectionId = 0; //話編號
	/// <summary>
	/// Set from whether the server location list has any stage in this section.
	/// </summary>
	public bool m_bOpen = false; //話是否開啟
	public GameObject m_goSectionSpr; //話圖片物件
	public GameObject m_goSectionText; //關卡文字物件
	
	#endregion
}
