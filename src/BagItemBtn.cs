/*
 * Holds references to one bag slot's UI objects (six stars, level, cost and BP text, border, item,
 * icons, count and new marker) plus its BagItemData; Start and Update are empty, so it does
 * nothing by itself.
 */
using UnityEngine;
using UnityEngine.UI;


public class BagItemBtn : MonoBehaviour {


    public GameObject m_goStar;
    public GameObject m_goStar1;
    public GameObject m_goStar2;
    public GameObject m_goStar3;
    public GameObject m_goStar4;
    public GameObject m_goStar5;

    public GameObject m_goLvText;

    public GameObject m_goCostText;
    public GameObject m_goBPText;

    public GameObject m_goBorder;
    public GameObject m_goItem;

    public GameObject m_goCharIcon;
    public GameObject m_goSkillIcon;

    public GameObject m_goNumText;
    public GameObject m_goNew;


    public BagItemData m_itemData;

    // Use this for initialization
    void Start()
    {


    }

    // Update is called once per frame
    void Update()
    {

    }
}
