/*
 * Plain data pair: a skill flag and a direction vector.
 */
using System;
using UnityEngine;

public class RaidAttackData
{
    public Boolean m_bSkill;
    public Vector3 m_vDirect;
}
