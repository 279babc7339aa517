/*
 * Holds one queued call: the target name, the JSON body and the result callback.
 */
using UnityEngine;

public class JSRaidRequest 
{
	public string m_strMethod;
	public JSONObject m_jBody;

	public JSRaidGateway.doJSResultCallback m_callback;
}
