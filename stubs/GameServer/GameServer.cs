// Stand-in for the game's servers (not the real ones): one program on this machine serving the
// game server (TCP, one request per connection, the client's binary format through the project's
// JSSerializer/JSDeserializer), the raid relay (UDP, reply datagrams then an empty one) and the
// account platform's gateway (HTTP form POST, JSON reply). State is kept in memory; every answer
// is computed from the request and that state. The RPCs are in the other files of this folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

[AttributeUsage(AttributeTargets.Method)]
public class RpcAttribute : Attribute
{
    public readonly string m_strMethod;
    public RpcAttribute(string strMethod) { m_strMethod = strMethod; }
}

public partial class GameServer
{
    public string m_strIp = "127.0.0.1";
    public int m_iTcpPort = 7098;
    public int m_iUdpPort = 7099;
    public int m_iHttpPort = 7100;
    /// <summary>The client version the server asks for; a higher one gives the update prompt.</summary>
    public string m_strVersion = "2.1.3";
    /// <summary>Added to the wall clock, so a test can move the server's time on.</summary>
    public TimeSpan m_clockOffset = TimeSpan.Zero;

    readonly object m_lock = new object();
    readonly Dictionary<string, MethodInfo> m_dictRpc = new Dictionary<string, MethodInfo>();
    readonly Random m_random = new Random();
    TcpListener m_tcp;
    UdpClient m_udp;
    HttpListener m_http;
    volatile bool m_bRunning;

    public GameServer()
    {
        foreach (MethodInfo mi in typeof(GameServer).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
        {
            RpcAttribute rpc = mi.GetCustomAttribute<RpcAttribute>();
            if (rpc != null) m_dictRpc[rpc.m_strMethod] = mi;
        }
    }

    public DateTime now { get { return DateTime.Now + m_clockOffset; } }
    public string gatewayUrl { get { return "http://" + m_strIp + ":" + m_iHttpPort + "/apps/"; } }

    public void start()
    {
        m_bRunning = true;
        // Port 0 takes a free one (tests), kept for a restart.
        if (m_iHttpPort == 0)
        {
            TcpListener probe = new TcpListener(IPAddress.Parse(m_strIp), 0);
            probe.Start();
            m_iHttpPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        m_tcp = new TcpListener(IPAddress.Parse(m_strIp), m_iTcpPort);
        m_tcp.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        m_tcp.Start();
        m_iTcpPort = ((IPEndPoint)m_tcp.LocalEndpoint).Port;
        m_udp = new UdpClient(new IPEndPoint(IPAddress.Parse(m_strIp), m_iUdpPort));
        m_iUdpPort = ((IPEndPoint)m_udp.Client.LocalEndPoint).Port;
        m_http = new HttpListener();
        m_http.Prefixes.Add(gatewayUrl);
        m_http.Start();
        thread(acceptTcp);
        thread(serveUdp);
        thread(acceptHttp);
    }

    public void stop()
    {
        m_bRunning = false;
        try { m_tcp.Stop(); } catch (Exception) { }
        try { m_udp.Close(); } catch (Exception) { }
        try { m_http.Close(); } catch (Exception) { }
    }

    static void thread(ThreadStart run) { new Thread(run) { IsBackground = true }.Start(); }

    /// <summary>Runs one RPC under the state lock; an unknown one or an error answers as a failure.</summary>
    public JSONObject call(string strMethod, JSONObject jData)
    {
        MethodInfo mi;
        if (!m_dictRpc.TryGetValue(strMethod ?? "", out mi))
        {
            Console.Error.WriteLine("game server stand-in: no RPC " + strMethod);
            return fail("不支援的請求");
        }
        lock (m_lock)
        {
            try { return (JSONObject)mi.Invoke(this, new object[] { jData ?? new JSONObject() }); }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine("game server stand-in: " + strMethod + ": " + e.InnerException);
                return fail("伺服器錯誤");
            }
        }
    }

    /// <summary>The failure shape the client reads: is_fail closes the spinner, fail.msg shows UIFail.</summary>
    public static JSONObject fail(string strMsg)
    {
        JSONObject jFail = new JSONObject();
        jFail.Add("msg", strMsg);
        return reply("is_fail", true, "fail", jFail);
    }

    /// <summary>A reply from key, value pairs.</summary>
    public static JSONObject reply(params object[] arrKeyValue)
    {
        JSONObject j = new JSONObject();
        for (int i = 0; i + 1 < arrKeyValue.Length; i += 2) j.Add((string)arrKeyValue[i], arrKeyValue[i + 1]);
        return j;
    }

    // ---------------- TCP: the game server ----------------

    void acceptTcp()
    {
        while (m_bRunning)
        {
            TcpClient client;
            try { client = m_tcp.AcceptTcpClient(); }
            catch (Exception) { return; }
            thread(() => serveTcp(client));
        }
    }

    /// <summary>The client sends one message and never half-closes: read until it parses, answer, close.</summary>
    void serveTcp(TcpClient client)
    {
        using (client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                MemoryStream buffer = new MemoryStream();
                byte[] chunk = new byte[4096];
                JSONObject jRequest = null;
                while (jRequest == null)
                {
                    int n = stream.Read(chunk, 0, chunk.Length);
                    if (n <= 0) return;
                    buffer.Write(chunk, 0, n);
                    jRequest = tryParse(buffer.ToArray());
                }
                string strMethod = jRequest.optString("target");
                byte[] ba = new JSSerializer().serialize(reply("target", strMethod, "data", call(strMethod, jRequest.optJSONObject("data"))));
                stream.Write(ba, 0, ba.Length);
            }
            catch (IOException) { }
        }
    }

    static JSONObject tryParse(byte[] ba)
    {
        try { return new JSDeserializer().deserialize(ba); }
        catch (Exception) { return null; }
    }

    // ---------------- UDP: the raid relay ----------------

    void serveUdp()
    {
        while (m_bRunning)
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            byte[] ba;
            try { ba = m_udp.Receive(ref from); }
            catch (Exception) { if (!m_bRunning) return; continue; }
            JSONObject jRequest = tryParse(ba);
            if (jRequest == null) continue;
            string strMethod = jRequest.optString("target");
            byte[] answer = new JSSerializer().serialize(reply("target", strMethod, "data", call(strMethod, jRequest.optJSONObject("data"))));
            try
            {
                for (int i = 0; i < answer.Length; i += 4096)
                    m_udp.Send(answer.Skip(i).Take(4096).ToArray(), Math.Min(4096, answer.Length - i), from);
                m_udp.Send(new byte[0], 0, from);
            }
            catch (Exception) { }
        }
    }

    // ---------------- HTTP: the account platform ----------------

    void acceptHttp()
    {
        while (m_bRunning)
        {
            HttpListenerContext ctx;
            try { ctx = m_http.GetContext(); }
            catch (Exception) { return; }
            thread(() => serveHttp(ctx));
        }
    }

    void serveHttp(HttpListenerContext ctx)
    {
        string strBody;
        string strType = "application/json";
        if (ctx.Request.HttpMethod == "POST")
        {
            string strForm = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            System.Collections.Specialized.NameValueCollection form = System.Web.HttpUtility.ParseQueryString(strForm);
            JSONObject jForm = new JSONObject();
            foreach (string strKey in form.AllKeys) if (strKey != null) jForm.Add(strKey, form[strKey]);
            lock (m_lock) strBody = platform(jForm).ToString();
        }
        else
        {
            strType = "text/html; charset=utf-8";
            strBody = page(ctx.Request.Url.AbsolutePath);
        }
        byte[] ba = Encoding.UTF8.GetBytes(strBody);
        ctx.Response.ContentType = strType;
        ctx.Response.ContentLength64 = ba.Length;
        ctx.Response.OutputStream.Write(ba, 0, ba.Length);
        ctx.Response.Close();
    }

    protected string token()
    {
        byte[] ba = new byte[12];
        m_random.NextBytes(ba);
        return BitConverter.ToString(ba).Replace("-", "").ToLowerInvariant();
    }
}
