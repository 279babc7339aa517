using UnityEngine;

/// <summary>
/// 關卡鈕
/// </summary>
public class StageBtn : MonoBehaviour
{
	#region 宣告區
	//==================== 宣告區 =======================

	public int m_iChapterId; //章編號
	/// <summary>
	/// Chapter, section and stage ids together form the key passed to the battle and reward
	/// screens.
	/// </summary>
	public int m_iSectionId; //話編號
	public int m_iStageId; //節編號

	public int m_iEnergy; //戰鬥花費體力

	public GameObject m_goStar1; //1星物件
	public GameObject m_goStar2; //2星物件
	public GameObject m_goStar3; //3星物件

	public GameObject m_goNameText; //關名文字物件
	public GameObject m_goRuleText; //過關條件的文字物件
	public GameObject m_goRewardBtn; //過關獎勵鈕

	public GameObject m_goDifficultText; //關卡等級文字物件
	public GameObject m_goEpText; //關卡經驗文字物件

	/// <summary>
	/// Only open stages start a battle when tapped; closed ones are also drawn greyed.
	/// </summary>
	public bool m_bOpen; //關卡是否開啟
	public GameObject m_goCharIcon1; //人物1圖示物件
	public GameObject m_goCharIcon2; //人物2圖示物件
	public GameObject m_goCharIcon3; //人物3圖示物件
	public GameObject m_goCharIcon4; //人物4圖示物件

	//==================== 關於翻面 =======================
	
	public GameObject m_goFront; //正面
	/// <summary>
	/// Front and back are toggled as a pair, so exactly one is active at a time.
	/// </summary>
	public GameObject m_goBack; //反面

	//背面
	public GameObject m_goBackStar1; //1星物件
	/// <summary>
	/// Back stars mirror the front stars and show the same is_rule flags.
	/// </summary>
	public GameObject m_goBackStar2; //2星物件
	public GameObject m_goBackStar3; //3星物件

	//正面
	public GameObject m_goRuleText1; //過關條件的文字物件
	public GameObject m_goRuleText2; //過關條件的文字物件
	public GameObject m_goRuleText3; //過關條件的文字物件
	
	#endregion
}
