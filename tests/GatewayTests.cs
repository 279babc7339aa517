// The request queues (JSGateway with JSClient, GSAppGateway) against a listener of the test's own
// that answers late, drops the connection or stays silent.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

public class GatewayTests : ScriptLogTest
{
    /// <summary>
    /// Port 0 lets the operating system pick a free loopback port, read back after Start.
    /// </summary>
    readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
    readonly List<string> m_listError = new List<string>();
    readonly List<string> m_listResult = new List<string>();

    JSGateway startGateway()
    {
        m_listener.Start();
        int iPort = ((IPEndPoint)m_listener.LocalEndpoint).Port;
        // All three game ports point at this one listener, so whatever the gateway sends arrives
        // here.
        Program.pointAtThisMachine("127.0.0.1", iPort, iPort, iPort);
        JSGateway gateway = new GameObject("JSGateway").AddComponent<JSGateway>();
        gateway.addJSErrorCallback(strErrorCode => m_listError.Add(strErrorCode));
        return gateway;
    }

    void addRequest(JSGateway gateway, string strName)
    {
        // Each result is recorded as the request name followed by its "v" value, for example "A1".
        gateway.addRequest(strName, new JSONObject(), jResult => m_listResult.Add(strName + jResult.optInt("v")));
    }

    /// <summary>The next connection, its request read.</summary>
    TcpClient accept()
    {
        BattleHost.runFor(() => m_listener.Pending(), 10f);
        TcpClient client = m_listener.AcceptTcpClient();
        // Waits up to about 600 one-millisecond sleeps for the request bytes, then reads them once
        // and discards them.
        for (int i = 0; i < 600 && client.Available == 0; i++) Thread.Sleep(1);
        client.GetStream().Read(new byte[4096], 0, 4096);
        return client;
    }

    static void answer(TcpClient client, int iValue)
    {
        byte[] ba = new JSSerializer().serialize(GameServer.reply("target", "T", "data", GameServer.reply("v", iValue)));
        client.GetStream().Write(ba, 0, ba.Length);
        // Closing right after writing ends the connection once the answer is sent.
        client.Close();
    }

    [Fact]
    public void AnAnswerThatComesAfterItsTimeoutAndResendIsNotGivenToTheNextRequest()
    {
        JSGateway gateway = startGateway();
        addRequest(gateway, "A");
        TcpClient first = accept();
        // Waits up to 11 seconds for the gateway to report its own timeout before anything is
        // answered.
        BattleHost.run(() => m_listError.Count > 0, 11f);
        Assert.Equal(new[] { "TIMEOUT" }, m_listError);
        gateway.retryRequest();
        TcpClient resent = accept();
        // The first send's late answer: A still waits, so A takes it.
        answer(first, 1);
        BattleHost.run(() => m_listResult.Count == 1, 2f);
        addRequest(gateway, "C");
        TcpClient third = accept();
        // The resend's answer comes while C waits: it is not C's.
        answer(resent, 2);
        BattleHost.runFor(() => m_listResult.Count == 2, 0.5f);
        answer(third, 3);
        // The final list must hold only A1 and C3, so the resend's answer of 2 was given to no
        // request.
        BattleHost.run(() => m_listResult.Count >= 2, 2f);
        Assert.Equal(new[] { "A1", "C3" }, m_listResult);
        m_listener.Stop();
    }

    [Fact]
    public void AConnectionResetBeforeTheAnswerIsAConnectionError()
    {
        JSGateway gateway = startGateway();
        addRequest(gateway, "A");
        TcpClient client = accept();
        // Linger on with a zero timeout makes the close send a reset instead of a normal shutdown.
        client.Client.LingerState = new LingerOption(true, 0);
        client.Client.Close();
        BattleHost.run(() => m_listError.Count > 0, 2f);
        Assert.Equal(new[] { "ERROR" }, m_listError);
        Assert.Empty(m_listResult);
        m_listener.Stop();
        // Also asserts that the reset made no script throw.
        noScriptErrors();
    }

    [Fact]
    public void ASilentAccountGatewayTimesOutAfterFiveSeconds()
    {
        // Only used here to start the listener and point the ports at it; the returned gateway is
        // ignored.
        startGateway();
        GSAppGateway gateway = new GameObject("GSAppGateway").AddComponent<GSAppGateway>();
        gateway.addGSAppErrorCallback(() => m_listError.Add("error"));
        gateway.addRequest(GameServer.reply("act", "login"), jResult => m_listResult.Add("answer"));
        TcpClient client = accept();
        // Allows up to 6 seconds, just over the five-second timeout in the test name.
        BattleHost.run(() => m_listError.Count > 0, 6f);
        Assert.Equal(new[] { "error" }, m_listError);
        client.Close();
        m_listener.Stop();
    }
}
