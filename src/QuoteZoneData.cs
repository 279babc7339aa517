/*
 * Zone that holds a quote id, a grid position, a message and a shown flag.
 */
using UnityEngine;

public class QuoteZoneData : ZoneData
{
	public int m_iQuoteId;
	public int m_iPosX;
	public int m_iPosY;
	public string m_strMsg;
	public bool m_bShow;
	
	//区域邻接的墙面和其他区域构成的边
	public WallBounds m_wallBounds;
}
