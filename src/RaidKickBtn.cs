/*
 * Marks a kick button and holds the player bar object it belongs to.
 */
using UnityEngine;

public class RaidKickBtn : MonoBehaviour {
	public GameObject m_goPlayerBar;
}
