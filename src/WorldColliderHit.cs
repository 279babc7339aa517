/*
 * Tags a collider with its role and records when it touches a collider tagged Wall.
 */
using UnityEngine;

public class WorldColliderHit : MonoBehaviour
{
	public enum ColliderType
	{
		Wall = 0,
		Player,
		Monster,
		PBullet,
		MBullet,
		PEffect,
		MEffect,
	}
	
	public GameObject m_goParent;
	public ColliderType m_collType;
	public bool m_bHitWall = false;
	
	/// <summary>
	/// Both collision and trigger contacts set the flag when the other collider carries a
	/// Wall-tagged hit component. The flag stays true until clearHit, whatever touches later.
	/// </summary>
	void OnCollisionEnter2D(Collision2D coll2d)
	{
		WorldColliderHit hitObj2 = coll2d.collider.GetComponent<WorldColliderHit>();
		if (hitObj2 != null)
		{
			if (hitObj2.m_collType == ColliderType.Wall)
			{
				m_bHitWall = true;
			}
		}	
	}
	
	void OnTriggerEnter2D(Collider2D coll2d)
	{
		WorldColliderHit hitObj2 = coll2d.GetComponent<WorldColliderHit>();
		if (hitObj2 != null)
		{
			if (hitObj2.m_collType == ColliderType.Wall)
			{
				m_bHitWall = true;		
			}
		}	
	}
	
	public void clearHit()
	{
		m_bHitWall = false;
	}
}
