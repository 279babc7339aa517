/*
 * Data holder for one raid entry: its raid id, energy value and the objects for stars, texts,
 * character icons and front and back faces, all assigned from outside.
 */
using UnityEngine;

public class RaidBtn : MonoBehaviour {
	public int m_iRaidId = 0;
	public int m_iEnergy = 0;
	
	public GameObject m_goStar1;
	public GameObject m_goStar2;
	public GameObject m_goStar3;
	
	public GameObject m_goBackStar1;
	public GameObject m_goBackStar2;
	public GameObject m_goBackStar3;
	
	public GameObject m_goNameText;
	public GameObject m_goRuleText;
	public GameObject m_goEpText;
	
	public GameObject m_goCharIcon1;
	public GameObject m_goCharIcon2;
	public GameObject m_goCharIcon3;
	public GameObject m_goCharIcon4;
	
	public GameObject m_goBack;
	public GameObject m_goFront;
	
	public GameObject m_goRuleText1;
	public GameObject m_goRuleText2;
	public GameObject m_goRuleText3;
}
