// Stand-in for the game's servers: the accounts it keeps in memory.
using System.Collections.Generic;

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

/// <summary>A game account, made for a platform user (or for play-now, user 0).</summary>
public class Account
{
    public int m_iAccId;
    public int m_iUserId;
    public string m_strToken;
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
}
