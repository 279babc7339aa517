/// <summary>
/// A plain data holder for any item: id, level and level cap, name, texture name and size, star
/// rating, cost, price, experience totals, count, description, prefix strings and an ItemType
/// category. It has no methods, and EquipData extends it with combat stats.
/// </summary>
public class ItemData
{
    public int m_iItemId;
    public int m_iLv;
    public int m_iMaxLv;
    public string m_strName;
    public string m_strTexName;
    public int m_iTexW;
    public int m_iTexH;
    public int m_iStar;
    public int m_iCost;
    public int m_iBP;
    public float m_fExp;
    public float m_fTotalExp;
    public float m_fUpgradeExp;
    public float m_fPrice;
    public ItemType m_itemType = ItemType.Weap;
    /// <summary>
    /// Starts at 1 rather than 0, unlike the other numeric fields.
    /// </summary>
    public int m_iColor = 1;
	public int m_iNum;
	public string m_strDes;
    public string[] m_arrPrefix;

    public enum ItemType
    {
        None,
        Weap,
        Head,
        Hand,
        Body,
        Leg,
        Ornament,
        Skill,
        Res,
        Point,
        Money,
        Exp
    }
}
