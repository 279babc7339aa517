using UnityEngine;

/// <summary>
/// Menu for an equipped item, opened by GameMain.showDetailMenuUI (a long press on a slot of
/// EquipPage): the item's detail, or the bag to change the slot it is worn in.
/// </summary>
public class UIDetailMenu : MonoBehaviour
{
	public BagItemData m_bagItemData;
	public GameObject m_goDetailBtn;
	public GameObject m_goChangeBtn;
	public GameObject m_goCloseBtn;
	private GameMain m_gameMain;

	void Start()
	{
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
	}

	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if (evt.Target == m_goDetailBtn) {
			m_gameMain.showDetailUI(m_bagItemData);
		} else if (evt.Target == m_goChangeBtn) {
			AccData.getInstance().m_equipState = getEquipState(m_bagItemData.m_itemData);
			m_gameMain.m_goUIMain.GetComponent<UIMain>().changePage(UIMain.UIPage.Bag);
		} else if (evt.Target != m_goCloseBtn) {
			return;
		}
		Destroy(gameObject);
	}

	/// <summary>
	/// The slot the item is worn in: a skill by active or passive, gear by its type (Weap to
	/// Ornament have the same numbers in both enums).
	/// </summary>
	protected AccData.EquipState getEquipState(ItemData itemData)
	{
		if (itemData.m_itemType == ItemData.ItemType.Skill) {
			return (((SkillData)itemData).m_skillType == SkillData.SkillType.Active) ? AccData.EquipState.Active : AccData.EquipState.Passive;
		}
		return (AccData.EquipState)(int)itemData.m_itemType;
	}
}
