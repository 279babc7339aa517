// Stand-in for the game's servers: missions, whose progress is what the account did (Account.did,
// counted by mission type), and events, open in windows of the server's clock.
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>A mission: reach max_num of what the account did of its type, then claim the rewards once.</summary>
public class MissionRecord
{
    public int m_iMissionId;
    public string m_strName;
    public string m_strType;
    public int m_iMaxNum;
    public ItemRecord[] m_arrReward;
}

public partial class Account
{
    /// <summary>The missions whose rewards the account has claimed (state DONE).</summary>
    public readonly HashSet<int> m_setMissionDone = new HashSet<int>();
    /// <summary>event_id → the event's goals (rules 0..2) the account has met; the event battle's end records them.</summary>
    public readonly Dictionary<int, bool[]> m_dictEventRule = new Dictionary<int, bool[]>();
}

public partial class GameServer
{
    /// <summary>The missions, one per type MissionPage knows (its Go jumps by type).</summary>
    public static readonly MissionRecord[] MISSIONS =
    {
        mission(1, "通關任意關卡3次", "CLEAR_BATTLE", 3, ItemRecord.amount("MONEY", 2000), ItemRecord.amount("EXP", 50)),
        mission(2, "強化裝備1次", "UPGRADE", 1, ItemRecord.amount("MONEY", 1000)),
        mission(3, "交換物品1次", "EXCHANGE", 1, ItemRecord.amount("POINT", 3)),
        mission(4, "金錢鍛造10次", "N_GOTCHA", 10, ItemRecord.amount("MONEY", 3000)),
        mission(5, "靈石鍛造1次", "P_GOTCHA", 1, ItemRecord.amount("POINT", 5)),
        mission(6, "領取線上禮物3次", "ONLINE_BOX", 3, ItemRecord.amount("MONEY", 1000)),
        mission(7, "抽取戰鬥輔助3次", "SUPPORT", 3, ItemRecord.amount("MONEY", 1000)),
        mission(8, "翻開過關卡片3次", "DRAW", 3, ItemRecord.amount("MONEY", 1000)),
        mission(9, "擴充背包1次", "EXPAND_BAG", 1, ItemRecord.amount("POINT", 3)),
        mission(10, "重置詞綴1次", "SHUFFLE_PREFIX", 1, ItemRecord.amount("MONEY", 1000)),
        mission(11, "購買靈石1次", "PURCHASE_POINT", 1, ItemRecord.amount("POINT", 10)),
        mission(12, "累計購買靈石100個", "BUY_POINT", 100, ItemRecord.amount("POINT", 20)),
        mission(13, "完成討伐戰1次", "RAID", 1, ItemRecord.amount("POINT", 5), ItemRecord.amount("EXP", 50)),
        mission(14, "完成5個任務", "CLEAR_MISSION", 5, ItemRecord.amount("POINT", 10)),
    };

    static MissionRecord mission(int iMissionId, string strName, string strType, int iMaxNum, params ItemRecord[] arrReward)
    {
        return new MissionRecord { m_iMissionId = iMissionId, m_strName = strName, m_strType = strType, m_iMaxNum = iMaxNum, m_arrReward = arrReward };
    }

    static int missionNum(Account acc, MissionRecord mission)
    {
        int iNum;
        acc.m_dictDone.TryGetValue(mission.m_strType, out iNum);
        return iNum;
    }

    /// <summary>STILL until num reaches max_num, then FINISH until claimed, then DONE.</summary>
    static string missionState(Account acc, MissionRecord mission)
    {
        if (acc.m_setMissionDone.Contains(mission.m_iMissionId)) return "DONE";
        return missionNum(acc, mission) >= mission.m_iMaxNum ? "FINISH" : "STILL";
    }

    [Rpc("Mission.getMissionData")]
    JSONObject getMissionData(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_mission", BAD_ACCOUNT);
        JSONArray jArrMission = new JSONArray();
        foreach (MissionRecord mission in MISSIONS)
        {
            jArrMission.Add(reply("mission_id", mission.m_iMissionId, "name", mission.m_strName, "type", mission.m_strType,
                "num", missionNum(acc, mission), "max_num", mission.m_iMaxNum,
                "reward", array(mission.m_arrReward.Select(r => (object)r.toJson())), "state", missionState(acc, mission)));
        }
        return reply("is_mission", true, "mission", jArrMission);
    }

    /// <summary>Gives a finished mission's rewards once; claiming counts towards CLEAR_MISSION.</summary>
    [Rpc("Mission.getMissionReward")]
    JSONObject getMissionReward(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_mission", BAD_ACCOUNT);
        MissionRecord mission = MISSIONS.FirstOrDefault(m => m.m_iMissionId == jData.optInt("mission_id"));
        if (mission == null) return fail("is_mission", "任務不存在！");
        string strState = missionState(acc, mission);
        if (strState == "DONE") return fail("is_mission", "獎勵已領取！");
        if (strState == "STILL") return fail("is_mission", "任務尚未完成！");
        DateTime dtNow = now;
        foreach (ItemRecord item in mission.m_arrReward) acc.give(item, dtNow);
        acc.m_setMissionDone.Add(mission.m_iMissionId);
        acc.did("CLEAR_MISSION");
        return reply("is_mission", true, "point", acc.m_iPoint, "money", acc.m_iMoney, "exp", acc.m_iExp);
    }

    // ---------------- Event ----------------

    /// <summary>When the events of the event table are open: every Saturday and Sunday (1), daily 20:00-22:00 (2).</summary>
    public static readonly string[] EVENT_TIME = { "", "每週六、日開放", "每日20:00-22:00開放" };

    /// <summary>Seconds until an event's current window closes, or 0 while it is closed (or unknown).</summary>
    public static int eventRemain(int iEventId, DateTime dtNow)
    {
        DateTime dtEnd;
        if (iEventId == 1)
        {
            if (dtNow.DayOfWeek != DayOfWeek.Saturday && dtNow.DayOfWeek != DayOfWeek.Sunday) return 0;
            dtEnd = dtNow.Date.AddDays(dtNow.DayOfWeek == DayOfWeek.Saturday ? 2 : 1);
        }
        else if (iEventId == 2)
        {
            if (dtNow.Hour < 20 || dtNow.Hour >= 22) return 0;
            dtEnd = dtNow.Date.AddHours(22);
        }
        else return 0;
        return (int)Math.Ceiling((dtEnd - dtNow).TotalSeconds);
    }

    /// <summary>event_node: each event with remain_time and its opening time; event: the goals met, per event played.</summary>
    [Rpc("Event.getEventData")]
    JSONObject getEventData(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_event", BAD_ACCOUNT);
        DateTime dtNow = now;
        JSONArray jArrNode = new JSONArray();
        for (int i = 1; i < EVENT_TIME.Length; i++)
            jArrNode.Add(reply("event_id", i, "remain_time", eventRemain(i, dtNow), "time", EVENT_TIME[i]));
        JSONArray jArrEvent = new JSONArray();
        foreach (KeyValuePair<int, bool[]> kv in acc.m_dictEventRule)
            jArrEvent.Add(reply("event_id", kv.Key, "is_rule1", kv.Value[0], "is_rule2", kv.Value[1], "is_rule3", kv.Value[2]));
        return reply("is_event", true, "event_node", jArrNode, "event", jArrEvent);
    }
}
