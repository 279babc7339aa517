// Stand-in for the Facebook SDK's IFacebook namespace (plug-in compiled into Assembly-CSharp).
// src imports the namespace (DrawEquipPage.cs, ExchangePage.cs) without naming any type from it;
// it holds the callback types that FB.Init and FB.Login take (GSAGSPage.cs passes method groups).

namespace IFacebook
{
    /// <summary>Called once FB.Init has finished (GSAGSPage.doFBInitComplete).</summary>
    public delegate void InitDelegate();

    /// <summary>Called when the SDK would hide or show the game (GSAGSPage.doFBHideUnity).</summary>
    public delegate void HideUnityDelegate(bool isGameShown);

    /// <summary>Called with the result of FB.Login (GSAGSPage.doFBLoginCallback / doFBRequestCallback).</summary>
    public delegate void FacebookDelegate(FBResult result);
}
