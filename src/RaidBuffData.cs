/*
 * Plain data record for a buff: ids, type string, duration, period.
 */
using UnityEngine;

public class RaidBuffData
{
    public int m_iBuffId;
    public int m_iSprId;
    public string m_strType;
    public float m_fDuration;
    public float m_fPeriod;
}
