/*
 * Plain data holders for map layout: connections, door zones, floor rectangles, corridor bounds,
 * and corridor nodes with a parent link, a score and a direction.
 */
using UnityEngine;

public class ConnectData {
	public bool m_bVertical;
	public string m_strDirect;
	public Rect m_rcBounds;
}

public class DoorZoneData : ZoneData {
	public int m_iDoorId;
	public int m_iPosX;
	public int m_iPosY;
	public string m_strDirect;
	public bool m_bLock;
	public WallBounds m_wallBounds;
	public GameObject m_goDoorSpr;
}

public class FloorRectData {
	public int m_iDataId;
	public Rect m_rcBounds;
}

public class CorridorBounds {
	public bool m_bCorner;
	public string m_strDirect;
	public Rect m_rcBounds = new Rect();

	public CorridorBounds(Rect rcBounds, string strDirect) : base() {
		m_rcBounds = rcBounds;
		m_strDirect = strDirect;
	}
}

public class CorridorNode {
	public CorridorNode m_parentNode;
	public float m_fScore;
	public Vector2 m_v2Pos;
	public Vector2 m_v2TexelPos;
	public bool m_bVertical;
	public Rect m_rcBounds;
	public string m_strDirect;

	/// <summary>
	/// Creates a node with a null direction.
	/// </summary>
	public CorridorNode(Vector2 v2Pos, Rect rcBounds) : this(v2Pos, rcBounds, null) {

	}

	public CorridorNode(Vector2 v2Pos, Rect rcBounds, string strDirect) : base() {
		m_v2Pos = new Vector2(v2Pos.x, v2Pos.y);
		// Offset by half a unit on both axes, so (3, 4) gives (2.5, 3.5).
		m_v2TexelPos = new Vector2(v2Pos.x-0.5f, v2Pos.y-0.5f);
		m_rcBounds = new Rect(rcBounds);
		// Vertical whenever the bounds are wider than one unit; width 2 gives true, and width 1
		// gives false.
		m_bVertical = m_rcBounds.width > 1;
		m_strDirect = strDirect;
	}
}
