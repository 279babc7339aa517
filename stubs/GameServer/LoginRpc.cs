// Stand-in for the game's servers: the account platform's gateway (sign-up, sign-in, Facebook) and
// the Login RPCs of the game server.
using System.Linq;

public partial class GameServer
{
    /// <summary>The platform's form requests: type=reg, or type=login with login_type acc or fb.</summary>
    JSONObject platform(JSONObject jForm)
    {
        string strType = jForm.optString("type");
        string strAcc = jForm.optString("acc");
        if (strType == "reg")
        {
            if (string.IsNullOrEmpty(strAcc) || string.IsNullOrEmpty(jForm.optString("pwd")))
                return platformError("is_reg", "帳號或密碼不可為空");
            if (m_listUser.Any(u => u.m_strAcc == strAcc))
                return platformError("is_reg", "帳號已被註冊");
            PlatformUser user = newUser();
            user.m_strAcc = strAcc;
            user.m_strPwd = jForm.optString("pwd");
            user.m_strEmail = jForm.optString("email");
            return reply("is_reg", true, "user", userJson(user));
        }
        if (strType == "login" && jForm.optString("login_type") == "acc")
        {
            PlatformUser user = m_listUser.FirstOrDefault(u => u.m_strAcc == strAcc && u.m_strAcc != null);
            if (user == null || user.m_strPwd != jForm.optString("pwd"))
                return platformError("is_login", "帳號或密碼錯誤");
            user.m_strToken = token();
            return reply("is_login", true, "user", userJson(user));
        }
        if (strType == "login" && jForm.optString("login_type") == "fb")
        {
            string strFbId = jForm.optString("user");
            if (string.IsNullOrEmpty(strFbId) || string.IsNullOrEmpty(jForm.optString("token")))
                return platformError("is_login", "Facebook登入失敗");
            PlatformUser user = m_listUser.FirstOrDefault(u => u.m_strFbId == strFbId) ?? newUser();
            user.m_strFbId = strFbId;
            user.m_strToken = token();
            return reply("is_login", true, "user", userJson(user));
        }
        return platformError("is_login", "不支援的請求");
    }

    PlatformUser newUser()
    {
        PlatformUser user = new PlatformUser { m_iUserId = m_listUser.Count + 1, m_strToken = token() };
        m_listUser.Add(user);
        return user;
    }

    static JSONObject userJson(PlatformUser user)
    {
        return reply("user_id", user.m_iUserId, "token", user.m_strToken);
    }

    static JSONObject platformError(string strFlag, string strMsg)
    {
        return reply(strFlag, false, "error", reply("m_strMsg", strMsg));
    }

    /// <summary>The pages behind the links the server hands out (news in the web view, the store).</summary>
    string page(string strPath)
    {
        string strTitle = strPath.EndsWith("/news") ? "News" : strPath.EndsWith("/store") ? "Store" : "Top up";
        return "<html><head><title>" + strTitle + "</title></head><body><h1>" + strTitle + "</h1></body></html>";
    }

    PlatformUser platformUser(JSONObject jData)
    {
        int iUserId = jData.optInt("user_id");
        return m_listUser.FirstOrDefault(u => u.m_iUserId == iUserId && u.m_strToken == jData.optString("token"));
    }

    /// <summary>is_create tells whether the platform user already has a game account.</summary>
    [Rpc("Login.chkUserLogin")]
    JSONObject chkUserLogin(JSONObject jData)
    {
        PlatformUser user = platformUser(jData);
        if (user == null) return reply("is_login", false);
        Account acc = m_dictAccount.Values.FirstOrDefault(a => a.m_iUserId == user.m_iUserId);
        if (acc == null) return reply("is_login", true, "is_create", false);
        return reply("is_login", true, "is_create", true, "acc_id", acc.m_iAccId, "token", acc.m_strToken);
    }

    /// <summary>A new game account for a platform user, or for play-now (user 0, token "0").</summary>
    [Rpc("Login.createAcc")]
    JSONObject createAcc(JSONObject jData)
    {
        bool bPlayNow = jData.optInt("user_id") == 0 && jData.optString("token") == "0";
        PlatformUser user = platformUser(jData);
        if (user == null && !bPlayNow) return reply("is_create", false);
        Account acc = bPlayNow ? null : m_dictAccount.Values.FirstOrDefault(a => a.m_iUserId == user.m_iUserId);
        if (acc == null)
        {
            acc = newAccount(bPlayNow ? 0 : user.m_iUserId);
        }
        JSONObject jReply = loginReply(acc);
        jReply.Add("is_create", true);
        return jReply;
    }

    [Rpc("Login.chkAccLogin")]
    JSONObject chkAccLogin(JSONObject jData)
    {
        Account acc = account(jData);
        if (acc == null) return reply("is_login", false);
        JSONObject jReply = loginReply(acc);
        jReply.Add("is_login", true);
        return jReply;
    }

    Account newAccount(int iUserId)
    {
        Account acc = new Account { m_iAccId = m_dictAccount.Count + 1, m_iUserId = iUserId, m_strToken = token() };
        m_dictAccount[acc.m_iAccId] = acc;
        return acc;
    }

    JSONObject loginReply(Account acc)
    {
        return reply("acc_id", acc.m_iAccId, "token", acc.m_strToken, "version", m_strVersion,
            "link", gatewayUrl + "store", "news_link", gatewayUrl + "news", "mycard_link", gatewayUrl + "mycard");
    }
}
