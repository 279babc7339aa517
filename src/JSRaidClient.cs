/*
 * Sends one request to the raid server over a UDP socket, then hands back either the reply's
 * "data" object or an error code through callbacks. The constructor starts the chain: connect,
 * then connectCallback calls Send, SendCallback calls Receive, and ReceiveCallback keeps reading
 * until a read returns zero bytes, then deserializes all gathered bytes. Each asynchronous stage
 * is started and then waited on for at most 350 ms. A wait that runs out reports Timeout and
 * closes the socket. Stages after the connect are driven from async completion callbacks, which
 * may run on thread-pool threads.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;

using UnityEngine;

public class JSRaidClient
{
	#region delegate
	
	public delegate void doJSClientCallback(JSONObject jResult);
	public delegate void doJSErrorCallback( ErrorCode errorCode );
	#endregion delegate
	
	#region constant
	public enum ErrorCode
	{
		NoNetwork,
		Timeout,
		Error
	};
	#endregion constant
	
	
	#region JSClient
	public JSRaidClient( JSRaidRequest request, doJSClientCallback clientCallback, doJSErrorCallback errorCallback )
	{
		m_request = request;
		m_clientCallback = clientCallback;
		m_errorCallback = errorCallback;
		
		// With no reachability, NoNetwork is reported and no socket is created; this call bypasses
		// the null check in doErrorCallback.
		if( Application.internetReachability == NetworkReachability.NotReachable )
		{
			m_errorCallback( ErrorCode.NoNetwork );
			return;
		}
		
		try
		{
			IPAddress iPAddress = IPAddress.Parse( GameConfig.getInstance().m_strServerIp );
			IPEndPoint iPEndPoint = new IPEndPoint( iPAddress, GameConfig.getInstance().m_iRaidServerPort );
			
			Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 
                ProtocolType.Udp ); 

			// The socket travels as the async state so connectCallback can recover it.
			IAsyncResult result = client.BeginConnect( iPEndPoint, new AsyncCallback( connectCallback ), client );
			// Blocks the constructing thread for up to 350 ms while the connect completes.
			bool isWaitSuccess = result.AsyncWaitHandle.WaitOne( 350, true );
			
			if( isWaitSuccess == false )
			{
				doErrorCallback( ErrorCode.Timeout );
				closeSocket( client );
			}
			
		} catch ( Exception exception )
		{
			// Errors from parsing the configured IP or from socket setup end up here and are
			// reported as Error.
			doErrorCallback( ErrorCode.Error );
			Debug.Log( exception.ToString() );
		}
	}
	
	
	/// <summary>
	/// Per-receive state: the 4096-byte buffer is reused for every BeginReceive, and each chunk is
	/// appended to the memory stream so the full reply is rebuilt across reads.
	/// </summary>
	public class StateObject
	{
		public const int BufferSize = 4096;
		public Socket m_client;
		public byte[] m_buffer = new byte[BufferSize];
		public MemoryStream m_memorySream = new MemoryStream();
	}
	
	private void connectCallback( IAsyncResult ar )
	{
		Socket client = (Socket)ar.AsyncState;
		client.EndConnect( ar );

		Send( client );
	}
	
	private void Send( Socket client ) 
	{
		JSONObject jSend = new JSONObject();
		jSend.Add( "target", m_request.m_strMethod );
		jSend.Add( "data", m_request.m_jBody );

		JSSerializer serializer = new JSSerializer();
		// The payload has the shape {"target": method, "data": body}.
		byte[] byteData = serializer.serialize( jSend );

		IAsyncResult result = client.BeginSend(byteData, 0, byteData.Length, 0,
						 new AsyncCallback(SendCallback), client);
		
		bool isWaitSuccess = result.AsyncWaitHandle.WaitOne( 350, true );
		
		if( isWaitSuccess == false )
		{
			doErrorCallback( ErrorCode.Timeout );
			closeSocket( client );
		}
	}
	
	private void SendCallback( IAsyncResult ar )
	{
		Socket client = (Socket)ar.AsyncState;
		client.EndSend( ar );
		
		Receive( client );
	}
	
	private void Receive( Socket client ) 
	{
		StateObject state = new StateObject();
		state.m_client = client;
		
		ReceiveData( state );
	}


	/// <summary>
	/// Converts bytes to uppercase hex with no separators, e.g. {0x0A, 0xFF} gives "0AFF".
	/// </summary>
	private string getHexString( byte[] ba )
	{
		return BitConverter.ToString( ba ).Replace( "-", string.Empty );
	}

	protected void ReceiveData( StateObject state ) 
	{
		Socket client = state.m_client;
		IAsyncResult result = client.BeginReceive(state.m_buffer, 0,
						 StateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state);


		bool isWaitSuccess = result.AsyncWaitHandle.WaitOne( 350, true );

		if( isWaitSuccess == false )
		{
			doErrorCallback( ErrorCode.Timeout );
			closeSocket( client );
		}
	}
	
	private void ReceiveCallback( IAsyncResult ar ) 
	{
		StateObject state = (StateObject)ar.AsyncState;
		Socket client = state.m_client;
		// A positive count means more data may follow, so the chunk is stored and another read is
		// started; zero ends the loop.
		int bytes = client.EndReceive( ar );

		if( bytes > 0 ) 
		{
			state.m_memorySream.Write( state.m_buffer, 0, bytes );
			ReceiveData( state );
			return;
		}
		
		// Only a nonempty reply is parsed; an empty one just closes the socket, and neither
		// callback fires.
		if( state.m_memorySream.Length > 0 )
		{
			byte[] byteData = state.m_memorySream.ToArray();

			JSDeserializer serializer = new JSDeserializer();
			JSONObject jResult = null;

			JSONObject jData = null;
			try
			{
				jResult = serializer.deserialize( byteData );
				
				// Only the "data" member is passed on; if it is missing or parsing throws, jData
				// stays null and the success callback is skipped.
				jData = jResult.optJSONObject("data");
			}
			catch( Exception exception )
			{
				doErrorCallback( ErrorCode.Error );
				Debug.Log( exception.ToString() );
			}
			
			if( jData != null && m_clientCallback != null )
			{
				m_clientCallback( jData );
			}
		}
		// Reached after both parsed and empty replies; the recursive ReceiveData path returns
		// before this.
		closeSocket( client );
	}

	/// <summary>
	/// Null-safe wrapper, so callers may pass no error callback.
	/// </summary>
	protected void doErrorCallback( ErrorCode errorCode )
	{
		if( m_errorCallback != null )
		{
			m_errorCallback( errorCode );
		}
	}
	
	private void closeSocket( Socket client )
	{
		client.Shutdown(SocketShutdown.Both);
		client.Close();		
	}
	
	#endregion JSClient
	
	
	#region member
	private JSRaidRequest m_request;
	
	private doJSErrorCallback m_errorCallback;
	private doJSClientCallback m_clientCallback;
	#endregion
}
