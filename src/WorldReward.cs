/*
 * Component that only exposes a sprite GameObject reference for a reward.
 */
using UnityEngine;


public class WorldReward : MonoBehaviour 
{
	public GameObject				m_goSpr;
}
