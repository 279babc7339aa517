/*
 * Collects a zone's rectangles in grid and world units, keeps one bounding rect around all of
 * them, and picks random world points inside them.
 */
using System.Collections.Generic;
using UnityEngine;

public class ZoneData
{
	public List<Rect> m_listBounds;
	public List<Rect> m_listWorldBounds;
	public Rect m_rcWorldBounds;
	public Rect m_rcBounds;
	public GameObject m_goColliderSpr;
	
	public ZoneData()
	{
		m_listBounds = new List<Rect>();
		m_listWorldBounds = new List<Rect>();
		m_rcWorldBounds = new Rect();
	}
	
	/// <summary>
	/// While the union has zero width or height, the new rect replaces it, and later rects grow it.
	/// For example, (0,0,2,2) then (3,1,1,1) give a union from x 0 to 4 and y 0 to 2.
	/// </summary>
	public void addBounds(Rect rcBounds, float fCellSize)
	{
		m_listBounds.Add(rcBounds);
		Rect rcWorldBounds = new Rect(rcBounds.xMin * fCellSize, rcBounds.yMin * fCellSize, rcBounds.width * fCellSize, rcBounds.height * fCellSize);
		m_listWorldBounds.Add(rcWorldBounds);
		if (m_rcWorldBounds.width == 0 || m_rcWorldBounds.height == 0)
		{
			m_rcWorldBounds = new Rect(rcWorldBounds);
			m_rcBounds = new Rect(rcBounds);
			
		}
		else
		{
			m_rcWorldBounds = expandsBounds(m_rcWorldBounds, rcWorldBounds);
			m_rcBounds = expandsBounds(m_rcBounds, rcBounds);
		}
	}
	
	public Vector2 getRandPos()
	{
		int iLen = m_listWorldBounds.Count;
		// Needs at least one bounds. With three rects the float lies between 0 and 2 and rounds to
		// 0, 1 or 2, with indices 0 and 2 each covering half the range that 1 covers.
		int iRand = Mathf.RoundToInt(Random.Range(0f, iLen-1f));
		Rect rcWorldBounds = m_listWorldBounds[iRand];
		Vector2 v2RandPos = new Vector2(Random.Range(rcWorldBounds.xMin, rcWorldBounds.xMax), Random.Range(rcWorldBounds.yMin, rcWorldBounds.yMax));
		return v2RandPos;
	}
	
	/// <summary>
	/// Rect is a struct, so A is a copy. Setting each edge moves only that edge, and the grown copy
	/// is returned.
	/// </summary>
	protected Rect expandsBounds(Rect rcBoundsA, Rect rcBoundsB)
	{
		rcBoundsA.xMin = Mathf.Min(rcBoundsA.xMin, rcBoundsB.xMin);
		rcBoundsA.yMin = Mathf.Min(rcBoundsA.yMin, rcBoundsB.yMin);
		rcBoundsA.xMax = Mathf.Max(rcBoundsA.xMax, rcBoundsB.xMax);
		rcBoundsA.yMax = Mathf.Max(rcBoundsA.yMax, rcBoundsB.yMax);
		return rcBoundsA;
	}
}
