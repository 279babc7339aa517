using UnityEngine;

/// <summary>
/// Win screen after a battle; GameMain.showWinUI fills the fields.
/// </summary>
public class UIWin : MonoBehaviour
{
	public int m_iMoney;
	public int m_iDropMoney;
	public int m_iExp;
	public int m_iMaxEnergy;
	public int m_iMaxCost;
	public int m_iNextChar;
	public JSONArray m_jArrItem;
}
