/*
 * Holds one player's row data and display objects, set and read by other code; it has no behaviour
 * of its own.
 */
using UnityEngine;

public class PlayerBar : MonoBehaviour {
	public int m_iAccId = 0;
	public int m_iAvatarId = 0;
	public int m_iReady = 0;
	public bool m_bLeader = false;
	
	public GameObject m_goAvatarSpr;
	public GameObject m_goStateSpr;
	
	public GameObject m_goNameText;
	public GameObject m_goLvText;
	
	public GameObject m_goLeader;
	
	public GameObject m_goKickBtn;
}
