// Stand-in for the Facebook SDK's FBResult (plug-in compiled into Assembly-CSharp).
// GSAGSPage.cs reads result.Error (null means success); Text carries the answer as JSON text.

public class FBResult
{
    private readonly string m_strText;
    private readonly string m_strError;

    public FBResult(string text, string error = null)
    {
        this.m_strText = text;
        this.m_strError = error;
    }

    /// <summary>Error message, or null when the call succeeded.</summary>
    public string Error
    {
        get { return this.m_strError; }
    }

    /// <summary>The answer as JSON text (see FB.Login).</summary>
    public string Text
    {
        get { return this.m_strText; }
    }

    public override string ToString()
    {
        return this.m_strError != null ? "FBResult(error: " + this.m_strError + ")" : "FBResult(" + this.m_strText + ")";
    }
}
