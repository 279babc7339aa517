/*
 * Builds one row of the multi-card draw summary. On Start it spawns a small bag-item icon under
 * this object, turns the JSON in m_jItem into a BagItemData, and writes the card name plus star,
 * cost and BP text. m_jItem must be assigned before Start runs, and m_bagItemData stays null until
 * then.
 */
using UnityEngine;

public class DrawItemBar : MonoBehaviour
{
	public JSONObject m_jItem;

	public GameObject m_goDetailBtn;
	public GameObject m_goNameText; // 卡片名稱
	public GameObject m_goInfoText; // 卡片負重&戰力

	private GameObject m_goItemBtnPrefab;
	/// <summary>
	/// UIDrawDetail reads this when the row is tapped, to open the card's detail view.
	/// </summary>
	public BagItemData m_bagItemData;

	private void Start () {
		// Load Prefab
		m_goItemBtnPrefab = Resources.Load<GameObject>("Prefabs/UIBag/BagItemBtn");

		GameObject goItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		goItemBtn.GetComponent<Transform>().parent = gameObject.GetComponent<Transform>();
		goItemBtn.GetComponent<Transform>().localPosition = new Vector3 (32, (13f * -1f) , -1);
		goItemBtn.GetComponent<Transform>().localScale = new Vector3 (0.35f,0.35f,0.35f);

		JSONObject jItem = m_jItem;

		BagItemData bagItemData = new BagItemData ();
		bagItemData.m_iBagId = jItem.optInt ("bag_id");
		bagItemData.m_iAccId = jItem.optInt ("acc_id");
		bagItemData.m_itemData = ItemManager.getInstance ().getItemDataByJson( jItem.optJSONObject("item"));

		ItemManager.getInstance().setItemSpr (goItemBtn, bagItemData);
		goItemBtn.GetComponent<BagItemBtn> ().m_goCostText.SetActive (false);
		goItemBtn.GetComponent<BagItemBtn> ().m_goLvText.SetActive (false);
		goItemBtn.GetComponent<BagItemBtn> ().m_goBPText.SetActive (false);
		// The icon keeps only its star marker visible; cost and BP go into the info text below it
		// instead.
		goItemBtn.GetComponent<BagItemBtn> ().m_goStar.SetActive (true);

		m_bagItemData = bagItemData;

		ItemData itemData = bagItemData.m_itemData;
		m_goNameText.GetComponent<TextMesh> ().text = itemData.m_strName;
		m_goInfoText.GetComponent<TextMesh> ().text = "星數:" + itemData.m_iStar + " 負重:"+itemData.m_iCost + "\n戰鬥力:"+itemData.m_iBP;
	}
}
