using UnityEngine;

/// <summary>
/// Bag page under UIMain, opened from the bag button and the equip, upgrade and exchange pages.
/// </summary>
public class BagPage : MonoBehaviour
{
	/// <summary>
	/// Same contract as the other pages: true keeps the loading screen up until the page calls
	/// UIMain.doPageInEnd.
	/// </summary>
	public bool doPageIn(bool bMain)
	{
		return false;
	}
}
