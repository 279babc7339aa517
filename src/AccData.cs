/*
 * Keeps one shared set of account, progress, team and battle values as public fields, reached
 * through getInstance, and adds three formulas that derive per-level limits. getInstance creates
 * the object on its first call and then returns that same object, so every caller reads and writes
 * the same fields. getExpNeedByLv calls getMaxCostByLv, while getMaxEnergyByLv stands alone. None
 * of the formulas reads or changes the fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class AccData
{
    /// <summary>
    /// Its eight non-None members match, by name and order, the eight BagItemData slots of
    /// TeamData: six equipment slots followed by the active and passive skill slots.
    /// </summary>
    public enum EquipState
    {
        None = 0,
        Weap = 1,
        Head = 2,
        Hand = 3,
        Body = 4,
        Leg = 5,
        Ornament = 6,    
        Active = 7,
        Passive = 8,
    }
    public enum UpgradeState
    {
        None = 0,
        Upgrade1 = 1,
        Upgrade2 = 2,
        Upgrade3 = 3,
        Upgrade4 = 4,
        Upgrade5 = 5,
        UpgradeMain = 6,
        Upgrade = 7,
    }
    public enum ExchangeState
    {
        None = 0,
        Exchange1 = 1,
        Exchange2 = 2,
        Exchange3 = 3,
        Exchange = 4,
    }
    public enum MSelectState
    {
        None = 0,
        MSelect = 1,
    }

    public string m_strObbPath = null;
    public int m_iAccId = 0;
    public string m_strToken = null;

    public string m_strName = null;
    public int m_iBagItemNum = 0;

    public int m_iRankScore = 0;
    public int m_iPoint = 0;
    public int m_iFPoint = 0;
    public int m_iMoney = 0;

    public int m_iEnergy = 0;
    /// <summary>
    /// The default of 20 equals getMaxEnergyByLv(0).
    /// </summary>
    public int m_iMaxEnergy = 20;

    public int m_iTeamId = 1;
    public List<TeamData> m_listTeamData = new List<TeamData>();
    public List<TeamData> m_listRaidTeamData = new List<TeamData>();
    public List<SupportData> m_listSupportData = new List<SupportData>();

    public bool m_bMail = false;

    public long m_lEnergyTime = 0;
    public long m_lElapseEnergyTime = 0;

    public int m_iBagSize = 0;
    public int m_iMaxCost = 0;
    public int m_iExp = 0;
    public int m_iTotalExp = 0;
    public int m_iRank = 0;
    public int m_iBattleId = 0;
    public int m_iDailyNum = 0;
    public long m_lServerTime = 0;
    public long m_lLoginTime = 0;
    public long m_lTimeDiff = 0;
    public bool m_bClearTeach = false;
    public int m_iMaxChapterId = 0;
    public bool m_bExit = false;
    public int m_iBattleGetMoney = 0;
    public int m_iDropMoney = 0;
    public string m_strLink = null;
    public int m_iRaidId = 0;
    public JSONObject m_jRaidRoom = null;

    public int m_iSectionId = 1;
    public int m_iChapterId = 1;
    public int m_iStageId = 1;
    public int m_iCharId = 4;

    public EquipState m_equipState = EquipState.None;
    public ExchangeState m_exchangeState = ExchangeState.None;
    public MSelectState m_mSelectState = MSelectState.None;
    
    public int m_iExchangeNum = 0;
    public List<BagItemData> m_listExchangeData = new List<BagItemData>();

    public JSONArray m_jArrCGId = null;

    public string m_strNewsLink = null;

    public bool m_bChar1 = false;
    public bool m_bChar2 = false;
    public bool m_bChar3 = false;
    public bool m_bChar4 = false;

    public bool m_bChar1Available = true;
    public bool m_bChar2Available = true;
    public bool m_bChar3Available = true;
    public bool m_bChar4Available = true;

    public bool m_bName = false;

    public int m_iDrawMoneyNum = 0;
    public int m_iBoxNum = 0;
    public int m_iTotalBoxNum = 0;
    public int m_iBoxOpen = 0;
    public int m_iMapId = 0;
    public JSONObject m_jDailyReward = null;

    public BagItemData m_upgradeMainData = null;
    public List<BagItemData> m_listUpgradeData = new List<BagItemData>();
    public UpgradeState m_upgradeState = UpgradeState.None;
    public bool m_bTeamChange = false;

    public bool m_bClearLastRoom = false;
    public JSONArray m_jArrLocation = null;
    public bool m_bNextLocation = false;

    public string m_strBattleType = null;
    public int m_iEventId = 0;
    public XmlNode m_xmlStage = null;
    public JSONArray m_jArrBattleDropId = null;
    public JSONArray m_jArrBattleItem = null;
    public int m_iMonsterNum = 0;
    public bool m_bKillBoss = false;

    public bool m_bBattleClear1 = false;
    public bool m_bBattleClear2 = false;
    public bool m_bBattleClear3 = false;
    public bool m_bRuleClear1 = false;
    public bool m_bRuleClear2 = false;
    public bool m_bRuleClear3 = false;
    public bool m_bHarmBuff = false;
    public float m_fBattleTime = 0;
    
    public int m_iGoldNum = 0;
    public int m_iSilverNum = 0;
    public int m_iCopperNum = 0;

    public int m_iQuoteId = 0;

    public bool m_bTeach = false;
    public GameObject m_goLockBtn = null;

    public string m_strCPTransId = null;
    public bool m_bMyCard = false;

    /// <summary>
    /// Created by getInstance on its first call; nothing in this class clears or replaces it after
    /// that.
    /// </summary>
    static private AccData s_oInstance = null;
    static public AccData getInstance()
    {
        if(s_oInstance == null)
        {
            s_oInstance = new AccData();
        }
        return s_oInstance;
    }

    /// <summary>
    /// Adds one energy for every two levels, rounded down: level 5 gives 20 + floor(2.5) = 22, and
    /// level 6 gives 23. The division is done in float and then floored, so negative input rounds
    /// down, not toward zero.
    /// </summary>
    public int getMaxEnergyByLv(int iLv)
    {
        int iMax = 20 + Mathf.FloorToInt(iLv / 2.0f);
        return iMax;
    }

    /// <summary>
    /// Adds a term that grows 24% per level and a flat 100 per level, subtracts 50 divided by the
    /// level's max cost, then floors. Level 0: 50 + 0 - 50/26 ≈ 48.08, giving 48. Level 1: 62 + 100
    /// - 50/28 ≈ 160.21, giving 160. Because the subtraction is a float division, it removes less
    /// than 2 points for any non-negative level.
    /// </summary>
    public int getExpNeedByLv(int iLv)
    {
        int iMax = Mathf.FloorToInt(50 * Mathf.Pow(1.24f, iLv) + 100 * iLv - 50f / getMaxCostByLv(iLv));
        return iMax;
    }

    /// <summary>
    /// Cost rises by 2 at each odd level, because (iLv+1)/2 is floored before doubling. Levels 1
    /// and 2 both give 26 + 2 = 28, and level 3 gives 30. For any non-negative level the result is
    /// at least 26.
    /// </summary>
    public int getMaxCostByLv(int iLv)
    {
        int iMax = 26 + Mathf.FloorToInt((iLv+1)/2.0f) * 2;
        return iMax;
    }
}
