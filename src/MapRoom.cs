using UnityEngine;

/// <summary>
/// Room tile of UIMap2; holds the grid cell the tile was drawn at.
/// </summary>
public class MapRoom : MonoBehaviour
{
	public int m_iCoordX;
	public int m_iCoordY;
}
