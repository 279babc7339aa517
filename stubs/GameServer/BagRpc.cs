// Stand-in for the game's servers: the RPCs of the bag and the character page (the bag list, one
// item, the team's equipment, prefix shuffle, upgrade, exchange), answered from the account's bag
// and teams. Levels follow the client's own curve (ItemManager.getExpNeed/getCostNeed).
using System;
using System.Collections.Generic;
using System.Linq;

public partial class Account
{
    /// <summary>The day m_iExchangeNum counts for: the day's first exchange is free.</summary>
    public DateTime m_dtExchangeDay = DateTime.MinValue;

    /// <summary>Whether a bag item is worn in any team; worn items are not fed to an upgrade or exchanged.</summary>
    public bool isWorn(int iBagId)
    {
        return m_dictTeam.Values.Any(arrTeam => arrTeam.Any(arrSlot => arrSlot.Contains(iBagId)));
    }
}

public partial class GameServer
{
    /// <summary>The ids of the client's prefix table (Values/prefix.xml).</summary>
    public static readonly int[] PREFIX_IDS = { 1, 2, 3, 4, 5 };
    /// <summary>At most this many prefixes on an item (one per star up to it).</summary>
    public const int MAX_PREFIX = 3;
    public const int MAX_UPGRADE_RES = 5;
    /// <summary>Points the upgrade's point option costs; it makes the upgrade a big success (double exp).</summary>
    public const int UPGRADE_POINT = 5;
    public const int EXCHANGE_ITEM_NUM = 3;
    const string NO_ITEM = "物品不存在";
    const string WORN_ITEM = "裝備中的物品不能使用";
    const string NO_POINT = "所持靈石不足！";

    /// <summary>A shuffle costs 15 points per shuffle done plus one, at most 60 (UIDetail shows the same).</summary>
    public static int shuffleCost(int iShuffleNum) { return Math.Min((iShuffleNum + 1) * 15, 60); }

    /// <summary>An exchange costs the exchanges done today in points, at most 5; the first is free (ExchangePage shows the same).</summary>
    public static int exchangeCost(int iExchangeNum) { return Math.Min(iExchangeNum, 5); }

    static ItemData curveOf(ItemRecord item, int iLv) { return new ItemData { m_iLv = iLv, m_iStar = item.m_iStar, m_iCost = item.m_iCost }; }

    /// <summary>Money an upgrade costs per material, from the main item's level.</summary>
    public static int upgradeCost(ItemRecord item) { return ItemManager.getInstance().getCostNeed(curveOf(item, item.m_iLv)); }

    /// <summary>Adds exp, levelling up while it reaches the level's need, up to max_lv (where exp stays 0).</summary>
    public static void addExp(ItemRecord item, int iExp)
    {
        item.m_iExp += iExp;
        item.m_iTotalExp += iExp;
        int iNeed = ItemManager.getInstance().getExpNeed(curveOf(item, item.m_iLv), item.m_iLv);
        while (item.m_iLv < item.m_iMaxLv && iNeed > 0 && item.m_iExp >= iNeed)
        {
            item.m_iExp -= iNeed;
            item.m_iLv++;
            iNeed = ItemManager.getInstance().getExpNeed(curveOf(item, item.m_iLv), item.m_iLv);
        }
        if (item.m_iLv >= item.m_iMaxLv) item.m_iExp = 0;
    }

    /// <summary>A new set of prefixes (one per star, at most MAX_PREFIX, no repeats), never the set it had.</summary>
    string rollPrefix(ItemRecord item)
    {
        int iNum = Math.Min(Math.Min(item.m_iStar, MAX_PREFIX), PREFIX_IDS.Length);
        string strPrefix;
        do strPrefix = string.Join(",", PREFIX_IDS.OrderBy(i => m_random.Next()).Take(Math.Max(iNum, 1)));
        while (strPrefix == item.m_strPrefix && PREFIX_IDS.Length > 1);
        return strPrefix;
    }

    /// <summary>The bag entries a request names by id: all found, none twice; null otherwise.</summary>
    static List<BagRecord> bagItems(Account acc, JSONArray jArrBagId)
    {
        List<BagRecord> listBag = new List<BagRecord>();
        for (int i = 0; jArrBagId != null && i < jArrBagId.Count; i++)
        {
            BagRecord bag = acc.bagItem(jArrBagId.optInt(i));
            if (bag == null || listBag.Contains(bag)) return null;
            listBag.Add(bag);
        }
        return listBag;
    }

    // ---------------- Bag ----------------

    [Rpc("Bag.getBagData")]
    JSONObject getBagData(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_bag", BAD_ACCOUNT);
        return reply("is_bag", true, "item", array(acc.m_listBag.Select(b => (object)b.toJson(acc.m_iAccId))),
            "bag_item_num", acc.bagItemNum, "bag_size", acc.m_iBagSize);
    }

    [Rpc("Bag.getBagItemById")]
    JSONObject getBagItemById(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_bag", BAD_ACCOUNT);
        BagRecord bag = acc.bagItem(jData.optInt("bag_id"));
        if (bag == null) return fail("is_bag", NO_ITEM);
        return reply("is_bag", true, "item", bag.toJson(acc.m_iAccId));
    }

    // ---------------- Equip ----------------

    /// <summary>
    /// Saves the bag ids per character and slot: each an item of the account of the slot's type
    /// (skills in the two skill slots), none worn twice, each character's cost at most max_cost.
    /// </summary>
    [Rpc("Equip.saveTeamEquip")]
    JSONObject saveTeamEquip(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_save", BAD_ACCOUNT);
        int iTeamId = jData.optInt("team_id");
        JSONArray jArrTeam = jData.optJSONArray("team");
        if (iTeamId < 1 || jArrTeam == null) return fail("is_save", "隊伍不存在");
        int[][] arrTeam = acc.team(iTeamId).Select(a => (int[])a.Clone()).ToArray();
        for (int i = 0; i < jArrTeam.Count; i++)
        {
            JSONObject jTeam = jArrTeam.optJSONObject(i);
            int iCharId = jTeam.optInt("char_id");
            if (iCharId < 1 || iCharId > 4) return fail("is_save", "角色不存在");
            for (int s = 0; s < Account.TEAM_SLOTS.Length; s++) arrTeam[iCharId - 1][s] = jTeam.optInt(Account.TEAM_SLOTS[s] + "_id");
        }
        HashSet<int> setWorn = new HashSet<int>();
        foreach (int[] arrSlot in arrTeam)
        {
            int iCost = 0;
            for (int s = 0; s < arrSlot.Length; s++)
            {
                if (arrSlot[s] == 0) continue;
                BagRecord bag = acc.bagItem(arrSlot[s]);
                if (bag == null) return fail("is_save", NO_ITEM);
                if (!setWorn.Add(arrSlot[s])) return fail("is_save", "同一物品不能重複裝備");
                if (bag.m_item.m_strType != (s >= 6 ? "SKILL" : Account.TEAM_SLOTS[s].ToUpper())) return fail("is_save", "裝備位置不符");
                iCost += bag.m_item.m_iCost;
            }
            if (iCost > acc.m_iMaxCost) return fail("is_save", "裝備過重，\n請返回修改！");
        }
        acc.m_dictTeam[iTeamId] = arrTeam;
        return reply("is_save", true);
    }

    // ---------------- Point ----------------

    /// <summary>New prefixes for a piece of gear, for shuffleCost(shuffle_num) points.</summary>
    [Rpc("Point.shufflePrefix")]
    JSONObject shufflePrefix(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_shuffle", BAD_ACCOUNT);
        BagRecord bag = acc.bagItem(jData.optInt("bag_id"));
        if (bag == null) return fail("is_shuffle", NO_ITEM);
        if (bag.m_item.m_strType == "SKILL" || bag.m_item.m_strType == "RES") return fail("is_shuffle", "此物品沒有詞綴");
        int iCost = shuffleCost(bag.m_iShuffleNum);
        if (acc.m_iPoint < iCost) return fail("is_shuffle", NO_POINT);
        acc.m_iPoint -= iCost;
        bag.m_item.m_strPrefix = rollPrefix(bag.m_item);
        bag.m_iShuffleNum++;
        acc.did("SHUFFLE_PREFIX");
        return reply("is_shuffle", true, "point", acc.m_iPoint, "item", bag.toJson(acc.m_iAccId));
    }

    // ---------------- Upgrade ----------------

    /// <summary>
    /// Feeds 1..5 unworn materials to the main item (not a material itself) for upgradeCost per
    /// material: their upgrade_exp is added; is_point spends UPGRADE_POINT for double exp.
    /// </summary>
    [Rpc("Upgrade.upgradeItem")]
    JSONObject upgradeItem(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_upgrade", BAD_ACCOUNT);
        BagRecord main = acc.bagItem(jData.optInt("main_id"));
        List<BagRecord> listRes = bagItems(acc, jData.optJSONArray("res_id"));
        if (main == null || listRes == null || listRes.Contains(main)) return fail("is_upgrade", NO_ITEM);
        if (main.m_item.m_strType == "RES") return fail("is_upgrade", "素材不能強化");
        if (listRes.Count < 1 || listRes.Count > MAX_UPGRADE_RES) return fail("is_upgrade", "請選擇1到" + MAX_UPGRADE_RES + "個素材");
        if (listRes.Any(b => acc.isWorn(b.m_iBagId))) return fail("is_upgrade", WORN_ITEM);
        int iMoney = upgradeCost(main.m_item) * listRes.Count;
        if (acc.m_iMoney < iMoney) return fail("is_upgrade", "強化失敗，金錢不足！");
        bool bPoint = jData.optInt("is_point") == 1;
        if (bPoint && acc.m_iPoint < UPGRADE_POINT) return fail("is_upgrade", NO_POINT);
        int iExp = listRes.Sum(b => b.m_item.upgradeExp);
        if (bPoint)
        {
            acc.m_iPoint -= UPGRADE_POINT;
            iExp *= 2;
        }
        acc.m_iMoney -= iMoney;
        foreach (BagRecord bag in listRes) acc.m_listBag.Remove(bag);
        addExp(main.m_item, iExp);
        acc.did("UPGRADE");
        return reply("is_upgrade", true, "item", main.toJson(acc.m_iAccId), "bag_item_num", acc.bagItemNum,
            "money", acc.m_iMoney, "point", acc.m_iPoint, "is_success", bPoint);
    }

    // ---------------- Exchange ----------------

    /// <summary>
    /// Three unworn items for one new item of a random type (as the draws give), one star above the lowest of the
    /// three (at most 5), for exchangeCost points.
    /// </summary>
    [Rpc("Exchange.exchangeItem")]
    JSONObject exchangeItem(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_exchange", BAD_ACCOUNT);
        List<BagRecord> listBag = bagItems(acc, jData.optJSONArray("bag_id"));
        if (listBag == null || listBag.Count != EXCHANGE_ITEM_NUM) return fail("is_exchange", "請選擇" + EXCHANGE_ITEM_NUM + "個物品");
        if (listBag.Any(b => acc.isWorn(b.m_iBagId))) return fail("is_exchange", WORN_ITEM);
        if (acc.m_dtExchangeDay != now.Date)
        {
            acc.m_dtExchangeDay = now.Date;
            acc.m_iExchangeNum = 0;
        }
        int iCost = exchangeCost(acc.m_iExchangeNum);
        if (acc.m_iPoint < iCost) return fail("is_exchange", NO_POINT);
        acc.m_iPoint -= iCost;
        acc.m_iExchangeNum++;
        foreach (BagRecord bag in listBag) acc.m_listBag.Remove(bag);
        string strType = ITEM_IDS.Keys.ElementAt(m_random.Next(ITEM_IDS.Count));
        BagRecord newBag = acc.addBagItem(ItemRecord.create(strType, m_random.Next(ITEM_IDS[strType]) + 1, Math.Min(5, listBag.Min(b => b.m_item.m_iStar) + 1)));
        acc.did("EXCHANGE");
        return reply("is_exchange", true, "item", newBag.toJson(acc.m_iAccId), "point", acc.m_iPoint, "bag_item_num", acc.bagItemNum);
    }
}
