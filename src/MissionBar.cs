/*
 * Holds, as public fields, the display objects and buttons of one mission row and that mission's
 * data: id, name, type, progress count and maximum, reward array and state.
 */
using UnityEngine;

public class MissionBar : MonoBehaviour {
	public GameObject m_goNameText;
	public GameObject m_goNumText;
	public GameObject m_goPoint;
	public GameObject m_goMoney;
	public GameObject m_goExp;

	public GameObject m_goGetBtn;
	public GameObject m_goGoBtn;
	public GameObject m_goDone;

	public GameObject m_goMoneyText;
	public GameObject m_goPointText;
	public GameObject m_goExpText;

	public int m_iMissionId = 0;

	public string m_strName;
	public string m_strType;
	public int m_iNum;
	public int m_iMaxNum;
	public JSONArray m_jArrReward;

	public string m_strState;
}
