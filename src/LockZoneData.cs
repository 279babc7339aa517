/*
 * Zone data carrying a lock id, lock flag, wall bounds and sprite.
 */
using UnityEngine;

public class LockZoneData: ZoneData
{
    public int m_iLockId;
    public bool m_bLock;
    public WallBounds m_wallBounds;
    public GameObject m_goLockSpr;
}
