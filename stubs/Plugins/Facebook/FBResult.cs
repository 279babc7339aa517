// Stand-in for the Facebook SDK's FBResult (plug-in compiled into Assembly-CSharp).
// GSAGSPage.cs reads result.Error (null means success).

public class FBResult
{
    private readonly string m_strError;

    public FBResult(string error)
    {
        this.m_strError = error;
    }

    /// <summary>Error message, or null when the call succeeded.</summary>
    public string Error
    {
        get { return this.m_strError; }
    }
}
