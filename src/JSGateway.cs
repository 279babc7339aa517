/*
 * Runs server requests one at a time from a first-in, first-out queue, driven by Unity's per-frame
 * Update on the main thread. addRequest enqueues a request, and Update dequeues it when idle and
 * sends it through a JSClient. The state then moves to End or Error as socket callbacks arrive or
 * a ten-second timeout expires. Socket threads only set the state and the result, under a lock on
 * this object. Update then runs the per-request, shared fail, loading and error callbacks on the
 * main thread. After an error the gateway rests in Stop and takes no further requests until
 * retryRequest is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class JSGateway : MonoBehaviour
{
    /// <summary>
    /// Shared between the main thread and socket callback threads. Still means ready for the next
    /// queued request, and Stop means halted after an error.
    /// </summary>
    public RequestState m_requestState = RequestState.Still;

    private doJSLoadingCallback m_loadCallback;
    private doJSFailCallback m_failCallback;
    private doJSErrorCallback m_errorCallback;

    /// <summary>
    /// Set by the constructor, so the component that getInstance adds also becomes the singleton.
    /// </summary>
    private static JSGateway s_oInstance = null;

    private List<JSRequest> m_listRequest;

    public string m_strErrorCode = "None";

    private float m_fElapseTime;

    /// <summary>
    /// The request in flight and its decoded reply. m_request stays set after an error, so
    /// retryRequest can resend it.
    /// </summary>
    private JSRequest m_request;
    private JSONObject m_jResult;

    public JSGateway()
    {
        s_oInstance = this;
        m_listRequest = new List<JSRequest>();
    }

    public static JSGateway getInstance()
    {
        if (s_oInstance == null)
        {
            s_oInstance = new GameObject("JSGateway").AddComponent<JSGateway>();
        }
        return s_oInstance;
    }

    // Update is called once per frame
    void Update()
    {

        if (m_requestState == RequestState.Still)
        {
            if (m_listRequest.Count > 0)
            {
                m_fElapseTime = 0;
                JSRequest request = m_listRequest[0];
                m_listRequest.RemoveAt(0);

                // Start is set before the client exists: its reply can come back on a socket thread
                // before the constructor returns, and End must not be overwritten.
                m_request = request;
                m_requestState = RequestState.Start;

                sendRequest(request);
            }
        }
        else if (m_requestState == RequestState.Start)
        {
            // Time.deltaTime is scaled frame time, so the timeout counts game time since the send
            // and halts while Time.timeScale is 0.
            m_fElapseTime += Time.deltaTime;

            // Ten seconds after sending, the request is treated as timed out, unless its reply has
            // just come in.
            if (m_fElapseTime >= 10)
            {
                // The lock keeps the timeout from overwriting a reply that has just been set on a
                // socket thread. The recheck inside the lock skips the timeout if End or Error was
                // set in between.
                lock (this)
                {
                    if (m_requestState == RequestState.Start)
                    {
                        m_fElapseTime = 0;
                        m_strErrorCode = "TIMEOUT";
                        m_requestState = RequestState.Error;
                    }
                }
            }
        }
        else if (m_requestState == RequestState.Error)
        {
            // The error callbacks run once, and Stop has no branch in Update, so the queue waits
            // for retryRequest.
            if (m_errorCallback != null)
                m_errorCallback(m_strErrorCode);

            m_requestState = RequestState.Stop;
        }
        else if (m_requestState == RequestState.End)
        {
            if (m_request != null)
            {
                if (m_request.m_callback != null)
                {
                    m_request.m_callback(m_jResult);
                }

                //공통 fail
                if (m_failCallback != null)
                {
                    // A reply that carries a "fail" object also goes to every registered shared
                    // fail handler, after the request's own callback has run.
                    JSONObject jFail = m_jResult.optJSONObject("fail");
                    if (jFail != null)
                    {
                        m_failCallback(jFail);
                    }
                }

                //loading
                if (m_loadCallback != null)
                {
                    // Loading callbacks receive the method name together with each completed
                    // reply.
                    m_loadCallback(m_request.m_strMethod, m_jResult);
                }
            }

            // Clearing m_request makes late answers from this request's clients fail the identity
            // check in sendRequest.
            m_request = null;
            m_requestState = RequestState.Still;

        }
    }

    /// <summary>
    /// Only queues the request; a later Update sends it once the earlier requests finish.
    /// </summary>
    public void addRequest(string strTarget, JSONObject jData, doJSResultCallback callback)
    {
        JSRequest request = new JSRequest();
        request.m_strMethod = strTarget;
        request.m_jBody = jData;
        request.m_callback = callback;

        m_listRequest.Add(request);
    }



    /// <summary>
    /// Resends the current request through a fresh JSClient. With no current request, the gateway
    /// returns to Still so the queue resumes.
    /// </summary>
    public void retryRequest()
    {
        if (m_request != null)
        {
            m_requestState = RequestState.Start;
            sendRequest(m_request);
        }
        else
        {
            m_requestState = RequestState.Still;
        }
    }



    /// <summary>
    /// A client's answer counts only while its request still waits: one that comes after the
    /// timeout, or after the request was answered by a resend, is dropped.
    /// </summary>
    private void sendRequest(JSRequest request)
    {
        new JSClient(request,
            jResult => { lock (this) if (request == m_request && m_requestState == RequestState.Start) doClientSuccessCallback(jResult); },
            strErrorCode => { lock (this) if (request == m_request && m_requestState == RequestState.Start) doClientFailCallback(strErrorCode); });
    }



    /// <summary>
    /// Reached from a socket thread while the lock taken in sendRequest is held; Update picks up
    /// End on the main thread.
    /// </summary>
    public void doClientSuccessCallback(JSONObject jResult)
    {
        m_jResult = jResult;            
        m_requestState = RequestState.End;
    }



    public void doClientFailCallback(string strErrorCode)
    {
        m_strErrorCode = strErrorCode;
        m_requestState = RequestState.Error;
    }



    /// <summary>
    /// Callbacks combine as multicast delegates, so a handler added twice runs twice per event
    /// until it is removed twice.
    /// </summary>
    public void addJSLoadingCallback(doJSLoadingCallback callback)
    {
        m_loadCallback += callback;
    }

    public void removeJSLoadingCallback(doJSLoadingCallback callback)
    {
        m_loadCallback -= callback;
    }

    public void addJSFailCallback(doJSFailCallback callback)
    {
        m_failCallback += callback;
    }

    public void removeJSFailCallback(doJSFailCallback callback)
    {
        m_failCallback -= callback;
    }


    public void addJSErrorCallback(doJSErrorCallback callback)
    {
        m_errorCallback += callback;
    }

    public void removeJSErrorCallback(doJSErrorCallback callback)
    {
        m_errorCallback -= callback;
    }

    /// <summary>
    /// Transitions: Still to Start, Start to End or Error, End back to Still, Error to Stop, and
    /// Stop to Start through retryRequest.
    /// </summary>
    public enum RequestState
    {
        Still = 0,
        Start,
        End,
        Error,
        Stop
    }

    public delegate void doJSLoadingCallback(string strMethod, JSONObject jResult);
    public delegate void doJSFailCallback(JSONObject jFail);
    public delegate void doJSResultCallback(JSONObject jResult);
    public delegate void doJSErrorCallback(string strErrorCode);
}
