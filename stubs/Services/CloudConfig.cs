// Stand-ins for the remote configuration of replay sharing, and for the game's replay server: a small
// HttpListener on 127.0.0.1 (a free port) that answers the three steps of a share. GET init (with the
// replay's length and MD5) gives the upload, confirm and error addresses; POST upload checks the bytes against
// them and answers a token; POST confirm takes the token and answers the link. Tests can point the submit
// address elsewhere (ReplayServer.address) or make a step refuse (ReplayServer.refuse).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;

public static class CloudConfig
{
    public static void GetReplaySubmitAvailable(Action<bool> onResult) { onResult(true); }

    /// <summary>The address to start a share at; empty when there is no server.</summary>
    public static void GetReplaySubmitUri(int length, byte[] md5, Action<string> onResult)
    {
        string server = ReplayServer.address ?? ReplayServer.Start();
        onResult(string.IsNullOrEmpty(server) ? null : server + "/replays/init?length=" + length + "&md5=" + BitConverter.ToString(md5).Replace("-", ""));
    }
}

public static class ReplayServer
{
    public enum Step { None, Init, Upload, Confirm }

    /// <summary>The server's address; null starts the stand-in server, empty means there is none.</summary>
    public static string address;
    /// <summary>For a test only: the step that answers wrongly.</summary>
    public static Step refuse;
    /// <summary>What the server received at each step.</summary>
    public static readonly List<string> requests = new List<string>();

    static HttpListener listener;
    static string started;
    static readonly Dictionary<string, string> expected = new Dictionary<string, string>();

    internal static string Start()
    {
        if (listener != null) return started;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        started = "http://127.0.0.1:" + port;
        listener = new HttpListener();
        listener.Prefixes.Add(started + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start(listener);
        return started;
    }

    static void Serve(object state)
    {
        var server = (HttpListener)state;
        while (server.IsListening)
        {
            HttpListenerContext context;
            try { context = server.GetContext(); }
            catch (Exception) { return; }
            try { Answer(context); }
            catch (Exception e) { Reply(context, 500, e.Message); }
        }
    }

    static void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        string path = request.Url.AbsolutePath;
        byte[] body;
        using (var ms = new MemoryStream()) { request.InputStream.CopyTo(ms); body = ms.ToArray(); }
        lock (requests) requests.Add(request.HttpMethod + " " + path + " " + body.Length);

        if (path == "/replays/init")
        {
            if (refuse == Step.Init) { Reply(context, 200, "{\"status\":\"ok\"}"); return; }
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            lock (expected) expected[id] = request.QueryString["length"] + ":" + request.QueryString["md5"];
            Reply(context, 200, "{\"upload\":\"" + started + "/replays/upload/" + id + "\",\"onUploaded\":\"" + started + "/replays/confirm/" + id
                + "\",\"onError\":\"" + started + "/replays/error/" + id + "\"}");
        }
        else if (path.StartsWith("/replays/upload/"))
        {
            string id = path.Substring("/replays/upload/".Length);
            string got = body.Length + ":" + BitConverter.ToString(MD5.HashData(body)).Replace("-", "");
            bool match;
            lock (expected) match = expected.TryGetValue(id, out var want) && want == got;
            if (refuse == Step.Upload || !match) Reply(context, 400, "upload refused");
            else Reply(context, 200, "{\"token\":\"" + id + "\"}");
        }
        else if (path.StartsWith("/replays/confirm/"))
        {
            string id = path.Substring("/replays/confirm/".Length);
            if (refuse == Step.Confirm || !Encoding.UTF8.GetString(body).Contains(id)) Reply(context, 200, "{\"status\":\"unknown\"}");
            else Reply(context, 200, "{\"url\":\"" + started + "/r/" + id + "\"}");
        }
        else Reply(context, path.StartsWith("/replays/error/") ? 200 : 404, "");
    }

    static void Reply(HttpListenerContext context, int status, string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        context.Response.StatusCode = status;
        context.Response.ContentType = text.StartsWith("{") ? "application/json" : "text/plain";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }
}
