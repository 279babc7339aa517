// Stand-in for the Facebook SDK's FB static class (plug-in compiled into Assembly-CSharp).
// Facebook sign-in is an outside service, so this is a plain stand-in: there is no Facebook
// account on this machine. Init succeeds at once; Login answers "not logged in" with an error,
// unless a test has called FB.setTestUser(...) itself. Callers: GSAGSPage.cs (Init, Login,
// IsInitialized, IsLoggedIn, UserId, AccessToken).

using System.Collections.Generic;
using IFacebook;

public static class FB
{
    private static bool s_bInitialized;
    private static bool s_bLoggedIn;
    private static string s_strUserId = string.Empty;
    private static string s_strAccessToken = string.Empty;

    // Set only by a test's own call to setTestUser.
    private static string s_strTestUserId;
    private static string s_strTestToken;

    public static bool IsInitialized
    {
        get { return s_bInitialized; }
    }

    public static bool IsLoggedIn
    {
        get { return s_bLoggedIn; }
    }

    /// <summary>The logged-in user's id, or "" when nobody is logged in.</summary>
    public static string UserId
    {
        get { return s_strUserId; }
    }

    /// <summary>The logged-in user's access token, or "" when nobody is logged in.</summary>
    public static string AccessToken
    {
        get { return s_strAccessToken; }
    }

    /// <summary>
    /// Initializes the SDK: marks it initialized and calls onInitComplete at once.
    /// onHideUnity is kept for the caller's signature; the stand-in never hides the game.
    /// </summary>
    public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
    {
        s_bInitialized = true;
        if (onInitComplete != null)
        {
            onInitComplete();
        }
    }

    /// <summary>
    /// Asks for the given permissions (comma-separated scope). Without a test user the answer
    /// carries an error and IsLoggedIn stays false. With a test user (setTestUser) the answer has
    /// no error, and IsLoggedIn, UserId and AccessToken name that user.
    /// </summary>
    public static void Login(string scope, FacebookDelegate callback)
    {
        FBResult result;
        if (!s_bInitialized)
        {
            result = new FBResult(null, "FB.Login called before FB.Init");
        }
        else if (s_strTestUserId == null)
        {
            s_bLoggedIn = false;
            s_strUserId = string.Empty;
            s_strAccessToken = string.Empty;
            Dictionary<string, object> dicText = new Dictionary<string, object>();
            dicText.Add("is_logged_in", false);
            dicText.Add("cancelled", true);
            result = new FBResult(Facebook.MiniJSON.Json.Serialize(dicText), "Login cancelled: no Facebook user on this device");
        }
        else
        {
            s_bLoggedIn = true;
            s_strUserId = s_strTestUserId;
            s_strAccessToken = s_strTestToken;
            Dictionary<string, object> dicText = new Dictionary<string, object>();
            dicText.Add("is_logged_in", true);
            dicText.Add("user_id", s_strUserId);
            dicText.Add("access_token", s_strAccessToken);
            dicText.Add("permissions", scope == null ? new List<object>() : new List<object>(scope.Split(',')));
            result = new FBResult(Facebook.MiniJSON.Json.Serialize(dicText), null);
        }

        if (callback != null)
        {
            callback(result);
        }
    }

    /// <summary>
    /// Test hook (nothing in the game calls it): the next Login succeeds as this user.
    /// setTestUser(null, null) removes the test user and logs out.
    /// </summary>
    public static void setTestUser(string userId, string token)
    {
        s_strTestUserId = userId;
        s_strTestToken = userId == null ? null : (token ?? string.Empty);
        if (userId == null)
        {
            s_bLoggedIn = false;
            s_strUserId = string.Empty;
            s_strAccessToken = string.Empty;
        }
    }
}
