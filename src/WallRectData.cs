/*
 * Wall rectangle record with an id, grid bounds and a direction string.
 */
using UnityEngine;

public class WallRectData
{
	public int m_iDataId;
	public Rect m_rcBounds;
	public string m_strDirect;
}
