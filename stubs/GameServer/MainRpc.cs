// Stand-in for the game's servers: the RPCs the "Game" scene's main page sends (account data, team
// equipment, online box, daily reward, naming, tutorial flag, rating), answered from the account's
// state and the server's clock.
using System;
using System.Globalization;
using System.Linq;

public partial class GameServer
{
    /// <summary>Points a rename costs once the account has a name (ShopPage checks the same 3).</summary>
    public const int RENAME_POINT = 3;
    public const int MAX_NAME_LENGTH = 12;

    /// <summary>The daily-login sequence, shown whole by UIDaily (8 a row); daily_num counts the days claimed and wraps.</summary>
    public static readonly ItemRecord[] DAILY_REWARD =
    {
        ItemRecord.amount("MONEY", 1000), ItemRecord.amount("POINT", 2), ItemRecord.create("RES", 1), ItemRecord.amount("MONEY", 2000),
        ItemRecord.amount("POINT", 3), ItemRecord.create("SKILL", 1), ItemRecord.amount("MONEY", 3000), ItemRecord.create("WEAP", 1, 2),
        ItemRecord.amount("MONEY", 1500), ItemRecord.amount("POINT", 3), ItemRecord.create("RES", 1), ItemRecord.amount("MONEY", 2500),
        ItemRecord.amount("POINT", 4), ItemRecord.create("SKILL", 1, 2), ItemRecord.amount("MONEY", 3500), ItemRecord.create("WEAP", 1, 3),
        ItemRecord.amount("MONEY", 2000), ItemRecord.amount("POINT", 4), ItemRecord.create("RES", 1, 2), ItemRecord.amount("MONEY", 3000),
        ItemRecord.amount("POINT", 5), ItemRecord.create("SKILL", 1, 3), ItemRecord.amount("MONEY", 5000), ItemRecord.amount("POINT", 10),
    };

    /// <summary>The online boxes of a day, in order: the wait (minutes, from the previous claim or the day's first look) and the item.</summary>
    public static readonly int[] ONLINE_BOX_MINUTES = { 5, 10, 20, 30, 60 };
    public static readonly ItemRecord[] ONLINE_BOX_ITEM =
    {
        ItemRecord.amount("MONEY", 500), ItemRecord.amount("POINT", 1), ItemRecord.create("RES", 1), ItemRecord.amount("MONEY", 1000), ItemRecord.amount("POINT", 3),
    };

    /// <summary>The client's date format (GeneralManager.getTimeBySqlDate).</summary>
    public static string sqlDate(DateTime dt) { return dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }

    /// <summary>The failure shape with the reply's flag set false.</summary>
    static JSONObject fail(string strFlag, string strMsg)
    {
        JSONObject j = fail(strMsg);
        j.Add(strFlag, false);
        return j;
    }

    const string BAD_ACCOUNT = "帳號驗證失敗，請重新登入";

    /// <summary>The account of a request (acc_id and token checked), its clock-based state started.</summary>
    Account player(JSONObject jData)
    {
        Account acc = account(jData);
        if (acc != null) acc.start(now);
        return acc;
    }

    static JSONArray array(System.Collections.Generic.IEnumerable<object> values)
    {
        JSONArray j = new JSONArray();
        foreach (object o in values) j.Add(o);
        return j;
    }

    // ---------------- Login ----------------

    [Rpc("Login.getAccData")]
    JSONObject getAccData(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_acc", BAD_ACCOUNT);
        DateTime dtNow = Account.wholeSeconds(now);
        acc.regenEnergy(dtNow);
        // login_time is the account's first load of the current calendar day.
        if (acc.m_dtLogin.Date < dtNow.Date) acc.m_dtLogin = dtNow;
        return reply("is_acc", true, "name", acc.m_strName, "point", acc.m_iPoint, "fpoint", acc.m_iFPoint,
            "money", acc.m_iMoney, "energy", acc.m_iEnergy, "max_energy", acc.m_iMaxEnergy,
            "bag_item_num", acc.bagItemNum, "bag_size", acc.m_iBagSize, "max_cost", acc.m_iMaxCost,
            "rank_score", acc.m_iRankScore, "exp", acc.m_iExp, "rank", acc.m_iRank, "battle_id", acc.m_iBattleId,
            "chapter_id", acc.m_iChapterId, "team_id", acc.m_iTeamId, "is_teach", acc.m_iTeach,
            "exchange_num", acc.m_dtExchangeDay == dtNow.Date ? acc.m_iExchangeNum : 0, "is_mail", acc.hasMail, "cg_book", array(acc.m_listCG.Cast<object>()),
            "draw_money_num", acc.m_iDrawMoneyNum,
            "is_char1", acc.m_arrChar[0], "is_char2", acc.m_arrChar[1], "is_char3", acc.m_arrChar[2], "is_char4", acc.m_arrChar[3],
            "is_name", acc.m_iName, "login_time", sqlDate(acc.m_dtLogin), "energy_time", sqlDate(acc.m_dtEnergy),
            "now_time", sqlDate(dtNow));
    }

    /// <summary>The first name is free; a rename costs RENAME_POINT points. Names are trimmed, 1..12 characters, unique among named accounts.</summary>
    [Rpc("Login.setName")]
    JSONObject setName(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_set", BAD_ACCOUNT);
        string strName = (jData.optString("name") ?? "").Trim();
        if (strName.Length == 0) return fail("is_set", "名稱不可為空白");
        if (strName.Length > MAX_NAME_LENGTH) return fail("is_set", "名稱最多" + MAX_NAME_LENGTH + "個字");
        if (m_dictAccount.Values.Any(a => a != acc && a.m_iName == 1 && a.m_strName == strName)) return fail("is_set", "名稱已被使用");
        if (acc.m_iName == 1)
        {
            if (acc.m_iPoint < RENAME_POINT) return fail("is_set", "所持靈石不足！");
            acc.m_iPoint -= RENAME_POINT;
        }
        acc.m_strName = strName;
        acc.m_iName = 1;
        return reply("is_set", true, "name", acc.m_strName, "point", acc.m_iPoint);
    }

    [Rpc("Login.clearTeach")]
    JSONObject clearTeach(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_clear", BAD_ACCOUNT);
        acc.m_iTeach = 1;
        return reply("is_clear", true);
    }

    [Rpc("Login.rankScore")]
    JSONObject rankScore(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_save", BAD_ACCOUNT);
        int iScore = jData.optInt("score");
        if (iScore < 1 || iScore > 5) return fail("is_save", "評分須為1到5");
        acc.m_iRankScore = iScore;
        return reply("is_save", true);
    }

    // ---------------- Equip ----------------

    /// <summary>equip[i] is character i+1's TEAM; each slot holds the BAG it wears, or is left out when empty.</summary>
    [Rpc("Equip.getTeamEquip")]
    JSONObject getTeamEquip(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_equip", BAD_ACCOUNT);
        int iTeamId = jData.optInt("team_id");
        if (iTeamId < 1) return fail("is_equip", "隊伍不存在");
        return reply("is_equip", true, "equip", teamJson(acc, iTeamId));
    }

    JSONArray teamJson(Account acc, int iTeamId)
    {
        int[][] arrTeam = acc.team(iTeamId);
        JSONArray jEquip = new JSONArray();
        for (int i = 0; i < 4; i++)
        {
            JSONObject jTeam = reply("char_id", i + 1, "acc_id", acc.m_iAccId);
            for (int s = 0; s < Account.TEAM_SLOTS.Length; s++)
            {
                BagRecord bag = arrTeam[i][s] == 0 ? null : acc.bagItem(arrTeam[i][s]);
                if (bag != null) jTeam.Add(Account.TEAM_SLOTS[s] + "_data", bag.toJson(acc.m_iAccId));
            }
            jEquip.Add(jTeam);
        }
        return jEquip;
    }

    // ---------------- OnlineBox ----------------

    /// <summary>Today's next box, or -1 when all of the day's boxes are claimed; a new day starts the row again.</summary>
    int onlineBox(Account acc)
    {
        DateTime dtNow = now;
        if (acc.m_dtOnlineBoxDay != dtNow.Date)
        {
            acc.m_dtOnlineBoxDay = dtNow.Date;
            acc.m_iOnlineBoxNum = 0;
            acc.m_dtOnlineBox = dtNow.AddMinutes(ONLINE_BOX_MINUTES[0]);
        }
        return acc.m_iOnlineBoxNum < ONLINE_BOX_ITEM.Length ? acc.m_iOnlineBoxNum : -1;
    }

    int onlineBoxRemain(Account acc)
    {
        return Math.Max(0, (int)Math.Ceiling((acc.m_dtOnlineBox - now).TotalSeconds));
    }

    /// <summary>remain_time is whole seconds until the box can be claimed (0 = now); no box left today answers is_onlinebox false.</summary>
    [Rpc("OnlineBox.getOnlineBoxData")]
    JSONObject getOnlineBoxData(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_onlinebox", BAD_ACCOUNT);
        int iBox = onlineBox(acc);
        if (iBox < 0) return reply("is_onlinebox", false, "remain_time", 0);
        return reply("is_onlinebox", true, "item", ONLINE_BOX_ITEM[iBox].toJson(), "remain_time", onlineBoxRemain(acc));
    }

    [Rpc("OnlineBox.getOnlineBoxItem")]
    JSONObject getOnlineBoxItem(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_onlinebox", BAD_ACCOUNT);
        int iBox = onlineBox(acc);
        if (iBox < 0) return fail("is_onlinebox", "今日的線上禮物已全部領取");
        if (onlineBoxRemain(acc) > 0) return fail("is_onlinebox", "時間未到，還不能領取");
        ItemRecord item = ONLINE_BOX_ITEM[iBox];
        acc.give(item, now);
        acc.m_iOnlineBoxNum++;
        acc.did("ONLINE_BOX");
        if (acc.m_iOnlineBoxNum < ONLINE_BOX_MINUTES.Length) acc.m_dtOnlineBox = now.AddMinutes(ONLINE_BOX_MINUTES[acc.m_iOnlineBoxNum]);
        return reply("is_onlinebox", true, "point", acc.m_iPoint, "money", acc.m_iMoney, "bag_item_num", acc.bagItemNum,
            "item", item.toJson(), "is_mail", acc.hasMail);
    }

    // ---------------- Daily ----------------

    /// <summary>
    /// The first call of a calendar day claims the next day of the sequence (daily_num, 1-based,
    /// wrapping after DAILY_REWARD) and answers the whole table; later calls that day answer
    /// is_daily false.
    /// </summary>
    [Rpc("Daily.chkDailyReward")]
    JSONObject chkDailyReward(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_daily", BAD_ACCOUNT);
        DateTime dtToday = now.Date;
        if (acc.m_dtDaily == dtToday) return reply("is_daily", false, "daily_num", dailyNum(acc));
        acc.m_dtDaily = dtToday;
        acc.m_iDailyNum++;
        int iDailyNum = dailyNum(acc);
        acc.give(DAILY_REWARD[iDailyNum - 1], now);
        JSONObject jDaily = new JSONObject();
        for (int i = 0; i < DAILY_REWARD.Length; i++) jDaily.Add((i + 1).ToString(), DAILY_REWARD[i].toJson());
        return reply("is_daily", true, "point", acc.m_iPoint, "money", acc.m_iMoney, "bag_item_num", acc.bagItemNum,
            "daily", jDaily, "daily_num", iDailyNum, "is_mail", acc.hasMail);
    }

    static int dailyNum(Account acc)
    {
        return acc.m_iDailyNum == 0 ? 0 : (acc.m_iDailyNum - 1) % DAILY_REWARD.Length + 1;
    }
}
