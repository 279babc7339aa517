/*
 * Zone that carries a story id and a flag for whether it is shown.
 */
using UnityEngine;

public class StoryZoneData : ZoneData
{
	public int m_iStoryId;
	public bool m_bShow;
}
