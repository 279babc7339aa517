// Stand-in for the WebViewObject plug-in (a native web view laid over the game; plug-in script
// compiled into Assembly-CSharp). UINews.cs adds it to its panel and calls Init, SetMargins,
// SetVisibility and LoadURL. There is no web view here: the component only keeps what it was
// asked to show, and the getters let a test read it.

using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    private Action<string> m_cbMessage;
    private bool m_bInit;
    private string m_strURL;
    private bool m_bVisible;
    private int m_iMarginLeft;
    private int m_iMarginTop;
    private int m_iMarginRight;
    private int m_iMarginBottom;

    /// <summary>
    /// Prepares the view. cb would receive messages sent from the page's script; the stand-in
    /// loads no page, so it is never called. UINews passes null.
    /// </summary>
    public void Init(Action<string> cb)
    {
        this.m_cbMessage = cb;
        this.m_bInit = true;
    }

    /// <summary>Insets of the view from the screen edges, in pixels.</summary>
    public void SetMargins(int left, int top, int right, int bottom)
    {
        this.m_iMarginLeft = left;
        this.m_iMarginTop = top;
        this.m_iMarginRight = right;
        this.m_iMarginBottom = bottom;
    }

    public void SetVisibility(bool v)
    {
        this.m_bVisible = v;
    }

    public void LoadURL(string url)
    {
        this.m_strURL = url;
    }

    /// <summary>True once Init has been called.</summary>
    public bool IsInitialized
    {
        get { return this.m_bInit; }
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

    public int MarginLeft
    {
        get { return this.m_iMarginLeft; }
    }

    public int MarginTop
    {
        get { return this.m_iMarginTop; }
    }

    public int MarginRight
    {
        get { return this.m_iMarginRight; }
    }

    public int MarginBottom
    {
        get { return this.m_iMarginBottom; }
    }
}
