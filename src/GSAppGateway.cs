/*
 * Queues JSON request bodies and posts them one at a time to the gateway URL from the game config,
 * using a frame-driven state machine. Callers enqueue through addRequest. While idle, Update takes
 * the head of the queue and starts the sendRequest coroutine, which posts the body as form fields
 * and stores the parsed reply or a failure in shared fields. On a later frame Update hands the
 * reply to the request's callback and to fail listeners, or notifies error listeners; after a
 * network failure the queue waits until retryRequest resends the current request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GSAppGateway : MonoBehaviour{

    /// <summary>
    /// Still lets Update dequeue; Start means a send is in flight or waiting for a retry; End and
    /// Error are set by sendRequest and handled by Update on a later frame.
    /// </summary>
    public enum RequestState{
        Still   = 0,
        Start   = 1,
        End     = 2,
        Error   = 3
    };

    public delegate void doGSAppResultCallback(JSONObject jResult);
    public delegate void doGSAppFailCallback(JSONObject jFail);
    public delegate void doGSAppErrorCallback();
        
    public GSAppGateway.doGSAppFailCallback m_failCallback;
    public GSAppGateway.doGSAppErrorCallback m_errorCallback;

	// Use this for initialization
	void Start () {

	}

    /// <summary>
    /// Pending requests in first-in, first-out order; index 0 is sent next.
    /// </summary>
    List<GSAppRequest> m_listRequest;
    public GSAppGateway.RequestState m_requestState;

    private string m_strGateway = GameConfig.getInstance().m_strGateway;
    private float m_fTimeout = 5;

    GSAppRequest m_request;
    JSONObject m_jResult;

    /// <summary>
    /// Set by the constructor, so the most recently constructed component is the one getInstance
    /// returns.
    /// </summary>
    static GSAppGateway s_oInstance = null;

    public GSAppGateway()
    {
        s_oInstance = this;

        this.m_listRequest = new List<GSAppRequest>();
    }

    /// <summary>
    /// Creates a host GameObject carrying this component only when no instance exists yet.
    /// </summary>
    public static GSAppGateway getInstance(){
        if(s_oInstance == null){
            GameObject goAppGateway = new GameObject("GSAppGateway");
            s_oInstance = goAppGateway.AddComponent<GSAppGateway>();
        }

        return s_oInstance;
    }

    public void addRequest(JSONObject jBody, GSAppGateway.doGSAppResultCallback callback)
    {
        GSAppRequest m_oReq = new GSAppRequest();
        m_oReq.m_jBody = jBody;
        m_oReq.m_callback = callback;

        this.m_listRequest.Add(m_oReq);
    }

    // Update is called once per frame
    void Update () {
        if (this.m_requestState == GSAppGateway.RequestState.Still)
        {
            if (this.m_listRequest.Count > 0)
            {
                // The head is removed before sending, so a retry must reuse m_request rather than
                // the queue.
                this.m_request = this.m_listRequest[0];
                this.m_listRequest.RemoveAt(0);
                this.m_requestState = GSAppGateway.RequestState.Start;

                StartCoroutine(sendRequest(this.m_request));
            }

        }
        else if (this.m_requestState == GSAppGateway.RequestState.End)
        {
            // The request callback runs before the fail listeners, and it also runs when the reply
            // carries an error object.
            if (this.m_request.m_callback != null)
            {
                this.m_request.m_callback(this.m_jResult);
            }

            if (this.m_jResult != null)
            {
                JSONObject jError = this.m_jResult.optJSONObject("error");
                if (jError != null)
                {
                    if (this.m_failCallback != null)
                    {
                        this.m_failCallback(jError);
                    }
                }
            }

            this.m_requestState = GSAppGateway.RequestState.Still;
        }
        else if (this.m_requestState == GSAppGateway.RequestState.Error)
        {
            if (this.m_errorCallback != null)
            {
                this.m_errorCallback();
                // Moving to Start stops the error listeners from firing every frame; nothing is
                // sent again until retryRequest is called.
                this.m_requestState = GSAppGateway.RequestState.Start;
            }
        }
    }

    protected IEnumerator sendRequest(GSAppRequest request) {
        WWWForm oForm = new WWWForm();
        JSONObject jBody = request.m_jBody;
        // Each body key becomes a string form field read through optString.
        foreach(string strKey in jBody.Keys){
            oForm.AddField(strKey , jBody.optString(strKey));
        }

        WWW www = new WWW(this.m_strGateway, oForm);

        float fLastTime = 0;
        // Polls once per frame and adds up frame time; at 60 frames per second the 5 second limit
        // is about 300 frames.
        while (!www.isDone && string.IsNullOrEmpty(www.error) && fLastTime < this.m_fTimeout)
        {
            fLastTime += Time.deltaTime;
            yield return null;
        }

        // A transport error or reaching the time limit skips parsing and sets the state to Error.
        bool bFail = !string.IsNullOrEmpty(www.error) || fLastTime >= this.m_fTimeout;
        if (bFail)
        {
            this.m_requestState = GSAppGateway.RequestState.Error;
        }
        else
        {
            this.m_jResult = JSONObject.Parse(www.text);
            this.m_requestState = GSAppGateway.RequestState.End;
        }
    }

    /// <summary>
    /// Resends the request last taken from the queue; if none has been taken yet it does nothing.
    /// </summary>
    public void retryRequest()
    {
        if (this.m_request != null)
        {
            this.m_requestState = GSAppGateway.RequestState.Start;

            StartCoroutine(sendRequest(this.m_request));
        }
    }

    public void addGSAppFailCallback(GSAppGateway.doGSAppFailCallback callback){
        this.m_failCallback += callback;
    }

    public void removeGSAppFailCallback(GSAppGateway.doGSAppFailCallback callback){
        this.m_failCallback -= callback;
    }

    public void addGSAppErrorCallback(GSAppGateway.doGSAppErrorCallback callback){
        this.m_errorCallback += callback;
    }

    public void removeGSAppErrorCallback(GSAppGateway.doGSAppErrorCallback callback){
        this.m_errorCallback -= callback;
    }
        
}

/// <summary>
/// One queued item: the JSON body to post and the callback that receives the parsed reply.
/// </summary>
public class GSAppRequest
{
    public JSONObject m_jBody;
    public GSAppGateway.doGSAppResultCallback m_callback;
}
