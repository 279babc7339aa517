// Stand-in for the Facebook SDK's FB static class (plug-in compiled into Assembly-CSharp).
// Facebook sign-in is an outside service, so this is a plain stand-in: there is no Facebook
// account on this machine. Init succeeds at once; Login answers "not logged in" with an error.
// Callers: GSAGSPage.cs (Init, Login, IsInitialized, IsLoggedIn, UserId, AccessToken).

using IFacebook;

public static class FB
{
    private static bool s_bInitialized;

    public static bool IsInitialized
    {
        get { return s_bInitialized; }
    }

    /// <summary>False: nobody is logged in on this machine.</summary>
    public static bool IsLoggedIn
    {
        get { return false; }
    }

    /// <summary>The logged-in user's id: "" as nobody is logged in.</summary>
    public static string UserId
    {
        get { return string.Empty; }
    }

    /// <summary>The logged-in user's access token: "" as nobody is logged in.</summary>
    public static string AccessToken
    {
        get { return string.Empty; }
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
    /// Asks for the given permissions (comma-separated scope). There is no Facebook user here:
    /// the answer carries an error and IsLoggedIn stays false.
    /// </summary>
    public static void Login(string scope, FacebookDelegate callback)
    {
        FBResult result = new FBResult(s_bInitialized ? "Login cancelled: no Facebook user on this device" : "FB.Login called before FB.Init");
        if (callback != null)
        {
            callback(result);
        }
    }
}
