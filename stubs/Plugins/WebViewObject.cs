// Stand-in for the WebViewObject plug-in (a native web view laid over the game; plug-in script
// compiled into Assembly-CSharp). UINews.cs adds it to its panel and calls Init, SetMargins,
// SetVisibility and LoadURL. There is no web view here: the component only keeps the URL and
// visibility it was given, and the getters let a test read them.

using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    private string m_strURL;
    private bool m_bVisible;

    /// <summary>
    /// Prepares the view. cb would receive messages sent from the page's script; the stand-in
    /// loads no page, so it is never called. UINews passes null.
    /// </summary>
    public void Init(Action<string> cb)
    {
    }

    /// <summary>Insets of the view from the screen edges, in pixels; nothing here is laid out.</summary>
    public void SetMargins(int left, int top, int right, int bottom)
    {
    }

    public void SetVisibility(bool v)
    {
        this.m_bVisible = v;
    }

    public void LoadURL(string url)
    {
        this.m_strURL = url;
    }

    /// <summary>The last URL passed to LoadURL, or null.</summary>
    public string URL
    {
        get { return this.m_strURL; }
    }

    /// <summary>The last value passed to SetVisibility (false until then).</summary>
    public bool Visibility
    {
        get { return this.m_bVisible; }
    }
}
