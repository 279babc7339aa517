/*
 * Carries one queued call: the target method name, the body data and the result callback.
 */
using UnityEngine;

public class JSRequest
{
    public string m_strMethod;
    public JSONObject m_jBody;
    public JSGateway.doJSResultCallback m_callback;

    public JSRequest()
    {
    }
}
