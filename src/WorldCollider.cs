/*
 * Holds a collider object reference, which PlayerMap uses to link the player sprite to its
 * collider.
 */
using UnityEngine;

public class WorldCollider : MonoBehaviour
{
	public GameObject m_goColliderSpr;
}
