using UnityEngine;
using System.Net.Sockets;
using System;
using System.Net;
using System.IO;


/// <summary>
/// One JSClient makes one request: connect, send, read until the server closes, then call back once
/// and close the socket. The callbacks run on socket threads, not the Unity main thread.
/// </summary>
public class JSClient 
{
    private JSRequest m_request;
    private doClientSuccessCallback m_successCallback;
    private doClientFailCallback m_failCallback;

    public JSClient(JSRequest request, doClientSuccessCallback successCallback, doClientFailCallback failCallback)
    {
        m_request = request;
        m_successCallback = successCallback;
        m_failCallback = failCallback;

        //check network
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // Fails at once without opening a socket; callers get "NO_NETWORK".
            doFailCallback("NO_NETWORK");
            return;
        }

        try
        {
            IPAddress ipAddress = IPAddress.Parse(GameConfig.getInstance().m_strServerIp);
            IPEndPoint remoteEP = new IPEndPoint(ipAddress, GameConfig.getInstance().m_iServerPort);

            Socket client = new Socket(AddressFamily.InterNetwork,
                SocketType.Stream, ProtocolType.Tcp);

            // Connecting is asynchronous, so the constructor returns before anything is sent.
            client.BeginConnect(remoteEP,
                new AsyncCallback(connectCallback), client);
        }       
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            doFailCallback("ERROR");
        }
        
    }

    // The state object for reading client data asynchronously
    public class StateObject
    {
        // Client socket.
        public Socket m_client = null;
        // Size of receive buffer.
        public const int BufferSize = 4096;
        // Receive buffer.
        public byte[] m_buffer = new byte[BufferSize];
        // Memory stream
        public MemoryStream m_memorySream = new MemoryStream();
    }

    private void connectCallback(IAsyncResult ar)
    {
        // Retrieve the socket from the state object.
        Socket client = (Socket)ar.AsyncState;

        // Complete the connection. A refused connection is only logged, as the engine's thread
        // pool does with it, and the gateway then times out.
        try { client.EndConnect(ar); } catch (SocketException e) { Debug.Log(e.Message); return; }

        Send(client);
    }

    private void Send(Socket client)
    {
        // Envelope is {target, data}, the same shape JSDeserializer.readBody returns.
        JSONObject jBody = new JSONObject();
        jBody.Add("target", m_request.m_strMethod);
        jBody.Add("data", m_request.m_jBody);

        JSSerializer serializer = new JSSerializer();
        byte[] byteData = serializer.serialize(jBody);

        // Begin sending the data to the remote device.
        client.BeginSend(byteData, 0, byteData.Length, 0,
            new AsyncCallback(SendCallback), client);
    }

    private void SendCallback(IAsyncResult ar)
    {
        Socket client = (Socket)ar.AsyncState;

        // Complete sending the data to the remote device. A dropped connection fails the request.
        try { client.EndSend(ar); } catch (SocketException e) { Debug.Log(e.Message); doFailCallback("ERROR"); client.Close(); return; }

        // Reading starts only after the whole request has been sent.
        Receive(client);
    }



    private void Receive(Socket client)
    {
        // Create the state object.
        StateObject state = new StateObject();
        state.m_client = client;
        ReceiveData(state);
    }


    private string getHexString(byte[] ba)
    {
        return BitConverter.ToString(ba).Replace("-", string.Empty);
    }

    protected void ReceiveData(StateObject state)
    {
        // Begin receiving the data from the remote device.
        Socket client = state.m_client;

        client.BeginReceive(state.m_buffer, 0, StateObject.BufferSize, 0,
            new AsyncCallback(ReceiveCallback), state);
    }

    /// <summary>
    /// The reply has no length prefix: chunks are gathered until EndReceive returns 0, meaning the
    /// server closed its side, and only then decoded.
    /// </summary>
    private void ReceiveCallback(IAsyncResult ar)
    {       
        // Retrieve the state object and the client socket 
        // from the asynchronous state object.
        StateObject state = (StateObject)ar.AsyncState;
        Socket client = state.m_client;

        int bytesRead;
        try { bytesRead = client.EndReceive(ar); } catch (SocketException e) { Debug.Log(e.Message); doFailCallback("ERROR"); client.Close(); return; }
        if (bytesRead > 0)
        {
            state.m_memorySream.Write(state.m_buffer, 0, bytesRead);
            ReceiveData(state);
	    }       
        else
        {
            // An empty reply calls neither callback, so the gateway sees only its timeout.
            if (state.m_memorySream.Length > 0)
            {
                JSONObject jData = null;

                try
                {
                    byte[] ba = state.m_memorySream.ToArray();

                    JSDeserializer deserializer = new JSDeserializer();
                    JSONObject jResult = deserializer.deserialize(ba);

                    jData = jResult.optJSONObject("data");
                }
                catch (Exception e)
                {
                    Debug.Log(e.ToString());
                    doFailCallback("ERROR");
                }

                // A reply with no "data" object also calls neither callback.
                if (jData != null)
                {
                    doClientCallback(jData);
                }
            }

            //리시브 종료 후 소켓 닫기
            closeSocket(client);
        }
    }



    protected void doClientCallback(JSONObject jData)
    {
        if (m_successCallback != null)
            m_successCallback(jData);
    }



    protected void doFailCallback(string strErrorCode)
    {
        if (m_failCallback != null)
            m_failCallback(strErrorCode);
    }



    private void closeSocket(Socket client)
    {
        client.Shutdown(SocketShutdown.Both);
        client.Close();
    }



    public delegate void doClientSuccessCallback(JSONObject jResult);
    public delegate void doClientFailCallback(string strErrorCode);
}
