/*
 * Fills a skill card's detail panel from m_bagItemData, which must be set before Start and must
 * hold a SkillData, since the direct cast otherwise throws. The skill's XML node, found by
 * m_iSkillId, supplies text for four element panels. A card of CharType None fills all four
 * panels; any other type hides all of them and shows only its own panel, moved to a common slot.
 * Active skills prefix each text with the matching stat attribute; other skills prefix it with the
 * des of the node's start child. Only the enter button closes the panel.
 */
using UnityEngine;
using System.Xml;

public class UISkillDetail : MonoBehaviour
{
	public GameObject m_goNameText; // 檢查屬性資訊
	public GameObject m_goExpBar; // 精通度
	public GameObject m_goCostText; // 負重

	public GameObject m_goFire;
	public GameObject m_goWater;
	public GameObject m_goWind;
	public GameObject m_goEarth;

	public GameObject m_goFireDesText;
	public GameObject m_goWaterDesText;
	public GameObject m_goWindDesText;
	public GameObject m_goEarthDesText;
				
	public GameObject m_goBPText;
	public GameObject m_goExpNeedText;
	public GameObject m_goLvText; // 卡片Level
	public GameObject m_goStar1;
	public GameObject m_goStar2;
	public GameObject m_goStar3;
	public GameObject m_goStar4;
	public GameObject m_goStar5;

	public GameObject m_goInfo;
	/// <summary>
	/// Start replaces this with a fresh ItemBtn instance under m_goInfo, so any value assigned
	/// beforehand is discarded.
	/// </summary>
	public GameObject m_goItemBtn;

	public BagItemData m_bagItemData;

	private GameObject m_goItemBtnPrefab;

	public GameObject m_goEnterBtn;

	/// <summary>
	/// Empty constructor; Unity creates the component, and all setup happens in Start.
	/// </summary>
	public UISkillDetail(){
	}

	private void Start () {
		// Load Prefab
		m_goItemBtnPrefab = Resources.Load<GameObject>("Prefabs/UIBag/ItemBtn");

		GameObject goItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		goItemBtn.GetComponent<Transform>().parent = m_goInfo.GetComponent<Transform>();
		goItemBtn.GetComponent<Transform>().localPosition = new Vector3 (10, (113f * -1f) ,-1);
		goItemBtn.GetComponent<Transform>().localScale = new Vector3 (0.8f, 0.8f, 0.8f);
		m_goItemBtn = goItemBtn;

		ItemManager.getInstance().setItemSpr (m_goItemBtn, m_bagItemData);
		m_goItemBtn.GetComponent<BagItemBtn> ().m_goCostText.SetActive (false);
		m_goItemBtn.GetComponent<BagItemBtn> ().m_goLvText.SetActive (false);
		m_goItemBtn.GetComponent<BagItemBtn> ().m_goStar.SetActive (false);
		m_goItemBtn.GetComponent<BagItemBtn> ().m_goBPText.SetActive (false);
		// Every overlay on the icon is hidden, including the new-item marker; this panel's own
		// objects draw the stars and cost.
		m_goItemBtn.GetComponent<BagItemBtn> ().m_goNew.SetActive (false);
		// Star N is active only when the item has at least N stars. For example, 3 stars turns on
		// 1–3 and turns off 4–5; above 5 all five show.
		m_goStar1.SetActive (m_bagItemData.m_itemData.m_iStar >= 1 ? true : false);
		m_goStar2.SetActive (m_bagItemData.m_itemData.m_iStar >= 2 ? true : false);
		m_goStar3.SetActive (m_bagItemData.m_itemData.m_iStar >= 3 ? true : false);
		m_goStar4.SetActive (m_bagItemData.m_itemData.m_iStar >= 4 ? true : false);
		m_goStar5.SetActive (m_bagItemData.m_itemData.m_iStar >= 5 ? true : false);

		SkillData pSkillData = (SkillData)m_bagItemData.m_itemData;

		// For Active skills the node needs sp, tp, mp and rp attributes. It also needs fire,
		// water, wind and earth children, plus start for other skills, each with a des attribute.
		XmlNode pNodeSkill = XMLManager.getInstance ().getElementById ("skill", pSkillData.m_iSkillId.ToString());

		// Reused for every panel's text; each assignment overwrites the previous string before it
		// is displayed.
		string strDes = null;

		// 角色技能
		if (pSkillData.m_charType == EquipData.CharType.None) {
			// 主功能
			if (pSkillData.m_skillType == SkillData.SkillType.Active) {
				// None-type card with Active skill: all four panels are filled, each prefixed
				// with its own stat from the skill node (fire=SP, water=TP, wind=MP, earth=RP).
				XmlNode pNodePower = XMLManager.getInstance().getElementById( pNodeSkill, "fire");
				strDes = "SP:" + pNodeSkill.Attributes ["sp"].Value + "\n" + pNodePower.Attributes ["des"].Value;
				// Each text passes through breakLine with 22 before it reaches the TextMesh; every
				// panel in both branches uses the same value.
				strDes = GeneralManager.getInstance ().breakLine (strDes, 22);
				m_goFireDesText.GetComponent<TextMesh> ().text = strDes;

				XmlNode pNodeSpeed = XMLManager.getInstance().getElementById( pNodeSkill, "water");
				strDes = "TP:" + pNodeSkill.Attributes ["tp"].Value + "\n" + pNodeSpeed.Attributes ["des"].Value;
				strDes = GeneralManager.getInstance ().breakLine (strDes, 22);
				m_goWaterDesText.GetComponent<TextMesh> ().text = strDes;

				XmlNode pNodeMax = XMLManager.getInstance().getElementById( pNodeSkill, "wind");
				strDes = "MP:" + pNodeSkill.Attributes ["mp"].Value + "\n" + pNodeMax.Attributes ["des"].Value;
				strDes = GeneralManager.getInstance ().breakLine (strDes, 22);
				m_goWindDesText.GetComponent<TextMesh> ().text = strDes;

				XmlNode pNodeRange = XMLManager.getInstance().getElementById( pNodeSkill, "earth");
				strDes = "RP:" + pNodeSkill.Attributes ["rp"].Value + "\n" + pNodeRange.Attributes ["des"].Value;
				strDes = GeneralManager.getInstance ().breakLine (strDes, 22);
				m_goEarthDesText.GetComponent<TextMesh> ().text = strDes;
			} 
			// 屬性技能
			else {
				// Non-Active skills share one start description across all four panels, each
				// followed by that element's own des. For example, start des "A" and fire des "B"
				// give "A\nB" before breakLine.
				XmlNode pNodeStart  = XMLManager.getInstance().getElementById( pNodeSkill, "start");
				XmlNode pNodePower = XMLManager.getInstance().getElementById( pNodeSkill, "fire");
				strDes = pNodeStart.Attributes ["des"].Value + "\n" +  pNodePower.Attributes ["des"].Value;
				strDes = GeneralManager.getInstance ().breakLine (strDes, 22);
				m_goFireDesText.GetComponent<TextMesh> ().text = strDes;

				XmlNode pNodeSpeed = XMLManager.getInstance().getElementById( pNodeSkill, "water");
				strDes = pNodeStart.Attributes ["des"].Value + "\n" +  pNodeSpeed.Attributes ["des"].Value;
				strDes = GeneralManager.getInstance ().breakLine (strDes, 22);
				m_goWaterDesText.GetComponent<TextMesh> ().text = strDes;

				XmlNode pNodeMax = XMLManager.getInstance().getElementById( pNodeSkill, "wind");
				strDes = pNodeStart.Attributes ["des"].Value + "\n" +  pNodeMax.Attributes ["des"].Value;
				strDes = GeneralManager.getInstance ().breakLine (strDes, 22);
				m_goWindDesText.GetComponent<TextMesh> ().text = strDes;

				XmlNode pNodeRange = XMLManager.getInstance().getElementById( pNodeSkill, "earth");
				strDes = pNodeStart.Attributes ["des"].Value + "\n" +  pNodeRange.Attributes ["des"].Value;
				strDes = GeneralManager.getInstance ().breakLine (strDes, 22);
				m_goEarthDesText.GetComponent<TextMesh> ().text = strDes;
			}

		} else {
			// All four panels are hidden first, so a CharType other than Fire, Water, Wind or
			// Earth leaves none visible.
			m_goFire.SetActive (false);
			m_goWater.SetActive (false);
			m_goWind.SetActive (false);
			m_goEarth.SetActive (false);

			// 主功能
			if (pSkillData.m_skillType == SkillData.SkillType.Active) {
				// At most one of these four branches matches, and it makes its own panel active
				// again after the hide above.
				if (pSkillData.m_charType == EquipData.CharType.Fire) {
					m_goFire.SetActive (true);
					// The single visible panel moves to (14, -270) whatever its element, so it
					// always takes the same slot; in the None branch the panels keep the positions
					// they already have.
					m_goFire.GetComponent<Transform> ().localPosition = new Vector3 (14f, -270f, -1f);
					XmlNode pNodePower = XMLManager.getInstance ().getElementById (pNodeSkill, "fire");
					// The text matches the same panel in the None branch: the stat prefix from the
					// skill node, then the element's des.
					strDes = "SP:" + pNodeSkill.Attributes ["sp"].Value + "\n" + pNodePower.Attributes ["des"].Value;
					strDes = GeneralManager.getInstance ().breakLine (strDes, 22);
					m_goFireDesText.GetComponent<TextMesh> ().text = strDes;
				} else if (pSkillData.m_charType == EquipData.CharType.Water) {
					m_goWater.SetActive (true);
					m_goWater.GetComponent<Transform> ().localPosition = new Vector3 (14f, -270f, -1f);
					XmlNode pNodeSpeed = XMLManager.getInstance ().getElementById (pNodeSkill, "water");
					strDes = "TP:" + pNodeSkill.Attributes ["tp"].Value + "\n" + pNodeSpeed.Attributes ["des"].Value;
					strDes = GeneralManager.getInstance ().breakLine (strDes, 22);
					m_goWaterDesText.GetComponent<TextMesh> ().text = strDes;
				} else if (pSkillData.m_charType == EquipData.CharType.Wind) {
					m_goWind.SetActive (true);
					m_goWind.GetComponent<Transform> ().localPosition = new Vector3 (14f, -270f, -1f);
					XmlNode pNodeMax = XMLManager.getInstance ().getElementById (pNodeSkill, "wind");
					strDes = "MP:" + pNodeSkill.Attributes ["mp"].Value + "\n" + pNodeMax.Attributes ["des"].Value;
					strDes = GeneralManager.getInstance ().breakLine (strDes, 22);
					m_goWindDesText.GetComponent<TextMesh> ().text = strDes;
				} else if (pSkillData.m_charType == EquipData.CharType.Earth) {
					m_goEarth.SetActive (true);
					m_goEarth.GetComponent<Transform> ().localPosition = new Vector3 (14f, -270f, -1f);
					XmlNode pNodeRange = XMLManager.getInstance ().getElementById (pNodeSkill, "earth");
					strDes = "RP:" + pNodeSkill.Attributes ["rp"].Value + "\n" + pNodeRange.Attributes ["des"].Value;
					strDes = GeneralManager.getInstance ().breakLine (strDes, 22);
					m_goEarthDesText.GetComponent<TextMesh> ().text = strDes;
				}
			} else {
				// The start node is fetched once here and reused by whichever element branch
				// matches.
				XmlNode pNodeStart  = XMLManager.getInstance().getElementById( pNodeSkill, "start");
				if (pSkillData.m_charType == EquipData.CharType.Fire) {
					// This mirrors the Active branch above except for the text prefix, which is
					// the start des instead of a stat.
					m_goFire.SetActive (true);
					m_goFire.GetComponent<Transform> ().localPosition = new Vector3 (14f, -270f, -1f);
					XmlNode pNodePower = XMLManager.getInstance ().getElementById (pNodeSkill, "fire");
					strDes = pNodeStart.Attributes ["des"].Value + "\n" +  pNodePower.Attributes ["des"].Value;
					strDes = GeneralManager.getInstance ().breakLine (strDes, 22);
					m_goFireDesText.GetComponent<TextMesh> ().text = strDes;
				} else if (pSkillData.m_charType == EquipData.CharType.Water) {
					m_goWater.SetActive (true);
					m_goWater.GetComponent<Transform> ().localPosition = new Vector3 (14f, -270f, -1f);
					XmlNode pNodeSpeed = XMLManager.getInstance ().getElementById (pNodeSkill, "water");
					strDes = pNodeStart.Attributes ["des"].Value + "\n" +  pNodeSpeed.Attributes ["des"].Value;
					strDes = GeneralManager.getInstance ().breakLine (strDes, 22);
					m_goWaterDesText.GetComponent<TextMesh> ().text = strDes;
				} else if (pSkillData.m_charType == EquipData.CharType.Wind) {
					m_goWind.SetActive (true);
					m_goWind.GetComponent<Transform> ().localPosition = new Vector3 (14f, -270f, -1f);
					XmlNode pNodeMax = XMLManager.getInstance ().getElementById (pNodeSkill, "wind");
					strDes = pNodeStart.Attributes ["des"].Value + "\n" +  pNodeMax.Attributes ["des"].Value;
					strDes = GeneralManager.getInstance ().breakLine (strDes, 22);
					m_goWindDesText.GetComponent<TextMesh> ().text = strDes;
				} else if (pSkillData.m_charType == EquipData.CharType.Earth) {
					m_goEarth.SetActive (true);
					m_goEarth.GetComponent<Transform> ().localPosition = new Vector3 (14f, -270f, -1f);
					XmlNode pNodeRange = XMLManager.getInstance ().getElementById (pNodeSkill, "earth");
					strDes = pNodeStart.Attributes ["des"].Value + "\n" +  pNodeRange.Attributes ["des"].Value;
					strDes = GeneralManager.getInstance ().breakLine (strDes, 22);
					m_goEarthDesText.GetComponent<TextMesh> ().text = strDes;
				}
			}



		}

		// Name and cost are set after the element panels, for every CharType.
		m_goNameText.GetComponent<TextMesh> ().text = m_bagItemData.m_itemData.m_strName;
		// The exp bar gets the fixed arguments 395, 0 and 100, not values from the item.
		GeneralManager.getInstance ().scaleBar (m_goExpBar, 395f, 0f, 100f);
		m_goCostText.GetComponent<TextMesh> ().text = "負重:" + m_bagItemData.m_itemData.m_iCost.ToString();

		// The click listener is attached last, after the panel is filled.
		gameObject.AddComponent<TouchEventListener> ().setEventType(TouchEvent.EventType.Click).addCallback (doTouchCallback);
	}


	/// <summary>
	/// Only a tap on the enter button reacts, destroying this panel; taps elsewhere do nothing.
	/// </summary>
	protected void doTouchCallback(GameObject sender, TouchEvent evt){
		if (evt.Target == m_goEnterBtn) {
			// 銷片此UILayer
			Destroy (gameObject);
		}
	}

}
