using UnityEngine;

/// <summary>
/// Room tile of UIMap2; holds the grid cell the tile was drawn at, which UIMap2 reads back to
/// place the corridor and the next room beside it.
/// </summary>
public class MapRoom : MonoBehaviour
{
	// グリッド座標
	public int m_iCoordX;
	public int m_iCoordY;
}
