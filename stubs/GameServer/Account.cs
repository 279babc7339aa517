// Stand-in for the game's servers: the accounts it keeps in memory, with their bag, teams and mail.
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>A user of the account platform (signed up with account and password, or Facebook).</summary>
public class PlatformUser
{
    public int m_iUserId;
    public string m_strAcc;
    public string m_strPwd;
    public string m_strEmail;
    public string m_strFbId;
    public string m_strToken;
}

/// <summary>
/// An ITEM as the client reads it (ItemManager.getItemDataByJson): POINT, MONEY and EXP carry only
/// num; the other types (WEAP HEAD HAND BODY LEG ORNAMENT SKILL RES) are looked up by item_id and lv
/// in the client's tables, and the rest of their fields come from here.
/// </summary>
public class ItemRecord
{
    public static readonly string[] BAG_TYPES = { "WEAP", "HEAD", "HAND", "BODY", "LEG", "ORNAMENT", "SKILL", "RES" };

    public string m_strType;
    public int m_iItemId;
    public int m_iLv = 1;
    public int m_iStar = 1;
    public int m_iCost;
    public int m_iExp;
    public int m_iTotalExp;
    public int m_iMaxLv;
    public int m_iPrice;
    public int m_iColor = 1;
    public int m_iNum = 1;
    /// <summary>Prefix ids, "id,id". Never empty: the battle int.Parses each entry of worn gear.</summary>
    public string m_strPrefix = "0";

    /// <summary>Whether the item goes into the bag (as opposed to points, money or exp).</summary>
    public bool isBagItem { get { return BAG_TYPES.Contains(m_strType); } }

    /// <summary>The exp this item gives when fed to an upgrade (none for points, money or exp).</summary>
    public int upgradeExp { get { return !isBagItem ? 0 : (m_strType == "RES" ? 100 : 20) * m_iStar * m_iLv; } }

    /// <summary>A bag item of a type and table id, at level 1; star also sets its colour, cost, price and level cap.</summary>
    public static ItemRecord create(string strType, int iItemId, int iStar = 1)
    {
        int iBaseCost = strType == "WEAP" ? 10 : strType == "SKILL" ? 5 : strType == "RES" ? 0 : 4;
        return new ItemRecord
        {
            m_strType = strType,
            m_iItemId = iItemId,
            m_iStar = iStar,
            m_iColor = iStar,
            m_iCost = iBaseCost == 0 ? 0 : iBaseCost + 2 * (iStar - 1),
            m_iMaxLv = 10 * iStar,
            m_iPrice = 100 * iStar,
        };
    }

    /// <summary>Points, money or exp: only num counts.</summary>
    public static ItemRecord amount(string strType, int iNum)
    {
        return new ItemRecord { m_strType = strType, m_iNum = iNum, m_iMaxLv = 1 };
    }

    public ItemRecord clone() { return (ItemRecord)MemberwiseClone(); }

    public JSONObject toJson()
    {
        return GameServer.reply("type", m_strType, "num", m_iNum, "item_id", m_iItemId, "lv", m_iLv, "star", m_iStar,
            "cost", m_iCost, "exp", m_iExp, "total_exp", m_iTotalExp, "upgrade_exp", upgradeExp, "max_lv", m_iMaxLv,
            "price", m_iPrice, "color", m_iColor, "prefix", m_strPrefix);
    }
}

/// <summary>A BAG entry: an item in an account's bag under a bag_id that never changes.</summary>
public class BagRecord
{
    public int m_iBagId;
    public ItemRecord m_item;
    public int m_iShuffleNum;

    public BagRecord(int iBagId, ItemRecord item) { m_iBagId = iBagId; m_item = item; }

    public JSONObject toJson(int iAccId)
    {
        return GameServer.reply("acc_id", iAccId, "bag_id", m_iBagId, "item", m_item.toJson(), "shuffle_num", m_iShuffleNum);
    }
}

/// <summary>A mail carrying an item; is_mail tells whether any is still unclaimed.</summary>
public class MailRecord
{
    public int m_iMailId;
    public ItemRecord m_item;
    public string m_strMsg;
    public DateTime m_dtSent;
    public bool m_bClaimed;
}

/// <summary>A game account, made for a platform user (or for play-now, user 0).</summary>
public partial class Account
{
    /// <summary>The slots of a TEAM, in the order of the bag ids kept per character; the JSON keys are slot + "_data".</summary>
    public static readonly string[] TEAM_SLOTS = { "weap", "head", "hand", "body", "leg", "ornament", "active", "passive" };
    public const int ENERGY_PERIOD = 300;

    public int m_iAccId;
    public int m_iUserId;
    public string m_strToken;

    // ---------------- a new account's starting values ----------------
    public string m_strName = "";
    public int m_iName = 0;                    // is_name: 1 once named (renaming then costs points)
    public int m_iPoint = 50;
    public int m_iFPoint = 0;
    public int m_iMoney = 5000;
    public int m_iEnergy = 30;
    public int m_iMaxEnergy = 30;
    public int m_iBagSize = 30;
    public int m_iMaxCost = 30;
    public int m_iRankScore = 0;
    public int m_iExp = 0;
    public int m_iRank = 1;
    public int m_iBattleId = 0;
    public int m_iChapterId = 1;
    public int m_iTeamId = 1;
    public int m_iTeach = 0;                   // is_teach: 1 once the tutorial is cleared
    public int m_iExchangeNum = 0;
    public int m_iDrawMoneyNum = 0;
    public int[] m_arrChar = { 1, 0, 0, 0 };   // is_char1..4
    public readonly List<int> m_listCG = new List<int>();
    /// <summary>The starter bag: weapon 1 and skill 1 (bag ids 1 and 2), worn by character 1 in team 1.</summary>
    public readonly List<BagRecord> m_listBag = new List<BagRecord> { new BagRecord(1, ItemRecord.create("WEAP", 1)), new BagRecord(2, ItemRecord.create("SKILL", 1)) };
    public int m_iNextBagId = 3;
    /// <summary>team_id → per character 1..4 (index 0..3) the bag ids in TEAM_SLOTS order, 0 = empty.</summary>
    public readonly Dictionary<int, int[][]> m_dictTeam = new Dictionary<int, int[][]>
    {
        { 1, new[] { new[] { 1, 0, 0, 0, 0, 0, 2, 0 }, new int[8], new int[8], new int[8] } },
    };
    public readonly List<MailRecord> m_listMail = new List<MailRecord>();
    public int m_iNextMailId = 1;
    public int m_iDailyNum = 0;                // days of the daily-reward sequence claimed so far
    public DateTime m_dtDaily = DateTime.MinValue;   // the calendar day last claimed
    public int m_iOnlineBoxNum = 0;            // online boxes claimed on m_dtOnlineBoxDay
    public DateTime m_dtOnlineBoxDay = DateTime.MinValue;
    public DateTime m_dtOnlineBox;             // when the next online box can be claimed
    // Times set from the server's clock when the account is first used (see start).
    public DateTime m_dtLogin;
    public DateTime m_dtEnergy;
    public bool m_bStarted;

    /// <summary>Sets the clock-based state from the server's time on the account's first use.</summary>
    public void start(DateTime now)
    {
        if (m_bStarted) return;
        m_bStarted = true;
        m_dtLogin = wholeSeconds(now);
        m_dtEnergy = wholeSeconds(now);
    }

    public static DateTime wholeSeconds(DateTime dt) { return new DateTime(dt.Ticks - dt.Ticks % TimeSpan.TicksPerSecond, dt.Kind); }

    /// <summary>
    /// +1 energy per whole 300 s since energy_time, up to max_energy; energy_time moves on by the
    /// periods counted even when full, as the client does (UIMain.updateInfo).
    /// </summary>
    public void regenEnergy(DateTime now)
    {
        long lPeriods = (long)Math.Floor((now - m_dtEnergy).TotalSeconds) / ENERGY_PERIOD;
        if (lPeriods <= 0) return;
        if (m_iEnergy < m_iMaxEnergy) m_iEnergy = (int)Math.Min(m_iMaxEnergy, m_iEnergy + lPeriods);
        m_dtEnergy = m_dtEnergy.AddSeconds(lPeriods * ENERGY_PERIOD);
    }

    /// <summary>Takes energy (after regenerating); spending from full starts the regeneration clock now.</summary>
    public bool spendEnergy(int iEnergy, DateTime now)
    {
        regenEnergy(now);
        if (m_iEnergy < iEnergy) return false;
        if (m_iEnergy >= m_iMaxEnergy) m_dtEnergy = wholeSeconds(now);
        m_iEnergy -= iEnergy;
        return true;
    }

    public int bagItemNum { get { return m_listBag.Count; } }

    public BagRecord bagItem(int iBagId) { return m_listBag.FirstOrDefault(b => b.m_iBagId == iBagId); }

    public BagRecord addBagItem(ItemRecord item)
    {
        BagRecord bag = new BagRecord(m_iNextBagId++, item);
        m_listBag.Add(bag);
        return bag;
    }

    public bool hasMail { get { return m_listMail.Any(m => !m.m_bClaimed); } }

    public MailRecord addMail(ItemRecord item, string strMsg, DateTime now)
    {
        MailRecord mail = new MailRecord { m_iMailId = m_iNextMailId++, m_item = item, m_strMsg = strMsg, m_dtSent = now };
        m_listMail.Add(mail);
        return mail;
    }

    /// <summary>
    /// Gives an item: points, money or exp are added; a bag item goes into the bag, or to the mail
    /// when the bag is full. Returns the bag entry, or null.
    /// </summary>
    public BagRecord give(ItemRecord item, DateTime now)
    {
        item = item.clone();
        switch (item.m_strType)
        {
            case "POINT": m_iPoint += item.m_iNum; return null;
            case "MONEY": m_iMoney += item.m_iNum; return null;
            case "EXP": m_iExp += item.m_iNum; return null;
        }
        if (bagItemNum >= m_iBagSize)
        {
            addMail(item, "背包已滿，物品已寄到信箱", now);
            return null;
        }
        return addBagItem(item);
    }

    /// <summary>What the account has done, by mission type (CLEAR_BATTLE, UPGRADE, N_GOTCHA, ...): missions progress from it.</summary>
    public readonly Dictionary<string, int> m_dictDone = new Dictionary<string, int>();

    public void did(string strMissionType, int iNum = 1)
    {
        int iDone;
        m_dictDone.TryGetValue(strMissionType, out iDone);
        m_dictDone[strMissionType] = iDone + iNum;
    }

    /// <summary>A team's loadout (bag ids per character and slot); an unsaved team is empty.</summary>
    public int[][] team(int iTeamId)
    {
        int[][] arrTeam;
        if (m_dictTeam.TryGetValue(iTeamId, out arrTeam)) return arrTeam;
        return new[] { new int[8], new int[8], new int[8], new int[8] };
    }
}

public partial class GameServer
{
    readonly List<PlatformUser> m_listUser = new List<PlatformUser>();
    readonly Dictionary<int, Account> m_dictAccount = new Dictionary<int, Account>();

    /// <summary>The account a request names by acc_id, if its token is right.</summary>
    protected Account account(JSONObject jData)
    {
        Account acc;
        if (m_dictAccount.TryGetValue(jData.optInt("acc_id"), out acc) && acc.m_strToken == jData.optString("token")) return acc;
        return null;
    }

    public int accountCount { get { lock (m_lock) return m_dictAccount.Count; } }

    /// <summary>An account by id, for tests to look at the server's state (null if none).</summary>
    public Account findAccount(int iAccId)
    {
        lock (m_lock)
        {
            Account acc;
            return m_dictAccount.TryGetValue(iAccId, out acc) ? acc : null;
        }
    }
}
