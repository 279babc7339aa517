// Stand-in for the game's servers: the RPCs of stage and event battles (unlocked locations, battle
// start with its drop list, the result with rewards, unlocks and missions, revives), the support
// buff and card draws around a battle, and the story CG book. Stage data (energy, drops, order)
// comes from the game's own chapter and event tables; type RAID goes to RaidRpc.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

/// <summary>The battle an account started with Battle.initBattle, until the next one.</summary>
public class BattleRecord
{
    public string m_strType;
    public int m_iChapterId, m_iSectionId, m_iStageId, m_iEventId;
    public XmlNode m_xmlStage;
    /// <summary>What the monsters carry; endBattle's drop_id are indices into it.</summary>
    public readonly List<ItemRecord> m_listDrop = new List<ItemRecord>();
    public int m_iDropMoney;
    public bool m_bEnd;
    public bool m_bWin;
    /// <summary>The support buffs offered before the battle, and how many were drawn.</summary>
    public readonly List<int> m_listBuff = new List<int>();
    public int m_iBuffNum;
    /// <summary>The boxes of the card draw after a win, and how many were opened.</summary>
    public readonly List<ItemRecord> m_listDraw = new List<ItemRecord>();
    public int m_iDrawNum;

    /// <summary>"c-s-st" of a stage, the key of Account.m_dictLocation.</summary>
    public string key { get { return GameServer.stageKey(m_iChapterId, m_iSectionId, m_iStageId); } }
}

public partial class Account
{
    /// <summary>Unlocked stages ("c-s-st") with the three goals reached so far; a new account has 1-1-1.</summary>
    public readonly Dictionary<string, bool[]> m_dictLocation = new Dictionary<string, bool[]> { { "1-1-1", new bool[3] } };
    public int m_iTotalExp = 0;
    public BattleRecord m_battle;
}

public partial class GameServer
{
    /// <summary>A support buff after the free first one, and a card box after the free first one, cost this money each.</summary>
    public const int BUFF_PRICE = 500;
    public const int DRAW_PRICE = 1000;
    /// <summary>Revive type 2 (supports dropped) costs rank × this money; type 3 (supports kept) costs REBORN_POINT points; type 1 restarts free.</summary>
    public const int REBORN_MONEY = 1000;
    public const int REBORN_POINT = 3;
    public const int GOAL_POINT = 1;
    /// <summary>The character a first clear of a stage unlocks.</summary>
    public static readonly Dictionary<string, int> UNLOCK_CHAR = new Dictionary<string, int> { { "1-1-1", 2 }, { "1-1-3", 3 }, { "1-1-4", 4 } };

    static readonly AccData s_formula = new AccData();

    public static string stageKey(int iChapterId, int iSectionId, int iStageId) { return iChapterId + "-" + iSectionId + "-" + iStageId; }

    static XmlNode table(string strName)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(UnityEngine.Resources.Load<UnityEngine.TextAsset>("Values/" + strName).text);
        return doc.DocumentElement;
    }

    static XmlNode child(XmlNode xmlNode, string strId)
    {
        if (xmlNode == null) return null;
        return xmlNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.GetAttribute("id") == strId);
    }

    static XmlNode stageNode(int iChapterId, int iSectionId, int iStageId)
    {
        return child(child(child(table("chapter"), iChapterId.ToString()), iSectionId.ToString()), iStageId.ToString());
    }

    /// <summary>The stage after this one: the next of its section, else the first of the next section or chapter; null after the last.</summary>
    static int[] nextStage(int iChapterId, int iSectionId, int iStageId)
    {
        int[][] arrNext = { new[] { iChapterId, iSectionId, iStageId + 1 }, new[] { iChapterId, iSectionId + 1, 1 }, new[] { iChapterId + 1, 1, 1 } };
        return arrNext.FirstOrDefault(a => stageNode(a[0], a[1], a[2]) != null);
    }

    static int attrInt(XmlNode xmlNode, string strAttr, int iDefault = 0)
    {
        XmlAttribute attr = xmlNode.Attributes[strAttr];
        return attr == null ? iDefault : int.Parse(attr.Value);
    }

    /// <summary>A drop table entry as an item: money and points come in amounts by the stage's energy.</summary>
    static ItemRecord dropItem(XmlNode xmlDrop, int iEp)
    {
        string strType = xmlDrop.Attributes["type"].Value.ToUpper();
        ItemRecord item;
        if (strType == "MONEY") item = ItemRecord.amount("MONEY", 100 * iEp);
        else if (strType == "POINT") item = ItemRecord.amount("POINT", iEp);
        else item = ItemRecord.create(strType, attrInt(xmlDrop, "item_id"), Math.Max(1, attrInt(xmlDrop, "color", 1)));
        item.m_iColor = attrInt(xmlDrop, "color", 1);
        return item;
    }

    static List<ItemRecord> dropList(XmlNode xmlStage, int iEp)
    {
        return child(xmlStage, "drop").ChildNodes.OfType<XmlElement>().Select(e => dropItem(e, iEp)).ToList();
    }

    // ---------------- Location ----------------

    [Rpc("Location.getLocationData")]
    JSONObject getLocationData(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_location", BAD_ACCOUNT);
        string strChapter = jData.optInt("chapter_id") + "-";
        JSONArray jLocation = new JSONArray();
        foreach (var kv in acc.m_dictLocation.Where(kv => kv.Key.StartsWith(strChapter)).OrderBy(kv => kv.Key))
        {
            int[] arrId = kv.Key.Split('-').Select(int.Parse).ToArray();
            jLocation.Add(reply("chapter_id", arrId[0], "section_id", arrId[1], "stage_id", arrId[2],
                "is_rule1", kv.Value[0], "is_rule2", kv.Value[1], "is_rule3", kv.Value[2]));
        }
        return reply("is_location", true, "location", jLocation);
    }

    // ---------------- Battle ----------------

    /// <summary>STAGE (an unlocked stage) or EVENT (while its window is open): spends the energy, makes the drop list and keeps the battle on the account.</summary>
    [Rpc("Battle.initBattle")]
    JSONObject initBattle(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_battle", BAD_ACCOUNT);
        BattleRecord battle = new BattleRecord { m_strType = jData.optString("type") };
        if (battle.m_strType == "STAGE")
        {
            battle.m_iChapterId = jData.optInt("chapter_id");
            battle.m_iSectionId = jData.optInt("section_id");
            battle.m_iStageId = jData.optInt("stage_id");
            battle.m_xmlStage = stageNode(battle.m_iChapterId, battle.m_iSectionId, battle.m_iStageId);
            if (battle.m_xmlStage == null) return fail("is_battle", "關卡不存在");
            if (!acc.m_dictLocation.ContainsKey(battle.key)) return fail("is_battle", "關卡尚未開放");
        }
        else if (battle.m_strType == "EVENT")
        {
            battle.m_iEventId = jData.optInt("event_id");
            battle.m_xmlStage = child(table("event"), battle.m_iEventId.ToString());
            if (battle.m_xmlStage == null) return fail("is_battle", "活動不存在");
            if (eventRemain(battle.m_iEventId, now) <= 0) return fail("is_battle", "活動尚未開放");
        }
        else return fail("is_battle", "不支援的戰鬥");
        if (acc.bagItemNum > acc.m_iBagSize) return fail("is_battle", "背包空間不足");
        int iEp = attrInt(battle.m_xmlStage, "ep");
        if (!acc.spendEnergy(iEp, now)) return fail("is_battle", "行動力不足");
        battle.m_listDrop.AddRange(dropList(battle.m_xmlStage, iEp));
        battle.m_iDropMoney = 100 * iEp;
        acc.m_battle = battle;
        return reply("is_battle", true);
    }

    [Rpc("Battle.getBattleData")]
    JSONObject getBattleData(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_battle", BAD_ACCOUNT);
        if (jData.optString("type") == "RAID") return raidBattleData(acc);
        BattleRecord battle = acc.m_battle;
        if (battle == null || battle.m_bEnd || battle.m_strType != jData.optString("type")) return fail("is_battle", "沒有進行中的戰鬥");
        JSONArray jItem = new JSONArray();
        foreach (ItemRecord item in battle.m_listDrop) jItem.Add(item.toJson());
        bool[] arrClear;
        if (!(battle.m_strType == "EVENT" ? acc.m_dictEventRule.TryGetValue(battle.m_iEventId, out arrClear) : acc.m_dictLocation.TryGetValue(battle.key, out arrClear))) arrClear = new bool[3];
        return reply("is_battle", true, "drop_money", battle.m_iDropMoney, "item", jItem,
            "chapter_id", battle.m_iChapterId, "section_id", battle.m_iSectionId, "stage_id", battle.m_iStageId,
            "event_id", battle.m_iEventId, "raid_id", 0,
            "is_clear1", arrClear[0], "is_clear2", arrClear[1], "is_clear3", arrClear[2]);
    }

    /// <summary>
    /// is_clear1 is the win. A win grants the items at the picked-up drop positions, the drop
    /// money (up to what the battle held), exp by the stage's energy with level-ups and the goals
    /// reached (of the stage, or the event); a stage also unlocks the next stage and the character
    /// it unlocks. A loss grants nothing.
    /// </summary>
    [Rpc("Battle.endBattle")]
    JSONObject endBattle(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_battle", BAD_ACCOUNT);
        if (jData.optString("type") == "RAID") return raidEndBattle(acc, jData);
        BattleRecord battle = acc.m_battle;
        if (battle == null || battle.m_bEnd || battle.m_strType != jData.optString("type")) return fail("is_battle", "沒有進行中的戰鬥");
        battle.m_bEnd = true;
        battle.m_bWin = jData.optInt("is_clear1") == 1;
        JSONArray jItem = new JSONArray();
        int iDropMoney = 0;
        bool bNext = true;
        if (battle.m_bWin)
        {
            JSONArray jDropId = jData.optJSONArray("drop_id") ?? new JSONArray();
            foreach (int iDropId in Enumerable.Range(0, jDropId.Count).Select(i => jDropId.optInt(i)).Distinct())
            {
                if (iDropId < 0 || iDropId >= battle.m_listDrop.Count) continue;
                ItemRecord item = battle.m_listDrop[iDropId];
                BagRecord bag = acc.give(item, now);
                jItem.Add(bag != null ? bag.toJson(acc.m_iAccId) : reply("acc_id", acc.m_iAccId, "bag_id", 0, "item", item.toJson()));
            }
            iDropMoney = Math.Max(0, Math.Min(jData.optInt("drop_money"), battle.m_iDropMoney));
            acc.m_iMoney += iDropMoney;
            gainExp(acc, 20 * attrInt(battle.m_xmlStage, "ep"));
            acc.did("CLEAR_BATTLE");
            if (battle.m_strType == "EVENT")
            {
                bool[] arrRule;
                if (!acc.m_dictEventRule.TryGetValue(battle.m_iEventId, out arrRule)) acc.m_dictEventRule[battle.m_iEventId] = arrRule = new bool[3];
                for (int i = 0; i < 3; i++) arrRule[i] |= jData.optInt("is_clear" + (i + 1)) == 1;
            }
            if (battle.m_strType == "STAGE")
            {
                bool[] arrClear = acc.m_dictLocation[battle.key];
                bool bWasClear = arrClear[0], bWasComplete = arrClear.All(b => b);
                for (int i = 0; i < 3; i++) arrClear[i] |= jData.optInt("is_clear" + (i + 1)) == 1;
                // The goal rewards UIWin shows: a point for the first clear, one for the first time all three goals are met.
                if (!bWasClear) acc.m_iPoint += GOAL_POINT;
                if (!bWasComplete && arrClear.All(b => b)) acc.m_iPoint += GOAL_POINT;
                int[] arrNext = nextStage(battle.m_iChapterId, battle.m_iSectionId, battle.m_iStageId);
                bNext = arrNext != null;
                if (bNext && !acc.m_dictLocation.ContainsKey(stageKey(arrNext[0], arrNext[1], arrNext[2])))
                {
                    acc.m_dictLocation[stageKey(arrNext[0], arrNext[1], arrNext[2])] = new bool[3];
                    acc.m_iChapterId = Math.Max(acc.m_iChapterId, arrNext[0]);
                }
                int iChar;
                if (UNLOCK_CHAR.TryGetValue(battle.key, out iChar)) acc.m_arrChar[iChar - 1] = 1;
            }
        }
        return reply("is_battle", true, "item", jItem, "money", acc.m_iMoney, "drop_money", iDropMoney,
            "total_exp", acc.m_iTotalExp, "max_energy", acc.m_iMaxEnergy, "max_cost", acc.m_iMaxCost, "is_next", bNext,
            "is_char1", acc.m_arrChar[0], "is_char2", acc.m_arrChar[1], "is_char3", acc.m_arrChar[2], "is_char4", acc.m_arrChar[3]);
    }

    /// <summary>exp is the part within the rank; each rank reached raises max energy and max cost by the game's formulas.</summary>
    public static void gainExp(Account acc, int iExp)
    {
        acc.m_iTotalExp += iExp;
        acc.m_iExp += iExp;
        while (acc.m_iExp >= s_formula.getExpNeedByLv(acc.m_iRank))
        {
            acc.m_iExp -= s_formula.getExpNeedByLv(acc.m_iRank);
            acc.m_iRank++;
            acc.m_iMaxEnergy = Math.Max(acc.m_iMaxEnergy, s_formula.getMaxEnergyByLv(acc.m_iRank));
            acc.m_iMaxCost = Math.Max(acc.m_iMaxCost, s_formula.getMaxCostByLv(acc.m_iRank));
        }
    }

    /// <summary>After a loss in the running battle: type 1 restarts it, 2 and 3 revive (see REBORN_MONEY, REBORN_POINT).</summary>
    [Rpc("Battle.continueBattle")]
    JSONObject continueBattle(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_continue", BAD_ACCOUNT);
        if ((acc.m_battle == null || acc.m_battle.m_bEnd) && acc.m_iRaidBattleId == 0) return fail("is_continue", "沒有進行中的戰鬥");
        int iType = jData.optInt("type");
        if (iType == 2)
        {
            if (acc.m_iMoney < acc.m_iRank * REBORN_MONEY) return fail("is_continue", "金錢不足！");
            acc.m_iMoney -= acc.m_iRank * REBORN_MONEY;
        }
        else if (iType == 3)
        {
            if (acc.m_iPoint < REBORN_POINT) return fail("is_continue", "所持靈石不足！");
            acc.m_iPoint -= REBORN_POINT;
        }
        else if (iType != 1) return fail("is_continue", "不支援的請求");
        else acc.m_battle.m_iBuffNum = 0;
        return reply("is_continue", true, "money", acc.m_iMoney, "point", acc.m_iPoint);
    }

    // ---------------- Draw ----------------

    /// <summary>Five different supports of the support table, kept for the running battle.</summary>
    [Rpc("Draw.getBuffData")]
    JSONObject getBuffData(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_draw", BAD_ACCOUNT);
        BattleRecord battle = acc.m_battle;
        if (battle == null || battle.m_bEnd) return fail("is_draw", "沒有進行中的戰鬥");
        if (battle.m_listBuff.Count == 0)
        {
            List<int> listId = table("support").ChildNodes.OfType<XmlElement>().Select(e => int.Parse(e.GetAttribute("id"))).ToList();
            while (battle.m_listBuff.Count < 5 && listId.Count > 0)
            {
                int i = m_random.Next(listId.Count);
                battle.m_listBuff.Add(listId[i]);
                listId.RemoveAt(i);
            }
        }
        return reply("is_draw", true, "buff", array(battle.m_listBuff.Cast<object>()));
    }

    /// <summary>Draws the next support in order: the first is free, each further one costs BUFF_PRICE.</summary>
    [Rpc("Draw.getBuffItem")]
    JSONObject getBuffItem(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_draw", BAD_ACCOUNT);
        BattleRecord battle = acc.m_battle;
        if (battle == null || battle.m_bEnd) return fail("is_draw", "沒有進行中的戰鬥");
        if (battle.m_iBuffNum >= 5) return fail("is_draw", "輔助效果已全部抽取");
        if (battle.m_iBuffNum > 0)
        {
            if (acc.m_iMoney < BUFF_PRICE) return fail("is_draw", "金錢不足！");
            acc.m_iMoney -= BUFF_PRICE;
        }
        battle.m_iBuffNum++;
        acc.did("SUPPORT");
        return reply("is_draw", true, "money", acc.m_iMoney, "point", acc.m_iPoint);
    }

    /// <summary>Five boxes from the won battle's drop table, kept until the next battle.</summary>
    [Rpc("Draw.getDrawData")]
    JSONObject getDrawData(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_draw", BAD_ACCOUNT);
        BattleRecord battle = acc.m_battle;
        if (battle == null || !battle.m_bWin) return fail("is_draw", "沒有可以翻開的卡片");
        if (battle.m_listDraw.Count == 0)
        {
            List<ItemRecord> listDrop = dropList(battle.m_xmlStage, attrInt(battle.m_xmlStage, "ep"));
            for (int i = 0; i < 5; i++) battle.m_listDraw.Add(listDrop[m_random.Next(listDrop.Count)]);
        }
        JSONArray jItem = new JSONArray();
        foreach (ItemRecord item in battle.m_listDraw) jItem.Add(item.toJson());
        return reply("is_draw", true, "item", jItem);
    }

    /// <summary>Opens the next box and gives its item: the first is free, each further one costs DRAW_PRICE.</summary>
    [Rpc("Draw.getDrawItem")]
    JSONObject getDrawItem(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_draw", BAD_ACCOUNT);
        BattleRecord battle = acc.m_battle;
        if (battle == null || !battle.m_bWin) return fail("is_draw", "沒有可以翻開的卡片");
        if (battle.m_listDraw.Count == 0) getDrawData(jData);
        if (battle.m_iDrawNum >= battle.m_listDraw.Count) return fail("is_draw", "卡片已全部翻開");
        if (battle.m_iDrawNum > 0)
        {
            if (acc.m_iMoney < DRAW_PRICE) return fail("is_draw", "金錢不足！");
            acc.m_iMoney -= DRAW_PRICE;
        }
        acc.give(battle.m_listDraw[battle.m_iDrawNum++], now);
        acc.did("DRAW");
        return reply("is_draw", true, "money", acc.m_iMoney, "point", acc.m_iPoint, "bag_item_num", acc.bagItemNum);
    }

    // ---------------- Login ----------------

    [Rpc("Login.saveCG")]
    JSONObject saveCG(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_save", BAD_ACCOUNT);
        JSONArray jCGId = jData.optJSONArray("cg_id") ?? new JSONArray();
        for (int i = 0; i < jCGId.Count; i++)
            if (!acc.m_listCG.Contains(jCGId.optInt(i))) acc.m_listCG.Add(jCGId.optInt(i));
        return reply("is_save", true);
    }
}
