/*
 * Describes a wall or obstacle rectangle in grid cells and in world units, with a shape class
 * derived from its size.
 */
using UnityEngine;

//壁、障害物
public class WallBounds
{
	public enum WallType
	{
		Wall = 0,
		Obstacle,
		TopConnect,
		BotConnect,
		LeftConnect,
		RightConnect,
	}
	
	public enum Type
	{
		Vertical = 1,
		Horizontal,
		Individual,
	}
	
	public Rect m_rcBounds;
	public Rect m_rcWorldBounds;
	public WallBounds.WallType m_wallType;
	public WallBounds.Type m_type = WallBounds.Type.Individual;
	
	/// <summary>
	/// The world rect is the grid rect scaled by cell size. Width is checked before height: 1x1 is
	/// Individual, and width 3 gives Vertical even when the height is also above 1. Height 3 with
	/// width 1 gives Horizontal, and any other size, such as width 0, keeps Individual.
	/// </summary>
	public WallBounds(Rect rcBounds, float fCellSize)
	{
		m_rcBounds = rcBounds;
		m_rcWorldBounds = new Rect(rcBounds.xMin * fCellSize, rcBounds.yMin * fCellSize, rcBounds.width * fCellSize, rcBounds.height * fCellSize);
		int iWidth = Mathf.RoundToInt(rcBounds.width);
		int iHeight = Mathf.RoundToInt(rcBounds.height);
		if (iWidth == 1 && iHeight == 1)
		{
			m_type = Type.Individual;
		}
		else if (iWidth > 1)
		{
			m_type = Type.Vertical;
		}
		else if (iHeight > 1)
		{
			m_type = Type.Horizontal;
		}
	}
	
	
}
