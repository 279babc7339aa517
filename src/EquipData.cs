/// <summary>
/// Extends ItemData with equipment stats: an element and attack kind, offensive values, a weapon
/// kind, an ornament slot kind, defensive values, four per-element values and an armour material
/// kind. It is a plain data holder with public fields and no methods, so every enum field starts at
/// the default written beside it.
/// </summary>
public class EquipData : ItemData
{
    /// <summary>
    /// None is the first CharType member, so an equipment piece has no element until one is
    /// assigned; the attack kind likewise starts as Physic.
    /// </summary>
    public CharType m_charType = CharType.None;
    public AttackType m_attackType = AttackType.Physic;
    public float m_fAtk;
    public float m_fAts;
    public float m_fHit;
    public float m_fCri;
    public float m_fCriDmg; //爆擊傷害
    public float m_fSpd;
    public float m_fAtkDis;
    public float m_fAtkSpd;
    public float m_fMp;
    public float m_fRp;
    public float m_fTp;
    public float m_fSp;

    public WeapType m_weapType = WeapType.Sword;

    public OrnamentType m_ornamentType = OrnamentType.Ear;

    public float m_fHp;
    public float m_fDef;
    public float m_fAdf;
    public float m_fAgi;

    public float m_fFireEle;
    public float m_fWaterEle;
    public float m_fWindEle;
    public float m_fEarthEle;

    public NatureType m_natureType = NatureType.Cloth;

    public enum CharType
    {
        None,
        Fire,
        Water,
        Wind,
        Earth
    }

    public enum AttackType
    {
        Physic, 
        Magic, 
    }

    public enum WeapType
    {
        Sword,
        Sickle,
        Dark,
        Gun
    }

    public enum OrnamentType
    {
        Ear,
        Neck,
    }

    public enum NatureType
    {
        Cloth,
        Chain,
        Plate,
        Leather,
    }
}
