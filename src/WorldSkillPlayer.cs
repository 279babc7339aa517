/*
 * Component holding a sprite, an effect object and the current skill stage, which starts as None.
 */
using UnityEngine;

public class WorldSkillPlayer : MonoBehaviour
{
	public enum SkillState
	{
		None = 0,
		Cast,
		Release,
		Trap,
		Hit
	}

	public GameObject m_goSpr = null;
	public GameObject m_goEffect = null;

	/* [Skill Variables] */

	public SkillState m_skillState = SkillState.None;
}
