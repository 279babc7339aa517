// Stand-in for the game's servers: what costs money or points, or brings points in - the forge
// draws (gacha), energy and bag slots bought with points, Google Play purchases (verified with the
// billing stand-in's signature, credited once on consume), MyCard transactions and serial codes
// (their items go to the mail), answered from the account's state and the server's clock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>A Google Play order this server verified (GIAP.purchaseItem), credited once on GIAP.consumeItem.</summary>
public class PurchaseRecord
{
    public string m_strOrderId;
    public int m_iAccId;
    public string m_strSku;
    public int m_iPoint;
    public bool m_bConsumed;
}

public partial class Account
{
    /// <summary>The serial codes this account has used (each gives its items once).</summary>
    public readonly HashSet<string> m_setSerial = new HashSet<string>();
}

public partial class GameServer
{
    public const int DRAW_MONEY = 1000;        // a draw for money (lv 1)
    public const int DRAW_POINT = 10;          // a draw for points (lv 2)
    public const int MAX_DRAW_NUM = 100;
    public const int ENERGY_POINT = 3;         // "使用[P]3可回復行動力"
    public const int BAG_POINT = 3;            // "使用[P]3擴充背包5格"
    public const int BAG_SLOTS = 5;

    /// <summary>The table ids a draw picks from, per draw type (1 weapons, 2 equipment, 3 skills).</summary>
    static readonly Dictionary<int, string[]> DRAW_TYPES = new Dictionary<int, string[]>
    {
        { 1, new[] { "WEAP" } },
        { 2, new[] { "HEAD", "HAND", "BODY", "LEG", "ORNAMENT" } },
        { 3, new[] { "SKILL" } },
    };
    static readonly Dictionary<string, int> ITEM_IDS = new Dictionary<string, int>
    {
        { "WEAP", 5 }, { "HEAD", 3 }, { "HAND", 3 }, { "BODY", 3 }, { "LEG", 3 }, { "ORNAMENT", 3 }, { "SKILL", 18 },
    };
    /// <summary>Star odds in percent, 1..5 stars: money draws and point draws.</summary>
    static readonly int[] MONEY_STAR_ODDS = { 70, 25, 5, 0, 0 };
    static readonly int[] POINT_STAR_ODDS = { 0, 50, 35, 12, 3 };

    /// <summary>Points per Google Play product, by the number its id ends in (PurchasePage: point1 .. point140).</summary>
    public static readonly Dictionary<int, int> SKU_POINT = new Dictionary<int, int>
    {
        { 1, 5 }, { 5, 25 }, { 15, 75 }, { 30, 150 }, { 60, 300 }, { 90, 450 }, { 140, 700 },
    };

    /// <summary>The serial codes the server knows (upper case, as UISerial sends them) and what each sends to the mail.</summary>
    public static readonly Dictionary<string, ItemRecord[]> SERIAL_ITEMS = new Dictionary<string, ItemRecord[]>
    {
        { "GIFT-2024-0001", new[] { ItemRecord.amount("MONEY", 5000), ItemRecord.amount("POINT", 10) } },
        { "GIFT-2024-0002", new[] { ItemRecord.create("WEAP", 2, 3), ItemRecord.create("SKILL", 2, 2), ItemRecord.create("RES", 1, 2) } },
    };
    const string SERIAL_MSG = "序號兌換禮物";

    readonly Dictionary<string, PurchaseRecord> m_dictPurchase = new Dictionary<string, PurchaseRecord>();
    int m_iNextCPTrans = 1;

    // ---------------- GotCha ----------------

    /// <summary>
    /// lv 1 draws for DRAW_MONEY money each, lv 2 for DRAW_POINT points; type 1 weapons, 2 equipment,
    /// 3 skills; num 1..100. All drawn items go into the bag, even past its size (as the client
    /// checks only before a draw: a bag already over its size is refused).
    /// </summary>
    [Rpc("GotCha.getGotChaReward")]
    JSONObject getGotChaReward(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_gotcha", BAD_ACCOUNT);
        int iLv = jData.optInt("lv"), iType = jData.optInt("type"), iNum = jData.optInt("num");
        if ((iLv != 1 && iLv != 2) || !DRAW_TYPES.ContainsKey(iType) || iNum < 1 || iNum > MAX_DRAW_NUM)
            return fail("is_gotcha", "鍛造失敗，參數錯誤！");
        if (acc.bagItemNum > acc.m_iBagSize) return fail("is_gotcha", "鍛造失敗，背包空間不足！");
        if (iLv == 1)
        {
            if (acc.m_iMoney < iNum * DRAW_MONEY) return fail("is_gotcha", "鍛造失敗，金錢不足！");
            acc.m_iMoney -= iNum * DRAW_MONEY;
            acc.did("N_GOTCHA", iNum);
        }
        else
        {
            if (acc.m_iPoint < iNum * DRAW_POINT) return fail("is_gotcha", "鍛造失敗，靈石不足！");
            acc.m_iPoint -= iNum * DRAW_POINT;
            acc.did("P_GOTCHA", iNum);
        }
        JSONArray jArrItem = new JSONArray();
        for (int i = 0; i < iNum; i++)
        {
            string[] arrType = DRAW_TYPES[iType];
            string strType = arrType[m_random.Next(arrType.Length)];
            int iStar = pick(iLv == 1 ? MONEY_STAR_ODDS : POINT_STAR_ODDS) + 1;
            jArrItem.Add(acc.addBagItem(ItemRecord.create(strType, m_random.Next(ITEM_IDS[strType]) + 1, iStar)).toJson(acc.m_iAccId));
        }
        return reply("is_gotcha", true, "item", jArrItem, "money", acc.m_iMoney, "point", acc.m_iPoint, "bag_item_num", acc.bagItemNum);
    }

    /// <summary>An index drawn by the weights (percent, summing to 100).</summary>
    int pick(int[] arrOdds)
    {
        int iRoll = m_random.Next(100);
        for (int i = 0; i < arrOdds.Length; i++)
        {
            if (iRoll < arrOdds[i]) return i;
            iRoll -= arrOdds[i];
        }
        return 0;
    }

    // ---------------- Point ----------------

    /// <summary>Refills energy to max_energy for ENERGY_POINT points; the regeneration clock starts again now.</summary>
    [Rpc("Point.buyEnergy")]
    JSONObject buyEnergy(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_buy", BAD_ACCOUNT);
        DateTime dtNow = Account.wholeSeconds(now);
        acc.regenEnergy(dtNow);
        if (acc.m_iEnergy >= acc.m_iMaxEnergy) return fail("is_buy", "行動力已滿！");
        if (acc.m_iPoint < ENERGY_POINT) return fail("is_buy", "所持靈石不足！");
        acc.m_iPoint -= ENERGY_POINT;
        acc.m_iEnergy = acc.m_iMaxEnergy;
        acc.m_dtEnergy = dtNow;
        return reply("is_buy", true, "point", acc.m_iPoint, "energy", acc.m_iEnergy, "energy_time", sqlDate(acc.m_dtEnergy));
    }

    /// <summary>BAG_SLOTS more bag slots for BAG_POINT points.</summary>
    [Rpc("Point.buyBagSize")]
    JSONObject buyBagSize(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_buy", BAD_ACCOUNT);
        if (acc.m_iPoint < BAG_POINT) return fail("is_buy", "所持靈石不足！");
        acc.m_iPoint -= BAG_POINT;
        acc.m_iBagSize += BAG_SLOTS;
        acc.did("EXPAND_BAG");
        return reply("is_buy", true, "point", acc.m_iPoint, "bag_size", acc.m_iBagSize);
    }

    // ---------------- GIAP (Google Play) ----------------

    /// <summary>
    /// The order a purchase ticket stands for, if the billing stand-in signed it and it names a
    /// product of the shop (productId = type, ending in point + a SKU_POINT key); else null.
    /// </summary>
    static JSONObject signedOrder(JSONObject jData, out int iPoint)
    {
        iPoint = 0;
        string strType = jData.optString("type"), strSignedData = jData.optString("signed_data");
        if (!GSIAP.verifySignature(strSignedData, jData.optString("signature"))) return null;
        JSONObject jOrder;
        try { jOrder = JSONObject.Parse(strSignedData); }
        catch (Exception) { return null; }
        if (jOrder == null || string.IsNullOrEmpty(jOrder.optString("orderId")) || jOrder.optString("productId") != strType) return null;
        Match m = Regex.Match(strType ?? "", @"\.point(\d+)$");
        if (!m.Success || !SKU_POINT.TryGetValue(int.Parse(m.Groups[1].Value), out iPoint)) return null;
        return jOrder;
    }

    /// <summary>Verifies a paid ticket and binds its order to the account; is_purchase also for an order verified before and not yet credited (a launch replays those).</summary>
    [Rpc("GIAP.purchaseItem")]
    JSONObject purchaseItem(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_purchase", BAD_ACCOUNT);
        int iPoint;
        JSONObject jOrder = signedOrder(jData, out iPoint);
        if (jOrder == null || jOrder.optInt("purchaseState") != 0) return reply("is_purchase", false);
        string strOrderId = jOrder.optString("orderId");
        PurchaseRecord purchase;
        if (!m_dictPurchase.TryGetValue(strOrderId, out purchase))
        {
            purchase = new PurchaseRecord { m_strOrderId = strOrderId, m_iAccId = acc.m_iAccId, m_strSku = jData.optString("type"), m_iPoint = iPoint };
            m_dictPurchase[strOrderId] = purchase;
        }
        return reply("is_purchase", purchase.m_iAccId == acc.m_iAccId && !purchase.m_bConsumed);
    }

    /// <summary>Credits a verified order's points once, on the consumed ticket (consumeState 1) of the same order.</summary>
    [Rpc("GIAP.consumeItem")]
    JSONObject consumeItem(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_consume", BAD_ACCOUNT);
        int iPoint;
        JSONObject jOrder = signedOrder(jData, out iPoint);
        PurchaseRecord purchase;
        if (jOrder == null || jOrder.optInt("consumeState") != 1
            || !m_dictPurchase.TryGetValue(jOrder.optString("orderId"), out purchase)
            || purchase.m_iAccId != acc.m_iAccId || purchase.m_bConsumed || purchase.m_strSku != jData.optString("type"))
            return reply("is_consume", false);
        purchase.m_bConsumed = true;
        acc.m_iPoint += purchase.m_iPoint;
        acc.did("PURCHASE_POINT");
        acc.did("BUY_POINT", purchase.m_iPoint);
        return reply("is_consume", true, "point", acc.m_iPoint);
    }

    // ---------------- MyCard ----------------

    /// <summary>A new transaction id for a MyCard payment.</summary>
    [Rpc("MyCard.getCPTransId")]
    JSONObject getCPTransId(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_query", BAD_ACCOUNT);
        string strCPTransId = "CP" + now.ToString("yyyyMMdd") + "-" + acc.m_iAccId + "-" + (m_iNextCPTrans++).ToString("D6");
        return reply("is_query", true, "cp_trans_id", strCPTransId);
    }

    /// <summary>
    /// Whether a transaction has been paid. MyCard would report the payment to the game server; it
    /// has no stand-in, so no transaction is ever paid and the answer is is_consume false (the page
    /// polls on, up to its limit).
    /// </summary>
    [Rpc("MyCard.consumeBilling")]
    JSONObject consumeBilling(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_consume", BAD_ACCOUNT);
        return reply("is_consume", false);
    }

    // ---------------- Serial ----------------

    /// <summary>A known code sends its items to the account's mail, once per account.</summary>
    [Rpc("Serial.getSerialItem")]
    JSONObject getSerialItem(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_get", BAD_ACCOUNT);
        string strSerial = (jData.optString("serial") ?? "").Trim().ToUpperInvariant();
        ItemRecord[] arrItem;
        if (!SERIAL_ITEMS.TryGetValue(strSerial, out arrItem)) return fail("is_get", "序號錯誤，請重新輸入！");
        if (!acc.m_setSerial.Add(strSerial)) return fail("is_get", "此序號已使用過！");
        DateTime dtNow = now;
        foreach (ItemRecord item in arrItem) acc.addMail(item.clone(), SERIAL_MSG, dtNow);
        return reply("is_get", true);
    }
}
