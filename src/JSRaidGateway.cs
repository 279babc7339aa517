/*
 * Singleton component that queues raid requests and runs them one at a time through JSRaidClient,
 * with delivery to listeners handled in Update. addRequest enqueues. When the state is Still,
 * Update dequeues a request, sends it and moves to Start. Client callbacks store the result and
 * set End, or reset to Still on error. The next Update gives the result to the request's callback,
 * the fail listeners and the loading listeners. A request left in Start for 0.5 s lets the queue
 * move on.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Collections.Generic;


public class JSRaidGateway : MonoBehaviour
{
	#region delegate
    public delegate void			doJSResultCallback( JSONObject jResult );
    public delegate void			doJSLoadingCallback( string strMethod, JSONObject jResult );
	public delegate void			doJSFailCallback( JSONObject jFail );
	#endregion

	#region instance
	private static JSRaidGateway			s_oInstance = null;

	/// <summary>
	/// On first use, creates a GameObject carrying this component; AddComponent runs the
	/// constructor, which records the instance.
	/// </summary>
	public static JSRaidGateway			getInstance()
	{
		if( s_oInstance == null )
		{
			GameObject goObject = new GameObject("JSRaidGateway");
			s_oInstance = goObject.AddComponent<JSRaidGateway>();
		}
		
		return s_oInstance;
	}

	public JSRaidGateway()
	{
		s_oInstance = this;
		m_listRequest = new List<JSRaidRequest>();
	}
	#endregion
	
	public enum			RequestState
	{
		Still,
		Start,
		End,
		Error,
		Stop
	}
    private doJSLoadingCallback m_loadCallback = null;
	private doJSFailCallback	m_failCallback = null;
	private JSRaidClient.doJSErrorCallback m_errorCallback = null;
	private List<JSRaidRequest>	m_listRequest = null;
	/// <summary>
	/// The request in flight; replies belonging to any other request are dropped by the check in
	/// sendRequest.
	/// </summary>
	private JSRaidRequest		m_request = null;
	private JSONObject			m_jResult = null;
  	public RequestState			m_requestState = RequestState.Still;
	private float				m_fLastTime = 0;
    
	
    void Update()
    {
		// End is handled before Still, so a finished request's listeners run and the next queued
		// request starts in the same frame.
		if( m_requestState == RequestState.End )
		{
			if( m_request.m_callback != null )
			{
				m_request.m_callback( m_jResult );
			}
			
	        if( m_failCallback != null )
    	    {
				// m_jResult is the reply's "data" object, so a reply {"data":{"fail":{...}}} hands
				// the inner fail object to the listeners.
				JSONObject jFail = m_jResult.optJSONObject( "fail" );
				
				if( jFail != null )
				{
        	    	m_failCallback( jFail );
				}
        	}

			if( m_loadCallback != null )
			{
				m_loadCallback( m_request.m_strMethod, m_jResult );
			}
			
			m_request = null;
			m_requestState = RequestState.Still;
		}
		
		if( m_requestState == RequestState.Still )
		{
			if( m_listRequest.Count > 0 )
			{
				m_request = m_listRequest[ 0 ];
				m_listRequest.RemoveAt( 0 );
				m_fLastTime = Time.time;
				m_requestState = RequestState.Start;
				
				sendRequest( m_request );
			}
		}
		
		if( m_requestState == RequestState.Start )
		{
			float fElapseTime = Time.time - m_fLastTime ;
			// Returns to Still without clearing m_request. A queued request then replaces it, so a
			// late reply to the old one is ignored. With an empty queue, retryRequest can still
			// resend it.
			if( fElapseTime >= 0.5f )
			{
				m_fLastTime = Time.time;
				m_requestState = RequestState.Still;
			}
		}
    }
    
	public void addRequest( string strTarget, JSONObject jData, doJSResultCallback callback )
	{
        JSRaidRequest jcRequest = new JSRaidRequest();
        jcRequest.m_strMethod = strTarget;
        jcRequest.m_jBody = jData;
		jcRequest.m_callback = callback;
		
        m_listRequest.Add( jcRequest );
	}

	/// <summary>
	/// Does nothing after an error, because doJSErrorCallback has already cleared m_request.
	/// </summary>
	public void retryRequest()
	{
		if( m_request != null )
		{
			m_requestState = RequestState.Start;
			sendRequest( m_request );
		}
	}

	private void sendRequest( JSRaidRequest request )
	{
		// Each lambda compares its captured request with m_request, so results for a request that
		// is no longer current are discarded.
		new JSRaidClient( request,
			jResult => { if( request == m_request ) doJSRaidClientCallback( jResult ); },
			errorCode => { if( request == m_request ) doJSErrorCallback( errorCode ); } );
	}
	
	/// <summary>
	/// Clears the current request, then notifies registered error listeners.
	/// </summary>
	public void doJSErrorCallback( JSRaidClient.ErrorCode errorCode )
	{
		m_request = null;
		m_jResult = null;
		m_requestState = RequestState.Still;

		if( m_errorCallback != null )
		{
			m_errorCallback( errorCode );
		}
	}
		
	public void doJSRaidClientCallback( JSONObject jResult )
	{
		// A null result returns the queue to Still without notifying any listener.
		if( jResult == null )
		{
			m_requestState = RequestState.Still;
			return;
		}
		
		m_jResult = jResult;
		m_requestState  = RequestState.End;
	}

    /// <summary>
    /// Delegates combine with +=, so several listeners can be registered; -= removes one.
    /// </summary>
    public void addJSLoadingCallback( doJSLoadingCallback callback )
    {
        m_loadCallback += callback;
    }

    public void removeJSLoadingCallback( doJSLoadingCallback callback )
    {
        m_loadCallback -= callback;
    }

	public void addJSFailCallback( doJSFailCallback callback )
	{
		m_failCallback += callback;
	}
	
	public void removeJSFailCallback( doJSFailCallback callback )
	{
		m_failCallback -= callback;
	}

	public void addJSErrorCallback( JSRaidClient.doJSErrorCallback callback )
	{
		m_errorCallback += callback;
	}
	
	public void removeJSErrorCallback( JSRaidClient.doJSErrorCallback callback )
	{
		m_errorCallback -= callback;
	}
}
