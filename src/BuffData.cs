/*
 * Plain data record for one buff: ids, name and text, duration and tick period with their elapsed
 * timers, harm flag, damage and effect XML.
 */
using UnityEngine;
using System.Xml;

public class BuffData {

	public bool m_bRaid = false;

	public int m_iBuffId;
	public int m_iSprId;
	
	public string m_strName;
	
	public float m_fDuration = 0f;
	public float m_fPeriod = 0f;
	
	public string m_strBuffType;
	
	public bool m_bHarm = false;
	
	public float m_fDurationElapseTime = 0f;
	public float m_fPeriodElapseTime = 0f;
	
	public XmlNode m_xmlEffect;
	
	public float m_fDmg = 0f;
	public string m_strDes;
	
}
