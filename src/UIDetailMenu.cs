using UnityEngine;

/// <summary>
/// Menu for an equipped item, opened by GameMain.showDetailMenuUI.
/// </summary>
public class UIDetailMenu : MonoBehaviour
{
	public BagItemData m_bagItemData;
}
