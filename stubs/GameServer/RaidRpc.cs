// Stand-in for the game's servers: the co-op raid. The lobby (Raid.*: rooms of up to four players,
// shared by every client of this server), the battle barrier (joinRaidBattle, syncRaid,
// chkRaidSync), the relay's latest blob per member (RaidCache.*, served over UDP), and the RAID
// type of Battle.getBattleData / Battle.endBattle (raidBattleData / raidEndBattle, which the
// Battle RPCs call for type "RAID").
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>A player in a raid room: avatar (the character fought with), ready flag, battle progress and relay blob.</summary>
public class RaidMember
{
    public int m_iAccId;
    public int m_iAvatar = 1;
    public int m_iReady;
    public bool m_bJoined;
    public bool m_bSynced;
    /// <summary>The latest hex blob pushed over the relay, "0" until the first push.</summary>
    public string m_strData = "0";
}

/// <summary>A raid room: slots player1..4 keep their place when others leave; room_state WAIT, then START.</summary>
public class RaidRoom
{
    public const int MAX_PLAYER = 4;
    public int m_iRoomNo;
    public int m_iRaidId;
    public int m_iLeaderId;
    public string m_strState = "WAIT";
    public readonly RaidMember[] m_arrSlot = new RaidMember[MAX_PLAYER];

    public IEnumerable<RaidMember> members { get { return m_arrSlot.Where(m => m != null); } }

    public RaidMember member(int iAccId) { return members.FirstOrDefault(m => m.m_iAccId == iAccId); }
}

/// <summary>A raid of the client's raid.xml: its energy cost and drop table (type, item_id, color).</summary>
public class RaidInfo
{
    public int m_iEp;
    public ItemRecord[] m_arrDrop;
}

public partial class Account
{
    /// <summary>The raid room last entered (0 = none); a kick leaves it set, so the room's next poll shows the player gone.</summary>
    public int m_iRoomNo;
    /// <summary>The raid being fought (0 = none), its drop list and drop money, from joinRaidBattle to endBattle.</summary>
    public int m_iRaidBattleId;
    public List<ItemRecord> m_listRaidDrop = new List<ItemRecord>();
    public int m_iRaidDropMoney;
    /// <summary>raid_id → the stars (rules 0..2) earned; a raid never won has no entry.</summary>
    public readonly Dictionary<int, bool[]> m_dictRaidRule = new Dictionary<int, bool[]>();
}

public partial class GameServer
{
    /// <summary>The raids of Resources/Values/raid.xml, by raid_id.</summary>
    public static readonly SortedDictionary<int, RaidInfo> RAID = new SortedDictionary<int, RaidInfo>
    {
        { 1, new RaidInfo { m_iEp = 5, m_arrDrop = new[] { ItemRecord.create("WEAP", 4, 3), ItemRecord.create("BODY", 2, 2), ItemRecord.create("RES", 3, 4) } } },
        { 2, new RaidInfo { m_iEp = 8, m_arrDrop = new[] { ItemRecord.create("WEAP", 3, 3), ItemRecord.create("ORNAMENT", 2, 3), ItemRecord.create("SKILL", 5, 3) } } },
    };
    /// <summary>Money scattered in a raid and exp for a won raid, per point of its energy cost.</summary>
    public const int RAID_MONEY_PER_EP = 100;
    public const int RAID_EXP_PER_EP = 20;
    public const int FIRST_ROOM_NO = 10001;

    readonly SortedDictionary<int, RaidRoom> m_dictRoom = new SortedDictionary<int, RaidRoom>();
    int m_iNextRoomNo = FIRST_ROOM_NO;
    static readonly Regex HEX = new Regex("^([0-9A-Fa-f]{2})+$");

    /// <summary>A room by number, for tests to look at the server's state (null if none).</summary>
    public RaidRoom findRoom(int iRoomNo)
    {
        lock (m_lock)
        {
            RaidRoom room;
            return m_dictRoom.TryGetValue(iRoomNo, out room) ? room : null;
        }
    }

    /// <summary>The room the account is in (null if none, or kicked from it).</summary>
    RaidRoom roomOf(Account acc)
    {
        RaidRoom room;
        return m_dictRoom.TryGetValue(acc.m_iRoomNo, out room) && room.member(acc.m_iAccId) != null ? room : null;
    }

    JSONObject roomJson(RaidRoom room)
    {
        JSONObject j = reply("room_no", room.m_iRoomNo, "raid_id", room.m_iRaidId, "leader_id", room.m_iLeaderId, "room_state", room.m_strState);
        for (int i = 0; i < RaidRoom.MAX_PLAYER; i++)
        {
            RaidMember m = room.m_arrSlot[i];
            if (m == null) continue;
            Account acc = m_dictAccount[m.m_iAccId];
            j.Add("player" + (i + 1), reply("acc_id", m.m_iAccId, "avatar", m.m_iAvatar, "ready", m.m_iReady, "lv", acc.m_iRank, "name", acc.m_strName));
        }
        return j;
    }

    static bool hasChar(Account acc, int iCharId) { return iCharId >= 1 && iCharId <= 4 && acc.m_arrChar[iCharId - 1] == 1; }

    /// <summary>Leaves the current room: an emptied room closes, a leaving leader hands over to the first member left.</summary>
    void leaveRoom(Account acc)
    {
        RaidRoom room = roomOf(acc);
        acc.m_iRoomNo = 0;
        if (room == null) return;
        for (int i = 0; i < RaidRoom.MAX_PLAYER; i++)
            if (room.m_arrSlot[i] != null && room.m_arrSlot[i].m_iAccId == acc.m_iAccId) room.m_arrSlot[i] = null;
        if (!room.members.Any()) m_dictRoom.Remove(room.m_iRoomNo);
        else if (room.m_iLeaderId == acc.m_iAccId) room.m_iLeaderId = room.members.First().m_iAccId;
    }

    /// <summary>Takes the first free slot of the room (leaving any other room), with the character as avatar, or the first one owned.</summary>
    void enterRoom(Account acc, RaidRoom room, int iCharId)
    {
        if (room.member(acc.m_iAccId) != null) return;
        leaveRoom(acc);
        int iSlot = System.Array.IndexOf(room.m_arrSlot, null);
        room.m_arrSlot[iSlot] = new RaidMember { m_iAccId = acc.m_iAccId, m_iAvatar = hasChar(acc, iCharId) ? iCharId : System.Array.IndexOf(acc.m_arrChar, 1) + 1 };
        acc.m_iRoomNo = room.m_iRoomNo;
    }

    static bool isOpen(RaidRoom room) { return room.m_strState == "WAIT" && room.members.Count() < RaidRoom.MAX_PLAYER; }

    // ---------------- Raid: the list ----------------

    /// <summary>raid_node lists every raid; raid holds the stars of those won.</summary>
    [Rpc("Raid.getAllRaidData")]
    JSONObject getAllRaidData(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_raid", BAD_ACCOUNT);
        return reply("is_raid", true,
            "raid", array(acc.m_dictRaidRule.Select(kv => (object)raidRuleJson(kv.Key, kv.Value))),
            "raid_node", array(RAID.Keys.Select(id => (object)reply("raid_id", id))));
    }

    static JSONObject raidRuleJson(int iRaidId, bool[] arrRule)
    {
        return reply("raid_id", iRaidId, "is_rule1", arrRule[0], "is_rule2", arrRule[1], "is_rule3", arrRule[2]);
    }

    [Rpc("Raid.getRaidData")]
    JSONObject getRaidData(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_get", BAD_ACCOUNT);
        int iRaidId = jData.optInt("raid_id");
        if (!RAID.ContainsKey(iRaidId)) return fail("is_get", "討伐戰不存在");
        bool[] arrRule;
        if (!acc.m_dictRaidRule.TryGetValue(iRaidId, out arrRule)) arrRule = new bool[3];
        return reply("is_get", true, "raid", raidRuleJson(iRaidId, arrRule));
    }

    // ---------------- Raid: the lobby ----------------

    /// <summary>A new room of the raid, numbered from FIRST_ROOM_NO, led by the account.</summary>
    [Rpc("Raid.createRoom")]
    JSONObject createRoom(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_create", BAD_ACCOUNT);
        int iRaidId = jData.optInt("raid_id");
        if (!RAID.ContainsKey(iRaidId)) return fail("is_create", "討伐戰不存在");
        RaidRoom room = new RaidRoom { m_iRoomNo = m_iNextRoomNo++, m_iRaidId = iRaidId, m_iLeaderId = acc.m_iAccId };
        enterRoom(acc, room, jData.optInt("char_id"));
        m_dictRoom[room.m_iRoomNo] = room;
        return reply("is_create", true, "room", roomJson(room));
    }

    /// <summary>The lowest-numbered waiting room of the raid with a free slot.</summary>
    [Rpc("Raid.quickJoinRoom")]
    JSONObject quickJoinRoom(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_join", BAD_ACCOUNT);
        int iRaidId = jData.optInt("raid_id");
        RaidRoom room = m_dictRoom.Values.FirstOrDefault(r => r.m_iRaidId == iRaidId && (r.member(acc.m_iAccId) != null || isOpen(r)));
        if (room == null) return fail("is_join", "目前沒有可加入的房間");
        enterRoom(acc, room, jData.optInt("char_id"));
        return reply("is_join", true, "room", roomJson(room));
    }

    /// <summary>Joins by number a waiting room of the raid with a free slot; otherwise is_join false (the client says "加入房間失敗！").</summary>
    [Rpc("Raid.joinRoom")]
    JSONObject joinRoom(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_join", BAD_ACCOUNT);
        RaidRoom room;
        if (!m_dictRoom.TryGetValue(jData.optInt("room_no"), out room) || room.m_iRaidId != jData.optInt("raid_id")
            || (room.member(acc.m_iAccId) == null && !isOpen(room)))
            return reply("is_join", false);
        enterRoom(acc, room, jData.optInt("char_id"));
        return reply("is_join", true, "room", roomJson(room));
    }

    /// <summary>The room last entered, even after a kick (the player is then missing from it); none answers is_get false.</summary>
    [Rpc("Raid.getRoomData")]
    JSONObject getRoomData(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_get", BAD_ACCOUNT);
        RaidRoom room;
        if (!m_dictRoom.TryGetValue(acc.m_iRoomNo, out room)) return reply("is_get", false);
        return reply("is_get", true, "room", roomJson(room));
    }

    /// <summary>Sets the member's avatar (a character the account owns) and ready flag while the room waits.</summary>
    [Rpc("Raid.updateRoomData")]
    JSONObject updateRoomData(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_update", BAD_ACCOUNT);
        RaidRoom room = roomOf(acc);
        if (room == null || room.m_strState != "WAIT") return fail("is_update", "你不在等待中的房間裡");
        int iAvatar = jData.optInt("avatar");
        if (!hasChar(acc, iAvatar)) return fail("is_update", "角色尚未開放");
        RaidMember m = room.member(acc.m_iAccId);
        m.m_iAvatar = iAvatar;
        m.m_iReady = jData.optInt("ready") == 1 ? 1 : 0;
        return reply("is_update", true, "room", roomJson(room));
    }

    [Rpc("Raid.kickPlayer")]
    JSONObject kickPlayer(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_kick", BAD_ACCOUNT);
        RaidRoom room = roomOf(acc);
        if (room == null || room.m_iLeaderId != acc.m_iAccId || room.m_strState != "WAIT") return fail("is_kick", "只有房主可以踢人");
        int iKickId = jData.optInt("kick_id");
        if (iKickId == acc.m_iAccId || room.member(iKickId) == null) return fail("is_kick", "玩家不在房間裡");
        for (int i = 0; i < RaidRoom.MAX_PLAYER; i++)
            if (room.m_arrSlot[i] != null && room.m_arrSlot[i].m_iAccId == iKickId) room.m_arrSlot[i] = null;
        return reply("is_kick", true, "room", roomJson(room));
    }

    [Rpc("Raid.quitRoom")]
    JSONObject quitRoom(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_quit", BAD_ACCOUNT);
        leaveRoom(acc);
        return reply("is_quit", true);
    }

    /// <summary>The leader starts once every other member is ready: room_state becomes START.</summary>
    [Rpc("Raid.startRaid")]
    JSONObject startRaid(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_start", BAD_ACCOUNT);
        RaidRoom room = roomOf(acc);
        if (room == null || room.m_iLeaderId != acc.m_iAccId || room.m_strState != "WAIT") return fail("is_start", "只有房主可以開始");
        if (room.members.Any(m => m.m_iAccId != acc.m_iAccId && m.m_iReady != 1)) return fail("is_start", "還有玩家尚未準備");
        room.m_strState = "START";
        return reply("is_start", true);
    }

    // ---------------- Raid: into the battle ----------------

    /// <summary>
    /// A member of a started room enters the battle: the raid's energy is spent and its drops are
    /// set for Battle.getBattleData. Without the energy the member leaves the room (is_join false).
    /// </summary>
    [Rpc("Raid.joinRaidBattle")]
    JSONObject joinRaidBattle(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_join", BAD_ACCOUNT);
        RaidRoom room = roomOf(acc);
        if (room == null || room.m_strState != "START") return reply("is_join", false);
        RaidMember m = room.member(acc.m_iAccId);
        if (m.m_bJoined) return reply("is_join", true);
        RaidInfo raid = RAID[room.m_iRaidId];
        if (!acc.spendEnergy(raid.m_iEp, now))
        {
            leaveRoom(acc);
            return reply("is_join", false);
        }
        m.m_bJoined = true;
        acc.m_iRaidBattleId = room.m_iRaidId;
        acc.m_listRaidDrop = raid.m_arrDrop.Select(i => i.clone()).ToList();
        acc.m_iRaidDropMoney = raid.m_iEp * RAID_MONEY_PER_EP;
        return reply("is_join", true);
    }

    /// <summary>The member's battle has loaded.</summary>
    [Rpc("Raid.syncRaid")]
    JSONObject syncRaid(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_sync", BAD_ACCOUNT);
        RaidRoom room = roomOf(acc);
        if (room == null || !room.member(acc.m_iAccId).m_bJoined) return fail("is_sync", "你不在戰鬥中的房間裡");
        room.member(acc.m_iAccId).m_bSynced = true;
        return reply("is_sync", true);
    }

    /// <summary>is_sync once every member has synced, with the room and each member's TEAM (the avatar's character, + acc_id).</summary>
    [Rpc("Raid.chkRaidSync")]
    JSONObject chkRaidSync(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_sync", BAD_ACCOUNT);
        RaidRoom room = roomOf(acc);
        if (room == null || room.members.Any(m => !m.m_bSynced)) return reply("is_sync", false);
        JSONArray jEquip = new JSONArray();
        foreach (RaidMember m in room.members)
        {
            Account accMember = m_dictAccount[m.m_iAccId];
            jEquip.Add(teamJson(accMember, accMember.m_iTeamId)[m.m_iAvatar - 1]);
        }
        return reply("is_sync", true, "room", roomJson(room), "equip", jEquip);
    }

    // ---------------- RaidCache: the UDP relay ----------------

    /// <summary>Keeps the member's latest blob (uppercase hex of the client's own serialization).</summary>
    [Rpc("RaidCache.pushRaidData")]
    JSONObject pushRaidData(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_push", BAD_ACCOUNT);
        RaidRoom room = roomOf(acc);
        string strData = jData.optString("data") ?? "";
        if (room == null || !HEX.IsMatch(strData)) return reply("is_push", false);
        room.member(acc.m_iAccId).m_strData = strData;
        return reply("is_push", true);
    }

    /// <summary>Every member's latest blob, "0" for one not pushed yet (the client skips its own).</summary>
    [Rpc("RaidCache.getRaidData")]
    JSONObject getRaidCache(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_get", BAD_ACCOUNT);
        RaidRoom room = roomOf(acc);
        if (room == null) return reply("is_get", false);
        return reply("is_get", true, "raid", array(room.members.Select(m => (object)reply("acc_id", m.m_iAccId, "data", m.m_strData))));
    }

    // ---------------- Battle, type RAID (called from Battle.getBattleData / Battle.endBattle) ----------------

    /// <summary>Battle.getBattleData for type RAID: the raid joined, its drop list and money, and the stars already earned.</summary>
    public JSONObject raidBattleData(Account acc)
    {
        if (acc.m_iRaidBattleId == 0) return fail("is_battle", "沒有進行中的討伐戰");
        bool[] arrRule;
        if (!acc.m_dictRaidRule.TryGetValue(acc.m_iRaidBattleId, out arrRule)) arrRule = new bool[3];
        return reply("is_battle", true, "raid_id", acc.m_iRaidBattleId, "chapter_id", acc.m_iChapterId,
            "drop_money", acc.m_iRaidDropMoney, "item", array(acc.m_listRaidDrop.Select(i => (object)i.toJson())),
            "is_clear1", arrRule[0], "is_clear2", arrRule[1], "is_clear3", arrRule[2]);
    }

    /// <summary>
    /// Battle.endBattle for type RAID: grants the picked drops (distinct indices into the drop list)
    /// and up to the raid's drop money; a win (is_clear1) adds exp with level-ups and the stars
    /// earned. is_next is true as for any battle but a stage. The member then leaves the room.
    /// </summary>
    public JSONObject raidEndBattle(Account acc, JSONObject jData)
    {
        if (acc.m_iRaidBattleId == 0) return fail("is_battle", "沒有進行中的討伐戰");
        JSONArray jDropId = jData.optJSONArray("drop_id") ?? new JSONArray();
        List<int> listDrop = Enumerable.Range(0, jDropId.Count).Select(i => jDropId.optInt(i)).ToList();
        int iDropMoney = jData.optInt("drop_money");
        if (listDrop.Any(i => i < 0 || i >= acc.m_listRaidDrop.Count) || listDrop.Distinct().Count() != listDrop.Count
            || iDropMoney < 0 || iDropMoney > acc.m_iRaidDropMoney)
            return fail("is_battle", "戰鬥資料錯誤");
        JSONArray jItem = new JSONArray();
        foreach (int i in listDrop)
        {
            BagRecord bag = acc.give(acc.m_listRaidDrop[i], now);
            jItem.Add(bag != null ? bag.toJson(acc.m_iAccId) : reply("acc_id", acc.m_iAccId, "bag_id", 0, "item", acc.m_listRaidDrop[i].toJson()));
        }
        acc.m_iMoney += iDropMoney;
        if (jData.optInt("is_clear1") == 1)
        {
            gainExp(acc, RAID[acc.m_iRaidBattleId].m_iEp * RAID_EXP_PER_EP);
            bool[] arrRule;
            if (!acc.m_dictRaidRule.TryGetValue(acc.m_iRaidBattleId, out arrRule)) acc.m_dictRaidRule[acc.m_iRaidBattleId] = arrRule = new bool[3];
            for (int i = 0; i < 3; i++) arrRule[i] |= jData.optInt("is_clear" + (i + 1)) == 1;
            acc.did("RAID");
        }
        acc.m_iRaidBattleId = 0;
        acc.m_listRaidDrop = new List<ItemRecord>();
        acc.m_iRaidDropMoney = 0;
        leaveRoom(acc);
        return reply("is_battle", true, "item", jItem, "money", acc.m_iMoney, "drop_money", iDropMoney,
            "total_exp", acc.m_iTotalExp, "max_energy", acc.m_iMaxEnergy, "max_cost", acc.m_iMaxCost, "is_next", true,
            "bag_item_num", acc.bagItemNum, "is_mail", acc.hasMail);
    }
}
