/*
 * Plain bag-entry record with no constructor, so flags start false and m_itemData null.
 */
using UnityEngine;
using UnityEngine.UI;


public class BagItemData
{
    public int m_iAccId;
    public int m_iBagId;
    public ItemData m_itemData;
    public int m_iTime;
    public int m_iShuffleNum;

    public bool m_bNew;
    public bool m_bEquip;
    public bool m_bSelect;
}
