/*
 * Holds a bullet's sprites, id, rotation, distances, attack distance (default 64) and speed
 * (default 640).
 */
using UnityEngine;

public class WorldBullet : MonoBehaviour
{
    public GameObject m_goMonsterSpr;
    public GameObject m_goSpr;

    public int m_iBulletId;
    public float m_fRotate;

    public float m_fDistance;
    public float m_fTotalDis;

    public float m_fAtkDis = 64f;

    public float m_fSpeed = 640f;
}
